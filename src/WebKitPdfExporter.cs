/*
 * Renders a markdown document to PDF through an embedded Chromium browser, one queued set of print
 * operations at a time, and merges the printed parts with PdfSharp. Each export request adds a
 * PdfExportOperationsSet to a queue. A request that arrives while a set is running flags that set
 * for cancellation, which takes effect when its current print finishes. Within a set, the body is
 * printed first, then an optional cover, then header and footer pages sized to the body's page
 * count. Each step loads template HTML or reuses the one already loaded, fills it by script and
 * prints it to a file in the temp directory. When a set's operation queue is empty, combinePdfs
 * stamps header, body page and footer onto each output page, saves the result and starts the next
 * queued set.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using CefSharp;
using Newtonsoft.Json;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;


namespace talnelor
{
    class WebKitPdfExporter : BaseExporter
    {

        /// <summary>
        /// Path of a preview PDF in the temp directory; the export steps below write main.pdf,
        /// cover.pdf, headerN.pdf and footerN.pdf there instead.
        /// </summary>
        public string tempPreviewPath
        {
            get
            {
                return Path.Combine(tempDirectory,"iapreview.pdf");
            }
        }
        /// <summary>
        /// The set being processed; null means idle, which is what startExportProcessAsync tests to
        /// choose between starting at once and requesting a cancel.
        /// </summary>
        private PdfExportOperationsSet currentOperationsSet;
        /// <summary>
        /// Pending sets, one per export request, taken in arrival order by startOperationSetAsync.
        /// </summary>
        private ConcurrentQueue<PdfExportOperationsSet> operations;
        /// <summary>
        /// Created per set. writeExecutionTime stops it and callers resume it with Start, which
        /// continues the elapsed time rather than resetting it, so later readings include earlier
        /// steps.
        /// </summary>
        private Stopwatch stopWatch;

        /// <summary>
        /// Read only in onOperationCompleted, so a cancel never interrupts a print in progress: the
        /// running operation finishes first and then the set is dropped.
        /// </summary>
        private bool cancelRequested=false;


        /// <summary>
        /// Browser fields start empty and must be assigned before an export runs; only the set
        /// queue is created here.
        /// </summary>
        public WebKitPdfExporter()
        {
            isBrowserInitialized = false;
            browser = null;
            browserGridHost = null;
            operations = new ConcurrentQueue<PdfExportOperationsSet>();
        }

        /// <summary>
        /// needToReload is false when the browser already holds the same kind of template as the
        /// previous operation, so only the fill-and-print script runs again. A reload loads the
        /// operation's HTML and does not call runPostLoadScript here. Both paths return true.
        /// </summary>
        async private Task<bool> exportCurrentOperationToPdfAsync(bool needToReload)
        {
          
            if (needToReload)
            {
                await LoadHtmlAsync(browser, currentOperationsSet.CurrentOperation.html);
            }
            else
            {
                runPostLoadScript();
            }
            
            return true;
        }

        private void requestCurrentOperationsSetCancelation()
        {
            this.cancelRequested = true;
        }

        /// <summary>
        /// The flag is cleared before the next set starts so that set is not canceled as well. The
        /// loading handler is detached because startExportProcessInternal attaches it again for
        /// each set; leaving it attached would make it fire twice.
        /// </summary>
        private void cancelOperationsSet()
        {
            this.cancelRequested = false;
            browser.LoadingStateChanged -= Browser_LoadingStateChanged;
            this.currentOperationsSet = null;
            startOperationSetAsync();
        }

        /// <summary>
        /// Fire-and-forget: a set whose start throws is reported as canceled and released, and the
        /// next queued set starts. An empty queue leaves currentOperationsSet unchanged.
        /// </summary>
        async private void startOperationSetAsync()
        {
            PdfExportOperationsSet operationSet;
            // TryDequeue on an empty queue leaves operationSet null, which skips the start.
            operations.TryDequeue(out operationSet);
            if (operationSet != null)
            {
                this.currentOperationsSet = operationSet;
                try
                {
                    await startExportProcessInternal();
                }
                catch (System.Exception )
                {
                    NotifyExportCanceled();
                    cancelOperationsSet();
                }
            }
        }

        /// <summary>
        /// Builds the set's operation queue but starts only its first operation; every later one is
        /// chained from onOperationCompleted.
        /// </summary>
        async private Task startExportProcessInternal()
        {
            browser.LoadingStateChanged += Browser_LoadingStateChanged;
            // The flags are reset so the merge uses only the parts this set actually queues.
            currentOperationsSet.HasCover = false;
            currentOperationsSet.HasHeader = false;
            currentOperationsSet.HasFooter = false;
            stopWatch = new Stopwatch();
            stopWatch.Start();
            WebKitCommonHelpers.loadCustomFonts(converter, browser);

       


            var mainFilePath = Path.Combine(tempDirectory, "main.pdf");
            var html = converter.GetHtmlTemplateDocument();

            PdfExportOperation mainOperation = new PdfExportOperation(mainFilePath,html,true, PdfExportOperationType.Main);


            OffsetsMappingManager offsetsManager = new OffsetsMappingManager();
            // The converted markdown is kept on the operation and injected into the loaded
            // template later by runPostLoadScript.
            mainOperation.content =converter.convert(markdown,MarkdownConversionOptions.AutoHeadingIDs,ref offsetsManager);
            mainOperation.pageSize = PagesSizeManager.AdjustedContentPageSize();
            currentOperationsSet.ExportOperations.Enqueue(mainOperation);
           

            if (App.UserSettings.PdfExportCover)
            {
                var outputPath = Path.Combine(tempDirectory, "cover.pdf");
                // An empty cover template skips the cover and leaves HasCover false, so
                // combinePdfs adds no cover page.
                if (!string.IsNullOrEmpty(converter.GetCoverTemplate()))
                {
                    PdfExportOperation coverOperation = new PdfExportOperation(outputPath, converter.GetCoverTemplate(), false, PdfExportOperationType.Cover);
                    coverOperation.pageSize = PagesSizeManager.GetPageSizeFromUserSettings();
                    currentOperationsSet.ExportOperations.Enqueue(coverOperation);
                    currentOperationsSet.HasCover = true;
                }
              
            }
           


            PdfExportOperation operation;
            // The body operation was queued first, so it is the one started here. The call is not
            // awaited; progress continues through browser callbacks.
            currentOperationsSet.ExportOperations.TryDequeue(out operation);
            if (operation != null)
            {
                this.currentOperationsSet.CurrentOperation = operation;
                exportCurrentOperationToPdfAsync(true);
            }

        }

        /// <summary>
        /// Each request queues a new set. For example, while set A runs, requests B and C arrive: A
        /// is flagged and dropped after its current print, B then starts with the flag cleared, and
        /// C waits until B has merged.
        /// </summary>
        protected override async Task startExportProcessAsync()
        {
            var currentExportOperationsSet = new PdfExportOperationsSet();
            operations.Enqueue(currentExportOperationsSet);

            if (currentOperationsSet != null)
            {
                requestCurrentOperationsSetCancelation();
            }
            else
            {
                startOperationSetAsync();
            }



        }

        /// <summary>
        /// Returns true only when the merged file was saved. It returns false both when there is no
        /// body form and when Save throws.
        /// </summary>
        private bool combinePdfs()
        {
            var saved = false;

            // Resumes the stopwatch that was stopped after the body print.
            stopWatch.Start();
            PdfDocument outputDocument = new PdfDocument();
            outputDocument.PageLayout = PdfPageLayout.SinglePage;
            outputDocument.Info.Title = Path.GetFileNameWithoutExtension(finalFileName);


            // mainForm is set only by addHeadersAndFooterOperations. A body print that left no
            // file, or ran with no current template, therefore yields no output.
            if (currentOperationsSet?.mainForm!=null) { 
             
               
                if(currentOperationsSet.HasCover )
                {
                    if (App.UserSettings.PdfExportCover && File.Exists(Path.Combine(tempDirectory,"cover.pdf")))
                    {
                        // Only the first page of the cover PDF is taken.
                        var coverDocument = PdfReader.Open(Path.Combine(tempDirectory,"cover.pdf"), PdfDocumentOpenMode.Import);
                        var page = coverDocument.Pages[0];
                        outputDocument.AddPage(page);
                    }
                  

                }


                var pageCount = currentOperationsSet?.mainForm.PageCount??0;
                for (int i = 0; i < pageCount; i++)
                {
                    var outputPage = outputDocument.AddPage();
                    // Page sizes are held in thousandths of a millimetre; for example, a width of
                    // 210000 becomes 210 mm before conversion to points.
                    outputPage.Width = (XUnit.FromMillimeter(PagesSizeManager.GetPageSizeFromUserSettings().Width/1000d));
                    outputPage.Height = (XUnit.FromMillimeter(PagesSizeManager.GetPageSizeFromUserSettings().Height/1000d));
                    var outputGraphics = XGraphics.FromPdfPage(outputPage);

                    double verticalOffset = 0;


                    if (App.UserSettings.UsePdfHeader && currentOperationsSet.HasHeader)
                    {
                        string path;
                        // A page-dependent header was printed once per page as headerN.pdf;
                        // otherwise the single header1.pdf is drawn on every page.
                        if (isHeaderPageDependant())
                        {
                            path = Path.Combine(tempDirectory, "header"+(i+1)+".pdf");
                        }
                        else
                        {
                            path = Path.Combine(tempDirectory, "header1.pdf");
                        }

                        if (File.Exists(path))
                        {
                            var header = XPdfForm.FromFile(path);
                            // Set the page to be printed.
                            header.PageNumber = 1;
                            // The header is drawn at the top, full page width, at its own printed
                            // height.
                            var rect1 = new XRect(0, 0, outputPage.Width, header.PointHeight);
                            outputGraphics.DrawImage(header, rect1);

                         
                           
                        }
                       

                    }


                    var templateDefinition = App.TemplatesManager.CurrentTemplate;


                    if (templateDefinition!=null)
                    {
                        // The body starts at the template's HeaderHeight, whatever height the
                        // header PDF itself has.
                        verticalOffset += templateDefinition.HeaderHeight;
                    }

                    
                   
                    // XPdfForm page numbers are 1-based, so output page i shows body page i + 1.
                    currentOperationsSet.mainForm.PageNumber = i + 1;
                    var rect = new XRect(0, verticalOffset, outputPage.Width, currentOperationsSet.mainForm.PointHeight);
                    outputGraphics.DrawImage(currentOperationsSet.mainForm, rect);

                    // The footer goes directly below the body page. For example, a HeaderHeight of
                    // 50 and a body form 700 points high put the footer at y = 750.
                    verticalOffset += currentOperationsSet.mainForm.PointHeight;

                    if (App.UserSettings.UsePdfFooter && currentOperationsSet.HasFooter)
                    {
                        string path;
                        if (isFooterPageDependant())
                        {
                            path = Path.Combine(tempDirectory, "footer" + (i+1) + ".pdf");
                        }
                        else
                        {
                            path = Path.Combine(tempDirectory, "footer1.pdf");
                        }
                        if (File.Exists(path))
                        {
                            var footer = XPdfForm.FromFile(path);
                            // Set the page to be printed.
                            footer.PageNumber = 1;
                            var rectF = new XRect(0, verticalOffset, outputPage.Width, footer.PointHeight);
                            outputGraphics.DrawImage(footer, rectF);
                        }
                       
                    }


                }



                // A failed save is swallowed and leaves saved false, which the caller reports as a
                // cancel.
                try
                {
                    outputDocument.Save(finalFileName);
                    saved = true;
                }
                catch (System.Exception )
                {
                
                }
               
                writeExecutionTime("merge");
            }

            // Clearing the current set before starting the next is what lets
            // startExportProcessAsync start a new set directly instead of requesting a cancel. A
            // cancel requested during the merge was meant for the finished set, not the next one.
            currentOperationsSet = null;
            cancelRequested = false;

            browser.LoadingStateChanged -= Browser_LoadingStateChanged;
            startOperationSetAsync();
            return saved;
        }

        /// <summary>
        /// Stops the stopwatch and formats its elapsed time as hours:minutes:seconds.centiseconds;
        /// callers that continue timing call Start again.
        /// </summary>
        private void writeExecutionTime(string step)
        {
            stopWatch.Stop();
            TimeSpan ts = stopWatch.Elapsed;

            string elapsedTime = String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
                ts.Hours, ts.Minutes, ts.Seconds,
                ts.Milliseconds / 10);
        }

        /// <summary>
        /// A header counts as page-dependent when its template contains the data-page-number
        /// marker. That decides whether one header is printed per page or one is shared by all
        /// pages.
        /// </summary>
        private bool isHeaderPageDependant()
        {
           return  converter.GetHeaderTemplate().Contains("data-page-number");
        }

        private bool isFooterPageDependant()
        {
            return converter.GetFooterTemplate().Contains("data-page-number");
        }

        /// <summary>
        /// Runs after the body print, because the number of header and footer prints depends on the
        /// body's page count. The body PDF is opened both as a form for drawing and as an imported
        /// document.
        /// </summary>
        private void addHeadersAndFooterOperations(string mainFileName)
        {
            if (File.Exists(mainFileName) && App.TemplatesManager.CurrentTemplate != null)
            {
                currentOperationsSet.mainForm = XPdfForm.FromFile(mainFileName);
                currentOperationsSet.mainDocument = PdfReader.Open(mainFileName, PdfDocumentOpenMode.Import);
                // TotalPages also fills the page-count placeholder in each header and footer
                // print.
                currentOperationsSet.TotalPages = currentOperationsSet?.mainForm.PageCount??0;


             


                for (int i = 1; i <= currentOperationsSet.TotalPages; i++)
                {
                   
                    if (App.UserSettings.UsePdfHeader)
                    {
                        // Page 1 is always queued, so a header that is not page-dependent gets
                        // exactly one print. For example, with 3 body pages a page-dependent
                        // header queues header1 to header3, and a shared one queues only header1.
                        if(isHeaderPageDependant() || i== 1)
                        {
                            var headerFile = Path.Combine(tempDirectory, "header" + i.ToString() + ".pdf");
                            var headerHtml = converter.GetHeaderTemplate();

                            // HasHeader is set only when there is header HTML to print, so an
                            // empty template keeps headers out of the merge.
                            if (!string.IsNullOrEmpty(headerHtml))
                            {
                                currentOperationsSet.HasHeader = true;
                                PdfExportOperation headerOperation = new PdfExportOperation(headerFile, headerHtml, false, PdfExportOperationType.Header);
                                headerOperation.pageSize = PagesSizeManager.HeaderPageSize();
                                headerOperation.pageNumber = i;
                                currentOperationsSet.ExportOperations.Enqueue(headerOperation);
                            }
                           
                        }
                      
                    }

                   
                }


                // Footers are queued after all headers, so operations of the same type follow each
                // other and can reuse the loaded template.
                for (int i = 1; i <= currentOperationsSet.TotalPages; i++)
                {

                    if (App.UserSettings.UsePdfFooter)
                    {
                        if (isFooterPageDependant() || i == 1)
                        {
                            var footerFile = Path.Combine(tempDirectory, "footer" + i.ToString() + ".pdf");
                            var footerHtml = converter.GetFooterTemplate();

                            if (!string.IsNullOrEmpty(footerHtml))
                            {
                                currentOperationsSet.HasFooter = true;
                                PdfExportOperation footerOperation = new PdfExportOperation(footerFile, footerHtml, false, PdfExportOperationType.Footer);
                                footerOperation.pageSize = PagesSizeManager.FooterPageSize();
                                footerOperation.pageNumber = i;
                                currentOperationsSet.ExportOperations.Enqueue(footerOperation);
                            }
                        }

                    }


                }
            }
        }




        /// <summary>
        /// Called after each print, whether from the body's image callback or from the header,
        /// footer or cover path.
        /// </summary>
        private void onOperationCompleted()
        {
            // The cancel flag is checked before any further operation is started, so a flagged set
            // stops here.
            if (cancelRequested)
            {
                cancelOperationsSet();
                return;
            }
            if (currentOperationsSet.CurrentOperation.isMain)
            {
                writeExecutionTime("main");
                stopWatch.Start();
                // The header and footer operations are appended behind any cover already queued.
                addHeadersAndFooterOperations(currentOperationsSet.CurrentOperation.exportPath);

            }

            if (currentOperationsSet.ExportOperations.Count > 0)
            {
                PdfExportOperation operation;

                currentOperationsSet.ExportOperations.TryDequeue(out operation);
                if (operation != null)
                {

                    // Reload only when the type changes. For example, the sequence main, cover,
                    // header1, header2 reloads for cover and header1 but not for header2, which
                    // just reruns the script with page number 2.
                    var needToReload = !(operation.operationType == currentOperationsSet.CurrentOperation.operationType);
                    this.currentOperationsSet.CurrentOperation = operation;
                    exportCurrentOperationToPdfAsync(needToReload);
                }
            }
            else
            {
                
                // With the queue drained, every part file exists on disk and can be merged; a merge
                // that saved no file is reported as a cancel.
                if (combinePdfs())
                {
                    NotifyExportDone();
                }
                else
                {
                    NotifyExportCanceled();
                }
            }


        }
        /// <summary>
        /// Builds a script that fills every date format the loaded template asks for.
        /// </summary>
        private string getSetDateJs()
        {
            // Blocks for up to one second waiting for the template's list of date formats.
            var result = BrowserExtensions.EvaluateScript(browser, "Template.getFormatsForKey('date');", "[]", TimeSpan.FromSeconds(1)).GetAwaiter();
            var tmpFormats=result.GetResult().ToString();

            var keyFormats = JsonConvert.DeserializeObject<string[]>(tmpFormats);

            var now = DateTime.Now;
            var json = new Dictionary<string, string>();

            foreach(var format in keyFormats)
            {
                // The key "default" gets day, full month name and four-digit year; any other key
                // is used as a .NET format string applied to the current local time.
                json[format] = format == "default" ? now.ToString("d MMMM yyyy") : now.ToString(format);
            }
         

         
            // The dictionary is serialized to JSON and then quoted again as a JavaScript string
            // literal, so Template.updateContent receives a JSON string rather than an object.
            var defArgJson = JsonConvert.ToString(JsonConvert.SerializeObject(new Dictionary<string, Dictionary<string, string>>() { { "date", json } }));
            return  "Template.updateContent(" + defArgJson + ");";
        }

        private bool areImageLoaded()
        {
            bool retValue = false;
            var js = "var images = document.images;   for (var i = 0; i < images.length; i++){  if (!images[i].complete)  { -1;break;  }   } 1;    ";
            
            browser.EvaluateScriptAsync(js).ContinueWith(t =>
            {
                var response = t.Result;
                if (response.Success && response.Result!=null && ((int) response.Result !=-1))
                {
                    retValue = true;
                }
            });
            return retValue;
        }


        /// <summary>
        /// Works in two script passes: first the imagesLoaded library and template helpers are
        /// injected, then the content for the current operation is filled in and printing is
        /// triggered.
        /// </summary>
        protected override void runPostLoadScript()
        {

            string imageLoadedTemplate = ResourcesHelpers.GetResource("talnelor.Resources.imagesLoaded.js");
            var templateJs = WebKitCommonHelpers.TemplateJs();

            // Browser calls are marshalled onto the browser's dispatcher thread.
            browser.Dispatcher.Invoke(() =>
            {

                // Everything after this runs only when this first evaluation succeeds with a
                // non-null result.
                browser.GetMainFrame().EvaluateScriptAsync(imageLoadedTemplate + templateJs, null, 1, default(TimeSpan?), false).ContinueWith(t =>
                {



                    var response = t.Result;
                    if (response.Success && response.Result != null)
                    {

                        browser.Dispatcher.Invoke(() =>
                        {
                            string js;

                            if (currentOperationsSet.CurrentOperation.isMain)
                            {
                                var jsContent = currentOperationsSet.CurrentOperation.content;
                                var appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                            
                                var jsonString = JsonConvert.ToString(jsContent);
                                // HTML filtering is requested from the template only when the
                                // XssFiltering setting is exactly "all".
                                var useFilter = (App.UserSettings.XssFiltering == "all") ? "true" : "false";
                                js = "Template.updatePlainContentForKey(\"document\"," + jsonString + ", " + useFilter + ");";
                                js += WebKitCommonHelpers.setClassesJs(false);
                                var js2 = "var fHeight = document.documentElement.offsetHeight;";
                                js += js2;
                            }
                            else
                            {
                                // JsonConvert.ToString quotes each value as a JavaScript string
                                // literal, with null replaced by an empty string.
                                var js0 = "Template.updateContentForKey(\"author\"," + JsonConvert.ToString(App.UserSettings.AuthorName ?? string.Empty) + ");";
                                var js1 = "Template.updateContentForKey(\"title\"," + JsonConvert.ToString(SdApp.GetInstance().FileMngr.CurrentFileName().filenameWithoutExtension() ?? string.Empty) + ");";  
                                var js2 = getSetDateJs();
                                // For a shared header or footer, pageNumber is 1, because only
                                // page 1 was queued.
                                var js3 = "Template.updateContentForKey(\"page-number\",\"" + currentOperationsSet.CurrentOperation.pageNumber.ToString() + "\");";
                                var js4 = "Template.updateContentForKey(\"page-count\",\"" + currentOperationsSet.TotalPages.ToString() + "\");";
                                js = js0 + js1 + js2 + js3 + js4  ;
                                
                            }

                            if (currentOperationsSet.CurrentOperation.operationType == PdfExportOperationType.Main)
                            {

                                // The body print must wait until its images have loaded. This
                                // script calls the bound object's imagesLoaded method once
                                // imagesLoaded reports the body as done, and the handler attached
                                // below reacts to that.
                                string  js5 = "var imageAreLoaded = -1; imagesLoaded( document.body, function( instance ) { (async () =>{" +

                                "\tawait CefSharp.BindObjectAsync('boundAsync');" +  " boundAsync.imagesLoaded(); })(); });";
                                
                                js += js5;
                            }

                            var frame = browser.GetMainFrame();
                            frame.EvaluateScriptAsync(js, "about:blank", 1, default(TimeSpan?), false).ContinueWith(t1 =>
                            {
                               
                                if (currentOperationsSet.CurrentOperation.operationType == PdfExportOperationType.Main)
                                {
                                    
                                    // The handler detaches itself when it fires, so each body
                                    // operation prints once.
                                    boundObject.OnImagesLoaded += BoundObject_OnImagesLoaded;

                                }
                                else
                                {
                                    Task.Delay(20).ContinueWith((delayTask) =>
                                    {
                                        // Prints at the operation's own size with no margins and
                                        // no browser header or footer, so the parts line up when
                                        // stamped together.
                                        var printTask = browser.PrintToPdfAsync(currentOperationsSet.CurrentOperation.exportPath, new PdfPrintSettings
                                        {
                                            BackgroundsEnabled = true,
                                            HeaderFooterEnabled = false,
                                            Landscape = false,
                                            MarginType = CefPdfPrintMarginType.None,
                                            PageWidth = currentOperationsSet.CurrentOperation.pageSize.Width,
                                            PageHeight = currentOperationsSet.CurrentOperation.pageSize.Height
                                        });
                                        printTask.ContinueWith((z) =>
                                        {
                                            // ContinueWith runs whether the print succeeded or
                                            // failed, so the chain moves on in both cases.
                                            onOperationCompleted();
                                        });
                                    });

                                }
                            });
                        });

                    }
                });
            });
        }

        /// <summary>
        /// The body's print path, reached when the page reports that all its images have loaded.
        /// </summary>
        private void BoundObject_OnImagesLoaded(object sender, EventArgs e)
        {
            // Detaching first means a later imagesLoaded callback cannot trigger a second body
            // print.
            boundObject.OnImagesLoaded -= BoundObject_OnImagesLoaded;

            Task.Delay(20).ContinueWith((t) =>
            {
                browser.Dispatcher.Invoke(() =>
                {
                    // Printing happens on the dispatcher thread, after a 20 ms delay, at the
                    // body's adjusted content size.
                    var printTask = browser.PrintToPdfAsync(currentOperationsSet.CurrentOperation.exportPath, new PdfPrintSettings
                    {
                        BackgroundsEnabled = true,
                        HeaderFooterEnabled = false,
                        Landscape = false,
                        MarginType = CefPdfPrintMarginType.None,
                        PageWidth = currentOperationsSet.CurrentOperation.pageSize.Width,
                        PageHeight = currentOperationsSet.CurrentOperation.pageSize.Height
                    });

                    printTask.ContinueWith((z) =>
                    {
                        onOperationCompleted();
                    });
                });
                
            });
        }
    }
}
