// Stand-in for the GongSolutions.Wpf.DragDrop UI library, written for this build: the drop-target
// contract the program implements (IDropTarget, IDropInfo, DropTargetAdorners,
// RelativeInsertPosition) and DragDrop.DoMouseButtonDown, which the program calls directly. This
// stand-in starts no drag and draws no adorner.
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
        AfterTargetItem = 2,
        TargetItemCenter = 4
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
        /// <summary>
        /// Hands a mouse press on a drag source to the library; this stand-in starts no drag.
        /// </summary>
        public static void DoMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
