using System.Windows;
using System.Windows.Media;

namespace talnelor
{
    public static class EditorExtensions
    {
        private static readonly string[,] smartChars = {
            { "\u201C", "\"" }, { "\u201D", "\"" }, { "\u201E", "\"" }, { "\u201F", "\"" }, { "\u00AB", "\"" }, { "\u00BB", "\"" },
            { "\u2018", "'" }, { "\u2019", "'" }, { "\u201A", "'" }, { "\u201B", "'" },
            { "\u2010", "-" }, { "\u2011", "-" }, { "\u2012", "-" }, { "\u2013", "-" }, { "\u2014", "-" }, { "\u2015", "-" },
            { "\u2026", "..." }, { "\u00A0", " " }
        };

        /// <summary>
        /// The text with typographic quotes, dashes, ellipses and non-breaking spaces replaced by
        /// their plain ASCII forms (paste special).
        /// </summary>
        public static string ReplaceSmartChars(this string text)
        {
            for (int i = 0; i < smartChars.GetLength(0); i++) {
                text = text.Replace(smartChars[i, 0], smartChars[i, 1]);
            }
            return text;
        }

        /// <summary>
        /// The first element of type T in the visual tree under element (depth first, the element
        /// itself included), or null.
        /// </summary>
        public static T GetDescendantByType<T>(this Visual element) where T : Visual
        {
            if (element == null) {
                return null;
            }
            if (element is T) {
                return (T) element;
            }
            if (element is FrameworkElement) {
                ((FrameworkElement) element).ApplyTemplate();
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++) {
                T found = GetDescendantByType<T>(VisualTreeHelper.GetChild(element, i) as Visual);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }
    }
}
