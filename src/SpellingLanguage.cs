namespace talnelor
{
    /// <summary>
    /// A Hunspell dictionary (DicName.dic with DicName.aff beside it) in a dictionaries folder.
    /// </summary>
    public class SpellingLanguage
    {
        /// <summary>
        /// The file name without extension, e.g. "en_US"; the value kept in the settings.
        /// </summary>
        public string DicName { get; set; }

        public string PrettyName { get; set; }

        public string DicPath { get; set; }
    }
}
