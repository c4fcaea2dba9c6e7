namespace talnelor
{
    /// <summary>
    /// What BackupsDialog lists: the versions of one file, or the files of a library location.
    /// </summary>
    public enum BackupDialogMode
    {
        SingleFile,
        Location
    }
}
