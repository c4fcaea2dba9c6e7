using System.ComponentModel;
using Newtonsoft.Json;

namespace talnelor
{
    /// <summary>
    /// One snippet: typing Abbreviation followed by Tab or Space inserts Replacement (see
    /// SnippetManager.BuildSnippet for its placeholders).
    /// </summary>
    public class SnippetDefinition : INotifyPropertyChanged
    {
        private string abbreviation = "";
        private string replacement = "";
        private string savedAbbreviation = "";
        private string savedReplacement = "";

        public event PropertyChangedEventHandler PropertyChanged;

        public string Abbreviation
        {
            get { return abbreviation; }
            set
            {
                abbreviation = value;
                RaisePropertyChanged(nameof(Abbreviation));
            }
        }

        public string Replacement
        {
            get { return replacement; }
            set
            {
                replacement = value;
                RaisePropertyChanged(nameof(Replacement));
            }
        }

        /// <summary>
        /// True from "Add" until the snippet is first confirmed; not saved.
        /// </summary>
        [JsonIgnore]
        public bool IsNew { get; set; }

        /// <summary>
        /// A snippet can expand only with an abbreviation free of spaces and a replacement.
        /// </summary>
        public bool IsValid()
        {
            return !string.IsNullOrEmpty(Abbreviation) && !Abbreviation.Contains(" ") && !string.IsNullOrEmpty(Replacement);
        }

        public void SaveState()
        {
            savedAbbreviation = Abbreviation;
            savedReplacement = Replacement;
        }

        public void RestoreState()
        {
            Abbreviation = savedAbbreviation;
            Replacement = savedReplacement;
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
