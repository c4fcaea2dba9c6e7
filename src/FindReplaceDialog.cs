using System.Windows;

namespace talnelor
{
    /// <summary>
    /// The editor's find and replace dialog: its options (FindReplaceSettings) and the editor it
    /// searches.
    /// </summary>
    public class FindReplaceDialog : Window
    {
        private FindReplaceSettings settings;

        public MdEditor Editor { get; set; }

        public FindReplaceDialog(FindReplaceSettings settings)
        {
            this.settings = settings;
            DataContext = settings;
        }
    }
}
