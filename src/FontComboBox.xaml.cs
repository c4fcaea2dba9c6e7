/*
 * Exposes a chosen font family and font size as dependency properties on a user control that acts
 * as its own data context. It raises PropertyChanged for the font family from the property setter
 * and also whenever the inner combo box selection changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace talnelor
{
	/// <summary>
	/// Interaction logic for FontComboBox.xaml
	/// </summary>
	public partial class FontComboBox : UserControl, INotifyPropertyChanged
	{
		public FontComboBox()
		{
			InitializeComponent();

			// With the control as its own data context, the XAML binds straight to
			// SelectedFontFamily and SelectedFontSize without any outside object.
			DataContext = this;
		}

		public static readonly DependencyProperty SelectedFontFamilyProperty =
			DependencyProperty.Register("SelectedFontFamily", typeof(FontFamily), typeof(FontComboBox), new PropertyMetadata(null));

		public FontFamily SelectedFontFamily
		{
			get { return (FontFamily)GetValue(SelectedFontFamilyProperty); }
			set
			{
				SetValue(SelectedFontFamilyProperty, value);
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedFontFamily)));
				}
			}
		}

		/// <summary>
		/// The default is 0.0, and changes to the size raise no PropertyChanged event of their own.
		/// </summary>
		public static readonly DependencyProperty SelectedFontSizeProperty =
			DependencyProperty.Register("SelectedFontSize", typeof(double), typeof(FontComboBox), new PropertyMetadata(0.0));

		public double SelectedFontSize
		{
			get { return (double)GetValue(SelectedFontSizeProperty); }
			set
			{
				SetValue(SelectedFontSizeProperty, value);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Assigns to the backing field and raises PropertyChanged only when the new value differs
		/// under the type's default equality. Repeated equal assignments therefore stay silent.
		/// </summary>
		private void Set<T>(ref T property, T value, string propertyName)
		{
			if (EqualityComparer<T>.Default.Equals(property, value))
				return;

			property = value;

			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// WPF bindings write a dependency property through SetValue and skip the CLR setter. This
		/// handler raises the same notification as the SelectedFontFamily setter so that
		/// PropertyChanged listeners still hear of selection changes.
		/// </summary>
		private void FontCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(nameof(SelectedFontFamily)));
			}
		}
	}
}
