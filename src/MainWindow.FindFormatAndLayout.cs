/*
 * Handlers for the main window's find/replace panel, Markdown formatting commands, settings
 * toggles, spell-check menu, editor layout, auto-hiding top chrome and statistics unit. Searches
 * build a Regex from the find box and pass it to EditorUtilities.Find and FindCount, whose results
 * drive the navigation controls and the match count. The find and replace layouts grow the top
 * flyout, a padding row and the editor's top margin by 30 or 60 px, and showChrome later reads
 * searchBarRow's height to choose which element gets focus. Layout code measures glyph widths at a
 * font size and sets the editor's font size, header indent and side padding from
 * App.UserSettings.LineLengthLimit. App.UserSettings is the shared state that most handlers read
 * or flip.
 */
using AutoUpdaterDotNET;
using ICSharpCode.AvalonEdit.Editing;
using talnelor.Helpers;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace talnelor
{
    public partial class MainWindow
    {
        // Find & Replace

        private void ExecuteFindNextInternal()
        {
            // With no text in the box there is nothing to search, so the method returns before
            // touching buttons or the count.
            if (findTextBox.Text == null)
            {
                return;
            }
            // An empty query clears the count label but leaves the navigation buttons as they
            // were.
            if (string.IsNullOrEmpty(findTextBox.Text))
            {
                findCountTextBlock.Text = "";
                return;
            }
            // The false argument is the only difference from ExecuteFindPrevious, which passes
            // true for the same text.
            Regex pattern = GetRegEx(findTextBox.Text, false);
            // The single Find result enables or disables three controls at once: a miss disables
            // previous, find-again and next until a later search succeeds.
            findPrevButton.IsEnabled =
                editFindAgainMenuItem.IsEnabled =
                    findNextButton.IsEnabled = EditorUtilities.Find(avalonEditor, pattern);

            // The count is worked out again with the same pattern on every call, so it follows
            // edits made between searches.
            findCountTextBlock.Text = EditorUtilities.FindCount(avalonEditor, pattern).ToString();
        }

        private void ExecuteFindNext(object sender, ExecutedRoutedEventArgs e)
        {
            ExecuteFindNextInternal();
        }

        /// <summary>
        /// Each keystroke in the find box runs a full search and recount, which gives incremental
        /// search.
        /// </summary>
        private void FindTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            ExecuteFindNextInternal();
        }

        private void ExecuteFindPrevious(object sender, ExecutedRoutedEventArgs e)
        {
            if (findTextBox.Text == null)
            {
                return;
            }
            // The second argument is true here and false in ExecuteFindNextInternal.
            Regex pattern = GetRegEx(findTextBox.Text, true);
            // Only findNextButton is refreshed here; findPrevButton and the find-again menu item
            // keep their earlier state.
            findNextButton.IsEnabled = EditorUtilities.Find(avalonEditor, pattern);
            findCountTextBlock.Text = EditorUtilities.FindCount(avalonEditor, pattern).ToString();
        }

        private void closeFindPanelInternal()
        {
            // These are the base sizes that ExecuteFindDialog and ExecuteReplaceDialog add 30 or
            // 60 px to: flyout 61, padding row 62 and an editor top margin of 0.
            searchBarRow.Height = new GridLength(0);
            topFlyout.Height = 61;
            toolbarPaddingGridRow.Height = new GridLength(62);
            avalonEditor.Margin = new Thickness(0, 0, 0, 0);
        }

        private void CloseFindPanelButton_Click(object sender, RoutedEventArgs e)
        {
            closeFindPanelInternal();
        }

        private void ExecuteFindDialog(object sender, ExecutedRoutedEventArgs e)
        {
            // Below 10 px the panel counts as closed and above 40 px the replace layout (60 px) is
            // showing, so both cases switch to the 30 px find-only layout; for example 60 becomes
            // 30 and the replace row collapses. A height in between means find-only is already
            // open.
            if (searchBarRow.ActualHeight < 10 || searchBarRow.ActualHeight > 40)
            {
                searchBarRow.Height = new GridLength(30);
                topFlyout.Height = 61 + 30;
                replaceTextBox.Visibility = Visibility.Collapsed;
                toolbarPaddingGridRow.Height = new GridLength(62 + 30);
                replaceGridRow.Height = new GridLength(0);
                avalonEditor.Margin = new Thickness(0, 30, 0, 0);
            }
            else
            {
                // When the panel is already open, the command only moves focus to the query and
                // selects it so the next typing replaces it.
                findTextBox.Focus();
                findTextBox.SelectAll();
            }
            // showChrome runs after the resize, so if it opens the flyout it sees the 30 px row
            // and makes findTextBox the focused element.
            showChrome();
        }

        public void ExecuteReplaceDialog(object sender, ExecutedRoutedEventArgs e)
        {
            // This runs before the resize, unlike ExecuteFindDialog, so any focused-element choice
            // uses the old row height; the explicit Focus call at the end covers that.
            showChrome();
            // Below 40 covers both the closed (0) and find-only (30) states; at 60 nothing is
            // resized and only focus moves.
            if (searchBarRow.ActualHeight < 40)
            {
                searchBarRow.Height = new GridLength(30 * 2);
                topFlyout.Height = 61 + 30 * 2;
                replaceTextBox.Visibility = Visibility.Visible;
                toolbarPaddingGridRow.Height = new GridLength(62 + 30 * 2);
                avalonEditor.Margin = new Thickness(0, 30 * 2, 0, 0);

                // Within the 60 px search row the replace row takes all the space left after the
                // find row.
                replaceGridRow.Height = new GridLength(1, GridUnitType.Star);
            }
            findTextBox.Focus();
        }

        public void ExecuteFormatTaskList(object sender, ExecutedRoutedEventArgs ea)
        {
            // Each list command passes its ListMode to the same toggle helper, then gives focus
            // back to the editor, because the command may have come from a menu or toolbar.
            EditorUtilities.ToggleSelectionToList(avalonEditor, ListMode.Task);
            avalonEditor.Focus();
        }

        public void ExecuteFormatUnorderedList(object sender, ExecutedRoutedEventArgs ea)
        {
            EditorUtilities.ToggleSelectionToList(avalonEditor, ListMode.Unordered);
            avalonEditor.Focus();
        }

        public void ExecuteFormatOrderedList(object sender, ExecutedRoutedEventArgs ea)
        {
            EditorUtilities.ToggleSelectionToList(avalonEditor, ListMode.Ordered);
            avalonEditor.Focus();
        }

        public void ExecuteInsertFootnoteReference(object sender, ExecutedRoutedEventArgs ea)
        {
            // The caret goes to the end of the document first, so the footnote definition is
            // appended after all text and not at the current position.
            avalonEditor.CaretOffset = avalonEditor.Document.TextLength;
            // In the C# source "\\n" is a backslash followed by n, not a newline; $name$ and $ref$
            // are snippet placeholders.
            avalonEditor.insertSnippet("\\n[^$name$]:$ref$");
            // The location of the final offset is worked out after insertion so the scroll lands
            // on the new definition.
            var lastEditLocation = avalonEditor.Document.GetLocation(avalonEditor.Document.TextLength);
            avalonEditor.ScrollTo(lastEditLocation.Line, lastEditLocation.Column, 0);
        }

        public void ExecuteHighlight(object sender, ExecutedRoutedEventArgs ea)
        {
            // The same helper serves ExecuteStrongEmphasis, with only the marker string changed.
            EditorUtilities.AddRemoveText(avalonEditor, "==", true);
        }

        public void ExecuteStrongEmphasis(object sender, ExecutedRoutedEventArgs ea)
        {
            EditorUtilities.AddRemoveText(avalonEditor, "***", true);
        }

        public void ExecuteSetBodyText(object sender, ExecutedRoutedEventArgs ea)
        {
            EditorUtilities.SetBodyText(avalonEditor);
            avalonEditor.Focus();
        }

        public void ExecuteSetHeader1(object sender, ExecutedRoutedEventArgs ea)
        {
            // Header commands 1 to 6 differ only in the level passed to InsertHeader.
            avalonEditor.InsertHeader(1);
        }

        public void ExecuteSetHeader2(object sender, ExecutedRoutedEventArgs ea)
        {
            avalonEditor.InsertHeader(2);
        }

        public void ExecuteSetHeader3(object sender, ExecutedRoutedEventArgs ea)
        {
            avalonEditor.InsertHeader(3);
        }

        public void ExecuteSetHeader4(object sender, ExecutedRoutedEventArgs ea)
        {
            avalonEditor.InsertHeader(4);
        }

        public void ExecuteSetHeader5(object sender, ExecutedRoutedEventArgs ea)
        {
            avalonEditor.InsertHeader(5);
        }

        public void ExecuteSetHeader6(object sender, ExecutedRoutedEventArgs ea)
        {
            avalonEditor.InsertHeader(6);
        }

        public void ExecuteBlockQuote(object sender, ExecutedRoutedEventArgs ea)
        {
            EditorUtilities.ToggleSelectionBlockQuote(avalonEditor);
        }

        public void ExecuteInsertTable(object sender, ExecutedRoutedEventArgs ea)
        {
            // A two-column table skeleton with placeholder cells; the ":---" cells in the second
            // row mark both columns as left-aligned in Markdown.
            avalonEditor.insertSnippet("| $Header_One$     | $Header_Two$     |\\n| :------------- | :------------- |\\n| $Item_One$       | $Item_Two$       |");
        }

        public void ExecuteToggleTaskCompletion(object sender, ExecutedRoutedEventArgs ea)
        {
            EditorUtilities.ToggleTaskCompletion(avalonEditor);
        }

        public void ExecuteInsertSeparator(object sender, ExecutedRoutedEventArgs ea)
        {
            // Real newlines sit on both sides, so the rule stands on its own line when inserted in
            // the middle of text.
            avalonEditor.insertSnippet("\n---\n");
        }

        public void ExecuteShowSnippetsDialog(object sender, ExecutedRoutedEventArgs ea)
        {
            // The dialog is created on first use and kept in a field; Manager and DataContext are
            // set only at that point, and later calls show the same instance.
            if (snippetsDialog == null)
            {
                snippetsDialog = new SnippetsDialog();
                snippetsDialog.Manager = avalonEditor.SnippetManager;
                snippetsDialog.DataContext = avalonEditor.SnippetManager.Snippets;
            }
            // ShowDialog is modal, so this handler blocks until the dialog closes.
            snippetsDialog.ShowDialog();
        }

        public void ExecuteInsertToc(object sender, ExecutedRoutedEventArgs ea)
        {
            avalonEditor.insertSnippet("\n{{TOC}}\n");
        }

        private void ExecuteCopyHtmlWithTemplate(object sender, ExecutedRoutedEventArgs ea)
        {
            // With no selection the whole document is converted, so the command works both on a
            // fragment and on the full text.
            string text = string.IsNullOrEmpty(avalonEditor.SelectedText) ? avalonEditor.Text : avalonEditor.SelectedText;
            try
            {
                // GetFilledDocument's output goes straight to the clipboard; an exception from
                // conversion or from a busy clipboard is caught and dropped, leaving the clipboard
                // unchanged.
                Clipboard.SetText(Converter.GetFilledDocument(text));
            }
            catch (Exception)
            {
            }
        }

        public void InsertLink(object sender, ExecutedRoutedEventArgs ea)
        {
            try
            {
                // Clipboard text is used as the link target only when it is a well-formed absolute
                // URI; a relative value such as "docs/page" fails the check and falls through to
                // the placeholder branches below.
                if (Clipboard.ContainsText() && Uri.IsWellFormedUriString((string)Clipboard.GetData(DataFormats.UnicodeText), UriKind.Absolute))
                {
                    if (string.IsNullOrEmpty(avalonEditor.SelectedText))
                    {
                        // With no selection the text becomes a $link_text$ placeholder and $CARET$
                        // marks where the caret ends after the snippet.
                        avalonEditor.insertSnippet(string.Format("[$link_text$]({0})$CARET$", (string)Clipboard.GetData(DataFormats.UnicodeText)));
                    }
                    else
                    {
                        // The selected text goes in verbatim as the link text and the clipboard
                        // URI becomes the target.
                        avalonEditor.insertSnippet(string.Format("[{0}]({1})$CARET$", avalonEditor.SelectedText, (string)Clipboard.GetData(DataFormats.UnicodeText)));
                    }
                }
                else if (string.IsNullOrEmpty(avalonEditor.SelectedText))
                {
                    // Without a usable URI both parts become placeholders for the user to fill in.
                    avalonEditor.insertSnippet("[$link_text$]($link_url$)$CARET$");
                }
                else
                {
                    // The selection becomes the link text and only the URL is left as a
                    // placeholder.
                    avalonEditor.insertSnippet("[" + avalonEditor.SelectedText + "]($link_url$)$CARET$");
                }
            }
            catch (Exception)
            {
            }
        }

        public void InsertFootnote(object sender, ExecutedRoutedEventArgs ea)
        {
            // Inserts only the reference marker at the caret; ExecuteInsertFootnoteReference
            // appends the matching definition at the document end.
            avalonEditor.insertSnippet("[^$name$]");
        }

        public void ExecuteToggleAutoHeaders(object sender, ExecutedRoutedEventArgs ea)
        {
            // Only the setting is flipped; nothing is pushed to the editor here.
            App.UserSettings.AutoHeaders = !App.UserSettings.AutoHeaders;
        }

        public void ExecuteToggleTypeWriterMode(object sender, ExecutedRoutedEventArgs ea)
        {
            // The new value is copied to the editor options at once, so typewriter behaviour
            // changes without a reload.
            App.UserSettings.TypewriterMode = !App.UserSettings.TypewriterMode;
            avalonEditor.Options.TypeWriterMode = App.UserSettings.TypewriterMode;
        }

        public void ExecuteToggleFocusMode(object sender, ExecutedRoutedEventArgs ea)
        {
            // Only None and Paragraph take part in the toggle: any other level, such as Sentence,
            // counts as on and becomes None.
            App.UserSettings.FocusMode = App.UserSettings.FocusMode == FocusModeLevel.None ? FocusModeLevel.Paragraph : FocusModeLevel.None;
            avalonEditor.FocusLevel = App.UserSettings.FocusMode;
        }

        public void ExecuteFocusModeNone(object sender, ExecutedRoutedEventArgs ea)
        {
            // The three focus-level commands below only set the setting and do not assign
            // avalonEditor.FocusLevel, unlike ExecuteToggleFocusMode.
            App.UserSettings.FocusMode = FocusModeLevel.None;
        }

        public void ExecuteFocusModeSentence(object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.FocusMode = FocusModeLevel.Sentence;
        }

        public void ExecuteFocusModeParagraph(object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.FocusMode = FocusModeLevel.Paragraph;
        }

        private void FocusParagraphRadioButton_Click(object sender, RoutedEventArgs e)
        {
            // The radio buttons change nothing themselves: each raises a synthetic left-button
            // MouseUp (timestamp 0) on the matching menu item, so whatever responds to that item's
            // MouseUp does the work.
            focusParagraphMenuItem.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
            {
                RoutedEvent = MouseUpEvent
            });
        }

        private void FocusSentenceRadioButton_Click(object sender, RoutedEventArgs e)
        {
            focusSentenceMenuItem.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
            {
                RoutedEvent = MouseUpEvent
            });
        }

        private void FocusNoneRadioButton_Click(object sender, RoutedEventArgs e)
        {
            focusNoneMenuItem.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left)
            {
                RoutedEvent = MouseUpEvent
            });
        }

        public void ExecuteToggleDarkMode(object sender, ExecutedRoutedEventArgs ea)
        {
            // Only the exact string "Dark" switches to light; "Light", null or any other value
            // switches to dark.
            if (App.UserSettings.Theme == "Dark")
            {
                App.UserSettings.Theme = "Light";
            }
            else
            {
                App.UserSettings.Theme = "Dark";
            }
            // Focus returns to the editor before the theme is applied so typing can go on at once.
            avalonEditor.Focus();
            applyLightOrDarkMode();
        }

        private void SetFocus(IInputElement control)
        {
            // Focus is deferred at Input priority, which is below Render and Loaded, so it runs
            // after pending layout; both logical focus and keyboard focus are set.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, (Action)(() =>
            {
                control.Focus();
                Keyboard.Focus(control);
            }));
        }

        public bool IsFullScreen
        {
            get
            {
                // Reports full screen for any maximized window.
                return WindowState == WindowState.Maximized;
            }
            set
            {
            }
        }

        private void LanguageItem_Click(object sender, RoutedEventArgs e)
        {
            var spellingService = avalonEditor.SpellCheckProvider.SpellingService();
            // The Tag holds the SpellingLanguage that viewSubMenu_Opened stored on the item; the
            // cast fails for an item built any other way.
            MenuItem mi = (MenuItem)sender;
            spellingService.Language = (SpellingLanguage)mi.Tag;
            // The dictionary name, not the language object, is stored, and viewSubMenu_Opened
            // compares against it to place the check mark.
            App.UserSettings.SpellCheckDictionary = spellingService.Language.DicName;
        }

        private void LanguageItemNone_Click(object sender, RoutedEventArgs e)
        {
            var spellingService = avalonEditor.SpellCheckProvider.SpellingService();
            // An empty string stands for no spell checking; viewSubMenu_Opened treats null or
            // empty as None.
            spellingService.SetLanguage("");
            App.UserSettings.SpellCheckDictionary = "";
        }

        private void LanguageItemAuto_Click(object sender, RoutedEventArgs e)
        {
            var spellingService = avalonEditor.SpellCheckProvider.SpellingService();
            // The "auto" sentinel is saved even when CurrentLanguage is null, in which case the
            // spelling service is not changed now.
            App.UserSettings.SpellCheckDictionary = "auto";
            if (avalonEditor.CurrentLanguage != null)
            {
                spellingService.TrySetAutoLanguage(avalonEditor.CurrentLanguage);
            }
        }

        private void viewSubMenu_Opened(object sender, RoutedEventArgs e)
        {
            var spellingService = avalonEditor.SpellCheckProvider.SpellingService();
            string currentDic = App.UserSettings.SpellCheckDictionary;

            // The submenu is emptied and rebuilt on every open, so the language list, the
            // auto-detected name and the check marks always match current state.
            SpellCheckMenuItem.Items.Clear();
            MenuItem langItemNone = new MenuItem();
            langItemNone.Header = TranslationProvider.Translate("View-Spellchecker-None");
            langItemNone.Click += LanguageItemNone_Click;
            // At most one entry is checked: None for an empty value, Auto for "auto", otherwise
            // the language whose DicName matches; a stored name matching no language leaves every
            // entry unchecked.
            langItemNone.IsChecked = string.IsNullOrEmpty(currentDic);
            SpellCheckMenuItem.Items.Add(langItemNone);
            SpellCheckMenuItem.Items.Add(new Separator());

            MenuItem langItemAuto = new MenuItem();
            // The Auto label adds the currently detected language name, read at the moment the
            // menu opens.
            langItemAuto.Header = TranslationProvider.Translate("View-Spellchecker-auto") + " : " + spellingService.CurrentAutoLanguageName();
            langItemAuto.Click += LanguageItemAuto_Click;
            langItemAuto.IsChecked = currentDic == "auto";
            SpellCheckMenuItem.Items.Add(langItemAuto);
            SpellCheckMenuItem.Items.Add(new Separator());

            foreach (var language in avalonEditor.SpellCheckProvider.Languages())
            {
                MenuItem langItem = new MenuItem();
                langItem.Header = language.PrettyName;
                // The language object is kept in Tag so LanguageItem_Click can read it back
                // without a lookup.
                langItem.Tag = language;
                langItem.IsChecked = currentDic == language.DicName;
                langItem.Click += LanguageItem_Click;
                SpellCheckMenuItem.Items.Add(langItem);
            }

            SpellCheckMenuItem.Items.Add(new Separator());

            MenuItem moreDicoItem = new MenuItem();
            moreDicoItem.Header = TranslationProvider.Translate("spellchecker-add-more-dico");
            moreDicoItem.Click += MoreDicoItem_Click;
            SpellCheckMenuItem.Items.Add(moreDicoItem);
        }

        private void MoreDicoItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens a help page in the default browser through the shell; a failure to launch
                // is caught and ignored.
                System.Diagnostics.Process.Start("https://vendor.example/support/windows/adding-dictionaries");
            }
            catch (System.Exception)
            {
            }
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // A false result from SaveCurrent cancels the close, leaving the window open with the
            // document unchanged.
            if (!SdApp.GetInstance().FileMngr.SaveCurrent(true, false, false))
            {
                e.Cancel = true;
            }

            // Placement is stored even when the close was cancelled just above, so it is written
            // on every close attempt.
            App.UserSettings.Placement = WindowPlacement.GetPlacement(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        }

        /// <summary>
        /// Change selected theme.
        /// </summary>
        private void setRightTheme(bool bDark)
        {
            // SetResourceReference binds to the "GrayBrush10" key dynamically, so the background
            // follows whatever brush that key resolves to after a theme's resources change.
            avalonEditor.SetResourceReference(Control.BackgroundProperty, "GrayBrush10");
        }

        /// <summary>
        /// Padding is counted in glyphs and chosen by how many glyphs fit in the width: under 52
        /// gives 1.5, under 64 gives 4, otherwise 8. With an 8 px glyph, 400 px gives 1.5, 480 px
        /// gives 4 and 520 px gives 8.
        /// </summary>
        private double linePaddingLength(int newWidth, double fntSize)
        {
            if (newWidth < glyphWidth(fntSize) * 64)
            {
                if (newWidth < glyphWidth(fntSize) * 52)
                {
                    return 1.5;
                }
                else
                {
                    return 4;
                }
            }
            else
            {
                return 8;
            }
        }

        private bool usesCompactLayout(int newWidth, double fntSize)
        {
            // Compact means the 1.5-glyph tier, that is, a width of under 52 glyphs.
            return linePaddingLength(newWidth, fntSize) < 4;
        }

        private double glyphWidth(double fntSize)
        {
            // A single "0" is measured at the given size, not the editor's current FontSize, so
            // layout can test sizes before applying them.
            FormattedText fmText = new FormattedText(
                "0",
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(avalonEditor.FontFamily, avalonEditor.FontStyle, avalonEditor.FontWeight, avalonEditor.FontStretch),
                fntSize,
                Brushes.Black);

            // Subtracting both overhangs leaves the digit's advance without ink spilling past its
            // box; this is the character unit used across the layout code.
            return fmText.Width - fmText.OverhangLeading - fmText.OverhangTrailing;
        }

        private double textContainerWidthWithGlyphWidth(int newWidth, double _glyphWidth, double fntSize)
        {
            // Width in glyphs is the line limit plus padding on both sides, plus 10 px, rounded
            // up. Glyph 8, limit 60, padding 4: 8 × 68 + 10 = 554 px.
            return Math.Ceiling(_glyphWidth * (App.UserSettings.LineLengthLimit + linePaddingLength(newWidth, fntSize) * 2) + 10);
        }

        private bool canIncreaseInternal()
        {
            // Increase is allowed only while the override is below 40 and decrease only while it
            // is above 6.
            return App.UserSettings.FontSizeOverride < 40;
        }

        private void CanIncreaseFont(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = canIncreaseInternal();
        }

        private bool canDecreaseInternal()
        {
            return App.UserSettings.FontSizeOverride > 6;
        }

        private void CanDecreaseFont(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = canDecreaseInternal();
        }

        private void MetroWindow_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The equality test requires Control alone; Ctrl+Shift or other combinations with the
            // wheel are not caught.
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                // A negative delta means the wheel turned toward the user, which shrinks the text.
                if (e.Delta < 0)
                {
                    if (canDecreaseInternal())
                    {
                        executeDecreaseFontInternal();
                    }
                }
                else
                {
                    if (canIncreaseInternal())
                    {
                        executeIncreaseFontInternal();
                    }
                }
                // The event is marked handled even at a size limit, so Ctrl+wheel never scrolls
                // the editor.
                e.Handled = true;
            }
        }

        private void TextSizeNumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // The null check covers the event firing before avalonEditor is assigned; the value is
            // truncated, so 12.7 becomes 12.
            if (e.NewValue.HasValue && avalonEditor != null)
            {
                App.UserSettings.FontSizeOverride = (int)textSizeNumericUpDown.Value.Value;
                LayoutEditor((int)avalonEditor.ActualWidth);
            }
        }

        private double maximumTextContainerWidth(int newWidth, double fntSize, ContentContext ctx)
        {
            double _glyphWidth = glyphWidth(fntSize);
            switch (ctx)
            {
                case ContentContext.Compact:
                    // Compact allows 10 extra glyphs per side and Regular 14. Continuing the 554
                    // px example with an 8 px glyph: Compact ends at 554 + 160 = 714 px.
                    return textContainerWidthWithGlyphWidth(newWidth, _glyphWidth, fntSize) + _glyphWidth * 10 * 2;
                case ContentContext.Regular:
                    return textContainerWidthWithGlyphWidth(newWidth, _glyphWidth, fntSize) + _glyphWidth * 14 * 2;
                case ContentContext.Wide:
                    // Wide has no real limit, so it accepts any width the other contexts reject.
                    return Int32.MaxValue;
            }
            return Int32.MaxValue;
        }

        private double fntSizeForContext(ContentContext _context)
        {
            switch (_context)
            {
                case ContentContext.Compact:
                    // Override values -1, 0 and 1 pick a small, medium or large size for each
                    // context.
                    switch (App.UserSettings.FontSizeOverride)
                    {
                        case -1:
                            return 12;
                        case 0:
                            return 14;
                        case 1:
                            return 17;
                        default:
                            break;
                    }
                    break;
                case ContentContext.Regular:
                    switch (App.UserSettings.FontSizeOverride)
                    {
                        case -1:
                            return 13;
                        case 0:
                            return 16;
                        case 1:
                            return 20;
                        default:
                            break;
                    }
                    break;
                case ContentContext.Wide:
                    switch (App.UserSettings.FontSizeOverride)
                    {
                        case -1:
                            return 14;
                        case 0:
                            return 19;
                        case 1:
                            return 24;
                        default:
                            break;
                    }
                    break;
            }
            // Any override value other than -1, 0 or 1 falls through to 14 in every context.
            return 14;
        }

        private void performLayout(int newWidth)
        {
            // Enum.GetValues yields the contexts in ascending order of their underlying values,
            // and the first context whose maximum width exceeds newWidth wins.
            foreach (ContentContext _context in Enum.GetValues(typeof(ContentContext)))
            {
                double fntSize = fntSizeForContext(_context);

                var maximumWidth = (int)maximumTextContainerWidth(newWidth, fntSize, _context);

                // If no context passes this test, the editor's font and padding are left
                // unchanged.
                if (newWidth < maximumWidth)
                {
                    avalonEditor.FontSize = fntSize;

                    // Padding centres a line of LineLengthLimit glyphs but never drops below 3
                    // glyphs. Width 900, limit 60, glyph 9: (900 − 540) / 2 = 180, which beats 27.
                    double hSpace = Math.Max(glyphWidth(fntSize) * 3, (newWidth - (App.UserSettings.LineLengthLimit * glyphWidth(fntSize))) / 2);
                    avalonEditor.Padding = new Thickness(hSpace, 0, hSpace, 0);

                    if (_context == ContentContext.Compact)
                    {
                        // Compact drops header indentation to save room; the other contexts indent
                        // by the width of a "#".
                        avalonEditor.Options.IndentHeaders = false;
                    }
                    else
                    {
                        avalonEditor.Options.IndentHeaders = true;
                        avalonEditor.Options.HeaderIndent = SharpWidth();
                    }
                    return;
                }
            }
        }

        public double SharpWidth()
        {
            // A bold "#" is measured at the editor's current FontSize, so the result changes only
            // after FontSize is assigned.
            FormattedText fmText = new FormattedText(
                "#",
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(avalonEditor.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                avalonEditor.FontSize,
                Brushes.Black);

            return fmText.WidthIncludingTrailingWhitespace;
        }

        public double SpaceWidth()
        {
            // WidthIncludingTrailingWhitespace is required because FormattedText.Width leaves out
            // trailing whitespace, which for a lone space would give 0.
            FormattedText fmText = new FormattedText(
                " ",
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(avalonEditor.FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                avalonEditor.FontSize,
                Brushes.Black);

            return fmText.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// How many pixels does a line have when the limit of characters is reached ?
        /// </summary>
        /// <param name="_fntSize"></param>
        /// <returns></returns>
        private double linePixelsLength(double _fntSize)
        {
            // The line is measured as LineLengthLimit zeros, for example 60 zeros for a limit of
            // 60; a negative limit makes the string constructor throw.
            FormattedText fmText = new FormattedText(
                new string('0', App.UserSettings.LineLengthLimit),
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(avalonEditor.FontFamily, avalonEditor.FontStyle, avalonEditor.FontWeight, avalonEditor.FontStretch),
                _fntSize,
                Brushes.Black);

            return fmText.WidthIncludingTrailingWhitespace;
        }

        public void LayoutEditor(int newWidth)
        {
            // Here the override is used directly as a pixel font size, and 30 px of the given
            // width is held back before padding is worked out.
            var fntSize = App.UserSettings.FontSizeOverride;
            newWidth -= 30;

            avalonEditor.Options.IndentHeaders = true;

            // The header indent and space width are measured with the new font size, so FontSize
            // is assigned first.
            avalonEditor.FontSize = fntSize;
            var headerIndent = SharpWidth();
            avalonEditor.Options.HeaderIndent = headerIndent;
            avalonEditor.Options.SpaceWidth = SpaceWidth();
            var hMargin = Math.Max(headerIndent * 7, (newWidth - linePixelsLength(fntSize)) / 2);
            // The left padding is 7 "#" widths smaller than the right: 185 − 70 = 115 in that
            // example. When the 70 px floor applies, the left padding becomes 0.
            avalonEditor.Padding = new Thickness(hMargin - headerIndent * 7, 0, hMargin, 0);
        }

        private void AvalonEditor_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Every resize lays the editor out again and forces a redraw so the new padding and
            // header indent take effect at once.
            LayoutEditor((int)e.NewSize.Width);
            avalonEditor.ForceRedraw();
            if (App.UserSettings.TypewriterMode)
            {
                // In typewriter mode the caret is centred again because the visible height may
                // have changed.
                avalonEditor.TextArea.Caret.CenterCaret();
            }
            adjustWordCountVisibility();
        }

        private void templateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The header of the clicked item must be a Template; a null source or any other
                // header type throws, the exception is dropped and the current template stays.
                var menuItem = e.OriginalSource as MenuItem;
                var template = (templates.Template)menuItem.Header;
                App.TemplatesManager.CurrentTemplate = template;
            }
            catch (Exception)
            {
            }
        }

        private void BetaVersionButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens an external page in the default browser.
            System.Diagnostics.Process.Start("https://pay.paddle.com/checkout/PRODUCT_ID");
        }

        private void TopFlyout_ClosingFinished(object sender, RoutedEventArgs e)
        {
            // Once the flyout has finished closing, keyboard focus goes back to the editor.
            avalonEditor.Focus();
        }

        private void hideChrome()
        {
            // With auto-hide off, the flyout is never closed: only its left margin is realigned to
            // the sidebar width.
            if (!App.UserSettings.AutoHideTitleBar)
            {
                if (sidebarColumn.Width.Value > 0)
                {
                    topFlyout.Margin = new Thickness(sidebarColumn.Width.Value + 1, 0, 0, 0);
                }
                else
                {
                    topFlyout.Margin = new Thickness(0, 0, 0, 0);
                }
                return;
            }
            // The flyout closes only at its base height (61, under 63); with the find (91) or
            // replace (121) panel open it stays visible.
            if (!cancelChromeFadeOut &&
                topFlyout.IsOpen &&
                topFlyout.Height < 63)
            {
                topFlyout.AreAnimationsEnabled = true;
                topFlyout.AnimateOpacity = true;
                if (App.UserSettings.ShowStats)
                {
                    // The always-visible stats border is shown only when ShowStats is on, though
                    // its opacity is set to 1 in both cases.
                    alwaysVisibleStatsBorder.Visibility = Visibility.Visible;
                }
                alwaysVisibleStatsBorder.Opacity = 1;
                topFlyout.IsOpen = false;
                webKitPreview.OnHideChrome();
                ShowCloseButton = false;
                ShowMaxRestoreButton = false;
                ShowMinButton = false;

                avalonEditor.Focus();
            }
        }

        private void showChrome()
        {
            // Does nothing while the flyout is open, so repeated calls do not reset focus or
            // margins.
            if (topFlyout.IsOpen == false)
            {
                topFlyout.IsOpen = true;
                ShowCloseButton = true;
                ShowMaxRestoreButton = true;
                ShowMinButton = true;
                alwaysVisibleStatsBorder.Visibility = Visibility.Collapsed;
                if (sidebarColumn.Width.Value > 0)
                {
                    // The flyout is shifted right by the sidebar width plus 1 px so it does not
                    // cover the sidebar.
                    topFlyout.Margin = new Thickness(sidebarColumn.Width.Value + 1, 0, 0, 0);
                }
                else
                {
                    topFlyout.Margin = new Thickness(0, 0, 0, 0);
                }
                alwaysVisibleStatsBorder.Opacity = 0;
                webKitPreview.OnShowChrome();
                // Only the 30 px find-only layout sends focus to findTextBox; the closed and 60 px
                // replace layouts focus the editor.
                if (searchBarRow.Height == new GridLength(30))
                {
                    topFlyout.FocusedElement = findTextBox;
                }
                else
                {
                    topFlyout.FocusedElement = avalonEditor;
                }
            }
        }

        private void subMenu_Opened(object sender, RoutedEventArgs e)
        {
            // onKeyDownPreview reads this flag so key presses while a submenu is open do not hide
            // the chrome.
            hasSubMenuOpen = true;
        }

        private void subMenu_Closed(object sender, RoutedEventArgs e)
        {
            hasSubMenuOpen = false;
        }

        private void registerForMenuEvents()
        {
            // Handlers are attached to the direct children of mainMenu; each one only sets the
            // shared flag.
            foreach (MenuItem menuItem in mainMenu.Items)
            {
                menuItem.SubmenuOpened += subMenu_Opened;
                menuItem.SubmenuClosed += subMenu_Closed;
            }
        }

        private async void onKeyDownPreview(object sender, KeyEventArgs e)
        {
            // Alt shows the chrome at once with animations off, so the menu bar is there for
            // keyboard access without a fade.
            if (e.SystemKey == Key.LeftAlt ||
                e.SystemKey == Key.RightAlt)
            {
                topFlyout.AreAnimationsEnabled = false;
                topFlyout.AnimateOpacity = false;
                showChrome();
            }
            else
            {
                // The 100 ms delay means the checks below see submenu, menu focus and line-length
                // box focus as they are after the key has been handled.
                await Task.Delay(100);
                if (!hasSubMenuOpen &&
                    !mainMenu.IsKeyboardFocusWithin &&
                    !lineLengthNumericUpDown.IsKeyboardFocused &&
                    (e.Key == Key.Return ||
                    e.Key == Key.Delete ||
                    e.Key == Key.Escape ||
                    !string.IsNullOrEmpty(e.ToString())))
                {
                    hideChrome();
                }
            }
            // Stop then Start restarts the timer's countdown on every key, so its tick fires only
            // after keys stop arriving for a full interval.
            statsTimer.Stop();
            statsTimer.Start();
        }

        private void MenuBarGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            // Repeated events at an unchanged position are ignored; only a real move is recorded
            // and tested.
            if (previousMouseLocation != e.GetPosition(this))
            {
                previousMouseLocation = e.GetPosition(this);
                // The chrome appears only when the pointer enters within the top 30 px of the
                // window.
                if (e.GetPosition(this).Y < 30)
                {
                    showChrome();
                }
            }
        }

        public void ExecuteStatsGoal(object sender, ExecutedRoutedEventArgs ea)
        {
            // The goal is stored as the string form of the up-down's nullable double, so a null
            // value stores an empty string.
            App.UserSettings.CurrentGoal = addGoalNumericUpDown.Value.ToString();
            App.UserSettings.StatsUnit = "goal";
            updateStats();
        }

        public void ExecuteStatsChars(object sender, ExecutedRoutedEventArgs ea)
        {
            // Each stats command stores its unit as a fixed string and then calls updateStats so
            // the display changes at once.
            App.UserSettings.StatsUnit = "chars";
            updateStats();
        }

        public void ExecuteStatsWords(object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.StatsUnit = "words";
            updateStats();
        }

        public void ExecuteStatsSentences(object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.StatsUnit = "sentences";
            updateStats();
        }

        public void ExecuteStatsReadingTime(object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.StatsUnit = "readingtime";
            updateStats();
        }

        public void ExecuteToggleStatsVisibility(object sender, ExecutedRoutedEventArgs ea)
        {
            // Toggling visibility keeps the chosen unit; only ShowStats flips.
            App.UserSettings.ShowStats = !App.UserSettings.ShowStats;
            updateStats();
        }

        public void ExecuteStatsOff(object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.ShowStats = false;
            updateStats();
        }

        private void AddGoalNumericUpDown_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            // The IsLoaded check keeps values set while the window initialises from overwriting
            // the stored goal and switching the unit to "goal".
            if (IsLoaded)
            {
                App.UserSettings.CurrentGoal = addGoalNumericUpDown.Value.ToString();
                App.UserSettings.StatsUnit = "goal";
                updateStats();
            }
        }
    }
}
