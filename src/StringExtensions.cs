using Markdig.Helpers;

namespace talnelor
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns str without prefix when it starts with it, else str unchanged.
        /// </summary>
        public static string StripPrefix(this string str, string prefix)
        {
            return str.StartsWith(prefix, System.StringComparison.Ordinal) ? str.Substring(prefix.Length) : str;
        }

        /// <summary>
        /// Moves the slice's current position back by count characters.
        /// </summary>
        public static void GoBack(this ref StringSlice slice, int count)
        {
            slice.Start -= count;
        }

        /// <summary>
        /// The file name of a path without its extension: "C:\docs\Note.md" gives "Note".
        /// </summary>
        public static string filenameWithoutExtension(this string path)
        {
            return System.IO.Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// The string with its line breaks (\r and \n) removed.
        /// </summary>
        public static string removeNewLines(this string str)
        {
            return str.Replace("\r", "").Replace("\n", "");
        }
    }
}
