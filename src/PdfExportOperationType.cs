namespace talnelor
{
    /// <summary>
    /// Which part of the PDF an export operation prints.
    /// </summary>
    public enum PdfExportOperationType
    {
        Main,
        Cover,
        Header,
        Footer
    }
}
