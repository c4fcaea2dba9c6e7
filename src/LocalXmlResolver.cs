/*
 * Resolves file URIs against one fixed folder, keeping only each file name. document.xml.rels is
 * looked up in that folder's _rels subfolder. A missing file gives null, and non-file URIs use the
 * default XmlUrlResolver behavior.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace talnelor {
    public class LocalXmlResolver : System.Xml.XmlUrlResolver {
        private string baseDir = string.Empty;

        public LocalXmlResolver(string baseDirectory) {
            this.baseDir = baseDirectory;
        }

        public override object GetEntity(System.Uri absoluteUri, string role, System.Type ofObjectToReturn) {
            if (absoluteUri.IsFile) {
                // Extract the filename from URI:
                string filename = Path.GetFileName(absoluteUri.LocalPath);

                string absolutPath;
                if (absoluteUri.AbsolutePath.EndsWith("document.xml.rels")) {
                    absolutPath = Path.Combine(Path.Combine(this.baseDir, "_rels"), filename);
                }
                else {
                    absolutPath = Path.Combine(this.baseDir, filename);
                }

                if (System.IO.File.Exists(absolutPath)) {
                    return (new FileStream(absolutPath, FileMode.Open, FileAccess.Read, FileShare.Read));
                }

                return null;
            }

            return base.GetEntity(absoluteUri, role, ofObjectToReturn);
        }
    }
}
