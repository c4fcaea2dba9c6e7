using System.Windows;

namespace talnelor
{
    /// <summary>
    /// The editor's find and replace dialog: its options (FindReplaceSettings) and the editor it
    /// searches.
    /// </summary>
    public class FindReplaceDialog : Window
    {
        public MdEditor Editor { get; set; }

        public FindReplaceDialog(FindReplaceSettings settings)
        {
            DataContext = settings;
        }
    }
}
