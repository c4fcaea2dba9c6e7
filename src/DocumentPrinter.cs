using System.Windows.Documents;
using ICSharpCode.AvalonEdit;

namespace talnelor
{
    public static class DocumentPrinter
    {
        /// <summary>
        /// A FlowDocument of the editor's text, line by line, in the editor's font (for printing).
        /// </summary>
        public static FlowDocument CreateFlowDocumentForEditor(TextEditor editor)
        {
            Paragraph paragraph = new Paragraph();
            string[] lines = editor.Document.Text.Split('\n');
            for (int i = 0; i < lines.Length; i++) {
                if (i > 0) {
                    paragraph.Inlines.Add(new LineBreak());
                }
                paragraph.Inlines.Add(new Run(lines[i].TrimEnd('\r')));
            }
            FlowDocument document = new FlowDocument(paragraph);
            document.FontFamily = editor.FontFamily;
            document.FontSize = editor.FontSize;
            return document;
        }
    }
}
