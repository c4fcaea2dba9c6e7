// Stand-in for CefSharp's WPF browser control (ChromiumWebBrowser, ChromiumWebBrowserWithTouchSupport)
// and CefSharp.Handler.RequestHandler, written for this build. The control renders nothing: it
// counts as initialized once it is loaded, and a Load reports the load started and finished
// without fetching anything.
using System;
using System.Windows;
using System.Windows.Controls;
using CefSharp;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : ContentControl, IWebBrowser
    {
        public ChromiumWebBrowser()
        {
            BrowserSettings = new BrowserSettings();
            JavascriptObjectRepository = new JavascriptObjectRepository();
            Loaded += OnLoaded;
        }

        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler<FrameLoadStartEventArgs> FrameLoadStart;
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;

        public bool IsBrowserInitialized { get; private set; }
        /// <summary>
        /// Nothing in this stub sets IsDisposed to true; CefSharp sets it when the control is
        /// disposed.
        /// </summary>
        public bool IsDisposed { get; private set; }
        public IBrowserSettings BrowserSettings { get; set; }
        public IRequestHandler RequestHandler { get; set; }
        public ILifeSpanHandler LifeSpanHandler { get; set; }
        public IContextMenuHandler MenuHandler { get; set; }
        public IJavascriptObjectRepository JavascriptObjectRepository { get; }

        public void Load(string url)
        {
            // The events are raised later on the WPF dispatcher thread here; CefSharp raises them
            // on its own threads, not the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
                FrameLoadStart?.Invoke(this, new FrameLoadStartEventArgs());
                // The load end carries only the url here; CefSharp's also reports the browser, the
                // frame and the HTTP status code.
                FrameLoadEnd?.Invoke(this, new FrameLoadEndEventArgs(url));
                LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
            }));
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (IsBrowserInitialized || IsDisposed)
                return;
            IsBrowserInitialized = true;
            IsBrowserInitializedChanged?.Invoke(this, new DependencyPropertyChangedEventArgs(IsBrowserInitializedProperty, false, true));
        }

        private static readonly DependencyProperty IsBrowserInitializedProperty =
            DependencyProperty.Register("IsBrowserInitialized", typeof(bool), typeof(ChromiumWebBrowser));
    }
}

namespace CefSharp.Wpf.Experimental
{
    public class ChromiumWebBrowserWithTouchSupport : CefSharp.Wpf.ChromiumWebBrowser
    {
    }
}

namespace CefSharp.Handler
{
    public class RequestHandler : IRequestHandler
    {
        bool IRequestHandler.OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
            => OnBeforeBrowse(chromiumWebBrowser, browser, frame, request, userGesture, isRedirect);

        bool IRequestHandler.OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
            => OnOpenUrlFromTab(chromiumWebBrowser, browser, frame, targetUrl, targetDisposition, userGesture);

        protected virtual bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
        {
            return false;
        }

        protected virtual bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
        {
            return false;
        }
    }
}
