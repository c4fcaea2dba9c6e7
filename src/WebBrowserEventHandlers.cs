/*
 * BrowserLifeSpanHandler cancels every popup request: absolute http, https and mailto targets are
 * handed to the shell, and targets whose file name has a hash fragment scroll the opener's main
 * frame to the element with that id. PreviewAutomationPeer presents the browser control to UI
 * Automation as a read-only Document with an empty value, and its text pattern members throw
 * NotImplementedException.
 */
using CefSharp.Wpf.Experimental;
using CefSharp;
using System;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Diagnostics;
using System.IO;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using CefSharp.Wpf;

namespace talnelor
{
    public class BrowserLifeSpanHandler : ILifeSpanHandler
    {
        // 这个方法会在浏览器执行回调请求时调用。targetDisposition枚举会告诉你回调被触发的上下文。
        // 如果你要先取消浏览器回调，你需要返回True。否则返回False允许它继续。
        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // The out parameter must be assigned before any return, including the one after a
            // caught exception.
            newBrowser = null;
            try
            {
                //处理脚注跳转报错的问题
                String fileName = System.IO.Path.GetFileName(targetUrl);
                string jumpToHash = string.Empty;

                // GetFileName keeps everything after the last path separator, so "notes.html#fn1"
                // gives "fn1" below, taken after the first '#'.
                if (fileName.Contains("#"))
                {
                    jumpToHash = fileName.Substring(fileName.IndexOf("#") + 1);
                }


                //直接跳转，用外部浏览器
                if (string.IsNullOrEmpty(jumpToHash) || IsExternalLink(targetUrl))
                {
                    // Only absolute http, https and mailto links go to the shell, with or without
                    // a hash; any other target without a hash is cancelled with no action.
                    if (IsExternalLink(targetUrl))
                    {
                        System.Diagnostics.Process.Start(targetUrl);
                    }
                    // Returning true cancels the popup, so no new browser window is ever created
                    // here.
                    return true;
                }


                //在客户端内跳转到脚注对应的段落
                string escapedHash = jumpToHash.Replace("\\", "\\\\").Replace("'", "\\'");
                // Backslashes and single quotes in the hash are escaped first so the id stays
                // inside the single-quoted JavaScript string.
                var scrollIntoViewJS = "var anchor = document.getElementById('" + escapedHash + "');" +
                      "if (anchor !=null) { anchor.scrollIntoView(); }";


                // The scroll runs in the page that requested the popup, and a missing element is
                // ignored by the null check in the script.
                browserControl.GetMainFrame().ExecuteJavaScriptAsync(scrollIntoViewJS);
            }
            catch (Exception)
            {
            }

            // True is returned even when an exception was swallowed, so the popup is still
            // cancelled.
            return true;
        }

        private static bool IsExternalLink(string url)
        {
            Uri uri;
            // Relative URLs and strings that are not valid URIs are not treated as external.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return false;

            return uri.Scheme == Uri.UriSchemeHttp
                || uri.Scheme == Uri.UriSchemeHttps
                || uri.Scheme == Uri.UriSchemeMailto;
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser) { }

        /// <summary>
        /// Returning false lets the close proceed normally.
        /// </summary>
        public bool DoClose(IWebBrowser browserControl, IBrowser browser) { return false; }
        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser) { }

    }

    /// <summary>
    /// Automation peer for the touch-enabled browser control, reported as a Document that is
    /// read-only.
    /// </summary>
    class PreviewAutomationPeer : FrameworkElementAutomationPeer, IValueProvider, ITextProvider
    {
        public bool IsReadOnly
        {
            get { return true; }
        }

        public PreviewAutomationPeer(ChromiumWebBrowserWithTouchSupport owner) : base(owner)
        {
        }

        void OnSelectionChanged(object sender, EventArgs e)
        {
            RaiseAutomationEvent(AutomationEvents.TextPatternOnTextSelectionChanged);
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Document;
        }

        internal IRawElementProviderSimple Provider
        {
            // Wraps this peer as the raw provider that UI Automation clients call.
            get { return ProviderFromPeer(this); }
        }

        #region ITextProvider Implementation

        ITextRangeProvider ITextProvider.DocumentRange
        {
            // The text pattern members throw, so a client that asks for text ranges gets an
            // exception instead of content.
            get { throw new NotImplementedException(); }
        }

        SupportedTextSelection ITextProvider.SupportedTextSelection
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region IValueProvider Implementation

        /// <summary>
        /// Value changes are ignored because the peer is read-only, and Value always reads as
        /// empty.
        /// </summary>
        public void SetValue(string value)
        {
        }

        public string Value
        {
            get { return ""; }
        }

        #endregion

        #region ITextProvider Implemenation


        ITextRangeProvider[] ITextProvider.GetSelection()
        {
            throw new NotImplementedException();
        }

        ITextRangeProvider[] ITextProvider.GetVisibleRanges()
        {
            throw new NotImplementedException();
        }

        ITextRangeProvider ITextProvider.RangeFromChild(IRawElementProviderSimple childElement)
        {
            throw new NotImplementedException();
        }

        ITextRangeProvider ITextProvider.RangeFromPoint(Point screenLocation)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
