/*
 * Collects PDF export options (page size, author, cover) and saves them into the application user
 * settings. It then signals the base export dialog to start and switches its controls to match
 * each export step. When the export finishes, it offers to open the file if the system has an
 * application associated with pdf.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace talnelor
{
	/// <summary>
	/// Interaction logic for PdfExportParamsDialog.xaml
	/// </summary>
	public partial class PdfExportParamsDialog : CustomExportDialogBase
	{
		public PdfExportParamsDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Fills the controls from the saved user settings on each load, so the previous choices
		/// reappear.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Page size
			pageSizesComboBox.ItemsSource = PagesSizeManager.AvailableSizes;
			pageSizesComboBox.SelectedItem = PagesSizeManager.GetPageSizeFromUserSettings();
			authorTextBox.Text = App.UserSettings.AuthorName;
			coverCheckBox.IsChecked = App.UserSettings.PdfExportCover;
		}

		#region Overrides

		protected override void ApplyDialogStep(ExportDialogStep step)
		{
			// Dispatcher.Invoke runs the change on the UI thread, where control properties must be
			// set, and waits until it completes.
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				switch (step)
				{
					case ExportDialogStep.GettingUserInfos:
						cancelButton.IsEnabled = true;
						exportButton.IsEnabled = true;

						exportButton.Visibility = Visibility.Visible;
						cancelButton.Visibility = Visibility.Visible;
						completedPath.Visibility = Visibility.Collapsed;
						closeButton.Visibility = Visibility.Collapsed;
						openButton.Visibility = Visibility.Collapsed;

						progressBar.Visibility = Visibility.Collapsed;

						pageSizeTextBlock.Visibility = Visibility.Visible;
						pageSizesComboBox.Visibility = Visibility.Visible;
						authorTextBlock.Visibility = Visibility.Visible;
						authorTextBox.Visibility = Visibility.Visible;
						coverTextBlock.Visibility = Visibility.Visible;
						coverCheckBox.Visibility = Visibility.Visible;
						exportStatusTextBlock.Visibility = Visibility.Collapsed;
						completedPath.Visibility = Visibility.Collapsed;

						break;

					// Hidden rather than Collapsed keeps the option rows' space reserved, so the
					// layout does not shrink while the progress bar shows.
					case ExportDialogStep.InProgress:

						progressBar.Visibility = Visibility.Visible;
						pageSizeTextBlock.Visibility = Visibility.Hidden;
						pageSizesComboBox.Visibility = Visibility.Hidden;
						authorTextBlock.Visibility = Visibility.Hidden;
						authorTextBox.Visibility = Visibility.Hidden;
						coverTextBlock.Visibility = Visibility.Hidden;
						coverCheckBox.Visibility = Visibility.Hidden;

						break;

					// The open button appears only if pdf has an associated application, because
					// OpenButton_Click hands the file path to Process.Start.
					case ExportDialogStep.Finished:

						progressBar.Visibility = Visibility.Hidden;
						exportButton.Visibility = Visibility.Collapsed;
						cancelButton.Visibility = Visibility.Collapsed;
						completedPath.Visibility = Visibility.Visible;
						closeButton.Visibility = Visibility.Visible;
						openButton.Visibility = FileExtensions.HasAssociatedApplication("pdf") ?
							Visibility.Visible : Visibility.Collapsed;

						break;

					// Canceled and Failed leave the controls exactly as they were.
					case ExportDialogStep.Canceled:
					case ExportDialogStep.Failed:
						break;

					default:
						break;
				}
			}));
		}

		#endregion

		#region Actions

		private void OpenButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				Process.Start(ExportPath);
			}
			catch (Exception ex)
			{
				MessageBox.Show(TranslationProvider.Translate("unable-open-exported-file") + "\n" + ex.ToString(), "Sample Editor",
					MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			CloseDialog();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			NotifyExportCanceled();
			CloseDialog();
		}

		/// <summary>
		/// Stores the chosen options in user settings before the export is signalled, then switches
		/// to the progress layout.
		/// </summary>
		private void ExportButton_Click(object sender, RoutedEventArgs e)
		{
			App.UserSettings.PdfPageSize = ((PageSize)pageSizesComboBox.SelectedItem).Name;
			App.UserSettings.AuthorName = authorTextBox.Text;
			// IsChecked is nullable, so an indeterminate checkbox counts as no cover.
			App.UserSettings.PdfExportCover = coverCheckBox.IsChecked == true;
			NotifyExportStarted();
			DialogStep = ExportDialogStep.InProgress;
		}
		#endregion
	}
}
