using System.Windows.Media;

namespace talnelor
{
    public static class VisualExtensions
    {
        /// <summary>
        /// The first element of type T in the visual tree under element (depth first, the element
        /// itself included), or null: the library's search, typed.
        /// </summary>
        public static T GetDescendantByType<T>(this Visual element) where T : Visual
        {
            return (T) Library.GetDescendantByType(element, typeof(T));
        }
    }
}
