/*
 * Builds the main window's controls in code and wires their events; the search row, library column
 * and preview column start collapsed at zero size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using talnelor.templates;
using System.Windows.Shapes;
using MahApps.Metro.Controls;

namespace talnelor
{
    public partial class MainWindow : MetroWindow
    {
        public void InitializeComponent()
        {
            Closing += MetroWindow_Closing;
            PreviewMouseMove += MenuBarGrid_MouseEnter;
            PreviewMouseWheel += MetroWindow_PreviewMouseWheel;
            MouseDown += MetroWindow_MouseDown;
            Loaded += MetroWindow_Loaded;
            MouseDoubleClick += MetroWindow_MouseDoubleClick;
            StateChanged += MetroWindow_StateChanged;

            // Flyouts
            Flyouts = new FlyoutsControl();

            bottomFlyout = new Flyout { Position = Position.Bottom };
            bottomFlyout.ClosingFinished += BottomFlyout_ClosingFinished;
            var bottomFlyoutPanel = new StackPanel();
            bottomFlyout.Content = bottomFlyoutPanel;

            recursionLabel = new Label { Visibility = Visibility.Collapsed };
            bottomFlyoutPanel.Children.Add(recursionLabel);

            nonSupportedSyntaxControlLanguageGrid = new Grid { Visibility = Visibility.Collapsed };
            nonsupportedLanguageStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
            nonSupportedLanguageLabel = new Label { Content = "Syntax control is not available for this language." };
            nonsupportedLanguageStackPanel.Children.Add(nonSupportedLanguageLabel);
            var nonSupportedLanguageMenu = new Menu();
            nonSupportedLanguageCloseOnceMenuItem = new MenuItem { Header = "Close" };
            nonSupportedLanguageMenu.Items.Add(nonSupportedLanguageCloseOnceMenuItem);
            nonSupportedLanguageCloseForeverMenuItem = new MenuItem { Header = "Don't show again" };
            nonSupportedLanguageMenu.Items.Add(nonSupportedLanguageCloseForeverMenuItem);
            nonsupportedLanguageStackPanel.Children.Add(nonSupportedLanguageMenu);
            nonSupportedSyntaxControlLanguageGrid.Children.Add(nonsupportedLanguageStackPanel);
            bottomFlyoutPanel.Children.Add(nonSupportedSyntaxControlLanguageGrid);

            outsideLibraryGrid = new Grid { Visibility = Visibility.Collapsed };
            outsideLibraryStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
            var outsideLibraryMenu = new Menu();
            addFileToLibraryMenuItem = new MenuItem { Header = "Add file to library" };
            outsideLibraryMenu.Items.Add(addFileToLibraryMenuItem);
            addParentFolderToLibraryMenuItem = new MenuItem { Header = "Add parent folder to library" };
            outsideLibraryMenu.Items.Add(addParentFolderToLibraryMenuItem);
            whiteListOutsideLibraryMenuItem = new MenuItem { Header = "Always allow this file" };
            outsideLibraryMenu.Items.Add(whiteListOutsideLibraryMenuItem);
            noMoreShowoutsideOfLibraryMenuItem = new MenuItem { Header = "Don't show again" };
            outsideLibraryMenu.Items.Add(noMoreShowoutsideOfLibraryMenuItem);
            outsideLibraryStackPanel.Children.Add(outsideLibraryMenu);
            outsideLibraryGrid.Children.Add(outsideLibraryStackPanel);
            bottomFlyoutPanel.Children.Add(outsideLibraryGrid);

            Flyouts.Items.Add(bottomFlyout);

            topFlyout = new Flyout { Position = Position.Top };
            topFlyout.ClosingFinished += TopFlyout_ClosingFinished;
            Flyouts.Items.Add(topFlyout);

            // Window rows
            var rootGrid = new Grid();
            rootGrid.SetResourceReference(Panel.BackgroundProperty, "TitleBarBackgroundBrush");
            titleBarRow = new RowDefinition { Height = GridLength.Auto };
            menuBarRow = new RowDefinition { Height = GridLength.Auto };
            searchBarRow = new RowDefinition { Height = new GridLength(0) };
            menuSeparatorRow = new RowDefinition { Height = GridLength.Auto };
            rootGrid.RowDefinitions.Add(titleBarRow);
            rootGrid.RowDefinitions.Add(menuBarRow);
            rootGrid.RowDefinitions.Add(searchBarRow);
            rootGrid.RowDefinitions.Add(menuSeparatorRow);
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            // Title bar
            titleBarInnerGrid = new Grid();
            Grid.SetRow(titleBarInnerGrid, 0);
            var titleBarPanel = new DockPanel();
            toggleLibraryButton = new Button();
            var libraryButtonGrid = new Grid();
            collapseLibraryButtonPath = new Path();
            libraryButtonGrid.Children.Add(collapseLibraryButtonPath);
            expandLibraryButtonPath = new Path();
            libraryButtonGrid.Children.Add(expandLibraryButtonPath);
            toggleLibraryButton.Content = libraryButtonGrid;
            DockPanel.SetDock(toggleLibraryButton, Dock.Left);
            titleBarPanel.Children.Add(toggleLibraryButton);
            betaVersionButton = new Button { Content = "Beta" };
            betaVersionButton.Click += BetaVersionButton_Click;
            DockPanel.SetDock(betaVersionButton, Dock.Right);
            titleBarPanel.Children.Add(betaVersionButton);
            windowTitle = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            titleBarPanel.Children.Add(windowTitle);
            titleBarInnerGrid.Children.Add(titleBarPanel);
            rootGrid.Children.Add(titleBarInnerGrid);

            // Find and replace panel
            var searchGrid = new Grid();
            Grid.SetRow(searchGrid, 2);
            searchGrid.RowDefinitions.Add(new RowDefinition());
            replaceGridRow = new RowDefinition();
            searchGrid.RowDefinitions.Add(replaceGridRow);

            var findPanel = new StackPanel { Orientation = Orientation.Horizontal };
            Grid.SetRow(findPanel, 0);
            var searchModeMenu = new Menu();
            var searchModeMenuItem = new MenuItem();
            searchFindMenuItem = new MenuItem { Header = "Find" };
            searchModeMenuItem.Items.Add(searchFindMenuItem);
            searchReplaceMenuItem = new MenuItem { Header = "Replace" };
            searchModeMenuItem.Items.Add(searchReplaceMenuItem);
            searchModeMenu.Items.Add(searchModeMenuItem);
            findPanel.Children.Add(searchModeMenu);
            findTextBox = new TextBox { MinWidth = 200 };
            findTextBox.TextChanged += FindTextBox_TextChanged;
            findTextBox.KeyDown += FindTextBox_KeyDown;
            findPanel.Children.Add(findTextBox);
            findCountTextBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            findPanel.Children.Add(findCountTextBlock);
            findPrevButton = new Button { Content = "Previous" };
            findPanel.Children.Add(findPrevButton);
            findNextButton = new Button { Content = "Next" };
            findPanel.Children.Add(findNextButton);
            closeFindPanelButton = new Button { Content = "Close" };
            closeFindPanelButton.Click += CloseFindPanelButton_Click;
            findPanel.Children.Add(closeFindPanelButton);
            searchGrid.Children.Add(findPanel);

            var replacePanel = new StackPanel { Orientation = Orientation.Horizontal };
            Grid.SetRow(replacePanel, 1);
            replaceTextBox = new TextBox { MinWidth = 200 };
            replacePanel.Children.Add(replaceTextBox);
            replaceButton = new Button { Content = "Replace" };
            replacePanel.Children.Add(replaceButton);
            replaceAllButton = new Button { Content = "Replace All" };
            replacePanel.Children.Add(replaceAllButton);
            searchGrid.Children.Add(replacePanel);
            rootGrid.Children.Add(searchGrid);

            // Menu separator
            menuSeparatorGrid = new Grid();
            Grid.SetRow(menuSeparatorGrid, 3);
            rootGrid.Children.Add(menuSeparatorGrid);

            // Menu bar
            menuBarGrid = new Grid();
            menuBarGrid.SetResourceReference(Panel.BackgroundProperty, "MenuBarBackgroundBrush");
            Grid.SetRow(menuBarGrid, 1);
            menuBarGrid.MouseEnter += MenuBarGrid_MouseEnter;
            editorMenuGridColumn = new ColumnDefinition();
            previewMenuGridColumn = new ColumnDefinition();
            menuBarGrid.ColumnDefinitions.Add(editorMenuGridColumn);
            menuBarGrid.ColumnDefinitions.Add(previewMenuGridColumn);

            innerEditorMenuGrid = new Grid();
            innerEditorMenuGrid.SizeChanged += InnerEditorMenuGrid_SizeChanged;
            Grid.SetColumn(innerEditorMenuGrid, 0);
            mainMenu = new Menu();

            // File menu
            fileMenuItem = new MenuItem { Header = "_File" };
            fileNewMenuItem = new MenuItem { Header = "_New" };
            fileMenuItem.Items.Add(fileNewMenuItem);
            fileOpenMenuItem = new MenuItem { Header = "_Open" };
            fileMenuItem.Items.Add(fileOpenMenuItem);
            fileImportMenuItem = new MenuItem { Header = "_Import" };
            fileWordImportMenuItem = new MenuItem { Header = "Word" };
            fileImportMenuItem.Items.Add(fileWordImportMenuItem);
            fileMenuItem.Items.Add(fileImportMenuItem);
            fileSaveMenuItem = new MenuItem { Header = "_Save" };
            fileMenuItem.Items.Add(fileSaveMenuItem);
            fileSaveAsMenuItem = new MenuItem { Header = "Save _As" };
            fileMenuItem.Items.Add(fileSaveAsMenuItem);
            fileExportMenuItem = new MenuItem { Header = "_Export" };
            fileHtmlExportMenuItem = new MenuItem { Header = "HTML" };
            fileExportMenuItem.Items.Add(fileHtmlExportMenuItem);
            filePdfExportMenuItem = new MenuItem { Header = "PDF" };
            fileExportMenuItem.Items.Add(filePdfExportMenuItem);
            fileMarkdownExportMenuItem = new MenuItem { Header = "Markdown" };
            fileExportMenuItem.Items.Add(fileMarkdownExportMenuItem);
            fileDocxExportMenuItem = new MenuItem { Header = "Word" };
            fileExportMenuItem.Items.Add(fileDocxExportMenuItem);
            fileMenuItem.Items.Add(fileExportMenuItem);
            fileShowInExplorerMenuItem = new MenuItem { Header = "Show in Explorer" };
            fileMenuItem.Items.Add(fileShowInExplorerMenuItem);
            fileInstallTemplateMenuItem = new MenuItem { Header = "Install Template" };
            fileMenuItem.Items.Add(fileInstallTemplateMenuItem);
            filePrintMenuItem = new MenuItem { Header = "_Print" };
            fileMenuItem.Items.Add(filePrintMenuItem);
            filePreferencesMenuItem = new MenuItem { Header = "Preferences" };
            fileMenuItem.Items.Add(filePreferencesMenuItem);
            fileQuitMenuItem = new MenuItem { Header = "_Quit" };
            fileMenuItem.Items.Add(fileQuitMenuItem);
            mainMenu.Items.Add(fileMenuItem);

            // Edit menu
            editMenuItem = new MenuItem { Header = "_Edit" };
            editUndoMenuItem = new MenuItem { Header = "_Undo", Command = ApplicationCommands.Undo };
            editMenuItem.Items.Add(editUndoMenuItem);
            editRedoMenuItem = new MenuItem { Header = "_Redo", Command = ApplicationCommands.Redo };
            editMenuItem.Items.Add(editRedoMenuItem);
            editCutMenuItem = new MenuItem { Header = "Cu_t", Command = ApplicationCommands.Cut };
            editMenuItem.Items.Add(editCutMenuItem);
            editCopyMenuItem = new MenuItem { Header = "_Copy", Command = ApplicationCommands.Copy };
            editMenuItem.Items.Add(editCopyMenuItem);
            editCopyAsHtmlMenuItem = new MenuItem { Header = "Copy as HTML" };
            editMenuItem.Items.Add(editCopyAsHtmlMenuItem);
            editPasteMenuItem = new MenuItem { Header = "_Paste", Command = ApplicationCommands.Paste };
            editMenuItem.Items.Add(editPasteMenuItem);
            editDeleteMenuItem = new MenuItem { Header = "_Delete", Command = ApplicationCommands.Delete };
            editMenuItem.Items.Add(editDeleteMenuItem);
            editSelectAllMenuItem = new MenuItem { Header = "Select _All" };
            editMenuItem.Items.Add(editSelectAllMenuItem);
            editFindMenuItem = new MenuItem { Header = "_Find" };
            editMenuItem.Items.Add(editFindMenuItem);
            editFindAgainMenuItem = new MenuItem { Header = "Find Again" };
            editMenuItem.Items.Add(editFindAgainMenuItem);
            editFindReplaceMenuItem = new MenuItem { Header = "Find and Replace" };
            editMenuItem.Items.Add(editFindReplaceMenuItem);
            editReplaceAllMenuItem = new MenuItem { Header = "Replace All" };
            editMenuItem.Items.Add(editReplaceAllMenuItem);
            editSnippetsMenuItem = new MenuItem { Header = "Snippets" };
            editMenuItem.Items.Add(editSnippetsMenuItem);
            mainMenu.Items.Add(editMenuItem);

            // Format menu
            formatMenuItem = new MenuItem { Header = "F_ormat" };
            headingMenuItem = new MenuItem { Header = "Heading" };
            formatHeading1MenuItem = new MenuItem { Header = "Heading 1" };
            headingMenuItem.Items.Add(formatHeading1MenuItem);
            formatHeading2MenuItem = new MenuItem { Header = "Heading 2" };
            headingMenuItem.Items.Add(formatHeading2MenuItem);
            formatHeading3MenuItem = new MenuItem { Header = "Heading 3" };
            headingMenuItem.Items.Add(formatHeading3MenuItem);
            formatHeading4MenuItem = new MenuItem { Header = "Heading 4" };
            headingMenuItem.Items.Add(formatHeading4MenuItem);
            formatHeading5MenuItem = new MenuItem { Header = "Heading 5" };
            headingMenuItem.Items.Add(formatHeading5MenuItem);
            formatHeading6MenuItem = new MenuItem { Header = "Heading 6" };
            headingMenuItem.Items.Add(formatHeading6MenuItem);
            formatMenuItem.Items.Add(headingMenuItem);
            listMenuItem = new MenuItem { Header = "List" };
            formatUnorderedListMenuItem = new MenuItem { Header = "Unordered List" };
            listMenuItem.Items.Add(formatUnorderedListMenuItem);
            formatOrderedListMenuItem = new MenuItem { Header = "Ordered List" };
            listMenuItem.Items.Add(formatOrderedListMenuItem);
            formatTaskMenuItem = new MenuItem { Header = "Task" };
            listMenuItem.Items.Add(formatTaskMenuItem);
            formatToggleTaskMenuItem = new MenuItem { Header = "Toggle Task" };
            listMenuItem.Items.Add(formatToggleTaskMenuItem);
            formatMenuItem.Items.Add(listMenuItem);
            formatBlockquoteMenuItem = new MenuItem { Header = "Blockquote" };
            formatMenuItem.Items.Add(formatBlockquoteMenuItem);
            formatBodyText = new MenuItem { Header = "Body Text" };
            formatMenuItem.Items.Add(formatBodyText);
            formatEmphasisMenuItem = new MenuItem { Header = "Emphasis" };
            formatMenuItem.Items.Add(formatEmphasisMenuItem);
            formatStrongMenuItem = new MenuItem { Header = "Strong" };
            formatMenuItem.Items.Add(formatStrongMenuItem);
            formatStrongEmphasisMenuItem = new MenuItem { Header = "Strong Emphasis" };
            formatMenuItem.Items.Add(formatStrongEmphasisMenuItem);
            formatHighlightMenuItem = new MenuItem { Header = "Highlight" };
            formatMenuItem.Items.Add(formatHighlightMenuItem);
            formatAddLinkMenuItem = new MenuItem { Header = "Link" };
            formatMenuItem.Items.Add(formatAddLinkMenuItem);
            formatAddFootnoteMenuItem = new MenuItem { Header = "Footnote" };
            formatMenuItem.Items.Add(formatAddFootnoteMenuItem);
            embedMenuItem = new MenuItem { Header = "Embed" };
            embedImageMenuItem = new MenuItem { Header = "Image" };
            embedMenuItem.Items.Add(embedImageMenuItem);
            embedTextfileMenuItem = new MenuItem { Header = "Text File" };
            embedMenuItem.Items.Add(embedTextfileMenuItem);
            embedCsvMenuItem = new MenuItem { Header = "CSV" };
            embedMenuItem.Items.Add(embedCsvMenuItem);
            formatMenuItem.Items.Add(embedMenuItem);
            tableMenuItem = new MenuItem { Header = "Table" };
            formatAddTableMenuItem = new MenuItem { Header = "Add Table" };
            tableMenuItem.Items.Add(formatAddTableMenuItem);
            formatReformatTableMenuItem = new MenuItem { Header = "Reformat Table" };
            tableMenuItem.Items.Add(formatReformatTableMenuItem);
            formatTableAlignLeftMenuItem = new MenuItem { Header = "Align Left" };
            tableMenuItem.Items.Add(formatTableAlignLeftMenuItem);
            formatTableAlignCenterMenuItem = new MenuItem { Header = "Align Center" };
            tableMenuItem.Items.Add(formatTableAlignCenterMenuItem);
            formatTableAlignRightMenuItem = new MenuItem { Header = "Align Right" };
            tableMenuItem.Items.Add(formatTableAlignRightMenuItem);
            formatMenuRemoveColumnMenuItem = new MenuItem { Header = "Remove Column" };
            tableMenuItem.Items.Add(formatMenuRemoveColumnMenuItem);
            formatMenuRemoveRowMenuItem = new MenuItem { Header = "Remove Row" };
            tableMenuItem.Items.Add(formatMenuRemoveRowMenuItem);
            formatTableInsertColumnLeftMenuItem = new MenuItem { Header = "Insert Column Left" };
            tableMenuItem.Items.Add(formatTableInsertColumnLeftMenuItem);
            formatTableInsertColumnRightMenuItem = new MenuItem { Header = "Insert Column Right" };
            tableMenuItem.Items.Add(formatTableInsertColumnRightMenuItem);
            formatTableInsertRowAboveMenuItem = new MenuItem { Header = "Insert Row Above" };
            tableMenuItem.Items.Add(formatTableInsertRowAboveMenuItem);
            formatInsertRowBelowMenuItem = new MenuItem { Header = "Insert Row Below" };
            tableMenuItem.Items.Add(formatInsertRowBelowMenuItem);
            formatMenuItem.Items.Add(tableMenuItem);
            formatAddTocMenuItem = new MenuItem { Header = "Table of Contents" };
            formatMenuItem.Items.Add(formatAddTocMenuItem);
            formatMoveLineUpMenuItem = new MenuItem { Header = "Move Line Up" };
            formatMenuItem.Items.Add(formatMoveLineUpMenuItem);
            formatMoveLineDownMenuItem = new MenuItem { Header = "Move Line Down" };
            formatMenuItem.Items.Add(formatMoveLineDownMenuItem);
            mainMenu.Items.Add(formatMenuItem);

            // Focus menu
            focusMenu = new MenuItem { Header = "F_ocus" };
            focusMenu.SubmenuOpened += FocusMenu_SubmenuOpened;
            focusParagraphMenuItem = new MenuItem();
            focusParagraphRadioButton = new RadioButton { Content = "Paragraph" };
            focusParagraphRadioButton.Click += FocusParagraphRadioButton_Click;
            focusParagraphMenuItem.Header = focusParagraphRadioButton;
            focusMenu.Items.Add(focusParagraphMenuItem);
            focusSentenceMenuItem = new MenuItem();
            focusSentenceRadioButton = new RadioButton { Content = "Sentence" };
            focusSentenceRadioButton.Click += FocusSentenceRadioButton_Click;
            focusSentenceMenuItem.Header = focusSentenceRadioButton;
            focusMenu.Items.Add(focusSentenceMenuItem);
            focusNoneMenuItem = new MenuItem();
            focusNoneRadioButton = new RadioButton { Content = "None" };
            focusNoneRadioButton.Click += FocusNoneRadioButton_Click;
            focusNoneMenuItem.Header = focusNoneRadioButton;
            focusMenu.Items.Add(focusNoneMenuItem);
            toggleTypeWriterMenuItem = new MenuItem { Header = "Typewriter Mode" };
            focusMenu.Items.Add(toggleTypeWriterMenuItem);
            syntaxControlMenuItem = new MenuItem();
            syntaxControlSwitch = new ToggleSwitch { Content = "Syntax Control" };
            syntaxControlSwitch.IsCheckedChanged += SyntaxControlSwitch_IsCheckedChanged;
            syntaxControlMenuItem.Header = syntaxControlSwitch;
            focusMenu.Items.Add(syntaxControlMenuItem);
            highlightAdjectivesMenuItem = new MenuItem { Header = "Adjectives" };
            focusMenu.Items.Add(highlightAdjectivesMenuItem);
            highlightNounsMenuItem = new MenuItem { Header = "Nouns" };
            focusMenu.Items.Add(highlightNounsMenuItem);
            highlightAdverbsMenuItem = new MenuItem { Header = "Adverbs" };
            focusMenu.Items.Add(highlightAdverbsMenuItem);
            highlightVerbsMenuItem = new MenuItem { Header = "Verbs" };
            focusMenu.Items.Add(highlightVerbsMenuItem);
            highlightConjunctionsMenuItem = new MenuItem { Header = "Conjunctions" };
            focusMenu.Items.Add(highlightConjunctionsMenuItem);
            styleCheckMenuItem = new MenuItem();
            styleCheckSwitch = new ToggleSwitch { Content = "Style Check" };
            styleCheckSwitch.IsCheckedChanged += StyleCheckSwitch_IsCheckedChanged;
            styleCheckMenuItem.Header = styleCheckSwitch;
            focusMenu.Items.Add(styleCheckMenuItem);
            styleCheckLanguageMenuItem = new MenuItem { Header = "Language" };
            StyleCheckLanguageAutoMenuItem = new MenuItem { Header = "Automatic" };
            styleCheckLanguageMenuItem.Items.Add(StyleCheckLanguageAutoMenuItem);
            StyleCheckLanguageGermanMenuItem = new MenuItem { Header = "German" };
            styleCheckLanguageMenuItem.Items.Add(StyleCheckLanguageGermanMenuItem);
            StyleCheckLanguageEnglishMenuItem = new MenuItem { Header = "English" };
            styleCheckLanguageMenuItem.Items.Add(StyleCheckLanguageEnglishMenuItem);
            StyleCheckLanguageFrenchMenuItem = new MenuItem { Header = "French" };
            styleCheckLanguageMenuItem.Items.Add(StyleCheckLanguageFrenchMenuItem);
            focusMenu.Items.Add(styleCheckLanguageMenuItem);
            highlightClichesMenuItem = new MenuItem { Header = "Clichés" };
            focusMenu.Items.Add(highlightClichesMenuItem);
            highlightFillersMenuItem = new MenuItem { Header = "Fillers" };
            focusMenu.Items.Add(highlightFillersMenuItem);
            highlightRedundanciesMenuItem = new MenuItem { Header = "Redundancies" };
            focusMenu.Items.Add(highlightRedundanciesMenuItem);
            highlightCustomMenuItem = new MenuItem { Header = "Custom" };
            focusMenu.Items.Add(highlightCustomMenuItem);
            mainMenu.Items.Add(focusMenu);

            // View menu
            viewMenuItem = new MenuItem { Header = "_View" };
            viewMenuItem.SubmenuOpened += viewSubMenu_Opened;
            viewToggleFullScreenMenuItem = new MenuItem { Header = "Full Screen" };
            viewMenuItem.Items.Add(viewToggleFullScreenMenuItem);
            toolsToggleDarkModeMenuItem = new MenuItem { Header = "Dark Mode" };
            viewMenuItem.Items.Add(toolsToggleDarkModeMenuItem);
            SpellCheckMenuItem = new MenuItem { Header = "Spell Check" };
            viewMenuItem.Items.Add(SpellCheckMenuItem);
            toolsShowHiddenCharsMenuItem = new MenuItem { Header = "Show Hidden Characters" };
            viewMenuItem.Items.Add(toolsShowHiddenCharsMenuItem);
            viewLineLengthMenuItem = new MenuItem();
            lineLengthNumericUpDown = new NumericUpDown();
            lineLengthNumericUpDown.SetBinding(NumericUpDown.ValueProperty, new Binding(nameof(PreferencesDataModel.LineLengthLimit)) { Source = App.UserSettings });
            viewLineLengthMenuItem.Header = lineLengthNumericUpDown;
            viewMenuItem.Items.Add(viewLineLengthMenuItem);
            viewTextSizeMenuItem = new MenuItem();
            var textSizePanel = new StackPanel { Orientation = Orientation.Horizontal };
            decreaseTextSizeButton = new Button { Content = "-" };
            textSizeNumericUpDown = new NumericUpDown();
            textSizeNumericUpDown.SetBinding(NumericUpDown.ValueProperty, new Binding(nameof(PreferencesDataModel.FontSizeOverride)) { Source = App.UserSettings });
            textSizeNumericUpDown.ValueChanged += TextSizeNumericUpDown_ValueChanged;
            increaseTextSizeButton = new Button { Content = "+" };
            textSizePanel.Children.Add(textSizeNumericUpDown);
            textSizePanel.Children.Add(decreaseTextSizeButton);
            textSizePanel.Children.Add(increaseTextSizeButton);
            viewTextSizeMenuItem.Header = textSizePanel;
            viewMenuItem.Items.Add(viewTextSizeMenuItem);
            viewResetDefaultsMenuItem = new MenuItem { Header = "Reset to Defaults" };
            viewMenuItem.Items.Add(viewResetDefaultsMenuItem);
            viewShowStatsMenuItem = new MenuItem { Header = "Show Statistics" };
            viewMenuItem.Items.Add(viewShowStatsMenuItem);
            viewTogglePreviewMenuItem = new MenuItem { Header = "Preview" };
            viewMenuItem.Items.Add(viewTogglePreviewMenuItem);
            templatesMenuItem = new MenuItem { Header = "Templates", DisplayMemberPath = "Name" };
            templatesMenuItem.SetBinding(ItemsControl.ItemsSourceProperty, nameof(TemplatesManager.Templates));
            templatesMenuItem.Click += templateMenuItem_Click;
            viewMenuItem.Items.Add(templatesMenuItem);
            viewToggleLibraryMenuItem = new MenuItem { Header = "Library" };
            viewMenuItem.Items.Add(viewToggleLibraryMenuItem);
            mainMenu.Items.Add(viewMenuItem);

            // Help menu
            helpMenuItem = new MenuItem { Header = "_Help" };
            helpAboutMenuItem = new MenuItem { Header = "About" };
            helpMenuItem.Items.Add(helpAboutMenuItem);
            helpHelpMenuItem = new MenuItem { Header = "Help" };
            helpMenuItem.Items.Add(helpHelpMenuItem);
            helpWhatIsNewMenuItem = new MenuItem { Header = "What's New" };
            helpMenuItem.Items.Add(helpWhatIsNewMenuItem);
            helpContactUsOnTwitterMenuItem = new MenuItem { Header = "Contact Us on Twitter" };
            helpMenuItem.Items.Add(helpContactUsOnTwitterMenuItem);
            helpSubscribeToNewsletterMenuItem = new MenuItem { Header = "Subscribe to Newsletter" };
            helpMenuItem.Items.Add(helpSubscribeToNewsletterMenuItem);
            viewVisitOnlineSupportMenuItem = new MenuItem { Header = "Online Support" };
            helpMenuItem.Items.Add(viewVisitOnlineSupportMenuItem);
            registerMenuItem = new MenuItem { Header = "Register" };
            helpMenuItem.Items.Add(registerMenuItem);
            showDevToolsMenuItem = new MenuItem { Header = "Developer Tools" };
            showDevToolsMenuItem.Click += showDevToolsMenuItem_Click;
            helpMenuItem.Items.Add(showDevToolsMenuItem);
            regular0MenuItem = new MenuItem { Header = "Regular 0" };
            regular0MenuItem.Click += Regular0MenuItem_Click;
            helpMenuItem.Items.Add(regular0MenuItem);
            text0MenuItem = new MenuItem { Header = "Text 0" };
            text0MenuItem.Click += Text0MenuItem_Click;
            helpMenuItem.Items.Add(text0MenuItem);
            crashMenuItem = new MenuItem { Header = "Crash" };
            crashMenuItem.Click += CrashMenuItem_Click;
            helpMenuItem.Items.Add(crashMenuItem);
            mainMenu.Items.Add(helpMenuItem);

            innerEditorMenuGrid.Children.Add(mainMenu);

            // Statistics menu
            statsMenu = new Menu { HorizontalAlignment = HorizontalAlignment.Right };
            statsMenuItem = new MenuItem();
            statsMenuItem.SubmenuOpened += StatsMenuItem_SubmenuOpened;
            var statsHeaderPanel = new StackPanel();
            statsTextBlock = new TextBlock();
            statsHeaderPanel.Children.Add(statsTextBlock);
            goalProgressBar = new ProgressBar();
            statsHeaderPanel.Children.Add(goalProgressBar);
            statsMenuItem.Header = statsHeaderPanel;
            statsCharsMenuItem = new MenuItem();
            statsMenuItem.Items.Add(statsCharsMenuItem);
            statsWordsMenuItem = new MenuItem();
            statsMenuItem.Items.Add(statsWordsMenuItem);
            statsSentencesMenuItem = new MenuItem();
            statsMenuItem.Items.Add(statsSentencesMenuItem);
            statsReadingTimeMenuItem = new MenuItem();
            statsMenuItem.Items.Add(statsReadingTimeMenuItem);
            addGoalMenuItem = new MenuItem();
            addGoalNumericUpDown = new NumericUpDown();
            addGoalNumericUpDown.ValueChanged += AddGoalNumericUpDown_ValueChanged;
            addGoalMenuItem.Header = addGoalNumericUpDown;
            statsMenuItem.Items.Add(addGoalMenuItem);
            toolsShowStatsMenuItem = new MenuItem { Header = "Always Show Statistics" };
            statsMenuItem.Items.Add(toolsShowStatsMenuItem);
            statsMenu.Items.Add(statsMenuItem);
            innerEditorMenuGrid.Children.Add(statsMenu);

            menuBarGrid.Children.Add(innerEditorMenuGrid);

            // Preview menu
            var previewMenuPanel = new StackPanel { Orientation = Orientation.Horizontal };
            Grid.SetColumn(previewMenuPanel, 1);
            templateSelectorMenu = new Menu();
            templatesStandaloneMenuItem = new MenuItem { Header = "Templates", DisplayMemberPath = "Name" };
            templatesStandaloneMenuItem.SetBinding(ItemsControl.ItemsSourceProperty, nameof(TemplatesManager.Templates));
            templatesStandaloneMenuItem.Click += templateMenuItem_Click;
            templateSelectorMenu.Items.Add(templatesStandaloneMenuItem);
            previewMenuPanel.Children.Add(templateSelectorMenu);
            showPagedPreviewButton = new ToggleSwitch { Content = "Pages" };
            previewMenuPanel.Children.Add(showPagedPreviewButton);
            menuBarGrid.Children.Add(previewMenuPanel);

            rootGrid.Children.Add(menuBarGrid);

            // Main area
            mainGrid = new Grid();
            Grid.SetRow(mainGrid, 4);
            sidebarColumn = new ColumnDefinition { Width = new GridLength(0) };
            sidebarSeparatorColumn = new ColumnDefinition { Width = GridLength.Auto };
            editorColumn = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            previewSeparatorColumn = new ColumnDefinition { Width = GridLength.Auto };
            previewColumn = new ColumnDefinition { Width = new GridLength(0) };
            mainGrid.ColumnDefinitions.Add(sidebarColumn);
            mainGrid.ColumnDefinitions.Add(sidebarSeparatorColumn);
            mainGrid.ColumnDefinitions.Add(editorColumn);
            mainGrid.ColumnDefinitions.Add(previewSeparatorColumn);
            mainGrid.ColumnDefinitions.Add(previewColumn);

            fileLibrary = new Library();
            fileLibrary.SetResourceReference(BackgroundProperty, "LibraryBackgroundBrush");
            Grid.SetColumn(fileLibrary, 0);
            mainGrid.Children.Add(fileLibrary);

            var sidebarSplitter = new GridSplitter { Width = 3, HorizontalAlignment = HorizontalAlignment.Stretch };
            Grid.SetColumn(sidebarSplitter, 1);
            mainGrid.Children.Add(sidebarSplitter);

            var previewGrid = new Grid();
            Grid.SetColumn(previewGrid, 4);
            printingBrowserHost = new Grid();
            previewGrid.Children.Add(printingBrowserHost);
            webKitPreview = new WebKitPreview();
            previewGrid.Children.Add(webKitPreview);
            pdfGenerationProgressBar = new MetroProgressBar { IsIndeterminate = true, Visibility = Visibility.Collapsed };
            previewGrid.Children.Add(pdfGenerationProgressBar);
            mainGrid.Children.Add(previewGrid);

            var previewSplitter = new GridSplitter { Width = 3, HorizontalAlignment = HorizontalAlignment.Stretch };
            Grid.SetColumn(previewSplitter, 3);
            mainGrid.Children.Add(previewSplitter);

            // Editor
            editorContainerGrid = new Grid();
            Grid.SetColumn(editorContainerGrid, 2);
            avalonEditor = new MdEditor();
            avalonEditor.SetResourceReference(BackgroundProperty, "EditorBackgroundBrush");
            avalonEditor.SizeChanged += AvalonEditor_SizeChanged;
            avalonEditor.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(AvalonEditor_ScrollChanged));
            editorContainerGrid.Children.Add(avalonEditor);

            var editorOverlayGrid = new Grid();
            toolbarPaddingGridRow = new RowDefinition();
            editorOverlayGrid.RowDefinitions.Add(toolbarPaddingGridRow);
            editorOverlayGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            undoRedoToolbar = new Border { HorizontalAlignment = HorizontalAlignment.Left, Visibility = Visibility.Collapsed };
            Grid.SetRow(undoRedoToolbar, 1);
            var undoRedoPanel = new StackPanel { Orientation = Orientation.Horizontal };
            undoButton = new Button { Content = "Undo" };
            undoButton.Click += UndoButton_Click;
            undoRedoPanel.Children.Add(undoButton);
            redoButton = new Button { Content = "Redo" };
            redoButton.Click += RedoButton_Click;
            undoRedoPanel.Children.Add(redoButton);
            undoRedoToolbar.Child = undoRedoPanel;
            editorOverlayGrid.Children.Add(undoRedoToolbar);

            alwaysVisibleStatsBorder = new Border { HorizontalAlignment = HorizontalAlignment.Right };
            Grid.SetRow(alwaysVisibleStatsBorder, 1);
            alwaysVisibleStats = new TextBlock();
            alwaysVisibleStatsBorder.Child = alwaysVisibleStats;
            editorOverlayGrid.Children.Add(alwaysVisibleStatsBorder);

            editorContainerGrid.Children.Add(editorOverlayGrid);
            mainGrid.Children.Add(editorContainerGrid);

            rootGrid.Children.Add(mainGrid);

            Content = rootGrid;
        }
    }
}
