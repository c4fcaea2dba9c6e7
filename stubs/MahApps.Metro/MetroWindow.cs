// Stand-in for MahApps.Metro's MetroWindow, written for this build: a plain Window whose template
// shows the content, the flyouts over it and the dialog layer.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MahApps.Metro.Controls.Dialogs;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty FlyoutsProperty =
            DependencyProperty.Register(nameof(Flyouts), typeof(FlyoutsControl), typeof(MetroWindow));
        public static readonly DependencyProperty ShowMinButtonProperty =
            DependencyProperty.Register(nameof(ShowMinButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowMaxRestoreButtonProperty =
            DependencyProperty.Register(nameof(ShowMaxRestoreButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowCloseButtonProperty =
            DependencyProperty.Register(nameof(ShowCloseButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));
        public static readonly DependencyProperty IgnoreTaskbarOnMaximizeProperty =
            DependencyProperty.Register(nameof(IgnoreTaskbarOnMaximize), typeof(bool), typeof(MetroWindow));

        internal Grid DialogContainer;

        public MetroWindow()
        {
            MetroDialogOptions = new MetroDialogSettings();
            var root = new FrameworkElementFactory(typeof(Grid));
            root.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            var decorator = new FrameworkElementFactory(typeof(AdornerDecorator));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            decorator.AppendChild(content);
            root.AppendChild(decorator);
            var flyouts = new FrameworkElementFactory(typeof(ContentPresenter));
            flyouts.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(FlyoutsProperty));
            root.AppendChild(flyouts);
            var dialogs = new FrameworkElementFactory(typeof(Grid), "PART_MetroActiveDialogContainer");
            root.AppendChild(dialogs);
            // The template has no title bar, so ShowMinButton, ShowMaxRestoreButton and
            // ShowCloseButton change nothing here, whereas MahApps shows or hides those title bar
            // buttons by them.
            Template = new ControlTemplate(typeof(MetroWindow)) { VisualTree = root };
        }

        public FlyoutsControl Flyouts { get => (FlyoutsControl)GetValue(FlyoutsProperty); set => SetValue(FlyoutsProperty, value); }
        public MetroDialogSettings MetroDialogOptions { get; set; }
        public bool ShowMinButton { get => (bool)GetValue(ShowMinButtonProperty); set => SetValue(ShowMinButtonProperty, value); }
        public bool ShowMaxRestoreButton { get => (bool)GetValue(ShowMaxRestoreButtonProperty); set => SetValue(ShowMaxRestoreButtonProperty, value); }
        public bool ShowCloseButton { get => (bool)GetValue(ShowCloseButtonProperty); set => SetValue(ShowCloseButtonProperty, value); }
        public bool IgnoreTaskbarOnMaximize { get => (bool)GetValue(IgnoreTaskbarOnMaximizeProperty); set => SetValue(IgnoreTaskbarOnMaximizeProperty, value); }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            DialogContainer = GetTemplateChild("PART_MetroActiveDialogContainer") as Grid;
        }
    }
}
