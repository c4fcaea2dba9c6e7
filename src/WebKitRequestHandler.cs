/*
 * Customizes browser navigation: URLs containing a fragment are cancelled in OnBeforeBrowse, and
 * links sent to a new tab are handed to the operating system's default handler instead of opening
 * in the browser.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using CefSharp;
using CefSharp.Handler;

namespace talnelor
{
    class WebKitRequestHandler : RequestHandler
    {
        protected override bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame,
            IRequest request, bool userGesture, bool isRedirect)
        {            
            // Returning true cancels the navigation, so any URL with a # anywhere is not browsed
            // to.
            if (request.Url.Contains("#"))
                return true;
            
            return false;
        }

        protected override bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition,
            bool userGesture)
        {
            if (targetDisposition == WindowOpenDisposition.NewBackgroundTab ||
                targetDisposition == WindowOpenDisposition.NewForegroundTab)
            {
                try
                {
                    Uri uri;
                    // Only absolute http, https and mailto URLs are started, and the tab request
                    // is consumed whether or not one was opened.
                    if (Uri.TryCreate(targetUrl, UriKind.Absolute, out uri) &&
                        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps ||
                         uri.Scheme == Uri.UriSchemeMailto))
                        Process.Start(uri.AbsoluteUri);
                }
                catch (Exception) { }
                return true;
            }

            return false;
        }
    }
}
