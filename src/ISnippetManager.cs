/*
 * Declares a snippet store: its definitions, loading, saving and building AvalonEdit snippets.
 */
using ICSharpCode.AvalonEdit.Snippets;

namespace talnelor
{
    public interface ISnippetManager
    {
        SnippetDefinitionCollection Snippets { get; }

        void Initialize();

        void Save();

        Snippet BuildSnippet(string snippetText);
    }
}
