// Stand-in for the CefSharp browser engine, written for this build: the interfaces, enums and
// event arguments the program uses. No page is rendered and no script is run.
using System;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser
    {
        event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        void Load(string url);
    }

    public interface IBrowser { }

    public interface IFrame
    {
        void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1);
        Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null, bool useImmediatelyInvokedFuncExpression = false);
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public interface IContextMenuParams { }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IRunContextMenuCallback { }

    public interface IWindowInfo { }

    public interface IPopupFeatures { }

    public interface IBrowserSettings
    {
        CefState UniversalAccessFromFileUrls { get; set; }
        CefState FileAccessFromFileUrls { get; set; }
    }

    public interface ILifeSpanHandler
    {
        bool OnBeforePopup(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
        void OnAfterCreated(IWebBrowser chromiumWebBrowser, IBrowser browser);
        bool DoClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
        void OnBeforeClose(IWebBrowser chromiumWebBrowser, IBrowser browser);
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IRequestHandler
    {
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
        bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture);
    }

    public interface IJavascriptObjectRepository
    {
        void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null);
    }

    public class BindingOptions { }

    public enum CefState
    {
        /// <summary>
        /// Enabled is 0 here, so an unset setting reads as Enabled; CefSharp's CefState starts with
        /// Default, then Enabled and Disabled.
        /// </summary>
        Enabled,
        Disabled
    }

    public enum WindowOpenDisposition
    {
        /// <summary>
        /// NewForegroundTab is 0 here; CefSharp's enum begins with Unknown and CurrentTab, so the
        /// numeric values differ.
        /// </summary>
        NewForegroundTab,
        NewBackgroundTab
    }

    public enum CefMenuCommand
    {
    }

    [Flags]
    public enum CefEventFlags
    {
    }

    public enum CefPdfPrintMarginType
    {
        /// <summary>
        /// None is 0 here; CefSharp's margin type puts Default first.
        /// </summary>
        None
    }

    public class PdfPrintSettings
    {
        public bool BackgroundsEnabled { get; set; }
        public bool HeaderFooterEnabled { get; set; }
        public bool Landscape { get; set; }
        public CefPdfPrintMarginType MarginType { get; set; }
        public int PageWidth { get; set; }
        public int PageHeight { get; set; }
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading) { IsLoading = isLoading; }
        public bool IsLoading { get; }
    }

    public class FrameLoadStartEventArgs : EventArgs
    {
    }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public FrameLoadEndEventArgs(string url) { Url = url; }
        public string Url { get; }
    }
}
