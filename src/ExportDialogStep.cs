namespace talnelor
{
    /// <summary>
    /// The step an export dialog shows.
    /// </summary>
    public enum ExportDialogStep
    {
        None = 0,
        GettingUserInfos,
        InProgress,
        Finished,
        Canceled,
        Failed
    }
}
