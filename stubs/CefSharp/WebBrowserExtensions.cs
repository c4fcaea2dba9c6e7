// Stand-in for the CefSharp browser engine, written for this build: the browser calls the program
// makes. Scripts are not run (every evaluation answers Success=false), resources are not served,
// PDF printing writes no file and reports false.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CefSharp
{
    public static class WebBrowserExtensions
    {
        private static readonly IFrame mainFrame = new Frame();

        /// <summary>
        /// Every browser gets the same frame object here; CefSharp returns each browser's own main
        /// frame.
        /// </summary>
        public static IFrame GetMainFrame(this IWebBrowser browser) => mainFrame;

        public static bool LoadHtml(this IWebBrowser browser, string html, string url)
        {
            browser.Load(url);
            return true;
        }

        public static void RegisterResourceHandler(this IWebBrowser browser, string url, Stream stream, string mimeType = "text/html")
        {
        }

        public static Task<JavascriptResponse> EvaluateScriptAsync(this IWebBrowser browser, string script, TimeSpan? timeout = null)
        {
            return browser.GetMainFrame().EvaluateScriptAsync(script, timeout: timeout);
        }

        /// <summary>
        /// Nothing opens here; CefSharp shows a developer tools window.
        /// </summary>
        public static void ShowDevTools(this IWebBrowser browser)
        {
        }

        public static Task<bool> PrintToPdfAsync(this IWebBrowser browser, string path, PdfPrintSettings settings = null)
        {
            return Task.FromResult(false);
        }

        private class Frame : IFrame
        {
            public void ExecuteJavaScriptAsync(string code, string scriptUrl = "about:blank", int startLine = 1)
            {
            }

            public Task<JavascriptResponse> EvaluateScriptAsync(string script, string scriptUrl = "about:blank", int startLine = 1, TimeSpan? timeout = null, bool useImmediatelyInvokedFuncExpression = false)
            {
                return Task.FromResult(new JavascriptResponse { Success = false, Message = "Scripts are not run in this build." });
            }
        }
    }

    public class ResourceHandler
    {
        public static string GetMimeType(string extension)
        {
            return System.Web.MimeMapping.GetMimeMapping("file" + extension);
        }
    }

    public class BrowserSettings : IBrowserSettings
    {
        public CefState UniversalAccessFromFileUrls { get; set; }
        public CefState FileAccessFromFileUrls { get; set; }
    }

    public class JavascriptObjectRepository : IJavascriptObjectRepository
    {
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        public void Register(string name, object objectToBind, bool isAsync = false, BindingOptions options = null)
        {
            objects[name] = objectToBind;
        }
    }
}
