/*
 * Hosts a CefSharp browser that renders the editor's markdown as HTML inside a template page, or
 * shows a PDF through pdf.js served from local resource handlers. Edits call RequestPreviewUpdate,
 * which debounces through updateTimer by document length before Update converts markdown on a
 * background worker and pushes the HTML into the page by script. Content is pushed only when
 * isBrowserControlLoaded, set once the browser initializes, and isTemplateLoaded, cleared on each
 * template load and set in FrameLoadEnd, are both true. A WPF scroll bar mirrors the page's scroll
 * position by evaluating script, fading in on scroll and out after a 500 ms idle timer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CefSharp;
using CefSharp.Handler;
using CefSharp.Wpf.Experimental;
using HtmlAgilityPack;
using Newtonsoft.Json;

namespace talnelor
{
    /// <summary>
    /// Interaction logic for WebKitPreview.xaml
    /// </summary>
    public partial class WebKitPreview : UserControl
    {
        /// <summary>
        /// Raised with the source index nearest the page view when the user scrolls the mouse wheel
        /// while holding Alt.
        /// </summary>
        public event EventHandler<ScrollEventArg> OnSyncScroll;

        /// <summary>
        /// Static, so one proxy field is shared by all instances; each browser initialization
        /// replaces it with a new proxy.
        /// </summary>
        private static PreviewWebKitProxy boundObject;

        /// <summary>
        /// updateTimer debounces preview refreshes; scrollTimer hides the custom scroll bar after
        /// scrolling stops.
        /// </summary>
        private DispatcherTimer updateTimer = null;
        private DispatcherTimer scrollTimer = null;

        private MarkDownConverter converter;
        private string filePath;

        private bool isTemplateLoaded;
        private bool isBrowserControlLoaded;

        /// <summary>
        /// Setting PreviewType through the property reloads the page; Update writes this field
        /// directly and then calls loadTemplate itself.
        /// </summary>
        private PreviewType previewType = PreviewType.Html;

        public string LastMarkdown { get; set; }

        public string tempPdfPreviewPath { get; set; }

        public MdEditor Editor { get; set; }

        public PreviewType PreviewType
        {
            get { return previewType; }
            set
            {
                // Assigning the current value again does nothing, so no reload happens.
                if (value != previewType)
                {
                    previewType = value;
                    if (value == PreviewType.Html)
                        loadTemplate();
                    else if (value == PreviewType.Pdf)
                        loadPdf();
                }
            }
        }

        public MarkDownConverter Converter
        {
            get { return converter; }
            set
            {
                converter = value;
                // Replacing the converter reloads its template right away when the browser is
                // ready; otherwise the template is loaded later from
                // Browser_IsBrowserInitializedChanged.
                var templateHtml = converter.GetHtmlTemplateDocument();
                isTemplateLoaded = false;
                // The application's own folder is given to LoadHtml as the page's address.
                var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                if (isBrowserControlLoaded)
                    browser.LoadHtml(templateHtml, folder);
            }
        }


        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }


        private OffsetsMappingManager mappingMngr = new OffsetsMappingManager();

        public WebKitPreview()
        {
            InitializeComponent();
        
            try
            {
                // Settings changes are routed to UserSettings_PropertyChanged, which reloads,
                // reconverts or restyles depending on the property.
                App.UserSettings.PropertyChanged += UserSettings_PropertyChanged;

                // Page-load handlers, the template load and the bound JavaScript object are all
                // set up only when this reports initialization.
                browser.IsBrowserInitializedChanged += Browser_IsBrowserInitializedChanged;
                
                browser.UseLayoutRounding = true;
                // Page script may not read local files; the pdf viewer is served from the origin of its pdf.
                browser.BrowserSettings.UniversalAccessFromFileUrls = CefState.Disabled;
                browser.BrowserSettings.FileAccessFromFileUrls = CefState.Disabled;
                browser.RequestHandler = new WebKitRequestHandler();
                browser.LifeSpanHandler = new BrowserLifeSpanHandler(); //  this handles popup windows
                browser.MenuHandler = new WebKitContextMenuHandler(); // override context menu
                browser.IsManipulationEnabled = true; // for touch

                scrollTimer = new DispatcherTimer();
                scrollTimer.Tick += scrollTimer_Tick;
                // scrollTimer fires 500 ms after the last scroll to fade the scroll bar out.
                scrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);

                updateTimer = new DispatcherTimer();
                // The interval is set per request in RequestPreviewUpdate.
                updateTimer.Tick += UpdateTimer_Tick;
            }
            catch (Exception) { }
        }

        private void UpdateTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so each debounced request produces a single Update.
            updateTimer.Stop();
            Update();
        }

        public void OnShowChrome()
        {
        }

        public void OnHideChrome()
        {
        }

        public void ShowRefreshButton()
        {
            pdfPreviewRefreshButton.Visibility = Visibility.Visible;
        }
        public void HideRefreshButton()
        {
            pdfPreviewRefreshButton.Visibility = Visibility.Hidden;
        }

        private void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // In HTML mode a template change reloads the page, quote and filtering settings need
            // the markdown converted again, and body-class settings are applied in place once the
            // template is loaded.
            if (previewType == PreviewType.Html)
            {
                if (e.PropertyName == "CurrentTemplate")
                    loadTemplate();
                else if (new[] {"QuotesStyle", "HideHashtags", "SingleQuotesStyle", "XssFiltering" }.Contains(e.PropertyName))
                {
                    converter.SetQuotesStyle();
                    Update();
                } 
                else if (new[] {"CenterHeadings", "NumberHeadings", "IndentParagraphs",
                        "InvertColors", "FontSizeOverride", "HasDarkMode"}.Contains(e.PropertyName) && isTemplateLoaded)
                {
                    WebKitCommonHelpers.updateBodyClasses(browser, true);     
                }
            }
            else if (previewType == PreviewType.Pdf)
            {
                // In PDF mode, settings that affect PDF layout only make the refresh button
                // visible.
                if (new[] {"CenterHeadings", "NumberHeadings", "IndentParagraphs", "UsePdfHeader", "PdfExportCover",
                            "UsePdfFooter"}
                    .Contains(e.PropertyName))
                    ShowRefreshButton();
            }
        }

        private void injectStyleSheet(string style)
        {
            // wipe out linefeeds - we don't really need them and
            // it helps clean up display of the html  
            var oneLineStyle = StringExtensions.removeNewLines(style);
            // JsonConvert.ToString yields a quoted, escaped JavaScript string literal, so quotes
            // or backslashes in the CSS cannot end the string early.
            var script =
                $"var css = document.createElement('style'); css.type = 'text/css'; css.innerHTML = {JsonConvert.ToString(oneLineStyle)}; document.getElementsByTagName('head')[0].appendChild(css);";

            // inject CSS
            browser.ExecuteJavaScriptAsyncOnMainThread(script);
        }

        // percentage of available vertical space
        private static double PercentScroll(ScrollChangedEventArgs e)
        {
            // denom is the scrollable distance; when it is near zero because content fits the
            // viewport, 1 replaces it to avoid dividing by zero. Example: offset 300, extent 1300,
            // viewport 300 gives 300 / 1000 = 0.3.
            var denom = e.ExtentHeight - e.ViewportHeight;
            return e.VerticalOffset / (Math.Abs(denom) < 0.000001 ? 1 : denom);
        }
        public void SetScrollOffset(Tuple<int, double> position, int additionalOffset, ScrollChangedEventArgs ea)
        {
            // Translates the editor index through mappingMngr, which the converter receives by
            // reference in Update.
            int newIndex = mappingMngr.TranslateIndex(position.Item1);
            try
            {
                if (isBrowserControlLoaded && browser.GetMainFrame() != null)
                {
                    if (previewType == PreviewType.Html)
                    {
                        // HTML mode hands the index, rounded offset and extra offset to the page's
                        // smartScroll function; PDF mode ignores the index and scrolls by the
                        // editor's fractional position instead.
                        var offset = Math.Round(position.Item2);
                        // the smart scroller uses the closest element to scroll to based on the index
                        var script =
                            $"smartScroll({newIndex},{offset},{additionalOffset});";
                        browser.ExecuteJavaScriptAsyncOnMainThread(script);
                    }
                    else
                    {
                        var percent = PercentScroll(ea);
                        if (percent > 0.99)
                        {
                            // Fractions above 0.99 become 1.1, so the computed scrollTop
                            // overshoots the range and the browser clamps it to the bottom.
                            percent = 1.1;
                        }
                         var script = "document.getElementById('viewerContainer').scrollTop = " +
                                           "(document.getElementById('viewer').scrollHeight" +
                                            " - document.documentElement.clientHeight) * " +
                                                percent.ToString().Replace(",", ".") + ";";
                        browser.GetMainFrame()
                            .ExecuteJavaScriptAsync(script);
                    }
                }
            }
            catch (Exception) { }
        }

        private void runTemplateScript()
        {
            // A successful evaluation with a non-null result triggers Update, so content is pushed
            // only after the template's own script has run.
            var jsCallback = WebKitCommonHelpers.TemplateJs();

                browser.Dispatcher.Invoke(new Action(() =>
                {
                    // javascript has an issue with executing asynchronously on multi threaded cefsharp so I explicitly keep it on the same thread
                    browser.GetMainFrame().EvaluateScriptAsync(jsCallback)

                        .ContinueWith(task =>
                        {
                                JavascriptResponse response = task.Result;
                                if (response.Success) 
                                {
                                    if(response.Result != null)
                                        Update();
                                }
                        });
                }
            ));
        }

        public void ShowDevTools()
        {
            browser.ShowDevTools();
        }

        private TimeSpan UpdateTimeInterval(int textLength)
        {
            // Delay grows with document size: under 10000 characters updates at once, under 25000
            // waits 250 ms, otherwise 1000 ms; for example 18000 characters gives 250 ms.
            if (textLength < 10000)
                return TimeSpan.Zero;
            if (textLength < 25000)
                return TimeSpan.FromMilliseconds(250);

            return TimeSpan.FromMilliseconds(1000);
        }

        public void RequestPreviewUpdate()
        {
            // Restarting the timer on each call means rapid edits produce one update after the
            // quiet period rather than one per keystroke.
            updateTimer.Stop();
            var textLength = Editor.Document.TextLength;
            var intervalTimeSpan = UpdateTimeInterval(textLength);
            updateTimer.Interval = intervalTimeSpan;
            updateTimer.Start();
        }

        public void Update()
        {
            // Runs on the UI thread because the editor text and the browser control belong to it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var markdown = Editor.Text;
                if (!isBrowserControlLoaded) return;

                // Update while a PDF is shown switches back to HTML and reloads the template;
                // content follows when the template script, run from FrameLoadEnd, calls Update
                // again.
                if (previewType == PreviewType.Pdf)
                {
                    previewType = PreviewType.Html;
                    loadTemplate();
                    return;
                }

                if (markdown == null) return;

                // Without a loaded template the call is dropped; the template script run after the
                // load calls Update again.
                if (isTemplateLoaded)
                { 
                    var bw = new BackgroundWorker();
                    bw.DoWork += (_, __) =>
                    {
                        // Conversion runs on a worker thread so large documents do not block the
                        // UI; mappingMngr is passed by reference so the conversion can replace the
                        // mapping SetScrollOffset reads.
                        var html = converter.convert(markdown,
                            MarkdownConversionOptions.GenerateSourceIndex,
                            ref mappingMngr, false);

                        var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                        // Any XssFiltering setting other than "none" turns filtering on in the
                        // page's Template.updatePlainContentForKey call.
                        var xssFiltering = App.UserSettings.XssFiltering != "none" ? "true" : "false";
                        // The HTML is embedded as an escaped string literal, and
                        // Template.updateMath runs after the content is replaced.
                        var modifySource = $"Template.updatePlainContentForKey(\"document\",{JsonConvert.ToString(html)}, {xssFiltering});Template.updateMath();";

                        // Set scroll to anchor links when document is rendered
                        modifySource += WebKitCommonHelpers.setScrollToAnchorsOnClickJs();

                        // add the script to update the markdown
                        browser.ExecuteJavaScriptAsyncOnMainThread(modifySource);

                        // update scrollbar heights
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            // New content changes the page height, so the scroll bar range is
                            // recomputed on the UI thread.
                            UpdateScrollBar();
                        });
                    };
                    bw.RunWorkerAsync();
                }
            });
        }
        private void loadPdfJsAsset(string assetName)
        {
            // Resources are looked up as talnelor.Resources plus the asset name; a missing
            // resource registers nothing.
            using (var stream = typeof(MdEditor).Assembly
                .GetManifestResourceStream("talnelor.Resources." + assetName))
            {                
                if (stream != null)
                {
                    var executingPath = Assembly.GetExecutingAssembly().Location;
                    if (!string.IsNullOrEmpty(executingPath))
                    {
                        // Each asset gets a fixed address on the same local host as the viewer
                        // page's base URL given in loadPdf.
                        var url = "http://127.0.0.1/" + assetName;
                        browser.RegisterResourceHandler(url, stream, ResourceHandler.GetMimeType(Path.GetExtension(assetName)));
                    }
                }
            }
        }
        private void mapPdfResource()
        {
            // Nothing is mapped when tempPdfPreviewPath does not name an existing file, and read
            // errors are ignored.
            if (File.Exists(tempPdfPreviewPath))
            {
                try
                {
                    using (var stream = new FileStream(tempPdfPreviewPath, FileMode.Open, FileAccess.Read))
                    {
                        var url = "http://127.0.0.1/preview.pdf";
                        browser.RegisterResourceHandler(url, stream, ResourceHandler.GetMimeType(".pdf"));
                    }
                }
                catch (Exception) { }
            }            
        }

        private void loadPdfJsAssets()
        {
            loadPdfJsAsset("pdf.js");
            loadPdfJsAsset("viewer.css");
            loadPdfJsAsset("viewer.js");
            loadPdfJsAsset("pdf.worker.js");
        }

        public void loadPdf()
        {
            // Assets and the PDF are registered before the viewer page starts loading.
            loadPdfJsAssets();
            mapPdfResource();
            // use dedicated resource loader to keep code clean
            var html = ResourcesHelpers.GetResource("talnelor.Resources.pdfviewer.html");

            if (!string.IsNullOrEmpty(html))
            {
                // An empty viewer resource leaves the current page in place.
                browser.LoadHtml(html, "http://127.0.0.1/pdfviewer.html");
            }
        }

        /// <summary>
        /// Loads the Template into the UI.
        /// </summary>
        private void loadTemplate()
        {
            // Clearing isTemplateLoaded stops Update from pushing content until FrameLoadEnd
            // reports the new page.
            var templateHtml = converter.GetHtmlTemplateDocument();
            isTemplateLoaded = false;
            var folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Custom fonts are set up before the page load starts.
            WebKitCommonHelpers.loadCustomFonts(converter, browser);
            
            browser.LoadHtml(templateHtml, folder);
        }

        private void Browser_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to initialized is handled; load handlers, the template and the
            // boundAsync object are set up at that point.
            if ((bool)e.NewValue)
            {
                isBrowserControlLoaded = true;

                browser.LoadingStateChanged += Browser_LoadingStateChanged;
                browser.FrameLoadEnd += Browser_FrameLoadEnd;
                browser.FrameLoadStart += Browser_FrameLoadStart;

                loadTemplate();

                boundObject = new PreviewWebKitProxy();
               

                // Registered as boundAsync so page script can call the proxy asynchronously; its
                // scroll notifications drive the custom scroll bar.
                browser.JavascriptObjectRepository.Register("boundAsync", boundObject, true, null);
                boundObject.OnScrollChanged += BoundObject_OnScrollChanged;

            }
        }

        private bool IsTemplateUrl(string url)
        {
            // http URLs count only when they are the pdf viewer page, and https URLs also start
            // with http so they never count; any non-http URL counts as the template.
            if (url.StartsWith("http"))
                return url == "http://127.0.0.1/pdfviewer.html";
            return true;
        }

        private void Browser_FrameLoadStart(object sender, FrameLoadStartEventArgs e)
        {
        }

        

        private void Browser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            // Fires for every frame; only template or viewer frames mark the template loaded.
            if (IsTemplateUrl(e.Url))
            {
                isTemplateLoaded = true;
                // In HTML mode body classes, the template script, the windows stylesheet and the
                // scroll bar script are applied to the fresh page; PDF mode only refreshes the
                // scroll bar.
                if (previewType == PreviewType.Html)
                {
                    WebKitCommonHelpers.updateBodyClasses(browser, true);

                    // Run the template Js
                    runTemplateScript();

                    var css = ResourcesHelpers.GetResource("talnelor.Resources.windows.css");
                    if (!string.IsNullOrEmpty(css))
                        injectStyleSheet(css);
                    browser.ExecuteJavaScriptAsyncOnMainThread(WebKitCommonHelpers.scrollBarsManagement());
                }
                // FrameLoadEnd is raised off the WPF UI thread, so scroll bar work goes through
                // the dispatcher.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    UpdateScrollBar();
                });
            }
        }
        private void Browser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e)
        {
        }




        private void BoundObject_OnScrollChanged(object sender, EventArgs e)
        {
            // Page scroll notifications arrive from the bound object off the UI thread; the bar is
            // faded in, the hide timer restarted and its value resynced from the page.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // fade in vertical scroll bar
                var animation = new System.Windows.Media.Animation.DoubleAnimation()
                {
                    To = 1,
                    Duration = TimeSpan.FromSeconds(.2)
                };
                verticalScrollBar.BeginAnimation(Control.OpacityProperty, animation);
                      
                // reset timer - start hide resetting
                scrollTimer.Stop();
                scrollTimer.Start();

                GetBrowserCurrentScrollOffset();

            });
        }


        private void GetBrowserCurrentScrollOffset()
        {
            // The mode picks which position is read: the pdf viewer container's or the window's.
            var js = "";
            if (previewType == PreviewType.Pdf)
            {
                js = "(function() " +
                     "{ var top = document.getElementById('viewerContainer').scrollTop; return top; })();";
            }
            else if (previewType == PreviewType.Html)
            {
                 js = "(function() { var top = (window.pageYOffset ||  document.documentElement.scrollTop)  - " +
                                     "( document.documentElement.clientTop || 0); return top; })();";
             }

            browser.GetMainFrame()
                .EvaluateScriptAsync(js)
                .ContinueWith(t =>
                {
                    if (!t.IsFaulted)
                    {
                        var response = t.Result;

                        // A failed evaluation yields its error message, which fails to parse and
                        // leaves the value at 0; a null result also gives 0.
                        object topOffset = response.Success ? response.Result ?? 0 : response.Message;

                        double result = 0;
                        double.TryParse(topOffset.ToString(), out result); // can fail if invalid result

                        verticalScrollBar.Value = result;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void SetScrollBarMaxValue()
        {
            var js = "";
            if (previewType == PreviewType.Pdf)
            {
                js = "(function() " +
                     "{ var height = document.getElementById('viewerContainer').scrollHeight; return height; })();";
            }
            else if (previewType == PreviewType.Html)
            {
                // HTML height is the largest of the body and root element measurements, covering
                // layouts where either one is taller.
                js = "(function() { var body = document.body, html = document.documentElement; return " +
                     " Math.max( body.scrollHeight, body.offsetHeight, html.clientHeight, html.scrollHeight, html.offsetHeight ); })();";
            }
            browser.GetMainFrame()
                .EvaluateScriptAsync(js)
                .ContinueWith(t =>
                {
                    if (!t.IsFaulted)
                    {
                        var response = t.Result;

                        object height = response.Success ? response.Result ?? 0 : response.Message;

                        int result = 0;
                        // Maximum is the page height minus this control's height; for example a
                        // 3000 pixel page in a 700 pixel control gives 2300.
                        if (int.TryParse(height.ToString(), out result)) // can fail if invalid result
                            verticalScrollBar.Maximum = (int) height - ActualHeight;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void UpdateScrollBar()
        {
            SetScrollBarMaxValue();
            verticalScrollBar.Minimum = 0;
            // A ViewportSize equal to the control height sizes the thumb against the scroll range.
            verticalScrollBar.ViewportSize = ActualHeight;
        }

        private void Browser_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before initialization there is no frame to query, so size changes are ignored.
            if (isBrowserControlLoaded)
                UpdateScrollBar();
        }

        private void VerticalScrollBar_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {
            // Dragging the custom bar scrolls the page to its value, using the viewer container in
            // PDF mode and the window otherwise.
            var script = previewType == PreviewType.Pdf
                ? $"document.getElementById('viewerContainer').scrollTop = {verticalScrollBar.Value}"
                : $"window.scroll(0, {verticalScrollBar.Value})";
            browser.GetMainFrame().EvaluateScriptAsync(script);
        }
        private void scrollTimer_Tick(object sender, EventArgs e)
        {
            // Stopped on each tick so the bar fades out once per idle period.
            scrollTimer.Stop();

            // fade out vertical scroll bar
            var animation = new System.Windows.Media.Animation.DoubleAnimation()
            {
                To = 0,
                Duration = TimeSpan.FromSeconds(.4)
            };
            verticalScrollBar.BeginAnimation(Control.OpacityProperty, animation);
        }

        /// <summary>
        /// Blocks until the script finishes or the timeout passes; returns its result, the error
        /// message on failure, the string "null" for a null result, or null when the browser is not
        /// ready or the task faulted. The continuation runs on the thread pool, so the wait does
        /// not need the calling thread to run it.
        /// </summary>
        public object EvaluateScript(string script, TimeSpan timeout)
        {
            var result = default(object);

            if (browser.IsBrowserInitialized && !browser.IsDisposed)
            {
                browser.EvaluateScriptAsync(script, timeout)
                    .ContinueWith(
                        task =>
                        {
                            if (!task.IsFaulted)
                            {
                                JavascriptResponse response = task.Result;

                                result = !response.Success ? response.Message : response.Result ?? "null";
                            }
                        }, TaskScheduler.Default)
                    .Wait();
            }

            return result;
        }


        private void Browser_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only Alt with the wheel syncs: the page's closestSourceIndex reports the nearest
            // source index, raised through OnSyncScroll when it parses as an integer; plain wheel
            // scrolling is left to the browser.
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
            {
                int sourceIndex = 0;
                const string script = @"closestSourceIndex();";
                browser.GetMainFrame().EvaluateScriptAsync(script)
                    .ContinueWith(t =>
                    {
                        if (!t.IsFaulted)
                        {
                            var response = t.Result;

                            object sourceIdx = response.Success ? response.Result ?? 0 : response.Message;

                            // can fail if invalid result
                            if (int.TryParse(sourceIdx.ToString(), out sourceIndex))
                            {
                                OnSyncScroll?.Invoke(this, new ScrollEventArg(sourceIndex));
                            }
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }
    }
}
