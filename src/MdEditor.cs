/*
 * A Markdown text editor control built on the AvalonEdit TextEditor. It loads an embedded syntax
 * definition and swaps several default key bindings for its own commands. It also wires folding,
 * focus-mode colouring, code-block backgrounds, spell checking, table editing, snippets and
 * drag-and-drop onto one shared TextArea. Construction runs InitialSetup, which ends by
 * dispatching asynchPostCreation at Background priority; that call creates the timers, the paste
 * handler and the table commands. Each text change refreshes the shared Ast and marks folding and
 * language detection as due, and two 2-second timers then do that work, so bursts of typing are
 * batched. Scrolling fades the vertical scrollbar in and a 500 ms timer fades it out again, while
 * context menus are rebuilt on every opening from spelling, link and table state.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Utils;
using ICSharpCode.AvalonEdit.Snippets;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Navigation;
using Microsoft.Win32;
using GongSolutions.Wpf.DragDrop;
using talnelor.StyleCheck;
using System.Windows.Markup;

namespace talnelor
{
    public partial class MdEditor : TextEditor, IDropTarget
    {
        /// <summary>
        /// Set by preview_KeyDown when the key pressed is the Apps key. SpellCheckSuggestions reads
        /// it to take the offset from the selection instead of the mouse, then clears it.
        /// </summary>
        private bool _appsKeyDown;
        /// <summary>
        /// True only while PasteSpecial runs its own Paste call; OnPaste reads it during that call
        /// to decide whether smart characters are replaced.
        /// </summary>
        private bool _removeSpecialCharacters;
        private bool previewingDoubleClick;
        /// <summary>
        /// Created in asynchPostCreation, not in the constructor body, so it is null until that
        /// dispatched call has run. OnTextChanged and the table command bindings rely on it.
        /// </summary>
        private MarkDownTable mdTable;
        /// <summary>
        /// Re-entrancy guard for table reformatting in OnTextChanged. It is cleared before the
        /// table is written back, so a text change caused by that write does not reformat the table
        /// again.
        /// </summary>
        private bool processMdTable;
        /// <summary>
        /// One tree instance, shared with the text view and with the code-block renderer and
        /// transformer. OnTextChanged updates it in place on every edit, so all of them read the
        /// same tree.
        /// </summary>
        private Ast ast;
        private FocusModeLevel focusLevel;
        /// <summary>
        /// Restarted on every counted scroll change. When its 500 ms interval passes without
        /// another scroll, its Tick handler stops it and fades the scrollbar out.
        /// </summary>
        private DispatcherTimer scrollTimer;
        private DispatcherTimer foldingUpdateTimer;
        /// <summary>
        /// Last vertical offset, truncated to whole pixels, that scrollChanged acted on. A move
        /// smaller than that, such as 100.0 to 100.6, does not count as a scroll.
        /// </summary>
        private int previousScrollOffset;
        private string _fileName;
        private bool floatingToolbarEnabled;
        /// <summary>
        /// Gate for scrollChanged. Navigation keys and wheel input set it to true, while other keys
        /// and each handled scroll set it to false. Scrolling caused by typing therefore neither
        /// shows the scrollbar nor raises ScrollPositionChanged.
        /// </summary>
        private bool canShowScrollbar = true;
        private SnippetManager snippetManager;
        private FocusModeDocumentColorizingTransformer focusModeTransformer;
        private CodeBlocksBackgroundRenderer blockBackgroundRenderer;
        private CodeBlockLineTransformer codeBlockLineTransformer;
        private ISpellCheckProvider spellCheckProvider;
        /// <summary>
        /// Dirty flag for folding. Text changes and the forcing callers set it, and only
        /// UpdateFoldings clears it after a recompute, so timer ticks without edits skip the work.
        /// </summary>
        private bool bNeedFoldingUpdate;
        private FoldingManager foldingManager;
        private MarkDownFoldingStrategy foldingStrategy;

        /// <summary>
        /// A public delegate field rather than an event, so outside code can also assign or invoke
        /// it directly. The FileName setter invokes it only when the name really changes.
        /// </summary>
        public EventHandler<EventArgs> FileNameChanged;

        private FindReplaceDialog _findReplaceDialog;
        /// <summary>
        /// Created on first request and reused afterwards, so its settings last for this editor's
        /// lifetime. The dialog is tied to this editor before it is first returned.
        /// </summary>
        private FindReplaceDialog FindReplaceDialog()
        {
            if (_findReplaceDialog == null) {
                _findReplaceDialog = new FindReplaceDialog(new FindReplaceSettings());
                _findReplaceDialog.Editor = this;
            }
            return _findReplaceDialog;
        }

        /// <summary>
        /// Static commands shared by every editor instance. Each instance attaches its own handlers
        /// through CommandBindings in InitialSetup or asynchPostCreation, so a command acts on
        /// whichever editor's bindings receive it.
        /// </summary>
        public static RoutedCommand DeselectCommand = new RoutedCommand(); 
        public static RoutedCommand FormatCommand = new RoutedCommand();
        public static RoutedCommand FormatWithLinkReferencesCommand = new RoutedCommand();
        public static RoutedCommand UnformatCommand = new RoutedCommand();
        public static RoutedCommand PasteSpecialCommand = new RoutedCommand();
        public static RoutedCommand CopyHtmlCommand = new RoutedCommand();
        public static RoutedCommand MoveLineUpCommand = new RoutedCommand();
        public static RoutedCommand MoveLineDownCommand = new RoutedCommand();
        public static RoutedCommand ConvertSelectionToListCommand = new RoutedCommand();
        public static RoutedCommand InsertBlockQuoteCommand = new RoutedCommand();
        public static RoutedCommand RevertCommand = new RoutedCommand();
        public static RoutedCommand BoldCommand = new RoutedCommand();
        public static RoutedCommand ItalicCommand = new RoutedCommand();
        public static RoutedCommand CodeCommand = new RoutedCommand();
        public static RoutedCommand CorrectSpellingErrorCommand = new RoutedCommand();
        public static RoutedCommand IgnoreSpellingErrorCommand = new RoutedCommand();
        public static RoutedCommand ReformatTable = new RoutedCommand();
        public static RoutedCommand OpenUrl = new RoutedCommand();

        public MdEditor()
        {
            InitialSetup();
        }

        public FocusModeDocumentColorizingTransformer FocusModeTransformer
        {
            get { return focusModeTransformer; }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                // Setting the same name again raises nothing. A change from null to a path, or
                // between two paths, raises FileNameChanged once.
                if (_fileName != value)
                {
                    _fileName = value;
                    if (FileNameChanged != null)
                        FileNameChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// ModifiedChanged is raised from OnPropertyChanged and ScrollPositionChanged from
        /// scrollChanged. FoldingsUpdated follows a real recompute in UpdateFoldings,
        /// EnterKeyPressed comes from RaiseEnterKeyPressed, and LanguageChanged comes from the
        /// language worker through the application dispatcher.
        /// </summary>
        public event EventHandler ModifiedChanged;
        public event EventHandler ScrollPositionChanged;
        public event EventHandler FoldingsUpdated;
        public event EventHandler EnterKeyPressed;
        public event EventHandler<LanguageChangedEventArgs> LanguageChanged;

        /// <summary>
        /// Only the Full mode lets UpdateFoldings do any work; in other modes foldings are never
        /// recomputed.
        /// </summary>
        public EditorMode EditorMode { set; get; }

        /// <summary>
        /// Used by ExecuteCopyHtml; while it is null, copying as HTML does nothing.
        /// </summary>
        public MarkDownConverter Converter { set; get; }

        private bool needsLanguageDetection; // about time for a new language detection?

        public MarkDownTable MdTable
        {
            get { return mdTable; }
        }

        public Ast Ast
        { 
            get { return ast; }
        }

        public StyleCheckManager StyleCheckManager { get; set; }

        public string DisplayName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_fileName)) {
                    return TranslationProvider.Translate("editor-new-document");
                }
                return Path.GetFileName(_fileName);
            }
        }

        public SnippetManager SnippetManager
        {
            get { return snippetManager; }
            set { snippetManager = value; }
        }

        public ISpellCheckProvider SpellCheckProvider
        {
            get { return spellCheckProvider; }
            set
            {
                // The setter calls into the given provider at once, so a provider must be
                // supplied. It is first initialised against this editor and then switched on.
                spellCheckProvider = value;
                spellCheckProvider.Initialize(this);
                spellCheckProvider.Enabled = true;
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // When less than 100 px of width remains after the horizontal padding, base
            // arrangement is skipped and the size is returned unchanged. Example: width 300 with
            // padding 100 and 120 leaves 80, so nothing is re-arranged; width 400 leaves 180 and
            // arranges normally.
            if (finalSize.Width - (Padding.Left + Padding.Right) < 100.0) {
                return finalSize;
            }
            return base.ArrangeOverride(finalSize);
        }

        public FocusModeLevel FocusLevel
        {
            get { return focusLevel; }
            set
            {
                // Stored, then passed to the focus transformer, which SetupRenderers creates
                // during construction; keyboard focus then returns to the editor.
                focusLevel = value;
                focusModeTransformer.FocusLevel = value;
                this.Focus();
            }
        }

        public bool PreventSyncScroll
        {
            set;
            get;
        }

        public bool FloatingToolbarEnabled
        {
            get { return floatingToolbarEnabled; }
            set { floatingToolbarEnabled = value; }
        }

        /// <summary>
        /// Caret offset at the last key that edits a word. preview_KeyDown sets it to -1 after
        /// navigation or word-ending keys, so -1 means no word is being typed.
        /// </summary>
        public int CurrentWordCaretOffset { get; private set; }

        /// <summary>
        /// Ticks every two seconds once SetupLanguageDetection starts it. It does work only when an
        /// edit has set needsLanguageDetection since the last detection.
        /// </summary>
        DispatcherTimer languageDetectionTimer = new DispatcherTimer();
        
        /// <summary>
        /// GetFoldingsContaining already narrows the search to sections around the offset. The
        /// bounds are checked again inclusively, so an offset exactly at a folded section's start
        /// or end counts as folded; the first folded match returns true.
        /// </summary>
        public bool IsOffsetFolded(int _offset)
        {
            IEnumerable<FoldingSection> foldingSections = foldingManager.GetFoldingsContaining(_offset);
            foreach (var foldingSection in foldingSections) {
                if (foldingSection.IsFolded) {
                    if ((foldingSection.StartOffset <= _offset) && (_offset <= foldingSection.EndOffset)) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Text typed at a caret inside a folded section would land in a hidden region. Every
        /// folded section containing the caret offset is therefore opened, and the caret is
        /// scrolled into view, before the text goes in.
        /// </summary>
        void TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            var lCaretPosition = this.CaretOffset;
            IEnumerable<FoldingSection> foldingSections = foldingManager.GetFoldingsContaining(lCaretPosition);
            foreach (var foldingSection in foldingSections) {
                if (foldingSection.IsFolded) {
                    if ((foldingSection.StartOffset <= lCaretPosition) && (lCaretPosition <= foldingSection.EndOffset)) {
                        foldingSection.IsFolded = false;
                        this.TextArea.Caret.BringCaretToView();
                    }
                }
            }
        }

        private void InitialSetup()
        {
            IHighlightingDefinition definition;
            // The highlighting definition comes from the assembly's embedded resource stream. If
            // that resource is missing, construction of the editor fails here with an exception.
            using (Stream s = typeof(MdEditor).Assembly.GetManifestResourceStream("talnelor.MdEditor.SD-MarkDown-Mode.xshd")) {
                if (s == null) {
                    throw new InvalidOperationException("Could not find embedded resource");
                }

                using (XmlReader reader = new XmlTextReader(s)) {
                    definition = HighlightingLoader.Load(reader, HighlightingManager.Instance);
                }
            }

            // Registers the definition under its name and the .md extension, then reads it back by
            // that extension. The editor therefore uses whatever is registered for .md at that
            // moment.
            HighlightingManager.Instance.RegisterHighlighting("Super Markdown", new[] { ".md" }, definition);
            SyntaxHighlighting = HighlightingManager.Instance.GetDefinitionByExtension(".md");

            PreviewMouseLeftButtonDown += HandleEditorPreviewMouseLeftButtonDown;

            PreviewMouseDoubleClick += MdEditor_PreviewMouseDoubleClick;
            PreviewMouseWheel += MdEditor_PreviewMouseWheel;

            // Every mouse move over the editor is marked handled, so ancestor handlers registered
            // without handledEventsToo do not receive it.
            MouseMove += (s, e) => {
                e.Handled = true;
            };

            previousScrollOffset = 0;
            previewingDoubleClick = false;

            PreviewKeyDown += preview_KeyDown;

            TextChanged += OnTextChanged;

            TextArea.TextEntering += TextArea_TextEntering;

            FontSize = 15;
            Options.TopOffset = 63;
            PreventSyncScroll = false;

            Options.EnableHyperlinks = true;
            Options.EnableEmailHyperlinks = true;
            Options.ShowColumnRuler = false;
            Options.AllowScrollBelowDocument = true;

            TextArea.SelectionCornerRadius = 0;
            TextArea.SelectionBrush = new SolidColorBrush(Color.FromRgb(194, 232, 244));
            TextArea.SelectionForeground = Brushes.Black;
            TextArea.SelectionBorder = new Pen(TextArea.SelectionBrush, 1.0);

            TextArea.Caret.CaretBrush = new SolidColorBrush(Color.FromRgb(0, 186, 255));
            TextArea.Caret.CaretWidth = 2;

            // An empty menu is assigned here. EditorMenuOnContextMenuOpening replaces it with a
            // freshly built one each time a menu opens.
            this.ContextMenu = new ContextMenu();
            this.ContextMenuOpening += EditorMenuOnContextMenuOpening;

            // These bindings use CanExecute, which always answers true. For bold, italic, code and
            // paste special, the read-only check happens in Execute when the command runs.
            this.CommandBindings.Add(new CommandBinding(BoldCommand, ExecuteBold, CanExecute));
            this.InputBindings.Add(new KeyBinding(BoldCommand, new KeyGesture(Key.B, ModifierKeys.Control)));

            this.CommandBindings.Add(new CommandBinding(ItalicCommand, ExecuteItalic, CanExecute));
            this.InputBindings.Add(new KeyBinding(ItalicCommand, new KeyGesture(Key.I, ModifierKeys.Control)));

            this.CommandBindings.Add(new CommandBinding(CodeCommand, ExecuteCode, CanExecute));

            this.CommandBindings.Add(new CommandBinding(PasteSpecialCommand, (s, e) => PasteSpecial(), CanExecute));
            this.InputBindings.Add(new KeyBinding(PasteSpecialCommand, new KeyGesture(Key.V, ModifierKeys.Control | ModifierKeys.Shift)));

            this.CommandBindings.Add(new CommandBinding(CorrectSpellingErrorCommand, ExecuteSpellCheckReplace, CanExecute));
            this.CommandBindings.Add(new CommandBinding(IgnoreSpellingErrorCommand, ExecuteAddToDictionary, CanExecute));

            // Block quote and list conversion check IsReadOnly inside their own handlers.
            this.CommandBindings.Add(new CommandBinding(InsertBlockQuoteCommand, ExecuteInsertBlockQuote));
            this.InputBindings.Add(new KeyBinding(InsertBlockQuoteCommand, new KeyGesture(Key.Q, ModifierKeys.Control)));

            this.CommandBindings.Add(new CommandBinding(ConvertSelectionToListCommand, ExecuteConvertToList));
            this.CommandBindings.Add(new CommandBinding(CopyHtmlCommand, ExecuteCopyHtml));
            this.CommandBindings.Add(new CommandBinding(OpenUrl, ExecuteOpenUrl));
            this.InputBindings.Add(new KeyBinding(CopyHtmlCommand, new KeyGesture(Key.C, ModifierKeys.Control | ModifierKeys.Shift)));

            // The folding manager must exist before SetupRenderers, which hands it to the
            // code-block renderer. The folding strategy only runs later, through UpdateFoldings.
            foldingStrategy = new MarkDownFoldingStrategy();
            foldingManager = FoldingManager.Install(TextArea);

            // Must be created before SetupTabAndSpaceHandler runs. That method passes
            // SnippetManager to the tab and space commands and initialises it, so moving this line
            // below the call would hand them null.
            snippetManager = new SnippetManager();

            // Each of these replaces an entry in the default editing input bindings. The Single
            // lookups inside them throw if the default binding for that key is missing or appears
            // twice.
            SetupLineContinuationEnterCommandHandler();
            SetupIndentationCommandBinding();
            SetupShiftEnterCommandHandler();
            SetupTabAndSpaceHandler();

            // Creates the shared Ast. OnTextChanged, already subscribed above, dereferences it, so
            // the text must not change before this call.
            SetupRenderers();

            // Dispatcher.Invoke blocks until the delegate has run, but at Background priority, so
            // queued higher-priority work is processed first. The timers, paste handler and table
            // commands therefore exist once the constructor returns.
            Dispatcher.Invoke(DispatcherPriority.Background,
                              new Action(delegate {
                asynchPostCreation();
            }));
        }

        private void MdEditor_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            SelectStyleCheckOccurence(e);
        }

        /// <summary>
        /// Written from the language worker thread and compared there with each new result; it
        /// stays null until the first detection finishes.
        /// </summary>
        public string CurrentLanguage { get; private set; }

        private void SetupLanguageDetection()
        {
            // Only the Tick handler checks the flag, so however many edits arrive, detection
            // starts at most once per two-second interval.
            languageDetectionTimer.Interval = TimeSpan.FromSeconds(2);
            languageDetectionTimer.Tick += async (a, b) => {
                if (needsLanguageDetection) {
                   DetectLanguage();
                }

            };
            languageDetectionTimer.Start();
        }

        private void RequestLanguageDetection()
        {
            needsLanguageDetection = true;
        }

        /// <summary>
        /// Called from the worker thread, so the event is marshalled onto the application's UI
        /// dispatcher. Subscribers run on the UI thread while the worker waits for them.
        /// </summary>
        private void RaiseLanguageChanged(string newLang)
        {
            Application.Current.Dispatcher.Invoke(()=>{
                if (LanguageChanged != null)
                    LanguageChanged(this, new LanguageChangedEventArgs(newLang));
            });
        }

        void DetectLanguage()
        {
            // The flag is cleared before the worker starts, so edits made while it runs request a
            // fresh detection on a later tick.
            needsLanguageDetection = false;

            // The text is read here on the UI thread, so the worker only works with this string.
            string text = Text;
            BackgroundWorker w = new BackgroundWorker();
            // On the worker thread, the result is compared with the stored language.
            // LanguageChanged is raised only when the two differ.
            w.DoWork += (_, __) => {
                var lang = LanguageDetector.GetLanguage(text);
                if (lang != CurrentLanguage)
                {
                    CurrentLanguage = lang;
                    RaiseLanguageChanged(lang);
                }
            };
            w.RunWorkerAsync();
        }

        private void preview_KeyDown(object sender, KeyEventArgs e)
        {
            // Overwritten on every key down, so it stays true only if the most recent key pressed
            // was Apps.
            _appsKeyDown = e.Key == Key.Apps && e.IsDown;

            // Navigation keys allow the scrollbar to appear for the scrolling they cause, and they
            // end any word in progress.
            if (e.Key == Key.Left || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Right || e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.PageDown || e.Key == Key.PageUp) {
                canShowScrollbar = true;
                CurrentWordCaretOffset = -1;
                return;
            }

            // Other keys can scroll the view too, for example typing at the bottom. Clearing the
            // flag keeps that scrolling from showing the scrollbar or notifying listeners.
            canShowScrollbar = false;

            // 'word finished' keystrokes
            if (e.Key == Key.Escape || e.Key == Key.Return || e.Key == Key.Space || e.Key == Key.OemPeriod || e.Key == Key.Tab || e.Key == Key.OemQuestion || e.Key == Key.Decimal) {
                CurrentWordCaretOffset = -1;
                return;
            }

            // word editing
            CurrentWordCaretOffset = CaretOffset;
        }


        /// <summary>
        /// Forces a recompute first, so the returned states describe the current text; only folded
        /// sections are recorded, as start offset and length. Outside Full mode, UpdateFoldings
        /// returns without recomputing and the existing foldings are read as they are.
        /// </summary>
        public List<FoldingState> GetFoldings()
        {
            bNeedFoldingUpdate = true;
            UpdateFoldings();
            List<FoldingState> lFoldingStates = new List<FoldingState>();
            foreach (FoldingSection lFolding in foldingManager.AllFoldings) {
                if (lFolding.IsFolded == true) {
                    lFoldingStates.Add(new FoldingState(lFolding.StartOffset, lFolding.Length, true));
                }
            }
            return lFoldingStates;
        }

        /// <summary>
        /// A saved state refolds a section only when its start offset and its length both still
        /// match exactly. After edits that shift or resize a section, that section stays open; each
        /// state is compared with every folding.
        /// </summary>
        public void RestoreFoldings(List<FoldingState> foldingStates)
        {
            bNeedFoldingUpdate = true;
            UpdateFoldings();
            foreach (FoldingState lState in foldingStates) {
                foreach (FoldingSection lFolding in foldingManager.AllFoldings) {
                    if (lFolding.StartOffset == lState.Offset && lFolding.Length == lState.Length) {
                        lFolding.IsFolded = true;
                    }
                }
            }
        }

        private void OnTextChanged(object sender, EventArgs args)
        {
            bNeedFoldingUpdate = true;

            bool justMadeConstruction = false;

            // The whole text is passed on each change, so the tree matches the document after
            // every edit.
            ast.UpdateAbstractSyntaxTree(this.Text);

            RequestLanguageDetection();

            // When the guard is set and the caret is in a table, the table is read from the editor
            // and written back formatted. The guard is cleared first. If toEditor's write raises
            // this handler again, that inner call skips the table and, having made no
            // construction, sets the guard back to true.
            if (processMdTable && EditorUtilities.IsCaretInTable(this)) {
                processMdTable = false;
                justMadeConstruction = true;

                mdTable.fromEditor(this);
                mdTable.toEditor(this, true);
            }

            // Ordinary edits outside a table re-arm the guard, so the next edit inside a table is
            // processed.
            if (!justMadeConstruction) {
                processMdTable = true;
            }
        }

        private void asynchPostCreation()
        {
            // The pasting handler, both timers, the table and its commands are created here. The
            // folding timer calls UpdateFoldings every two seconds, which does work only while
            // bNeedFoldingUpdate is set.
            DataObject.AddPastingHandler(this, OnPaste);

            foldingUpdateTimer = new DispatcherTimer();
            foldingUpdateTimer.Interval = TimeSpan.FromSeconds(2);
            foldingUpdateTimer.Tick += (a, b) => {
                UpdateFoldings();
            };
            bNeedFoldingUpdate = true;
            foldingUpdateTimer.Start();

            scrollTimer = new DispatcherTimer();
            scrollTimer.Tick += scrollTimer_Tick;
            // This timer is started only by scrollChanged and stops itself on its first tick.
            scrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);

            SetupLanguageDetection();

            // Table
            mdTable = new MarkDownTable(this);
            processMdTable = true;

            // These table commands are enabled only while the caret is inside a table.
            // ReformatTable, bound below to Ctrl+T, has no such check, so mdTable.ExecuteReformat
            // receives it wherever the caret is.
            this.CommandBindings.Add(new CommandBinding(MarkDownTable.InsertColumnLeft, mdTable.ExecuteInsertColumnLeft, CanExecuteTableCommand));
            this.CommandBindings.Add(new CommandBinding(MarkDownTable.InsertColumnRight, mdTable.ExecuteInsertColumnRight, CanExecuteTableCommand));
            this.CommandBindings.Add(new CommandBinding(MarkDownTable.InsertRowAbove, mdTable.ExecuteInsertRowAbove, CanExecuteTableCommand));
            this.CommandBindings.Add(new CommandBinding(MarkDownTable.InsertRowBelow, mdTable.ExecuteInsertRowBelow, CanExecuteTableCommand));
            this.CommandBindings.Add(new CommandBinding(MarkDownTable.AlignRight, mdTable.ExecuteAlignRight, CanExecuteTableCommand));
            this.CommandBindings.Add(new CommandBinding(MarkDownTable.AlignCenter, mdTable.ExecuteAlignCenter, CanExecuteTableCommand));
            this.CommandBindings.Add(new CommandBinding(MarkDownTable.AlignLeft, mdTable.ExecuteAlignLeft, CanExecuteTableCommand));
            this.CommandBindings.Add(new CommandBinding(MarkDownTable.DeleteColumn, mdTable.ExecuteDeleteColumn, CanExecuteTableCommand));
            this.CommandBindings.Add(new CommandBinding(MarkDownTable.DeleteRow, mdTable.ExecuteDeleteRow, CanExecuteTableCommand));
            this.CommandBindings.Add(new CommandBinding(MarkDownTable.Reformat, mdTable.ExecuteReformat, CanExecuteTableCommand));

            this.CommandBindings.Add(new CommandBinding(ReformatTable, mdTable.ExecuteReformat));
            this.InputBindings.Add(new KeyBinding(ReformatTable, new KeyGesture(Key.T, ModifierKeys.Control)));
        }

        private void CanExecuteTableCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = EditorUtilities.IsCaretInTable(this);
        }

        public MarkDownFoldingStrategy FoldingStrategy
        {
            get { return foldingStrategy; }
        }

        /// <summary>
        /// Recomputes only if an edit has left the foldings dirty. RequestSpineParsing below marks
        /// them dirty first, so in Full mode it always recomputes.
        /// </summary>
        public void UpdateFoldingUsage()
        {
            UpdateFoldings();
        }

        public void RequestSpineParsing()
        {
            bNeedFoldingUpdate = true;
            UpdateFoldings();
        }

        public void RaiseEnterKeyPressed()
        {
            if (EnterKeyPressed != null)
                EnterKeyPressed(this, new EventArgs());
        }

        /// <summary>
        /// Outside Full mode the method returns at once and leaves the dirty flag set, so the first
        /// update in Full mode does the pending work. FoldingsUpdated fires only after a real
        /// recompute, and the flag is cleared afterwards.
        /// </summary>
        private void UpdateFoldings()
        {
            if (EditorMode != EditorMode.Full) {
                return;
            }

            if (bNeedFoldingUpdate && foldingStrategy != null) {
                foldingStrategy.UpdateFoldings(foldingManager, Document);

                if (FoldingsUpdated != null) {
                    FoldingsUpdated(this, new EventArgs());
                }

                bNeedFoldingUpdate = false;
            }
        }

        /// <summary>
        /// Walks backwards from the given line, that line included, and returns the whole text of
        /// the first line starting with '#', hashes included, such as "## Setup". It returns an
        /// empty string when no such line exists or the line is null.
        /// </summary>
        private string getPreviousTitle(DocumentLine docLine)
        {
            while (docLine != null) {
                if (Document.GetText(docLine.Offset, docLine.Length).StartsWith("#")) {
                    return Document.GetText(docLine.Offset, docLine.Length);
                }
                docLine = docLine.PreviousLine;
            }
            return string.Empty;
        }

        /// <summary>
        /// Depth-first search of the visual children that returns the first ScrollViewer found, or
        /// null; the element itself is never tested. A child that is not a UIElement is passed on
        /// as null and ends that branch with null.
        /// </summary>
        public static ScrollViewer GetScrollViewer(UIElement element)
        {
            if (element == null) {
                return null;
            }
            ScrollViewer scrollViewer = null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element) && scrollViewer == null; i++) {
                if (VisualTreeHelper.GetChild(element, i) is ScrollViewer) {
                    scrollViewer = (ScrollViewer) VisualTreeHelper.GetChild(element, i);
                }
                else {
                    scrollViewer = GetScrollViewer(VisualTreeHelper.GetChild(element, i) as UIElement);
                }
            }
            return scrollViewer;
        }

        private void hideScrollBar()
        {
            // Applying the template makes sure PART_VerticalScrollBar can be looked up. The bar
            // then fades to transparent over 0.4 s; only its opacity changes, so it keeps its
            // layout space.
            ScrollViewer scrollViewer = GetScrollViewer(this);
            if (scrollViewer != null) {
                scrollViewer.ApplyTemplate();
                ScrollBar scrollBar = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
                if (scrollBar != null) {
                    DoubleAnimation scrollBarFadeOut = new DoubleAnimation() {
                        To = 0.0,
                        Duration = TimeSpan.FromSeconds(0.4)
                    };
                    scrollBar.BeginAnimation(UIElement.OpacityProperty, scrollBarFadeOut);
                }
            }
        }

        private void scrollTimer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick one-shot, so the fade-out runs once after each burst
            // of scrolling.
            scrollTimer.Stop();
            hideScrollBar();
        }

        public void scrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Offsets are compared as truncated integers. A counted change notifies listeners,
            // refreshes focus-mode colouring when focus mode is on, and fades the scrollbar in
            // over 0.2 s.
            if ((int) e.VerticalOffset != previousScrollOffset && canShowScrollbar)
            {
                if (ScrollPositionChanged != null) {
                    ScrollPositionChanged(this, e);
                }

                if (App.UserSettings.FocusMode != FocusModeLevel.Off) {
                    focusModeTransformer.Invalidate();
                }

                ScrollViewer scrollViewer = GetScrollViewer(this);
                if (scrollViewer != null) {
                    scrollViewer.ApplyTemplate();
                    ScrollBar scrollBar = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;
                    if (scrollBar != null) {
                        DoubleAnimation scrollBarFadeIn = new DoubleAnimation() {
                            To = 1.0,
                            Duration = TimeSpan.FromSeconds(0.2)
                        };
                        scrollBar.BeginAnimation(UIElement.OpacityProperty, scrollBarFadeIn);
                    }
                }
                // Cleared after each shown scroll, so further changes are ignored until a
                // navigation key or wheel input sets it again. Stop followed by Start restarts the
                // 500 ms countdown from now.
                canShowScrollbar = false;
                scrollTimer.Stop();
                scrollTimer.Start();
                previousScrollOffset = (int) e.VerticalOffset;
            }
        }

        private void MdEditor_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Any delta other than exactly 1 passes this test, so wheel notches re-enable the
            // scrollbar for the scroll that follows.
            if (e.Delta > 1 || e.Delta < 1) {
                canShowScrollbar = true;
            }
        }

        private double GetScrollHeight()
        {
            // ScrollableHeight is the extent minus the viewport height, which is the largest
            // vertical offset the viewer can reach.
            ScrollViewer scroll = this.GetDescendantByType<ScrollViewer>();
            return scroll.ScrollableHeight;
        }

        // Returns the offset of the top visible line and how much of it
        // is scrolled out of view, in %
        public Tuple<int, double> VisibleBlockNumber()
        {
            TextView textView = TextArea.TextView;
            var height = GetScrollHeight();
            // When the view is scrolled to the bottom or beyond, the end of the text is returned.
            if (textView.ScrollOffset.Y >= height) {
                return new Tuple<int, double>(Document.TextLength, 0);
            }
            // Find # of top visible block and % of visible
            var topLine = textView.GetDocumentLineByVisualTop(textView.ScrollOffset.Y);
            // Empty lines are skipped forward to the next non-empty line; the walk stops at the
            // last line if all remaining lines are empty.
            while (topLine.Length == 0 && topLine.NextLine != null) {
                topLine = topLine.NextLine;
            }
            var topVisualLine = textView.GetOrConstructVisualLine(topLine);
            // The first item is a document offset, not a line number.
            int firstLineOffset = topLine.Offset;
            double percentVisible = 0;
            if (topVisualLine != null) {
                // The value is the share of the line's height that is scrolled past. With
                // ScrollOffset.Y 130, VisualTop 120 and Height 20, the result is 50. If empty
                // lines were skipped, the chosen line can start below the offset, which gives a
                // negative value.
                percentVisible = (textView.ScrollOffset.Y - topVisualLine.VisualTop) / topVisualLine.Height * 100;
            }
            return new Tuple<int, double>(firstLineOffset, percentVisible);
        }

        public Theme GetCurrentTheme()
        {
            // Takes a snapshot of the current highlighting as a theme, with one item per named
            // colour. Brushes and font families are stored in their string form, and only
            // properties that are set get copied.
            Theme theme = new Theme();

            theme.Name = "User Theme";
            theme.Description = "A user defined custom theme";

            foreach (HighlightingColor lColor in SyntaxHighlighting.NamedHighlightingColors) {
                ThemeItem lThemeItem = new ThemeItem(lColor.Name, theme);
                theme.Definitions.Add(lThemeItem);

                if (lColor.Background != null) {
                    lThemeItem.BackColor = lColor.Background.ToString();
                }

                if (lColor.Foreground != null) {
                    lThemeItem.ForeColor = lColor.Foreground.ToString();
                }

                if (lColor.FontFamily != null) {
                    lThemeItem.FontName = lColor.FontFamily.ToString();
                }

                if (lColor.FontSize != null) {
                    // The cast truncates, so a size of 14.5 is stored as 14.
                    lThemeItem.FontSize = (int) lColor.FontSize;
                }
            }
            return theme;
        }

        public void forceEditorUpdate()
        {
            // Redraw rebuilds every visual line. ForceRedraw below only invalidates the focus
            // transformer.
            TextArea.TextView.Redraw();
        }

        private FontFamily getMonospacedFont()
        {
            // Chooses between two embedded font faces by horizontal DPI. 96 or 144 PPI (100 % or
            // 150 % scaling) gives the first face and 192 PPI (200 %) gives the second, since 145
            // is the last value that keeps the first.
            var dpi = VisualTreeHelper.GetDpi(this);
            if (dpi.PixelsPerInchX <= 145) {
                // use iA Writer Mono 20
                return new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Mono 20");
            }
            else {
                // use iA Writer Mono Text 5
                return new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Mono Text 5");
            }
            
        }

        /// <summary>
        /// Applies hard-coded colors for a light or a dark background
        /// </summary>

        public void ApplyLightOrDarkTheme(bool bDark)
        {
            // For each named colour, the foreground is first reset to the mode's base text colour,
            // and the switch then overrides only the listed names. Properties the switch leaves
            // alone, such as the background of any other name, keep their earlier values.
            foreach (HighlightingColor lColor in SyntaxHighlighting.NamedHighlightingColors) {
                if (bDark) {
                    lColor.Foreground = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FFCCCCCC"));
                    // The control's own Foreground is set on every pass. It ends as the base
                    // colour, which is also used for link text below.
                    this.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FFCCCCCC"));
                    switch (lColor.Name) {
                        case "FadedOutPart":
                        case "ItalicFadedOutPart":
                        case "BoldFadedOutPart":
                        case "BoldItalicFadedOutPart":
                            lColor.Foreground = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FF7A7A7A"));
                            break;
                        case "Tag":
                            lColor.Background = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FF0A0A0A"));
                            lColor.Border = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FF333333"));
                            lColor.Foreground = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FF999999"));
                            break;
                        case "Transclusion":
                        {
                            lColor.Background = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FF0A0A0A"));
                            lColor.Border = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FF333333"));
                            break;
                        }
                        case "Code":
                        {
                            lColor.Background = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FF252525"));
                            // Code and Table take the monospaced font in both modes, chosen by the
                            // current DPI.
                            lColor.FontFamily = getMonospacedFont();
                            break;
                        }
                        case "Table":
                        {
                            lColor.FontFamily = getMonospacedFont();
                            break;
                        }
                        case "Highlight":
                        {
                            lColor.Background = new SimpleHighlightingBrush(Color.FromArgb(255, 119, 76, 12));
                            break;
                        }
                    }
                }
                else {
                    lColor.Foreground = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FF000000"));
                    this.Foreground = new SolidColorBrush((Color) ColorConverter.ConvertFromString("#FF000000"));
                    switch (lColor.Name) {
                        case "FadedOutPart":
                        case "ItalicFadedOutPart":
                        case "BoldFadedOutPart":
                        case "BoldItalicFadedOutPart":
                            lColor.Foreground = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FFAAAAAA"));
                            break;
                        case "Tag":
                            lColor.Background = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FFFFFFFF"));
                            lColor.Border = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FFCCCCCC"));
                            lColor.Foreground = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FFAAAAAA"));
                            break;
                        case "Transclusion":
                        {
                            lColor.Background = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FFFFFFFF"));
                            lColor.Border = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FFCCCCCC"));
                            break;
                        }
                        case "Code":
                        {
                            lColor.Background = new SimpleHighlightingBrush((Color) ColorConverter.ConvertFromString("#FFF0F0F0"));
                            lColor.FontFamily = getMonospacedFont();
                            break;
                        }
                        case "Table":
                        {
                            lColor.FontFamily = getMonospacedFont();
                            break;
                        }
                        case "Highlight":
                        {
                            lColor.Background = new SimpleHighlightingBrush(Color.FromArgb(255, 252, 229, 10));
                            break;
                        }
                    }
                }
            }
            // Link text follows the control's foreground, while the selection colours are the same
            // in both modes.
            this.TextArea.TextView.LinkTextForegroundBrush = Foreground;

            this.TextArea.SelectionBrush = new SolidColorBrush(Color.FromRgb(194, 232, 244));
            this.TextArea.SelectionForeground = Brushes.Black;

            Color lBackgroundColor = ((SolidColorBrush) Application.Current.Resources["EditorBackgroundBrush"]).Color;

            // The focus transformer and the block renderer each keep their own dark flag. Both are
            // updated here before the redraw, so they paint with the new mode's colours.
            FocusModeTransformer.DarkMode = bDark;
            FocusModeTransformer.Invalidate();
            blockBackgroundRenderer.DarkMode = bDark;
            forceEditorUpdate();
        }

        private void SetupShiftEnterCommandHandler()
        {
            // Swaps the editor's Shift+Enter binding for a ShiftEnterCommand that receives the
            // original command. The new binding keeps the same key and modifiers.
            KeyBinding shiftEnter = TextArea.DefaultInputHandler.Editing.InputBindings.OfType<KeyBinding>()
                .Single(b => b.Key == Key.Return && b.Modifiers == ModifierKeys.Shift);
            TextArea.DefaultInputHandler.Editing.InputBindings.Remove(shiftEnter);

            var binding = new KeyBinding(new ShiftEnterCommand(this, shiftEnter.Command), shiftEnter.Key, shiftEnter.Modifiers);
            TextArea.DefaultInputHandler.Editing.InputBindings.Add(binding);
        }

        private void SetupLineContinuationEnterCommandHandler()
        {
            // The same swap for plain Enter, using LineContinuationEnterCommand with the original
            // Enter command.
            KeyBinding enter = TextArea.DefaultInputHandler.Editing.InputBindings.OfType<KeyBinding>()
                .Single(b => b.Key == Key.Return && b.Modifiers == ModifierKeys.None);
            TextArea.DefaultInputHandler.Editing.InputBindings.Remove(enter);

            var binding = new KeyBinding(new LineContinuationEnterCommand(this, enter.Command), enter.Key, enter.Modifiers);
            TextArea.DefaultInputHandler.Editing.InputBindings.Add(binding);
        }

        private void SetupTabAndSpaceHandler()
        {
            // inputBindings is a lazy query, so the second Single reads the collection again after
            // the tab binding was swapped. It still finds exactly one Shift+Tab entry.
            var inputBindings = TextArea.DefaultInputHandler.Editing.InputBindings.OfType<KeyBinding>();
            //fix tab
            KeyBinding tabBinding = inputBindings.Single(b => b.Key == Key.Tab && b.Modifiers == ModifierKeys.None);
            TextArea.DefaultInputHandler.Editing.InputBindings.Remove(tabBinding);

            var newtabBinding = new KeyBinding(new TabCommand(this, tabBinding.Command, this.SnippetManager), tabBinding.Key, tabBinding.Modifiers);
            TextArea.DefaultInputHandler.Editing.InputBindings.Add(newtabBinding);

            KeyBinding shiftTabBinding = inputBindings.Single(b => b.Key == Key.Tab && b.Modifiers == ModifierKeys.Shift);
            TextArea.DefaultInputHandler.Editing.InputBindings.Remove(shiftTabBinding);

            var newShiftTabBinding = new KeyBinding(new ShiftTabCommand(this, shiftTabBinding.Command), shiftTabBinding.Key, shiftTabBinding.Modifiers);
            TextArea.DefaultInputHandler.Editing.InputBindings.Add(newShiftTabBinding);

            // No existing Space binding is replaced, so SnippetSpaceCommand gets null as its
            // original command.
            var spaceBinding = new KeyBinding(new SnippetSpaceCommand(this, null, this.SnippetManager), Key.Space, ModifierKeys.None);
            TextArea.DefaultInputHandler.Editing.InputBindings.Add(spaceBinding);

            //manage snippets
            this.SnippetManager.Initialize();
        }

        private void SetupIndentationCommandBinding()
        {
            // Removes the default IndentSelection command binding when one exists; its absence is
            // tolerated, unlike the Single lookups above.
            CommandBinding indentCommandBinding = TextArea.DefaultInputHandler.Editing.CommandBindings
                .FirstOrDefault(cb => cb.Command == AvalonEditCommands.IndentSelection);
            if (indentCommandBinding != null) {
                TextArea.DefaultInputHandler.Editing.CommandBindings.Remove(indentCommandBinding);
            }
        }

        private void CaretPositionChanged(object sender, EventArgs e)
        {
            // Keeps the focus transformer's reference offset in step with the caret, so the
            // focused region follows each caret move.
            focusModeTransformer.Offset = TextArea.Caret.Offset;
        }

        private void SetupRenderers()
        {
            // Creates the focus transformer, the code-block background renderer and the code-block
            // transformer. All three are handed the same Ast created here, which is also set on
            // the text view. The renderer's dark flag starts from the user's theme setting and is
            // later changed by ApplyLightOrDarkTheme.
            TextArea.Caret.PositionChanged += CaretPositionChanged;
            focusModeTransformer = new FocusModeDocumentColorizingTransformer(TextArea.TextView, TextArea);
            TextArea.TextView.LineTransformers.Add(focusModeTransformer);

            blockBackgroundRenderer = new CodeBlocksBackgroundRenderer(TextArea.TextView, TextArea, foldingManager);
            blockBackgroundRenderer.DarkMode = App.UserSettings.Theme == "Dark";

            ast = new Ast();
            TextArea.TextView.Ast = ast;
            blockBackgroundRenderer.Ast = ast;
            TextArea.TextView.BackgroundRenderers.Add(blockBackgroundRenderer);

            codeBlockLineTransformer = new CodeBlockLineTransformer(TextArea.TextView, TextArea);
            codeBlockLineTransformer.Ast = ast;
        }

        private static bool IsAlternateAppsKeyShortcut()
        {
            // Shift+F10 is the other keyboard way to open a context menu. Together with
            // _appsKeyDown, it makes SpellCheckSuggestions use the selection start instead of the
            // mouse.
            return Keyboard.IsKeyDown(Key.F10) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Base handling runs first. A change of the IsModified dependency property is then
            // passed on as ModifiedChanged, carrying neither the old nor the new value.
            base.OnPropertyChanged(e);

            if (e.Property.Name == "IsModified" && ModifiedChanged != null) {
                ModifiedChanged(this, new EventArgs());
            }
        }

        public void ForceRedraw()
        {
            focusModeTransformer.Invalidate();
        }

        private void SelectStyleCheckOccurence(MouseButtonEventArgs e)
        {
            // Maps the mouse to a document offset, style-checks that whole line, and selects the
            // issue containing the offset, marking the double click handled. The loop does not
            // stop at a match, so when issues overlap the last one wins.
            var pos = GetPositionFromPoint(Mouse.GetPosition(this));
            if (pos != null) {
                var offset = Document.GetOffset(pos.Value.Line, pos.Value.Column);
                if (offset >= 0) {
                    var line = Document.GetLineByOffset(offset);
                    var text = Document.GetText(line.Offset, line.Length);
                    if (!string.IsNullOrEmpty(text) && StyleCheckManager != null) {
                        var position = line.Offset;
                        var errors = StyleCheckManager.StyleCheck(text);

                        foreach (var error in errors) {
                            if (error.ContainsValue(offset - position)) {
                                SelectionStart = position + error.Minimum;
                                // A trailing space is included only when the issue has a space on
                                // both sides and ends before the last character. Example: in "a
                                // very good", an issue from 2 to 6 ("very") has spaces at 1 and 6,
                                // and 6 < 10, so 5 characters, "very ", are selected.
                                if (error.Minimum > 0 && text[error.Minimum - 1] == ' ' && error.Maximum < text.Length - 1 && text[error.Maximum] == ' ') {
                                    SelectionLength = error.Maximum - error.Minimum + 1;
                                }
                                else {
                                    SelectionLength = error.Maximum - error.Minimum;
                                }
                                e.Handled = true;
                            }
                        }
                    }
                }
            }
        }

        private string urlUnderMouse()
        {
            var pos = GetPositionFromPoint(Mouse.GetPosition(this));
            if (pos != null) {
                var offset = Document.GetOffset(pos.Value.Line, pos.Value.Column);
                if (offset >= 0) {
                    var line = Document.GetLineByOffset(offset);
                    var text = Document.GetText(line.Offset, line.Length);
                    if (!string.IsNullOrEmpty(text)) {
                        var rx = new Regex(@"\b(https?://|ftp://|www\.)[\w\d\._/\-~%@()+:?&=#!]*[\w\d/]");
                        foreach (Match match in rx.Matches(text)) {
                            if (offset >= match.Index + line.Offset && offset <= match.Index + line.Offset + match.Length) {
                                return match.Value;
                            }
                        }
                    }
                }
            }
            return string.Empty;
        }

        private void EditorMenuOnContextMenuOpening(Object sender, ContextMenuEventArgs ea)
        {
            // A new menu is built on each opening and assigned as ContextMenu. It holds spelling
            // suggestions first, then an open-URL entry when the mouse is over a link, then the
            // edit commands. A table submenu follows when the caret, not the mouse, is in a table,
            // and Select All comes last.
            ContextMenu contextMenu = new ContextMenu();
            contextMenu.Style = (Style) Application.Current.Resources["iAContextMenu"];
            contextMenu.FontSize = 12;
            SpellCheckSuggestions(contextMenu);

            string lUrl = urlUnderMouse();
            if (!String.IsNullOrEmpty(lUrl)) {
                contextMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-open-url"), Command = MdEditor.OpenUrl, CommandParameter = lUrl });
                contextMenu.Items.Add(new Separator());
            }

            contextMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-undo"), Command = ApplicationCommands.Undo, InputGestureText = "Ctrl+Z" });
            contextMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-redo"), Command = ApplicationCommands.Redo, InputGestureText = "Ctrl+Y" });
            contextMenu.Items.Add(new Separator());

            contextMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-cut"), Command = ApplicationCommands.Cut, InputGestureText = "Ctrl+X" });
            contextMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-copy"), Command = ApplicationCommands.Copy, InputGestureText = "Ctrl+C" });
            contextMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("Edit-Copy-as-Html"), Command = CopyHtmlCommand });
            contextMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-paste"), Command = ApplicationCommands.Paste, InputGestureText = "Ctrl+V" });
            contextMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-paste-special"), Command = PasteSpecialCommand, InputGestureText = "Ctrl+Shift+V", ToolTip = "Paste smart quotes and hypens as plain text" });
            contextMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-delete"), Command = ApplicationCommands.Delete, InputGestureText = "Delete" });
            contextMenu.Items.Add(new Separator());

            if (EditorUtilities.IsCaretInTable(this)) {
                var tableMenu = new MenuItem() { Header = TranslationProvider.Translate("editor-menu-table") };

                tableMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-table-Reformat"), Command = MarkDownTable.Reformat });
                tableMenu.Items.Add(new Separator());

                tableMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-table-Align-Left"), Command = MarkDownTable.AlignLeft });
                tableMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-table-Align-Center"), Command = MarkDownTable.AlignCenter });
                tableMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-table-Align-Right"), Command = MarkDownTable.AlignRight });
                tableMenu.Items.Add(new Separator());

                tableMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-table-Remove-Column"), Command = MarkDownTable.DeleteColumn });
                tableMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-table-Remove-Row"), Command = MarkDownTable.DeleteRow });
                tableMenu.Items.Add(new Separator());

                tableMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-table-Insert-column-on-the-left"), Command = MarkDownTable.InsertColumnLeft });
                tableMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-table-Insert-column-on-the-right"), Command = MarkDownTable.InsertColumnRight });
                tableMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-table-Insert-row-above"), Command = MarkDownTable.InsertRowAbove });
                tableMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-table-Insert-row-below"), Command = MarkDownTable.InsertRowBelow });

                contextMenu.Items.Add(tableMenu);
                contextMenu.Items.Add(new Separator());
            }

            contextMenu.Items.Add(new MenuItem() { Header = TranslationProvider.Translate("editor-menu-select-all"), Command = ApplicationCommands.SelectAll, InputGestureText = "Ctrl+A" });

            this.ContextMenu = contextMenu;
        }

        private static MenuItem SpellSuggestMenuItem(string header, TextSegment segment)
        {
            // The tuple carries the replacement word and the misspelled segment, and
            // ExecuteSpellCheckReplace unpacks them in that order.
            return new MenuItem {
                Header = header,
                FontWeight = FontWeights.Bold,
                Command = CorrectSpellingErrorCommand,
                CommandParameter = new Tuple<string, TextSegment>(header, segment)
            };
        }

        private void SpellCheckSuggestions(ContextMenu contextMenu)
        {
            // Without a spell check provider no suggestions are added.
            if (spellCheckProvider != null) {
                int offset;
                // A keyboard-opened menu uses the selection start and consumes the Apps flag.
                // Otherwise, a mouse position outside the text ends the method with no
                // suggestions.
                if (_appsKeyDown || IsAlternateAppsKeyShortcut()) {
                    _appsKeyDown = false;
                    offset = SelectionStart;
                }
                else {
                    var _pos = GetPositionFromPoint(Mouse.GetPosition(this));
                    if (_pos == null) {
                        return;
                    }
                    offset = Document.GetOffset(_pos.Value.Line, _pos.Value.Column);
                }

                // The first error whose range contains the offset, both ends included, is used. An
                // error spanning 10 to 15 matches offsets 10 through 15.
                var errorSegment =
                    SpellCheckProvider.GetSpellCheckErrors()
                        .FirstOrDefault(segment => segment.StartOffset <= offset && !(segment.EndOffset < offset));
                if (errorSegment == null) {
                    return;
                }

                var line = Document.GetLineByOffset(offset);

                // An offset at the very start or end of its line yields no suggestions, even
                // inside an error.
                if (offset == line.Offset || offset == line.EndOffset) {
                    return;
                }

                var text = Document.GetText(errorSegment);

                // Adds one bold item per suggestion, then an add-to-dictionary item and a
                // separator. These come before the URL and edit entries.
                foreach (var suggestion in SpellCheckProvider.GetSpellCheckSuggestions(text)) {
                    contextMenu.Items.Add(SpellSuggestMenuItem(suggestion, errorSegment));
                }

                contextMenu.Items.Add(new MenuItem() {
                    Header = TranslationProvider.Translate("editor-menu-add-to-dictionary"),
                    Command = IgnoreSpellingErrorCommand,
                    CommandParameter = text
                });

                contextMenu.Items.Add(new Separator());
            }
        }

        public void insertSnippet(string snippetString)
        {
            // The completion handler is attached before insertion, so it can append a footnote
            // definition when the inserted snippet is a footnote.
            Snippet snippet = SnippetManager.BuildSnippet(snippetString);
            snippet.InsertionCompleted += Snippet_InsertionCompleted;
            snippet.Insert(TextArea);
        }

        private string getCurrentFootNoteName()
        {
            // Scans back from the caret to just after the nearest '^' and forward to the next ']'
            // or the document end; a caret inside "[^note1]" yields "note1". A span of 30 or more
            // characters, or one with a line break, gives an empty string. Any ^, [ or ] left at
            // either end is trimmed.
            int start = CaretOffset;
            int end = CaretOffset;
            while (start > 0) {
                if (Document.GetCharAt(start - 1) == '^') {
                    break;
                }
                start--;
            }
            while (end < Document.TextLength) {
                if (Document.GetCharAt(end) == ']') {
                    break;
                }
                end++;
            }
            var name = Document.GetText(start, end - start);
            if (name.Length < 30 && !name.Contains("\n")) {
                return name.Trim(new char[] {'^', '[', ']'});
            }
            return "";
        }

        private void Snippet_InsertionCompleted(object sender, EventArgs e)
        {
            // For a footnote snippet, appends an empty "[^name]:" definition line at the end of
            // the document, then moves the caret and the view there.
            if (BaseSnippetCommand.isFootNoteSnippet((Snippet) sender)) {
                string footNote = string.Format("\n[^{0}]:{1}", getCurrentFootNoteName(), "");
                Document.Insert(Document.TextLength, footNote);
                this.CaretOffset = Document.TextLength;
                var loc = Document.GetLocation(Document.TextLength);
                this.ScrollTo(loc.Line, loc.Column);
            }
        }

        private void Execute(Action action)
        {
            // The Action form always reports success to the Func form. When the editor is
            // read-only, both only beep.
            Execute(() => { action.Invoke(); return true; });
        }

        private bool Execute(Func<bool> action)
        {
            if (IsReadOnly) {
                // Returns whatever ErrorBeep returns, without running the action.
                return EditorUtilities.ErrorBeep();
            }
            return action.Invoke();
        }

        private void CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void FormatTextHandler(Func<string, string> converter, bool? forceAllText)
        {
            // Works on the selection, or on the whole document when nothing is selected or
            // forceAllText is true; null counts as false. The result is written back only if it
            // differs ordinally, so a conversion that changes nothing makes no edit.
            bool hasSelection = !string.IsNullOrEmpty(SelectedText) && !(forceAllText ?? false);

            string text = hasSelection ? SelectedText : Document.Text;

            string converted = converter(text);
            if (string.CompareOrdinal(converted, text) != 0) {
                if (hasSelection) {
                    SelectedText = converted;
                }
                else {
                    Document.Text = converted;
                }
            }
        }

        private void ExecuteFormatText(object sender, ExecutedRoutedEventArgs ea)
        {
        }

        private void ExecuteFormatTextWithLinkReferences(object sender, ExecutedRoutedEventArgs ea)
        {
        }

        private void ExecuteUnformatText(object sender, ExecutedRoutedEventArgs ea)
        {
        }

        ///////////////////////////////////////////////////////////////
        // Public API
        //////////////////////////////////////////////////////////////

        public void ReplaceSelection(string s)
        {
            // Goes through the text area's current selection, without the read-only guard that
            // Execute applies.
            TextArea.Selection.ReplaceSelectionWithText( s);
        }

        public void Bold()
        {
            // Bold, Italic and Code pass their marker (**, * and `) to
            // EditorUtilities.AddRemoveText under Execute's read-only check.
            Execute(() => {
                EditorUtilities.AddRemoveText(this, "**", true);
            });
        }

        public void Italic()
        {
            Execute(() => {
                EditorUtilities.AddRemoveText(this, "*", true);
            });
        }

        public void Code()
        {
            Execute(() => {
                EditorUtilities.AddRemoveText(this, "`", true);
            });
        }

        public void insertFootNote(string name, string text, string oldName)
        {
            // With no old name, a new footnote is made: "[^name]" at the caret, then
            // "\n[^name]:text" at the document end. Example: name "a" and text "x" give "[^a]" and
            // a final line "[^a]:x". The end is read after the first insert, so the definition
            // always comes last. With an old name, the old name, new name and text go to
            // EditorUtilities.updateFootNote.
            if (String.IsNullOrEmpty(oldName)) {
                string footNoteRef = string.Format("[^{0}]", name);
                Document.Insert(TextArea.Caret.Offset, footNoteRef);
                string footNote = string.Format("\n[^{0}]:{1}", name, text);
                Document.Insert(Document.TextLength, footNote);
                return;
            }
            EditorUtilities.updateFootNote(this, oldName, name, text);
            return;
        }

        private void ExecuteConvertToList(object sender, ExecutedRoutedEventArgs ea)
        {
            // List conversion and block quote check IsReadOnly themselves and skip silently,
            // without the beep that Execute gives.
            if (!IsReadOnly) {
                EditorUtilities.ConvertSelectionToList(this);
            }
        }

        private void ExecuteCopyHtml(object sender, ExecutedRoutedEventArgs ea)
        {
            string selectedText = this.SelectedText;

            // Converts only the selected text, which is empty when nothing is selected. Any
            // exception from conversion or from the clipboard is caught, and nothing is reported.
            if (this.Converter != null) {
                try {
                    OffsetsMappingManager outMapper = new OffsetsMappingManager();
                    string result = this.Converter.convert(selectedText, MarkdownConversionOptions.None, ref outMapper, true);
                    Clipboard.SetText(result);
                }
                catch (Exception) {
                }
            }
        }

        private void ExecuteInsertBlockQuote(object sender, ExecutedRoutedEventArgs ea)
        {
            if (!IsReadOnly) {
                EditorUtilities.InsertBlockQuote(this);
            }
        }

        private void ExecuteBold(object sender, ExecutedRoutedEventArgs ea)
        {
            Bold();
        }

        private void ExecuteItalic(object sender, ExecutedRoutedEventArgs ea)
        {
            Italic();
        }

        private void ExecuteCode(object sender, ExecutedRoutedEventArgs ea)
        {
            Code();
        }

        private void PasteSpecial()
        {
            Execute(() => {
                // The flag is raised only around this Paste call, which runs OnPaste during the
                // call, so ordinary pastes never clean characters.
                _removeSpecialCharacters = true;
                Paste();
                _removeSpecialCharacters = false;
            });
        }

        private void AllowImagePaste()
        {
            // Wraps the default paste binding. CanExecute requires a document and a caret position
            // where insertion is allowed. When the clipboard holds an image, the paste is marked
            // handled. When it holds text, the handler removes itself, executes the command again
            // and re-adds itself in finally, so that inner run does not re-enter it.
            var cmd = TextArea.DefaultInputHandler.Editing.CommandBindings
                .FirstOrDefault(cb => cb.Command == ApplicationCommands.Paste);

            if (cmd == null) {
                return;
            }

            CanExecuteRoutedEventHandler canExecute = (sender, args) => {
                args.CanExecute = TextArea != null && TextArea.Document != null &&
                                  TextArea.ReadOnlySectionProvider.CanInsert(TextArea.Caret.Offset);
            };

            ExecutedRoutedEventHandler execute = null;
            execute = (sender, args) => {
                if (Clipboard.ContainsImage()) {
                    args.Handled = true;
                }
                else if (Clipboard.ContainsText()) {
                    try {
                        cmd.PreviewExecuted -= execute;
                        cmd.Command.Execute(args.Parameter);
                    }
                    finally {
                        cmd.PreviewExecuted += execute;
                    }
                }
            };

            cmd.CanExecute += canExecute;
            cmd.PreviewExecuted += execute;
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs pasteEventArgs)
        {
            try {
                // Asks for Unicode text with conversion allowed; a paste with no text form leaves
                // here untouched.
                var source = pasteEventArgs.SourceDataObject.GetData(DataFormats.UnicodeText, true) as string;
                if (source == null) {
                    return;
                }
                // The raw text is reported to the file manager before any cleaning.
                SdApp.GetInstance().FileMngr.OnPaste(source);
                // The flag is set by PasteSpecial for its own paste only.
                string cleaned = _removeSpecialCharacters ? source.ReplaceSmartChars() : source;
                if (source == cleaned) {
                    return;
                }
                // The cleaned text is put on the clipboard, the original paste is cancelled (only
                // once the clipboard took the text, so a failure leaves the paste as copied), and
                // the paste runs again. The second run sees source == cleaned and returns early,
                // so there is no loop. This does overwrite the user's clipboard with the cleaned
                // text.
                Clipboard.SetDataObject(cleaned);
                pasteEventArgs.CancelCommand();
                this.Focus();
                this.Paste();
            }
            catch (Exception) {
            }
        }

        public void ResetScrollPosition()
        {
            // Typewriter mode leaves the scroll position untouched; otherwise the view returns to
            // the top.
            if (!App.UserSettings.TypewriterMode) {
                TextArea.TextView.ScrollToTop();
            }
        }

        public void EnsureCaretAndScrollPosition()
        {
            // the delay is needed because the first time this is called the UI element hasn't been created yet
            if (App.UserSettings.TypewriterMode) {
                // The continuation runs on a thread-pool thread, so centring the caret is sent
                // back through the editor's dispatcher at Background priority.
                Task.Delay(100).ContinueWith(t => {
                    this.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => {
                        TextArea.Caret.CenterCaret();
                    }));
                });
            }
            else {
                // Outside typewriter mode, the caret is only scrolled into view, with 62 passed to
                // EnsureVisible.
                TextArea.Caret.EnsureVisible(62);
            }
        }

        private void dropPath(string droppedPath)
        {
            // Images are inserted at the caret as a reference on its own line, with backslashes
            // turned into slashes; a reference "img\a.png" becomes "\nimg/a.png\n". Markdown files
            // are handled the same way unless Ctrl is held, in which case they open instead. Any
            // other file opens. An empty reference inserts nothing, and extensions match
            // regardless of case.
            if (FileManager.imageExtensions.Any(ext => droppedPath.EndsWith(ext, StringComparison.OrdinalIgnoreCase))) {
                var reference = SdApp.GetInstance().FileMngr.TranscludePath(droppedPath);
                if (reference != string.Empty) {
                    this.Document.Insert(TextArea.Caret.Offset, string.Format("\n{0}\n", reference.Replace("\\", "/")));
                }
            }
            else if (FileManager.mdExtensions.Any(ext => droppedPath.EndsWith(ext, StringComparison.OrdinalIgnoreCase))) {
                // The modifiers must equal Control exactly, so Ctrl+Shift falls through to the
                // reference insertion.
                if (Keyboard.Modifiers == ModifierKeys.Control) {
                    SdApp.GetInstance().FileMngr.openIndependentFile(droppedPath);
                }
                else {
                    var reference = SdApp.GetInstance().FileMngr.TranscludePath(droppedPath);
                    if (reference != string.Empty) {
                        this.Document.Insert(TextArea.Caret.Offset, string.Format("\n{0}\n", reference.Replace("\\", "/")));
                    }
                }
            }
            else {
                SdApp.GetInstance().FileMngr.openIndependentFile(droppedPath);
            }
        }

        protected override void OnDrop(DragEventArgs e)
        {
        }

        private void ExecuteOpenUrl(object sender, ExecutedRoutedEventArgs ea)
        {
            string uriString = (string) ea.Parameter;

            if (uriString.StartsWith("www.", StringComparison.Ordinal)) {
                uriString = "http://" + uriString;
            }

            if (Uri.IsWellFormedUriString(uriString, UriKind.Absolute)) {
                var uri = new Uri(uriString);
                RequestNavigateEventArgs navEvent = new RequestNavigateEventArgs(uri, "link");
                navEvent.RoutedEvent = Hyperlink.RequestNavigateEvent;

                // This event is raised to allow other code in the application
                // to handle the navigation.
                var source = ea.Source as FrameworkElement;
                if (source != null)
                    source.RaiseEvent(navEvent);

                // If the event was not handled, default to opening in the external browser.
                if (!navEvent.Handled) {
                    try {
                        Process.Start(uri.ToString());
                    }
                    catch {
                    }
                }
            }
        }

        private void ExecuteSpellCheckReplace(object sender, ExecutedRoutedEventArgs ea)
        {
            // Unpacks the tuple built by SpellSuggestMenuItem and replaces the segment, at the
            // offsets captured when the menu was built, with the chosen word.
            var parameter = (Tuple<string, TextSegment>) ea.Parameter;
            var replacement = parameter.Item1;
            var segment = parameter.Item2;
            Document.Replace(segment, replacement);
        }

        private void ExecuteAddToDictionary(object sender, ExecutedRoutedEventArgs ea)
        {
            // The word comes from the add-to-dictionary item's parameter. After adding it, the
            // provider's Enabled flag is switched off and on again.
            var text = (string) ea.Parameter;
            this.SpellCheckProvider.Add(text);
            spellCheckProvider.Enabled = false;
            spellCheckProvider.Enabled = true;
            // The view is redrawn with the new dictionary word; the text and its undo history
            // stay as they were.
            forceEditorUpdate();
        }

        private void HandleEditorPreviewMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // Consumes a pending previewingDoubleClick flag once and returns; the mouse event is
            // never marked handled here.
            if (previewingDoubleClick) {
                previewingDoubleClick = false;
                return;
            }
        }

        private void removeLeadingSharps()
        {
            // Removes, one character at a time, each '#' and space from the start of the caret's
            // line. It stops at the first other character or at the document end, and a newline
            // stops it, so only this line changes: "## Title" becomes "Title" and "#tag" becomes
            // "tag".
            DocumentLine docLine = this.Document.GetLineByOffset(this.CaretOffset);

            if (docLine != null) {
                var startOffset = docLine.Offset;
                while (startOffset < this.Document.TextLength) {
                    var str = Document.GetText(startOffset, 1);
                    if (!(str == "#" || str == " ")) {
                        break;
                    }
                    Document.Remove(startOffset, 1);
                }
            }
        }

        public void InsertHeader(int num)
        {
            // Existing header marks are stripped first, then num hashes and a space go in at the
            // line start, so num 3 on "# Intro" gives "### Intro". The removal happens at the line
            // start, so docLine.Offset still points there. num 0 inserts a single space, and a
            // negative num throws from the String constructor.
            DocumentLine docLine = this.Document.GetLineByOffset(this.CaretOffset);
            if (docLine != null) {
                removeLeadingSharps();
                string heading = new String('#', num) + " ";
                this.Document.Insert(docLine.Offset, heading);
            }
        }

        public void ToggleQuote()
        {
            DocumentLine docLine = this.Document.GetLineByOffset(this.CaretOffset);
            if (docLine != null) {
                if (docLine.Length > 0 && Document.GetText(docLine.Offset, 1) == ">") {
                    // When removing a quote, "> " is removed as two characters, and a ">" not
                    // followed by a space as one.
                    if (docLine.Length > 1 && Document.GetText(docLine.Offset + 1, 1) == " ") {
                        Document.Remove(docLine.Offset, 2);
                    }
                    else {
                        Document.Remove(docLine.Offset, 1);
                    }
                }
                else {
                    // Unquoted lines get "> " prepended: "text" becomes "> text", and running the
                    // command again restores "text".
                    Document.Insert(docLine.Offset, "> ");
                }
            }
        }

        /// <summary>
        /// A file dragged from outside is judged by its first path only, and the current file
        /// itself is refused. An accepted type shows a link effect with an insert adorner while the
        /// caret follows the pointer, and the method returns there. A FileItem gets the same
        /// treatment unless it is the current file. A drag from the same context as the source
        /// shows a move effect.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            FileItem fileItem = dropInfo.Data as FileItem;
            System.Windows.IDataObject dataObjectItem = dropInfo.Data as System.Windows.IDataObject;
            if (dataObjectItem != null && dataObjectItem.GetDataPresent(System.Windows.DataFormats.FileDrop)) {
                // Only the first of several dropped files is considered.
                string path = ((string[]) dataObjectItem.GetData(System.Windows.DataFormats.FileDrop))[0];

                if (path == FileName) {
                    dropInfo.Effects = DragDropEffects.None;
                }
                else if (SdApp.GetInstance().FileMngr.IsAcceptedDropType(path)) {
                    {
                        dropInfo.Effects = DragDropEffects.Link;
                        dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                        dropInfo.DestinationText = TranslationProvider.Translate("drop-content-block");
                        this.TextArea.UpdateCaretPositionWhileDragOver(dropInfo.DropPosition);
                        this.Focus();
                        dropInfo.NotHandled = false;
                        return;
                    }
                }
            }

            if (fileItem != null) {
                if (FileName != fileItem.FilePath) {
                    dropInfo.Effects = DragDropEffects.Link;
                    dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                    dropInfo.DestinationText = TranslationProvider.Translate("drop-content-block");
                    this.TextArea.UpdateCaretPositionWhileDragOver(dropInfo.DropPosition);
                    this.Focus();
                    dropInfo.NotHandled = true;
                }
                else {
                    dropInfo.Effects = DragDropEffects.None;
                }
            }
            else if (dropInfo.IsSameDragDropContextAsSource) {
                dropInfo.Effects = DragDropEffects.Move;
                this.TextArea.UpdateCaretPositionWhileDragOver(dropInfo.DropPosition);
                dropInfo.NotHandled = true;
            }
        }

        //This is the method that handles the drop.
        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            // The two checks run independently, and each passes its path to dropPath. Only the
            // first file of an outside drop is used.
            FileItem fileItem = dropInfo.Data as FileItem;
            System.Windows.IDataObject dataObjectItem = dropInfo.Data as System.Windows.IDataObject;

            if (dataObjectItem != null && dataObjectItem.GetDataPresent(System.Windows.DataFormats.FileDrop)) {
                string path = ((string[]) dataObjectItem.GetData(System.Windows.DataFormats.FileDrop))[0];
                dropPath(path);
            }
            if (fileItem != null) {
                dropPath(fileItem.FilePath);
            }
        }
    }
}
