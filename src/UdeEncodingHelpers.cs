using System;
using System.IO;
using System.Text;
using Ude;

namespace talnelor
{
    public static class UdeEncodingHelpers
    {
        /// <summary>
        /// The encoding that Ude detects in the file; when it finds none, or one that .NET does not
        /// know, the fallback, or UTF-8 without a fallback. Never null.
        /// </summary>
        public static Encoding DetectFileEncoding(string path, Encoding fallback = null)
        {
            using (var stream = File.OpenRead(path))
            {
                var detector = new CharsetDetector();
                detector.Feed(stream);
                detector.DataEnd();
                if (detector.Charset != null)
                {
                    try
                    {
                        return Encoding.GetEncoding(detector.Charset);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }
            return fallback ?? Encoding.UTF8;
        }
    }
}
