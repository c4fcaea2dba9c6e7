/*
 * Extension methods for the CefSharp WPF browser: one evaluates a script and returns its result or
 * a fallback value, and the other runs script in the main frame from the control's dispatcher
 * thread.
 */
using CefSharp;
using CefSharp.Wpf;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using CefSharp.Wpf.Experimental;

namespace talnelor
{
    public static class BrowserExtensions
    {
        public static async Task<object> EvaluateScript(this ChromiumWebBrowser browser, string script, object defaultValue, TimeSpan timeout)
        {
            // The result stays defaultValue if the browser is not initialized or is disposed, if
            // the evaluation task faults, or if an exception is caught.
            object result = defaultValue;

            if (browser.IsBrowserInitialized && !browser.IsDisposed)
            {
                try
                {
                    await browser.EvaluateScriptAsync(script, timeout).ContinueWith(res =>
                    {
                        if (!res.IsFaulted)
                        {
                            JavascriptResponse response = res.Result;
                            // A successful script that yields null or undefined returns the string
                            // "null", and a failed one returns the error message instead of a
                            // value.
                            result = response.Success ? (response.Result ?? "null") : response.Message;
                        }
                    }).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Console.WriteLine((e.InnerException ?? e).Message);
                }
            }

            return result;
        }

        public static void ExecuteJavaScriptAsyncOnMainThread(this ChromiumWebBrowserWithTouchSupport browser, string js)
        {
            // Dispatcher.Invoke blocks the caller until the delegate has queued the script on the
            // UI thread.
            browser.Dispatcher.Invoke(() =>
            {
                browser.GetMainFrame().ExecuteJavaScriptAsync(js);
            });
        }
    }
}
