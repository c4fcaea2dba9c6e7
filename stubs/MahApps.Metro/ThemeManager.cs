// Stand-in for MahApps.Metro's ThemeManager, AppTheme and Accent, written for this build: it keeps
// the chosen theme and accent by name and swaps no resources.
using System;
using System.Windows;

namespace MahApps.Metro
{
    public class AppTheme
    {
        public AppTheme(string name) { Name = name; }
        public string Name { get; }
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

        public static AppTheme GetAppTheme(string appThemeName) => new AppTheme(appThemeName);

        public static Tuple<AppTheme, Accent> DetectAppStyle(Application app) => Tuple.Create(currentTheme, currentAccent);

        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            currentAccent = newAccent;
            currentTheme = newTheme;
        }
    }
}
