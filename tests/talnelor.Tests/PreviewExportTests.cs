using System.Diagnostics;
using System.IO;
using talnelor;
using Xunit;

public class PreviewExportTests
{
    static string Resource(string name)
    {
        using (var stream = typeof(OffsetsMappingManager).Assembly.GetManifestResourceStream("talnelor.Resources." + name))
        {
            return stream == null ? null : new StreamReader(stream).ReadToEnd();
        }
    }

    // The preview, the PDF export and the Word export load these by name; a missing one reads as
    // empty and leaves the preview blank or the math unset.
    [Theory]
    [InlineData("Template.js")]
    [InlineData("custom.js")]
    [InlineData("scrollhelpers.js")]
    [InlineData("windows.js")]
    [InlineData("pdfviewer.html")]
    [InlineData("purify.min.js")]
    [InlineData("imagesLoaded.js")]
    [InlineData("KaTeX.js")]
    [InlineData("KaTeX.css")]
    [InlineData("copy-tex.js")]
    [InlineData("copy-tex.css")]
    [InlineData("mhchem.js")]
    [InlineData("pdf.js")]
    [InlineData("pdf.worker.js")]
    [InlineData("viewer.js")]
    [InlineData("viewer.css")]
    public void WebResourceIsEmbeddedUnderTheNameTheCodeAsks(string name)
    {
        Assert.False(string.IsNullOrEmpty(Resource(name)));
    }

    // The preview injects windows.css inside a single-quoted script string.
    [Fact]
    public void WindowsCssHoldsNoQuoteOrBackslash()
    {
        Assert.DoesNotContain('\'', Resource("windows.css"));
        Assert.DoesNotContain('\\', Resource("windows.css"));
    }

    // The PDF export fills cover, header and footer through Template.js the way
    // WebKitPdfExporter.runPostLoadScript and getSetDateJs call it: the formats asked by the
    // data-date elements, then the date for each format as a JSON string, the title and the page
    // number as text, the document as html.
    [Fact]
    public void TemplateJsFillsTheElementsMarkedWithEachKey()
    {
        var script = @"
var elements = [{'data-title': ''}, {'data-date': ''}, {'data-date': 'yyyy'}, {'data-page-number': ''}, {'data-document': ''}]
    .map(function (attributes) { return { getAttribute: function (name) { return attributes[name]; }, attributes: attributes }; });
var document = { querySelectorAll: function (selector) {
    return elements.filter(function (element) { return selector.slice(1, -1) in element.attributes; }); } };
" + Resource("Template.js") + @"
var formats = Template.getFormatsForKey('date');
Template.updateContent(""{\""date\"":{\""default\"":\""1 May 2024\"",\""yyyy\"":\""2024\""}}"");
Template.updateContentForKey(""title"", ""Notes"");
Template.updateContentForKey(""page-number"", ""2"");
Template.updatePlainContentForKey(""document"", ""<p>Text</p>"", false);
console.log(formats + ' ' + JSON.stringify(elements.map(function (e) { return e.textContent || e.innerHTML; })));
";
        var node = Process.Start(new ProcessStartInfo("node") { RedirectStandardInput = true, RedirectStandardOutput = true });
        node.StandardInput.Write(script);
        node.StandardInput.Close();
        var output = node.StandardOutput.ReadToEnd();
        node.WaitForExit();

        Assert.Equal("[\"default\",\"yyyy\"] [\"Notes\",\"1 May 2024\",\"2024\",\"2\",\"<p>Text</p>\"]", output.Trim());
    }

    // Letter is 215900 by 279400, 21.59 by 27.94 cm; its pixel size keeps the fraction of a cm.
    [Fact]
    public void LetterPixelSizeKeepsTheFraction()
    {
        var letter = PagesSizeManager.GetPageSizeFromName("Letter");
        Assert.Equal((607, 785), (letter.PixelsWidth, letter.PixelsHeight));
    }
}
