/*
 * Discovers document templates on disk, parses each one's property-list metadata, and reads its
 * HTML pieces on request. The list is observable and sorted, and the current selection is stored
 * in user settings. TemplatesManager scans the bundled folder and then the per-user folder, builds
 * a Template per valid bundle through ParsePlist and LoadLocalization, sorts the list and inserts
 * null entries as separators. CurrentTemplate resolves the selection by name on every read and
 * keeps IsCurrent flags in step when set. ExtractTemplate checks every entry path of a zip
 * archive, unpacks it into the user folder and then rescans.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Threading;
using Ionic.Zip;

namespace talnelor.templates
{
	/// <summary>
	/// One template bundle: ParsePlist fills the metadata from Info.plist, the Html methods read
	/// named HTML files from the Resources folder beside it, and CompareTo defines list order.
	/// </summary>
	public class Template : INotifyPropertyChanged, IComparable
	{
		public event PropertyChangedEventHandler PropertyChanged;

		public string FileName { get; set; }
		public string BundleIdentifier { get; set; }
		public string VersionString { get; set; }
		public string Name { get; set; }
		public string Header { get; set; }
		public string Footer { get; set; }
		public int HeaderHeight { get; set; }
		public int FooterHeight { get; set; }
		public string Document { get; set; }

		private bool _isCurrent;
		public bool IsCurrent
		{
			get { return _isCurrent; }
			set
			{
				Set(ref _isCurrent, value, "IsCurrent");
			}
		}

		/// <summary>
		/// Reads Resources/&lt;Document&gt;.html next to the plist; a missing file or a read error
		/// yields an empty string.
		/// </summary>
		public string HtmlDocument()
		{
			String filePath = Path.Combine(basePath(), Document) + ".html";

			try
			{
				if (File.Exists(filePath))
				{
					return File.ReadAllText(filePath);

				}
			}
			catch (Exception)
			{
				//ignore
			}
			return "";
		}

		public bool IsUserTemplate { get; set; }
		public int SortOrderInGroup { get; set; }

		/// <summary>
		/// Same lookup as HtmlDocument, keyed by Title; the path is built inside the try here, so a
		/// null Title also ends in an empty string.
		/// </summary>
		public String HtmlCover()
		{
			try
			{
				String filePath = Path.Combine(basePath(), Title) + ".html";
				if (File.Exists(filePath))
				{
					return File.ReadAllText(filePath);

				}
			}
			catch (Exception)
			{
				//ignore
			}
			return "";

		}

		/// <summary>
		/// Same lookup keyed by Header; HeaderHeight is parsed separately by ParsePlist.
		/// </summary>
		public String HtmlHeader()
		{
			try
			{
				string filePath = Path.Combine(basePath(), Header) + ".html";
				if (File.Exists(filePath))
				{
					return File.ReadAllText(filePath);

				}
			}
			catch (Exception)
			{
				//ignore
			}
			return "";
		}

		/// <summary>
		/// Same lookup keyed by Footer.
		/// </summary>
		public String HtmlFooter()
		{
			try
			{
				String filePath = Path.Combine(basePath(), Footer) + ".html";
				if (File.Exists(filePath))
				{
					return File.ReadAllText(filePath);

				}
			}
			catch (Exception)
			{
				//ignore
			}
			return "";
		}

		/// <summary>
		/// Unlike the style-check manager's Set, this raises PropertyChanged on every assignment,
		/// even when the value is unchanged.
		/// </summary>
		private void Set<T>(ref T property, T value, string propertyName)
		{
			property = value;

			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// FileName must already be set by ParsePlist; for FileName a/b/Info.plist this returns
		/// a/b/Resources.
		/// </summary>
		public string basePath()
		{
			return Path.Combine(Path.GetDirectoryName(FileName), "Resources");
		}

		public string Title { get; set; }

		public Template()
        {
		}

        /// <summary>
        /// Replaces Name with the localized CFBundleName from the .lproj folder whose base name
        /// equals the current culture's two-letter code, ignoring case; culture de matches de.lproj
        /// or DE.lproj. With no matching folder or key, Name stays as parsed.
        /// </summary>
        public void LoadLocalization(string resourcesPath)
        {
			var currentLanguage = Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
			var languageFolders = Directory.GetDirectories(resourcesPath, "*.lproj");

			foreach (var folder in languageFolders)
			{
				if(Path.GetFileNameWithoutExtension(folder).ToLower() == currentLanguage.ToLower())
				{
					var localization = new TemplateLocalization();
					localization.Load(folder);
					// SortOrderInGroup was ranked from the unlocalized name, so renaming here
					// leaves sort order alone, but CurrentTemplate matching uses this new Name.
					if (localization.Localizations.ContainsKey("CFBundleName"))
						Name = localization.Localizations["CFBundleName"];
				}
			}
		}

		/// <summary>
		/// Fixed ranks for six known names; any other name gets 10, placing it after them among
		/// bundled templates.
		/// </summary>
		private int getTemplateOrder()
        {
			switch (Name)
            {
				case "Sans":
					return 1;

				case "Serif":
					return 2;

				case "Mono":
					return 3;

				case "Duo":
					return 4;

				case "Quattro":
					return 5;

				case "GitHub":
					return 6;

				default:
					return 10;
			}
		}

		/// <summary>
		/// Returns true only when the plist yields a CFBundleName, a CFBundleIdentifier and an
		/// IATemplateDocumentFile whose .html exists under resourceDirectoryPath; other keys are
		/// optional, and properties stay set even on a false result.
		/// </summary>
		public bool ParsePlist(string path, string resourceDirectoryPath)
		{
			try
			{
				String lastKeyName = "";
				FileName = path;
				var doc = new System.Xml.XmlDocument();
				// A null resolver stops XmlDocument from fetching external DTDs or entities
				// referenced by the plist.
				doc.XmlResolver = null;
				doc.Load(path);
				bool hasName = false, hasDocument = false, hasBundleIdentifier = false;

				if (doc.DocumentElement.HasChildNodes)
				{
					// Each key element is followed by its value; the key name is remembered until
					// a later string or integer node consumes it.
					foreach (XmlNode node in doc.DocumentElement.FirstChild) //data in dictionary - "string" or "key"
					{
						if (node.Name == "key")
						{
							lastKeyName = node.InnerText;
							continue;
						}
						else
							if (node.Name == "string" || node.Name == "integer")
							{
							int i;
							switch (lastKeyName)
							{
								case "CFBundleName":
									Name = node.InnerText;
									hasName = true;
									// Ranked from the plist's own name, before LoadLocalization
									// can rename it.
									SortOrderInGroup = getTemplateOrder();
									break;

								case "IATemplateDocumentFile":
									Document = node.InnerText;
									//keep track if HTML file exists for template main document piece
									if (File.Exists(Path.Combine(resourceDirectoryPath, Document + ".html")))
									{
										hasDocument = true;
									}
									continue;

								case "IATemplateFooterFile":
									Footer = node.InnerText;
									continue;

								case "IATemplateFooterHeight":
									// TryParse leaves i at 0 when the text is not an integer, so a
									// bad height becomes 0.
									int.TryParse(node.InnerText, out i);
									FooterHeight = i;
									continue;

								case "IATemplateHeaderFile":
									Header = node.InnerText;
									continue;

								case "IATemplateHeaderHeight":
									i = 0;
									int.TryParse(node.InnerText, out i);
									HeaderHeight = i;
									continue;


								case "IATemplateTitleFile":
									Title = node.InnerText;
									continue;

								case "CFBundleShortVersionString":
									VersionString = node.InnerText;
									continue;

								case "CFBundleIdentifier":
									BundleIdentifier = node.InnerText;
									hasBundleIdentifier = true;
									continue;
							}
						}
					}
				}

				if (hasDocument == true && hasName == true && hasBundleIdentifier == true)
				{
					return (true);
				}
			}
			catch(Exception ex)
            {
				// Any load or parse error is shown to the user and reported as false.
				System.Windows.Forms.MessageBox.Show(ex.ToString());
			}

			return (false);
		}

        /// <summary>
        /// Bundled templates sort before user templates, bundled ones by SortOrderInGroup and user
        /// ones alphabetically by Name; bundled ranks 2 and 10 plus a user template A give rank 2,
        /// rank 10, A.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
			var me = this;
			var other = (Template)obj;

			if (me.IsUserTemplate == true && other.IsUserTemplate == false)
				return 1;

			if (me.IsUserTemplate == false && other.IsUserTemplate == true)
				return -1;

			if (me.IsUserTemplate == false && other.IsUserTemplate == false)
				return me.SortOrderInGroup.CompareTo(other.SortOrderInGroup);

			return me.Name.CompareTo(other.Name); //alphabetical among user templates
		}
    }

	/// <summary>
	/// The constructor scans disk at once, and GetTemplates reads CurrentTemplate, so
	/// App.UserSettings must be usable before construction.
	/// </summary>
	public class TemplatesManager : INotifyPropertyChanged
	{
		private ObservableCollection<Template> _templates;
		private Template _currentTemplate;

		public TemplatesManager()
		{
			_templates = new ObservableCollection<Template>();
			GetTemplates();
		}

		public ObservableCollection<Template> Templates
		{
			get
			{
				return _templates;
			}
		}

        public static string TemplatesFolder()
        {
			return Path.Combine(Utility.AssemblyFolder(), "Templates");
        }

		/// <summary>
		/// Uses the same per-user application data subfolder as CustomRulesFolder, with a Templates
		/// folder below it.
		/// </summary>
		public static string UserTemplatesFolder()
        {
			return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Inkwell Writer"), "Templates");
		}

		public Template CurrentTemplate
		{
			// Each read looks up the stored name again and returns the first matching template; an
			// empty list gives null.
			get
			{
				// Retrieve the current template from the settings
				String currentTemplateName = App.UserSettings.CurrentTemplate;

				// If we have an empty name then return the first template
				if (!string.IsNullOrEmpty(currentTemplateName))
				{
					foreach (Template t in _templates)
					{
						// Null items are the separator items
						if (t != null && t.Name == currentTemplateName)
						{
							return t;
						}
					}
				}

				// Default to the first template
				if (_templates.Count > 0)
				{
					return _templates[0];
				}
				else
				{
					return null;
				}
			}
			set
			{
				// Null is ignored. The old current loses its flag before the setting changes, then
				// the name is resolved again, so a value not in the list makes the first entry
				// current, and with shared names only the first match is flagged.
				if (value != null)
				{
					var current = CurrentTemplate;
					if (current != null)
					{
						current.IsCurrent = false;
					}
					App.UserSettings.CurrentTemplate = value.Name;
					current = CurrentTemplate;
					if (current != null)
					{
						current.IsCurrent = true;
					}
					NotifyPropertyChanged("CurrentTemplate");
				}
			}
		}

		/// <summary>
		/// Expects &lt;path&gt;/&lt;template&gt;/&lt;sub&gt;/&lt;content&gt;/Info.plist with a
		/// Resources folder beside it, falling back to
		/// &lt;path&gt;/&lt;template&gt;/&lt;sub&gt;/Info.plist; only the first subfolder at each
		/// level, as GetDirectories lists them, is examined.
		/// </summary>
		private void getTemplatesAtPath(string path, bool isUserTemplate)
        {
			if (Directory.Exists(path))
			{
				var templateFolders = Directory.GetDirectories(path);

				foreach (var templateFolder in templateFolders)
				{
					// Errors are caught per template folder, so one unreadable bundle does not
					// stop the scan.
					try
					{
						var subFolders = Directory.GetDirectories(templateFolder);
						if (subFolders.Length > 0)
						{
							var contentFolders = Directory.GetDirectories(subFolders[0]);
							//originally expected contents folder, but some added directly in Templates folder

							if (contentFolders.Length > 0 &&
								Directory.Exists(Path.Combine(contentFolders[0], "Resources")) &&
								File.Exists(Path.Combine(contentFolders[0], "Info.plist")))
							{
								var template = new Template();

								if (template.ParsePlist(Path.Combine(contentFolders[0], "Info.plist"), Path.Combine(contentFolders[0], "Resources")))
								{
									template.LoadLocalization(Path.Combine(contentFolders[0], "Resources"));
									// Set after ParsePlist, which does not read it; CompareTo
									// relies on it during sorting.
									template.IsUserTemplate = isUserTemplate == true;
									_templates.Add(template);
								}
							}
							else if (subFolders.Length > 0 &&
									Directory.Exists(Path.Combine(subFolders[0], "Resources")) &&
									File.Exists(Path.Combine(subFolders[0], "Info.plist")))
							{
								//mistake some makers seem to make: the Title, etc in subfolder as well
								var template = new Template();

								if (template.ParsePlist(Path.Combine(subFolders[0], "Info.plist"), Path.Combine(subFolders[0], "Resources")))
								{
									template.LoadLocalization(Path.Combine(subFolders[0], "Resources"));
									template.IsUserTemplate = isUserTemplate == true;
									_templates.Add(template);
								}
							}
						}
					}
					catch (Exception)
					{
						//ignore
					}
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(String propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (null != handler)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Inserts null separators by index into the sorted list: with at least 6 items a null goes
		/// at 5, then if the list, now one longer, exceeds 7 another goes at 7. Thus 8 templates
		/// become 10 entries, nulls at 5 and 7, original item 5 between them and originals 6 and 7
		/// after.
		/// </summary>
		private void insertSeparators()
        {
			//separates the bundled form the user (custom) templates
			if(_templates.Count >= 6)
            {
				_templates.Insert(5, null);
            }

			if(_templates.Count > 7)
            {
				_templates.Insert(7, null);
			}
        }

        /// <summary>
        /// Rebuilds from scratch; Sort must precede insertSeparators because separators go in by
        /// position, and the list holds null entries afterwards. New Template objects start with
        /// IsCurrent false, so only the resolved current one is flagged.
        /// </summary>
        public void GetTemplates()
		{
			_templates.Clear();
			getTemplatesAtPath(TemplatesFolder(), false);
			getTemplatesAtPath(UserTemplatesFolder(), true);
			_templates.Sort();
			insertSeparators();
			NotifyPropertyChanged("Templates");
			NotifyPropertyChanged("CurrentTemplate");

			var current = CurrentTemplate;
			if (current != null)
			{
				current.IsCurrent = true;
			}
		}

        /// <summary>
        /// Installs a zipped template into a user folder named after the archive without extension,
        /// so Foo.zip goes to &lt;user templates&gt;/Foo. Answering Yes to the overwrite prompt
        /// deletes the existing folder first; any failure is shown and the method returns without
        /// rescanning.
        /// </summary>
        public void ExtractTemplate(String templatePath)
        {
			var templateName = Path.GetFileNameWithoutExtension(templatePath);

			//first make sure user templates folder exists
			if (!Directory.Exists(UserTemplatesFolder()))
			{
				Directory.CreateDirectory(UserTemplatesFolder());
			}

			var extractDirectory = Path.Combine(UserTemplatesFolder(), templateName);
			if (Directory.Exists(extractDirectory))
            {
				var alert = MessageBox.Show(TranslationProvider.Translate("template-already-existing"), TranslationProvider.Translate("do-you-wish-to-continue"), MessageBoxButton.YesNo, MessageBoxImage.Question);
				if (alert == MessageBoxResult.No)
				{
					return; //quit if no
				}

				//recursively delete the old one before extracting to make sure we don't leave stray files
				try
                {
					Directory.Delete(extractDirectory, true);
				}
				catch(Exception)
                {
					MessageBox.Show(TranslationProvider.Translate("unable-to-remove-directory") + extractDirectory);
					return;
				}
			}
			
			//extract template files
			try
            {
				using(ZipFile zip = ZipFile.Read(templatePath))
                {
					// Every entry is checked before anything is written: its resolved full path
					// must lie under the target folder. The trailing separator keeps a sibling
					// such as Foo2 from passing as inside Foo, and entries whose .. segments climb
					// out are rejected.
					var extractRoot = Path.GetFullPath(extractDirectory);
					var extractPrefix = extractRoot.EndsWith(Path.DirectorySeparatorChar.ToString())
						? extractRoot
						: extractRoot + Path.DirectorySeparatorChar;

					foreach (ZipEntry entry in zip)
					{
						var targetPath = Path.GetFullPath(Path.Combine(extractRoot, entry.FileName));
						if (!targetPath.StartsWith(extractPrefix, StringComparison.OrdinalIgnoreCase) &&
							!string.Equals(targetPath, extractRoot, StringComparison.OrdinalIgnoreCase))
						{
							// Throwing here aborts before ExtractAll, so nothing is extracted,
							// though an existing folder was already deleted by this point.
							throw new IOException("Zip entry '" + entry.FileName + "' would be extracted outside of " + extractRoot);
						}
					}

					zip.ExtractAll(extractDirectory);
                }
            }
			catch(Exception ex)
            {
				MessageBox.Show(ex.ToString());
				return;
			}

			//refresh templates
			GetTemplates();

			// The rescan above adds the new template to the sorted list but does not make it
			// current.
			MessageBox.Show(TranslationProvider.Translate("template-install-success"));
		}
	}
}
