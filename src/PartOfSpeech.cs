namespace talnelor
{
    /// <summary>
    /// The word classes the editor can colour.
    /// </summary>
    public enum PartOfSpeech
    {
        Noun,
        Verb,
        Conjunction,
        Adjective,
        Adverb
    }
}
