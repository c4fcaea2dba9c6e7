/*
 * Holds four boolean find/replace options and raises PropertyChanged only when one of them
 * actually changes, so anything bound to them can refresh.
 */
using System.ComponentModel;


namespace talnelor
{
  public class FindReplaceSettings : INotifyPropertyChanged
  {

    /// <summary>
    /// All four options start false, since the constructor assigns nothing.
    /// </summary>
    private bool _caseSensitive;
    private bool _wholeWord;
    private bool _useRegex;
    private bool _useWildcards;

    public FindReplaceSettings()
    {
    }

    public void Save()
    {
    }

    public bool CaseSensitive
    {
      get { return _caseSensitive; }
      set { Set(ref _caseSensitive, value, nameof(CaseSensitive)); }
    }

    public bool WholeWord
    {
      get { return _wholeWord; }
      set { Set(ref _wholeWord, value, nameof(WholeWord)); }
    }

    public bool UseRegex
    {
      get { return _useRegex; }
      set { Set(ref _useRegex, value, nameof(UseRegex)); }
    }

    public bool UseWildcards
    {
      get { return _useWildcards; }
      set { Set(ref _useWildcards, value, nameof(UseWildcards)); }
    }

    public event PropertyChangedEventHandler PropertyChanged;
    private void OnPropertyChanged(string propertyName)
    {
      // The null-conditional call skips raising when no handler is subscribed.
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Compares with the type's default equality comparer and returns early on equal values, so
    /// setting an option that is already true raises no event; otherwise it stores the value first,
    /// then notifies.
    /// </summary>
    private void Set<T>(ref T property, T value, string propertyName)
    {
      if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(property, value)) return;
      property = value;
      OnPropertyChanged(propertyName);
    }
  }
}
