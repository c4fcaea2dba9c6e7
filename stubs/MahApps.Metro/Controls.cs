// Stand-in for MahApps.Metro's ToggleSwitch, NumericUpDown, MetroProgressBar and FlipView, written
// for this build: plain WPF controls with the members the program calls.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    public class ToggleSwitch : ToggleButton
    {
        public static readonly DependencyProperty CheckChangedCommandProperty =
            DependencyProperty.Register(nameof(CheckChangedCommand), typeof(ICommand), typeof(ToggleSwitch));

        public ICommand CheckChangedCommand { get => (ICommand)GetValue(CheckChangedCommandProperty); set => SetValue(CheckChangedCommandProperty, value); }

        public event EventHandler IsCheckedChanged;

        protected override void OnChecked(RoutedEventArgs e)
        {
            base.OnChecked(e);
            OnIsCheckedChanged();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            OnIsCheckedChanged();
        }

        protected override void OnIndeterminate(RoutedEventArgs e)
        {
            base.OnIndeterminate(e);
            OnIsCheckedChanged();
        }

        private void OnIsCheckedChanged()
        {
            IsCheckedChanged?.Invoke(this, EventArgs.Empty);
            var command = CheckChangedCommand;
            if (command is RoutedCommand routedCommand)
            {
                if (routedCommand.CanExecute(null, this))
                    routedCommand.Execute(null, this);
            }
            else if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }

    public class NumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double?), typeof(NumericUpDown),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        public static readonly RoutedEvent ValueChangedEvent =
            EventManager.RegisterRoutedEvent(nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double?>), typeof(NumericUpDown));

        /// <summary>
        /// The template is one text box bound to Value, with no up and down buttons and no Minimum
        /// or Maximum limits, both of which MahApps' NumericUpDown has.
        /// </summary>
        public NumericUpDown()
        {
            var textBox = new FrameworkElementFactory(typeof(TextBox));
            textBox.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(nameof(Value))
            {
                RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent,
                Mode = System.Windows.Data.BindingMode.TwoWay
            });
            Template = new ControlTemplate(typeof(NumericUpDown)) { VisualTree = textBox };
        }

        public double? Value { get => (double?)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDown)d).RaiseEvent(new RoutedPropertyChangedEventArgs<double?>((double?)e.OldValue, (double?)e.NewValue, ValueChangedEvent));
        }
    }

    /// <summary>
    /// Empty here, so this is a plain WPF ProgressBar without the indeterminate animation that
    /// MahApps' MetroProgressBar draws.
    /// </summary>
    public class MetroProgressBar : ProgressBar
    {
    }

    /// <summary>Shows its selected item only.</summary>
    public class FlipView : Selector
    {
        public FlipView()
        {
            var presenter = new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(SelectedItemProperty));
            Template = new ControlTemplate(typeof(FlipView)) { VisualTree = presenter };
        }

        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0)
                SelectedIndex = 0;
        }
    }
}
