/*
 * Display modes for statistics, with Undefined as zero default.
 */
namespace talnelor
{
    public enum StatsDisplayMode
    {
        Undefined = 0,
        Full,
        Compact,
        Minimized
    }
}
