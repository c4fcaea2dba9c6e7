using System.Collections.Concurrent;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace talnelor
{
    /// <summary>
    /// The operations of one PDF export: the queue still to print, the one printing, which parts
    /// were made, and the printed main PDF the parts are merged with.
    /// </summary>
    class PdfExportOperationsSet
    {
        public bool HasCover { get; set; }
        public bool HasHeader { get; set; }
        public bool HasFooter { get; set; }

        public ConcurrentQueue<PdfExportOperation> ExportOperations { get; } = new ConcurrentQueue<PdfExportOperation>();

        public PdfExportOperation CurrentOperation { get; set; }

        public XPdfForm mainForm;
        public PdfDocument mainDocument;

        public int TotalPages { get; set; }
    }
}
