using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace talnelor
{
    public static class Utility
    {
        /// <summary>
        /// Full path of the program's assembly.
        /// </summary>
        public static string ExecutingAssembly()
        {
            return Assembly.GetExecutingAssembly().Location;
        }

        /// <summary>
        /// The folder the program runs from (bundled templates, help and fonts lie beside it).
        /// </summary>
        public static string AssemblyFolder()
        {
            return Path.GetDirectoryName(ExecutingAssembly());
        }

        /// <summary>
        /// Tells the user that a settings file could not be read.
        /// </summary>
        public static void ShowParseError(Exception e, string path)
        {
            MessageBox.Show(e.Message, path, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
