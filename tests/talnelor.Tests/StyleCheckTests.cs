using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Markdig.Helpers;
using talnelor;
using talnelor.StyleCheck;
using Xunit;

public class StyleCheckTests
{
    const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    static object Call(object target, string method, params object[] args) =>
        (target as System.Type ?? target.GetType()).GetMethod(method, Private).Invoke(target is System.Type ? null : target, args);

    static string Expand(string pattern)
    {
        var configuration = new REConfiguration(new List<RETokenDefinition> { new RETokenDefinition('~', 2) }, RECompareOptions.RECompareDefault, RECompareOptions.RECompareDefault);
        var matches = new IARegexParser().REExpandPattern(pattern, new Range<int>(0, pattern.Length), configuration);
        return string.Join("|", matches.Select(m => m.String
            + string.Concat(m.Anchors.Select(a => " " + a.Anchor.ToString().Replace("REAnchor", "") + "@" + a.Location))
            + string.Concat(m.Tokens.Select(t => " ~" + t.Location))).OrderBy(s => s, System.StringComparer.Ordinal));
    }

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
    [InlineData("a{2,4}", "aa|aaa|aaaa")]
    [InlineData("(a)\\1", "aa")]
    [InlineData("(a)(b)\\2\\1", "abba")]
    [InlineData(@"\.\0101", ".A")]
    [InlineData(@"^\bx$", "x StringOrLineStart@0 WordBoundary@0 StringOrLineEnd@1")]
    [InlineData(@"^(\bx|y)", "x StringOrLineStart@0 WordBoundary@0|y StringOrLineStart@0")]
    [InlineData(@"(?<x>a)\k<x>\b", "aa WordBoundary@2")]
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
        Assert.Equal(expected, ((RELookaroundAssertion)((RERepeater)nodes[0]).Node).LookAroundType);
    }

    [Theory]
    [InlineData(3)]
    [InlineData(6)]
    [InlineData(11)]
    public void RollingTheHashEqualsHashingTheWindow(uint window)
    {
        var text = "a very unique idea".ToList();
        var hash = new ASCIIHashFunction(101, window);
        uint rolled = hash.Initialize(text.Take((int)window).ToList());
        for (int i = 1; i + window <= text.Count; i++)
        {
            rolled = hash.Roll(rolled, text[i - 1], text[i + (int)window - 1]);
            Assert.Equal(hash.Initialize(text.Skip(i).Take((int)window).ToList()), rolled);
        }
    }
}
