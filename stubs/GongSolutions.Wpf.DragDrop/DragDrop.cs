// Stand-in for the GongSolutions.Wpf.DragDrop UI library, written for this build: the drop-target
// contract the program implements (IDropTarget, IDropInfo, DropTargetAdorners,
// RelativeInsertPosition), the IsDropTarget/DropHandler registration, which hands WPF's DragOver
// and Drop events of a registered element to its handler, and DragDrop.DoMouseButtonDown, which
// the program calls directly. This stand-in starts no drag and draws no adorner.
using System;
using System.Windows;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        object Data { get; }
        object TargetItem { get; }
        UIElement VisualTargetItem { get; }
        Point DropPosition { get; }
        int InsertIndex { get; }
        RelativeInsertPosition InsertPosition { get; }
        bool IsSameDragDropContextAsSource { get; }
        DragDropEffects Effects { get; set; }
        Type DropTargetAdorner { get; set; }
        string DestinationText { get; set; }
        bool NotHandled { get; set; }
    }

    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2
    }

    public static class DropTargetAdorners
    {
        public static Type Highlight => typeof(DropTargetHighlightAdorner);
        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    public class DropTargetHighlightAdorner { }

    public class DropTargetInsertionAdorner { }

    public static class DragDrop
    {
        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop),
                new PropertyMetadata(false, IsDropTargetChanged));

        public static void SetDropHandler(UIElement element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        public static IDropTarget GetDropHandler(UIElement element) => (IDropTarget)element.GetValue(DropHandlerProperty);

        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragOver -= OnDragOver;
            element.PreviewDrop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragOver += OnDragOver;
                element.PreviewDrop += OnDrop;
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = new DropInfo((UIElement)sender, e);
            GetDropHandler((UIElement)sender)?.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = !dropInfo.NotHandled;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var dropInfo = new DropInfo((UIElement)sender, e);
            GetDropHandler((UIElement)sender)?.Drop(dropInfo);
            e.Handled = !dropInfo.NotHandled;
        }

        /// <summary>
        /// Hands a mouse press on a drag source to the library; this stand-in starts no drag.
        /// </summary>
        public static void DoMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }

    /// <summary>
    /// What is dropped and where: the dropped data (the files' data object) and, in an items
    /// control, the item under the pointer and the index before which the data would go.
    /// </summary>
    internal class DropInfo : IDropInfo
    {
        public DropInfo(UIElement target, DragEventArgs e)
        {
            Data = e.Data;
            DropPosition = e.GetPosition(target);
            Effects = e.Effects;
            InsertIndex = -1;
            var itemsControl = target as System.Windows.Controls.ItemsControl;
            if (itemsControl != null)
            {
                InsertIndex = itemsControl.Items.Count;
                var container = System.Windows.Controls.ItemsControl.ContainerFromElement(itemsControl, e.OriginalSource as DependencyObject) as FrameworkElement;
                if (container != null)
                {
                    VisualTargetItem = container;
                    TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                    int index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                    bool after = e.GetPosition(container).Y > container.ActualHeight / 2;
                    InsertPosition = after ? RelativeInsertPosition.AfterTargetItem : RelativeInsertPosition.BeforeTargetItem;
                    InsertIndex = after ? index + 1 : index;
                }
            }
        }

        public object Data { get; }
        public object TargetItem { get; }
        public UIElement VisualTargetItem { get; }
        public Point DropPosition { get; }
        public int InsertIndex { get; }
        public RelativeInsertPosition InsertPosition { get; }
        public bool IsSameDragDropContextAsSource => false;
        public DragDropEffects Effects { get; set; }
        public Type DropTargetAdorner { get; set; }
        public string DestinationText { get; set; }
        public bool NotHandled { get; set; }
    }
}
