using System;

namespace talnelor
{
    /// <summary>
    /// Raised by the editor when the detected language of its text changes.
    /// </summary>
    public class LanguageChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Three-letter code of the detected language ("eng", "fra", "deu"...), or null.
        /// </summary>
        public string Language { get; private set; }

        public LanguageChangedEventArgs(string language)
        {
            Language = language;
        }
    }
}
