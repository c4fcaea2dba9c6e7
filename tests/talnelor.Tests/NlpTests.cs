/*
 * Runs sentence splitting, tokenizing and part-of-speech tagging with Penn Treebank tags through
 * NlpManager, along with language detection and the preprocessor that strips Markdown and maps
 * offsets in the stripped text back to the raw text.
 */
using System.Linq;
using talnelor;
using Xunit;

public class NlpTests
{
    static string Tag(string text)
    {
        var nlp = new NlpManager();
        // Sentences are joined by a bar and each token written as token/tag, so one string shows
        // the split, the tokens and the tags together.
        return string.Join(" | ", nlp.SplitSentences(text).Select(sentence =>
        {
            var tokens = nlp.TokenizeSentence(sentence);
            return string.Join(" ", tokens.Zip(nlp.PosTagTokens(tokens), (token, tag) => token + "/" + tag));
        }));
    }

    /// <summary>
    /// Mr. is cut into two tokens but does not end a sentence, didn't splits into did and n't, and
    /// braces get the bracket tags -LRB- and -RRB-.
    /// </summary>
    [Theory]
    [InlineData("She quickly sent a beautiful letter and it arrived.",
        "She/PRP quickly/RB sent/VBD a/DT beautiful/JJ letter/NN and/CC it/PRP arrived/VBD ./.")]
    [InlineData("Mr. Smith didn't know. They walk to work!",
        "Mr/NN ./. Smith/NNP did/VBD n't/RB know/VB ./. | They/PRP walk/VBP to/TO work/VB !/.")]
    [InlineData("The dog barks at the cars, but he has not walked.",
        "The/DT dog/NN barks/VBZ at/IN the/DT cars/NNS ,/, but/CC he/PRP has/VBZ not/RB walked/VBN ./.")]
    [InlineData("{{TOC}}", "{/-LRB- {/-LRB- TOC/NNP }/-RRB- }/-RRB-")]
    public void SentencesAreSplitTokenizedAndTagged(string text, string expected)
    {
        Assert.Equal(expected, Tag(text));
    }

    [Fact]
    public void OnlyEnglishIsTagged()
    {
        Assert.True(NlpManager.IsSupportedLanguage("eng"));
        Assert.False(NlpManager.IsSupportedLanguage("fra"));
    }

    [Theory]
    [InlineData("The cat is on the table and it sleeps in the house.", "eng")]
    [InlineData("Le chat est sur la table et il dort dans la maison.", "fra")]
    [InlineData("Der Hund ist nicht in dem Haus, und die Katze schläft.", "deu")]
    [InlineData("{{TOC}} 42", null)]
    public void LanguageIsDetected(string text, string expected)
    {
        // Text with no words of a known language, like a TOC marker and a number, yields null.
        Assert.Equal(expected, LanguageDetector.GetLanguage(text));
    }

    [Fact]
    public void PreProcessorStripsMarkdownAndMapsOffsetsBack()
    {
        var preProcessor = new SyntaxControlPreProcessor();
        var raw = "## The **bold** [link](http://x.y) snake_case _it_";

        // Heading marks, emphasis markers and the link target are dropped, while the underscore
        // inside snake_case is kept as part of the word.
        var parsed = preProcessor.Parse(raw);

        Assert.Equal("The bold link snake_case it", parsed);
        foreach (var word in new[] { "The", "bold", "link", "snake_case", "it" })
            Assert.Equal(raw.IndexOf(word), preProcessor.TranslateOffset(parsed.IndexOf(word)));
        // -1 passes through unchanged, and the end of the parsed text maps to the end of raw.
        Assert.Equal(-1, preProcessor.TranslateOffset(-1));
        Assert.Equal(raw.Length, preProcessor.TranslateOffset(parsed.Length));
        Assert.Equal("Le chat dort.", preProcessor.Parse("> - [x] Le chat dort."));
        // The quote marker, list bullet and task box with their spaces take 8 characters, so
        // offset 0 of the parsed text maps to 8 in the input.
        Assert.Equal(8, preProcessor.TranslateOffset(0));
    }
}
