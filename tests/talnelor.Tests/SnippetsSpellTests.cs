/*
 * Tests snippet building and storage, the Enter-key continuation of lists and quotes, and the
 * Hunspell spelling service, all against one temporary settings folder that the static constructor
 * prepares once for the class. Snippets saved and words added there stay for the later tests of
 * the class.
 */
using System;
using System.IO;
using System.Linq;
using ICSharpCode.AvalonEdit.Snippets;
using talnelor;
using Xunit;

public class SnippetsSpellTests
{
    static SnippetsSpellTests()
    {
        // The settings folder (under XDG_CONFIG_HOME here) starts empty but for the en_US
        // dictionary of Debian's hunspell-en-us.
        string configHome = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "talnelor-snippets-" + Guid.NewGuid().ToString("N"))).FullName;
        // This has to be set before the PreferencesDataModel is made, since the settings folder is
        // found through it.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
        Settings.UserSettings = new PreferencesDataModel();
        string dictionaries = Path.Combine(Settings.UserSettings.SettingsFolder(), "dictionaries");
        Directory.CreateDirectory(dictionaries);
        foreach (string extension in new[] { ".dic", ".aff" })
        {
            File.Copy("/usr/share/hunspell/en_US" + extension, Path.Combine(dictionaries, "en_US" + extension));
        }
    }

    [Fact]
    public void BuildSnippetLinksFieldsOfOneNameAndFillsInThePlaceholders()
    {
        var elements = new SnippetManager().BuildSnippet("[$text$]($url$) $text$\\n$DATE(\"yyyy\")$$CARET$").Elements;

        // The second $text$ becomes a bound element tied to the first replaceable field, so
        // editing one updates the other; the escaped \n becomes a real newline and DATE("yyyy") is
        // evaluated to the current year when the snippet is built.
        Assert.Equal(new[] { typeof(SnippetTextElement), typeof(SnippetReplaceableTextElement), typeof(SnippetTextElement),
                             typeof(SnippetReplaceableTextElement), typeof(SnippetTextElement), typeof(SnippetBoundElement),
                             typeof(SnippetTextElement), typeof(SnippetTextElement), typeof(SnippetCaretElement) },
                     elements.Select(e => e.GetType()));
        Assert.Equal("text", ((SnippetReplaceableTextElement)elements[1]).Text);
        Assert.Same(elements[1], ((SnippetBoundElement)elements[5]).TargetElement);
        Assert.Equal("\n", ((SnippetTextElement)elements[6]).Text);
        Assert.Equal(DateTime.Now.Year.ToString(), ((SnippetTextElement)elements[7]).Text);
    }

    [Theory]
    [InlineData("[^$name$]", true)]
    [InlineData("\\n[^$name$]:$ref$", false)]
    [InlineData("[$link_text$]($link_url$)$CARET$", false)]
    public void OnlyTheFootnoteReferenceSnippetAddsADefinition(string snippetText, bool isFootNote)
    {
        // The bare reference [^$name$] counts as a footnote snippet; the definition form, which
        // begins with a newline and has a colon part, and a link do not.
        Assert.Equal(isFootNote, BaseSnippetCommand.isFootNoteSnippet(new SnippetManager().BuildSnippet(snippetText)));
    }

    /// <summary>
    /// Bullets keep their indentation and spacing, numbers count up with the same delimiter, a
    /// checked task comes back unchecked and nested quotes keep every marker; a marker with nothing
    /// after it gives an empty string, and lines with no list or quote marker, a rule and bold text
    /// among them, give null.
    /// </summary>
    [Theory]
    [InlineData("- item", "- ")]
    [InlineData("  *   item", "  *   ")]
    [InlineData("9. item", "10. ")]
    [InlineData("3) item", "4) ")]
    [InlineData("- [x] done", "- [ ] ")]
    [InlineData("> > quote", "> > ")]
    [InlineData("- ", "")]
    [InlineData("12. ", "")]
    [InlineData(">", "")]
    [InlineData("plain text", null)]
    [InlineData("---", null)]
    [InlineData("**bold**", null)]
    public void EnterContinuesListsAndQuotes(string line, string continuation)
    {
        Assert.Equal(continuation, LineContinuationEnterCommand.LineContinuation(line));
    }

    [Fact]
    public void SnippetsAreKeptInTheSettingsFolder()
    {
        var manager = new SnippetManager();
        manager.Snippets.Add(new SnippetDefinition { Abbreviation = "sig", Replacement = "Regards,\\n$CARET$", IsNew = true });
        manager.Save();

        var loaded = new SnippetManager();
        // A second manager reads back what the first saved; IsNew is not kept across the save.
        loaded.Initialize();

        var snippet = Assert.Single(loaded.Snippets);
        Assert.Equal("sig", snippet.Abbreviation);
        Assert.Equal("Regards,\\n$CARET$", snippet.Replacement);
        Assert.False(snippet.IsNew);
    }

    [Fact]
    public void SpellingChecksAgainstTheChosenDictionary()
    {
        var service = new SpellingService();
        Assert.Contains(service.Languages(), l => l.DicName == "en_US");

        service.SetLanguage("en_US");
        Assert.True(service.Spell("hello"));
        Assert.False(service.Spell("helo"));
        Assert.Contains("hello", service.Suggestions("helo"));

        // An empty language turns checking off, so every word passes.
        service.SetLanguage("");
        Assert.True(service.Spell("helo"));
    }

    [Fact]
    public void AddedWordsAreKnownFromThenOn()
    {
        var service = new SpellingService();
        service.SetLanguage("en_US");
        Assert.False(service.Spell("Talnelor"));

        // An added word is known at once, and a new service on the same dictionary knows it too,
        // so added words outlive the instance.
        service.Add("Talnelor");
        Assert.True(service.Spell("Talnelor"));

        var next = new SpellingService();
        next.SetLanguage("en_US");
        Assert.True(next.Spell("Talnelor"));
    }

    [Fact]
    public void AutoLanguageTakesTheDictionaryOfTheDetectedLanguage()
    {
        var service = new SpellingService();
        // The three-letter code from language detection selects an installed dictionary; for fra
        // none is installed, so Language becomes null and checking is off.
        Assert.True(service.TrySetAutoLanguage("eng"));
        Assert.Equal("en_US", service.Language.DicName);
        Assert.Equal(service.Language.PrettyName, service.CurrentAutoLanguageName());

        service.SetLanguage("");
        // Choosing auto after clearing the language returns to the dictionary found for the
        // detected language.
        service.SetLanguage("auto");
        Assert.Equal("en_US", service.Language.DicName);

        Assert.False(service.TrySetAutoLanguage("fra"));
        Assert.Null(service.Language);
        Assert.True(service.Spell("helo"));
    }
}
