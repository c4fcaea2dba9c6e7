using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro;
using AutoUpdaterDotNET;
using talnelor.StyleCheck;
using talnelor.templates;

namespace talnelor
{
    /// <summary>
    /// The program's start: loads the settings, creates the shared managers and the main window.
    /// </summary>
    public partial class App : Application
    {
        public static PreferencesDataModel UserSettings
        {
            get { return Settings.UserSettings; }
        }

        public static TemplatesManager TemplatesManager { get; private set; }

        public static CustomStyleCheckRulesManager CustomStyleCheckRules { get; private set; }

        public static KeyboardShortcuts Shortcuts { get; private set; }

        public static string TempPath { get; private set; }

        [STAThread]
        public static void Main(string[] args)
        {
            // The converter, the templates, the editor and the library read the settings while
            // they are built, so the settings come first.
            Settings.UserSettings = PreferencesDataModel.Load();
            TemplatesManager = new TemplatesManager();
            CustomStyleCheckRules = CustomStyleCheckRulesManager.Load();
            Shortcuts = new KeyboardShortcuts();
            TempPath = Path.Combine(Path.GetTempPath(), "talnelor");
            Directory.CreateDirectory(TempPath);

            var app = new App();
            // The crash report is hidden, not closed, so it must not keep the program running.
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            app.DispatcherUnhandledException += (s, e) =>
            {
                var crashReport = new CrashReport();
                crashReport.setLogDetails(e.Exception.ToString());
                crashReport.Show();
                e.Handled = true;
            };
            if (args.Length > 0)
            {
                app.Properties["startupFileName"] = args[0];
            }
            app.addResources();

            var spellCheckProvider = new SpellCheckProvider();
            var snippetManager = new SnippetManager();
            var converter = new MarkDownConverter();
            var mainWindow = new MainWindow(spellCheckProvider, snippetManager, converter);
            app.MainWindow = mainWindow;
            mainWindow.Show();
            checkForUpdate();

            app.Exit += (s, e) =>
            {
                SdApp.GetInstance().Dispose();
                UserSettings.Save();
            };
            app.Run();
        }

        /// <summary>
        /// The resources the windows look up by key.
        /// </summary>
        private void addResources()
        {
            Resources.Add("iACustomDialogStyle", new Style(typeof(CustomDialogContainer)));
            Resources.Add("LibraryFileItemDateText", new SolidColorBrush(Colors.Gray));
            Resources.Add("iAContextMenu", new Style(typeof(System.Windows.Controls.ContextMenu)));
            ThemeManager.AddAppTheme("CustomDark", new Uri("pack://application:,,,/talnelor;component/Resources/CustomDark.xaml"));
        }

        /// <summary>
        /// Asks the update service of the chosen channel for a newer version.
        /// </summary>
        public static void checkForUpdate()
        {
            AutoUpdater.Start(UserSettings.UseBetaChannel ? UpdateFeed + "beta.xml" : UpdateFeed + "stable.xml");
        }

        private const string UpdateFeed = "https://localhost/talnelor/";
    }

    /// <summary>
    /// The key gestures of the commands whose shortcut depends on the keyboard.
    /// </summary>
    public class KeyboardShortcuts
    {
        public KeyGesture OrderedListShortcut { get; } = new KeyGesture(Key.L, ModifierKeys.Control | ModifierKeys.Shift);
        public KeyGesture Header1Shortcut { get; } = new KeyGesture(Key.D1, ModifierKeys.Control);
        public KeyGesture Header2Shortcut { get; } = new KeyGesture(Key.D2, ModifierKeys.Control);
    }
}
