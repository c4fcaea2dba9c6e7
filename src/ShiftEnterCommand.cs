using System.Windows.Input;

namespace talnelor
{
    /// <summary>
    /// Shift+Enter breaks the line without continuing a list or quote.
    /// </summary>
    public class ShiftEnterCommand : BaseSnippetCommand
    {
        public ShiftEnterCommand(MdEditor editor, ICommand baseCommand)
            : base(editor, baseCommand, null)
        {
        }

        public override void Execute(object parameter)
        {
            ExecuteBaseCommand(parameter);
            editor.RaiseEnterKeyPressed();
            editor.EnsureCaretAndScrollPosition();
        }
    }
}
