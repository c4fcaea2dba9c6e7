/*
 * Builds the localized statistics text for a status display from counts held by a
 * MarkDownConverter. Update asks the converter to recompute its counts. ToString then picks which
 * count to show from the user's stats unit setting and formats it in full or short wording. It
 * also remembers the last explicit display mode, so later calls without a mode reuse it. Reading
 * time is derived from the word count by LocalizedReadingTime.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace talnelor
{
    class MarkdownStats
    {
        public MarkDownConverter Converter { get; set; }
        private StatsDisplayMode lastDisplayMode;

        public void Update()
        {
            this.Converter.updateStats();
        }

        public static string LocalizedReadingTime(int words, StatsDisplayMode mode = StatsDisplayMode.Full)
        {
            // Assumes 150 words per minute. For example, 400 words gives floor(160) = 160 seconds,
            // shown as 2 minutes, 40 seconds.
            int totalSeconds = (int)Math.Floor(words * 60.0 / 150.0);
            int minutes = totalSeconds / 60;
            int seconds = totalSeconds % 60;

            string res = minutes.ToString() + " ";
            if (mode == StatsDisplayMode.Full)
            {
                res += TranslationProvider.Translate("stats-minutes");
            }
            else
            {
                res += TranslationProvider.Translate("stats-minutes-short");
            }

            res += ", " + seconds.ToString() + " ";
            if (mode == StatsDisplayMode.Full)
            {
                res += TranslationProvider.Translate("stats-seconds") + " " + TranslationProvider.Translate("stats-reading-time");
            }
            else
            {
                res += TranslationProvider.Translate("stats-seconds-short");
            }

            return res;
        }

        /// <summary>
        /// Undefined means reuse the mode from the previous call. lastDisplayMode holds the enum's
        /// default value until an explicit mode is first passed.
        /// </summary>
        public string ToString(StatsDisplayMode mode = StatsDisplayMode.Undefined)
        {
            if (mode == StatsDisplayMode.Undefined)
            {
                mode = this.lastDisplayMode;
            }
            else
            {
                this.lastDisplayMode = mode;
            }

            // Minimized hides the stats entirely by returning empty text.
            if (mode == StatsDisplayMode.Minimized) { return ""; }

            // Type of stats to display

            if (App.UserSettings.StatsUnit == "goal") // GOAL
            {
                int currentGoal;
                // A missing or non-numeric goal setting is shown as 0 instead of failing.
                if (!Int32.TryParse(App.UserSettings.CurrentGoal, out currentGoal))
                {
                    currentGoal = 0;
                }

                return this.Converter.Words.ToString() + " / " + currentGoal.ToString() + " " + (mode == StatsDisplayMode.Full ? TranslationProvider.Translate("stats-words") : TranslationProvider.Translate("stats-words-short"));
            }

            switch (App.UserSettings.StatsUnit)
            {
                case "chars": // CHARACTERS
                    return this.Converter.Chars.ToString() + " " + (mode == StatsDisplayMode.Full ? TranslationProvider.Translate("stats-chars") : TranslationProvider.Translate("stats-chars-short"));

                case "words": // WORDS
                    return this.Converter.Words.ToString() + " " + (mode == StatsDisplayMode.Full ? TranslationProvider.Translate("stats-words") : TranslationProvider.Translate("stats-words-short"));

                case "sentences": // SENTENCES
                    return this.Converter.Sentences.ToString() + " " + (mode == StatsDisplayMode.Full ? TranslationProvider.Translate("stats-sentences") : TranslationProvider.Translate("stats-sentences-short"));

                case "readingtime": // READING TIME
                    return LocalizedReadingTime(this.Converter.Words, mode);

                // An unrecognized unit setting produces empty text.
                default:
                    return "";
            }
        }
    }
}
