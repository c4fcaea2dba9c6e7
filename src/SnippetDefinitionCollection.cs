using System.Collections.ObjectModel;

namespace talnelor
{
    /// <summary>
    /// The user's snippets, as listed in the snippets dialog.
    /// </summary>
    public class SnippetDefinitionCollection : ObservableCollection<SnippetDefinition>
    {
    }
}
