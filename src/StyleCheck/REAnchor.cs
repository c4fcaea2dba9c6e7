namespace talnelor.StyleCheck
{
    /// <summary>
    /// Zero-width assertions of a pattern; stored as ints in REData.AnchorsMap.
    /// </summary>
    public enum REAnchor
    {
        REAnchorNotFound = 0,
        REAnchorStringOrLineStart,
        REAnchorStringOrLineEnd,
        REAnchorStringStart,
        REAnchorStringEndOrBeforeEndingNewline,
        REAnchorStringEnd,
        REAnchorContiguousMatch,
        REAnchorWordBoundary,
        REAnchorNonWordBoundary
    }
}
