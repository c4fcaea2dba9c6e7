/*
 * Shows stored backups in two views of viewFlipper: index 0 lists backup locations, and index 1
 * lists one file's backups with a preview of the selected body. Callers set Path, a
 * BackupsDataContext as DataContext, and Mode. Setting Mode switches the view and recomputes the
 * empty state, so DataContext should be set first or the empty-state overlay is left untouched.
 * Picking a location loads that file's backups into FileBackups and moves to view 1, and the back
 * button returns to view 0. Restore passes the chosen backup's path and body to the file manager
 * and closes on success.
 */
using MahApps.Metro.Controls.Dialogs;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace talnelor
{
    /// <summary>
    /// Interactielogica voor BackupsDialog.xaml
    /// </summary>
    public partial class BackupsDialog : CustomDialogBase
    {
        private string path;
        private BackupDialogMode mode;
        /// <summary>
        /// Every assignment, even of the current value, reapplies the view and clears the preview.
        /// </summary>
        public BackupDialogMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                ApplyCurrentMode();
            }
        }
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Path is normally still unset here, so the title shows only the prefix until OnShowDialog
        /// rebuilds it.
        /// </summary>
        public BackupsDialog()
        {
            InitializeComponent();
            titleTextBlock.Text = TranslationProvider.Translate("backups-for") + " " + System.IO.Path.GetFileName(path);
            
        }

        private void ApplyCurrentMode()
        {
            switch (mode)
            {
                case BackupDialogMode.SingleFile:
                    viewFlipper.SelectedIndex = 1;
                    prevLocationButton.Visibility = Visibility.Collapsed;
                    break;
                case BackupDialogMode.Location:
                    viewFlipper.SelectedIndex = 0;
                    prevLocationButton.Visibility = Visibility.Collapsed;
                    break;
            }

            previewEditor.Text = "";
            UpdateEmptyState();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseDialog();
        }

        /// <summary>
        /// Shows the empty overlay when the collection behind the current view has no items:
        /// LocationBackups for view 0, FileBackups otherwise. Does nothing without a DataContext,
        /// and throws if it is not a BackupsDataContext.
        /// </summary>
        private void UpdateEmptyState()
        {
            if(this.DataContext == null)
            {
                return;
            }

            BackupsDataContext dtx = (BackupsDataContext)this.DataContext;

            if (viewFlipper.SelectedIndex == 0)
            {
                if(dtx.LocationBackups.Count == 0)
                {
                    emptyStateGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    emptyStateGrid.Visibility = Visibility.Collapsed;
                }
                return;
            }
            else
            {
                if (dtx.FileBackups.Count == 0)
                {
                    emptyStateGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    emptyStateGrid.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Runs from ShowDialog before the dialog appears, so the editor options, the title built
        /// from the now-set Path, and the theme are in place when it is first drawn.
        /// </summary>
        protected override void OnShowDialog()
        {
            base.OnShowDialog();
            previewEditor.EditorMode = EditorMode.Simple;
            previewEditor.WordWrap = true;

            previewEditor.Options.TopOffset = 0;
            previewEditor.Options.AllowScrollBelowDocument = false;

            titleTextBlock.Text = TranslationProvider.Translate("backups-for") + " " + System.IO.Path.GetFileName(path);

            // Prepare dark/light themes for aceeditor
            previewEditor.ApplyLightOrDarkTheme((App.UserSettings.Theme == "Dark"));
        }

        private void BackupsListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // Restore is enabled exactly when a backup is selected; the preview keeps its last
                // text when the selection is cleared.
                if (backupsListBox.SelectedItem == null)
                {
                    restoreButton.IsEnabled = false;
                }
                else
                {
                    restoreButton.IsEnabled = true;
                }

                Backup b = (Backup)backupsListBox.SelectedItem;

                if(b != null)
                {
                    previewEditor.Text = b.Body;
                }
            }
            catch (Exception ex) { }
        }

        private void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Backup b = (Backup)backupsListBox.SelectedItem;

                if (b != null)
                {
                    // The dialog closes only after RestoreFile returns. If it throws, the dialog
                    // stays open and shows the error.
                    SdApp.GetInstance().FileMngr.RestoreFile(b.Path, b.Body);
                    CloseDialog();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Always switches to view 1, even with nothing selected, in which case FileBackups keeps
        /// its earlier contents. Items of filesListBox are read as Backup, and only their Path is
        /// used to query the backup manager. Any exception is swallowed.
        /// </summary>
        private void LoadBackupsForLocation()
        {
            viewFlipper.SelectedIndex = 1;
            prevLocationButton.Visibility = Visibility.Visible;

            try
            {
                if (filesListBox.SelectedItem != null)
                {
                    Backup b = (Backup)filesListBox.SelectedItem;

                    if (b != null)
                    {
                        ((BackupsDataContext)this.DataContext).FileBackups = SdApp.GetInstance().FileMngr.BackupManager.GetBackupsForPath(b.Path);
                        titleTextBlock.Text = TranslationProvider.Translate("backups-for") + " " + System.IO.Path.GetFileName(b.Path);
                    }
                }
                UpdateEmptyState(); 
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Both this and the selection-change handler call LoadBackupsForLocation, so a click that
        /// also changes the selection loads the backups twice. A click on the already selected item
        /// still reopens its view.
        /// </summary>
        private void FilesListBox_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LoadBackupsForLocation();
        }

        private void FilesListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            LoadBackupsForLocation();
        }

        /// <summary>
        /// Reverses LoadBackupsForLocation: returns to view 0, clears the preview, disables restore
        /// and rebuilds the title from Path.
        /// </summary>
        private void PrevLocationButton_Click(object sender, RoutedEventArgs e)
        {
            viewFlipper.SelectedIndex = 0;
            prevLocationButton.Visibility = Visibility.Collapsed;
            previewEditor.Text = "";
            restoreButton.IsEnabled = false;
            UpdateEmptyState();
            titleTextBlock.Text = TranslationProvider.Translate("backups-for") + " " + System.IO.Path.GetFileName(path);
        }
    }
}
