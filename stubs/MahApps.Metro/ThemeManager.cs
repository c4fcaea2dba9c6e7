// Stand-in for MahApps.Metro's ThemeManager, AppTheme and Accent, written for this build: it keeps
// the chosen theme and accent by name and swaps no resources; it supplies the accent brush only.
using System;
using System.Windows;

namespace MahApps.Metro
{
    public class AppTheme
    {
    }

    public class Accent
    {
    }

    public static class ThemeManager
    {
        private static AppTheme currentTheme = new AppTheme();
        private static Accent currentAccent = new Accent();

        public static Accent GetAccent(string accentName) => new Accent();

        private static readonly System.Collections.Generic.Dictionary<string, AppTheme> themes =
            new System.Collections.Generic.Dictionary<string, AppTheme> { ["BaseLight"] = new AppTheme(), ["BaseDark"] = new AppTheme() };

        public static void AddAppTheme(string name, Uri resourceAddress) => themes[name] = new AppTheme();

        /// <summary>The built-in or added theme of that name; null when there is none.</summary>
        public static AppTheme GetAppTheme(string appThemeName) => themes.TryGetValue(appThemeName, out var theme) ? theme : null;

        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app) => Tuple.Create(currentTheme, currentAccent);

        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            currentAccent = newAccent;
            currentTheme = newTheme;
            app.Resources["AccentColorBrush"] = System.Windows.Media.Brushes.SteelBlue;
        }
    }
}
