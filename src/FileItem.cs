/*
 * Models one file or folder entry in a library list and reports its changes to bound views through
 * INotifyPropertyChanged. Assigning FilePath starts a background load of the name, kind, dates and
 * size. The first read of FilePreview queues Refresh on the thread pool, which reads the
 * modification date and a stripped preview of the first 500 characters. SaveState and RestoreState
 * hold an MdEditor's text, modified flag, scroll and caret between the two calls. CompareTo orders
 * entries by the user's sort settings, with an option to put folders first, and FileEventArgs
 * carries a single path for events.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace talnelor
{
    /// <summary>
    /// Opt-in serialization writes only FilePath, the one member marked JsonProperty. When Json.NET
    /// sets that property during deserialization, the setter runs and every other field is reloaded
    /// from disk.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FileItem : INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// These four fields hold the editor snapshot taken by SaveState, and they stay meaningful
        /// only until RestoreState applies them.
        /// </summary>
        private int caretOffset;
        private double verticalOffset;
        private bool isModified;
        private string text;
        /// <summary>
        /// Set to true only at the end of the success path in Refresh. Until then, every read of
        /// FilePreview queues another Refresh.
        /// </summary>
        private bool _isLoaded;

        #region public AsyncObservableCollection<OutlineItem> Outline

        private AsyncObservableCollection<OutlineItem> _outline = new AsyncObservableCollection<OutlineItem>();

        public AsyncObservableCollection<OutlineItem> Outline
        {
            get
            {
                return _outline;
            }
        }

        #endregion

        #region public bool IsDirty { get; set; }

        private bool _isDirty = false;

        /// <summary>
        /// Unlike the other setters, this one assigns directly rather than through Set, so bindings
        /// get no change notification.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        #endregion

        #region public bool IsRenaming { get; set; }

        private bool _isRenaming = false;

        public bool IsRenaming
        {
            get
            {
                return _isRenaming;
            }
            set
            {
                Set(ref _isRenaming, value, "IsRenaming");
            }
        }

        #endregion

        #region public bool HasOutline

        private bool _hasOutline = false;

        public bool HasOutline
        {
            get { return _hasOutline; }
            set
            {
                Set(ref _hasOutline, value, "HasOutline");
            }
        }

        #endregion

        #region public string DisplayName {get;set;}

        //load from settings
        public string DisplayName
        {
            // Derived on each read from _fileName and the user setting, so "notes.md" shows as
            // "notes" when extensions are hidden. Set raises DisplayName whenever FileName
            // changes, which keeps bindings current.
            get
            {
                return App.UserSettings.ShowExtensionsInLibrary ? _fileName : Path.GetFileNameWithoutExtension(_fileName);
            }

            // Assignments are ignored, because the value is always computed from the file name.
            set
            {
            }
        }

        #endregion

        #region public string FileName { get; set; }

        private string _fileName;

        public string FileName
        {
            get
            {
                return _fileName;
            }

            set
            {
                Set(ref _fileName, value, "FileName");
            }
        }

        #endregion

        #region public bool IsImage { get; set; }

        private bool _isImage = false;

        public bool IsImage
        {
            get
            {
                return _isImage;
            }

            set
            {
                Set(ref _isImage, value, "IsImage");
            }
        }

        #endregion

        #region public bool IsCsv { get; set; }

        private bool _isCsv = false;

        public bool IsCsv
        {
            get
            {
                return _isCsv;
            }

            set
            {
                Set(ref _isCsv, value, "IsCsv");
            }
        }

        #endregion

        #region public string FilePreview { get; set; }

        private string _filePreview;

        public string FilePreview
        {
            get
            {
                // Refresh only queues work, so this first read still returns the old value, which
                // is null on a new item. The loaded preview reaches views later through the
                // FilePreview notification.
                if (!_isLoaded)
                {
                    Refresh();
                }

                return _filePreview;
            }
            set
            {
                Set(ref _filePreview, value, "FilePreview");
            }
        }

        #endregion

        #region public DateTime ModificationDate { get; set; }

        private DateTime _modificationDate;

        public DateTime ModificationDate
        {
            get
            {
                return this._modificationDate;
            }
            set
            {
                Set(ref _modificationDate, value, "ModificationDate");
            }
        }

        #endregion

        #region public DateTime CreationDate { get; set; }

        private DateTime _creationDate;

        public DateTime CreationDate
        {
            get
            {
                return _creationDate;
            }

            set
            {
                Set(ref _creationDate, value, "CreationDate");
            }
        }

        #endregion

        #region public string FileSize { get; set; }

        private string _filesize;

        public string FileSize
        {
            get { return _filesize; }
            set
            {
                Set(ref _filesize, value, "FileSize");
            }
        }

        #endregion

        #region public bool IsFolder { get; set; }

        private bool _isFolder = false;

        public bool IsFolder
        {
            get
            {
                return _isFolder;
            }

            set
            {
                Set(ref _isFolder, value, "IsFolder");
            }
        }

        #endregion

        #region Util Methods

        public string PrettyModificationDate
        {
            get
            {
                // A date within the last 24 hours of local time is shown with the culture's short
                // time pattern; any older date uses the short date pattern.
                if (this.ModificationDate.AddDays(1) >= DateTime.Now)
                {
                    return String.Format("{0:t}", this.ModificationDate);
                }
                return String.Format("{0:d}", this.ModificationDate);
            }
        }

        public string PrettyCreationDate
        {
            get
            {
                // Set raises no PrettyCreationDate event when CreationDate changes, so a bound
                // view sees the new text only when it reads the property again.
                if (this.CreationDate.AddDays(1) >= DateTime.Now)
                {
                    return String.Format("{0:t}", this.CreationDate);
                }
                return String.Format("{0:d}", this.CreationDate);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Going through the FilePath setter starts the background load of the basic file details.
        /// </summary>
        public FileItem(string _path)
        {
            FilePath = _path;
        }

        public FileItem()
        {
        }

        #endregion

        #region Properties

        #region public string FilePath { get; set; } -> _filePath

        private string _filePath;

        [JsonProperty]
        public string FilePath
        {
            get
            {
                return this._filePath;
            }
            set
            {
                Set(ref _filePath, value, "FilePath");

                // The load runs on every assignment, even when Set returned early because the path
                // was unchanged. Its property changes are therefore raised on a thread-pool
                // thread.
                Task.Run(() => loadBasicInfos(value));
            }
        }

        /// <summary>
        /// FileName is taken from the path first, so a path that is neither a file nor a directory
        /// ends up with only its name set. Files get their flags, dates and size, and folders may
        /// have the name replaced by a localized name. Any exception ends the load silently and
        /// keeps whatever was already set.
        /// </summary>
        private void loadBasicInfos(string value)
        {
            try
            {
                FileName = Path.GetFileName(value);

                if (File.Exists(value))
                {
                    IsFolder = false;
                    // Lower-casing makes the check case-insensitive, so "DATA.CSV" counts as CSV.
                    // IsCsv is only ever set to true here, never reset to false.
                    if (value.ToLower().EndsWith(".csv"))
                    {
                        IsCsv = true;
                    }

                    CreationDate = File.GetCreationTime(FilePath);
                    try
                    {
                        // A size failure is caught on its own, so the modification date below is
                        // still read.
                        FileSize = new FileInfo(FilePath).Length.BytesToString();
                    }
                    catch (Exception ex)
                    {
                    }

                    ModificationDate = File.GetLastWriteTime(_filePath);
                }
                else if (Directory.Exists(value))
                {
                    IsFolder = true;

                    var localizedNameExtract = FilePath.GetLocalizedResourceName();
                    // The folder's own name is kept when no localized name comes back, whether the
                    // result is null or empty.
                    if (!String.IsNullOrEmpty(localizedNameExtract))
                    {
                        FileName = localizedNameExtract;
                    }
                }
            }

            catch (Exception ex)
            {
            }
        }
        #endregion

        #region public bool StateSaved { get; private set; }
        /// <summary>
        /// True only between SaveState and RestoreState; while it is false, RestoreState does
        /// nothing.
        /// </summary>
        public bool StateSaved
        {
            get;
            private set;
        }
        #endregion


        #endregion

        #region Methods

        #region public void RaisePropertyChanged(string propertyName)
        // Basic INotify implementation
        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region private void Set<T>(ref T property, T value, string propertyName)

        /// <summary>
        /// The default equality comparer suppresses events when the value is unchanged. Dependent
        /// computed properties are raised together with their source: PrettyModificationDate with
        /// ModificationDate, and DisplayName with FileName. Events fire only when there is at least
        /// one subscriber.
        /// </summary>
        private void Set<T>(ref T property, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(property, value)) return;
            
            property = value;
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                if (propertyName == "ModificationDate")
                {
        
                    //Update the pretty date also
                    this.PropertyChanged(this, new PropertyChangedEventArgs("PrettyModificationDate"));
                }
                else if (propertyName == "FileName")
                {
                    
                    //Update the pretty name also
                    this.PropertyChanged(this, new PropertyChangedEventArgs("DisplayName"));
                }
            }
        }
        #endregion

        #region private string removeFirstLineIfTitle()

        /// <summary>
        /// Appending "\n" guarantees that IndexOf finds a newline even for single-line input. The
        /// first line is compared to filename with leading '#' and spaces stripped, CR removed, and
        /// case ignored. For example, "# Notes\r\nBody" with filename "notes" becomes "Body\n";
        /// when there is no match, the input comes back with the extra "\n".
        /// </summary>
        private string removeFirstLineIfTitle(string extract, string filename)
        {
            extract += "\n";
            if (extract.Substring(0, extract.IndexOf("\n")).TrimStart('#', ' ').Replace("\r", "").ToLower() ==
                filename.ToLower())
            {
                return extract.Substring(extract.IndexOf("\n")).TrimStart('\r', '\n');
            }
            else
            {
                return extract;
            }
        }

        #endregion

        #region private string stripTitles()

        /// <summary>
        /// Builds the preview body by dropping heading lines and blank lines.
        /// </summary>
        private string stripTitles(string rawPreview)
        {
            StringBuilder strippedPreview = new StringBuilder();
            // Removing empty entries drops blank LF lines, and the "\r" test drops blank CRLF
            // lines. Kept lines are joined by "\n". For example, "#
            // Title\r\n\r\nHello\r\nWorld" gives "Hello\r\nWorld".
            var lines = rawPreview.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                // Every line starting with '#' is dropped, not only the first, so headings
                // anywhere in the preview disappear.
                if (!line.StartsWith("#", StringComparison.Ordinal) && !line.StartsWith("\r") && !line.StartsWith("\n"))
                {
                    if (strippedPreview.Length > 0) strippedPreview.Append("\n");
                    strippedPreview.Append(line);
                }
            }

            return strippedPreview.ToString();
        }

        #endregion

        #region public void Refresh()

        /// <summary>
        /// The modification date is always attempted, but images and folders stop before any
        /// preview is read. getFilePreview catches its own read errors and ignores a null encoding,
        /// so _isLoaded can become true without a preview having been set.
        /// </summary>
        public void Refresh()
        {
            ThreadPool.QueueUserWorkItem(
                s =>
                {
                    try
                    {
                        // get modification date
                        ModificationDate = File.GetLastWriteTime(_filePath);
                    }
                    catch (Exception ex)
                    {
                    }

                    if (IsImage || IsFolder)
                    {
                        return;
                    }

                    try
                    {
                        Encoding encoding = UdeEncodingHelpers.DetectFileEncoding(FilePath, null);
                        getFilePreview(encoding);
                        _isLoaded = true;
                    }
                    catch (Exception ex)
                    {
                        //loading failed for some reason, in which case, stick with no preview
                    }
                });
        }

        #endregion

        #region public void getFilePreview(System.Text.Encoding en)

        /// <summary>
        /// This assigns _fileName directly, bypassing Set, so no FileName or DisplayName event is
        /// raised. The whole file is read, then cut to at most 500 characters before stripping; a
        /// 1200-character file therefore gives a preview built from characters 0 to 499. A null
        /// encoding leaves the preview unchanged.
        /// </summary>
        public void getFilePreview(System.Text.Encoding en)
        {
            _fileName = Path.GetFileName(_filePath);

            if (en != null)
            {
                try
                {
                    using (StreamReader sr = new StreamReader(_filePath, en))
                    {
                        // grab full string and get first 500 chars
                        string raw_preview = sr.ReadToEnd();
                        int preview_length = raw_preview.Length < 500 ? raw_preview.Length : 500;
                        FilePreview = stripTitles(raw_preview.Substring(0, preview_length));
                    }
                }
                catch (Exception e)
                {
                }
            }
        }

        #endregion

        #region public void SaveState(MdEditor editor)

        /// <summary>
        /// After the snapshot is taken, the editor is reset: not modified, word wrap on, scrolled
        /// to the top. StateSaved then allows the matching RestoreState.
        /// </summary>
        public void SaveState(MdEditor editor)
        {
            this.text = editor.Text;
            this.isModified = editor.IsModified;
            this.verticalOffset = editor.VerticalOffset;
            this.caretOffset = editor.CaretOffset;
            // discard the changes
            editor.IsModified = false;
            editor.WordWrap = true;
            editor.ScrollToHome();
            StateSaved = true;
        }
        #endregion

        #region public void RestoreState(MdEditor editor)

        /// <summary>
        /// This reapplies the snapshot and makes the editor writable. It then clears StateSaved, so
        /// a repeat call does nothing until the next SaveState.
        /// </summary>
        public void RestoreState(MdEditor editor)
        {
            if (false == this.StateSaved)
            {
                return;
            }
            editor.Text = this.text;
            editor.IsModified = this.isModified;
            editor.IsReadOnly = false;
            editor.ScrollToVerticalOffset(this.verticalOffset);
            editor.CaretOffset = this.caretOffset;
            this.StateSaved = false;

            //hack for immediately firing events, without this the highlight is lost
            editor.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() =>
                {
                    editor.Focus();
                }));
        }

        #endregion

        /// <summary>
        /// The sort settings are read on every comparison. Any order other than "asc" sorts
        /// descending by swapping the arguments. An unknown sort property makes every pair compare
        /// equal, leaving the order to the sort algorithm.
        /// </summary>
        private int compareToInternal(FileItem item1, FileItem item2)
        {
            if (App.UserSettings.LibrarySortProperty == "date")
            {
                if (App.UserSettings.LibrarySortOrder == "asc")
                {
                    return item1.ModificationDate.CompareTo(item2.ModificationDate);
                }
                else
                {
                    return item2.ModificationDate.CompareTo(item1.ModificationDate);
                }
            }
            else if (App.UserSettings.LibrarySortProperty == "filename")
            {
                if (App.UserSettings.LibrarySortOrder == "asc")
                {
                    // StrCmpLogicalW compares runs of digits by numeric value, so "file2" sorts
                    // before "file10".
                    return Win32.StrCmpLogicalW(item1.FileName, item2.FileName);
                }
                else
                { 
                    return Win32.StrCmpLogicalW(item2.FileName, item1.FileName);
                }
            }
            return 0;
        }

        #region Implementation of IComparable

        /// <summary>
        /// The argument is cast directly, so a non-FileItem throws InvalidCastException. With
        /// FoldersOnTop set, a folder compared to a file returns -1 in either sort order, so
        /// folders always come first. Two folders, or two files, fall through to the settings-based
        /// comparison.
        /// </summary>
        public int CompareTo(object o)
        {
            FileItem item1 = this;
            FileItem item2 = (FileItem)o;
            if (App.UserSettings.FoldersOnTop)
            {
                if (item1.IsFolder)
                {
                    if (!item2.IsFolder)
                    {
                        return -1;
                    }
                    else
                    {
                        return compareToInternal(item1, item2);
                    }
                }
                else
                {
                    if (item2.IsFolder)
                    {
                        return 1;
                    }
                    else
                    {
                        return compareToInternal(item1, item2);
                    }
                }
            }
            else
            {
                return compareToInternal(item1, item2);
            }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Event data that holds a single path string, set through the constructor.
    /// </summary>
    public class FileEventArgs : EventArgs
    {
        public string Path { get; set; }
        public FileEventArgs(string _Path)
        {
            Path = _Path;
        }
    }
}
