/*
 * Updates the export dialog's controls as the base class reports export steps, and lets the user
 * open the exported file or close the dialog. Every step change runs on the UI thread, and only
 * the Canceled and Finished steps change anything. The open button launches the inherited
 * ExportPath.
 */
using System;
using MahApps.Metro.Controls;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace talnelor {
    /// <summary>
    /// Interaction logic for WordExportDialog.xaml
    /// </summary>
    public partial class WordExportDialog : CustomExportDialogBase {

        public WordExportDialog() {
            this.InitializeComponent();
        }

        protected override void ApplyDialogStep(ExportDialogStep step) {
            // Invoke runs the switch synchronously on the application dispatcher, so this method
            // can be called from a non-UI thread and still touch controls.
            Application.Current.Dispatcher.Invoke(() => {
                switch (step) {
                    case ExportDialogStep.GettingUserInfos:
                    break;

                    // InProgress and Failed share one empty branch, so neither changes the layout.
                    case ExportDialogStep.InProgress:
                    case ExportDialogStep.Failed:
                    break;

                    case ExportDialogStep.Canceled:
                    CloseDialog();
                    break;

                    case ExportDialogStep.Finished:
                    this.progressBar.Visibility = Visibility.Collapsed;
                    this.closeOpenStackPanel.Visibility = Visibility.Visible;
                    this.completedPath.Visibility = Visibility.Visible;
                    // The open button appears only when FileExtensions.HasAssociatedApplication
                    // returns true for "docx".
                    openButton.Visibility = FileExtensions.HasAssociatedApplication("docx") ? Visibility.Visible : Visibility.Collapsed;
                    break;
                }
            });
        }

        void OpenButton_Click(object sender, RoutedEventArgs e) {
            try {
                System.Diagnostics.Process.Start(ExportPath);
            } catch (Exception ex) {
                // The exception's full text follows the translated message, and the dialog stays
                // open afterwards.
                MessageBox.Show(TranslationProvider.Translate("unable-open-exported-file") + "\n" + ex.ToString(), "Inkwell Writer", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        void CloseButton_Click(object sender, RoutedEventArgs e) {
            CloseDialog();
        }
    }
}
