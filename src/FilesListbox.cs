/*
 * A WPF ListBox of FileItem entries that handles its own clicks and acts as a drop target for the
 * GongSolutions drag-and-drop library. OnPreviewMouseDown records the press point and the clicked
 * container. For an item other than the current selection it marks the event handled and starts
 * the library's drag tracking, and OnMouseUp then selects the item and raises ItemClicked.
 * DragOver only sets the effect, adorner and caption for the pointer. Drop repeats the same tests
 * and acts on them: it adds favorites through the file manager, reorders
 * App.UserSettings.Favorites or moves a file into a folder, as the three Can flags allow.
 */
using GongSolutions.Wpf.DragDrop;
using talnelor;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace talnelor
{
    /// <summary>
    /// ItemsSource is cast to AsyncObservableCollection&lt;FileItem&gt; by the drop and offset
    /// code, while Move works on DataContext as an IList&lt;FileItem&gt;.
    /// </summary>
    public class FilesListbox : ListBox, IDropTarget
    {
        /// <summary>
        /// Press point in this control's coordinates, set in OnPreviewMouseDown and measured
        /// against the system drag thresholds in OnMouseMove.
        /// </summary>
        private Point mouseDownLocation;

        /// <summary>
        /// Raised from OnMouseUp after a left-button release over an item container, with the
        /// original source element as sender and empty EventArgs.
        /// </summary>
        public event EventHandler ItemClicked;
        ListBoxItem lastItemClicked = null;

        // MouseDoubleClick doesn't work for nothing good, the only way to listen for double clicks using a control template is
        // to use the mouseup event.  But just subscribing to mouseup events becomes a bit non specific, so the way to test if
        // it's a double click that effected this particular control then is to store the last item clicked and check for it anyway...
        public ListBoxItem LastItemClicked
        {
            get
            {
                return lastItemClicked; 
            }
            // Only OnPreviewMouseDown sets it: null on every press, then the container under the
            // pointer if one is found.
            private set
            {
                lastItemClicked = value;
            }
        }

        /// <summary>
        /// Allows drops from this list onto itself to reorder App.UserSettings.Favorites.
        /// </summary>
        public bool CanReorderItems { get; set; }
        /// <summary>
        /// Allows adding favorites from dropped files or from FileItems that are not already in
        /// this list.
        /// </summary>
        public bool CanAddItems { get; set; }
        /// <summary>
        /// Allows moving a dragged item's file into a folder item when the pointer lands in the
        /// folder's drop zone.
        /// </summary>
        public bool CanDropInsideFolders { get; set; }

        /// <summary>
        /// GetDescendantBounds gives bounds in target's own coordinate space, so point must be
        /// relative to target, not to this list.
        /// </summary>
        public static Boolean IsMouseOverTarget(Visual target, Point point)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            return bounds.Contains(point);
        }

        /// <summary>
        /// Works on DataContext, not ItemsSource; if that is not an IList&lt;FileItem&gt;, nothing
        /// happens.
        /// </summary>
        public void Move(FileItem source, int sourceIndex, int targetIndex)
        {
            if (sourceIndex < targetIndex)
            {
                IList<FileItem> items = this.DataContext as IList<FileItem>;
                if (items != null)
                {
                    // Inserting first leaves everything before targetIndex in place, so the
                    // original stays at sourceIndex for the removal; e.g. moving A from 0 to 2 in
                    // [A,B,C,D] gives [A,B,C,A,D], then [B,C,A,D].
                    items.Insert(targetIndex + 1, source);
                    items.RemoveAt(sourceIndex);
                }
            }
            else
            {
                IList<FileItem> items = this.DataContext as IList<FileItem>;
                if (items != null)
                {
                    // Here the insert lands at or before sourceIndex and pushes the original one
                    // place down; e.g. moving D from 3 to 1 gives [A,D,B,C,D], then removal at 4
                    // gives [A,D,B,C]. Equal indices take this branch and leave the order
                    // unchanged.
                    int removeIndex = sourceIndex + 1;
                    if (items.Count + 1 > removeIndex)
                    {
                        items.Insert(targetIndex, source);
                        items.RemoveAt(removeIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Left-button release only: walks from the clicked element to its ListBoxItem container,
        /// and a release outside any container does nothing.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DependencyObject item = this.ContainerFromElement((DependencyObject)e.OriginalSource);
                if (item != null)
                {
                    FrameworkElement element = item as FrameworkElement;

                    if (element != null)
                    {
                        ListBoxItem lbItem = element as ListBoxItem;
                        if (lbItem != null)
                        {
                            // SelectedItem is given the container itself, and IsSelected is also
                            // set on it.
                            this.SelectedItem = lbItem;
                            lbItem.IsSelected = true;
                            if (ItemClicked != null)
                            {
                                ItemClicked((Visual)e.OriginalSource, new EventArgs());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tests whether a vertical offset lies inside the visible window, inclusive at both ends;
        /// e.g. VerticalOffset 100 and ViewportHeight 300 accept 100 to 400.
        /// </summary>
        private Boolean isOffsetVisible(double offset)
        {
            if (VisualTreeHelper.GetChildrenCount(this) > 0)
            {
                // Expects the ScrollViewer to be the first child of the template root's first
                // child; with any other layout the cast gives null and the method returns false.
                ScrollViewer scv = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(this, 0), 0) as ScrollViewer;
                if (scv != null)
                {
                    double existingOffset = scv.VerticalOffset;
                    double height = scv.ViewportHeight;

                    if (offset >= existingOffset && offset <= existingOffset+height)
                        return true;
                }
            }

            return false;
        }       

        /// <summary>
        /// Estimates the pixel offset of item idx by adding fixed heights for the items before it:
        /// 30 for folders and images, 66 for the rest. E.g. idx 3 over folder, file, image gives
        /// 30+66+30=126; an idx past Count stops at Count.
        /// </summary>
        private double scrollOffsetForItemIndex(int idx)
        {
            double offset = 0;

            AsyncObservableCollection<FileItem> items = (AsyncObservableCollection<FileItem>)this.ItemsSource;

            if (items != null)
            {
                for (int idxItem = 0; idxItem < Math.Min(items.Count, idx); idxItem++)
                {
                    FileItem item = items[idxItem];

                    if (item.IsFolder || item.IsImage)
                        offset = offset + 30;
                    else
                        offset = offset + 66;
                }
            }

            return offset;
        }

        /// <summary>
        /// Does nothing without a selection; otherwise hands the selected item to
        /// ListBox.ScrollIntoView.
        /// </summary>
        public void ScrollSelectedItemIntoView()
        {
            if (this.SelectedItem != null)
                this.ScrollIntoView(this.SelectedItem);       
    }

        #region Drag/Drop
        /// <summary>
        /// Sets feedback only, and Drop re-runs matching tests before acting. The tests run in
        /// order and later matches overwrite earlier settings, so the folder highlight wins over
        /// the insert and reorder feedback.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            // Any exception, such as an empty file list or an ItemsSource of another type, is
            // caught and dropped, leaving whatever feedback was already set.
            try
            {
                // Null for file-system drags, whose Data is an IDataObject instead.
                FileItem sourceItem = dropInfo.Data as FileItem;
                AsyncObservableCollection<FileItem> items = (AsyncObservableCollection<FileItem>)this.ItemsSource;

                if (CanAddItems)
                {
                    IDataObject dataObject = dropInfo.Data as IDataObject;
                    if (dataObject != null && dataObject.GetDataPresent(DataFormats.FileDrop))
                    {
                        // Only the first dropped path is checked; the other paths of a multi-file
                        // drag are not looked at.
                        string fileName = ((string[])dataObject.GetData(DataFormats.FileDrop))[0];

                        if (SdApp.GetInstance().FileMngr.IsAcceptedDropType(fileName))
                        {
                            dropInfo.Effects = DragDropEffects.Link;
                            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                            dropInfo.DestinationText = TranslationProvider.Translate("drop-add-to-library");
                        }
                    }
                    else if (sourceItem != null && !items.Contains(sourceItem))
                    {
                        // A FileItem from another list is accepted for adding, and this is the
                        // only branch that sets NotHandled.
                        dropInfo.Effects = DragDropEffects.Link;
                        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                        dropInfo.DestinationText = TranslationProvider.Translate("drop-add-to-library");
                        dropInfo.NotHandled = true;
                    }
                }

                //Make sure new source item came from this here beautiful collection.
                if (CanReorderItems && (sourceItem != null && (items.Contains(sourceItem))))
                {
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    dropInfo.Effects = DragDropEffects.Move;
                    dropInfo.DestinationText = TranslationProvider.Translate("drop-reorder-list");                    
                }

                FileItem targetItem = dropInfo.TargetItem as FileItem;
                //Make sure no internal collection movement is done when hovering on itself or not when bubbling from child nodes
                if (CanDropInsideFolders && sourceItem != null && targetItem != null && targetItem.IsFolder)
                {
                    UIElement itemBeingDroppedOn = dropInfo.VisualTargetItem;

                    if (itemBeingDroppedOn != null)
                    {
                        // Top-left of the hovered container in this list's coordinates, compared
                        // below with DropPosition.
                        Point p = itemBeingDroppedOn.TransformToAncestor(this).Transform(new Point(0, 0));

                        // The reason for this calculation is that we need find where exactly the item are rendered so that we can define it's 'drop zone'
                        // The ItemContainerStyle is too flimsy to determine is padding depending on the DP content.

                        if (dropInfo.DropPosition.Y - p.Y > 3 && dropInfo.DropPosition.Y - p.Y < 27)
                        {
                            // Only a pointer more than 3 and less than 27 units below the
                            // container's top counts as a drop into the folder; e.g. top at 120
                            // and pointer at 135 gives 15 and a highlight, while 122 gives 2 and
                            // keeps the insert feedback set above.
                            dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                            dropInfo.Effects = DragDropEffects.Move;
                            dropInfo.DestinationText = TranslationProvider.Translate("drop-move-to-folder");
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Two paths: file-system drops add favorites, while FileItem drops run the add, reorder
        /// and folder-move tests independently, so more than one of them can act on the same drop.
        /// </summary>
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            try
            {
                // Tested as the concrete DataObject class here, whereas DragOver tests for the
                // IDataObject interface.
                DataObject dataObject = dropInfo.Data as DataObject;

                Boolean isExternalDrop = (dataObject != null && dataObject.GetDataPresent(DataFormats.FileDrop));

                if (isExternalDrop)
                {
                    string fileName = ((string[])dataObject.GetData(DataFormats.FileDrop))[0];

                    if (SdApp.GetInstance().FileMngr.IsAcceptedDropType(fileName) && CanAddItems)
                    {
                        AsyncObservableCollection<FileItem> targetItems = (AsyncObservableCollection<FileItem>)this.ItemsSource;
                        // An InsertIndex inside 0..Count-1 is passed on; anything else, including
                        // a drop after the last item, becomes -1.
                        if (dropInfo.InsertIndex > -1 && dropInfo.InsertIndex < targetItems.Count)
                        {
                            SdApp.GetInstance().FileMngr.AddFavorite(fileName, dropInfo.InsertIndex);
                        }
                        else
                        {
                            SdApp.GetInstance().FileMngr.AddFavorite(fileName, -1);
                        }
                    }
                }
                else
                {
                    AsyncObservableCollection<FileItem> items = (AsyncObservableCollection<FileItem>)this.ItemsSource;
                    FileItem sourceItem = dropInfo.Data as FileItem;

                    if (CanAddItems && sourceItem != null)
                    {
                        if (dropInfo.InsertIndex > -1 && dropInfo.InsertIndex < items.Count)
                        {
                            SdApp.GetInstance().FileMngr.AddFavorite(sourceItem.FilePath, dropInfo.InsertIndex);
                        }
                        else
                        {
                            SdApp.GetInstance().FileMngr.AddFavorite(sourceItem.FilePath, -1);
                        }
                    }

                    if (CanReorderItems && sourceItem != null)
                    {
                        int sourceIndex = items.IndexOf(sourceItem);
                        // InsertIndex counts gaps before the removal, so Count itself is allowed
                        // and means after the last item.
                        if((sourceIndex > -1) && dropInfo.InsertIndex > -1 && dropInfo.InsertIndex <= items.Count)
                        {
                            // Moving down subtracts one because taking the source out shifts later
                            // items up; e.g. in [A,B,C,D], A dropped at gap 3 goes to 2 giving
                            // [B,C,A,D], and D dropped at gap 1 goes to 1 giving [A,D,B,C]. The
                            // index comes from ItemsSource but is applied to
                            // App.UserSettings.Favorites, so both must hold the same order.
                            App.UserSettings.Favorites.Move(sourceIndex, sourceIndex < dropInfo.InsertIndex ? dropInfo.InsertIndex - 1 : dropInfo.InsertIndex);                        
                        }
                    }

                    FileItem targetItem = dropInfo.TargetItem as FileItem;

                    if (CanDropInsideFolders && sourceItem != null && targetItem != null && targetItem.IsFolder)
                    {
                        UIElement itemBeingDroppedOn = dropInfo.VisualTargetItem;

                        if (itemBeingDroppedOn != null)
                        {
                            // Same drop-zone test as in DragOver, so a move happens only where the
                            // folder highlight was shown.
                            Point p = itemBeingDroppedOn.TransformToAncestor(this).Transform(new Point(0, 0));

                            // The reason for this calculation is that we need find where exactly the item are rendered so that we can define it's 'drop zone'
                            // The ItemContainerStyle is too flimsy to determine is padding depending on the DP content.

                            //Verify drop precise location
                            if (dropInfo.DropPosition.Y - p.Y > 3 && dropInfo.DropPosition.Y - p.Y < 27)
                            {
                                //Do it
                                string newPath = System.IO.Path.Combine(targetItem.FilePath, System.IO.Path.GetFileName(sourceItem.FilePath));
                                // The destination keeps the source's file name under the folder's
                                // path; e.g. docs\x.txt dropped onto folder archive targets
                                // archive\x.txt.
                                SdApp.GetInstance().FileMngr.MovePathToPath(sourceItem.FilePath, newPath);                                
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion

        /// <summary>
        /// Once the left button has moved at least the system minimum drag distance on either axis
        /// since the press, builds a DataObject carrying the pressed item's FilePath as a file drop
        /// list.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point currentPoint = e.GetPosition(this);

                if ((Math.Abs(currentPoint.X - mouseDownLocation.X) >=
                        SystemParameters.MinimumHorizontalDragDistance) ||
                    (Math.Abs(currentPoint.Y - mouseDownLocation.Y) >=
                     SystemParameters.MinimumVerticalDragDistance))
                {
                    DependencyObject item = this.ContainerFromElement((DependencyObject)e.OriginalSource);

                    if (item != null)
                    {
                        FrameworkElement element = item as FrameworkElement;

                        if (element != null)
                        {
                            ListBoxItem lbItem = element as ListBoxItem;
                            if (lbItem != null)
                            {
                                DataObject data = new DataObject();
                                StringCollection dataList = new StringCollection();

                                // Every container's DataContext must be a FileItem, since any
                                // other type makes this cast throw.
                                FileItem fi = (FileItem)lbItem.DataContext;                                                                
                                dataList.Add(fi.FilePath);
                                
                                data.SetFileDropList(dataList);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Climbs parents until one's runtime type equals T exactly, so subclasses of T are passed
        /// over; returns null when the root is reached without a match.
        /// </summary>
        public static T FindUpVisualTree<T>(DependencyObject initial) where T : DependencyObject
        {
            DependencyObject current = initial;

            while (current != null && current.GetType() != typeof(T))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            return current as T;
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            mouseDownLocation = e.GetPosition(this);
            // Cleared on every press so a container from an earlier click does not carry over to a
            // press on empty space.
            this.LastItemClicked = null;            

            // A press inside a text box's view returns early with Handled untouched and
            // LastItemClicked null, leaving the text box its own mouse handling.
            FileItem fi = null;

            //Removed for text edit mode
            if (e.OriginalSource.GetType().Name == "TextBoxView")
                return;

            DependencyObject item = this.ContainerFromElement((DependencyObject)e.OriginalSource);
            
            if (item != null)
            {
                FrameworkElement element = item as FrameworkElement;

                if (element != null)
                {
                    ListBoxItem lbItem = element as ListBoxItem;
                    if (lbItem != null)
                    {
                        this.LastItemClicked = lbItem;
                        
                        DataObject data = new DataObject();
                        StringCollection dataList = new StringCollection();

                        fi = (FileItem)lbItem.DataContext;
                    }
                }
            }

            // Only a press on an item other than the current selection is taken over. Marking it
            // handled stops the usual mouse-down processing further along the route, so the
            // library's drag tracking is started by hand and selection is left to OnMouseUp. A
            // press on the selected item or on empty space stays unhandled.
            if (fi != this.SelectedItem && fi != null)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                    GongSolutions.Wpf.DragDrop.DragDrop.DoMouseButtonDown(this, e);

                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }
    }
}
