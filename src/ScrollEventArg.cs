/*
 * Event arguments carrying a single integer source index, set at construction.
 */
using System;

namespace talnelor
{
    public class ScrollEventArg : EventArgs
    {
        public int SourceIndex { get; set; }

        public ScrollEventArg(int _sourceIndex)
        {
            SourceIndex = _sourceIndex;
        }
    }
}
