/*
 * Binds the current folder's file list and the favorites list to shared collections. Keeps their
 * selection in step with the file manager's "file loaded" and "location changed" events and with
 * sort or display settings, and fades the file list's scroll bar after scrolling stops. It also
 * hosts the outline ("spine") tree: outline entries are highlighted from the editor's caret or top
 * visible line, and clicks or drags in the tree move the caret or whole blocks of text. The Editor
 * property must be set before any spine handler or container-generation callback runs, since those
 * call into the editor. Many selection steps are deferred through the dispatcher or a one-shot
 * timer so that list containers exist before items are selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;
using System.Windows.Input;
using Path = System.IO.Path;
using ICSharpCode.AvalonEdit.Document;
using System.Threading;
using System.Management;
using GongSolutions.Wpf.DragDrop;

namespace talnelor
{
	/// <summary>
	/// Library UI
	/// </summary>
	public partial class Library : UserControl
    {
        /// <summary>
        /// Backing field for Editor; every spine, navigator and container-generation handler reads
        /// it.
        /// </summary>
        MdEditor editor;
		private BackupsDialog backupsDialog;
		/// <summary>
		/// Set when a favorite is clicked and consumed once by SelectCurrentLocationInFavorite, so
		/// the clicked favorite keeps the selection even when another favorite also matches the
		/// loaded file or location.
		/// </summary>
		private string lastClickedLibraryPath;

		public MdEditor Editor {
			get { return editor; }
			// Each assignment subscribes the scroll and caret handlers on the new editor, so
			// outline highlighting follows the editor from then on.
			set { 
				editor = value; 
                editor.ScrollPositionChanged += new EventHandler(editor_ScrollPositionChanged);
                editor.TextArea.Caret.PositionChanged += new EventHandler(editor_CaretPositionChanged);
			}
        }

		/// <summary>
		/// Constructor. Sets up the lists, timers and event handlers.
		/// </summary>
		public Library()
		{
			// Must run first: every ListBox_* and menu field used below is created by the XAML
			// loader here.
			InitializeComponent();

			// Any failure in the setup below is swallowed, and the remaining lists, timers and
			// event subscriptions are then skipped.
			try
			{
				SdApp app = SdApp.GetInstance();

				ListBox_Files.ItemsSource = app.FileMngr.FileItems; 
				ListBox_Favorites.ItemsSource = App.UserSettings.Favorites;

				// The folder list keeps the file manager's order and accepts no added items, while
				// favorites can be reordered and extended; both accept drops into folder items.
				ListBox_Files.CanReorderItems = false;
				ListBox_Favorites.CanReorderItems = true;

				ListBox_Files.CanAddItems = false;
				ListBox_Favorites.CanAddItems = true;

				ListBox_Files.CanDropInsideFolders = true;
				ListBox_Favorites.CanDropInsideFolders = true;
			
				locationsScrollTimer = new DispatcherTimer();
				locationsScrollTimer.Tick += new EventHandler(locationsScrollTimer_Tick);
				locationsScrollTimer.Interval = TimeSpan.FromMilliseconds(500);

				// Restarted by fileList_ScrollChanged on every scroll, so its tick fires 500 ms
				// after the last scroll movement and fades the scroll bar out.
				filesScrollTimer = new DispatcherTimer();
				filesScrollTimer.Tick += new EventHandler(filesScrollTimer_Tick);
				filesScrollTimer.Interval = TimeSpan.FromMilliseconds(500);

				outlineScrollTimer = new DispatcherTimer();
				outlineScrollTimer.Tick += new EventHandler(outlineScrollTimer_Tick);
				outlineScrollTimer.Interval = TimeSpan.FromMilliseconds(500);

				// These subscriptions drive most selection updates: a loaded file re-selects in
				// both lists, a location change relabels the header and waits for new containers,
				// and settings changes re-sort.
				app.FileMngr.FileLoaded += new EventHandler<FileEventArgs>(app_FileMngr_FileLoaded);
				app.FileMngr.LocationChanged += new EventHandler<FileEventArgs>(app_FileMngr_LocationChanged);
				App.UserSettings.PropertyChanged += new PropertyChangedEventHandler(preferencesPropertyChanged);
			} catch(Exception) { }
		}

		void preferencesPropertyChanged (object sender, PropertyChangedEventArgs ea) {
			// Any of the three sort-related settings changes the order of the list and the wording
			// of the sort menus, so all three are refreshed together.
			if (ea.PropertyName == "LibrarySortProperty" || ea.PropertyName == "LibrarySortOrder" || ea.PropertyName == "FoldersOnTop")
			{
				ApplySort();
				setMenusSortOrder();
				setSortMenuHeader();
			}

			// Only DisplayName depends on this setting, so the items are told to refresh that
			// binding without rebuilding the list.
			if (ea.PropertyName == "ShowExtensionsInLibrary")	
			{
				refreshDisplayNames();
			} 
		}

		private void refreshDisplayNames()
		{ 
			foreach (FileItem itm in SdApp.GetInstance().FileMngr.FileItems)
			{
				// Raising the notification on each item makes WPF bindings re-read DisplayName in
				// place.
				itm.RaisePropertyChanged("DisplayName"); 	 
			}
		}

		// wait for container status change
		private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
		{
			// Registered in app_FileMngr_LocationChanged; selecting earlier would find no
			// containers for the new list, so selection waits until generation has finished.
			if(ListBox_Files.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
			{
				selectCurrentFileInListBox(SdApp.GetInstance().FileMngr.CurrentFile);
                ListBox_Files.ScrollSelectedItemIntoView();
                ListBox_Files.ItemContainerGenerator.ContainerFromItem(ListBox_Files.SelectedItem);
                // Outline parsing is requested once the list for the new location is ready.
                editor.RequestSpineParsing();
                // Unsubscribing makes this a one-shot per location change; later regenerations,
                // for example while scrolling, do not re-select.
                ListBox_Files.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
            }
		}		

		/// <summary>
		/// Created once in the constructor; readonly keeps the Tick subscriptions attached to the
		/// same instances.
		/// </summary>
		readonly DispatcherTimer locationsScrollTimer;
		readonly DispatcherTimer filesScrollTimer;
		readonly DispatcherTimer outlineScrollTimer;

		/// <summary>
		/// Selects the favorite whose path matches the given one
		/// </summary>
		private bool selectClickedLocationInLibrary(string filePath)
		{
			bool found = false;
			// The loop does not break, so with duplicate paths the last match ends up selected;
			// the result is true when any item matched.
			foreach (FileItem fileItem in ListBox_Favorites.Items)
			{
				if (fileItem.FilePath == filePath)
				{
					ListBox_Favorites.SelectedItem = fileItem;
					found = true;
				}
			}
			return found;
		}

		/// <summary>
		/// Selects the favorite matching the current file or location
		/// </summary>
		public void SelectCurrentLocationInFavorite(string filePath, string locationPath)
		{
			// Queued at Background priority so it runs after pending higher-priority dispatcher
			// work such as layout and rendering of the favorites list.
			Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
			{
				bool found = false;
				// A favorite the user just clicked wins over automatic matching; the path is
				// cleared in both branches, so it applies to one call only.
				if (!string.IsNullOrEmpty(lastClickedLibraryPath))
				{
					if (selectClickedLocationInLibrary(lastClickedLibraryPath))
					{
						lastClickedLibraryPath = string.Empty;
						return;
					}
					lastClickedLibraryPath = string.Empty;
				}

				// Folder favorites match the location and file favorites match the file, with no
				// break, so the last match wins. Example: with favorites [C:\Notes (folder),
				// C:\Notes\a.md] and a.md loaded from C:\Notes, both match and a.md ends up
				// selected.
				foreach (FileItem fileItem in ListBox_Favorites.Items)
				{
					if (fileItem.IsFolder)
					{
						if (fileItem.FilePath == locationPath)
						{
							ListBox_Favorites.SelectedItem = fileItem;
							found = true;
						}
					}
					else if (fileItem.FilePath == filePath)
					{
						ListBox_Favorites.SelectedItem = fileItem;
						found = true;
					}
				}

				// When nothing matched, the stale selection from a previous location is cleared.
				if (!found)
				{
					ListBox_Favorites.SelectedItem = null;
				}
			}));
		}

		private void app_FileMngr_FileLoaded(object sender, FileEventArgs e)
		{
			// The file list is updated immediately; the favorites update is queued by
			// SelectCurrentLocationInFavorite.
			selectCurrentFileInListBox(e.Path);
			SelectCurrentLocationInFavorite(e.Path, SdApp.GetInstance().FileMngr.CurrentLocation);
		}

		private void setCurrentLocationLabel(string path)
		{
			// The plain folder name is shown first and kept if localization fails or returns
			// nothing. For a drive root such as "C:\", Path.GetFileName returns an empty string.
			currentLocationTextBlock.Text = Path.GetFileName(path);
			try
			{
				string localizedName = FileExtensions.GetLocalizedResourceName(path);
				if (!string.IsNullOrEmpty(localizedName))
				{
					currentLocationTextBlock.Text = localizedName;
				}
			} catch (Exception) { }
		}

		private void app_FileMngr_LocationChanged(object sender, FileEventArgs e)
		{
			// Subscribed before the location UI updates so that the container generation for the
			// new folder's items triggers ItemContainerGenerator_StatusChanged.
			ListBox_Files.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;
			// Dispatcher.Invoke runs the label, button and favorites updates on the dispatcher
			// thread and blocks the caller until they finish.
			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				setCurrentLocationLabel(e.Path);
				// The back button is shown only while the file manager reports history to go back
				// to.
				prevLocationButton.Visibility = SdApp.GetInstance().FileMngr.CanNavigateBack() ? Visibility.Visible : Visibility.Collapsed;
				SelectCurrentLocationInFavorite(SdApp.GetInstance().FileMngr.CurrentFile, e.Path);
			}));
		}

		/// <summary>
		/// Finds a scroll viewer 
		/// </summary>
		/// <param name="element"></param>
		/// <returns></returns>
		public static ScrollViewer GetScrollViewer(UIElement element)
		{
			// A null element (including a child that is not a UIElement, passed below through
			// "as") yields null.
			if (element == null)
			return null;
			ScrollViewer retour = null;  
			// Depth-first search that stops at the first ScrollViewer found; the loop condition
			// ends the scan as soon as retour is set.
			for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element) && retour == null; i++)
			{  
				if (VisualTreeHelper.GetChild(element, i) is ScrollViewer)
				{
					retour = (ScrollViewer)(VisualTreeHelper.GetChild(element, i));
				}  
				else  
				{ 
					retour = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement); 
				}  
			}  
			return retour; 
		}

		void locationsScrollTimer_Tick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Called when files' scroll timer ends, hide vertical scrol bar
		/// </summary>
		void filesScrollTimer_Tick(object sender, EventArgs e)
		{
			// Stopping first makes the timer fire once per scroll burst rather than repeatedly.
			filesScrollTimer.Stop();
			
			ScrollViewer liScrollViewer = GetScrollViewer(ListBox_Files);
			if(liScrollViewer != null)
			{ 
				// Applying the template ensures template parts exist before FindName looks up the
				// scroll bar part by name.
				liScrollViewer.ApplyTemplate();
				ScrollBar verticalBar = liScrollViewer.Template.FindName("PART_VerticalScrollBar", liScrollViewer) as ScrollBar;
				if(verticalBar != null)
				{
					// Fades the bar to fully transparent over 0.4 s; fileList_ScrollChanged
					// animates it back to 1.
					DoubleAnimation opacityAnimation = new DoubleAnimation();
					opacityAnimation.To = 0;
					opacityAnimation.Duration = TimeSpan.FromSeconds(0.4);
					verticalBar.BeginAnimation(OpacityProperty, opacityAnimation);  
				}
			}
		}

		void outlineScrollTimer_Tick(object sender, EventArgs e)
		{
		}

		public void onFileListLoadedCompleted() {
			// Sorts without scrolling; selection is re-applied after the delay below.
			ApplySort(false);
			// Delay selection, give it time to initialize
            System.Threading.Timer timer = null;                            
            // One-shot thread-pool timer: due in 500 ms with an infinite period. The variable is
            // assigned before the callback can run, so the callback can dispose its own timer.
            timer = new System.Threading.Timer(obj =>                       
            {        
                // The callback runs on a pool thread, so the selection is marshalled to the UI
                // thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>  
                {                                                           
                    foreach (FileItem fileItem in SdApp.GetInstance().FileMngr.FileItems)
					{
						// No break, so if several items share the current path the last one is
						// selected.
						if (SdApp.GetInstance().FileMngr.CurrentFile == fileItem.FilePath) {
							ListBox_Files.SelectedItem = fileItem;
						} 
					}
				}));                                                        
                timer.Dispose();
            },
            null, 500, Timeout.Infinite); 
		}

		// Search child items of a parent
		public static Visual GetDescendantByType(Visual element, Type type)
		{
			if (element == null)
			{
				return null;
			}
			// Exact type comparison: subclasses of the requested type do not match.
			if (element.GetType() == type)
			{
				return element;
			}
			Visual foundElement = null;
			// Applying the template creates the visual children of a control not yet rendered, so
			// they can be searched.
			if (element is FrameworkElement)
			{
				(element as FrameworkElement).ApplyTemplate();
			}
			// Depth-first; the first match in child order is returned.
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
			{
				Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
				foundElement = GetDescendantByType(visual, type);
				if (foundElement != null)
				{
					break;
				}
			}
			return foundElement;
		}

		/// <summary>
		/// Starts at -1 so that the first scroll event always passes the offset comparison.
		/// </summary>
		private int previousScrollOffset = -1;
		private void fileList_ScrollChanged(object sender, ScrollChangedEventArgs e) {
			ScrollViewer sv = GetScrollViewer(ListBox_Files);
			// Offsets are compared as integers, so sub-pixel changes are ignored. Example: 10.2
			// followed by 10.8 both truncate to 10, so the bar is not re-shown.
			if(sv != null && (int)sv.VerticalOffset != previousScrollOffset)
			{
				if (sv != null)
				{ 
					// Same scroll bar lookup as filesScrollTimer_Tick, animating the opacity back
					// to 1 over 0.4 s.
					sv.ApplyTemplate();
					ScrollBar verticalBar = sv.Template.FindName("PART_VerticalScrollBar", sv) as ScrollBar;
					if (verticalBar != null)
					{
						DoubleAnimation opacityAnimation = new DoubleAnimation();
						opacityAnimation.To = 1;
						opacityAnimation.Duration = TimeSpan.FromSeconds(0.4);
						verticalBar.BeginAnimation(OpacityProperty, opacityAnimation);  
					}
				}  
				// Restarting pushes the fade-out back to 500 ms after this latest scroll.
				filesScrollTimer.Stop();
				filesScrollTimer.Start();
				previousScrollOffset = (int)sv.VerticalOffset;
			}
		}

		/// <summary>
		/// Select the current file in the library UI
		/// </summary>
		public void SelectCurrentFile()
		{
			selectCurrentFileInListBox(App.UserSettings.LastOpenFile);
		}

		private void selectCurrentFileInListBox(string _path)
		{
			// If the selected item already has the target path it is left selected; otherwise
			// selection is cleared before searching.
			if (ListBox_Files.SelectedItem != null)
			{
				FileItem selectedItem = (FileItem)ListBox_Files.SelectedItem;
				if (selectedItem.FilePath != _path)
				{
					ListBox_Files.SelectedItem = null;		// to make sure SelectionChanged fired
				}
			}

			// If no item matches, the selection stays null. Example: with a.md selected and b.md
			// not in the list, the list ends with nothing selected.
			foreach (FileItem fileItem in ListBox_Files.Items)
			{
				if (fileItem.FilePath == _path)
				{
					ListBox_Files.SelectedItem = fileItem;
				}
			}
		}

		/// <summary>
		/// Unselect the one currently selected
		/// </summary>
		public void UnselectItem()
		{
			ListBox_Files.SelectedItem = null;
		}

		/// <summary>
		/// For the current folder's jagged menu, expand a subfolder in the tree...
		/// Populates that subfolder with it's subfolders
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TreeView_Locations_Expanded(object sender, RoutedEventArgs e)
		{
			// A single string child is the placeholder of a folder not yet loaded; it is replaced
			// by the real subfolders on first expansion.
			TreeViewItem item = e.Source as TreeViewItem;
			if ((item.Items.Count == 1) && (item.Items[0] is string)) 
			{   
				item.Items.Clear();      
				DirectoryInfo expandedDir = null;

				// Tags are either a drive (its root directory is expanded) or a directory set by
				// initTreeItem.
				if (item.Tag is DriveInfo)
				{
					expandedDir = (item.Tag as DriveInfo).RootDirectory;
				}

				if (item.Tag is DirectoryInfo)
				{
					expandedDir = (item.Tag as DirectoryInfo); 
				}

				try 
				{
					// Errors while listing, such as denied access, are swallowed and leave the
					// item with whatever children were added before the failure.
					foreach (DirectoryInfo subDir in expandedDir.GetDirectories())
					{
						item.Items.Add(CreateTreeItem(subDir));
					}
				}
				catch { }    
			}
		}

		private void initTreeItem(DirectoryInfo o, TreeViewItem item)
		{
			// The header starts as the raw folder name; the tag keeps the DirectoryInfo that
			// TreeView_Locations_Expanded reads.
			item.Header = Path.GetFileName(o.ToString());
			item.Tag = o;
			try
			{
				// Localization is tried only for existing directories, and any failure keeps the
				// raw name.
				if (Directory.Exists(o.ToString()))
				{
					String localizedName = FileExtensions.GetLocalizedResourceName(o.ToString());
					if (!string.IsNullOrEmpty(localizedName))
					{
						item.Header = localizedName;
					}
				}
			} catch (Exception) { }

		}

		private TreeViewItem CreateTreeItem(object o)
		{
			TreeViewItem item = new TreeViewItem();
			initTreeItem((DirectoryInfo)o, item);
			return item;
		}

		#region save new

		private void newFileButton_Click(object sender, RoutedEventArgs e)
		{
            // The list is cleared only when the file manager reports that a blank file was
            // created.
            if (SdApp.GetInstance().FileMngr.createNewBlankFile()) {
				ListBox_Files.UnselectAll();
			}
		}
		
		private void AddFilesToLibraryMenuItem_Click(object sender, RoutedEventArgs e)
		{ 
			try {
				Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
				dlg.DefaultExt = ".md";
				// The filter only limits what the dialog shows ("All files" is offered);
				// IsAcceptedDropType below decides whether the file becomes a favorite.
				dlg.Filter = "Markdown Documents|*.md|Text Files|*.txt|CSV files (*.csv)|*.csv|All files (*.*)|*.*"; 
				Nullable<bool> result = dlg.ShowDialog();

				if (result == true)
				{
					string filename = dlg.FileName;
					if (SdApp.GetInstance().FileMngr.IsAcceptedDropType(filename)) {
						SdApp.GetInstance().FileMngr.AddFavorite(filename);
					} else {
						System.Windows.MessageBox.Show(TranslationProvider.Translate("non-supported-file-format"), "briroLio");
					}
				}
			} catch (Exception exc) {
				// Any failure, including in the dialog, is reported with the full exception text.
				System.Windows.MessageBox.Show(exc.ToString(), TranslationProvider.Translate("error-opening-file"));
			}
		}

		private void AddFolderToLibraryMenuItem_Click(object sender, RoutedEventArgs e) {
			// Folder selection uses the Windows Forms dialog; cancelling adds nothing.
			var fbd = new System.Windows.Forms.FolderBrowserDialog();
			System.Windows.Forms.DialogResult result = fbd.ShowDialog();
			if (result == System.Windows.Forms.DialogResult.OK)
			{
				SdApp.GetInstance().FileMngr.AddFavorite(fbd.SelectedPath);
			}
		}

		#endregion save new

		#region navigator

		private void navigator_MouseDownPreview(object sender, MouseButtonEventArgs e)
		{
			// Only double or multi-clicks act; single clicks pass through to normal tree
			// selection.
			if (e.ClickCount > 1)
			{
				if (navigatorTreeView.SelectedItem != null)
				{      
					TreeViewItem selectedItem = (TreeViewItem)navigatorTreeView.SelectedItem;
					// The selected item's Tag holds a character offset, converted to line and
					// column for ScrollTo.
					var loc = editor.Document.GetLocation((int)selectedItem.Tag);
					editor.ScrollTo(loc.Line, loc.Column);
				}
				// Multi-clicks are consumed even when nothing is selected, so the tree does not
				// expand or collapse on double-click.
				e.Handled = true;
			} 
		}

		private void SelectSpineItem(TreeViewItem tvi)
		{
			try 
			{
                // Outline tree items carry their OutlineItem as Header; any cast or editor failure
                // is swallowed.
                OutlineItem itm = (OutlineItem)tvi.Header;
				EditorUtilities.ScrollToOffset(editor, itm.StartIndex);
				editor.TextArea.Caret.Offset = itm.StartIndex;
                
				editor.TextArea.Caret.BringCaretToView();
				editor.TextArea.Caret.EnsureVisible(63);

				// The highlight is updated directly from the item's start, so the clicked entry
				// becomes active at once.
				highLightCurrentSpineItemForIndex (itm.StartIndex);
            }
            catch (Exception) { }
		}

		private void SpineTvItem_KeyDown(object sender, KeyEventArgs e) {
			try
			{
				if (e.Key == Key.Return)
				{
					TreeViewItem tvi = (TreeViewItem)sender;
					SelectSpineItem(tvi);
					// The tree item is deselected after the jump.
					tvi.IsSelected = false;
					e.Handled = true;
				}
			} catch (Exception) { }
		}

		private void spineTreeViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				TreeViewItem tvi = (TreeViewItem)sender;
				SelectSpineItem(tvi);
				e.Handled = true;
			} catch (Exception) { }
		}

		#endregion navigator

		#region library navigation

        /// <summary>
        /// Sorts the list view of file items
        /// </summary>
        public void ApplySort(bool scrollCurentIntoView = true) {
			// After sorting, the current file is re-selected by path, since its position in the
			// list may have changed.
			CollectionSortExtension.Sort<FileItem>(SdApp.GetInstance().FileMngr.FileItems);
			selectCurrentFileInListBox(SdApp.GetInstance().FileMngr.CurrentFile);
			if (scrollCurentIntoView) {
				ListBox_Files.ScrollSelectedItemIntoView();
			}
		}

		private void SortByDate_Click(object sender, RoutedEventArgs e)
		{
			// Switching the sort key also changes the ascending and descending menu labels
			// (oldest/newest versus A–Z/Z–A), so the menus are refreshed.
			App.UserSettings.LibrarySortProperty = "date"; 
			
			setMenusSortOrder();
			setSortMenuHeader();
			ApplySort();
		}

		private void SortByName_Click(object sender, RoutedEventArgs e)
		{			
			App.UserSettings.LibrarySortProperty = "filename";

			setMenusSortOrder();
			setSortMenuHeader();
			ApplySort();  
		}

		private void SortAscending_Click(object sender, RoutedEventArgs e)
		{
			// Only the order changes here, so the ascending and descending menu labels stay as
			// they are.
			App.UserSettings.LibrarySortOrder = "asc";
			setSortMenuHeader();
			ApplySort();  
		}

		private void SortDescending_Click(object sender, RoutedEventArgs e)
		{
			App.UserSettings.LibrarySortOrder = "desc";
			setSortMenuHeader();
			ApplySort();  
		}

		/// <summary>
		/// Path of the item last clicked in the given list
		/// </summary>
		private string getFilePathUnderMouseList(RoutedEventArgs e, FilesListbox listB)
		{
            // Uses the list's last clicked item rather than the event arguments, so context-menu
            // commands act on the row that was clicked; returns null if none.
            var lvi = listB.LastItemClicked;
			if (lvi != null)
			{
				FileItem itm = (FileItem)lvi.DataContext;
				return itm.FilePath;
			}

			return null;
		}

		private string getFilePathUnderMouse(RoutedEventArgs e) {
			return getFilePathUnderMouseList(e, ListBox_Files);
		}

		private string getFavoritePathUnderMouse(RoutedEventArgs e) {
			return getFilePathUnderMouseList(e, ListBox_Favorites);
		}

		private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)  // when user deletes a location/file.
		{
			try {
				var filePath = getFilePathUnderMouse(e);

				// Adds a second warning line when the path is a folder containing files.
				string nonEmptyWarning = FileExtensions.HasFilesInFolder(filePath) ? ("\n" + TranslationProvider.Translate("non-empty-folder")) : "";

				MessageBoxResult res = System.Windows.MessageBox.Show(TranslationProvider.Translate("library-sure-to-delete") + nonEmptyWarning, "briroLio", MessageBoxButton.YesNo, MessageBoxImage.Warning); 
				if (res == MessageBoxResult.Yes) 
				{
					if (filePath != null) 
					{
						// A blank file is created first when the current file is the one being
						// removed, so the editor is no longer showing it.
						if (filePath == SdApp.GetInstance().FileMngr.CurrentFile) {
							SdApp.GetInstance().FileMngr.createNewBlankFile();
						}

						// Both folders and files go through RecyclePath; a path that is neither is
						// ignored.
						if (Directory.Exists(filePath)) {
							FileManager.RecyclePath(filePath);
						} else if (System.IO.File.Exists(filePath)) {
							FileManager.RecyclePath(filePath);
						} 
					}
				}
			} catch (Exception exc) {
				// Any failure, including a null path reaching HasFilesInFolder, ends here and
				// shows the exception text.
				System.Windows.MessageBox.Show(TranslationProvider.Translate("library-unable-to-delete") + Environment.NewLine + exc.ToString());
			}
            
        }

        private void RenameFileMenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Only the row's IsRenaming flag is set here; the rename text box handlers below
			// focus, validate and apply the new name.
			var lvi = ListBox_Files.LastItemClicked;
			if (lvi != null)
			{
				try {
					FileItem itm = (FileItem)lvi.DataContext;
					itm.IsRenaming = true;
				} catch (Exception) { }
			}
		}

		private void ShowInExplorerMenuItem_Click(object sender, RoutedEventArgs e)
		{
			var filePath = getFilePathUnderMouse(e);
			if (filePath != null)
			{
				FileExtensions.ShowFileInExplorer(filePath);	
			}  
		}
		
		private void PrevLocationButton_Click(object sender, RoutedEventArgs e)
		{
			SdApp.GetInstance().FileMngr.NavigateToPreviousLocation(); 	
		}

		private void AddToFavoritesMenuItem_Click(object sender, RoutedEventArgs e) {
			var filePath = getFilePathUnderMouse(e);
			// The path is passed on as is, including null when no row was clicked.
			SdApp.GetInstance().FileMngr.AddFavorite(filePath);
		}

		private void onLocationRemoved(string removedLocation) {
			// Both tests use substring matching. Example: removing "C:\Notes" also matches
			// "C:\Notes2\a.md", so that file is replaced by a blank one as well.
			if (SdApp.GetInstance().FileMngr.CurrentLocation != null && SdApp.GetInstance().FileMngr.CurrentLocation.Contains(removedLocation)) {
				if (SdApp.GetInstance().FileMngr.CurrentItem != null && SdApp.GetInstance().FileMngr.CurrentItem.FilePath.Contains(removedLocation)) {
					SdApp.GetInstance().FileMngr.createNewBlankFile();
				}
				// After a removal the first remaining favorite is selected and opened as if
				// clicked; with no favorites left, nothing is opened.
				if (App.UserSettings.Favorites.Count > 0) {
					ListBox_Favorites.SelectedItem = App.UserSettings.Favorites[0];
					libraryItemSelectedInternal();
				}
			}
		}
		
		private void RemoveFavoritesMenuItem_Click(object sender, RoutedEventArgs e)
		{
			FileItem itemToRemove = null;
			var favoritePath = getFavoritePathUnderMouse(e);
			
			// The first favorite with that path is removed.
			foreach (FileItem fileItem in App.UserSettings.Favorites)
			{
				if (fileItem.FilePath == favoritePath)
				{
					itemToRemove = fileItem;
					break;
				}
			}
			
			if (itemToRemove != null)
			{
				App.UserSettings.Favorites.Remove(itemToRemove);
				onLocationRemoved(favoritePath);
				// Once the favorite is gone, the file manager re-checks whether the current file
				// is still inside the library.
				SdApp.GetInstance().FileMngr.CheckCurrentFileOutsideLibraryStatus();
			}
		}

		/// <summary>
		/// Called when user clicks on a file or folder item in library
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ListBox_Files_ItemClicked(object sender, EventArgs e)
		{
			ListBox lb = ListBox_Files;
			if (lb.SelectedItem != null)
			{  
                ListBox_Files.ScrollSelectedItemIntoView();
				
				// Folders are entered, except while their name is being edited so that clicks
				// inside the rename box do not navigate.
				if (((FileItem)lb.SelectedItem).IsFolder) {	
					if (!((FileItem)lb.SelectedItem).IsRenaming) {
						SdApp.GetInstance().FileMngr.populateFromPath(((FileItem)lb.SelectedItem).FilePath, this, true);
					}
				} else {
					// Images are not opened: the selection is dropped so the current file stays
					// highlighted elsewhere.
					if (((FileItem)lb.SelectedItem).IsImage) {
						lb.SelectedItem = null;
					} else {
						// When loading fails, the selection is dropped so the list does not show a
						// file that is not open.
						if (!SdApp.GetInstance().FileMngr.loadItem((FileItem)lb.SelectedItem)) {
							lb.SelectedItem = null;
						}
					}
				}
			}
		}

		private void LoadImage(string filePath, Image imageControl)
		{
			// Runs on a thread-pool thread queued from ItemContainer_ToolTipOpening; any failure
			// leaves the tooltip image empty.
			BitmapImage bitmap;
			try {
				bitmap = new BitmapImage();
				bitmap.BeginInit();
				// OnLoad reads the whole file during EndInit, so the file is not held open
				// afterwards.
				bitmap.CacheOption = BitmapCacheOption.OnLoad;
				bitmap.UriSource = new Uri(filePath, UriKind.RelativeOrAbsolute);
				// Decoding at 200 pixels wide keeps tooltip thumbnails small in memory regardless
				// of the source size.
				bitmap.DecodePixelWidth = 200;
				bitmap.EndInit();
				// Freezing makes the bitmap usable from the UI thread even though it was created
				// on a pool thread.
				bitmap.Freeze();
				
				this.Dispatcher.Invoke(new Action(() => {
					SetTooltipImage(bitmap, imageControl);
				}));
				
			} catch (Exception) {
            }
		}

		public void SetTooltipImage(System.Windows.Media.ImageSource source, Image imageControl) {
			imageControl.Source = source;
		}
		
		private void ItemContainer_ToolTipOpening(object sender, ToolTipEventArgs e) {
			// Each row's StackPanel carries its FileItem in Tag.
			FileItem item = (FileItem)((StackPanel)sender).Tag;
			if (item == null) {
				return;
			}
			string filePath = item.FilePath;
			// No tooltip for the selected row.
			if ((ListBox_Files.SelectedItem != null) && (ListBox_Files.SelectedItem == item)) {
				e.Handled = true;
				return;
			}
			var image = (Image)((StackPanel)sender).FindName("toolTipImage");
			if (item.IsImage) {
				image.Visibility = Visibility.Visible;
				// Image thumbnails load off the UI thread; the image is made visible first and
				// gets its source when LoadImage finishes.
				System.Threading.ThreadPool.QueueUserWorkItem(delegate (Object a) {
					LoadImage(filePath, image);	
				}, null);
			} else if (item.IsFolder) {
				// Folders show no tooltip; other files show the tooltip without the image area.
				e.Handled = true;
				return;
			} else {
				image.Visibility = Visibility.Collapsed;
			}
		}
		
		private void ListBox_Files_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (ListBox_Files.SelectedItem != null) {
				ListBox_Files.ScrollSelectedItemIntoView();
			}
		}

		// called when user clicks on a file or folder item in library ("favs")
		private void libraryItemSelectedInternal() {
			ListBox lb = ListBox_Favorites;
			if (lb.SelectedItem != null)
			{
				FileItem itm = (FileItem)lb.SelectedItem;
				// Recorded so that SelectCurrentLocationInFavorite keeps this favorite selected
				// once loading completes.
				lastClickedLibraryPath = itm.FilePath;
				if (itm.IsFolder) {
					SdApp.GetInstance().FileMngr.populateFromPath(itm.FilePath, this, true);
				} else if (SdApp.GetInstance().FileMngr.IsAcceptedDropType(itm.FilePath)) {
					// Accepted files are loaded and their folder populated.
					SdApp.GetInstance().FileMngr.loadFileAndPopulate(itm.FilePath, this, false); 
				} else {
					// For other file types the selection reverts to the favorite matching the
					// current file, or is cleared when no file is open.
					if ((SdApp.GetInstance().FileMngr.CurrentItem != null) && !String.IsNullOrEmpty(SdApp.GetInstance().FileMngr.CurrentItem.FilePath)) {
						selectClickedLocationInLibrary(SdApp.GetInstance().FileMngr.CurrentItem.FilePath);
					} else {
						ListBox_Favorites.SelectedItem = null;
					}
				}
			}
		}	

		private void ListBox_Favorites_ItemClicked(object sender, EventArgs e)
		{
			libraryItemSelectedInternal();
		}

		private void ListBox_Favorites_SelectionChanged(object sender, SelectionChangedEventArgs e) {
		}


		private void FoldersOnTop_Click(object sender, RoutedEventArgs e) {
			// Toggles the setting and re-sorts immediately.
			App.UserSettings.FoldersOnTop = !App.UserSettings.FoldersOnTop;
			ApplySort();
		}

		/// <summary>
		/// Visual upward search used in the tree view
		/// </summary>
		private static TreeViewItem VisualUpwardSearch(DependencyObject source)
		{
			// Walks up the visual tree until a TreeViewItem or the root is reached; returns null
			// if none.
			while (source != null && !(source is TreeViewItem))
				source = VisualTreeHelper.GetParent(source);

			return source as TreeViewItem;
		}

		private void TreeView_Locations_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// need to set focus first for the item at mouse position
			TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);

			if (treeViewItem != null)
			{
				// Focusing the item under the mouse makes the context menu apply to that item
				// rather than the previously focused one.
				treeViewItem.Focus();
				e.Handled = true;
			}
		}

		/// <summary>
		/// Sets the sort menus once loaded
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Done at Loaded because the context menus searched by setMenusSortOrder must exist
			// before their headers can be set.
			setMenusSortOrder();
			setSortMenuHeader();
		}

		/// <summary>
		/// Hack to enable scrolling the outer scroll view whe scrolling beyond
		/// the limits of the content
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SpineTv_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
			try {
				// A sender without a ScrollViewer makes the offset checks throw, and the exception
				// is swallowed.
				ScrollViewer sv = GetScrollViewer(sender as UIElement);
				if (e.Handled == false)
				{
					if (sender != null)
					{
						// Forwards the wheel only at the limits: scrolling up (Delta > 0) at the
						// top, or down at the bottom. Example: ExtentHeight 800 and ViewportHeight
						// 300 put the bottom at offset 500, so Delta -120 at offset 500 is
						// forwarded.
						if ((e.Delta > 0 && Math.Abs(sv.VerticalOffset) < 1.0) ||
							(e.Delta <= 0 && sv.VerticalOffset >= (sv.ExtentHeight - sv.ViewportHeight)))
						{
							e.Handled = true;
							// A fresh MouseWheel event is raised on the parent so the enclosing
							// scroll viewer scrolls instead of the tree.
							var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
							eventArg.RoutedEvent = UIElement.MouseWheelEvent;
							eventArg.Source = sender;
							var parent = ((Control)sender).Parent as UIElement;
							parent.RaiseEvent(eventArg);
						}
					}
				}
			} catch (Exception) { }
		}

		public void OnWindowStateChanged(bool isMaximized) {
			// The location row is 30 px tall when maximized and 29 px otherwise.
			if (isMaximized) {
				libraryLocationGridRow.Height = new GridLength(30);
			} else {
				libraryLocationGridRow.Height = new GridLength(29);
			}
		}
		
		private void Favorites_DragEnter(object sender, System.Windows.DragEventArgs e) {
			if ((!e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))) {
				e.Effects = System.Windows.DragDropEffects.None;
			} else {
				// Only the first dragged path decides whether the drop is allowed; Link is shown
				// for accepted types.
				string[] items = (string[]) e.Data.GetData(System.Windows.DataFormats.FileDrop);
				if (SdApp.GetInstance().FileMngr.IsAcceptedDropType(items[0])) {
					e.Effects = System.Windows.DragDropEffects.Link;
				} else {
					e.Effects = System.Windows.DragDropEffects.None;
				}
			}
			e.Handled = true;
		}

		private void Favorites_Drop(object sender, System.Windows.DragEventArgs e) {
			int favoriteIndex = -1;
			// Hit-tests each generated row against the mouse position to find which favorite the
			// drop landed on; rows without a container are skipped.
			for (int i = 0; i < App.UserSettings.Favorites.Count; i++) {
				var tmpListBoxItem = ListBox_Favorites.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
				if (tmpListBoxItem != null && FilesListbox.IsMouseOverTarget(tmpListBoxItem, e.GetPosition(tmpListBoxItem)))
				{
					favoriteIndex = i;
					break;
				}
			}
			
			if ((e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop)))
			{
				string[] items = (string[]) e.Data.GetData(System.Windows.DataFormats.FileDrop);
				
				// Dropping onto a row reorders when the path is already a favorite, and adds it
				// otherwise. Example: favorites [A, B, C] with C dropped onto A's row gives index
				// 2 and favoriteIndex 0, and Move(2, 0) yields [C, A, B].
				if (sender == ListBox_Favorites && favoriteIndex > -1) 
				{
					int index = 0;
					FileItem fileItem = null;
					foreach (FileItem item in App.UserSettings.Favorites) 
					{
						if (item.FilePath == items[0])
						{
							fileItem = item;
							break;
						}
						index++;
					}
					
					if (fileItem != null)
					{
						App.UserSettings.Favorites.Move(index, favoriteIndex);
					} else {
						SdApp.GetInstance().FileMngr.AddFavorite(items[0]);						
					}
				} else if (Directory.Exists(items[0])) {
					SdApp.GetInstance().FileMngr.AddFavorite(items[0]);
				} else if (System.IO.File.Exists(items[0]) && 
					SdApp.GetInstance().FileMngr.IsAcceptedDropType(items[0])) {
					SdApp.GetInstance().FileMngr.AddFavorite(items[0]);
				}	
			}
		}

		private void setSortMenuHeader() {
			// Any sort property other than "date" is shown as sorting by name.
			if (App.UserSettings.LibrarySortProperty == "date") {
				sortHeaderTextBlock.Text = TranslationProvider.Translate("sort-by-date");
			} else {
				sortHeaderTextBlock.Text = TranslationProvider.Translate("sort-by-name");
			}
		}

		private void setMenusSortOrder() {
            // update context menu from file-area
            ContextMenu fileListCtx = ListBox_Files.Resources["fileItemContextMenu"] as ContextMenu;
			// The same ascending and descending entries exist in three menus (file row context
			// menu, empty-area context menu and the top menu), found by name and given identical
			// headers.
			var fileAsc = LogicalTreeHelper.FindLogicalNode(fileListCtx, "sortAscending") as MenuItem;
			var fileDesc = LogicalTreeHelper.FindLogicalNode (fileListCtx, "sortDescending") as MenuItem;

			// empty space
			ContextMenu emptyAreaCtx = ListBox_Files.ContextMenu;
			var emptyAreaAsc = LogicalTreeHelper.FindLogicalNode(emptyAreaCtx, "sortAscendingEmptyArea") as MenuItem;
			var emptyAreaDesc = LogicalTreeHelper.FindLogicalNode(emptyAreaCtx, "sortDescendingEmptyArea") as MenuItem;

			string title;
			if (App.UserSettings.LibrarySortProperty == "date") {
				fileAsc.Header = topSortAscending.Header = emptyAreaAsc.Header = title = TranslationProvider.Translate("oldest-on-top");
				fileDesc.Header = topSortDescending.Header = emptyAreaDesc.Header = title = TranslationProvider.Translate("newest-on-top");
			} else {
				fileAsc.Header = topSortAscending.Header = emptyAreaAsc.Header = title = TranslationProvider.Translate("sort-a-z");
				fileDesc.Header = topSortDescending.Header = emptyAreaDesc.Header = title = TranslationProvider.Translate("sort-z-a");
			} 
		}

		private void MoveMenuItem_Click (object sender, RoutedEventArgs e)
		{
			var filePath = getFilePathUnderMouse(e);
			SdApp.GetInstance().FileMngr.MovePath(filePath);
		}

		private void NewFolderMenuItem_Click (object sender, RoutedEventArgs e) {
			SdApp.GetInstance().FileMngr.CreateNewFolder();
		}

		private void applyRenaming(TextBox textBox, FileItem itm) {
			if (checkFileName(textBox, itm)) {
				// The new name is joined to the current item's folder, so renaming never moves the
				// item elsewhere.
				SdApp.GetInstance().FileMngr.RenamePath(itm.FilePath, 
					Path.Combine(Path.GetDirectoryName(itm.FilePath), textBox.Text));
			}
		}

		private void renameTextBox_KeyDown(object sender, KeyEventArgs e)
		{
			try {
				FileItem itm = (FileItem)((TextBox)sender).Tag;
				if (itm != null) {
					// Escape ends renaming without applying; both keys re-sort so the list
					// reflects the final name.
					if (e.Key == Key.Escape) {
						itm.IsRenaming = false;
						ApplySort();
					}

					if (e.Key == Key.Return) {
						applyRenaming((TextBox)sender, itm);					
						itm.IsRenaming = false;
						ApplySort();
					}
				}
			} catch (Exception) { }
		}

		private void focusRenameTextField(TextBox filenameTb) {
			if (filenameTb.Visibility == Visibility.Visible) {
				filenameTb.Focus();
				// select filename without extension
				if (filenameTb.Text.EndsWith(".md")) {
					filenameTb.Select(0, filenameTb.Text.Length - 3);
				} else if (filenameTb.Text.EndsWith(".txt")) {
					filenameTb.Select(0, filenameTb.Text.Length - 4);
				} else {
					filenameTb.SelectAll();
				}
			}
		}
		/// <summary>
		/// IsVisibleChanged fires on both showing and hiding; focusRenameTextField acts only when
		/// the box became visible.
		/// </summary>
		private void fileNameTextBox_IsVisibleChanged (object sender, DependencyPropertyChangedEventArgs e) {
			TextBox box = (TextBox)sender;
			focusRenameTextField(box);
		}

		private void fileNameTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// Losing focus ends renaming without applying the typed name.
			FileItem itm = (FileItem)((TextBox)sender).Tag;
			if (itm != null) {
				itm.IsRenaming = false;
			}
		}

		internal static bool FileOrDirectoryExists(string name)
		{
			return (Directory.Exists(name) || 
				System.IO.File.Exists(name));
		}

		private bool checkFileName(TextBox textBox, FileItem itm) {
			// Text containing any character that the platform reports as invalid in paths is
			// rejected first.
			if (textBox.Text.IndexOfAny(Path.GetInvalidPathChars()) >= 0) {
				setRenameTextBoxError(textBox, TranslationProvider.Translate("rename-invalid-chars"));
				return false;
			}
			// An unchanged name, ignoring case, passes before the existence check, which would
			// otherwise find the item itself. Example: "a.md" typed as "A.md" is accepted here.
			if (Path.Combine(Path.GetDirectoryName(itm.FilePath), textBox.Text).Equals(itm.FilePath, StringComparison.InvariantCultureIgnoreCase)) {
				clearRenameTextBoxError(textBox);	
				return true;						// we could add ignorecase in the search but we're lazy so we test this here (no rename is done in this case either)
			}
			// Any other existing file or folder with the target name in the same directory blocks
			// the rename.
			if (FileOrDirectoryExists(Path.Combine(Path.GetDirectoryName(itm.FilePath), textBox.Text))) {
				setRenameTextBoxError(textBox, TranslationProvider.Translate("rename-already-exists"));
				return false;
			}
			clearRenameTextBoxError(textBox);						
			return true;
		}

		private void setRenameTextBoxError(TextBox textBox, string errorText) {
			// Marks the Text binding invalid by hand, so the box's validation error display shows
			// the message without a validation run.
			BindingExpression ex = textBox.GetBindingExpression(TextBox.TextProperty);
			var v = new ValidationError(new FileExistsValidationRule(), ex);
			v.ErrorContent = errorText;
			Validation.MarkInvalid(ex, v);
		}
		private void clearRenameTextBoxError(TextBox textBox) {
			// Clears the manual error so the box returns to its normal look.
			Validation.ClearInvalid(textBox.GetBindingExpression(TextBox.TextProperty));
		}

		private void fileNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			FileItem itm = (FileItem)((TextBox)sender).Tag;
			if (itm != null) {
				// Validates on every keystroke so errors appear while typing, before Return calls
				// applyRenaming.
				checkFileName((TextBox)sender, itm);
			}

		}
		#endregion rename

		#region spine hg
		private void SpineTv_OutlineReordered(object sender, DropEventArgs e) {
            OutlineItem data = (OutlineItem)e.Infos.Data;
            OutlineItem target = (OutlineItem)e.Infos.TargetItem;
            int newPos = 0;
            // Before the target the block moves to the target's start, otherwise to its end.
            // Example: a target starting at 120 with length 40 gives newPos 160 for an after-drop.
            if (e.Infos.InsertPosition == RelativeInsertPosition.BeforeTargetItem)
            {
                newPos = target.StartIndex;
            }
            else
            {
                newPos = target.StartIndex + target.Length;
            }
            // The text is moved in the editor and the outline is then rebuilt from the changed
            // text.
            EditorUtilities.MoveBlock(editor, data.StartIndex, data.Length, newPos);
            editor.RequestSpineParsing();
		}

        public void SelectActiveItem(ItemCollection items, ItemContainerGenerator generator)
        {
            foreach (object o in items)
            {
                // Only containers already generated are visited (collapsed subtrees are skipped),
                // searching depth-first for the active item.
                OutlineItem oItem = o as OutlineItem;

                //container can be null if the TreeViewItem is not visible (e.g. when some subtree is collapsed)
                TreeViewItem item = generator.ContainerFromItem(o) as TreeViewItem;
                if (item != null)
                {
                    if (oItem.IsActive)
                    {
                        item.IsSelected = true;
                        return;
                    }
                    else if (item.Items != null && item.Items.Count > 0)
                    {
                        SelectActiveItem(item.Items, item.ItemContainerGenerator);
                    }
                }
            }
        }

		private void SpineTv_KeyboardNavigationWillStart(object sender, EventArgs e) {
			OutlineTreeView ctrl = sender as OutlineTreeView;
			if (ctrl != null) {
				// Selecting the active outline item first lets keyboard navigation start from the
				// editor's current position.
				SelectActiveItem(ctrl.Items, ctrl.ItemContainerGenerator);
			}
		}

		private void linearizeItemCollection(AsyncObservableCollection<OutlineItem> collectionSrc, List<OutlineItem> dst)
		{
			// Pre-order flattening: each item precedes its subtitles. Example: [H1 [H2a, H2b],
			// H1b] becomes H1, H2a, H2b, H1b.
			foreach (OutlineItem itm in collectionSrc)
			{
				dst.Add(itm);
				if (itm.SubTitles.Count > 0)
				{
					linearizeItemCollection(itm.SubTitles, dst);
				}
			}
		}

        void editor_ScrollPositionChanged(object sender, System.EventArgs e)
        {
            // Scrolling and caret moves both recompute which outline item is active.
            updateSelectedSpineItemFromPosition();
        }

        void editor_CaretPositionChanged(object sender, System.EventArgs e)
        {
            updateSelectedSpineItemFromPosition();
        }

        /// <summary>
        /// Whether the caret lies within the visible part of the editor
        /// </summary>
        /// <returns></returns>
        private bool isCaretVisible() {
            // The caret rectangle and scroll offset are both in document coordinates; the caret
            // counts as visible only if its top and bottom both lie within the viewport.
            System.Windows.Rect topRect = editor.TextArea.Caret.CalculateCaretRectangle();
            if (topRect.Top >= editor.TextArea.TextView.ScrollOffset.Y) {
                if (topRect.Bottom <= editor.TextArea.TextView.ScrollOffset.Y + editor.TextArea.TextView.ScrollViewportHeight) {
                    return true;   
                }
            }   
            return false;
        }

        /// <summary>
        /// Should be called when either the editor's position has changed, either the caret position changed.
        /// </summary>
        /// <returns></returns>
        private int updateSelectedSpineItemFromPosition() {
            try {
                // Uses the document line at the top of the viewport as the fallback position.
                DocumentLine topLine = editor.TextArea.TextView.GetDocumentLineByVisualTop(editor.TextArea.TextView.ScrollOffset.Y);
                int index;
                // lookup current item with caret offset when caret is visible. else : use last visible item in avalonEdit
                if (isCaretVisible()) {
                     index = editor.CaretOffset;      
                } else {
                     index = topLine.Offset; 
                }
                // Returns the number of outline items; 0 if any step throws.
                return highLightCurrentSpineItemForIndex(index);
            } catch (Exception) { }
            return 0;
        }

        /// <summary>
        /// Given an index (the caret offset or the topIndex of editor), assign correct color to the spine items.
        /// (Highlights in library the current position in editor, given passed index.) 
        /// </summary>
        /// <param name="offset"></param>
        /// <returns></returns>
        private int highLightCurrentSpineItemForIndex(int offset) {
            System.Windows.ResourceDictionary resources = Application.Current.Resources;
            List<OutlineItem> linearizedCollection = new List<OutlineItem>();
            FileItem itm = SdApp.GetInstance().FileMngr.CurrentItem;
            // With no current file nothing is highlighted and 0 is returned.
            if (itm != null) {
                linearizeItemCollection(itm.Outline, linearizedCollection);
                bool matched = false;

                // Walking backwards, the first item starting at or before the offset becomes
                // active, and all others are dimmed. Example: starts [0, 50, 120] with offset 100
                // dim 120, activate 50 and dim 0; an offset before the first heading activates
                // none.
                for (int li = linearizedCollection.Count - 1; li >= 0; li--) {
                    if ((linearizedCollection[li].StartIndex <= offset) && !matched) {
                        linearizedCollection[li].Foreground = (System.Windows.Media.SolidColorBrush)resources["LibraryMainText"];
                        linearizedCollection[li].IsActive = true;
                        matched = true;
                    } else {
                        linearizedCollection[li].Foreground = (System.Windows.Media.SolidColorBrush)resources["LibraryFileItemDateText"];
                        linearizedCollection[li].IsActive = false;
                    }
                }
            }
            // Returns how many outline items were recoloured.
            return linearizedCollection.Count;
        }  
		#endregion spine

		private void showBackupsForPath(string path) {
			// The dialog and its data context are created on first use and reused afterwards.
			if (backupsDialog == null) {
				backupsDialog = new BackupsDialog();
				backupsDialog.DataContext = new BackupsDataContext();
			}
			backupsDialog.Path = path;
            // An existing file shows its own backups; any other path is treated as a location.
            if (File.Exists(path)) {
				((BackupsDataContext)backupsDialog.DataContext).FileBackups = SdApp.GetInstance().FileMngr.BackupManager.GetBackupsForPath(path);
				backupsDialog.Mode = BackupDialogMode.SingleFile;
			} else {
				((BackupsDataContext)backupsDialog.DataContext).LocationBackups = SdApp.GetInstance().FileMngr.BackupManager.GetBackupsForLocation(path);
				backupsDialog.Mode = BackupDialogMode.Location;
			}
			// Modal: returns only after the dialog is closed.
			backupsDialog.ShowDialog();
		}

		private void BrowseBackupsMenuItem_Click(object sender, RoutedEventArgs e) {
			var filePath = getFilePathUnderMouse(e);
			// Nothing opens when no file row was clicked.
			if (!string.IsNullOrEmpty(filePath))
			{
				showBackupsForPath(filePath);
			} 
		}
		
		private void BrowseBackupsForLocationMenuItem_Click(object sender, RoutedEventArgs e) {
			var favoritePath = getFavoritePathUnderMouse(e);
			// Same as above for favorites; a favorite file shows file backups and a favorite
			// folder shows location backups.
			if (!string.IsNullOrEmpty(favoritePath)) {
				showBackupsForPath(favoritePath);
			}
		}
    }
}
