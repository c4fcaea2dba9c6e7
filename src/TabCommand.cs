using System.Windows.Input;

namespace talnelor
{
    /// <summary>
    /// Tab expands the abbreviation before the caret, or indents a list item by one level.
    /// </summary>
    public class TabCommand : BaseSnippetCommand
    {
        public TabCommand(MdEditor editor, ICommand baseCommand, SnippetManager snippetManager)
            : base(editor, baseCommand, snippetManager)
        {
        }

        public override void Execute(object parameter)
        {
            if (ExpandSnippet())
            {
                return;
            }
            if (editor.SelectionLength == 0 && ListItemRegex.IsMatch(CaretLineText()))
            {
                editor.Document.Insert(CaretLine().Offset, "\t");
                return;
            }
            ExecuteBaseCommand(parameter);
        }
    }
}
