namespace talnelor
{
    /// <summary>
    /// Html is 0, so an unset value of this type means Html.
    /// </summary>
    public enum PreviewType
    {
        Html,
        Pdf
    }
}
