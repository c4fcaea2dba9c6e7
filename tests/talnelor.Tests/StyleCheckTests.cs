/*
 * Tests the style checker: rule stores that parse and expand regex-like patterns into plain
 * strings, the parser behind that expansion, the rolling hash the Rabin-Karp searchers use, and
 * StyleCheckManager matching expanded rules against text. The manager is made without its
 * constructor and filled by reflection through Call and Set, with its own private methods building
 * the tables in the order they depend on: prefix lengths, then the two searchers sized by them,
 * then the needles. Matches are written as sorted start-end ranges so a whole result compares as
 * one string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Markdig.Helpers;
using talnelor;
using talnelor.StyleCheck;
using Xunit;

public class StyleCheckTests
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    /// <summary>
    /// Given a Type, the method is invoked as a static one with no instance.
    /// </summary>
    static object Call(object target, string method, params object[] args) =>
        (target as System.Type ?? target.GetType()).GetMethod(method, Private).Invoke(target is System.Type ? null : target, args);

    static void Set(object target, string field, object value) => target.GetType().GetField(field, Private).SetValue(target, value);

    /// <summary>
    /// A custom rule store parsed and expanded by its own code, matched by a StyleCheckManager whose
    /// tables are built by its own UpdateMinLen and AddNeedles (the constructor and SetupForLanguage
    /// read App, which cannot load here; the two searchers are made as SetupForLanguage makes them).
    /// </summary>
    static string Check(string text, params string[] rules)
    {
        var store = new IALinguisticPatternStore(IALinguisticPatternLanguage.User, IALinguisticPatternCategory.Cliches);
        Call(store, "ParseRules", string.Join("\n", rules));
        Call(store, "ExpandPatterns");

        var manager = (StyleCheckManager)RuntimeHelpers.GetUninitializedObject(typeof(StyleCheckManager));
        Set(manager, "patternLists", new List<IALinguisticPatternStore> { store });
        Set(manager, "shortNeedlesToMatches", new Dictionary<string, List<REMatch>>());
        Set(manager, "longNeedlesToMatches", new Dictionary<string, List<REMatch>>());
        // UpdateMinLen fills shortPrefixLength and longPrefixLength, which the searchers made next
        // take as their window length, so it must run first.
        Call(manager, "UpdateMinLen");
        foreach (var size in new[] { "short", "long" })
        {
            var length = (uint)manager.GetType().GetField(size + "PrefixLength", Private).GetValue(manager);
            Set(manager, size + "Searcher", new RabinKarpSearcher<char>(length, new ASCIIHashFunction(101, length)));
        }
        Call(manager, "AddNeedles");

        // Ranges are end-exclusive and sorted as text, so 26-30 comes before 8-12.
        return string.Join(",", manager.StyleCheck(text).Select(r => r.Minimum + "-" + r.Maximum).OrderBy(r => r, System.StringComparer.Ordinal));
    }

    [Fact]
    public void CustomRulesStrikeTheirSpansInASentence()
    {
        string[] rules = { "# my rules", "~~very~~ unique", @"\bjust\b", "in order to" };

        // The # line is a comment; only the struck very is reported, at 8-12, although the text
        // has Very, and \bjust\b gives 26-30, while in Adjust the word just sits inside a longer
        // word and gives nothing.
        Assert.Equal("26-30,8-12", Check("It is a Very unique idea, just so.", rules));
        Assert.Equal("", Check("Adjust it.", rules));
    }

    [Theory]
    [InlineData("so sort", "0-2,3-5,3-7", "so", "sort")]          // overlapping rules: each hit once
    [InlineData("a very unique idea", "2-13", "Very unique")]      // uppercase rule, 6+ chars past index 0
    [InlineData("adjust just", "7-11", "()", @"\bjust\b")]         // a rule expanding to "" disables nothing
    [InlineData("word-like wordy", "", @"\bword\b")]               // a hyphen joins words
    public void ManagerMatching(string text, string expected, params string[] rules)
    {
        Assert.Equal(expected, Check(text, rules));
    }

    static string Expand(string pattern)
    {
        // The ~ token definition makes ~~ pairs recorded as token locations rather than text; each
        // expansion is written with its anchors as name@location and its token locations after ~,
        // sorted.
        var configuration = new REConfiguration(new List<RETokenDefinition> { new RETokenDefinition('~', 2) }, RECompareOptions.RECompareDefault, RECompareOptions.RECompareDefault);
        var matches = new IARegexParser().REExpandPattern(pattern, new Range<int>(0, pattern.Length), configuration);
        return string.Join("|", matches.Select(m => m.String
            + string.Concat(m.Anchors.Select(a => " " + a.Anchor.ToString().Replace("REAnchor", "") + "@" + a.Location))
            + string.Concat(m.Tokens.Select(t => " ~" + t.Location))).OrderBy(s => s, System.StringComparer.Ordinal));
    }

    /// <summary>
    /// Back references count groups by their opening parenthesis and named groups take no number;
    /// [!-z] and [?-!] expand to their three characters, hyphen included, not to a range; anchor
    /// and ~ locations are positions in the expanded string.
    /// </summary>
    [Theory]
    [InlineData("colou?r", "color|colour")]
    [InlineData("(?:a|b)c|d", "ac|bc|d")]
    [InlineData("(a|)b", "ab|b")]
    [InlineData("()b", "b")]
    [InlineData("(?#)ab", "ab")]
    [InlineData("(?i)ab", "ab")]
    [InlineData("[a-c]x", "ax|bx|cx")]
    [InlineData("[!-z]b", "!b|-b|zb")]
    [InlineData("[a^]b", "^b|ab")]
    [InlineData("[?-!]b", "!b|-b|?b")]
    [InlineData("a{2,4}", "aa|aaa|aaaa")]
    [InlineData("(a)\\1", "aa")]
    [InlineData("(a)(b)\\2\\1", "abba")]
    [InlineData("(a(b))(c)\\3", "abcc")]
    [InlineData(@"\.\0101", ".A")]
    [InlineData(@"^\bx$", "x StringOrLineStart@0 WordBoundary@0 StringOrLineEnd@1")]
    [InlineData(@"^(\bx|y)", "x StringOrLineStart@0 WordBoundary@0|y StringOrLineStart@0")]
    [InlineData(@"(?<x>a)\k<x>\b", "aa WordBoundary@2")]
    [InlineData(@"(?<x>a)(b)\k<x>c\1", "abacb")]
    [InlineData("~~very~~ unique", "very unique ~0 ~4")]
    [InlineData("(a)\\1~~b~~", "aab ~2 ~3")]
    public void ParserExpandsPatterns(string pattern, string expected)
    {
        Assert.Equal(expected, Expand(pattern));
    }

    [Fact]
    public void OpenEndedRepeatIsCapped()
    {
        var expanded = Expand("a{2,}").Split('|');
        // Nine expansions from a length of 2 mean lengths 2 to 10, so the last is
        // RERepeater.RERepeaterMax a's.
        Assert.Equal(9, expanded.Length);
        Assert.Equal(new string('a', RERepeater.RERepeaterMax), expanded.Last());
    }

    [Theory]
    [InlineData("(?=a)b", RELookaroundType.RELookaroundPositive)]
    [InlineData("(?<!a)b", RELookaroundType.RELookaroundNegative)]
    public void LookaroundTypeIsRead(string pattern, RELookaroundType expected)
    {
        var configuration = new REConfiguration(new List<RETokenDefinition>(), RECompareOptions.RECompareDefault, RECompareOptions.RECompareDefault);
        var nodes = (List<RENode>)Call(typeof(IARegexParser), "REParsePattern", new StringSlice(pattern), 0, configuration);
        // The lookaround comes back as the first node, wrapped in a repeater.
        Assert.Equal(expected, ((RELookaroundAssertion)((RERepeater)nodes[0]).Node).LookAroundType);
    }

    [Theory]
    [InlineData(3)]
    [InlineData(6)]
    [InlineData(11)]
    public void RollingTheHashEqualsHashingTheWindow(uint window)
    {
        // Each roll drops the character leaving the window and adds the one entering; every step
        // must equal hashing the new window from scratch, for windows of 3, 6 and 11 over the
        // 18-character text.
        var text = "a very unique idea".ToList();
        var hash = new ASCIIHashFunction(101, window);
        uint rolled = hash.Initialize(text.Take((int)window).ToList());
        for (int i = 1; i + window <= text.Count; i++)
        {
            rolled = hash.Roll(rolled, text[i - 1], text[i + (int)window - 1]);
            Assert.Equal(hash.Initialize(text.Skip(i).Take((int)window).ToList()), rolled);
        }
    }

    [Fact]
    public void CustomRulesManagerWithoutRulesCompares()
    {
        // Two managers with no rules compare equal through Equals, not by reference.
        Assert.Equal(new CustomStyleCheckRulesManager(), new CustomStyleCheckRulesManager());
    }
}
