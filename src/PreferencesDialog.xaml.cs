/*
 * Binds the preferences controls to the app-wide user settings and fills their option lists when
 * the control loads. The Loaded handler fills each combo box once, copies the custom style rules
 * into a text box and then sets the loaded flag, which the sort-by handler checks. Button handlers
 * change settings directly, while custom rules are written back only on close.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MahApps.Metro.Controls;


namespace talnelor
{
	/// <summary>
	/// Interaction logic for PreferencesDialog.xaml
	/// </summary>
	public partial class PreferencesDialog : CustomDialogBase
	{

		public SpellCheckProvider Spellingprovider { get; set; }
		/// <summary>
		/// Set only at the end of the Loaded handler, so selection changes raised while the combo
		/// boxes are first filled are ignored.
		/// </summary>
		private bool loaded = false;
		/// <summary>
		/// Kept as a field so the sort-by handler can relabel these same items later, while their
		/// asc and desc values stay fixed.
		/// </summary>
		AsyncObservableCollection<LocalizedItem> sortOrders = new AsyncObservableCollection<LocalizedItem>();

		public PreferencesDialog() : base()
		{

			this.InitializeComponent();
			// Markup bindings resolve against the shared settings object, so edits change those
			// settings at once rather than a copy.
			this.DataContext = App.UserSettings;
		}

		private void populateSpellCheckLanguages()
		{
			// Each populate method checks ItemsSource first, so a repeated Loaded event keeps the
			// existing list.
			if (this.spellCheckLanguagesComboBox.ItemsSource == null)
			{
				var settingFileName = App.UserSettings.SpellCheckDictionary;

				List<LocalizedItem> langs = new List<LocalizedItem>();

				// An empty value means no spell checking and auto means automatic choice;
				// dictionaries follow, shown by readable name and stored by dictionary name.
				langs.Add(new LocalizedItem() { Name = TranslationProvider.Translate("View-Spellchecker-None") , Value = "" });
				langs.Add(new LocalizedItem() { Name = TranslationProvider.Translate("View-Spellchecker-auto") , Value = "auto" });

				foreach (var spellLang in Spellingprovider.Languages())
				{
					langs.Add(new LocalizedItem() { Name = spellLang.PrettyName, Value = spellLang.DicName });
				}
				this.spellCheckLanguagesComboBox.ItemsSource = langs;
			}
		}

		private void populateSortByComboBox()
		{
			if (this.librarySortByComboBox.ItemsSource == null)
			{
				List<LocalizedItem> sortOptions = new List<LocalizedItem>();

				sortOptions.Add(new LocalizedItem() { Name =TranslationProvider.Translate("sort-by-date"), Value = "date" });
				sortOptions.Add(new LocalizedItem() { Name = TranslationProvider.Translate("sort-by-name"),  Value = "filename"});

				this.librarySortByComboBox.ItemsSource = sortOptions;
			}
		}

		private void populateXssFilteringComboBox()
		{
			if (this.xssFilteringComboBox.ItemsSource == null)
			{
				List<LocalizedItem> xssFilterOptions = new List<LocalizedItem>();

				xssFilterOptions.Add(new LocalizedItem() { Name = TranslationProvider.Translate("xss-filter-none"), Value = "none" });
				xssFilterOptions.Add(new LocalizedItem() { Name = TranslationProvider.Translate("xss-filter-preview"), Value = "preview" });
				xssFilterOptions.Add(new LocalizedItem() { Name = TranslationProvider.Translate("xss-filter-all"), Value = "all" });

				this.xssFilteringComboBox.ItemsSource = xssFilterOptions;
			}
		}

		private void populateSortOrderComboBox()
		{
			if (this.librarySortOrderComboBox.ItemsSource == null)
			{
				
				// With date, asc reads as oldest on top; with any other sort property, asc reads
				// as A to Z.
				if (App.UserSettings.LibrarySortProperty == "date")
				{
					sortOrders.Add(new LocalizedItem() { Name = TranslationProvider.Translate("oldest-on-top"), Value = "asc" });
					sortOrders.Add(new LocalizedItem() { Name = TranslationProvider.Translate("newest-on-top"), Value = "desc" });
				}
				else
				{
					sortOrders.Add(new LocalizedItem() { Name = TranslationProvider.Translate("sort-a-z"), Value = "asc" });
					sortOrders.Add(new LocalizedItem() { Name = TranslationProvider.Translate("sort-z-a"), Value = "desc" });
				}
				
				this.librarySortOrderComboBox.ItemsSource = sortOrders;
			}
		}

		private void decreaseTextSizeButton_Click(object sender, RoutedEventArgs e)
		{
			// Keeps the size within 6 to 40 in steps of one; at 6, decrease does nothing.
			if (App.UserSettings.FontSizeOverride > 6) { App.UserSettings.FontSizeOverride--; }
		}

		private void increaseTextSizeButton_Click(object sender, RoutedEventArgs e)
		{
			if (App.UserSettings.FontSizeOverride < 40) { App.UserSettings.FontSizeOverride++; }
		}

		private void resetEditorDefaultsButton_Click(object sender, RoutedEventArgs e)
		{
			App.UserSettings.FontSizeOverride = 16;
			App.UserSettings.LineLengthLimit = 64;
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			this.pageSizesComboBox.ItemsSource = PagesSizeManager.AvailableSizes;
			populateSpellCheckLanguages();
			populateSortByComboBox();
			populateSortOrderComboBox();
			populateXssFilteringComboBox();
			// This text box is not bound to a setting, so its text is copied in here and copied
			// back in the close handler.
			this.customRulesTextBox.Text = App.CustomStyleCheckRules.CustomRules;
			loaded = true;
		}

		private void librarySortByComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (loaded){
				
				// Labels are rewritten in place, so the chosen asc or desc value survives a switch
				// between date and filename sorting.
				foreach (var so in this.sortOrders) {
					if (App.UserSettings.LibrarySortProperty == "date")
					{
						if (so.Value == "asc") { so.Name = TranslationProvider.Translate("oldest-on-top"); }
						if (so.Value == "desc") { so.Name = TranslationProvider.Translate("newest-on-top"); }
					} else {
						if (so.Value == "asc") { so.Name = TranslationProvider.Translate("sort-a-z"); }
						if (so.Value == "desc") { so.Name = TranslationProvider.Translate("sort-z-a"); }
					}
					
				}

				// Announces the sort property again so bindings that depend on it refresh.
				App.UserSettings.RaisePropertyChanged("LibrarySortProperty");
			}


		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			App.CustomStyleCheckRules.CustomRules = this.customRulesTextBox.Text;
			CloseDialog();
		}

		private void ShowStyleCheckRulesHelpButton_Click(object sender, RoutedEventArgs e)
		{
				MainWindow.ShowHelpFile("custom_patterns.htm");
		}
	}
}
