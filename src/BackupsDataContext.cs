/*
 * Holds the two backup lists a view binds to, one for a location and one for a single file, and
 * raises PropertyChanged when either list is replaced.
 */
using System;
using System.ComponentModel;

namespace talnelor {
	internal class BackupsDataContext: INotifyPropertyChanged {
		
		public event PropertyChangedEventHandler PropertyChanged;
		
#region Locations
		AsyncObservableCollection<Backup> locationBackups;
		public AsyncObservableCollection<Backup> LocationBackups {
			get => locationBackups;
			set => Set(ref locationBackups, value, "LocationBackups");
		}
#endregion
		
		
#region File
		AsyncObservableCollection<Backup> fileBackups;
		public AsyncObservableCollection<Backup> FileBackups {
			get => fileBackups;
			set => Set(ref fileBackups, value, "FileBackups");
		}
#endregion

		/// <summary>
		/// Skips the event when the new value equals the old one under the default comparer, so
		/// assigning the same list again stays silent.
		/// </summary>
		void Set<T> (ref T property, T value, String propertyName) {
			if (System.Collections.Generic.EqualityComparer<T>.Default.Equals (property, value))
				return;
			property = value;
			PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (propertyName));
		}
	}
}
