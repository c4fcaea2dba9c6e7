namespace talnelor
{
    /// <summary>
    /// How much of the text focus mode keeps lit. None and Off name the same value.
    /// </summary>
    public enum FocusModeLevel
    {
        None = 0,
        Off = None,
        Sentence,
        Paragraph
    }
}
