/*
 * Keeps the application's preferences in one observable object that saves itself. Each property
 * setter stores the value, raises PropertyChanged with the property's name and rewrites
 * settings.json in the user's application-data folder. Load builds an instance from that file with
 * saving switched off, so filling in the properties does not write the file, then switches saving
 * back on. The Favorites collection is watched separately, so adding or removing favourites also
 * saves. The static Settings.UserSettings property is where the shared instance is held.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using talnelor.Helpers;

namespace talnelor
{
    /// <summary>
    /// Holds the user's settings (App.UserSettings), kept as JSON in the settings folder.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// Has no initializer, so it reads null until something assigns it, for example the result
        /// of PreferencesDataModel.Load.
        /// </summary>
        public static PreferencesDataModel UserSettings { get; set; }
    }

    /// <summary>
    /// The user's preferences. Raises PropertyChanged with the property's name and is saved on
    /// every change.
    /// </summary>
    public class PreferencesDataModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Load and Save both join this with SettingsFolder, so they read and write the same file.
        /// </summary>
        private const string SettingsFileName = "settings.json";

        /// <summary>
        /// Raised by every setter, including the setters Json.NET calls during Load.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These initializers are the defaults. A fresh install keeps all of them, and a settings
        /// file that lacks a key keeps that key's default, because PopulateObject only sets what
        /// the JSON holds.
        /// </summary>
        private bool isLibrarySideBarVisible = true;
        private bool showHiddenChars;
        private FocusModeLevel focusMode = FocusModeLevel.None;
        private bool wrap = true;
        private string currentGoal = "";
        private bool ignoreTaskbarOnMaximize;
        private bool typewriterMode;
        private bool showToolbar = true;
        private PreviewMode previewMode = PreviewMode.None;
        private string spellCheckDictionary = "auto";
        private bool useSyntaxControl;
        private bool useStyleCheck;
        private string currentTemplate = "";
        private int lineLengthLimit = 64;
        private string typography = "Duo";
        private bool highlightNouns = true;
        private bool highlightAdjectives = true;
        private bool highlightAdverbs = true;
        private bool highlightVerbs = true;
        private bool highlightConjunctions = true;
        private bool highlightFillers = true;
        private bool highlightCliches = true;
        private bool highlightRedundancies = true;
        private bool highlightCustom = true;
        private string styleCheckLanguage = "auto";
        private bool showNonSupportedSyntaxControlLanguage = true;
        private int fontSizeOverride = 16;
        private string theme = "Light";
        private bool showOutsideLibraryMessage = true;
        private bool useBetaChannel;
        private bool showStats = true;
        private string statsUnit = "words";
        private bool autoHeaders;
        private bool autoHideTitleBar;
        private bool syncPreviewScroll = true;
        private WINDOWPLACEMENT placement;
        /// <summary>
        /// Starts out non-null so the Favorites setter has a collection to detach its handler from.
        /// </summary>
        private ObservableFileItemsCollection favorites = new ObservableFileItemsCollection();
        private string lastOpenFile = "";
        private bool showExtensionsInLibrary;
        private string librarySortProperty = "date";
        private string librarySortOrder = "desc";
        private bool foldersOnTop = true;
        private string authorName = "";
        /// <summary>
        /// An opening and a closing mark separated by a vertical bar, as in the default.
        /// </summary>
        private string quotesStyle = "“|”";
        private string singleQuotesStyle = "‘|’";
        private bool processMetaData = true;
        private string pdfPageSize = "A4";
        private bool pdfExportCover;
        private bool usePdfHeader = true;
        private bool usePdfFooter = true;
        private string xssFiltering = "none";
        private bool invertColors;
        private bool centerHeadings;
        private bool indentParagraphs;
        private bool numberHeadings;
        private bool hideHashtags;

        /// <summary>
        /// Set does not compare values, so assigning the current value again still raises
        /// PropertyChanged and writes the file.
        /// </summary>
        public bool IsLibrarySideBarVisible { get => isLibrarySideBarVisible; set => Set(ref isLibrarySideBarVisible, value); }
        public bool ShowHiddenChars { get => showHiddenChars; set => Set(ref showHiddenChars, value); }
        public FocusModeLevel FocusMode { get => focusMode; set => Set(ref focusMode, value); }
        public bool Wrap { get => wrap; set => Set(ref wrap, value); }
        public string CurrentGoal { get => currentGoal; set => Set(ref currentGoal, value); }
        public bool IgnoreTaskbarOnMaximize { get => ignoreTaskbarOnMaximize; set => Set(ref ignoreTaskbarOnMaximize, value); }
        public bool TypewriterMode { get => typewriterMode; set => Set(ref typewriterMode, value); }
        public bool ShowToolbar { get => showToolbar; set => Set(ref showToolbar, value); }
        public PreviewMode PreviewMode { get => previewMode; set => Set(ref previewMode, value); }
        public string SpellCheckDictionary { get => spellCheckDictionary; set => Set(ref spellCheckDictionary, value); }
        public bool UseSyntaxControl { get => useSyntaxControl; set => Set(ref useSyntaxControl, value); }
        public bool UseStyleCheck { get => useStyleCheck; set => Set(ref useStyleCheck, value); }
        public string CurrentTemplate { get => currentTemplate; set => Set(ref currentTemplate, value); }
        public int LineLengthLimit { get => lineLengthLimit; set => Set(ref lineLengthLimit, value); }
        public string Typography { get => typography; set => Set(ref typography, value); }
        public bool HighlightNouns { get => highlightNouns; set => Set(ref highlightNouns, value); }
        public bool HighlightAdjectives { get => highlightAdjectives; set => Set(ref highlightAdjectives, value); }
        public bool HighlightAdverbs { get => highlightAdverbs; set => Set(ref highlightAdverbs, value); }
        public bool HighlightVerbs { get => highlightVerbs; set => Set(ref highlightVerbs, value); }
        public bool HighlightConjunctions { get => highlightConjunctions; set => Set(ref highlightConjunctions, value); }
        public bool HighlightFillers { get => highlightFillers; set => Set(ref highlightFillers, value); }
        public bool HighlightCliches { get => highlightCliches; set => Set(ref highlightCliches, value); }
        public bool HighlightRedundancies { get => highlightRedundancies; set => Set(ref highlightRedundancies, value); }
        public bool HighlightCustom { get => highlightCustom; set => Set(ref highlightCustom, value); }
        public string StyleCheckLanguage { get => styleCheckLanguage; set => Set(ref styleCheckLanguage, value); }
        public bool ShowNonSupportedSyntaxControlLanguage { get => showNonSupportedSyntaxControlLanguage; set => Set(ref showNonSupportedSyntaxControlLanguage, value); }
        public int FontSizeOverride { get => fontSizeOverride; set => Set(ref fontSizeOverride, value); }
        public string Theme
        {
            get => theme;
            // HasDarkMode depends on theme, so its change is raised too; Set has already saved by
            // this point.
            set { Set(ref theme, value); RaisePropertyChanged(nameof(HasDarkMode)); }
        }
        /// <summary>
        /// Computed from Theme and left out of the JSON; the comparison is exact, so "dark" does
        /// not count.
        /// </summary>
        [JsonIgnore]
        public bool HasDarkMode => Theme == "Dark";
        public bool ShowOutsideLibraryMessage { get => showOutsideLibraryMessage; set => Set(ref showOutsideLibraryMessage, value); }
        public bool UseBetaChannel { get => useBetaChannel; set => Set(ref useBetaChannel, value); }
        public bool ShowStats { get => showStats; set => Set(ref showStats, value); }
        public string StatsUnit { get => statsUnit; set => Set(ref statsUnit, value); }
        public bool AutoHeaders { get => autoHeaders; set => Set(ref autoHeaders, value); }
        public bool AutoHideTitleBar { get => autoHideTitleBar; set => Set(ref autoHideTitleBar, value); }
        public bool SyncPreviewScroll { get => syncPreviewScroll; set => Set(ref syncPreviewScroll, value); }
        public WINDOWPLACEMENT Placement { get => placement; set => Set(ref placement, value); }
        public ObservableFileItemsCollection Favorites
        {
            get => favorites;
            set
            {
                // The handler comes off the old collection before the replacement and goes onto
                // the new one. Only the current collection triggers saves, and reassigning the
                // same collection does not attach the handler twice.
                favorites.CollectionChanged -= Favorites_CollectionChanged;
                Set(ref favorites, value);
                favorites.CollectionChanged += Favorites_CollectionChanged;
            }
        }
        public string LastOpenFile { get => lastOpenFile; set => Set(ref lastOpenFile, value); }
        public bool ShowExtensionsInLibrary { get => showExtensionsInLibrary; set => Set(ref showExtensionsInLibrary, value); }
        public string LibrarySortProperty { get => librarySortProperty; set => Set(ref librarySortProperty, value); }
        public string LibrarySortOrder { get => librarySortOrder; set => Set(ref librarySortOrder, value); }
        public bool FoldersOnTop { get => foldersOnTop; set => Set(ref foldersOnTop, value); }
        public string AuthorName { get => authorName; set => Set(ref authorName, value); }
        public string QuotesStyle { get => quotesStyle; set => Set(ref quotesStyle, value); }
        public string SingleQuotesStyle { get => singleQuotesStyle; set => Set(ref singleQuotesStyle, value); }
        public bool ProcessMetaData { get => processMetaData; set => Set(ref processMetaData, value); }
        public string PdfPageSize { get => pdfPageSize; set => Set(ref pdfPageSize, value); }
        public bool PdfExportCover { get => pdfExportCover; set => Set(ref pdfExportCover, value); }
        public bool UsePdfHeader { get => usePdfHeader; set => Set(ref usePdfHeader, value); }
        public bool UsePdfFooter { get => usePdfFooter; set => Set(ref usePdfFooter, value); }
        public string XssFiltering { get => xssFiltering; set => Set(ref xssFiltering, value); }
        public bool InvertColors { get => invertColors; set => Set(ref invertColors, value); }
        public bool CenterHeadings { get => centerHeadings; set => Set(ref centerHeadings, value); }
        public bool IndentParagraphs { get => indentParagraphs; set => Set(ref indentParagraphs, value); }
        public bool NumberHeadings { get => numberHeadings; set => Set(ref numberHeadings, value); }
        public bool HideHashtags { get => hideHashtags; set => Set(ref hideHashtags, value); }

        private void Favorites_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Adding, removing or replacing favourites changes the collection rather than the
            // property, so Set never sees it; this handler saves instead.
            Save();
        }

        /// <summary>
        /// True when any part of speech is to be highlighted.
        /// </summary>
        public bool IsHighlightingOn()
        {
            // Counts only the five word classes; fillers, clichés, redundancies and custom rules
            // do not switch it on.
            return HighlightNouns || HighlightAdjectives || HighlightAdverbs || HighlightVerbs || HighlightConjunctions;
        }

        public string SettingsFolder()
        {
            // Recomputed on each call from the roaming application-data folder plus a fixed
            // subfolder name.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "talnelor");
        }

        /// <summary>
        /// Public so that a property computed from others can be announced, as Theme does for
        /// HasDarkMode.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// CallerMemberName supplies the calling property's name. The field is written first so
        /// handlers read the new value, then the file is saved unless Load is running.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            RaisePropertyChanged(propertyName);
            Save();
        }

        /// <summary>
        /// True only while Load fills in a new instance; Save does nothing during that time.
        /// </summary>
        private bool loading;

        public static PreferencesDataModel Load()
        {
            // loading is set in the object initializer, before PopulateObject calls any property
            // setter.
            var settings = new PreferencesDataModel { loading = true };
            // The other settings files (custom style-check rules, snippets) are read from this folder.
            Directory.CreateDirectory(settings.SettingsFolder());
            var path = Path.Combine(settings.SettingsFolder(), SettingsFileName);
            // Without a file every default stays, and nothing is written until the first change.
            if (File.Exists(path))
            {
                // Replace makes Json.NET build new objects and collections and assign them through
                // the setters, instead of adding saved favourites to the default empty collection.
                JsonConvert.PopulateObject(File.ReadAllText(path), settings,
                    new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            }
            // Going through the setter again detaches the handler from the loaded collection and
            // reattaches it, so that collection ends up with the handler exactly once.
            settings.Favorites = settings.favorites ?? new ObservableFileItemsCollection();
            // From here on, every property change writes the file.
            settings.loading = false;
            return settings;
        }

        public void Save()
        {
            // Skips the writes the setters would otherwise make while Load fills in the instance.
            if (loading) { return; }
            // The folder is created again in case it was removed after Load.
            Directory.CreateDirectory(SettingsFolder());
            // Writes every public property except those marked JsonIgnore as indented JSON,
            // replacing the whole file on each call.
            File.WriteAllText(Path.Combine(SettingsFolder(), SettingsFileName), JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
