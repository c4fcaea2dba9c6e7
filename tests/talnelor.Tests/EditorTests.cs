/*
 * Checks editor helpers on plain strings: Markdown table edits and reformatting with the caret
 * kept in its cell, alignment-row detection, header sections, moving whole sections, list markers,
 * Enter list continuation, the background syntax tree update, inclusive Range bounds and
 * smart-character replacement. Table tests call Parse with the lines and the caret before any
 * edit, then read the text and the new caret back from Format.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using talnelor;
using Xunit;

public class EditorTests
{
    static readonly string[] table = { "| a | b |", "| --- | --- |", "| c | d |" };

    // The constructor takes the editor (a WPF type); the table rules do not use it.
    static MarkDownTable NewTable() => (MarkDownTable) RuntimeHelpers.GetUninitializedObject(typeof(MarkDownTable));

    // The caret sits on "c" (line 2, column 2); each change is the one an Execute handler makes.
    [Theory]
    [InlineData("reformat", "| a   | b   |/| --- | --- |/| c   | d   |", 2, 2)]
    [InlineData("column left", "|     | a   | b   |/| --- | --- | --- |/|     | c   | d   |", 2, 2)]
    [InlineData("column right", "| a   |     | b   |/| --- | --- | --- |/| c   |     | d   |", 2, 8)]
    [InlineData("row above", "| a   | b   |/| --- | --- |/|     |     |/| c   | d   |", 2, 2)]
    [InlineData("row below", "| a   | b   |/| --- | --- |/| c   | d   |/|     |     |", 3, 2)]
    [InlineData("center", "|  a  | b   |/| :-: | --- |/|  c  | d   |", 2, 3)]
    [InlineData("delete column", "| b   |/| --- |/| d   |", 2, 2)]
    [InlineData("delete row", "| a   | b   |/| --- | --- |", 0, 2)]
    public void TableEditsKeepColumnsAlignedAndTheCaretInItsCell(string change, string expected, int line, int column)
    {
        var md = NewTable();
        md.Parse(table, 2, 2);
        // Row indices skip the alignment row: row 1 is the "c" row, so InsertRowAt(1) goes above
        // it and InsertRowAt(2) goes below it.
        switch (change) {
            case "column left": md.InsertColumnAt(0); break;
            case "column right": md.InsertColumnAt(1); break;
            case "row above": md.InsertRowAt(1); break;
            case "row below": md.InsertRowAt(2); break;
            case "center": md.SetAlignment(0, MarkDownTable.Alignment.Center); break;
            case "delete column": md.RemoveColumn(0); break;
            case "delete row": md.RemoveRow(1); break;
        }
        int caretLine, caretColumn;
        Assert.Equal(expected, string.Join("/", md.Format(out caretLine, out caretColumn)));
        // After an insert the caret moves into the new cell ("column right" puts it at column 8,
        // in the new middle column); centering moves it to column 3, onto "c" in "|  c  |".
        Assert.Equal((line, column), (caretLine, caretColumn));
    }

    [Theory]
    // ragged rows, alignment colons, caret mid-cell
    [InlineData("|a|bb|/|:-|-:|/|ccc|d|e|", 2, 2, "| a   |  bb |     |/| :-- | --: | --- |/| ccc |   d | e   |", 2, 3)]
    // a space typed after the text of the caret's cell stays
    [InlineData("| a  | b |/|---|---|", 0, 4, "| a   | b   |/| --- | --- |", 0, 4)]
    // no outer pipes, an escaped pipe stays in its cell
    [InlineData(@"x \| y | z/--|--", 1, 0, @"| x \| y | z   |/| ------ | --- |", 1, 2)]
    public void ReformatReadsAnyTableLayout(string lines, int caretLine, int caretColumn, string expected, int line, int column)
    {
        var md = NewTable();
        md.Parse(lines.Split('/'), caretLine, caretColumn);
        int newLine, newColumn;
        // In the third case "x \| y" is six characters long, so its alignment cell gets six
        // dashes, and the caret at column 0 moves to column 2, past the added "| ".
        Assert.Equal(expected, string.Join("/", md.Format(out newLine, out newColumn)));
        Assert.Equal((line, column), (newLine, newColumn));
    }

    [Theory]
    [InlineData("| a | b |", false)]
    [InlineData("|:--|--:|", true)]
    [InlineData("--- | :-:", true)]
    [InlineData("| - | a |", false)]
    public void OnlyDashesAndColonsMakeTheAlignmentRow(string line, bool separator)
    {
        // Outer pipes are optional, but any other character, such as the "a" here, makes the line
        // an ordinary row.
        Assert.Equal(separator, MarkDownTable.IsSeparatorLine(line));
    }

    [Fact]
    public void SectionsRunToTheNextHeaderOfTheSameOrHigherLevel()
    {
        string text = "# A\ntext\n## B ##\n```\n# code\n```\n# C #1\nend";
        // The "# code" line sits inside a fenced block, so it starts no section.
        var sections = MarkDownFoldingStrategy.FindSections(text);
        int c = text.IndexOf("# C");
        Assert.Equal(new[] { "A", "B", "C #1" }, sections.Select(s => s.Title));
        Assert.Equal(new[] { 1, 2, 1 }, sections.Select(s => s.Level));
        Assert.Equal(new[] { 0, 9, c }, sections.Select(s => s.Offset));
        // "## B ##" starts at 9 and is 7 characters long, so its LineEnd is 16; B is level 2, so
        // it ends where the level-1 "# C" begins.
        Assert.Equal(new[] { 3, 16, c + 6 }, sections.Select(s => s.LineEnd));
        Assert.Equal(new[] { c, c, text.Length }, sections.Select(s => s.End));
    }

    [Theory]
    [InlineData("# A\na\n# B\nb\n", 0, 6, 12, "# B\nb\n# A\na\n")]
    [InlineData("# A\na\n# B\nb", 6, 5, 0, "# B\nb\n# A\na")]
    [InlineData("# A\na\n# B\nb", 0, 6, 11, "# B\nb\n# A\na\n")]
    [InlineData("# A\r\na\r\n# B\r\nb", 8, 6, 0, "# B\r\nb\r\n# A\r\na")]
    [InlineData("# A\na\n# B\nb\n", 0, 6, 3, "# A\na\n# B\nb\n")]
    public void MoveBlockMovesWholeSections(string text, int start, int length, int newPos, string expected)
    {
        // A moved block or a text end that lacks a line break gets one, in the text's own style
        // ("\r\n" in the fourth case); a target inside the moved block, such as 3 within 0 to 6,
        // changes nothing.
        Assert.Equal(expected, EditorUtilities.MoveText(text, start, length, newPos));
    }

    [Theory]
    [InlineData("text", ListMode.Task, 1, "- [ ] text")]
    [InlineData("  * item", ListMode.Ordered, 3, "  3. item")]
    [InlineData("- [x] done", ListMode.Unordered, 1, "- done")]
    [InlineData("2) two", ListMode.Task, 1, "- [ ] two")]
    [InlineData("  ", ListMode.Ordered, 1, "  ")]
    public void ListLinesGetTheMarkerOfTheirKind(string line, ListMode mode, int number, string expected)
    {
        // The indent stays, a task box is added or dropped according to the kind, and an old
        // marker such as "2)" is replaced; a blank line is left alone.
        Assert.Equal(expected, EditorUtilities.ListLine(line, mode, number));
    }

    [Fact]
    public void EnterInsideAListMarkerDoesNotContinueTheList()
    {
        // Position 1 of "- item" lies inside the "- " marker, and null means the list is not
        // continued.
        Assert.Null(LineContinuationEnterCommand.LineContinuation("- item", 1));
    }

    [Fact]
    public void AnOlderParseFinishingLastDoesNotReplaceTheNewerTree()
    {
        // 30000 paragraphs keep this parse running while the second update starts; the timed
        // Markdig parse sets the wait below.
        string slow = string.Concat(Enumerable.Repeat("para *x* [l](u)\n\n", 30000));
        var watch = Stopwatch.StartNew();
        Markdig.Markdown.Parse(slow);
        var parseTime = watch.Elapsed;

        // Both parses must run at once: the pool gets threads for them without delay.
        ThreadPool.SetMinThreads(32, 32);
        var ast = new Ast();
        ast.UpdateAbstractSyntaxTree(slow);
        ast.UpdateAbstractSyntaxTree("# new");
        for (int i = 0; i < 200 && ast.Document == null; i++) {
            Thread.Sleep(50);
        }
        // Twice the parse time plus half a second lets the slow parse finish, so a late result
        // would already have replaced the tree.
        Thread.Sleep(parseTime + parseTime + TimeSpan.FromMilliseconds(500));
        // The "# new" tree has one block, while the slow text would give 30000.
        Assert.Single(ast.Document);
    }

    [Theory]
    [InlineData(5, 1, 5, true)]
    [InlineData(5, 5, 9, true)]
    [InlineData(5, 6, 9, false)]
    [InlineData(5, 9, 1, false)]
    public void RangeBoundsAreInclusive(int value, int min, int max, bool contains)
    {
        // Both bounds count, and a range whose min is above its max, as 9 to 1, holds nothing.
        var range = new Range<int>(min, max);
        Assert.Equal(contains, range.ContainsValue(value));
        Assert.Equal(contains, range.ContainsRange(new Range<int>(value, value)));
        Assert.Equal(contains, new Range<int>(value, value).IsInsideRange(range));
    }

    [Fact]
    public void PasteSpecialPlainsSmartCharacters()
    {
        // Curly quotes become straight ones, the em dash becomes "-" and the ellipsis becomes
        // "...".
        Assert.Equal("\"Hi\" - it's...", "\u201CHi\u201D \u2014 it\u2019s\u2026".ReplaceSmartChars());
    }
}
