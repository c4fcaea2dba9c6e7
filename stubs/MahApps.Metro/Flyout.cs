// Stand-in for MahApps.Metro's Flyout, FlyoutsControl and Position, written for this build:
// a flyout is shown while IsOpen and raises ClosingFinished when it closes; no animation.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public enum Position
    {
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>Lays its flyouts over each other, each placed by its Position.</summary>
    public class FlyoutsControl : ItemsControl
    {
        public FlyoutsControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
        }
    }

    public class Flyout : ContentControl
    {
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register(nameof(Position), typeof(Position), typeof(Flyout), new PropertyMetadata(Position.Left, OnPositionChanged));
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register(nameof(IsOpen), typeof(bool), typeof(Flyout), new PropertyMetadata(false, OnIsOpenChanged));
        /// <summary>
        /// Both animation flags are stored but never read, so flyouts open and close at once here,
        /// while MahApps animates them.
        /// </summary>
        public static readonly DependencyProperty AreAnimationsEnabledProperty =
            DependencyProperty.Register(nameof(AreAnimationsEnabled), typeof(bool), typeof(Flyout));
        public static readonly DependencyProperty AnimateOpacityProperty =
            DependencyProperty.Register(nameof(AnimateOpacity), typeof(bool), typeof(Flyout));
        public static readonly DependencyProperty FocusedElementProperty =
            DependencyProperty.Register(nameof(FocusedElement), typeof(FrameworkElement), typeof(Flyout));
        public static readonly RoutedEvent ClosingFinishedEvent =
            EventManager.RegisterRoutedEvent(nameof(ClosingFinished), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Flyout));

        public Flyout()
        {
            Visibility = Visibility.Collapsed;
            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Left;
        }

        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
        public bool AreAnimationsEnabled { get => (bool)GetValue(AreAnimationsEnabledProperty); set => SetValue(AreAnimationsEnabledProperty, value); }
        public bool AnimateOpacity { get => (bool)GetValue(AnimateOpacityProperty); set => SetValue(AnimateOpacityProperty, value); }
        public FrameworkElement FocusedElement { get => (FrameworkElement)GetValue(FocusedElementProperty); set => SetValue(FocusedElementProperty, value); }

        public event RoutedEventHandler ClosingFinished
        {
            add { AddHandler(ClosingFinishedEvent, value); }
            remove { RemoveHandler(ClosingFinishedEvent, value); }
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;
            var position = (Position)e.NewValue;
            flyout.HorizontalAlignment = position == Position.Left ? HorizontalAlignment.Left
                : position == Position.Right ? HorizontalAlignment.Right : HorizontalAlignment.Stretch;
            flyout.VerticalAlignment = position == Position.Top ? VerticalAlignment.Top
                : position == Position.Bottom ? VerticalAlignment.Bottom : VerticalAlignment.Stretch;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var flyout = (Flyout)d;
            if ((bool)e.NewValue)
            {
                flyout.Visibility = Visibility.Visible;
                flyout.FocusedElement?.Focus();
            }
            else
            {
                flyout.Visibility = Visibility.Collapsed;
                // ClosingFinished is raised straight after hiding; MahApps raises it when the
                // closing animation has ended.
                flyout.RaiseEvent(new RoutedEventArgs(ClosingFinishedEvent));
            }
        }
    }
}
