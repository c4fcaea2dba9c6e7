/*
 * Declares the window's routed commands as public static fields. Each field is its own
 * RoutedCommand instance, created once when MainWindow's static fields are initialized and shared
 * by every MainWindow. The fields carry only identity: they have no handlers, no execute logic and
 * no names or gestures passed in. WPF routes each command's CanExecute and Executed events from
 * the command target up the element tree until a CommandBinding for that exact instance handles
 * them. A command with no such binding reports that it cannot execute, so buttons and menu items
 * bound to it are disabled. Because the fields are public and static, XAML can reach them through
 * x:Static and code can reach them through the type name.
 */
using System.Windows.Markup;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.Net.Http;
using System.Windows.Threading;

using System.Net.Http.Headers;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;


using Microsoft.Win32;

using talnelor.StyleCheck;

using CefSharp;
using CefSharp.Wpf;
using System.Windows.Forms;

using static talnelor.Settings;
using HtmlAgilityPack;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Timers;
using FontFamily = System.Windows.Media.FontFamily;
using ListView = System.Windows.Controls.ListView;

namespace talnelor
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Every field here is public, static and not readonly. Routing matches commands by object
        /// identity, not by field name, so assigning a new RoutedCommand to a field after bindings
        /// exist would leave those bindings and any XAML references tied to the old instance.
        /// </summary>
        public static RoutedCommand CloseOnceNonSupportedLanguageNotificationCommand = new RoutedCommand();
        public static RoutedCommand CloseForeverNonSupportedLanguageNotificationCommand = new RoutedCommand();
        /// <summary>
        /// The parameterless constructor leaves InputGestures empty, so a keyboard shortcut for any
        /// of these must be supplied through an InputBinding or by adding a gesture to the
        /// command's InputGestures collection.
        /// </summary>
        public static RoutedCommand ToggleLibraryCommand = new RoutedCommand();
        public static RoutedCommand RefreshPdfPreviewCommand = new RoutedCommand();
        /// <summary>
        /// Each word class gets its own highlight command rather than one command with a parameter.
        /// That way each can have a separate CommandBinding with its own CanExecute answer.
        /// </summary>
        public static RoutedCommand HighlightVerbsCommand = new RoutedCommand();
        public static RoutedCommand HighlightConjunctionsCommand = new RoutedCommand();
        public static RoutedCommand HighlightAdjectivesCommand = new RoutedCommand();
        public static RoutedCommand HighlightAdverbsCommand = new RoutedCommand();
        public static RoutedCommand HighlightNounsCommand = new RoutedCommand();
        public static RoutedCommand UseSyntaxControlCommand = new RoutedCommand();
        /// <summary>
        /// The style-check language is chosen by which of these four instances is raised. No
        /// language value travels with the command itself.
        /// </summary>
        public static RoutedCommand StyleCheckLanguageAutoCommand = new RoutedCommand();
        public static RoutedCommand StyleCheckLanguageGermanCommand = new RoutedCommand();
        public static RoutedCommand StyleCheckLanguageEnglishCommand = new RoutedCommand();
        public static RoutedCommand StyleCheckLanguageFrenchCommand = new RoutedCommand();
        public static RoutedCommand HighlightClichesCommand = new RoutedCommand();
        public static RoutedCommand HighlightFillersCommand = new RoutedCommand();
        public static RoutedCommand HighlightRedundanciesCommand = new RoutedCommand();
        public static RoutedCommand HighlightCustomCommand = new RoutedCommand();
        public static RoutedCommand UseStyleCheckCommand = new RoutedCommand();
        public static RoutedCommand MoveLineUp = new RoutedCommand();
        public static RoutedCommand MoveLineDown = new RoutedCommand();
        public static RoutedCommand AddFileToLibraryCommand = new RoutedCommand();
        public static RoutedCommand AddParentFolderToLibraryCommand = new RoutedCommand();
        public static RoutedCommand WhiteListOutsideOfLibraryCommand = new RoutedCommand();
        public static RoutedCommand NoMoreSeeOutsideOfLibraryCommand = new RoutedCommand();
        public static RoutedCommand ShowDevTools = new RoutedCommand();
        public static RoutedCommand ShowPdfPreviewCommand = new RoutedCommand();
        /// <summary>
        /// These are new instances, not ApplicationCommands.Save, SelectAll, Find, Replace or the
        /// other built-ins. Bindings to the built-in commands therefore do not fire for these
        /// fields, and bindings to these fields do not fire for the built-ins.
        /// </summary>
        public static RoutedCommand SaveCommand = new RoutedCommand();
        public static RoutedCommand SaveAsCommand = new RoutedCommand();
        public static RoutedCommand NewFileCommand = new RoutedCommand();
        public static RoutedCommand OpenFileCommand = new RoutedCommand();
        public static RoutedCommand CloseFileCommand = new RoutedCommand();
        public static RoutedCommand PrintFileCommand = new RoutedCommand();
        public static RoutedCommand QuitCommand = new RoutedCommand();
        public static RoutedCommand ShowInExplorerCommand = new RoutedCommand();
        public static RoutedCommand HtmlExportCommand = new RoutedCommand();
        public static RoutedCommand PdfExportCommand = new RoutedCommand();
        public static RoutedCommand MarkdownExportCommand = new RoutedCommand();
        public static RoutedCommand DocxExportCommand = new RoutedCommand();
        public static RoutedCommand InstallTemplateCommand = new RoutedCommand();
        public static RoutedCommand WordImportCommand = new RoutedCommand();
        public static RoutedCommand CopyHtmlWithTemplateCommand = new RoutedCommand();
        public static RoutedCommand SelectAllCommand = new RoutedCommand();
        public static RoutedCommand SnippetsCommand = new RoutedCommand();
        public static RoutedCommand FormatHighlightCommand = new RoutedCommand();
        public static RoutedCommand FormatBodyTextCommand = new RoutedCommand();
        public static RoutedCommand FormatStrongEmphasisCommand = new RoutedCommand();
        public static RoutedCommand FormatOrderedListCommand = new RoutedCommand();
        public static RoutedCommand FormatUnorderedListCommand = new RoutedCommand();
        public static RoutedCommand FormatTaskListCommand = new RoutedCommand();
        public static RoutedCommand InsertFootnoteReferenceCommand = new RoutedCommand();
        public static RoutedCommand InsertSeparatorCommand = new RoutedCommand();
        public static RoutedCommand ToggleTaskCompletionCommand = new RoutedCommand();
        public static RoutedCommand ToggleStrongEmphasisCommand = new RoutedCommand();
        /// <summary>
        /// Each header level from 1 to 6 has a separate instance. A handler shared among them must
        /// compare ExecutedRoutedEventArgs.Command against these fields to learn which level was
        /// requested.
        /// </summary>
        public static RoutedCommand SetHeader1Command = new RoutedCommand();
        public static RoutedCommand SetHeader2Command = new RoutedCommand();
        public static RoutedCommand SetHeader3Command = new RoutedCommand();
        public static RoutedCommand SetHeader4Command = new RoutedCommand();
        public static RoutedCommand SetHeader5Command = new RoutedCommand();
        public static RoutedCommand SetHeader6Command = new RoutedCommand();
        public static RoutedCommand SetBlockQuoteCommand = new RoutedCommand();
        public static RoutedCommand InsertTableCommand = new RoutedCommand();
        public static RoutedCommand InsertTocCommand = new RoutedCommand();
        public static RoutedCommand InsertLinkCommand = new RoutedCommand();
        public static RoutedCommand InsertFootnoteCommand = new RoutedCommand();
        public static RoutedCommand ToggleFullScreenCommand = new RoutedCommand();
        public static RoutedCommand ToggleSidebarCommand = new RoutedCommand();
        public static RoutedCommand ToggleSidePreviewCommand = new RoutedCommand();
        /// <summary>
        /// The Toggle commands flip a state, while the SetFocusMode commands below each name a
        /// target mode directly. One handler can serve both kinds only if it checks which instance
        /// arrived.
        /// </summary>
        public static RoutedCommand ToggleDarkMode = new RoutedCommand();
        public static RoutedCommand ToggleTypeWriterMode = new RoutedCommand();
        public static RoutedCommand ToggleFocusMode = new RoutedCommand();
        /// <summary>
        /// These three instances express a single three-way choice, following the same pattern as
        /// the style-check language commands.
        /// </summary>
        public static RoutedCommand SetFocusModeNone = new RoutedCommand();
        public static RoutedCommand SetFocusModeSentence = new RoutedCommand();
        public static RoutedCommand SetFocusModeParagraph = new RoutedCommand();
        public static RoutedCommand ToggleAutoHeaders = new RoutedCommand();
        public static RoutedCommand ResetViewDefaults = new RoutedCommand();
        /// <summary>
        /// Increase, decrease and default font size are three distinct commands. A single binding
        /// cannot cover all three unless it inspects the command instance.
        /// </summary>
        public static RoutedCommand IncreaseFontSizeCommand = new RoutedCommand();
        public static RoutedCommand DecreaseFontSizeCommand = new RoutedCommand();
        public static RoutedCommand DefaultFontSizeCommand = new RoutedCommand();
        public static RoutedCommand LineLengthCommand = new RoutedCommand();
        public static RoutedCommand FindCommand = new RoutedCommand();
        public static RoutedCommand ReplaceCommand = new RoutedCommand();
        public static RoutedCommand FindNextCommand = new RoutedCommand();
        public static RoutedCommand FindPreviousCommand = new RoutedCommand();
        public static RoutedCommand ReplaceOneCommand = new RoutedCommand();
        public static RoutedCommand ReplaceAllCommand = new RoutedCommand();
        /// <summary>
        /// Unlike most fields here, the statistics commands begin with a lowercase letter. x:Static
        /// references in XAML are case-sensitive, so they must spell these names exactly as
        /// declared.
        /// </summary>
        public static RoutedCommand statsCharsCommand = new RoutedCommand();
        public static RoutedCommand statsWordsCommand = new RoutedCommand();
        public static RoutedCommand statsSentencesCommand = new RoutedCommand();
        public static RoutedCommand statsReadingTimeCommand = new RoutedCommand();
        public static RoutedCommand toggleStatsVisibilityCommand = new RoutedCommand();
        public static RoutedCommand statsOffCommand = new RoutedCommand();
        public static RoutedCommand toggleShowHiddenCharsCommand = new RoutedCommand();
        public static RoutedCommand statsGoalsCommand = new RoutedCommand();
        public static RoutedCommand TranscludeMarkdownFileCommand = new RoutedCommand();
        public static RoutedCommand TranscludeImageFileCommand = new RoutedCommand();
        public static RoutedCommand TranscludeCsvFileCommand = new RoutedCommand();
        /// <summary>
        /// The help, social, about, beta, preferences and register commands also use lowercase
        /// names, so the same exact-spelling rule applies to references to them.
        /// </summary>
        public static RoutedCommand helpCommand = new RoutedCommand();
        public static RoutedCommand whatsNewCommand = new RoutedCommand();
        public static RoutedCommand twitterCommand = new RoutedCommand();
        public static RoutedCommand newsletterCommand = new RoutedCommand();
        public static RoutedCommand onlineSupportCommand = new RoutedCommand();
        public static RoutedCommand aboutCommand = new RoutedCommand();
        public static RoutedCommand toggleBetaCommand = new RoutedCommand();
        public static RoutedCommand preferencesCommand = new RoutedCommand();
        public static RoutedCommand registerCommand = new RoutedCommand();
    }
}
