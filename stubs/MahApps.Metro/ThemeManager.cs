// Stand-in for MahApps.Metro's ThemeManager, AppTheme and Accent, written for this build: it keeps
// the chosen theme and accent by name and swaps no resources.
using System;
using System.Windows;

namespace MahApps.Metro
{
    public class AppTheme
    {
        public AppTheme(string name) { Name = name; }
        public AppTheme(string name, Uri resourceAddress) { Name = name; Resources = new ResourceDictionary { Source = resourceAddress }; }
        public string Name { get; }
        public ResourceDictionary Resources { get; }
    }

    public class Accent
    {
        public Accent(string name) { Name = name; }
        public string Name { get; }
    }

    public static class ThemeManager
    {
        private static AppTheme currentTheme = new AppTheme("BaseLight");
        private static Accent currentAccent = new Accent("Blue");

        public static Accent GetAccent(string accentName) => new Accent(accentName);

        private static readonly System.Collections.Generic.Dictionary<string, AppTheme> themes =
            new System.Collections.Generic.Dictionary<string, AppTheme> { ["BaseLight"] = new AppTheme("BaseLight"), ["BaseDark"] = new AppTheme("BaseDark") };

        public static void AddAppTheme(string name, Uri resourceAddress) => themes[name] = new AppTheme(name, resourceAddress);

        /// <summary>The built-in or added theme of that name; null when there is none.</summary>
        public static AppTheme GetAppTheme(string appThemeName) => themes.TryGetValue(appThemeName, out var theme) ? theme : null;

        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app) => Tuple.Create(currentTheme, currentAccent);

        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            currentAccent = newAccent;
            currentTheme = newTheme;
        }
    }
}
