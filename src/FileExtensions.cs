using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace talnelor
{
    /// <summary>
    /// File and folder helpers used by the library, the converter and the export dialogs.
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>
        /// The display name a folder's desktop.ini gives it (e.g. a localized "Documents"), or null.
        /// </summary>
        public static string GetLocalizedResourceName(this string path)
        {
            var desktopIni = Path.Combine(path, "desktop.ini");
            if (!File.Exists(desktopIni))
            {
                return null;
            }
            foreach (var line in File.ReadAllLines(desktopIni))
            {
                if (line.StartsWith("LocalizedResourceName=", StringComparison.OrdinalIgnoreCase))
                {
                    var resource = line.Substring(line.IndexOf('=') + 1).Trim();
                    if (!resource.StartsWith("@"))
                    {
                        return resource;
                    }
                    var name = new StringBuilder(1024);
                    return Win32.SHLoadIndirectString(resource, name, name.Capacity, IntPtr.Zero) == 0 ? name.ToString() : null;
                }
            }
            return null;
        }

        /// <summary>
        /// True when path is a folder that holds at least one file, in any subfolder.
        /// </summary>
        public static bool HasFilesInFolder(string path)
        {
            return Directory.Exists(path) && Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).Any();
        }

        /// <summary>
        /// Opens Explorer with the file or folder selected.
        /// </summary>
        public static void ShowFileInExplorer(this string path)
        {
            Process.Start("explorer.exe", "/select,\"" + path + "\"");
        }

        /// <summary>
        /// True when path holds no invalid character and can be resolved to a full path.
        /// </summary>
        public static bool IsValidPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                return false;
            }
            try
            {
                Path.GetFullPath(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True when Windows has a program registered to open files of this extension ("pdf", "docx").
        /// </summary>
        public static bool HasAssociatedApplication(string extension)
        {
            uint length = 0;
            // S_FALSE (1): an executable is associated and only its length was asked for.
            return Win32.AssocQueryString(0, Win32.ASSOCSTR_EXECUTABLE, "." + extension, null, null, ref length) == 1;
        }

        /// <summary>
        /// A file size for display: 512 gives "512 B", 1536 gives "1.5 KB".
        /// </summary>
        public static string BytesToString(this long byteCount)
        {
            string[] suffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            if (byteCount == 0)
            {
                return "0 " + suffixes[0];
            }
            long bytes = Math.Abs(byteCount);
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double number = Math.Round(bytes / Math.Pow(1024, place), 1);
            return (Math.Sign(byteCount) * number).ToString() + " " + suffixes[place];
        }
    }
}
