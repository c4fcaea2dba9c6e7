/*
 * Builds the main editor window. After the XAML elements load, it connects the editor to the
 * shared file manager, autosave manager, statistics and Markdown converter, and subscribes to
 * document, editor and selection events. It then registers the window's routed commands, each with
 * a handler and many with a keyboard gesture. Menu items and buttons are pointed at those same
 * command objects, so a click, a shortcut and a toolbar button all reach one handler, and a
 * CanExecute handler enables or disables all of them together. Saved user settings are applied
 * next, a command-line file or the last open file is loaded, and a 750 ms statistics timer starts.
 * The constructor ends with deferred setup on the dispatcher, menu events, trial setup and DPI
 * layout.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using MSTimer = System.Timers;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Rendering;
using Markdig;
using Newtonsoft.Json;
using ScrollChangedEventArgs = System.Windows.Controls.ScrollChangedEventArgs;
using System.Net.Http;
using System.Windows.Media.Animation;
using ICSharpCode.AvalonEdit.Document;
using FormsFontFamily = System.Drawing.FontFamily;
using MessageBox = System.Windows.MessageBox;
using System.Runtime.CompilerServices;
using System.Drawing;


namespace talnelor
{
    public partial class MainWindow : MetroWindow
    {


      /// <summary>
      /// Created by a field initializer, so it already exists before the constructor body runs,
      /// including before InitializeComponent.
      /// </summary>
      private OffsetsMappingManager mappingMngr = new OffsetsMappingManager();
        /// <summary>
        /// The converter passed in is shared with the editor, the statistics object, the window's
        /// Converter property and the preview. All of them therefore use one converter instance.
        /// The spell checker goes only to the editor.
        /// </summary>
        public MainWindow(ISpellCheckProvider spellCheckProvider, ISnippetManager snippetManager, MarkDownConverter _converter)
        {
            // Must stay first: it creates the named XAML elements such as avalonEditor,
            // fileLibrary, the menu items and the buttons. Every later line dereferences them and
            // would fail if it ran earlier.
            this.InitializeComponent();

            // stats
            this.stats = new MarkdownStats();

            // Apply Settings


            this.avalonEditor.EditorMode = talnelor.EditorMode.Full;

            // The library panel and, a few lines below, the shared file manager are both handed
            // this window's editor, so they refer to the same control instance.
            this.fileLibrary.Editor = this.avalonEditor;

            // Both template menu items take the application-wide templates manager as their data
            // context, so bindings inside either menu resolve against one shared object.
            this.templatesMenuItem.DataContext = App.TemplatesManager;
            this.templatesStandaloneMenuItem.DataContext = App.TemplatesManager;

            // Assigned before the HasRecursionChanged subscription below, which reads this
            // property. Moving that subscription above this line would attach to whatever the
            // property held before.
            Converter = _converter;

            // The file manager receives the editor and the library before its CurrentFileRenamed
            // event is hooked, and well before the startup file is opened near the end of the
            // constructor.
            SdApp sdApp = SdApp.GetInstance();
            sdApp.FileMngr.MdEditor = this.avalonEditor;
            sdApp.FileMngr.Library = this.fileLibrary;
            sdApp.FileMngr.CurrentFileRenamed += this.app_FileMngr_CurrentFileRenamed;

            // The stored sidebar width starts at 200. The selection flag starts true, matching the
            // editor's empty selection when the window first opens.
            this.sideBarWidth = 200;
            wasEmptySelection = true;

            // The spell checker is attached only to the editor, while the same converter also goes
            // to the editor and the statistics object.
            this.avalonEditor.SpellCheckProvider = spellCheckProvider;
            this.avalonEditor.Converter = _converter;
            this.stats.Converter = _converter;

            // One autosave manager is created, linked to the editor and handed to the file
            // manager, so both refer to the same instance.
            this.autoSaveManager = new AutoSaveManager();
            this.autoSaveManager.Editor = this.avalonEditor;
            sdApp.FileMngr.AutoSaveManager = autoSaveManager;

            // Reads the Converter property assigned above, so the handler is attached to the
            // instance passed into the constructor.
            this.Converter.HasRecursionChanged += Converter_HasRecursionChanged;

            // Set before any text event handler is attached, so statistics treat the initial text
            // as changed even if no TextChanged event has fired yet.
            this.textHasChangedSinceLastStats = true;
              // TextChanged isn't fired on undo/redo
            this.avalonEditor.Document.TextChanged += this.onTextChanged;
            // For undo/redo
            this.avalonEditor.Document.PropertyChanged += this.EditorOnPropertyChanged;

            // Modified and file-name changes on the editor are forwarded to this window's
            // handlers, which can then react to the dirty state and to the current file name.
            this.avalonEditor.ModifiedChanged += this.Modified_Changed;

            this.avalonEditor.FileNameChanged += this.FileNameChanged;

            // PreviewKeyDown is a tunnelling event, so onKeyDownPreview sees each key before the
            // editor's text area handles it and can mark it handled to stop further processing.
            this.avalonEditor.PreviewKeyDown += this.onKeyDownPreview;

            // Selection belongs to the TextArea view rather than to the document, so the event is
            // taken from the TextArea.
            this.avalonEditor.TextArea.SelectionChanged += this.SelectionChanged;

            // No keyboard gesture is registered for this or the next command in this constructor.
            // The non-supported-language menu items assigned near the end are their entry point
            // here.
            this.CommandBindings.Add(
                new CommandBinding(
                    CloseOnceNonSupportedLanguageNotificationCommand,
                    this.ExecuteCloseOnceNonSupportedLanguageNotification));

            this.CommandBindings.Add(
                new CommandBinding(
                    CloseForeverNonSupportedLanguageNotificationCommand,
                    this.ExecuteCloseForeverNonSupportedLanguageNotification));

            // The KeyBinding sits on the window, so Alt+Down works wherever focus is inside it.
            // Input events bubble up to the window's InputBindings, which turn the gesture into
            // the routed command handled by ExecuteMoveLineDown.
            this.CommandBindings.Add(
        new CommandBinding(
            MoveLineDown,
            this.ExecuteMoveLineDown));
            this.InputBindings.Add(
                new KeyBinding(
                    MoveLineDown,
                    new KeyGesture(Key.Down, ModifierKeys.Alt)));

            // Alt+Up mirrors Alt+Down. Both move-line commands are also assigned to Format menu
            // items later.
            this.CommandBindings.Add(
                new CommandBinding(
                    MoveLineUp,
                    this.ExecuteMoveLineUp));
            this.InputBindings.Add(
                new KeyBinding(
                    MoveLineUp,
                    new KeyGesture(Key.Up, ModifierKeys.Alt)));

            // ToggleLibraryCommand and ToggleSidebarCommand run the same handler,
            // ExecuteToggleLibrary. Only ToggleLibraryCommand gets the Ctrl+E gesture, and it is
            // also used by the View menu item and the toolbar button.
            this.CommandBindings.Add(
                new CommandBinding(
                    ToggleLibraryCommand,
                    this.ExecuteToggleLibrary));
            this.CommandBindings.Add(new CommandBinding(ToggleSidebarCommand, this.ExecuteToggleLibrary));
            // CloseFileCommand gets a handler but no gesture or menu item in this constructor.
            this.CommandBindings.Add(new CommandBinding(CloseFileCommand, this.ExecuteCloseFile));
            this.InputBindings.Add(
                new KeyBinding(
                    ToggleLibraryCommand,
                    new KeyGesture(Key.E, ModifierKeys.Control)));

            // Save file command
            this.CommandBindings.Add(
                new CommandBinding(
                    SaveCommand,
                    this.ExecuteSave));
            // Ctrl+S. The same SaveCommand is assigned to the File menu Save item below, so the
            // shortcut and the menu share one handler.
            this.InputBindings.Add(
                new KeyBinding(
                    SaveCommand,
                    new KeyGesture(Key.S, ModifierKeys.Control)));

            // New file command
            this.CommandBindings.Add(
                new CommandBinding(
                    NewFileCommand,
                    this.ExecuteNewFile));
            // Ctrl+N for a new file. It differs from Alt+Shift+N, which toggles dark mode further
            // down, because WPF matches the exact modifier set.
            this.InputBindings.Add(
                new KeyBinding(
                    NewFileCommand,
                    new KeyGesture(Key.N, ModifierKeys.Control)));

            // Save as file command
            this.CommandBindings.Add(
                new CommandBinding(
                    SaveAsCommand,
                    this.ExecuteSaveAs));
            // F12 alone is accepted because KeyGesture allows function keys without modifiers. A
            // letter key with ModifierKeys.None would throw NotSupportedException when the gesture
            // is constructed.
            this.InputBindings.Add(
                new KeyBinding(
                    SaveAsCommand,
                    new KeyGesture(Key.F12, ModifierKeys.None)));

            // Open file command
            this.CommandBindings.Add(
                new CommandBinding(
                    OpenFileCommand,
                    this.ExecuteOpenFile));
            // Ctrl+O opens a file. The handler is also reachable through the File menu Open item.
            this.InputBindings.Add(
                new KeyBinding(
                    OpenFileCommand,
                    new KeyGesture(Key.O, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(PrintFileCommand, this.ExecutePrintFile));
            // Ctrl+P prints. Ctrl+J below opens the developer tools, which have no menu item in
            // this constructor.
            this.InputBindings.Add(
                new KeyBinding(
                    PrintFileCommand,
                    new KeyGesture(Key.P, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(ShowDevTools, this.ExecuteShowDevTools));
            this.InputBindings.Add(
                new KeyBinding(
                    ShowDevTools,
                    new KeyGesture(Key.J, ModifierKeys.Control)));

            // QuitCommand has no gesture here. The File menu Quit item is its entry point in this
            // constructor.
            this.CommandBindings.Add(
                new CommandBinding(
                     QuitCommand,
                    this.ExecuteQuit));

            // File Actions
            this.CommandBindings.Add(
                new CommandBinding(
                    ShowInExplorerCommand,
                    this.ExecuteShowInExplorer,
                    this.IsSavedFile));

            // HTML and Markdown export have no CanExecute handler, so their menu items stay
            // enabled.
            this.CommandBindings.Add(
                new CommandBinding(HtmlExportCommand, this.ExecuteHtmlExport));

            this.CommandBindings.Add(
                new CommandBinding(MarkdownExportCommand, this.ExecuteMarkdownExport));

            // The third argument is a CanExecute handler. While CanExportWord reports false, WPF
            // disables the Docx export menu item that is bound to this command below.
            this.CommandBindings.Add(
              new CommandBinding(DocxExportCommand, this.ExecuteDocxExport, this.CanExportWord));

            // Word import has no CanExecute handler, unlike Docx export, so its menu item is
            // always enabled.
            this.CommandBindings.Add(
              new CommandBinding(WordImportCommand,
                  this.ExecuteWordImport));

            this.CommandBindings.Add(
                new CommandBinding(InstallTemplateCommand, this.ExecuteInstallTemplate));

            this.CommandBindings.Add(
                new CommandBinding(preferencesCommand, this.ExecutePreferences));

            // MISC COMMANDS
            this.CommandBindings.Add(
                new CommandBinding(ToggleFullScreenCommand, this.ExecuteToggleFullScreen));
            // F11 toggles full screen. Like F12, it is a bare function key that KeyGesture accepts
            // without modifiers.
            this.InputBindings.Add(
                new KeyBinding(
                    ToggleFullScreenCommand,
                    new KeyGesture(Key.F11, ModifierKeys.None)));

            this.CommandBindings.Add(
                new CommandBinding(ToggleSidePreviewCommand, this.ExecuteToggleSidePreview));
            // Ctrl+R toggles the side preview. The View menu preview item shares this command.
            this.InputBindings.Add(
            new KeyBinding(
                ToggleSidePreviewCommand,
                new KeyGesture(Key.R, ModifierKeys.Control)));

            #region PDF Toggle

            // ShowPdfPreviewCommand has no gesture. It is driven by the paged preview button's
            // CheckChangedCommand, which is assigned later.
            this.CommandBindings.Add(
                new CommandBinding(
                    ShowPdfPreviewCommand,
                    this.ExecuteShowPdfPreview));

            // The refresh handler does not follow the Execute naming used elsewhere, but it is
            // bound the same way.
            this.CommandBindings.Add(
                new CommandBinding(
                    RefreshPdfPreviewCommand,
                    this.RefreshPagedPdfPreview));

            // The KeyGesture(Key) constructor uses ModifierKeys.None, so plain F5 refreshes. The
            // preview's refresh button is bound to the same command near the end.
            this.InputBindings.Add(
         new KeyBinding(
             RefreshPdfPreviewCommand,
             new KeyGesture(Key.F5)));

            this.CommandBindings.Add(
                new CommandBinding(PdfExportCommand, this.ExecutePdfExportAsync));

            #endregion

            // Select All runs through the window's own command and handler, exposed through the
            // Edit menu item below.
            this.CommandBindings.Add(
                new CommandBinding(SelectAllCommand, this.ExecuteSelectAll));

            // FORMAT ACTIONS
            this.CommandBindings.Add(
                new CommandBinding(ToggleTaskCompletionCommand, this.ExecuteToggleTaskCompletion));
            // Ctrl with the main-keyboard period key (OemPeriod) toggles task completion.
            this.InputBindings.Add(
                new KeyBinding(
                    ToggleTaskCompletionCommand,
                    new KeyGesture(Key.OemPeriod, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(InsertFootnoteReferenceCommand, this.ExecuteInsertFootnoteReference));

            // FormatStrongEmphasisCommand and ToggleStrongEmphasisCommand share
            // ExecuteStrongEmphasis. Only the first is assigned to a menu item in this
            // constructor.
            this.CommandBindings.Add(
                new CommandBinding(FormatStrongEmphasisCommand, this.ExecuteStrongEmphasis));
            this.CommandBindings.Add(new CommandBinding(ToggleStrongEmphasisCommand, this.ExecuteStrongEmphasis));
            this.CommandBindings.Add(
                new CommandBinding(InsertSeparatorCommand, this.ExecuteInsertSeparator));

            this.CommandBindings.Add(
      new CommandBinding(FormatTaskListCommand, this.ExecuteFormatTaskList));
            // Ctrl+Alt+Shift+L formats a task list. It is distinct from plain Ctrl+L for unordered
            // lists below because WPF requires the modifier set to match exactly.
            this.InputBindings.Add(
            new KeyBinding(
                FormatTaskListCommand,
                new KeyGesture(Key.L, ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift)));

            this.CommandBindings.Add(
                new CommandBinding(FormatOrderedListCommand, this.ExecuteFormatOrderedList));
            // The gesture comes from App.Shortcuts instead of a literal. The same KeyGesture
            // object later supplies the menu item's displayed shortcut text, so the text and the
            // bound key stay in step.
            this.InputBindings.Add(
                new KeyBinding(
                    FormatOrderedListCommand,
                    App.Shortcuts.OrderedListShortcut));

            this.CommandBindings.Add(
                new CommandBinding(FormatUnorderedListCommand, this.ExecuteFormatUnorderedList));
            this.InputBindings.Add(
                new KeyBinding(
                    FormatUnorderedListCommand,
                    new KeyGesture(Key.L, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(FormatHighlightCommand, this.ExecuteHighlight));

            this.CommandBindings.Add(
                new CommandBinding(FormatBodyTextCommand, this.ExecuteSetBodyText));

            // HEADERS
            this.CommandBindings.Add(
                new CommandBinding(SetHeader1Command, this.ExecuteSetHeader1));
            // Headers 1 and 2 take their gestures from App.Shortcuts, while headers 3 to 6 use
            // fixed Ctrl+digit gestures.
            this.InputBindings.Add(
                new KeyBinding(
                    SetHeader1Command,
                    App.Shortcuts.Header1Shortcut));

            this.CommandBindings.Add(
                new CommandBinding(SetHeader2Command, this.ExecuteSetHeader2));
            this.InputBindings.Add(
                new KeyBinding(
                    SetHeader2Command,
                    App.Shortcuts.Header2Shortcut));

            this.CommandBindings.Add(
                new CommandBinding(SetHeader3Command, this.ExecuteSetHeader3));
            // Key.D3 is the top-row digit key. Numpad 3 is a different key (NumPad3) and does not
            // trigger this binding. The same holds for D4, D5 and D6.
            this.InputBindings.Add(
                new KeyBinding(
                    SetHeader3Command,
                    new KeyGesture(Key.D3, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(SetHeader4Command, this.ExecuteSetHeader4));
            this.InputBindings.Add(
                new KeyBinding(
                    SetHeader4Command,
                    new KeyGesture(Key.D4, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(SetHeader5Command, this.ExecuteSetHeader5));
            this.InputBindings.Add(
                new KeyBinding(
                    SetHeader5Command,
                    new KeyGesture(Key.D5, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(SetHeader6Command, this.ExecuteSetHeader6));
            this.InputBindings.Add(
                new KeyBinding(
                    SetHeader6Command,
                    new KeyGesture(Key.D6, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(InsertTableCommand, this.ExecuteInsertTable));

            this.CommandBindings.Add(
                new CommandBinding(InsertTocCommand, this.ExecuteInsertToc));

            this.CommandBindings.Add(
                new CommandBinding(InsertLinkCommand, this.InsertLink));
            // Ctrl+K inserts a link. The handler is also reachable from the Format menu item.
            this.InputBindings.Add(
                new KeyBinding(
                    InsertLinkCommand,
                    new KeyGesture(Key.K, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(InsertFootnoteCommand, this.InsertFootnote));

            this.CommandBindings.Add(
                new CommandBinding(SetBlockQuoteCommand, this.ExecuteBlockQuote));
            this.CommandBindings.Add(
                new CommandBinding(CopyHtmlWithTemplateCommand, this.ExecuteCopyHtmlWithTemplate));
            // Ctrl+Shift+M copies HTML with a template. This command gets no menu item in this
            // constructor.
            this.InputBindings.Add(
                   new KeyBinding(
                       CopyHtmlWithTemplateCommand,
                       new KeyGesture(Key.M, ModifierKeys.Control | ModifierKeys.Shift)));

            this.CommandBindings.Add(
                new CommandBinding(ToggleDarkMode, this.ExecuteToggleDarkMode));
            // Alt+Shift+N toggles dark mode. It does not clash with Ctrl+N for a new file.
            this.InputBindings.Add(
                new KeyBinding(
                    ToggleDarkMode,
                    new KeyGesture(Key.N, ModifierKeys.Alt | ModifierKeys.Shift)));


            // Snippets
            this.CommandBindings.Add(
                new CommandBinding(SnippetsCommand, this.ExecuteShowSnippetsDialog));


            // Search and Replace
            this.CommandBindings.Add(
                new CommandBinding(FindCommand, this.ExecuteFindDialog));
            // Ctrl+F and Ctrl+H open the find and replace dialogs. Both commands are also used by
            // the Search and Edit menus.
            this.InputBindings.Add(
                new KeyBinding(
                    FindCommand,
                    new KeyGesture(Key.F, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(ReplaceCommand, this.ExecuteReplaceDialog));
            this.InputBindings.Add(
                new KeyBinding(
                    ReplaceCommand,
                    new KeyGesture(Key.H, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(
                    FindNextCommand,
                    this.ExecuteFindNext));
            // F3 and Shift+F3 are separate gestures on one key, so find-next and find-previous do
            // not collide. Both commands are also assigned to the search panel buttons and the
            // Edit menu.
            this.InputBindings.Add(
                new KeyBinding(
                    FindNextCommand,
                    new KeyGesture(Key.F3, ModifierKeys.None)));

            this.CommandBindings.Add(
                new CommandBinding(
                    FindPreviousCommand,
                    this.ExecuteFindPrevious));
            this.InputBindings.Add(
                new KeyBinding(
                    FindPreviousCommand,
                    new KeyGesture(Key.F3, ModifierKeys.Shift)));

            // Replace-one and replace-all have no gestures. The search panel buttons and the Edit
            // menu item are their entry points.
            this.CommandBindings.Add(
                new CommandBinding(ReplaceOneCommand, this.ExecuteReplace));

            this.CommandBindings.Add(
                new CommandBinding(ReplaceAllCommand, this.ExecuteReplaceAll));

            // TView commands
            this.CommandBindings.Add(
                new CommandBinding(ToggleAutoHeaders, this.ExecuteToggleAutoHeaders));

            this.CommandBindings.Add(
                new CommandBinding(ToggleTypeWriterMode, this.ExecuteToggleTypeWriterMode));

            this.CommandBindings.Add(
                new CommandBinding(SetFocusModeNone, this.ExecuteFocusModeNone));

            this.CommandBindings.Add(
                new CommandBinding(SetFocusModeSentence, this.ExecuteFocusModeSentence));

            this.CommandBindings.Add(
                new CommandBinding(ToggleFocusMode, this.ExecuteToggleFocusMode));
            // Ctrl+Shift+D toggles focus mode. The None, Sentence and Paragraph focus commands are
            // reached only through their menu items.
            this.InputBindings.Add(
                new KeyBinding(
                    ToggleFocusMode,
                    new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift)));

            this.CommandBindings.Add(
                new CommandBinding(SetFocusModeParagraph, this.ExecuteFocusModeParagraph));

            // CanIncreaseFont gates this command, so the increase-size button assigned below is
            // disabled while that handler reports false. The decrease command works the same way.
            this.CommandBindings.Add(
                new CommandBinding(IncreaseFontSizeCommand, this.ExecuteIncreaseFont, this.CanIncreaseFont));

            // OemPlus is the main-keyboard plus/equals key. Ctrl with the numpad plus (Key.Add)
            // does not match this gesture, and OemMinus follows the same rule.
            this.InputBindings.Add(
                new KeyBinding(
                    IncreaseFontSizeCommand,
                    new KeyGesture(Key.OemPlus, ModifierKeys.Control)));

            this.CommandBindings.Add(
                new CommandBinding(DecreaseFontSizeCommand, this.ExecuteDecreaseFont, this.CanDecreaseFont));

            this.InputBindings.Add(
                new KeyBinding(
                    DecreaseFontSizeCommand,
                    new KeyGesture(Key.OemMinus, ModifierKeys.Control)));

            // Default font size, line length and reset-view have no CanExecute handlers, so they
            // stay enabled.
            this.CommandBindings.Add(
                new CommandBinding(DefaultFontSizeCommand, this.ExecuteDefaultFont));

            this.CommandBindings.Add(
                new CommandBinding(LineLengthCommand, this.ExecuteLineLength));

            this.CommandBindings.Add(
                new CommandBinding(ResetViewDefaults, this.ExecuteResetViewDefaults));

            // Comment highlight commands
            this.CommandBindings.Add(
                new CommandBinding(HighlightAdjectivesCommand, this.ExecuteHighlightAdjectives));

            // Each highlight category gets its own command and handler, and the matching menu
            // items are assigned in the Comment Check block below.
            this.CommandBindings.Add(
                new CommandBinding(HighlightAdverbsCommand, this.ExecuteHighlightAdverbs));

            this.CommandBindings.Add(
                new CommandBinding(HighlightConjunctionsCommand, this.ExecuteHighlightConjunctions));

            this.CommandBindings.Add(
                new CommandBinding(HighlightNounsCommand, this.ExecuteHighlightNouns));

            this.CommandBindings.Add(
                new CommandBinding(HighlightVerbsCommand, this.ExecuteHighlightVerbs));

            this.CommandBindings.Add(
                new CommandBinding(UseSyntaxControlCommand, this.ExecuteUseSyntaxControl));

            this.CommandBindings.Add(
                new CommandBinding(HighlightClichesCommand, this.ExecuteHighlightCliches));

            this.CommandBindings.Add(
               new CommandBinding(HighlightFillersCommand, this.ExecuteHighlightFillers));

            this.CommandBindings.Add(
                new CommandBinding(HighlightRedundanciesCommand, this.ExecuteHighlightRedundancies));

            this.CommandBindings.Add(
                new CommandBinding(HighlightCustomCommand, this.ExecuteHighlightCustom));


            // MISC COMMANDS
            this.CommandBindings.Add(
                new CommandBinding(UseStyleCheckCommand, this.ExecuteUseStyleCheck));

            // Each style-check language has a separate command, so the Auto, German, English and
            // French menu items each call a distinct handler.
            this.CommandBindings.Add(
                new CommandBinding(StyleCheckLanguageAutoCommand, this.ExecuteStyleCheckLanguageAuto));

            this.CommandBindings.Add(
                new CommandBinding(StyleCheckLanguageGermanCommand, this.ExecuteStyleCheckLanguageGerman));

            this.CommandBindings.Add(
                new CommandBinding(StyleCheckLanguageEnglishCommand, this.ExecuteStyleCheckLanguageEnglish));

            this.CommandBindings.Add(
                new CommandBinding(StyleCheckLanguageFrenchCommand, this.ExecuteStyleCheckLanguageFrench));

            // IsSavedFile gates the three transclude commands, just as it gates
            // ShowInExplorerCommand. The embed menu items are disabled while it reports false.
            this.CommandBindings.Add(
                new CommandBinding(
                    TranscludeMarkdownFileCommand,
                    this.ExecuteTranscludeMarkdown,
                    this.IsSavedFile));

            this.CommandBindings.Add(
                new CommandBinding(
                    TranscludeCsvFileCommand,
                    this.ExecuteTranscludeCsv,
                    this.IsSavedFile));

            this.CommandBindings.Add(
                new CommandBinding(
                    TranscludeImageFileCommand,
                    this.ExecuteTranscludeImage,
                    this.IsSavedFile));

            // The statistics commands have no gestures. Most are reached through menu items, and
            // the goal command through the add-goal item.
            this.CommandBindings.Add(
                new CommandBinding(
                    statsCharsCommand,
                    this.ExecuteStatsChars));

            this.CommandBindings.Add(
                new CommandBinding(
                    statsWordsCommand,
                    this.ExecuteStatsWords));

            this.CommandBindings.Add(
                new CommandBinding(
                    statsSentencesCommand,
                    this.ExecuteStatsSentences));

            this.CommandBindings.Add(
                new CommandBinding(
                    statsReadingTimeCommand,
                    this.ExecuteStatsReadingTime));

            this.CommandBindings.Add(
                new CommandBinding(
                    toggleStatsVisibilityCommand,
                    this.ExecuteToggleStatsVisibility));

            this.CommandBindings.Add(
                new CommandBinding(
                    statsGoalsCommand,
                    this.ExecuteStatsGoal));

            this.CommandBindings.Add(
                new CommandBinding(
                    statsOffCommand,
                    this.ExecuteStatsOff));

            this.CommandBindings.Add(
                new CommandBinding(
                    toggleShowHiddenCharsCommand,
                    this.ExecuteToggleShowHiddenChars));

            this.CommandBindings.Add(
             new CommandBinding(
                 helpCommand,
                 this.ExecuteHelp));

            this.CommandBindings.Add(
             new CommandBinding(
                 whatsNewCommand,
                 this.ExecuteWhatsNew));

            this.CommandBindings.Add(
             new CommandBinding(
                 twitterCommand,
                 this.ExecuteTwitter));

            this.CommandBindings.Add(
             new CommandBinding(
                 newsletterCommand,
                 this.ExecuteNewsletter));

            this.CommandBindings.Add(
             new CommandBinding(
                 onlineSupportCommand,
                 this.ExecuteOnlineSupport));

            this.CommandBindings.Add(
             new CommandBinding(
                 aboutCommand,
                 this.ExecuteAbout));

            // The beta-channel command gets no menu item in this constructor, while the register
            // command below is tied to registerMenuItem.
            this.CommandBindings.Add(
             new CommandBinding(
                 toggleBetaCommand,
                 this.ToggleBetaChannel));
            this.CommandBindings.Add(
                 new CommandBinding(
                     registerCommand,
                     this.ExecuteRegister));

            // The library commands are attached to the library menu items in the block below.
            this.CommandBindings.Add(
             new CommandBinding(
                 AddFileToLibraryCommand,
                 this.ExecuteAddFileToLibrary));

            this.CommandBindings.Add(
             new CommandBinding(
                 AddParentFolderToLibraryCommand,
                 this.ExecuteAddParentFolderToLibrary));

            this.CommandBindings.Add(
             new CommandBinding(
                 WhiteListOutsideOfLibraryCommand,
                 this.ExecuteWhiteListOutsideOfLibrary));

            this.CommandBindings.Add(
             new CommandBinding(
                 NoMoreSeeOutsideOfLibraryCommand,
                 this.ExecuteNoMoreSeeOutsideOfLibrary));

            // Additional Menu binds
            this.addFileToLibraryMenuItem.Command = AddFileToLibraryCommand;
            // Menu items only reference the commands. Clicking one raises the routed command,
            // which bubbles to the window's CommandBinding for execution and enabling.
            this.addParentFolderToLibraryMenuItem.Command = AddParentFolderToLibraryCommand;

            this.whiteListOutsideLibraryMenuItem.Command = WhiteListOutsideOfLibraryCommand;
            this.noMoreShowoutsideOfLibraryMenuItem.Command = NoMoreSeeOutsideOfLibraryCommand;

            // File Menu
            this.fileNewMenuItem.Command = NewFileCommand;
            // Each File menu item uses the same command object as its keyboard gesture, so both
            // paths reach one handler.
            this.fileOpenMenuItem.Command = OpenFileCommand;
            this.fileSaveMenuItem.Command = SaveCommand;
            this.fileSaveAsMenuItem.Command = SaveAsCommand;
            this.filePrintMenuItem.Command = PrintFileCommand;
            this.fileQuitMenuItem.Command = QuitCommand;
            this.fileShowInExplorerMenuItem.Command = ShowInExplorerCommand;
            this.filePreferencesMenuItem.Command = preferencesCommand;
            // The library panel's preferences button shares preferencesCommand with the File menu
            // item.
            this.fileLibrary.showPreferencesButton.Command = preferencesCommand;

            this.filePdfExportMenuItem.Command = PdfExportCommand;

            // Templates
            this.fileInstallTemplateMenuItem.Command = InstallTemplateCommand;

            // The Docx export item inherits the CanExportWord enablement from its binding, unlike
            // the HTML and Markdown export items.
            this.fileHtmlExportMenuItem.Command = HtmlExportCommand;
            this.fileWordImportMenuItem.Command = WordImportCommand;
            this.fileMarkdownExportMenuItem.Command = MarkdownExportCommand;
            this.fileDocxExportMenuItem.Command = DocxExportCommand;

            // Format Menu
            this.formatToggleTaskMenuItem.Command = ToggleTaskCompletionCommand;
            this.formatTaskMenuItem.Command = FormatTaskListCommand;
            this.formatOrderedListMenuItem.Command = FormatOrderedListCommand;
            this.formatUnorderedListMenuItem.Command = FormatUnorderedListCommand;
            this.formatBodyText.Command = FormatBodyTextCommand;
            this.formatHeading1MenuItem.Command = SetHeader1Command;
            this.formatHeading2MenuItem.Command = SetHeader2Command;
            this.formatHeading3MenuItem.Command = SetHeader3Command;
            this.formatHeading4MenuItem.Command = SetHeader4Command;
            this.formatHeading5MenuItem.Command = SetHeader5Command;
            this.formatHeading6MenuItem.Command = SetHeader6Command;
            this.formatAddFootnoteMenuItem.Command = InsertFootnoteCommand;
            this.formatAddLinkMenuItem.Command = InsertLinkCommand;
            this.formatAddTableMenuItem.Command = InsertTableCommand;
            this.formatHighlightMenuItem.Command = FormatHighlightCommand;

            // A MenuItem does not read window-level KeyBindings for its shortcut text. The text
            // for the configurable shortcuts is therefore formatted from the same KeyGesture
            // objects in the current thread's culture, so the menu shows what is actually bound.
            this.formatOrderedListMenuItem.InputGestureText =
                App.Shortcuts.OrderedListShortcut.GetDisplayStringForCulture(Thread.CurrentThread.CurrentCulture);

            this.formatHeading1MenuItem.InputGestureText =
                App.Shortcuts.Header1Shortcut.GetDisplayStringForCulture(Thread.CurrentThread.CurrentCulture);

            this.formatHeading2MenuItem.InputGestureText =
                App.Shortcuts.Header2Shortcut.GetDisplayStringForCulture(Thread.CurrentThread.CurrentCulture);

            // The move-line items reuse the commands bound to Alt+Up and Alt+Down above.
            this.formatMoveLineUpMenuItem.Command = MoveLineUp;
            this.formatMoveLineDownMenuItem.Command = MoveLineDown;
            this.formatBlockquoteMenuItem.Command = SetBlockQuoteCommand;

            // The table items use commands exposed by MarkDownTable. None of them get a
            // CommandBinding in this constructor.
            this.formatReformatTableMenuItem.Command = MarkDownTable.Reformat;
            this.formatTableAlignLeftMenuItem.Command = MarkDownTable.AlignLeft;
            this.formatTableAlignCenterMenuItem.Command = MarkDownTable.AlignCenter;
            this.formatTableAlignRightMenuItem.Command = MarkDownTable.AlignRight;

            this.formatMenuRemoveColumnMenuItem.Command = MarkDownTable.DeleteColumn;
            this.formatMenuRemoveRowMenuItem.Command = MarkDownTable.DeleteRow;
            this.formatTableInsertColumnLeftMenuItem.Command = MarkDownTable.InsertColumnLeft;
            this.formatTableInsertColumnRightMenuItem.Command = MarkDownTable.InsertColumnRight;
            this.formatTableInsertRowAboveMenuItem.Command = MarkDownTable.InsertRowAbove;
            this.formatInsertRowBelowMenuItem.Command = MarkDownTable.InsertRowBelow;

            // Edit Menu
            this.editSnippetsMenuItem.Command = SnippetsCommand;
            this.formatAddTocMenuItem.Command = InsertTocCommand;
            // Bold and italic use commands exposed by MdEditor, while the strong-emphasis item
            // uses this window's own command.
            this.formatStrongMenuItem.Command = MdEditor.BoldCommand;
            this.formatEmphasisMenuItem.Command = MdEditor.ItalicCommand;
            this.formatStrongEmphasisMenuItem.Command = FormatStrongEmphasisCommand;

            // Tools Menu
            this.toolsToggleDarkModeMenuItem.Command = ToggleDarkMode;

            // View Menu
            this.viewTogglePreviewMenuItem.Command = ToggleSidePreviewCommand;

            // The paged preview toggle button gets the command through its CheckChangedCommand
            // property rather than Command.
            this.showPagedPreviewButton.CheckChangedCommand = ShowPdfPreviewCommand;

            // The typewriter and focus-mode items use the view commands registered above.
            this.toggleTypeWriterMenuItem.Command = ToggleTypeWriterMode;
            this.focusNoneMenuItem.Command = SetFocusModeNone;
            this.focusSentenceMenuItem.Command = SetFocusModeSentence;
            this.focusParagraphMenuItem.Command = SetFocusModeParagraph;
            this.viewResetDefaultsMenuItem.Command = ResetViewDefaults;

            // The search panel buttons share their commands with F3, Shift+F3 and the Edit menu,
            // so every route ends in the same handlers.
            this.findNextButton.Command = FindNextCommand;
            this.findPrevButton.Command = FindPreviousCommand;
            this.replaceButton.Command = ReplaceOneCommand;
            this.replaceAllButton.Command = ReplaceAllCommand;

            // Search
            this.searchFindMenuItem.Command = FindCommand;
            this.searchReplaceMenuItem.Command = ReplaceCommand;

            // Edit
            this.editCopyAsHtmlMenuItem.Command = MdEditor.CopyHtmlCommand;
            this.editFindMenuItem.Command = FindCommand;
            this.editFindAgainMenuItem.Command = FindNextCommand;
            this.editFindReplaceMenuItem.Command = ReplaceCommand;
            this.editReplaceAllMenuItem.Command = ReplaceAllCommand;
            this.editSelectAllMenuItem.Command = SelectAllCommand;

            // The statistics display items each map to their own command.
            this.statsCharsMenuItem.Command = statsCharsCommand;
            this.statsSentencesMenuItem.Command = statsSentencesCommand;
            this.statsWordsMenuItem.Command = statsWordsCommand;
            this.statsReadingTimeMenuItem.Command = statsReadingTimeCommand;

            // The Tools and View show-stats items share one command, so both reach the same
            // handler.
            this.toolsShowStatsMenuItem.Command = toggleStatsVisibilityCommand;
            this.viewShowStatsMenuItem.Command = toggleStatsVisibilityCommand;
            this.toolsShowHiddenCharsMenuItem.Command = toggleShowHiddenCharsCommand;

            this.addGoalMenuItem.Command = statsGoalsCommand;

            this.viewToggleFullScreenMenuItem.Command = ToggleFullScreenCommand;
            // These buttons follow CanIncreaseFont and CanDecreaseFont through the bindings above.
            this.increaseTextSizeButton.Command = IncreaseFontSizeCommand;
            this.decreaseTextSizeButton.Command = DecreaseFontSizeCommand;
            this.viewLineLengthMenuItem.Command = LineLengthCommand;

            this.viewToggleLibraryMenuItem.Command = ToggleLibraryCommand;
            // The View menu item and the toolbar button share ToggleLibraryCommand with Ctrl+E.
            this.toggleLibraryButton.Command = ToggleLibraryCommand;

            // Comment Check
            this.highlightAdjectivesMenuItem.Command = HighlightAdjectivesCommand;
            this.highlightAdverbsMenuItem.Command = HighlightAdverbsCommand;
            this.highlightConjunctionsMenuItem.Command = HighlightConjunctionsCommand;
            this.highlightNounsMenuItem.Command = HighlightNounsCommand;
            this.highlightVerbsMenuItem.Command = HighlightVerbsCommand;
            this.syntaxControlMenuItem.Command = UseSyntaxControlCommand;

            this.highlightClichesMenuItem.Command = HighlightClichesCommand;
            this.highlightFillersMenuItem.Command = HighlightFillersCommand;
            this.highlightRedundanciesMenuItem.Command = HighlightRedundanciesCommand;
            this.highlightCustomMenuItem.Command = HighlightCustomCommand;

            // Tools
            this.styleCheckMenuItem.Command = UseStyleCheckCommand;

            // Tools / Style Check Language

            this.StyleCheckLanguageAutoMenuItem.Command = StyleCheckLanguageAutoCommand;
            // Each language item maps one-to-one to its own style-check command.
            this.StyleCheckLanguageGermanMenuItem.Command = StyleCheckLanguageGermanCommand;
            this.StyleCheckLanguageEnglishMenuItem.Command = StyleCheckLanguageEnglishCommand;
            this.StyleCheckLanguageFrenchMenuItem.Command = StyleCheckLanguageFrenchCommand;

            // All three embed items are gated by IsSavedFile through their bindings.
            this.embedImageMenuItem.Command = TranscludeImageFileCommand;
            this.embedTextfileMenuItem.Command = TranscludeMarkdownFileCommand;
            this.embedCsvMenuItem.Command = TranscludeCsvFileCommand;

            // Help Menu
            // Handle by our code
            this.helpHelpMenuItem.Command = helpCommand;
            // The help menu entries each use their own command, bound to a handler in this window.
            this.helpWhatIsNewMenuItem.Command = whatsNewCommand;
            this.helpContactUsOnTwitterMenuItem.Command = twitterCommand;
            this.helpSubscribeToNewsletterMenuItem.Command = newsletterCommand;

            this.viewVisitOnlineSupportMenuItem.Command = onlineSupportCommand;

            this.helpAboutMenuItem.Command = aboutCommand;

            this.registerMenuItem.Command = registerCommand;

            // Non language notifications
            nonSupportedLanguageCloseOnceMenuItem.Command = CloseOnceNonSupportedLanguageNotificationCommand;
            nonSupportedLanguageCloseForeverMenuItem.Command = CloseForeverNonSupportedLanguageNotificationCommand;

            // Bind the pdf preview refresh button to the refresh pdf preview command.
            this.webKitPreview.pdfPreviewRefreshButton.Command = RefreshPdfPreviewCommand;
            // The preview raises OnSyncScroll to this window and is given the editor reference it
            // works with.
            this.webKitPreview.OnSyncScroll += this.WebKitPreview_OnSyncScroll;
            this.webKitPreview.Editor = this.avalonEditor;

            // The spell-check language and light or dark colors are applied before the saved view
            // settings below.
            this.ApplySpellCheckLanguage();
            this.applyLightOrDarkMode();
            // Set to None here. Later in the constructor it is replaced by the saved FocusMode
            // setting.
            this.avalonEditor.FocusLevel = FocusModeLevel.None;

            this.loadCustomFonts();

            // Changes to the file manager's outside-library status reach
            // OutsideLibraryStatusChanged from this point on.
            SdApp.GetInstance().FileMngr.OutsideLibraryStatusChanged += this.OutsideLibraryStatusChanged;

            // When the library sidebar was saved as visible, its column opens 401
            // device-independent units wide. Otherwise the XAML width stays.
            // setToggleLibraryButtonPath receives false when the sidebar is shown and true when it
            // is hidden.
            if (App.UserSettings.IsLibrarySideBarVisible)
            {
                this.sidebarColumn.Width = new GridLength(401);
                this.setToggleLibraryButtonPath(false);
            }
            else
            {
                this.setToggleLibraryButtonPath(true);
            }

            // One setting drives three editor options, so end-of-line marks, spaces and tabs are
            // shown or hidden together.
            this.avalonEditor.Options.ShowEndOfLine = App.UserSettings.ShowHiddenChars;
            this.avalonEditor.Options.ShowSpaces = App.UserSettings.ShowHiddenChars;
            this.avalonEditor.Options.ShowTabs = App.UserSettings.ShowHiddenChars;

            // The BuildTitle result goes to both the window Title and the windowTitle text
            // element.
            this.Title = this.BuildTitle();
            this.windowTitle.Text = Title;

            // The saved focus mode and word-wrap settings are applied to the editor here.
            this.avalonEditor.FocusLevel = App.UserSettings.FocusMode;
            this.avalonEditor.WordWrap = App.UserSettings.Wrap;

            double value = 1000;
            // On failure TryParse writes 0 into value, so the fallback has to be assigned again.
            // "abc" therefore ends as 1000, while "1500" gives 1500. Parsing uses the current
            // culture's number format.
            if (!Double.TryParse(App.UserSettings.CurrentGoal, out value))
            {
                value = 1000;
            }

            addGoalNumericUpDown.Value = value;

            // The preview gets the same converter that was passed into the constructor.
            webKitPreview.Converter = Converter;

            // IgnoreTaskbarOnMaximize is a MahApps MetroWindow option. When it is true, a
            // maximized window covers the taskbar.
            this.IgnoreTaskbarOnMaximize = App.UserSettings.IgnoreTaskbarOnMaximize;

            // Later changes to user settings reach preferencesPropertyChanged. The values read
            // above are a one-time snapshot taken during construction.
            App.UserSettings.PropertyChanged += this.preferencesPropertyChanged;

            System.Windows.Application current = System.Windows.Application.Current;
            
            // A startup file name stored in the application's Properties takes priority. Only when
            // it is absent is the last file reopened, so exactly one of the two calls runs.
            if (current.Properties["startupFileName"] != null)
            {
                String filename = current.Properties["startupFileName"].ToString();
                SdApp.GetInstance().FileMngr.openFromCmdLine(filename, fileLibrary);
            }
            else
            {
                SdApp.GetInstance().FileMngr.reopenLastFile(fileLibrary);
            }

            // Typewriter mode is applied after the startup or last file has been opened.
            this.avalonEditor.Options.TypeWriterMode = App.UserSettings.TypewriterMode;


            // A DispatcherTimer runs statsTimer_Tick on the UI thread, so the handler can touch
            // the editor and controls directly. At 750 ms it ticks 80 times a minute (60000 /
            // 750).
            this.statsTimer = new DispatcherTimer();

            statsTimer.Tick += new EventHandler(statsTimer_Tick);

            statsTimer.Interval = new TimeSpan(0, 0, 0, 0, 750);

            statsTimer.Start();

            // Dispatcher.Invoke is synchronous. asynchPostCreation is queued at Background
            // priority, work queued at higher priority runs first, and the constructor does not
            // continue until the delegate has run.
            base.Dispatcher.Invoke(DispatcherPriority.Background,
                new Action(
                    delegate
                    {
                        this.asynchPostCreation();
                    }
                )
            );

            // Menu events, checkmark brushes and trial setup run after the post-creation step has
            // finished.
            this.registerForMenuEvents();

            this.SetSyntaxControlCheckmarkBrush();
            this.SetStyleCheckCheckmarkBrush();

            this.SetupTrial();

            // Init toolbar based on prefs settings.
            if (App.UserSettings.ShowToolbar)
            {
                // The toolbar is only made visible here. When ShowToolbar is false, its visibility
                // is left as defined in XAML.
                this.undoRedoToolbar.Visibility = Visibility.Visible;
            }

          // Window.DpiChanged exists only from .NET Framework 4.6.2 onward, so the handler is
          // attached only when Is462Installed reports true.
          if (Is462Installed())
          {
          // Setup DPI
              this.DpiChanged += this.MetroWindow_DpiChanged;
          }

          // The initial DPI layout runs in both cases, so the window is aligned for its starting
          // DPI even without DpiChanged support.
          performDpiDependentAlignments(this.getDpi());  // Init dpi layout
        }
    }
}
