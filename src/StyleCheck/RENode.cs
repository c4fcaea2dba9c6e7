using System.Collections.Generic;

namespace talnelor.StyleCheck
{
    /// <summary>
    /// A node of a parsed pattern; Results expands it into every literal chunk it can stand for.
    /// </summary>
    public interface RENode
    {
        List<REChunk> Results { get; }
    }
}
