using System.Windows;
using System.Windows.Media;

namespace talnelor
{
    public static class VisualExtensions
    {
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
