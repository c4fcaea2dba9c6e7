using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.VisualBasic.FileIO;
using Newtonsoft.Json;

namespace talnelor
{
    /// <summary>
    /// Opens, saves and closes the documents, lists the current library location and keeps the
    /// favourites, the last open file and the backups. Created once by SdApp (SdApp.GetInstance().FileMngr).
    /// </summary>
    public class FileManager : IDisposable
    {
        public static readonly string[] mdExtensions = { ".md", ".markdown", ".txt" };
        public static readonly string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".tif", ".tiff", ".svg" };

        const string documentsFilter = "Markdown Documents|*.md|Text Files|*.txt|CSV files (*.csv)|*.csv|All files (*.*)|*.*";

        private readonly Stack<string> previousLocations = new Stack<string>();
        // Files the user chose to always allow outside the library (this session).
        private readonly List<string> whiteListedPaths = new List<string>();
        private Dictionary<string, string> sourceLanguages;

        public event EventHandler<FileEventArgs> FileLoaded;
        public event EventHandler<FileEventArgs> LocationChanged;
        public event EventHandler CurrentFileRenamed;
        public event EventHandler OutsideLibraryStatusChanged;

        public FileManager()
        {
            FileItems = new AsyncObservableCollection<FileItem>();
            BackupManager = new BackupManager();
            BackupManager.Start();
        }

        #region Properties

        /// <summary>
        /// The items (folders, documents, images) of CurrentLocation, shown in the library.
        /// </summary>
        public AsyncObservableCollection<FileItem> FileItems { get; private set; }

        /// <summary>
        /// The open document's item, or null for a new document that was never saved.
        /// </summary>
        public FileItem CurrentItem { get; private set; }

        public string CurrentFile
        {
            get { return CurrentItem != null ? CurrentItem.FilePath : null; }
        }

        public string CurrentLocation { get; private set; }

        public MdEditor MdEditor { get; set; }

        public Library Library { get; set; }

        public AutoSaveManager AutoSaveManager { get; set; }

        public BackupManager BackupManager { get; private set; }

        public bool IsCurrentFileOutsideLibrary { get; private set; }

        #endregion

        #region File rules

