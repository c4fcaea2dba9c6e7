using System.Windows.Input;

namespace talnelor
{
    /// <summary>
    /// Space expands the abbreviation before the caret; otherwise the space goes to the text area as
    /// typed text.
    /// </summary>
    public class SnippetSpaceCommand : BaseSnippetCommand
    {
        public SnippetSpaceCommand(MdEditor editor, ICommand baseCommand, SnippetManager snippetManager)
            : base(editor, baseCommand, snippetManager)
        {
        }

        public override void Execute(object parameter)
        {
            if (!ExpandSnippet())
            {
                TextCompositionManager.StartComposition(new TextComposition(InputManager.Current, editor.TextArea, " "));
            }
        }
    }
}
