/*
 * Combinable bit flags; GenerateSourceIndex | AutoHeadingIDs has the value 3.
 */
using System;

namespace talnelor
{
    [Flags]
    public enum MarkdownConversionOptions
    {
        None = 0,
        GenerateSourceIndex = 1,
        AutoHeadingIDs = 2
    }
}
