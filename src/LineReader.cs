using Markdig.Helpers;

namespace talnelor
{
    /// <summary>
    /// Reads a text line by line, keeping each line's ending (StringSlice.NewLine), so that the
    /// lines can be written back exactly. ReadLine returns null at the end of the text.
    /// </summary>
    public class LineReader
    {
        private Markdig.Helpers.LineReader reader;

        public LineReader(string text)
        {
            reader = new Markdig.Helpers.LineReader(text);
        }

        public StringSlice? ReadLine()
        {
            var line = reader.ReadLine();
            if (line.Text == null)
            {
                return null;
            }
            return line;
        }
    }

    public static class StringSliceExtensions
    {
        /// <summary>
        /// The line's text followed by the line ending it had in the source.
        /// </summary>
        public static string ToStringWithLineEnding(this StringSlice slice)
        {
            return slice.ToString() + slice.NewLine.AsString();
        }
    }
}
