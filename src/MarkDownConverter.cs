/*
 * Converts Markdown text to HTML for live preview and for template-based output, and keeps word,
 * character and sentence statistics for the last result. convert first clears per-run state and
 * reads the leading "key: value" lines into metaData. PreProcess then replaces block lines that
 * start with a path by the referenced content: an image, another Markdown file expanded
 * recursively, a CSV table or a fenced source listing, and it records an OffsetMapping for each
 * replacement. One of two Markdig pipelines renders the result, and img src values are rewritten
 * to absolute URIs. The template methods load the current template's HTML parts, insert a base tag
 * and fill author, title, date and page placeholders. The quote settings are pushed into the
 * SmartyPants extensions of both pipelines at construction and again whenever those settings
 * change.
 */
using Ude;
using Markdig;
using Markdig.Extensions.SmartyPants;
using Markdig.Extensions.Mathematics;
using Markdig.Extensions.AutoIdentifiers;
using Markdig.Extensions.EmphasisExtras;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Collections.ObjectModel;
using System.IO;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using talnelor.templates;
using System.Linq;
using System.Globalization;
using Markdig.Helpers;
using System.ComponentModel;
using Markdig.Extensions.Footnotes;
using Markdig.Extensions.Tables;
using Markdig.Extensions.TaskLists;
using System.Web;
using System.Windows.Interop;
using System.Windows.Input;
using CefSharp;
using CefSharp.Wpf;
using System.Windows.Controls;

namespace talnelor
{
    public class MarkDownConverter
    {
        /// <summary>
        /// Filled by processMetaData and stripMetaDataAndComments, and each of them clears it
        /// first. Keys are stored trimmed and lowercased, so lookups through getMetaDataValueForKey
        /// must use lowercase keys such as "title".
        /// </summary>
        ObservableCollection<MetaDataItem> metaData = null;

        /// <summary>
        /// Result of the last convert call, after relative image URLs were made absolute.
        /// updateStats reads it, and GetHtmlTemplateDocument returns it when no template is
        /// selected.
        /// </summary>
        string html = null;

        /// <summary>
        /// words is only refreshed by updateStats. sentences and chars are recomputed each time
        /// their properties are read.
        /// </summary>
        int words = 0;
        int sentences = 0;
        int chars = 0;

        /// <summary>
        /// Tag-free text of html, set by updateStats. While it is null or empty, Chars and
        /// Sentences report 0.
        /// </summary>
        string scrubbed = null;

        /// <summary>
        /// Set to true by PreProcess when a full (non-partial) expansion meets a file that is
        /// already being expanded. convert resets it at the start of each full conversion and
        /// raises HasRecursionChanged afterwards only if the value differs from the one it had
        /// before.
        /// </summary>
        public Boolean HasRecursion { get; set; }
        public event EventHandler HasRecursionChanged;

        /// <summary>
        /// Only stripMetaDataAndComments parses a "goal" line into this field. processMetaData,
        /// which convert uses, only resets it to 0.
        /// </summary>
        int goalWords = 0;

        public int GoalWords
        {
            get
            {
                return goalWords;
            }
        }
        /// <summary>
        /// Returns the count from the last updateStats call. It is not recomputed here.
        /// </summary>
        public int Words
        {
            get
            {
                return words;
            }
        }
      
