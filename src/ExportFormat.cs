namespace talnelor
{
    /// <summary>
    /// The kind of file an exporter writes; it picks the save dialog's extension and filter.
    /// </summary>
    public enum ExportFormat
    {
        Pdf,
        Word,
        Html
    }
}
