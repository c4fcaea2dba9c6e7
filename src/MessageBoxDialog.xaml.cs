/*
 * Shows a dialog with a title, a message and up to two optional buttons. It reports through a
 * stored callback whether button 1, button 2 or the close button was pressed.
 */
using System;
using System.Windows;

namespace talnelor
{
	/// <summary>
	/// Interaction logic for MessageBoxDialog.xaml
	/// </summary>
	public partial class MessageBoxDialog : CustomDialogBase
	{
		/// <summary>
		/// Replaced on every ShowMessageBox call, so only the latest caller's callback runs.
		/// </summary>
		Action<MessageBoxDialogResult> completion;
		public MessageBoxDialog()
		{
			InitializeComponent();
		}
		public void ShowMessageBox(string _title,string _message,string _button1Title,string _button2Title,Action<MessageBoxDialogResult> _completion)
		{
			completion = _completion;
			messageTextBlock.Text = _message;
			titleTextBlock.Text = _title;
			// A null or empty title collapses that button. Passing only one title gives a
			// single-button box.
			if (string.IsNullOrEmpty(_button1Title))
				button1.Visibility = Visibility.Collapsed;
			else
			{
				button1.Visibility = Visibility.Visible;
				button1.Content = _button1Title;
			}
			if (string.IsNullOrEmpty(_button2Title))
				button2.Visibility = Visibility.Collapsed;
			else
			{
				button2.Visibility = Visibility.Visible;
				button2.Content = _button2Title;
			}
			ShowDialog();
		}
		/// <summary>
		/// Closes the dialog first and then invokes the callback if one was given. With a null
		/// completion it only closes.
		/// </summary>
		void CloseAndPerformAction(MessageBoxDialogResult result)
		{
			CloseDialog();
			if (completion != null)
				completion(result);
		}
		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			CloseAndPerformAction(MessageBoxDialogResult.Close);
		}

		private void Button1_Click(object sender, RoutedEventArgs e)
		{
			CloseAndPerformAction(MessageBoxDialogResult.Button1);
		}

		private void Button2_Click(object sender, RoutedEventArgs e)
		{
			CloseAndPerformAction(MessageBoxDialogResult.Button2);
		}
	}
}
