/*
 * Keeps one user-editable text of custom style-check rules and persists it to a text file in the
 * settings folder. Assigning a different CustomRules raises PropertyChanged, then
 * CustomRulesChanged, then writes the file, so each change is saved right away. Load reads the
 * file into a new instance. If the file is absent, it first saves a default instance so the file
 * exists.
 */
using System;
using X = System.Xml;
using IO = System.IO;
using Data = System.Data;
using Prop = System.ComponentModel;
using Coll = System.Collections.Generic;

namespace talnelor.StyleCheck
{
	public class CustomStyleCheckRulesManager : Prop.INotifyPropertyChanged, ICloneable, IEquatable<CustomStyleCheckRulesManager>
	{
		private String customRules;
		public String CustomRules
		{
			get
			{
				return customRules;
			}
			set
			{
				if (value != customRules)
				{
					// Set also skips equal values; this outer check keeps CustomRulesChanged and
					// Save from running when nothing changed.
					Set(ref customRules, value, "CustomRules");
					CustomRulesChanged?.Invoke(this, new EventArgs());
					Save();
				}
			}
		}

		public event Prop.PropertyChangedEventHandler PropertyChanged;
		public event EventHandler CustomRulesChanged;

		public void RaisePropertyChanged(String property)
		{
			PropertyChanged?.Invoke(this, new Prop.PropertyChangedEventArgs(property));
		}

		private void Set<T>(ref T property, T value, string propertyName)
		{
			if (Coll.EqualityComparer<T>.Default.Equals(property, value))
				return;
			property = value;

			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new Prop.PropertyChangedEventArgs(propertyName));
		}

		public object Clone()
		{
			return (MemberwiseClone());
		}

		public bool Equals(CustomStyleCheckRulesManager other)
		{
			// Two managers are equal when their hash codes match, and those depend only on
			// CustomRules.
			return (other != null && GetHashCode() == other.GetHashCode());
		}

		public override int GetHashCode()
		{
			// A null text hashes to 1, since 1 ^ 0 is 1.
			return (1 ^ (CustomRules?.GetHashCode() ?? 0));
		}

		public static string CustomRulesFolder()
        {
			return IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Inkwell Writer");
		}

		public static string CustomRulesFile()
		{
			return (IO.Path.Combine(Settings.UserSettings.SettingsFolder(), "custom_style_check_rules.txt"));
		}

		public void Save()
		{
			try
			{
				// Write failures are swallowed, so callers get no signal and the previous file
				// content stays.
				IO.File.WriteAllText(CustomRulesFile(), CustomRules);
			}
			catch (Exception) { }
		}

		private static CustomStyleCheckRulesManager CreateDefaultCustomRules()
		{
			try
			{
				var manager = new CustomStyleCheckRulesManager();
				manager.Save();
				return (manager);
			}
			catch (Exception)
			{
				return (null);
			}
		}

		public static CustomStyleCheckRulesManager Load()
		{
			try
			{
				if (!IO.File.Exists(CustomRulesFile()))
				{
					// Saving a fresh instance creates the file so the read below finds it; if that
					// save failed silently, ReadAllText throws and the catch path runs.
					CreateDefaultCustomRules();
				}

				var customRulesFromFile = IO.File.ReadAllText(CustomRulesFile());
				if (customRulesFromFile == null)
				{
					return (CreateDefaultCustomRules());
				}

				// The initializer goes through the CustomRules setter, so loading writes the same
				// text back to the file via Save.
				return (new CustomStyleCheckRulesManager() { CustomRules = customRulesFromFile });
			}
			catch (Exception e)
			{
				// On a read error the user sees the error with the file path, and a new default
				// instance, which also calls Save, is returned; that is null only if creating it
				// throws.
				Utility.ShowParseError(e, CustomRulesFile());
				return (CreateDefaultCustomRules());
			}
		}
	}
}
