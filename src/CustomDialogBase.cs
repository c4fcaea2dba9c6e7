/*
 * Lets any derived user control show itself as a MahApps metro dialog over the main window and
 * close itself again.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Linq;
using System.Windows.Controls;

namespace talnelor
{
    public class CustomDialogBase : UserControl
    {
        protected CustomDialogContainer customDialog;
        /// <summary>
        /// Throws if the application's main window is not a MetroWindow.
        /// </summary>
        public MetroWindow OwningWindow
        {
            get
            {
                return (MetroWindow)App.Current.MainWindow;
            }
        }

        /// <summary>
        /// Wraps this control in a new CustomDialogContainer styled from the iACustomDialogStyle
        /// resource, runs the OnShowDialog hook, then shows it. The container is kept in
        /// customDialog for CloseDialog. Being async void, the call can return before the dialog
        /// has finished showing.
        /// </summary>
        public async void ShowDialog()
        {
            OwningWindow.MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;
            customDialog = new CustomDialogContainer();
            customDialog.Style = (System.Windows.Style)this.FindResource("iACustomDialogStyle");
            customDialog.Content = this;
            this.OnShowDialog();
            await DialogManager.ShowMetroDialogAsync(OwningWindow, customDialog);
        }

        /// <summary>
        /// Hides the container from the latest ShowDialog. The hide task is not awaited, so the try
        /// only sees exceptions thrown before it continues asynchronously.
        /// </summary>
        public void CloseDialog()
        {
            // CLose with a try since this appears to crash from time to time... but only on startup
            try
            {
                DialogManager.HideMetroDialogAsync(OwningWindow, customDialog);
            }
            catch(Exception ex) { }
        }

        protected virtual void OnShowDialog() { }
    }
}
