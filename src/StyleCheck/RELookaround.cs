/*
 * Lookaround kind, with NotFound as zero, and its direction, with lookahead as zero.
 */
namespace talnelor.StyleCheck
{
    public enum RELookaroundType
    {
        RELookaroundNotFound = 0,
        RELookaroundPositive,
        RELookaroundNegative
    }

    public enum RELookaroundDirection
    {
        RELookahead = 0,
        RELookbehind
    }
}
