/*
 * Packs a markdown document and its local images into a zip the user picks. Export builds a random
 * folder under the system temp path and writes info.json from TextPackInfo. It copies each local
 * image referenced as ![..](..) into an assets subfolder and rewrites those references to
 * ./assets/ paths. It then writes the result as text.md and zips the whole folder. isLocalImage
 * and extractImgPath decide which references are copied and from where.
 */
using Ionic.Zip;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace talnelor {
    /// <summary>
    /// Json.NET serializes the public properties, so their names become the keys of info.json.
    /// </summary>
    class TextPackInfo {
        int _version = 2;
        string _type = "net.daringfireball.markdown";
        bool _transcient = false;
        string _creatorURL = Utility.ExecutingAssembly();
        string _creatorIdentifier = "com.dalletro.smartdown2";
        string _sourceURL = null;

        public TextPackInfo() { }

        public int version { get { return _version; } set { _version = value; } }
        public string type { get { return _type; } set { _type = value; } }
        public bool transcient { get { return _transcient; } set { _transcient = value; } }
        public string creatorURL { get { return _creatorURL; } set { _creatorURL = value; } }
        public string creatorIdentifier { get { return _creatorIdentifier; } set { _creatorIdentifier = value; } }
        public string sourceURL { get { return _sourceURL; } set { _sourceURL = value; } }

    }
    class TextPackExporter {

        public TextPackExporter() { 
        }

        /// <summary>
        /// Any reference containing http anywhere, including https links, counts as remote and is
        /// left alone.
        /// </summary>
        public static bool isLocalImage(string mdImg) {
            return !mdImg.Contains("http");
        }

        /// <summary>
        /// Takes the text of the first parenthesized group and cuts it at the first double quote,
        /// dropping a title. Example: ![a](img/p.png "T") yields "img/p.png " with the space before
        /// the quote kept.
        /// </summary>
        public static string extractImgPath(string mdImg) {
            Regex rx = new Regex(@"\(.*?\)");
            Match match = rx.Match(mdImg);

            if (match.Success) {
                var result = match.Value.Trim(new [] { '(', ')' }).Split(new [] { "\"" }, StringSplitOptions.None);

                if (result.Length > 0) {
                    return result[0];
                }
            }

            return "";
        }

        public static bool Export(string sourceText, string sourceFileName, string exportPath) {
            var tempDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var md = sourceText;

            Directory.CreateDirectory(tempDir);

            var info = new TextPackInfo();
            // Uri needs an absolute path here; its AbsoluteUri form is stored as sourceURL.
            var original_uri = new Uri(sourceFileName);
            info.sourceURL = original_uri.AbsoluteUri;

            File.WriteAllText(Path.Combine(tempDir, "info.json"), JsonConvert.SerializeObject(info, Formatting.Indented));

            // export all image in document into textpack then replace image with relative path in md
            var assetsPath = Path.Combine(tempDir, "assets");
            Directory.CreateDirectory(assetsPath);

            // find all ![]() in document
            var regexImg = new Regex(@"!\[.*?\]\(.*?\)");
            // Distinct means each identical reference is handled once, and its single Replace
            // below updates every occurrence of it.
            var matches = regexImg.Matches(sourceText).Cast<Match>().Select(m => m.Value).Distinct().ToList();

            foreach (var m in matches) {
                if (isLocalImage(m)) {
                    // extract path;
                    string imgPath = extractImgPath(m);

                    if (!string.IsNullOrEmpty(imgPath)) {
                        // create new path, numbered when another image took the file name
                        var newImgPath = Path.Combine(assetsPath, Path.GetFileName(imgPath));
                        // Example: a second photo.png becomes photo-2.png, and a third becomes
                        // photo-3.png.
                        for (int i = 2; File.Exists(newImgPath); i++) {
                            newImgPath = Path.Combine(assetsPath, Path.GetFileNameWithoutExtension(imgPath) + "-" + i + Path.GetExtension(imgPath));
                        }
                        // copy to new path; a relative path is taken from the document's folder
                        File.Copy(Path.Combine(Path.GetDirectoryName(sourceFileName), imgPath), newImgPath);
                        // replace path with relative path, in this image reference only
                        md = md.Replace(m, m.Replace(imgPath, Path.Combine("./assets/", Path.GetFileName(newImgPath))));
                    }
                }
            }

            File.WriteAllText(Path.Combine(tempDir, "text.md"), md);

            var saved = true;
            using (ZipFile zip = new ZipFile()) {
                // The empty archive path puts info.json, text.md and assets at the root of the
                // zip.
                zip.AddDirectory(tempDir, "");
                try {
                    var dlg = new SaveFileDialog() {
                        DefaultExt = ".zip",
                        Filter = "TextPack documents (.zip)|*.zip"
                    };

                    var result = dlg.ShowDialog();

                    if (result == true) {
                        zip.Save(dlg.FileName);
                        MessageBox.Show("Export Done");
                    }
                } catch (Exception) {
                    saved = false;
                    MessageBox.Show("An error occured saving your file", "iA Writer TextPack Export", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }

            // The temp folder is removed whether or not the user saved; true is returned even when
            // canceled, false when saving failed.
            Directory.Delete(tempDir, true);
            return saved;
        }
    }
}
