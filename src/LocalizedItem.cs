/*
 * Pairs a display name with a value. Only changes to Name raise PropertyChanged, and ToString
 * returns the name so list controls display it.
 */
using System.ComponentModel;

namespace talnelor
{
	public class LocalizedItem : INotifyPropertyChanged
	{
		string name;

		public string Name
		{
			get { return name; }
			set
			{
				name = value;
				OnPropertyChanged("Name");
			}
		}
		public string Value { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		public override string ToString()
		{
			return name;
		}
	}
}
