namespace talnelor
{
    /// <summary>
    /// What closed a MessageBoxDialog: its close button or one of its two buttons.
    /// </summary>
    public enum MessageBoxDialogResult
    {
        Close,
        Button1,
        Button2
    }
}