        /// <summary>
        /// Linear scan with an exact, case-sensitive comparison that returns the first matching
        /// item, so with duplicate keys the earliest line wins. An absent key and an empty value
        /// both give String.Empty.
        /// </summary>
        public string getMetaDataValueForKey(string key) {
            foreach (MetaDataItem meta in metaData) {
                if (meta.Key == key) {
                    return meta.Value;
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Length of the scrubbed text, including the single spaces left after whitespace runs were
        /// collapsed. For example, html "&lt;p&gt;Hi  there&lt;/p&gt;" scrubs to "Hi there", so the
        /// result is 8.
        /// </summary>
        public int Chars
        {
            get
            {
                if (String.IsNullOrEmpty(scrubbed))
                {
                    chars = 0;
                }
                else
                {
                    chars = scrubbed.Length;
                }
                return chars;
            }
        }

        /// <summary>
        /// Recounted from the scrubbed text on every read, so it reflects the html of the last
        /// updateStats call.
        /// </summary>
        public int Sentences
        {
            get
            {
                if (String.IsNullOrEmpty(scrubbed))
                {
                    sentences = 0;
                }
                else
                {
                    sentences = countSentences(scrubbed);
                }
                return sentences;
            }
        }


        /// <summary>
        /// Maps a file extension without its dot to the language name written after the code fence.
        /// It is loaded from the embedded languages.json in the constructor, or is an empty
        /// dictionary when that resource is empty.
        /// </summary>
        private Dictionary<string, string> languagesMapping;

        #region MetaData handling

        /// <summary>
        /// The setter replaces the collection itself, so the methods that clear and refill metaData
        /// then act on the new instance.
        /// </summary>
        internal ObservableCollection<MetaDataItem> MetaData
        {
            get { return metaData; }
            set
            {
                metaData = value;
            }
        }

        #endregion

        /// <summary>
        /// Built in the constructor. It matches optional leading tabs or spaces, then "/", "./" or
        /// "../", then the shortest run up to a ".ext" that is followed by whitespace or the end of
        /// the line. For example, "/img/cat.png 'Cat'" matches "/img/cat.png".
        /// </summary>
        private Regex contentBlockPathRegex;

        // Takes text as input and counts words 
        private int countWords(string text)
        {
            // Words are maximal runs of non-whitespace. The first inner loop runs before any
            // whitespace is skipped, so text with leading whitespace would count one extra word;
            // scrubHtml trims its output, so updateStats never passes such text. Example: "one
            // two" counts 2, and "" counts 0.
            int numWords = 0;
            int idx = 0;
            while (idx < text.Length)
            {
                // skip to the end of the word
                while (idx < text.Length &&
              !char.IsWhiteSpace(text[idx]))
                    idx++;

                numWords++;
                while (idx < text.Length &&
              char.IsWhiteSpace(text[idx]))
                    idx++;
            }
            return numWords;
        }

        private bool isSentenceSeparator(char c)
        {
            // A single newline also counts as a separator. scrubHtml collapses only runs of two or
            // more whitespace characters, so a lone newline between blocks survives and ends a
            // sentence.
            switch (c)
            {
                case '.':
                case ';':
                case '!':
                case '?':
                case '\n':
                    return true;
            }

            return false;
        }

        // Counts the sentences in a strings
        public int countSentences(string text)
        {
            // Same shape as countWords: each run of text that is not a separator counts once, and
            // a run of separators ends only one sentence. Trace for "Hi!! Ok.": "Hi" stops at '!',
            // the count becomes 1 and "!!" is skipped, then " Ok" stops at '.', the count becomes
            // 2 and the loop ends. A leading separator adds one to the count.
            int numSentences = 0;
            int idx = 0;
            while (idx < text.Length)
            {
                // skip to the end of the sentence
                while (idx < text.Length &&
              !isSentenceSeparator(text[idx]))
                    idx++;

                numSentences++;
                while (idx < text.Length &&
              isSentenceSeparator(text[idx]))
                    idx++;
            }
            return numSentences;
        }

        // Removes all <> within the html and turns &nbsp; into a space. Doesn't handle other
        // HTML special characters.
        public static string scrubHtml(string value)
        {
            // One pass removes each tag and turns each &nbsp; into a space. Trim then drops outer
            // whitespace, and the second pass collapses two or more whitespace characters into one
            // space. For example, "<p>a&nbsp;&nbsp;b</p>" becomes "a  b" and then "a b".
            var stripped = Regex.Replace(value, @"<[^>]+>|&nbsp;", m => m.Value == "&nbsp;" ? " " : "").Trim();
            return Regex.Replace(stripped, @"\s{2,}", " ");
        }

        public string getFileNameSuggestion(string sText)
        {
            // Called for its effect on metaData and goalWords; the stripped text it returns is
            // discarded.
            stripMetaDataAndComments(sText);

            return "";
        }

        #region MetaData handling

        public string getFirstHeader(string input)
        {
            // Returns input starting at the first line that does not look like "key: value". Input
            // shorter than 2 characters comes back unchanged.
            int index = 0;
            if(input.Length < 2)
            {
                return input;
            }
            // The count bound only serves as an open-ended loop; the loop ends through the breaks,
            // at the first non-metadata line or when no further newline exists.
            for(int count = 0; count < int.MaxValue; count++)
            {
                // We look for the first new line
                int lineEnd = input.IndexOf('\n', index + 1);
                if (lineEnd == -1) break;
                string line = input.Substring(index, lineEnd - index);

                // an empty [Key]: [Value] line signals the end of MetaData
                if (line.Trim().Length < 3 || !(line.Contains(":")) || line.StartsWith("#"))
                {
                    break;
                }

                index = lineEnd;
            }

            return input.Substring(index, (input.Length - index));
        }

        void processMetaData(string input)
        {
            int index = 0;
            // Clearing here means a conversion without leading metadata leaves no items from an
            // earlier run.
            metaData.Clear();
            goalWords = 0;
            if (input.Length < 2)
            {
                return;
            }

            // Uses the same line scan and stop rule as getFirstHeader, but records each line it
            // passes.
            for (int count = 0; count < int.MaxValue; count++)
            {
                // We look for the first new line
                int lineEnd = input.IndexOf('\n', index + 1);
                if (lineEnd == -1) break;
                string line = input.Substring(index, lineEnd - index);

                // an empty [Key]: [Value] line signals the end of MetaData
                if (line.Trim().Length < 3 || !(line.Contains(":")) || line.StartsWith("#"))
                {
                    break;
                }

                int indexOfKV = line.IndexOf(':');
                if (indexOfKV != -1)
                {
                    var key = line.Substring(0, indexOfKV).Trim().ToLower();
                    var value = line.Substring(indexOfKV + 1).Trim();                
                    metaData.Add(new MetaDataItem(key, value));
                }
                index = lineEnd;
            }
        }

        /// <summary>
        /// Returns the body after the metadata lines, with comment lines removed, and refills
        /// metaData and goalWords along the way. Input shorter than 2 characters comes back
        /// unchanged, although metaData is still cleared.
        /// </summary>
        public string stripMetaDataAndComments(string input) {
            int index = 0;
            metaData.Clear();
            goalWords = 0;
            if(input.Length < 2)
            {
                return input;
            }
            
            for(int count = 0; count < int.MaxValue; count++)
            {
                // We look for the first new line
                int lineEnd = input.IndexOf('\n', index + 1);
                if (lineEnd == -1) break;
                string line = input.Substring(index, lineEnd - index);
                
                // an empty [Key]: [Value] line signals the end of MetaData
                if (line.Trim().Length < 3 || !(line.Contains(":")) || line.StartsWith("#"))
                {
                    break;
                }

                int indexOfKV = line.IndexOf(':');            
                if (indexOfKV != -1)
                {
                    var key = line.Substring(0, indexOfKV).Trim().ToLower();
                    var value = line.Substring(indexOfKV + 1).Trim();
                    // Case-insensitive match on "goal". "words" is removed before "word", so "500
                    // words" leaves "500 " and "1 word" leaves "1 ", and both then parse. A value
                    // that does not parse sets 0. When several goal lines appear, the last one
                    // wins.
                    if ((key.ToLower() == "goal") && (!int.TryParse(value.ToLower().Replace("words", "").Replace("word", "").Trim(), out goalWords)))
                    {
                        goalWords = 0;
                    }

                    metaData.Add(new MetaDataItem(key, value));
                }
                index = lineEnd;
            }
            
            // Let's strip comments from the remaining part
            string workpiece = input.Substring(index, (input.Length - index));
             
            // index is reused and now walks workpiece instead of input.
            index = 0;
            StringBuilder sb = new StringBuilder();
            
            // Lines starting with %% are comments and are skipped
            for (int count = 0; count < int.MaxValue; count++) {
                // The search starts at the line's own first character, so an empty line is a
                // slice of its own. Each slice includes its own '\n', and lines are re-joined
                // exactly as they were.
                int lineEnd = workpiece.IndexOf('\n', index);
                if (lineEnd != -1) {
                    string line = workpiece.Substring(index, lineEnd - index + 1);
                    // Only lines that begin with "%%" at their very first character are dropped.
                    if (!line.StartsWith("%%")) {
                        sb.Append(line);
                    }
                    index = lineEnd + 1;
                }
                else {
                    // Handles a final segment without a trailing newline. The length check skips
                    // the empty tail that follows a final '\n'. Trace: "a\n%% note\nb" keeps
                    // "a\n", drops "%% note\n" and keeps "b", giving "a\nb".
                    int length = workpiece.Length - index;                
                    if (length>0 && !workpiece.Substring(index, length).StartsWith("%%"))
                    {
                        sb.Append(workpiece.Substring(index, length));
                    }
                    break;
                }                
            }

            return sb.ToString();
        }

        #endregion

        public string postProcess(string input) {
            return input;
        }

        /// <summary>
        /// Must run after convert to refresh the statistics, because Words returns the stored count
        /// and Chars and Sentences read scrubbed. Empty html clears both, so all three read 0.
        /// </summary>
        public void updateStats() {
            if (html == null || html.Length == 0) {
                words = 0;
                scrubbed = null;
                return;
            }
            
            scrubbed = scrubHtml(html);
            words = countWords(scrubbed);
        }


        /// <summary>
        /// Appends the file as a fenced code block tagged with the language from languageFromPath,
        /// and returns how many characters it added. PreProcess stores that number as
        /// SubstitutionLength. The length is measured from sb, so even if reading throws after the
        /// opening fence was written, the returned count matches what was actually appended. A
        /// missing file appends nothing and returns 0.
        /// </summary>
        private int processSourceCode(string path, StringBuilder sb)
        {
            string lang = languageFromPath(path);
            int originalLength = sb.Length;
            try
            {
                if (File.Exists(path))
                {
                    sb.AppendFormat("\n```{0}\n", lang);

                    string source = File.ReadAllText(path);
                    sb.AppendLine(source);

                    sb.AppendLine("```\n");
                }
            }
            catch (Exception)
            {
            }

            return (sb.Length - originalLength);
        }

        private int processCsv(string path, StringBuilder sb, string captionText)
        {
            int originalLength = sb.Length;
            string headerString = "";
            try
            {
                // The encoding is detected from the file bytes, so files that are not UTF-8 are
                // read correctly by the parser.
                var encoding = UdeEncodingHelpers.DetectFileEncoding(path);

                // TextFieldParser splits each record on commas and handles quoted fields, so
                // "a,\"b,c\"" yields two fields.
                using (Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(path, encoding))
                {
                    parser.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                    parser.SetDelimiters(",");
                    var first = true;
                    // This newline is appended before any record is read, so even an empty file
                    // adds one character to the returned length.
                    sb.Append("\n");

                    while (!parser.EndOfData)
                    {
                        var currentLine = parser.ReadFields();
                        // headerString grows with every record, but it is written only once, right
                        // after the first record. The alignment row therefore has exactly as many
                        // ":----" cells as the header row. Trace: "a,b" then "1,2" gives "|a|b|",
                        // "|:----|:----|" and then "|1|2|".
                        headerString += "|";
                        sb.Append("|");
                        foreach (string field in currentLine)
                        {
                            headerString += ":----|";
                            sb.Append(field);
                            sb.Append("|");
                        }
                        sb.AppendLine();

                        // Markdown requires that we insert a line below the header row
                        // of the table that defines header column alignment/justification.
                        if (first)
                        {
                            sb.AppendLine(headerString);
                            first = false;
                        }
                    }
                    // The caption, if any, follows the table as "[caption]" on its own line.
                    if (!String.IsNullOrEmpty(captionText))
                    {
                        sb.AppendFormat("\n[{0}]\n", captionText);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Counts everything appended, including the text written before an exception was
            // caught.
            return (sb.Length - originalLength);    
        }

        private string languageFromPath(string path)
        {
            // Path.GetExtension of "lib/util.js" is ".js", which is compared as "js". The
            // comparison with the keys is exact and case-sensitive, so an extension that differs
            // only in case finds no language and the fence carries no tag.
            string ext = System.IO.Path.GetExtension(path);
            if (!string.IsNullOrEmpty(ext))
            {
                ext = ext.Replace(".", "");
            }

            foreach (KeyValuePair<string, string> entry in languagesMapping) {
                if (ext == entry.Key) {
                    return entry.Value;
                }
            }

            return "";
        }

        private bool isImage(string path)
        {
            // Case-insensitive suffix test against a fixed list of image extensions, so "A.PNG"
            // counts as an image.
            if (new string[] { ".jpg", ".jpeg", ".png", ".gif", ".tif", ".tiff", ".svg" }.Any(ext => path.EndsWith(ext, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A title is accepted only when wrapped in matching double quotes, single quotes or
        /// parentheses.
        /// </summary>
        private bool isValidTitle(string titleCandidate)
        {
            // title enclosed in quotes
            if (titleCandidate.StartsWith("\"") && titleCandidate.EndsWith("\""))
            {
                return true;
            }
            if (titleCandidate.StartsWith("'") && titleCandidate.EndsWith("'"))
            {
                return true;
            }
            if (titleCandidate.StartsWith("(") && titleCandidate.EndsWith(")"))
            {
                return true;
            }
            return false;
        }

        private KeyValuePair<string, string> parseTransclusionDefinition(string transclusion)
        {
            // When the regex does not match, the untrimmed input itself becomes the key and the
            // title stays empty.
            string key = transclusion;
            string title = "";
            transclusion = transclusion.Trim();
            // Obtaining the key of the transclusion
            // This can be a file path
            // Obtaining optional title

            Match m = contentBlockPathRegex.Match(transclusion);
            if (m.Success)
            {
                key = m.Value;
                if (transclusion.Length > m.Index + m.Length)
                {
                    // Whatever follows the matched path is the title candidate. A bare caption
                    // without quotes or parentheses is ignored.
                    var titleCandidate = transclusion.Substring(m.Index + m.Length);
                    titleCandidate = titleCandidate.Trim();
                    if (isValidTitle(titleCandidate))
                    {
                        // trim quotes, ' and (
                        title = titleCandidate.Trim(new char[] { '\'', '"', '(', ')' });
                    }
                }


            }

            return new KeyValuePair<string, string>(key, title);
        }

        /// <summary>
        /// Static, so callers can test a line without an instance. Leading whitespace is ignored,
        /// so an indented "  ./a.png" also qualifies.
        /// </summary>
        public static bool IsContentBlockLine(string line)
        {
            string trimmedStr = line.Trim();
            string[] candidates = new string[] { "/", "./", "../" };
            foreach(var cand in candidates)
            {
                if (trimmedStr.StartsWith(cand)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds input line by line, keeping original line endings, and expands content block
        /// lines only while a document is open, because paths are resolved against that document's
        /// folder. Each expanded line gets an OffsetMapping that holds its offset in input, its
        /// original length and the length of the text that replaced it. Lines that are not expanded
        /// get no mapping. When partial is true, recursion is still stopped but HasRecursion is
        /// left unchanged.
        /// </summary>
        public string PreProcess(string input, bool partial, List<OffsetMapping> mappings)
        {
            var sb = new StringBuilder();
            var currentOffset = 0;
            LineReader reader = new LineReader(input);
            while (true)
            {
                // At the end of input ReadLine yields no value. line then becomes "", which is not
                // a block line, and the empty append adds nothing before the HasValue check breaks
                // the loop.
                var result = reader.ReadLine();
                var line = result.ToString();

                if (IsContentBlockLine(line))
                {
                    if (SdApp.GetInstance().FileMngr.CurrentItem != null)
                    {
                        OffsetMapping mapping = new OffsetMapping();
                        mapping.Offset = currentOffset;
                        // Length of the block line including its line ending; for example,
                        // "/a.png\n" gives 7.
                        mapping.OriginalLength = result.HasValue ? result.Value.ToStringWithLineEnding().Length : line.Length;

                        // parse transclusion definition
                        var transclusionDefinition = parseTransclusionDefinition(line);


                        try
                        {
                           
                            // Paths resolve against the current document's folder, including paths
                            // that begin with "/", because the leading slashes are trimmed just
                            // below.
                            var basePath = Path.GetDirectoryName(SdApp.GetInstance().FileMngr.CurrentItem.FilePath);

                            //remove leading /
                            var cleanTrimmedPath = transclusionDefinition.Key.Trim(new char[] { '/' }).Replace("/", "\\");
                            if (FileExtensions.IsValidPath(cleanTrimmedPath))
                            {
                                // construct absolute path to image
                                var imagePath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, cleanTrimmedPath));
                                if (File.Exists(imagePath))
                                {
                                    if (isImage(transclusionDefinition.Key))
                                    {
                                        var substitutedImageMarkdown = string.Format(" ![]({1} \"{0}\")\n", transclusionDefinition.Value, new Uri(imagePath).AbsoluteUri);
                                        mapping.SubstitutionLength = substitutedImageMarkdown.Length;
                                        mappings.Add(mapping);
                                        sb.Append(substitutedImageMarkdown);
                                    }
                                    else if (FileManager.IsMarkdown(transclusionDefinition.Key))
                                    {
                                        //  content of external file read
                                        var encoding = UdeEncodingHelpers.DetectFileEncoding(imagePath);
                                        // transcludedFiles holds the current document and the
                                        // files that transclude this one. Meeting one of them
                                        // again would recurse without end, so the expansion
                                        // stops here and returns the text built so far.
                                        if (transcludedFiles.ContainsKey(imagePath))
                                        {
                                            // This will create an infinite recursion, do not add content of an already transcluded file
                                            if (!partial)
                                            {
                                                HasRecursion = true;
                                            };

                                            return sb.ToString();
                                        }
                                        else
                                        {
                                            // The file stays in transcludedFiles only while its
                                            // own blocks are expanded, so sibling blocks and
                                            // repeated files are not taken for recursion.
                                            transcludedFiles[imagePath] = true;
                                        }
                                        var contents = File.ReadAllText(imagePath, encoding);
                                        // The included file is expanded with the same rules. Its
                                        // mappings go into mapping.ChildMappings, so their offsets
                                        // are relative to the included file's own text rather than
                                        // to input.
                                        var processed = PreProcess(contents, partial, mapping.ChildMappings);
                                        // Removing the path after the expansion lets the same file
                                        // appear again later at the same nesting level.
                                        transcludedFiles.Remove(imagePath);
                                        // If the child stopped early at a recursion, processed is
                                        // only the text built up to that point, and the parent
                                        // continues with its next line.
                                        mapping.SubstitutionLength = processed.Length;
                                        mappings.Add(mapping);

                                        sb.Append(processed);
                                    }
                                    else if (transclusionDefinition.Key.ToLower().EndsWith(".csv", StringComparison.Ordinal))
                                    {
                                        mapping.SubstitutionLength = processCsv(imagePath, sb, transclusionDefinition.Value);
                                        mappings.Add(mapping);
                                    }
                                    else
                                    {
                                        //check if it is a valid source code listing
                                        if (SdApp.GetInstance().FileMngr.IsSourceCode(imagePath))
                                        {
                                            mapping.SubstitutionLength = processSourceCode(imagePath, sb);
                                            mappings.Add(mapping);
                                        }
                                        else
                                        {
                                            // The original block line is kept when the file is
                                            // neither source code nor any known type.
                                            sb.Append(result?.ToStringWithLineEnding());
                                        }
                                    }
                                } else
                                {
                                    // The path is valid but no file exists there, so the block
                                    // line stays as typed.
                                    sb.Append(result?.ToStringWithLineEnding());
                                }
                            }else
                            {
                                // A path that FileExtensions rejects is also left as typed.
                                sb.Append(result?.ToStringWithLineEnding());
                            }
                        }
                        catch (Exception)
                        {
                            // Any failure while resolving or reading the file leaves the original
                            // line in the output.
                            sb.Append(result?.ToStringWithLineEnding());
                        }
                    }
                    else
                    {
                        // With no open document there is no base folder, so block lines pass
                        // through unchanged.
                        sb.Append(result?.ToStringWithLineEnding());
                    }
                    
                }
                else
                {
                    sb.Append(result?.ToStringWithLineEnding());
                }
        
                
                if (!result.HasValue) break;
                // currentOffset is where the next line starts in input.
                currentOffset += result.Value.ToStringWithLineEnding().Length;
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Turns a relative image URL into an absolute one, based on the path of the current
        /// document.
        /// </summary>
        private string AbsoluteUrlByRelative(string url)
        {
            string path = ""; // use as base path (current open document)
            if (SdApp.GetInstance().FileMngr.CurrentItem != null) {
                path = SdApp.GetInstance().FileMngr.CurrentFile;
            }

            if (url.StartsWith("/"))
            {
                // A single leading "/" is dropped, so "/img/a.png" resolves relative to the
                // document's folder.
                url = url.Remove(0, 1);
            }
            // Anything starting with "http" (and so also "https") is returned as is.
            if (!url.StartsWith("http"))
            {
                try
                {
                    // Without an open document there is no base, and the URL is returned with only
                    // the slash removed.
                    if (string.IsNullOrEmpty(path))
                    {
                        return url;
                    }
                    var u = new Uri(new Uri(path), url);
                    return u.AbsoluteUri;
                }
                catch (Exception)
                {
                    return url;
                }
            }

            // Already absolute URI. Leaving as is.
            return url;
        }

     

        /// <summary>
        /// The parameter shadows the html field, and the method only transforms the string it is
        /// given.
        /// </summary>
        private string translateRelativeUrl(string html)
        {
            string text = html;
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            var htmlBody = doc.DocumentNode;

            if (htmlBody != null)
            {
                // handle images
                var links = htmlBody.SelectNodes("//img[@src]");

                if (links != null)
                {
                    foreach (HtmlNode link in links)
                    {
                        var srcValue = link.Attributes["src"].Value;
                        if (!string.IsNullOrEmpty(srcValue))
                        {
                            HtmlAttribute att = link.Attributes["src"];
                            att.Value = AbsoluteUrlByRelative(att.Value);
                        }
                    }

                    // The document is re-serialized only when at least one img with a src exists.
                    // Otherwise the input string is returned untouched.
                    text = doc.DocumentNode.WriteTo();
                }
            }

            return text;
        }

        /// <summary>
        /// A non-empty author name in the user settings, or a non-empty "title" metadata value, is
        /// enough.
        /// </summary>
        public bool shouldHaveCover()
        {
            // only when we have title or author name we show a cover
            return (App.UserSettings.AuthorName != String.Empty) || (getMetaDataValueForKey("title") != String.Empty);
        }

        /// <summary>
        /// Fills template placeholders that are marked by data attributes. Author and title replace
        /// the element content only when they are non-empty, so otherwise the template's own
        /// placeholder text stays.
        /// </summary>
        private void substituteMetaData(HtmlDocument doc)
        {
            var authorNames = doc.DocumentNode.SelectNodes("//*[@data-author]");
            var author = App.UserSettings.AuthorName;
            if (!String.IsNullOrEmpty(author) && authorNames != null)
            {
                foreach (HtmlNode t in authorNames)
                {
                    t.InnerHtml = author;
                }
            }

            var titles = doc.DocumentNode.SelectNodes("//*[@data-title]");
            var title = getMetaDataValueForKey("title");
            if (!String.IsNullOrEmpty(title) && titles != null)
            {
                foreach (HtmlNode t in titles)
                {
                    t.InnerHtml = title;
                }
            }

            var pageNumbers = doc.DocumentNode.SelectNodes("//*[@data-page-number]");
            if (pageNumbers != null)
            {
                foreach (HtmlNode t in pageNumbers)
                {
                    // Adds the "page" class while keeping existing classes, so class "x" becomes
                    // "x page".
                    string className = t.GetAttributeValue("class", string.Empty);
                    if (className == string.Empty)
                    {
                        t.SetAttributeValue("class", "page");
                    }
                    else
                    {
                        t.SetAttributeValue("class", className + " page");
                    }
                }
            }

            var pageTotals = doc.DocumentNode.SelectNodes("//*[@data-page-count]");
            if (pageTotals != null)
            {
                foreach (HtmlNode t in pageTotals)
                {
                    // Same as above with "topage", for elements that show the total page count.
                    string className = t.GetAttributeValue("class", string.Empty);
                    if (className == string.Empty)
                    {
                        t.SetAttributeValue("class", "topage");
                    }
                    else
                    {
                        t.SetAttributeValue("class", className + " topage");
                    }
                }
            }

            // set data-date elements to todays date
            var dates = doc.DocumentNode.SelectNodes("//*[@data-date]");
            if (dates != null)
            {
                foreach (HtmlNode t in dates)
                {
                    // Uses today's date in the current culture's short date pattern.
                    t.InnerHtml = DateTime.Today.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                }
            }

        }

        public bool HasCover()
        {
            // Both a missing template and a template without a Title count as having no cover.
            if (string.IsNullOrEmpty(App.TemplatesManager.CurrentTemplate?.Title))
            {
                return false;
            }
            return true;
        }

        public string GetBasePath()
        {
            if (App.TemplatesManager.CurrentTemplate != null)
            {
                return "file:///" + App.TemplatesManager.CurrentTemplate.basePath().Replace('\\', '/');
            }
            else
            {
                return "file:///" + TemplatesManager.TemplatesFolder().Replace('\\', '/');
            }
        }

        /// <summary>
        /// Callers reach this only with a current template, because it reads
        /// App.TemplatesManager.CurrentTemplate without a null check.
        /// </summary>
        private void setBaseTag(HtmlDocument doc)
        {
            var head = doc.DocumentNode.SelectSingleNode("//head");
            if (head != null)
            {
                // make sure to select the template as the base path
                var newChild = HtmlNode.CreateNode("<base target=\"_blank\" href=\"file:///" + App.TemplatesManager.CurrentTemplate.basePath().Replace('\\', '/') + "/\">");
                head.PrependChild(newChild);
            }
        }

        /// <summary>
        /// Returns the raw header part of the template with only the base tag added; placeholders
        /// are not filled. The result is empty when HasCover is false.
        /// </summary>
        public string GetHeaderTemplate()
        {
            if (!HasCover())
            {
                return string.Empty;
            }

            Template current = App.TemplatesManager.CurrentTemplate;

            if (current != null)
            {
                string html = current.HtmlHeader();
                HtmlDocument doc = new HtmlDocument();
                doc.OptionUseIdAttribute = true;
                doc.LoadHtml(html);
                if (doc.DocumentNode != null)
                {
                    setBaseTag(doc);       
                }
                return doc.DocumentNode.WriteTo();
            }
          
            return "";
        }

        /// <summary>
        /// Footer counterpart of GetHeaderTemplate: it adds the base tag, leaves placeholders
        /// unfilled and returns empty when HasCover is false.
        /// </summary>
        public string GetFooterTemplate()
        {
            if (!HasCover())
            {
                return string.Empty;
            }

            Template current = App.TemplatesManager.CurrentTemplate;

            if (current != null)
            {
                string html = current.HtmlFooter();
                HtmlDocument doc = new HtmlDocument();
                doc.OptionUseIdAttribute = true;
                doc.LoadHtml(html);
                if (doc.DocumentNode != null)
                {
                    setBaseTag(doc);
                }
                return doc.DocumentNode.WriteTo();
            }
            return "";
        }

        /// <summary>
        /// Cover counterpart of GetHeaderTemplate. Unlike GetFilledCover, it does not check
        /// shouldHaveCover.
        /// </summary>
        public string GetCoverTemplate()
        {

            if (!HasCover())
            {
                return string.Empty;
            }

            Template current = App.TemplatesManager.CurrentTemplate;

            if (current != null)
            {
                string html = current.HtmlCover();
                HtmlDocument doc = new HtmlDocument();
                doc.OptionUseIdAttribute = true;
                doc.LoadHtml(html);
                if (doc.DocumentNode != null)
                {
                    setBaseTag(doc);
                }
                return doc.DocumentNode.WriteTo();
            }
            return "";
        }

        /// <summary>
        /// Needs both a titled template and an author or title to fill in; the cover is then built
        /// with the base tag and the metadata substituted.
        /// </summary>
        public string GetFilledCover()
        {
            if (!HasCover() || !shouldHaveCover())
            {
                return string.Empty;
            }

            Template current = App.TemplatesManager.CurrentTemplate;

            if (current != null)
            {
                string html = current.HtmlCover();
                HtmlDocument doc = new HtmlDocument();
                doc.OptionUseIdAttribute = true;
                doc.LoadHtml(html);
                if (doc.DocumentNode != null)
                {
                    setBaseTag(doc);
                    substituteMetaData(doc);
                }
                return doc.DocumentNode.WriteTo();
            }

            return "";
        }

        /// <summary>
        /// Unlike the cover methods, the filled footer and header do not depend on HasCover and are
        /// returned whenever a template exists.
        /// </summary>
        public string GetFilledFooter()
        {
            Template current = App.TemplatesManager.CurrentTemplate;

            if (current != null)
            {
                string html = current.HtmlFooter();
                HtmlDocument doc = new HtmlDocument();
                doc.OptionUseIdAttribute = true;
                doc.LoadHtml(html);
                if (doc.DocumentNode != null)
                {
                    setBaseTag(doc);
                    substituteMetaData(doc);
                }
                return doc.DocumentNode.WriteTo();
            }

            return string.Empty;
        }

        public string GetFilledheader()
        {
            Template current = App.TemplatesManager.CurrentTemplate;

            if (current != null)
            {
                string html = current.HtmlHeader();
                HtmlDocument doc = new HtmlDocument();
                doc.OptionUseIdAttribute = true;
                doc.LoadHtml(html);

                if (doc.DocumentNode != null)
                {
                    setBaseTag(doc);
                    substituteMetaData(doc);
                }
                return doc.DocumentNode.WriteTo();
            }

            return string.Empty;
        }

        /// <summary>
        /// The offset mappings that convert collects are not returned from here.
        /// </summary>
        public string GetFilledDocument(string markdown)
        {
            OffsetsMappingManager mgr = new OffsetsMappingManager();
            Template current = App.TemplatesManager.CurrentTemplate;

            if (current != null)
            {

                string html = current.HtmlDocument();
                HtmlDocument doc = new HtmlDocument();
                doc.OptionUseIdAttribute = true;
                doc.LoadHtml(html);

                var htmlBody = doc.DocumentNode;
                if (htmlBody != null)
                {
                    var documents = htmlBody.SelectNodes("//body[@data-document]");

                    if (documents != null)
                    {
                        // convert runs a full conversion. It also reloads metaData from this
                        // markdown and sets the html field and HasRecursion, so substituteMetaData
                        // below sees this document's title. Without a data-document body, convert
                        // is skipped and the metadata of the previous conversion is used.
                        var output = convert(markdown, MarkdownConversionOptions.None, ref mgr);
                        // Only the first matching body receives the content.
                        documents.First().InnerHtml = output;

                    }
                    setBaseTag(doc);
                    substituteMetaData(doc);
                }
                return doc.DocumentNode.WriteTo();
            }
            return "";
        }

        private bool isKatexNeeded()
        {
            Template current = App.TemplatesManager.CurrentTemplate;
            if (current != null)
            {
                // KaTeX is left out only for the template with this bundle identifier when its
                // major version is below 2. Every other case, including having no template,
                // includes it.
                if ((current.BundleIdentifier == "net.ia.writer.template.mla") && (new IAVersion(current.VersionString).Major < 2))
                {
                    return false;
                }
            }
            return true;
        }

        public string GetHtmlTemplateDocument()
        {
            Template current = App.TemplatesManager.CurrentTemplate;

            if (current != null)
            {
                var templateHtml = current.HtmlDocument();
                StringBuilder htmlAdditions = new StringBuilder();

                // ID allows us to inject the content
                string templateWithIdAttr = templateHtml.Replace("data-document", " id=\"content\" data-document");

                // Set default browser to <base target="_blank">
                htmlAdditions.Append("<head>\n<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\" />\n" +
                                     "<meta name=\"viewport\" content=\"initial-scale=1.0, user-scalable=no\">\n" +
                                     "<base target=\"_blank\" href=\"file:///" + App.TemplatesManager.CurrentTemplate.basePath().Replace('\\', '/') + "/\" >");

                if (isKatexNeeded())
                {
                    var script = ResourcesHelpers.GetResource("talnelor.Resources.KaTeX.js");
                    var copyScript = ResourcesHelpers.GetResource("talnelor.Resources.copy-tex.js");
                    var mhchemScript = ResourcesHelpers.GetResource("talnelor.Resources.mhchem.js");

                    var css = ResourcesHelpers.GetResource("talnelor.Resources.KaTeX.css");
                    var copyCSS = ResourcesHelpers.GetResource("talnelor.Resources.copy-tex.css");
                    // The KaTeX style and script blocks are embedded from resources and inlined
                    // only when both the main script and the main stylesheet were found.
                    if ((!string.IsNullOrEmpty(script)) && (!string.IsNullOrEmpty(css)))
                    {
                        htmlAdditions.Append("<style>\n" + css + "</style>\n");
                        htmlAdditions.Append("<style>\n" + copyCSS + "</style>\n");
                        htmlAdditions.Append("<script defer>\n" + script + "</script>\n");
                        htmlAdditions.Append("<script defer>\n" + copyScript + "</script>\n");
                        htmlAdditions.Append("<script defer>\n" + mhchemScript + "</script>\n");
                    }
                }
                return templateWithIdAttr.Replace("<head>", htmlAdditions.ToString());
            }
            // With no template, the HTML of the last conversion is returned.
            return html;
        }

        /// <summary>
        /// Runs only the transclusion expansion, without rendering and without touching metaData.
        /// partial=true leaves HasRecursion unchanged. The current document is seeded first, so a
        /// file that includes itself is detected.
        /// </summary>
        public string StandardMarkdown(string input, OffsetsMappingManager mngr, MarkdownConversionOptions options = MarkdownConversionOptions.None)
        {
            transcludedFiles.Clear();
            if (SdApp.GetInstance().FileMngr.CurrentItem != null)
            {
                transcludedFiles[SdApp.GetInstance().FileMngr.CurrentItem.FilePath] = true;
            }
            
            return PreProcess(input, true, mngr.Mappings);
        }

        public string convert(string input, MarkdownConversionOptions options, ref OffsetsMappingManager offsetsManager, bool partial = false)
        {
            // Conversion order: reset the per-run state, read the metadata, expand the block
            // lines, report a change in recursion, render, and finally absolutize the image URLs.
            // processMetaData reads the raw input, so only the main document's leading lines
            // become metadata.
            transcludedFiles.Clear();
            // Only the pipeline about to render has its TOC entries cleared.
            ClearEntries(partial);
            // The previous value is kept so that HasRecursionChanged fires only on an actual
            // change.
            bool incomingRecursive = HasRecursion;
            if (!partial)
            {
                HasRecursion = false;
            }
            if (SdApp.GetInstance().FileMngr.CurrentItem != null)
            {
                transcludedFiles[SdApp.GetInstance().FileMngr.CurrentItem.FilePath] = true;
            }
            processMetaData(input);
            // The mappings are cleared before PreProcess adds the new ones.
            offsetsManager.Clear();
            input = PreProcess(input, partial, offsetsManager.Mappings);
            
            if ((!partial) && (incomingRecursive != HasRecursion))
            {
                HasRecursionChanged?.Invoke(this, new EventArgs());
            }

            if (partial)
            {
                // The partial pipeline lacks precise source locations, auto identifiers and the
                // MetaData extension.
                html = Markdig.Markdown.ToHtml(input, HtmlConversionOptions.None, partialPipeline);
            }
            else
            {
                HtmlConversionOptions htmlOptions = HtmlConversionOptions.None;
                // A source index is requested only for full conversions that ask for it.
                if (options.HasFlag(MarkdownConversionOptions.GenerateSourceIndex)) {
                    htmlOptions = HtmlConversionOptions.GenerateSourceIndex;
                }
                html = Markdig.Markdown.ToHtml(input, htmlOptions, pipeline);
            }
            
            html = translateRelativeUrl(html);

            return html;
        }

        private string rightQuoteFromSettings()
        {
            var mapping = App.UserSettings.QuotesStyle;
            if ((mapping.Length >= 3) && (mapping != "Off"))
            {
                // The quote style string holds the left and right quote marks. Each side is
                // (length-1)/2 characters long, taken from the two ends, and the middle character
                // is ignored. For a 5-character value, characters 0-1 and 3-4 are used, which is
                // how the spaced forms " »" and "« " arise. For 3 characters, the first and last
                // characters are used.
                var last = mapping.Substring(mapping.Length - (mapping.Length - 1) / 2, (mapping.Length - 1) / 2);
                if (last == "”") {
                    return "&rdquo;";
                } else if (last == "“") {
                    return "&ldquo;";
                } else if (last == "»") {
                    return "&raquo;";
                } else if (last == "«") {
                    return "&laquo;";
                } else if (last == " »") {
                    return " &raquo;";
                }
            }
           
            // Unknown values, "Off" and values shorter than 3 characters fall back to a plain
            // straight double quote.
            return "&quot;";
        }

        private string leftQuoteFromSettings()
        {
            var mapping = App.UserSettings.QuotesStyle;
            if ((mapping.Length >= 3) && (mapping != "Off"))
            {
                // Takes the left part of the same string in the same way; the spaced form keeps
                // its space in the entity output.
                var first = mapping.Substring(0, (mapping.Length - 1) / 2);
                if (first == "“") { 
                    return "&ldquo;"; 
                } else if (first == "„") {
                    return "&ldquor;";
                } else if (first == "«") {
                    return "&laquo;";
                } else if (first == "»") {
                    return "&raquo;";
                } else if (first == "« ") {
                    return "&laquo; ";
                }
            }
         
            return "&quot;";
        }

        private string leftSingleQuoteFromSettings()
        {
            var mapping = App.UserSettings.SingleQuotesStyle;
            if ((mapping.Length >= 3) && (mapping != "Off"))
            {
                // Same split as for double quotes, but applied to SingleQuotesStyle; the fallback
                // is a straight apostrophe.
                var first = mapping.Substring(0, (mapping.Length - 1) / 2);
                if (first == "‘") {
                    return "&lsquo;";
                } else if (first == "‚") {
                    return "&sbquo;"; 
                } else if (first == "‹") {
                    return "&lsaquo;";
                } else if (first == "›") {
                    return "&rsaquo;";
                } else if (first == "‹ ") {
                    return "&lsaquo; ";                    
                }
            }
            
            return "&apos;";
        }

        private string rightSingleQuoteFromSettings()
        {
            var mapping = App.UserSettings.SingleQuotesStyle;
            if ((mapping.Length >= 3) && (mapping != "Off"))
            {
                // Right part of SingleQuotesStyle, taken from the end of the string as in
                // rightQuoteFromSettings.
                var last = mapping.Substring(mapping.Length - (mapping.Length - 1) / 2, (mapping.Length - 1) / 2);
                if (last == "’") {
                    return "&rsquo;";
                } else if (last == "‘") {
                    return "&lsquo;";
                } else if (last == "›") {
                    return "&rsaquo;";
                } else if (last == "‹") {
                    return "&lsaquo;";
                } else if (last == " ›") {
                    return " &rsaquo;";
                }
            }
            
            return "&apos;";
        }

        /// <summary>
        /// The apostrophe mapping becomes a typographic right single quote whenever any
        /// single-quote style is active.
        /// </summary>
        private string quoteFromSettings()
        {
            var mapping = App.UserSettings.SingleQuotesStyle;
            if ((mapping.Length >= 3) && (mapping != "Off"))
            {
                return "&rsquo;";
            }

            return "&apos;";
        }

        /// <summary>
        /// Calls ClearEntries on each TocExtension of the chosen pipeline before it renders.
        /// </summary>
        private void ClearEntries(bool partial = false)
        {
            if (partial)
            {
                foreach(var extension in partialPipeline.Extensions)
                {
                    var toc = extension as Markdig.Extensions.TocExtension;
                    if (toc != null)
                    {
                        toc.ClearEntries();
                    }
                }
            } else
            {
                foreach (var extension in pipeline.Extensions)
                {
                    var toc = extension as Markdig.Extensions.TocExtension;
                    if (toc != null)
                    {
                        toc.ClearEntries();
                    }
                }
            }
        }


        /// <summary>
        /// Quote mappings (and the HideHashtags setting) are set on both pipelines so that preview
        /// and full output render them the same way. The method runs again whenever either quote
        /// setting changes, and the preview runs it when HideHashtags changes.
        /// </summary>
        public void SetQuotesStyle()
        {
            // The mappings are written into the existing extension options, so the next render
            // uses them without rebuilding either pipeline.
            foreach (var extension in pipeline.Extensions)
            {
                var smartyPants = extension as iASmartyPantsExtension;
                if (smartyPants != null)
                {
                    smartyPants.Options.Mapping[SmartyPantType.LeftDoubleQuote] = leftQuoteFromSettings();

                    smartyPants.Options.Mapping[SmartyPantType.RightDoubleQuote] = rightQuoteFromSettings();

                    smartyPants.Options.Mapping[SmartyPantType.LeftQuote] = leftSingleQuoteFromSettings();

                    smartyPants.Options.Mapping[SmartyPantType.RightQuote] = rightSingleQuoteFromSettings();

                    smartyPants.Options.Mapping[SmartyPantType.Quote] = quoteFromSettings();
                }

                var hashTags = extension as Markdig.Extensions.HashTagExtension;
                if (hashTags != null)
                {
                    hashTags.Hide = App.UserSettings.HideHashtags;
                }
            }

            foreach (var extension in partialPipeline.Extensions)
            {
                var smartyPants = extension as iASmartyPantsExtension;
                if (smartyPants != null)
                {
                    smartyPants.Options.Mapping[SmartyPantType.LeftDoubleQuote] = leftQuoteFromSettings();

                    smartyPants.Options.Mapping[SmartyPantType.RightDoubleQuote] = rightQuoteFromSettings();

                    smartyPants.Options.Mapping[SmartyPantType.LeftQuote] = leftSingleQuoteFromSettings();

                    smartyPants.Options.Mapping[SmartyPantType.RightQuote] = rightSingleQuoteFromSettings();

                    smartyPants.Options.Mapping[SmartyPantType.Quote] = quoteFromSettings();
                }

                var hashTags = extension as Markdig.Extensions.HashTagExtension;
                if (hashTags != null)
                {
                    hashTags.Hide = App.UserSettings.HideHashtags;
                }
            }

        }

        /// <summary>
        /// Only the two quote settings trigger an update here.
        /// </summary>
        private void UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == "QuotesStyle") || (e.PropertyName == "SingleQuotesStyle"))
            {
                SetQuotesStyle();
            }
        }

        /// <summary>
        /// Both are built once in the constructor, so whether the MetaData extension is present
        /// depends on ProcessMetaData at construction time only.
        /// </summary>
        private MarkdownPipeline pipeline;
        private MarkdownPipeline partialPipeline;

        /// <summary>
        /// Holds the full paths of the document being converted and of the Markdown files currently
        /// being expanded. Only the presence of a key matters.
        /// </summary>
        private Dictionary<string, bool> transcludedFiles;

        public MarkDownConverter()
        {            
                // Any exception is shown in a message box, and every field assigned after the
                // failing step stays null.
                try
                {
                
                contentBlockPathRegex = new Regex("^([\\t\\ \\ ]*)((\\.{0,2}/.*?\\.([a-zA-Z0-9]+)(?=\\s|$)))", RegexOptions.Compiled);
                var builder = new MarkdownPipelineBuilder().UsePipeTables().UseTaskLists().UseEmphasisExtras(EmphasisExtraOptions.Default).UsePreciseSourceLocation().UseFootnotes().UseAutoIdentifiers(AutoIdentifierOptions.Default);
                    builder.Extensions.AddIfNotAlready<Markdig.Extensions.TocExtension>();
                    builder.Extensions.AddIfNotAlready<Markdig.Extensions.PageBreakExtension>();
                    builder.Extensions.AddIfNotAlready<Markdig.Extensions.HashTagExtension>();
                    builder.Extensions.AddIfNotAlready<iASmartyPantsExtension>();
                    builder.Extensions.AddIfNotAlready<iAMathExtension>();
                    builder.Extensions.AddIfNotAlready<Markdig.Extensions.CitationsExtension>();
                    if (App.UserSettings.ProcessMetaData)
                    {
                        builder.Extensions.AddIfNotAlready<Markdig.Extensions.MetaDataExtension>();
                    }
                   
                    pipeline = builder.Build();


                    var partialBuilder = new MarkdownPipelineBuilder().UsePipeTables().UseTaskLists().UseEmphasisExtras(EmphasisExtraOptions.Default).UseFootnotes();
                    partialBuilder.Extensions.AddIfNotAlready<Markdig.Extensions.TocExtension>();
                    partialBuilder.Extensions.AddIfNotAlready<Markdig.Extensions.PageBreakExtension>();
                    partialBuilder.Extensions.AddIfNotAlready<Markdig.Extensions.HashTagExtension>();
                    partialBuilder.Extensions.AddIfNotAlready<Markdig.Extensions.CitationsExtension>();
                    partialBuilder.Extensions.AddIfNotAlready<iASmartyPantsExtension>();
                    partialBuilder.Extensions.AddIfNotAlready<iAMathExtension>();

                    partialPipeline = partialBuilder.Build();

                    // Runs after both pipelines exist, because it walks their extension lists.
                    SetQuotesStyle();

                    // Keeps both pipelines' quote mappings in step with later setting changes.
                    App.UserSettings.PropertyChanged += UserSettings_PropertyChanged;

                    metaData = new ObservableCollection<MetaDataItem>();      

                    transcludedFiles = new Dictionary<string, bool>();

                    // When the languages resource is missing or empty, the dictionary stays empty,
                    // and languageFromPath then returns "" for every path.
                    string txt = ResourcesHelpers.GetResource("talnelor.Resources.languages.json");

                    if (!string.IsNullOrEmpty(txt)) {
                        languagesMapping = JsonConvert.DeserializeObject<Dictionary<string, string>>(txt);
                    }else
                    {
                        languagesMapping = new Dictionary<string, string>();
                    }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            
        }

    }
}
