namespace talnelor.StyleCheck
{
    public enum RECompareOptions
    {
        RECompareDefault = 0,
        RECompareCaseInsetsitive,
        RECompareDiacriticInsetsitive
    }
}
