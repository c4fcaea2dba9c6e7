/*
 * Exercises the Markdown path from source text to HTML: a Markdig pipeline built with the
 * converter's extensions, MarkDownConverter's metadata and comment stripping, statistics and
 * transclusion, offset mapping, page sizes and templates. Objects whose constructors reach
 * settings or UI are made with RuntimeHelpers.GetUninitializedObject, and the Set helper gives
 * them, by reflection, the fields each tested path reads. Transclusion tests write files into a
 * fresh folder from TempFolder and install a hand-built SdApp singleton whose current file is
 * doc.md in that folder, so block lines resolve there. Every test that creates a folder deletes it
 * at its end.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Markdig;
using Markdig.Extensions;
using Markdig.Extensions.AutoIdentifiers;
using Markdig.Extensions.EmphasisExtras;
using Markdig.Extensions.Mathematics;
using Markdig.Extensions.SmartyPants;
using talnelor;
using talnelor.templates;
using Xunit;

public class MarkdownTests
{
    // The full pipeline as MarkDownConverter builds it (its constructor reads App.UserSettings,
    // which cannot load here).
    static MarkdownPipeline Pipeline()
    {
        // UsePreciseSourceLocation makes Markdig keep exact source spans; the data-source-index
        // values checked in the first test are compared with exact character offsets found with
        // IndexOf in the input.
        var builder = new MarkdownPipelineBuilder().UsePipeTables().UseTaskLists().UseEmphasisExtras(EmphasisExtraOptions.Default).UsePreciseSourceLocation().UseFootnotes().UseAutoIdentifiers(AutoIdentifierOptions.Default);
        // Each call builds a new builder and new extension instances, so state kept inside an
        // extension, such as the TOC entries, does not pass between tests that each call Pipeline.
        builder.Extensions.AddIfNotAlready<TocExtension>();
        builder.Extensions.AddIfNotAlready<PageBreakExtension>();
        builder.Extensions.AddIfNotAlready<HashTagExtension>();
        builder.Extensions.AddIfNotAlready<iASmartyPantsExtension>();
        builder.Extensions.AddIfNotAlready<iAMathExtension>();
        builder.Extensions.AddIfNotAlready<CitationsExtension>();
        builder.Extensions.AddIfNotAlready<MetaDataExtension>();
        return builder.Build();
    }

    // A converter for the paths that read no setting; its constructor reads App.UserSettings.
    static MarkDownConverter Converter()
    {
        // Skipping the constructor leaves every field at null or zero; MetaData is given an empty
        // collection here, and each test sets any other field it needs itself.
        var converter = (MarkDownConverter)RuntimeHelpers.GetUninitializedObject(typeof(MarkDownConverter));
        converter.MetaData = new ObservableCollection<MetaDataItem>();
        return converter;
    }

    [Fact]
    public void ConvertsADocumentWithTheOwnExtensionsAndSourceIndexes()
    {
        // One input reaches every custom extension: two metadata lines, a TOC marker, two
        // headings, a hashtag, plain and doubled quotes, inline math with a footnote reference, a
        // +++ page break, a pipe table and the footnote text.
        var md = "Title: Report\nAuthor: Ann\n\n{{TOC}}\n\n# One\n\nA #idea, \"quoted\", \"\"Book\"\" and $x^2$.[^1]\n\n+++\n\n## Two\n\n| a | b |\n|---|---|\n| 1 | 2 |\n\n[^1]: Note.\n";
        var html = Markdown.ToHtml(md, HtmlConversionOptions.GenerateSourceIndex, Pipeline());

        // Metadata lines at the top are removed from the output, so the value Report never
        // appears.
        Assert.DoesNotContain("Report", html);
        // The TOC nests Two under One and carries the source index of the {{TOC}} marker itself.
        Assert.Contains("<nav class=\"toc\" data-source-index=\"" + md.IndexOf("{{TOC}}") + "\"><ul><li><a href=\"#one\">One</a><ul><li><a href=\"#two\">Two</a></li></ul></li></ul></nav>", html);
        Assert.Contains("<h1 id=\"one\" data-source-index=\"" + md.IndexOf("# One") + "\">One</h1>", html);
        Assert.Contains("<span class=\"hashtag\">#idea</span>", html);
        Assert.Contains("&ldquo;quoted&rdquo;", html);
        // Doubled quotes become a cite element rather than nested smart quotes.
        Assert.Contains("<cite>Book</cite>", html);
        // Inline $...$ math is emitted inside a math span with \( and \) delimiters and the TeX
        // text kept as written.
        Assert.Contains("<span class=\"math\">\\(x^2\\)</span>", html);
        Assert.Contains("<div class=\"page-break\" style=\"page-break-after: always;\" data-source-index=\"" + md.IndexOf("+++") + "\"></div>", html);
        Assert.Contains("<table data-source-index=\"" + md.IndexOf("| a") + "\">", html);
        Assert.Contains("class=\"footnote-ref\"", html);

        // With HtmlConversionOptions.None the same pipeline emits no source index at all, so the
        // attribute depends on the option, not on the extensions.
        Assert.DoesNotContain("data-source-index", Markdown.ToHtml(md, HtmlConversionOptions.None, Pipeline()));
    }

    [Fact]
    public void TocShowsTheHeadingsOfTheCurrentDocumentOnceEntriesAreCleared()
    {
        var pipeline = Pipeline();
        // Converting with the same pipeline leaves Old among the TocExtension entries, and the
        // next document's TOC still lists it; this assertion pins that carry-over.
        Markdown.ToHtml("# Old\n", HtmlConversionOptions.None, pipeline);
        Assert.Contains("#old", Markdown.ToHtml("{{TOC}}\n\n# New\n", HtmlConversionOptions.None, pipeline));

        // On a reused pipeline ClearEntries has to run between documents; after it the TOC lists
        // New and not Old.
        foreach (var extension in pipeline.Extensions)
        {
            (extension as TocExtension)?.ClearEntries();
        }
        var html = Markdown.ToHtml("{{TOC}}\n\n# New\n", HtmlConversionOptions.None, pipeline);
        Assert.DoesNotContain("#old", html);
        Assert.Contains("<a href=\"#new\">New</a>", html);
    }

    /// <summary>
    /// A tag needs a space or the line start before the # and a letter or digit after it: page#2
    /// and a lone # stay text, and # followed by a space at the line start is still a heading.
    /// </summary>
    [Theory]
    [InlineData("a #tag-1 b", "<p>a <span class=\"hashtag\">#tag-1</span> b</p>")]
    [InlineData("#start here", "<p><span class=\"hashtag\">#start</span> here</p>")]
    [InlineData("page#2 and # alone", "<p>page#2 and # alone</p>")]
    [InlineData("# Heading", "<h1 id=\"heading\">Heading</h1>")]
    public void HashTagsFollowASpaceAndStartWithALetterOrDigit(string md, string expected)
    {
        Assert.Equal(expected, Markdown.ToHtml(md, HtmlConversionOptions.None, Pipeline()).Trim());
    }

    [Fact]
    public void HiddenHashTagsAreLeftOut()
    {
        var pipeline = Pipeline();
        foreach (var extension in pipeline.Extensions)
        {
            // Hide drops the tag text but keeps the spaces on both sides, hence the double space
            // in the expected output.
            if (extension is HashTagExtension hashTags) hashTags.Hide = true;
        }
        Assert.Equal("<p>a  b</p>", Markdown.ToHtml("a #tag b", HtmlConversionOptions.None, pipeline).Trim());
    }

    /// <summary>
    /// Metadata is read only from the first line on: key lines after body text stay a paragraph, a
    /// heading line is not a key and makes the next line plain text, and a line with no key right
    /// after a key line is body text even without a blank line.
    /// </summary>
    [Theory]
    [InlineData("Title: A\nKey: B\n\nBody", "<p>Body</p>")]
    [InlineData("Body text\n\nTitle: A", "<p>Body text</p>\n<p>Title: A</p>")]
    [InlineData("# Title: A\nKey: B", "<h1 id=\"title-a\">Title: A</h1>\n<p>Key: B</p>")]
    [InlineData("Title: A\nline two", "<p>line two</p>")]
    public void OnlyTheKeyValueLinesAtTheTopAreMetaData(string md, string expected)
    {
        Assert.Equal(expected, Markdown.ToHtml(md, HtmlConversionOptions.None, Pipeline()).Trim());
    }

    [Fact]
    public void QuoteEntitiesComeFromTheSmartyPantsMapping()
    {
        var pipeline = Pipeline();
        foreach (var extension in pipeline.Extensions)
        {
            if (extension is iASmartyPantsExtension smarty)
            {
                // The mapping of the live extension can be changed after Build, and the new
                // entries are used on the next conversion.
                smarty.Options.Mapping[SmartyPantType.LeftDoubleQuote] = "&bdquo;";
                smarty.Options.Mapping[SmartyPantType.RightDoubleQuote] = "&ldquo;";
            }
        }
        Assert.Equal("<p>&bdquo;Hallo&ldquo;</p>", Markdown.ToHtml("\"Hallo\"", HtmlConversionOptions.None, pipeline).Trim());
    }

    /// <summary>
    /// A %% line is removed together with its line break, in LF and CRLF text alike, while a blank
    /// line before it stays.
    /// </summary>
    [Theory]
    [InlineData("Title: A\nGoal: 500 words\n\nText\n%% note\nMore", "\n\nText\nMore")]
    [InlineData("Text\n\n%% after an empty line\nEnd", "Text\n\nEnd")]
    [InlineData("Text\r\n\r\n%% crlf\r\nEnd\r\n", "Text\r\n\r\nEnd\r\n")]
    public void StripsMetaDataAndCommentLines(string md, string expected)
    {
        Assert.Equal(expected, Converter().stripMetaDataAndComments(md));
    }

    [Fact]
    public void MetaDataKeysAndTheGoalAreRead()
    {
        var converter = Converter();
        converter.stripMetaDataAndComments("Title: My Book\nGoal: 1 word\n\nText");
        Assert.Equal("My Book", converter.getMetaDataValueForKey("title"));
        // The key written as Title is found by the lowercase name, Goal reads 1 from 1 word, and a
        // key that is absent yields an empty string rather than null.
        Assert.Equal(1, converter.GoalWords);
        Assert.Equal("", converter.getMetaDataValueForKey("author"));
    }

    [Fact]
    public void StatsOfAnEmptyTextAreZero()
    {
        var converter = Converter();
        // html is private and normally filled by conversion; setting it directly lets updateStats
        // run on a chosen string.
        var html = typeof(MarkDownConverter).GetField("html", BindingFlags.NonPublic | BindingFlags.Instance);
        html.SetValue(converter, "<p>One two. Three.</p>");
        converter.updateStats();
        // Tags are scrubbed before counting: One two. Three. has three words, 15 characters
        // counting spaces and periods, and two sentences.
        Assert.Equal((3, 15, 2), (converter.Words, converter.Chars, converter.Sentences));

        html.SetValue(converter, "");
        converter.updateStats();
        Assert.Equal((0, 0, 0), (converter.Words, converter.Chars, converter.Sentences));
    }

    [Fact]
    public void StatsCountNbspAsASpaceAndSentencesBySeparators()
    {
        // &nbsp; becomes a plain space before counting.
        Assert.Equal("one two", MarkDownConverter.scrubHtml("<p>one&nbsp;two</p>"));
        // ?! ends a single sentence, and the trailing Three without a period still counts as the
        // third.
        Assert.Equal(3, Converter().countSentences("One. Two?! Three"));
        // 400 words in 2 minutes 40 seconds is 150 words a minute; 60 words at that rate give the
        // 24 seconds of the compact form.
        Assert.Equal("2 minutes, 40 seconds reading time", MarkdownStats.LocalizedReadingTime(400, StatsDisplayMode.Full));
        Assert.Equal("0 min, 24 s", MarkdownStats.LocalizedReadingTime(60, StatsDisplayMode.Compact));
    }

    // PreProcess reads the current file from SdApp, whose FileManager opens the backups database
    // (with a WPF MessageBox) and cannot be made here, nor can a FileItem (its outline collection
    // is WPF): the singleton holds a FileManager with only the current item's path and the source
    // languages. The converter gets the fields its constructor
    // sets (the constructor reads App.UserSettings).
    static MarkDownConverter Transcluding(string folder)
    {
        var current = RuntimeHelpers.GetUninitializedObject(typeof(FileItem));
        Set(current, "_filePath", Path.Combine(folder, "doc.md"));
        var files = (FileManager)RuntimeHelpers.GetUninitializedObject(typeof(FileManager));
        typeof(FileManager).GetProperty("CurrentItem").SetValue(files, current);
        Set(files, "sourceLanguages", new Dictionary<string, string> { ["cs"] = "csharp" });
        var app = RuntimeHelpers.GetUninitializedObject(typeof(SdApp));
        Set(app, "fileMngr", files);
        // oSingleton is static, so this instance stays installed for any later test in the process
        // that reads SdApp.
        typeof(SdApp).GetField("oSingleton", Private).SetValue(null, app);

        var converter = Converter();
        // The pattern takes leading tabs and spaces, then a path that starts with up to two dots
        // and a slash and ends in an alphanumeric extension followed by whitespace or the line
        // end; group 4 captures the extension.
        Set(converter, "contentBlockPathRegex", new Regex("^([\\t\\ \\ ]*)((\\.{0,2}/.*?\\.([a-zA-Z0-9]+)(?=\\s|$)))"));
        Set(converter, "transcludedFiles", new Dictionary<string, bool>());
        // Both this table and the FileManager's map cs to csharp, matching the language-csharp
        // class expected below.
        Set(converter, "languagesMapping", new Dictionary<string, string> { ["cs"] = "csharp" });
        return converter;
    }

    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>
    /// The field is looked up on the object's runtime type, so a private field declared only on a
    /// base type would not be found.
    /// </summary>
    static void Set(object target, string field, object value) => target.GetType().GetField(field, Private).SetValue(target, value);

    // The leading '/' of a block line is dropped and the path made relative to the current file.
    [Fact]
    public void TranscludedCsvAndSourceFilesReplaceTheirLines()
    {
        var folder = TempFolder();
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "table.csv"), "a,b\n1,2\n");
        File.WriteAllText(Path.Combine(folder, "hello.cs"), "class A {}");

        // The CSV line becomes a table and the .cs line a code block, so the path text hello.cs is
        // gone from the preprocessed Markdown.
        var md = Transcluding(folder).PreProcess("para\n/table.csv\n/hello.cs\n", false, new List<OffsetMapping>());
        var html = Markdown.ToHtml(md, HtmlConversionOptions.None, Pipeline());

        Assert.DoesNotContain("hello.cs", md);
        // StartsWith shows the table follows the paragraph directly, with nothing left over from
        // the block line.
        Assert.StartsWith("<p>para</p>\n<table>", html);
        Assert.Contains("<pre><code class=\"language-csharp\">class A {}", html);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void RepeatedBlockLinesMapToTheirOwnLines()
    {
        var folder = TempFolder();
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "c.md"), "C\n");
        var mappings = new List<OffsetMapping>();

        // In see /c.md the path does not start the line, so only the two later lines are
        // transcluded.
        Transcluding(folder).PreProcess("see /c.md\n/c.md\n/c.md\n", false, mappings);

        // see /c.md plus its break is 10 characters and /c.md plus its break is 6, so the block
        // lines start at 10 and 16; each repeated line keeps its own offset instead of the first
        // one's.
        Assert.Equal(new[] { 10, 16 }, mappings.Select(m => m.Offset));
        Directory.Delete(folder, true);
    }

    // A file that transcludes itself, and two files that transclude each other, are expanded once.
    [Fact]
    public void TransclusionCyclesAreExpandedOnceAndReported()
    {
        var folder = TempFolder();
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "a.md"), "A\n/a.md\n");
        File.WriteAllText(Path.Combine(folder, "b.md"), "B\n/c.md\n");
        File.WriteAllText(Path.Combine(folder, "c.md"), "C\n/b.md\n");
        var converter = Transcluding(folder);

        // a.md stops at its reference to itself, b.md pulls in c.md, and the /b.md inside c.md is
        // not expanded again; the skipped lines leave nothing behind.
        Assert.Equal("X\nA\nB\nC\nY\n", converter.PreProcess("X\n/a.md\n/b.md\nY\n", false, new List<OffsetMapping>()));
        Assert.True(converter.HasRecursion);
        Directory.Delete(folder, true);
    }

    [Theory]
    [InlineData("A4", 210000, 297000)]
    [InlineData("Letter", 215900, 279400)]
    [InlineData("Tabloid", 210000, 297000)]
    public void PageSizesByNameDefaultToA4(string name, int width, int height)
    {
        // Sizes are in thousandths of a millimetre (A4 is 210 by 297 mm), and a name with no known
        // size, such as Tabloid, falls back to A4.
        var size = PagesSizeManager.GetPageSizeFromName(name);
        Assert.Equal((width, height), (size.Width, size.Height));
    }

    [Fact]
    public void TranslateIndexDoesNotOverflowWhenAMappingGrowsTheText()
    {
        var manager = new OffsetsMappingManager();
        manager.Mappings.Add(new OffsetMapping { Offset = 0, OriginalLength = 1, SubstitutionLength = 10 });
        // One character replaced by ten would push int.MaxValue past the int range; the result
        // stays at int.MaxValue instead of wrapping.
        Assert.Equal(int.MaxValue, manager.TranslateIndex(int.MaxValue));
    }

    /// <summary>
    /// Returns a new unique path under the temp folder; the folder is created only when files are
    /// given, each written with the same one-line strings content and any subfolders it needs.
    /// </summary>
    static string TempFolder(params string[] files)
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        foreach (var file in files)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, file)));
            File.WriteAllText(Path.Combine(folder, file), "\"CFBundleName\" = \"Serifenlos\";\n");
        }
        return folder;
    }

    // ParsePlist names System.Windows.Forms (its error box), which cannot load here; the template
    // is set up as ParsePlist leaves it.
    [Fact]
    public void TemplateReadsItsPiecesAndLocalizedNameFromResources()
    {
        var folder = TempFolder("Resources/document.html", "Resources/de.lproj/InfoPlist.strings");
        // Document names document.html under Resources; with no files for header, footer and
        // cover, those pieces read as empty strings.
        var template = new Template { FileName = Path.Combine(folder, "Info.plist"), Name = "Sans", Document = "document" };

        Assert.Equal("\"CFBundleName\" = \"Serifenlos\";\n", template.HtmlDocument());
        Assert.Equal("", template.HtmlHeader());
        Assert.Equal("", template.HtmlFooter());
        Assert.Equal("", template.HtmlCover());

        var culture = Thread.CurrentThread.CurrentCulture;
        // The de.lproj strings are chosen through the current culture, so the culture is switched
        // for this one call and restored in finally even if it throws.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            template.LoadLocalization(template.basePath());
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = culture;
        }
        // CFBundleName from de.lproj/InfoPlist.strings replaces the Name Sans.
        Assert.Equal("Serifenlos", template.Name);
        Directory.Delete(folder, true);
    }

    [Fact]
    public void BundledTemplatesSortBeforeUserTemplates()
    {
        var templates = new ObservableCollection<Template>
        {
            new Template { Name = "B", IsUserTemplate = true },
            new Template { Name = "Serif", SortOrderInGroup = 2 },
            new Template { Name = "A", IsUserTemplate = true },
            new Template { Name = "Sans", SortOrderInGroup = 1 },
        };
        // Bundled templates come first in SortOrderInGroup order, then user templates sorted by
        // name.
        templates.Sort();
        Assert.Equal("Sans Serif A B", string.Join(" ", System.Linq.Enumerable.Select(templates, t => t.Name)));
    }

    [Fact]
    public void LocalXmlResolverFindsFileNamesWithSpaces()
    {
        var folder = TempFolder("my part.xml");
        var resolver = new LocalXmlResolver(folder);
        // The file is found in the resolver's folder although the URI goes through a folder
        // elsewhere that does not exist and escapes the space in the name.
        using (var stream = (Stream)resolver.GetEntity(new Uri(Path.Combine(folder, "elsewhere", "my part.xml")), null, typeof(Stream)))
        {
            Assert.NotNull(stream);
        }
        Directory.Delete(folder, true);
    }
}
