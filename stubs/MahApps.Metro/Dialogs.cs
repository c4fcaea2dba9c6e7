// Stand-in for MahApps.Metro's dialogs (BaseMetroDialog, CustomDialog, DialogManager,
// MetroDialogSettings, MetroDialogColorScheme), written for this build: a dialog is shown by
// putting it on the window's dialog layer and hidden by taking it off.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MahApps.Metro.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MetroDialogColorScheme
    {
        Accented
    }

    public class MetroDialogSettings
    {
        public MetroDialogColorScheme ColorScheme { get; set; }
    }

    public abstract class BaseMetroDialog : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(BaseMetroDialog));

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        protected virtual void OnShown() { }

        internal void RaiseShown() => OnShown();
    }

    public class CustomDialog : BaseMetroDialog
    {
    }

    public static class DialogManager
    {
        /// <summary>
        /// Settings are ignored and the task is already complete on return, whereas MahApps applies
        /// the settings' colour scheme and completes the task after the dialog's show animation.
        /// </summary>
        public static Task ShowMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            window.ApplyTemplate();
            var layer = window.DialogContainer;
            if (layer != null && !layer.Children.Contains(dialog))
            {
                layer.Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0));
                layer.Children.Add(dialog);
            }
            dialog.RaiseShown();
            return Task.FromResult(0);
        }

        public static Task HideMetroDialogAsync(this MetroWindow window, BaseMetroDialog dialog, MetroDialogSettings settings = null)
        {
            var layer = window.DialogContainer;
            if (layer != null)
            {
                layer.Children.Remove(dialog);
                if (layer.Children.Count == 0)
                    layer.Background = null;
            }
            return Task.FromResult(0);
        }
    }
}