        public static bool IsMarkdown(string path)
        {
            return mdExtensions.Any(ext => path.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
        }

        private static bool isImage(string path)
        {
            return imageExtensions.Any(ext => path.EndsWith(ext, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Folders, documents, CSV files and images can be dropped into the library and the editor.
        /// </summary>
        public bool IsAcceptedDropType(string path)
        {
            return Directory.Exists(path) || IsMarkdown(path) || path.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) || isImage(path);
        }

        /// <summary>
        /// A file whose extension has a code language in languages.json (transcluded as a code block).
        /// </summary>
        public bool IsSourceCode(string path)
        {
            if (sourceLanguages == null)
            {
                string txt = ResourcesHelpers.GetResource("talnelor.Resources.languages.json");
                sourceLanguages = string.IsNullOrEmpty(txt) ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(txt);
            }
            return sourceLanguages.ContainsKey(Path.GetExtension(path).TrimStart('.'));
        }

        /// <summary>
        /// A path in dir that does not exist yet: name itself, else "name 1.ext", "name 2.ext"...
        /// Null when maxTries names are all taken. Nothing is created.
        /// </summary>
        public static string CreateFileWithUniqueName(string dir, string name, int maxTries)
        {
            string path = Path.Combine(dir, name);
            for (int i = 1; i <= maxTries; i++)
            {
                if (!File.Exists(path) && !Directory.Exists(path))
                {
                    return path;
                }
                path = Path.Combine(dir, Path.GetFileNameWithoutExtension(name) + " " + i + Path.GetExtension(name));
            }
            return null;
        }

        /// <summary>
        /// Sends a file or folder to the recycle bin and drops it from the library list.
        /// </summary>
        public static void RecyclePath(string path)
        {
            if (Directory.Exists(path))
            {
                FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
            else
            {
                FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            }
            var items = SdApp.GetInstance().FileMngr.FileItems;
            var item = items.FirstOrDefault(i => i.FilePath == path);
            if (item != null)
            {
                items.Remove(item);
            }
        }

        #endregion

        #region Open, save, close

        /// <summary>
        /// The current document's name without extension ("Untitled" for a new one), used as the
        /// default name of saved and exported files.
        /// </summary>
        public string CurrentFileName()
        {
            return CurrentItem != null ? Path.GetFileNameWithoutExtension(CurrentItem.FilePath) : TranslationProvider.Translate("Untitled");
        }

        private bool loadFile(string path, FileItem item)
        {
            string text;
            try
            {
                text = File.ReadAllText(path, UdeEncodingHelpers.DetectFileEncoding(path));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, TranslationProvider.Translate("error-opening-file"));
                return false;
            }
            // The item is current before the text arrives, so the outline is built into it.
            CurrentItem = item;
            MdEditor.Text = text;
            MdEditor.FileName = path;
            MdEditor.IsModified = false;
            MdEditor.ScrollToHome();
            App.UserSettings.LastOpenFile = path;
            CheckCurrentFileOutsideLibraryStatus();
            FileLoaded?.Invoke(this, new FileEventArgs(path));
            return true;
        }

        /// <summary>
        /// Opens a document of the file list. Clicking the open document again keeps it as it is.
        /// </summary>
        public bool loadItem(FileItem item)
        {
            if (item.FilePath == CurrentFile)
            {
                return true;
            }
            return SaveCurrent(true, false, false) && loadFile(item.FilePath, item);
        }

        /// <summary>
        /// Lists the document's folder and opens the document.
        /// </summary>
        public bool loadFileAndPopulate(string path, Library library, bool addToHistory)
        {
            if (!SaveCurrent(true, false, false))
            {
                return false;
            }
            populateFromPath(Path.GetDirectoryName(path), library, addToHistory);
            return loadFile(path, FileItems.FirstOrDefault(i => i.FilePath == path) ?? new FileItem(path));
        }

        /// <summary>
        /// Makes path the current location and lists its folders and documents.
        /// </summary>
        public void populateFromPath(string path, Library library, bool addToHistory)
        {
            if (addToHistory && CurrentLocation != null && CurrentLocation != path)
            {
                previousLocations.Push(CurrentLocation);
            }
            CurrentLocation = path;
            FileItems.Clear();
            try
            {
                // Name, date and kind are set at once (FileItem loads the rest in the background),
                // so the first sort already has what it compares.
                foreach (var dir in new DirectoryInfo(path).GetDirectories().Where(d => (d.Attributes & FileAttributes.Hidden) == 0))
                {
                    FileItems.Add(new FileItem(dir.FullName) { FileName = dir.Name, ModificationDate = dir.LastWriteTime, IsFolder = true });
                }
                foreach (var file in new DirectoryInfo(path).GetFiles().Where(f => (f.Attributes & FileAttributes.Hidden) == 0 && IsAcceptedDropType(f.FullName)))
                {
                    FileItems.Add(new FileItem(file.FullName) { FileName = file.Name, ModificationDate = file.LastWriteTime, IsImage = isImage(file.Name) });
                }
            }
            catch (Exception)
            {
                // a folder that cannot be read is shown empty
            }
            var current = FileItems.FirstOrDefault(i => i.FilePath == CurrentFile);
            if (current != null)
            {
                CurrentItem = current;
            }
            LocationChanged?.Invoke(this, new FileEventArgs(path));
            library.onFileListLoadedCompleted();
        }

        public bool CanNavigateBack()
        {
            return previousLocations.Count > 0;
        }

        public void NavigateToPreviousLocation()
        {
            if (CanNavigateBack())
            {
                populateFromPath(previousLocations.Pop(), Library, false);
            }
        }

        /// <summary>
        /// At start the text is loaded before the window is shown; RestoreCurrentFileState puts it
        /// back once the window is loaded, so that its highlighting is done.
        /// </summary>
        private void openAtStart(string path, Library library)
        {
            if (loadFileAndPopulate(path, library, false))
            {
                // SaveState turns wrapping on; the Wrap setting, applied before, is kept.
                bool wordWrap = MdEditor.WordWrap;
                CurrentItem.SaveState(MdEditor);
                MdEditor.WordWrap = wordWrap;
            }
        }

        public void openFromCmdLine(string filename, Library library)
        {
            openAtStart(Path.GetFullPath(filename), library);
        }

        public void reopenLastFile(Library library)
        {
            string path = App.UserSettings.LastOpenFile;
            if (!string.IsNullOrEmpty(path) && File.Exists(path))
            {
                openAtStart(path, library);
            }
        }

        public void RestoreCurrentFileState()
        {
            if (CurrentItem != null)
            {
                CurrentItem.RestoreState(MdEditor);
            }
        }

        /// <summary>
        /// Opens a document from outside the file list (Open dialog, dropped file).
        /// </summary>
        public bool openIndependentFile(string path)
        {
            return loadFileAndPopulate(path, Library, true);
        }

        public void OpenFile()
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { DefaultExt = ".md", Filter = documentsFilter };
            if (dlg.ShowDialog() == true)
            {
                openIndependentFile(dlg.FileName);
            }
        }

        /// <summary>
        /// Closes the current document and starts a new, untitled one. False when the user cancels.
        /// </summary>
        public bool createNewBlankFile()
        {
            if (!SaveCurrent(true, false, false))
            {
                return false;
            }
            CurrentItem = null;
            MdEditor.Text = string.Empty;
            MdEditor.FileName = string.Empty;
            MdEditor.IsModified = false;
            App.UserSettings.LastOpenFile = string.Empty;
            Library.UnselectItem();
            CheckCurrentFileOutsideLibraryStatus();
            return true;
        }

        /// <summary>
        /// Saves the current document; returns whether the caller may go on (false: cancelled or
        /// failed). promptIfModified: a modified document is saved (an untitled one after asking),
        /// save: saved now (untitled: asks for a name), saveAs: always asks for a name.
        /// </summary>
        public bool SaveCurrent(bool promptIfModified, bool save, bool saveAs)
        {
            if (saveAs || (save && CurrentItem == null))
            {
                return saveAsNewFile();
            }
            if (CurrentItem != null && (save || MdEditor.IsModified))
            {
                try
                {
                    File.WriteAllText(CurrentFile, MdEditor.Text);
                    MdEditor.IsModified = false;
                    return true;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, CurrentFileName());
                    return false;
                }
            }
            if (promptIfModified && MdEditor.IsModified)
            {
                switch (MessageBox.Show(TranslationProvider.Translate("save-changes"), CurrentFileName(), MessageBoxButton.YesNoCancel, MessageBoxImage.Question))
                {
                    case MessageBoxResult.Yes:
                        return saveAsNewFile();
                    case MessageBoxResult.No:
                        MdEditor.IsModified = false;
                        return true;
                    default:
                        return false;
                }
            }
            return true;
        }

        private bool saveAsNewFile()
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                FileName = CurrentFileName(),
                DefaultExt = ".md",
                Filter = "Markdown Documents|*.md|Text Files|*.txt|All files (*.*)|*.*",
                InitialDirectory = CurrentLocation
            };
            if (dlg.ShowDialog() != true)
            {
                return false;
            }
            try
            {
                File.WriteAllText(dlg.FileName, MdEditor.Text);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, dlg.FileName);
                return false;
            }
            MdEditor.IsModified = false;
            string dir = Path.GetDirectoryName(dlg.FileName);
            populateFromPath(dir, Library, dir != CurrentLocation);
            CurrentItem = FileItems.FirstOrDefault(i => i.FilePath == dlg.FileName) ?? new FileItem(dlg.FileName);
            MdEditor.FileName = dlg.FileName;
            App.UserSettings.LastOpenFile = dlg.FileName;
            CheckCurrentFileOutsideLibraryStatus();
            CurrentFileRenamed?.Invoke(this, EventArgs.Empty);
            Library.SelectCurrentFile();
            return true;
        }

        /// <summary>
        /// Opens the file a backup belongs to (or a new document when it is gone) with the backup's text.
        /// </summary>
        public void RestoreFile(string path, string body)
        {
            if (path != CurrentFile)
            {
                bool opened = File.Exists(path) ? loadFileAndPopulate(path, Library, true) : createNewBlankFile();
                if (!opened)
                {
                    return;
                }
            }
            MdEditor.Text = body;
            MdEditor.IsModified = true;
        }

        public void ImportWord()
        {
            string text = WordImporter.ImportWord();
            if (!string.IsNullOrEmpty(text) && createNewBlankFile())
            {
                MdEditor.Text = text;
                MdEditor.IsModified = true;
            }
        }

        /// <summary>
        /// Keeps a backup of the text as it was before a paste.
        /// </summary>
        public void OnPaste(string source)
        {
            BackupManager.OnTimer(CurrentFile, MdEditor.Text);
        }

        #endregion

        #region Transclusion

        /// <summary>
        /// Asks for a file; returns its content-block reference, or an empty string.
        /// </summary>
        public string TranscludeFile(string filter)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = filter };
            return dlg.ShowDialog() == true ? TranscludePath(dlg.FileName) : string.Empty;
        }

        /// <summary>
        /// The content-block reference of path relative to the current document ("/img/a.png",
        /// "../b.md"); empty for an untitled document, which has no folder to start from.
        /// </summary>
        public string TranscludePath(string path)
        {
            if (CurrentItem == null)
            {
                return string.Empty;
            }
            var folder = new Uri(Path.GetDirectoryName(CurrentFile) + Path.DirectorySeparatorChar);
            string relative = Uri.UnescapeDataString(folder.MakeRelativeUri(new Uri(path)).ToString());
            return relative.StartsWith("../") ? relative : "/" + relative;
        }

        #endregion

        #region Library

        /// <summary>
        /// Adds a file or folder to the favourites at index (-1: at the end); a path already
        /// there is left as it is.
        /// </summary>
        public void AddFavorite(string path, int index = -1)
        {
            var favorites = App.UserSettings.Favorites;
            if (favorites.Any(f => f.FilePath == path))
            {
                return;
            }
            if (index < 0)
            {
                favorites.Add(new FileItem(path));
            }
            else
            {
                favorites.Insert(index, new FileItem(path));
            }
            CheckCurrentFileOutsideLibraryStatus();
            Library.SelectCurrentLocationInFavorite(CurrentFile, CurrentLocation);
        }

        public void WhiteListOutsideLibraryPath(string path)
        {
            whiteListedPaths.Add(path);
            CheckCurrentFileOutsideLibraryStatus();
        }

        /// <summary>
        /// A saved document that is neither a favourite nor inside a favourite folder is outside
        /// the library (unless allowed or the message is turned off).
        /// </summary>
        public void CheckCurrentFileOutsideLibraryStatus()
        {
            string path = CurrentFile;
            bool outside = App.UserSettings.ShowOutsideLibraryMessage && !string.IsNullOrEmpty(path) && !whiteListedPaths.Contains(path) &&
                !App.UserSettings.Favorites.Any(f => f.FilePath == path || path.StartsWith(f.FilePath + Path.DirectorySeparatorChar));
            if (outside != IsCurrentFileOutsideLibrary)
            {
                IsCurrentFileOutsideLibrary = outside;
                OutsideLibraryStatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Asks for a folder and moves the file or folder into it.
        /// </summary>
        public void MovePath(string path)
        {
            var fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                MovePathToPath(path, Path.Combine(fbd.SelectedPath, Path.GetFileName(path)));
            }
        }

        /// <summary>
        /// A rename that changes only the letter case leaves the file as it is.
        /// </summary>
        public void RenamePath(string oldPath, string newPath)
        {
            if (!oldPath.Equals(newPath, StringComparison.InvariantCultureIgnoreCase))
            {
                MovePathToPath(oldPath, newPath);
            }
        }

        /// <summary>
        /// Moves or renames a file or folder; the file list, the favourites and the open document
        /// (also one inside a moved folder) follow it.
        /// </summary>
        public void MovePathToPath(string sourcePath, string destinationPath)
        {
            string current = CurrentFile;
            try
            {
                if (Directory.Exists(sourcePath))
                {
                    Directory.Move(sourcePath, destinationPath);
                }
                else
                {
                    File.Move(sourcePath, destinationPath);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Path.GetFileName(sourcePath));
                return;
            }

            var item = FileItems.FirstOrDefault(i => i.FilePath == sourcePath);
            if (item != null)
            {
                if (Path.GetDirectoryName(destinationPath) == CurrentLocation)
                {
                    item.FilePath = destinationPath;
                    // FilePath fills the name in the background, too late for the sort below.
                    item.FileName = Path.GetFileName(destinationPath);
                }
                else
                {
                    FileItems.Remove(item);
                }
            }
            foreach (var favorite in App.UserSettings.Favorites.Where(f => f.FilePath == sourcePath))
            {
                favorite.FilePath = destinationPath;
            }
            // A path changed inside the favourites raises no collection change, so they are saved here.
            App.UserSettings.Save();

            if (current != null && (current == sourcePath || current.StartsWith(sourcePath + Path.DirectorySeparatorChar)))
            {
                CurrentItem.FilePath = destinationPath + current.Substring(sourcePath.Length);
                MdEditor.FileName = CurrentItem.FilePath;
                App.UserSettings.LastOpenFile = CurrentItem.FilePath;
                CurrentFileRenamed?.Invoke(this, EventArgs.Empty);
            }
            CheckCurrentFileOutsideLibraryStatus();
            Library.ApplySort();
        }

        /// <summary>
        /// Creates a folder in the current location and starts renaming it.
        /// </summary>
        public void CreateNewFolder()
        {
            if (CurrentLocation == null)
            {
                return;
            }
            string path = CreateFileWithUniqueName(CurrentLocation, TranslationProvider.Translate("new-folder"), 1000);
            Directory.CreateDirectory(path);
            FileItems.Add(new FileItem(path) { FileName = Path.GetFileName(path), ModificationDate = DateTime.Now, IsFolder = true, IsRenaming = true });
            Library.ApplySort();
        }

        #endregion

        public void Dispose()
        {
            BackupManager.Dispose();
        }
    }
}
