/*
 * Each Backup is one saved snapshot of a text body, stored as a SQLite row keyed by a random
 * identifier. Every setter goes through Set, so bound views refresh only on real changes. Location
 * is held in memory only, and with Path it yields the display path PathInLocation. Backups sort by
 * Date, while equality and hashing use Identifier, Date and Path but not Body.
 */
using System;
using System.Runtime;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;

using SQLite;

namespace talnelor {
    
	public class Backup: IComparable, INotifyPropertyChanged {
		public event PropertyChangedEventHandler PropertyChanged;		
		
		String identifier;
		[PrimaryKey]
		public String Identifier {
			get => identifier;
			set => Set(ref identifier, value, "Identifier");
		}
		
		String body;
		public String Body {
			get => body;
			set => Set(ref body, value, "Body");
		}
		
		DateTime date;
		public DateTime Date {
			get => date;
			set => Set(ref date, value, "Date");
		}
		

		String path;
		public String Path {
			get => path;
			set => Set (ref path, value, "Path");
		}

		/// <summary>
		/// Marked Ignore, so SQLite does not store it; it has to be set again after loading before
		/// PathInLocation can shorten the folder.
		/// </summary>
		[Ignore]
		public String Location {
			get => location;
			set => Set (ref location, value, "Location");
		}

		[Ignore]
		public String Filename {
			get => System.IO.Path.GetFileName(path);
		}

		// get the path for display relative to the root folder
		[Ignore]
		public String PathInLocation {
			get {
				var dir = System.IO.Path.GetDirectoryName (path);
				// Example: path /home/u/notes/a/b.txt with location /home/u/notes gives dir
				// /home/u/notes/a, remainder /a and result notes/a. With the default empty
				// location the prefix test always passes and the result equals dir.
				if (dir.StartsWith (location)) {
					var remainder = dir.Substring (location.Length);
					return System.IO.Path.GetFileName (location) + remainder;
				}
				return dir;
			}
		}
		
		String locationIdentifier = "";
		public String LocationIdentifier {
			get => locationIdentifier;
			set => Set(ref locationIdentifier, value, "LocationIdentifier");
		}
		
		String locationDisplayName = "";
		public String LocationDisplayName {
			get => locationDisplayName;
			set => Set(ref locationDisplayName, value, "LocationDisplayName");
		}
		
		String locationRelativePath = "";
		public String LocationRelativePath {
			get => locationRelativePath;
			set => Set(ref locationRelativePath, value, "LocationRelativePath");
		}
		
		String location = "";
		
		/// <summary>
		/// SQLite-net needs a parameterless constructor to build rows; it starts with a
		/// 32-hex-digit identifier and the current time, which loaded column values then overwrite.
		/// </summary>
		public Backup() {
			date = DateTime.Now;
			identifier = Guid.NewGuid().ToString("N");
		}
		
		public Backup(String _path, String _text) {
			if (String.IsNullOrEmpty(_path)) {
				_path = TranslationProvider.Translate("Untitled");
			}
			

			date = DateTime.Now;
			path = _path;
			identifier = Guid.NewGuid().ToString("N");
			Body = _text;
		}
		public override String ToString() {
			return Date.ToString() + " " + Path;
		}
		void Set<T> (ref T property, T value, String propertyName) {
			if (EqualityComparer<T>.Default.Equals (property, value))
				return;
			property = value;
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
		}
		int IComparable.CompareTo(object obj) {
			Backup b = obj as Backup;
			return date.CompareTo (b.Date);
		}

		public override bool Equals (object obj) {
			var b = obj as Backup;
			if (b == null)
				return false;
			if (identifier != b.Identifier)
				return false;
			if (date != b.Date)
				return false;
			if (path != b.Path)
				return false;

			return true;
		}

		/// <summary>
		/// Built from the same three fields as Equals, so backups that compare equal also hash
		/// alike.
		/// </summary>
		public override int GetHashCode() {
			return 7 ^ Identifier.GetHashCode () ^ Date.GetHashCode () ^ Path.GetHashCode ();
		}
	}
}
