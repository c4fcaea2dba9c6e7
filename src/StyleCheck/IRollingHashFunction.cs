using System.Collections.Generic;

namespace talnelor.StyleCheck
{
    /// <summary>
    /// A hash over a fixed-size window that can be moved by one element without rehashing it all.
    /// </summary>
    public interface IRollingHashFunction<T>
    {
        uint Initialize(IList<T> list);

        uint Roll(uint hash, T prev, T next);
    }
}
