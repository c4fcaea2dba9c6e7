/*
 * Edits a collection of snippet definitions inside a MahApps custom dialog, using the
 * SnippetDefinitionCollection held in DataContext. viewFlipper switches between the list (index 0)
 * and a details view (index 1) with an abbreviation box and an editor. Selecting a snippet loads
 * its replacement into the editor, and editor changes are written straight back onto the selected
 * snippet. Opening a snippet snapshots it with SaveState so that cancel can roll it back, while a
 * snippet still marked IsNew is removed on cancel. Manager.Save runs after OK and after button
 * deletes, and checkSnippet decides whether OK is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;

namespace talnelor
{
    /// <summary>
    /// Interaction logic for SnippetsDialog.xaml
    /// </summary>
    public partial class SnippetsDialog
    {
        /// <summary>
        /// Must be set before OK, delete or any typing in the details view, because Save and
        /// checkSnippet dereference it.
        /// </summary>
        public SnippetManager Manager { get; set; }

        public CustomDialog Dialog => customDialog;

        public SnippetsDialog()
        {
            InitializeComponent();

            // The details controls stay disabled until a snippet is selected.
            SetDetailsEnableState(false);
        }

        protected override void OnShowDialog()
        {
            // Runs each time the dialog is shown, so the editor follows the current theme setting.
            editor.ApplyLightOrDark(App.UserSettings.Theme == "Dark");
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Hides without saving; edits already written onto snippet objects stay in memory.
            DialogManager.HideMetroDialogAsync(OwningWindow, customDialog);
        }

        private void DeleteSnippet(SnippetDefinition snippet)
        {
            // Removes the snippet only after the user confirms, and does not save; the caller
            // decides whether to call Save.
            if (MessageBox.Show(TranslationProvider.Translate("snippets-sure-to-delete"), "Acme Writer", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ((SnippetDefinitionCollection)DataContext).Remove(snippet);
            }
        }

        private void RemoveSnippetMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (snippetsListBox.SelectedItem != null)
            {
                DeleteSnippet((SnippetDefinition)snippetsListBox.SelectedItem);
            }
        }

        private void SaveChanges()
        {
            // Copies the editor and abbreviation text onto the selected snippet and drops it from
            // the collection if IsValid fails, all before Save runs.
            if (snippetsListBox.SelectedItem != null)
            {
                var snippet = (SnippetDefinition)snippetsListBox.SelectedItem;

                snippet.Replacement = editor.Text;
                snippet.Abbreviation = abbreviationTextBox.Text;
                snippet.IsNew = false;
                if (!snippet.IsValid())
                {
                    ((SnippetDefinitionCollection)DataContext).Remove(snippet);
                }
            }
            Manager.Save();
        }

        private void InnerOkButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing IsNew makes a later cancel restore the snippet instead of removing it; the
            // editor text was already copied over by Editor_TextChanged.
            if (snippetsListBox.SelectedItem != null)
            {
                var snippet = (SnippetDefinition)snippetsListBox.SelectedItem;
                if (snippet != null)
                {
                    snippet.IsNew = false;
                }
            }
            viewFlipper.SelectedIndex = 0;
            Manager.Save();
        }

        private void ShowDetails()
        {
            viewFlipper.SelectedIndex = 1;
        }

        /// <summary>
        /// SaveState takes a snapshot before editing so that InnerCancelButton_Click can return to
        /// it with RestoreState.
        /// </summary>
        private void ModifySelectedItem()
        {
            // Both mouse-up and double-click call this, so SaveState can run more than once before
            // editing starts.
            if (snippetsListBox.SelectedItem != null)
            {
                ((SnippetDefinition)snippetsListBox.SelectedItem).SaveState();
                ShowDetails();
            }
        }

        private void SnippetsListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ModifySelectedItem();
        }

        private void SnippetsListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ModifySelectedItem();
        }

        private void AddToEditor(string text)
        {
            // Inserts at the current caret offset.
            editor.Document.Insert(editor.CaretOffset, text);
        }

        private void CaretPositionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Each Add Part menu handler inserts one fixed token text at the caret.
            AddToEditor("$CARET$");
        }

        private void ClipboardContentMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddToEditor("$CLIPBOARD$");
        }

        private void DateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddToEditor("$DATE$");
        }

        private void DateWithFormatMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The date token carries the "d" format argument in quotes inside the token.
            AddToEditor("$DATE(\"d\")$");
        }

        private void SectionMenuItem_Click(object sender, RoutedEventArgs e)
        {
            AddToEditor("$text$");
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            // The row's button Tag holds its snippet. Save runs even if the user declined the
            // deletion.
            DeleteSnippet((SnippetDefinition)button.Tag);
            Manager.Save();
        }

        private void AddNewSnippetButton_Click(object sender, RoutedEventArgs e)
        {
            var snippets = (SnippetDefinitionCollection)DataContext;
            // IsNew marks it so that InnerCancelButton_Click removes it instead of restoring a
            // snapshot.
            var snippet = new SnippetDefinition { IsNew = true };
            snippets.Add(snippet);
            // Selecting it raises SnippetsListBox_SelectionChanged, which enables the details
            // controls and loads its replacement into the editor.
            snippetsListBox.SelectedItem = snippet;
            ShowDetails();

            // OK stays disabled until a text change makes checkSnippet pass.
            innerOkButton.IsEnabled = false;
        }

        /// <summary>
        /// Checks run in order: empty, contains a space, then duplicate. For example, "my sig"
        /// fails on the space. The duplicate test compares with == (case-sensitive) against
        /// Manager.Snippets and skips the selected snippet, so an unchanged abbreviation does not
        /// clash with itself.
        /// </summary>
        private bool checkSnippet(TextBox textBox)
        {
            if (String.IsNullOrEmpty(textBox.Text))
            {
                setAbbreviationTextBoxError(textBox, TranslationProvider.Translate("snippets-abbreviation-empty"));
                return false;
            }

            if (textBox.Text.Contains(" "))
            {
                setAbbreviationTextBoxError(textBox, TranslationProvider.Translate("snippets-spaces-forbidden"));
                return false;
            }

            foreach (var snippet in Manager.Snippets)
            {
                if (snippet.Abbreviation == textBox.Text && snippet != snippetsListBox.SelectedItem)
                {
                    setAbbreviationTextBoxError(textBox, TranslationProvider.Translate("snippets-abbreviation-already-exists"));
                    return false;
                }
            }

            // The error is cleared before the editor check, so an empty replacement disables OK
            // without showing any error.
            clearAbbreviationTextBoxError(textBox);

            if (String.IsNullOrEmpty(editor.Text))
            {
                return false;
            }

            return true;
        }

        private void setAbbreviationTextBoxError(TextBox textBox, string errorText)
        {
            // MarkInvalid does not run the rule object; it only fills the required argument. The
            // text box's Text must have a binding, or the binding expression is null.
            var ve = new ValidationError(new FileExistsValidationRule(), textBox.GetBindingExpression(TextBox.TextProperty)) { ErrorContent = errorText };
            Validation.MarkInvalid(textBox.GetBindingExpression(TextBox.TextProperty), ve);
        }

        private void clearAbbreviationTextBoxError(TextBox textBox)
        {
            Validation.ClearInvalid(textBox.GetBindingExpression(TextBox.TextProperty));
        }

        private void AbbreviationTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Rechecked on every keystroke.
            innerOkButton.IsEnabled = checkSnippet(abbreviationTextBox);
        }

        private void InnerCancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (snippetsListBox.SelectedItem != null)
            {
                // A new snippet is dropped. An existing one returns to its SaveState snapshot, and
                // the editor is reloaded because Editor_TextChanged had already written the edits
                // into it.
                var snippet = (SnippetDefinition)snippetsListBox.SelectedItem;
                if (snippet != null)
                {
                    if (snippet.IsNew)
                    {
                        ((SnippetDefinitionCollection)DataContext).Remove(snippet);
                    }
                    else
                    {
                        snippet.RestoreState();
                        editor.Text = snippet.Replacement;
                    }
                }
            }

            viewFlipper.SelectedIndex = 0;
        }

        private void SetDetailsEnableState(bool enabled)
        {
            editor.IsEnabled = enabled;
            abbreviationTextBox.IsEnabled = enabled;
            AddPartMenu.IsEnabled = enabled;
        }

        private void SnippetsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting editor.Text raises Editor_TextChanged; with no selection that handler only
            // reruns checkSnippet.
            if (snippetsListBox.SelectedItem == null)
            {
                editor.Text = "";
                SetDetailsEnableState(false);
                return;
            }

            var snippet = (SnippetDefinition)snippetsListBox.SelectedItem;
            if (snippet != null)
            {
                editor.Text = snippet.Replacement;
                SetDetailsEnableState(true);
            }
            else
            {
                editor.Text = "";
                SetDetailsEnableState(false);
            }
        }
        private void Editor_TextChanged(object sender, EventArgs e)
        {
            if (snippetsListBox.SelectedItem != null)
            {
                var snippet = (SnippetDefinition)snippetsListBox.SelectedItem;
                string txt = editor.Text;
                // When a selection change loads the editor, the text already equals Replacement,
                // so nothing is written back.
                if (snippet.Replacement != txt)
                {
                    snippet.Replacement = txt;
                }
            }

            innerOkButton.IsEnabled = checkSnippet(abbreviationTextBox);
        }

        private void ShowSnippetHelpButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the snippet help topic by its file name.
            MainWindow.ShowHelpFile("Snippets.htm");
        }
    }
}
