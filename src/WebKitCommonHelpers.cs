/*
 * Builds the script and CSS classes injected into the rendered page and registers bundled fonts
 * with the browser. TemplateJs joins three embedded scripts in a fixed order; classes turns the
 * current user settings into a class list, which setClassesJs and updateBodyClasses write onto the
 * html element. loadCustomFonts registers the .ttf and .woff2 files from three subfolders of the
 * assembly's fonts folder as resource handlers under the converter's base path.
 */
using CefSharp;
using System;
using System.Linq;
using System.Text;

namespace talnelor
{
    class WebKitCommonHelpers
    {
        /// <summary>
        /// Picks the first bucket whose upper bound the size reaches: 17 gives content-size-l, 50
        /// gives content-size-8xl, and zero or a negative size gives content-size-4xs.
        /// </summary>
        static string contentSizeClass(int fontSize)
        {
            if (fontSize <= 11)
                return "content-size-4xs";
            else if (fontSize <= 12)
                return "content-size-3xs";
            else if (fontSize <= 13)
                return "content-size-2xs";
            else if (fontSize <= 14)
                return "content-size-xs";
            else if (fontSize <= 15)
                return "content-size-s";
            else if (fontSize <= 16)
                return "content-size-m";
            else if (fontSize <= 18)
                return "content-size-l";
            else if (fontSize <= 20)
                return "content-size-xl";
            else if (fontSize <= 24)
                return "content-size-2xl";
            else if (fontSize <= 28)
                return "content-size-3xl";
            else if (fontSize <= 32)
                return "content-size-4xl";
            else if (fontSize <= 36)
                return "content-size-5xl";
            else if (fontSize <= 42)
                return "content-size-6xl";
            else if (fontSize <= 48)
                return "content-size-7xl";
            else
                return "content-size-8xl";
        }

        public static string TemplateJs()
        {
            string purify = ResourcesHelpers.GetResource("talnelor.Resources.purify.min.js");
            string custom = ResourcesHelpers.GetResource("talnelor.Resources.custom.js");
            string js = ResourcesHelpers.GetResource("talnelor.Resources.Template.js");

            // Newlines keep the last line of one script from running into the first line of the
            // next.
            return purify + "\n" + custom + "\n" + js;
        }

        public static string classes(bool isPreview)
        {
            // Every name is followed by a space, so the result always starts with "windows " and
            // ends with a trailing space.
            var classes = new StringBuilder("windows ");

            if (isPreview)
            {
                // Night mode applies when exactly one of InvertColors and HasDarkMode is true;
                // when both are true they cancel out.
                if (App.UserSettings.InvertColors && !App.UserSettings.HasDarkMode || !App.UserSettings.InvertColors && App.UserSettings.HasDarkMode)
                    classes.Append("night-mode ");

                // Night mode and the font size class are added only for the preview, while the
                // heading and paragraph classes apply in both cases.
                classes.Append(contentSizeClass(App.UserSettings.FontSizeOverride) + " ");
            }

            if (App.UserSettings.CenterHeadings)
                classes.Append("center-headings ");

            if (App.UserSettings.IndentParagraphs)
                classes.Append("indent-paragraphs ");

            if (App.UserSettings.NumberHeadings)
                classes.Append("number-headings ");

            return classes.ToString();
        }

        public static string setClassesJs(bool isPreview)
        {
            // Assigning className replaces every existing class on the html element. The names
            // come only from fixed literals, so no quoting is needed.
            return "document.getElementsByTagName('html')[0].className='" + classes(isPreview) + "';";
        }

        public static string scrollBarsManagement()
        {
            return ResourcesHelpers.GetResource("talnelor.Resources.scrollhelpers.js");
        }

        public static string setScrollToAnchorsOnClickJs()
        {
            return ResourcesHelpers.GetResource("talnelor.Resources.windows.js");
        }

        public static void updateBodyClasses(IWebBrowser browser, bool isPreview)
        {
            try
            {
                string script = setClassesJs(isPreview);

                // Exceptions are swallowed, so a call made when the frame cannot be reached does
                // nothing.
                browser.GetMainFrame().ExecuteJavaScriptAsync(script);
            }
            catch (Exception)
            {
            }
        }

        public static void loadCustomFontsFolder(string fontFolderPath, MarkDownConverter converter, IWebBrowser browser)
        {
            if (System.IO.Directory.Exists(fontFolderPath))
            {
                // Only files directly in the folder are listed; subfolders are not searched.
                var files = System.IO.Directory.GetFiles(fontFolderPath);

                foreach (var file in files)
                {
                    // EndsWith is case-sensitive here, so a file ending in ".TTF" is skipped.
                    if (file.EndsWith(".ttf"))
                    {
                        using (var stream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            // TrueType fonts are served under a "/font/" subpath, while the woff2
                            // files below go directly under the base path.
                            var path = converter.GetBasePath() + "/font/" + System.IO.Path.GetFileName(file);
                            browser.RegisterResourceHandler(path, stream, CefSharp.ResourceHandler.GetMimeType(".ttf"));
                        }
                    }
                    else if (file.EndsWith(".woff2"))
                    {
                        using (var stream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                        {
                            var path = converter.GetBasePath() + "/" + System.IO.Path.GetFileName(file);
                            browser.RegisterResourceHandler(path, stream, CefSharp.ResourceHandler.GetMimeType(".woff2"));
                        }
                    }
                }
            }
        }

        public static void loadCustomFonts(MarkDownConverter converter, IWebBrowser browser)
        {
            // If the fonts folder next to the assembly is missing, no fonts are registered and no
            // error is raised.
            var baseFontFolderPath = System.IO.Path.Combine(Utility.AssemblyFolder(), "fonts");

            if (System.IO.Directory.Exists(baseFontFolderPath))
            {

                var additionalFolder = System.IO.Path.Combine(baseFontFolderPath, "Additional");
                var coreFolder = System.IO.Path.Combine(baseFontFolderPath, "Core-Variable");
                var katexFolder = System.IO.Path.Combine(baseFontFolderPath, "KaTeX");

                // The subfolders are registered in a fixed order, and a missing subfolder is
                // skipped by the existence check in loadCustomFontsFolder.
                loadCustomFontsFolder(additionalFolder, converter, browser);
                loadCustomFontsFolder(coreFolder, converter, browser);
                loadCustomFontsFolder(katexFolder, converter, browser);
            }
        }
    }
}
