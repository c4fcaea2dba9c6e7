/*
 * Subclasses TreeView to act as a drop target for the GongSolutions drag-drop library. It accepts
 * only OutlineItem data that is not dropped onto itself or its own descendants, and it raises
 * OutlineReordered with the drop details instead of moving anything itself. It also raises
 * KeyboardNavigationWillStart when Up or Down is pressed while nothing is selected. Mouse presses
 * are passed to the library so drags can begin, and presses outside expanders are kept from
 * reaching the items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop;

namespace talnelor
{
    /// <summary>
    /// Carries the library's drop details, such as the dragged data and the target item, to
    /// OutlineReordered subscribers.
    /// </summary>
    public class DropEventArgs : EventArgs
    {
        public IDropInfo Infos { get; set; }
        public DropEventArgs(IDropInfo _infos)
        {
            Infos = _infos;
        }
    }
    class OutlineTreeView : TreeView, GongSolutions.Wpf.DragDrop.IDropTarget
    {
        public OutlineTreeView() : base() { }
        public event EventHandler<DropEventArgs> OutlineReordered;
        public event EventHandler<EventArgs> KeyboardNavigationWillStart;

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                case Key.Down:
                    // The key is not marked handled, so handlers run first and the tree still
                    // processes the arrow press afterwards.
                    if (this.SelectedItem == null &&
                        this.KeyboardNavigationWillStart != null)
                        this.KeyboardNavigationWillStart(this, new EventArgs());
                    break;
            }
        }

        /// <summary>
        /// Searches depth-first through SubTitles. It counts an item as its own child, so dropping
        /// an item onto itself is refused as well.
        /// </summary>
        private bool isChildOf(OutlineItem parent, OutlineItem child)
        {
            if (parent == child)
                return true;
            foreach (OutlineItem item in parent.SubTitles)
            {
                if (item == child)
                    return true;
                if (this.isChildOf(item, child))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the next enabled container in display order. It goes into the first child when
        /// walkIntoSubtree is set and the item is expanded. Otherwise it takes the next enabled
        /// sibling. Failing that, it climbs to the parent and repeats from there, returning null
        /// past the last item.
        /// </summary>
        private TreeViewItem FindNextFocusableItem(TreeViewItem currentItem, bool walkIntoSubtree)
        {
            if ((walkIntoSubtree == true) && (currentItem.IsExpanded == true))
            {
                TreeViewItem subitem = currentItem.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;

                if (subitem != null)
                {
                    // if the first child item is enabled, then return it
                    if (subitem.IsEnabled == true)
                        return subitem;

                    // if the first child item wasn't enabled, then walk back over it
                    return FindNextFocusableItem(subitem, false);
                }
            }

            ItemsControl parentItem;

            parentItem = ItemsControl.ItemsControlFromItemContainer(currentItem);

            if (parentItem != null)
            {
                TreeViewItem subitem;

                int currentIndex = parentItem.ItemContainerGenerator.IndexFromContainer(currentItem);
                int itemCount = parentItem.Items.Count;

                while (currentIndex < (itemCount - 1))
                {
                    currentIndex++;

                    subitem = parentItem.ItemContainerGenerator.ContainerFromIndex(currentIndex) as TreeViewItem;

                    // A null container here means no TreeViewItem was returned for that index, so
                    // it is skipped like a disabled one.
                    if (subitem == null)
                        continue;

                    if (subitem.IsEnabled == false)
                        continue;

                    return subitem;
                }

                subitem = parentItem as TreeViewItem;

                if (subitem != null)
                    return FindNextFocusableItem(subitem, false);

                return null;
            }
            return null;
        }

        private bool isDropAllowed(IDropInfo dropInfo)
        {
            // The exact-type test refuses data of any other type, including subclasses of
            // OutlineItem.
            return ((dropInfo.Data.GetType() == typeof(OutlineItem)) &&
                   (this.isChildOf((OutlineItem)dropInfo.Data, (OutlineItem)dropInfo.TargetItem) == false));
        }
        void GongSolutions.Wpf.DragDrop.IDropTarget.DragOver(IDropInfo dropInfo)
        {
            if (this.isDropAllowed(dropInfo) == true)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
            else
            {
                dropInfo.Effects = DragDropEffects.None;
            }
        }

        void GongSolutions.Wpf.DragDrop.IDropTarget.Drop(IDropInfo dropInfo)
        {
            // The same rule as DragOver is checked again. Nothing is reordered here; subscribers
            // must move the item using the drop details.
            if ((this.OutlineReordered != null) && (this.isDropAllowed(dropInfo) == true))
                this.OutlineReordered(this, new DropEventArgs(dropInfo));
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // Passes the press to the drag-drop library, which a drag from this tree relies on.
            GongSolutions.Wpf.DragDrop.DragDrop.DoMouseButtonDown(this, e);
            // A press on an item's expander goes on to it; any other press is kept from the items,
            // so a click navigates (on mouse-up) without selecting the item or taking the focus.
            e.Handled = !(e.OriginalSource is FrameworkElement element && element.TemplatedParent is System.Windows.Controls.Primitives.ToggleButton);
        }
    }
}
