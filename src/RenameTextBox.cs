/*
 * Text box that, once loaded, sets the margin of the element inside its template's content host to
 * zero.
 */
using System.Windows;
using System.Windows.Controls;

namespace talnelor
{
	class RenameTextBox : TextBox
	{
		public RenameTextBox() : base() {
			this.Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			ScrollViewer scrollViewer = this.Template.FindName("PART_ContentHost", this) as ScrollViewer;
			if (scrollViewer != null && scrollViewer.Content != null && scrollViewer.Content is FrameworkElement)
			{
				(scrollViewer.Content as FrameworkElement).Margin = new Thickness(0d, 0d, 0d, 0d);
			}
		}
	}
}
