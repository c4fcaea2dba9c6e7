namespace talnelor
{
    /// <summary>
    /// One page set to print: the html loaded into the export browser, the content filled into it
    /// (main document only), the page size and, for headers and footers, the page number.
    /// </summary>
    class PdfExportOperation
    {
        public string exportPath;
        public string html;
        public bool isMain;
        public PdfExportOperationType operationType;
        public string content;
        public PageSize pageSize;
        public int pageNumber;

        public PdfExportOperation(string exportPath, string html, bool isMain, PdfExportOperationType operationType)
        {
            this.exportPath = exportPath;
            this.html = html;
            this.isMain = isMain;
            this.operationType = operationType;
        }
    }
}
