/*
 * Shows a crash report window: setLogDetails stores the report text, the copy button puts it on
 * the clipboard, and closing only hides the window.
 */
using MahApps.Metro.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace talnelor
{
    /// <summary>
    /// Interaction logic for CrashReport.xaml
    /// </summary>
    public partial class CrashReport : MetroWindow
    {
        string crashReport;
        public CrashReport()
        {
            InitializeComponent();
        }

        public void setLogDetails(string s)
        {
            this.crashReport = s;
        }

        private void copyClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clipboard failures are swallowed, including a null report when setLogDetails was
                // never called.
                Clipboard.SetText(crashReport);
            }
            catch(Exception)
            {
            }
        }

        private void closeClick(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
