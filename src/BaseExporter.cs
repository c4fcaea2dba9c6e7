/*
 * Drives an export through one Chromium browser that all exporters share. ExportAsync and
 * ExportAsyncTemp store the markdown, target file name and temp folder in instance fields. If the
 * browser does not exist yet, they create it inside browserGridHost; otherwise they call
 * startExportProcessAsync at once. On first creation the start waits until the browser reports it
 * is initialized. At that point a WebKitProxy is registered under the JavaScript name "boundAsync"
 * and the export begins. Subclasses supply startExportProcessAsync and runPostLoadScript, and
 * report the outcome through ExportDone or ExportCanceled.
 */
using CefSharp;
using CefSharp.Wpf;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace talnelor {
    abstract class BaseExporter {
        /// <summary>
        /// Static, so the browser is created once per process and shared by every exporter
        /// instance; once true, later exports skip initializeBrowser entirely.
        /// </summary>
        protected static bool isBrowserInitialized = false;
        protected string finalFileName = null;
        protected string markdown = null;
        protected string tempDirectory = null;

        #region pdf export
        /// <summary>
        /// Shared like the flag above, so a later exporter reuses the control that an earlier one
        /// placed in its grid.
        /// </summary>
        static protected ChromiumWebBrowser browser = null;
        static protected WebKitProxy boundObject = null;

        /// <summary>
        /// browserGridHost must be set before this call, because the control is added to it. The
        /// export starts only from the initialized handler below, not from here.
        /// </summary>
        protected void initializeBrowser() {
            var requestHandler = new WebKitRequestHandler();

            browser = new ChromiumWebBrowser() {
            };
            browserGridHost.Children.Add(browser);

            browser.IsBrowserInitializedChanged += this.Browser_BrowserInitialized;

            browser.RequestHandler = requestHandler;
        }

        /// <summary>
        /// It unsubscribes itself, so it runs only on the first initialization change. The task
        /// from startExportProcessAsync is not awaited, so the export carries on after this handler
        /// returns.
        /// </summary>
        async private void Browser_BrowserInitialized(object sender, DependencyPropertyChangedEventArgs e) {
            isBrowserInitialized = true;
            browser.IsBrowserInitializedChanged -= this.Browser_BrowserInitialized;
            boundObject = new WebKitProxy();

            // Registered before the export starts, so page scripts can already reach the proxy as
            // boundAsync.
            browser.JavascriptObjectRepository.Register("boundAsync", boundObject, isAsync: true, options: null);
            startExportProcessAsync();
        }

        abstract protected Task startExportProcessAsync();

        /// <summary>
        /// Same flow as ExportAsync, but the caller gives the path instead of a save dialog, and
        /// exportFormat is not used. True means the export was started, not finished; completion
        /// arrives through ExportDone.
        /// </summary>
        async public Task<bool> ExportAsyncTemp(string md, ExportFormat exportFormat, string exportPath) {
            try {
                markdown = md;
                tempDirectory = App.TempPath;
                finalFileName = exportPath;

                // The fields are set before either branch because startExportProcessAsync reads
                // them, whether it runs now or after initialization.
                if (!isBrowserInitialized) {
                    initializeBrowser();
                }
                else {
                    startExportProcessAsync();
                }

                return true;
            }
            catch (Exception ex) {
                return false;
            }
        }

        /// <summary>
        /// The dialog's extension and filter follow exportFormat; any other format leaves them
        /// unset. Returns true both when the export starts and when the user cancels (which raises
        /// ExportCanceled). Returns false only when an exception is caught, after a localized error
        /// box for Pdf or Word.
        /// </summary>
        async public Task<bool> ExportAsync(string md, ExportFormat exportFormat) {
            try {
                var dlg = new SaveFileDialog() {
                    FileName = SdApp.GetInstance().FileMngr.CurrentFileName(),
                };

                switch (exportFormat) {
                    case ExportFormat.Pdf:
                        dlg.DefaultExt = ".pdf";
                        dlg.Filter = "PDF documents (.pdf)|*.pdf";
                        break;
                    case ExportFormat.Word:
                        dlg.DefaultExt = ".docx";
                        dlg.Filter = "MS Word documents (.docx)|*.docx";
                        break;
                    case ExportFormat.Html:
                        dlg.DefaultExt = ".html";
                        dlg.Filter = "Html documents (.html)|*.html";
                        break;
                }

                var result = dlg.ShowDialog();

                // ShowDialog returns a nullable bool, so only an explicit true counts as
                // confirmation.
                if (result == true) {
                    markdown = md;
                    finalFileName = dlg.FileName;
                    tempDirectory = App.TempPath;

                    if (!isBrowserInitialized) {
                        initializeBrowser();
                    }
                    else {
                        startExportProcessAsync();
                    }
                }
                else {
                    NotifyExportCanceled();
                }

                return true;
            }
            catch (Exception ex) {
                switch (exportFormat) {
                    case ExportFormat.Pdf:
                        MessageBox.Show($"{TranslationProvider.Translate("pdf-export-error")}\n{ex.ToString()}", TranslationProvider.Translate("pdf-export"), MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case ExportFormat.Word:
                        MessageBox.Show($"{TranslationProvider.Translate("word-export-error")}\n{ex.ToString()}", TranslationProvider.Translate("word-export"), MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                }
                return false;
            }
        }

        /// <summary>
        /// Never unsubscribes, so it runs the post-load script each time a load ends while
        /// attached.
        /// </summary>
        protected void Browser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs e) {
            //Wait for the Page to finish loading
            if (!e.IsLoading) {
                runPostLoadScript();
            }
        }


        /// <summary>
        /// Returns a task that completes when the browser next stops loading. The handler is
        /// attached before LoadHtml, so an immediate load end is not missed, and it removes itself
        /// so it fires once. With null or empty html nothing is loaded, and the task waits for
        /// whatever load ends next. The assembly folder is passed as the base URL, so relative
        /// links in the html resolve against it.
        /// </summary>
        public Task LoadHtmlAsync(IWebBrowser browser, string html) {
            // RunContinuationsAsynchronously keeps awaiting code from running inline inside the
            // browser's event callback.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            EventHandler<LoadingStateChangedEventArgs> handler = null;
            handler = (sender, args) =>
            {
                //Wait for while page to finish loading (not just the first frame)
                if (!args.IsLoading) {
                    browser.LoadingStateChanged -= handler;
                    tcs.TrySetResult(true);
                }
            };

            browser.LoadingStateChanged += handler;

            if (!string.IsNullOrEmpty(html)) {
                var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                browser.LoadHtml(html, directory);
            }
            return tcs.Task;
        }

        /// <summary>
        /// Same completion pattern as LoadHtmlAsync, but it navigates to an address; it is static
        /// because it uses no instance state.
        /// </summary>
        public static Task LoadPageAsync(IWebBrowser browser, string address = null) {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            EventHandler<LoadingStateChangedEventArgs> handler = null;
            handler = (sender, args) =>
            {
                //Wait for while page to finish loading (not just the first frame)
                if (!args.IsLoading) {
                    browser.LoadingStateChanged -= handler;
                    tcs.TrySetResult(true);
                }
            };

            browser.LoadingStateChanged += handler;

            if (!string.IsNullOrEmpty(address)) {
                browser.Load(address);
            }
            return tcs.Task;
        }

        abstract protected void runPostLoadScript();

        #endregion

        /// <summary>
        /// Must be set before the first export, since initializeBrowser adds the browser to this
        /// grid.
        /// </summary>
        public System.Windows.Controls.Grid browserGridHost { get; set; }
        public MarkDownConverter converter { get; set; }

        /// <summary>
        /// Passes finalFileName, the path chosen or given for the current export.
        /// </summary>
        public void NotifyExportDone() {
            this.ExportDone?.Invoke(this, new FileEventArgs(this.finalFileName));
        }

        public void NotifyExportCanceled() {
            this.ExportCanceled?.Invoke(this, new EventArgs());
        }

        public event EventHandler<FileEventArgs> ExportDone;
        public event EventHandler ExportCanceled;
    }
}
