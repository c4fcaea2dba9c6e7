/*
 * Text comparison options for patterns; RECompareDefault is zero.
 */
namespace talnelor.StyleCheck
{
    public enum RECompareOptions
    {
        RECompareDefault = 0,
        RECompareCaseInsensitive,
        RECompareDiacriticInsensitive
    }
}
