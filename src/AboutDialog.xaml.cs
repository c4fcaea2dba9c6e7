/*
 * Fills an about dialog with version, build time, license details and a theme-matched icon, and
 * lets the user copy values by double-clicking labels or open a local help page from a link.
 * setInfos runs once from the constructor after InitializeComponent, because it writes to the
 * named controls that InitializeComponent creates. sVersion is the only state kept for later
 * handlers. Each lookup that can fail sits in its own try block, so a failure leaves that part at
 * its XAML default without stopping the rest.
 */
using MahApps.Metro.Controls.Dialogs;
using PaddleSDK;
using System;
using System.Diagnostics;
using System.Windows;

namespace talnelor
{
    /// <summary>
    /// Interactielogica voor AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : CustomDialogBase
    {
        /// <summary>
        /// File version string captured by setInfos and copied as-is by
        /// VersionLabel_MouseDoubleClick.
        /// </summary>
        private string sVersion;

        public AboutDialog()
        {
            InitializeComponent();

            setInfos();
        }

        /// <summary>
        /// Ignores the link's own target and hands Process.Start the path of backers.htm inside the
        /// Help folder under the assembly folder; any failure to launch is swallowed.
        /// </summary>
        private void KsLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(System.IO.Path.Combine(System.IO.Path.Combine(Utility.AssemblyFolder(),"Help"),"backers.htm"));
            }
            catch (Exception ex){ }

        }

        private void setInfos()
        {
            // The file version is read from the executing assembly, while the build date below
            // uses the entry assembly's version; the two can differ when this code is not in the
            // entry assembly.
            string fileVer = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion;
            string hash = "";

            Version version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            // Build counts whole days from the fixed base date, and each Revision unit adds
            // 20,000,000 ticks, which is two seconds. For example, Build 3 and Revision 10 give
            // the base date plus 3 days and 20 seconds.
            DateTime compileDate = new DateTime(2000, 1, 1).Add(new TimeSpan(TimeSpan.TicksPerDay * version.Build + 20000000 * version.Revision));

            sVersion = fileVer;

            versionLabel.Content = (TranslationProvider.Translate("about-version") + fileVer + " " + hash);
            buildDateLabel.Content = (TranslationProvider.Translate("about-build") + compileDate.ToString());

            try
            {
                // The license labels are filled only for an activated product; otherwise, or if
                // the Paddle query throws, they keep their defaults.
                if (Paddle.Instance.Product.Activated)
                {
                    licenseKeyLabel.Text = Paddle.Instance.Product.LicenseCode;
                    licenseNameLabel.Content = TranslationProvider.Translate("about-licensed-to") + Paddle.Instance.Product.ActivationEmail;
                }
            }
            catch (Exception ex)
            {

            }

            try
            {
                //if the icon is available, show it
                if (App.UserSettings.HasDarkMode)
                {
                    iAIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/talnelor;component/Resources/icon_dark.png", UriKind.RelativeOrAbsolute));
                }
                else
                {
                    iAIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/talnelor;component/Resources/icon.png", UriKind.RelativeOrAbsolute));
                }
            }
            catch (Exception ex) { }
        }

        private void VersionLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                Clipboard.SetDataObject(sVersion);
            }
            catch (Exception ex) { }
        }

        private void CloseButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CloseDialog();
        }

        private void LicenseKeyLabel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Acts only when the event reports exactly two clicks.
            if(e.ClickCount == 2)
            {
                try
                {
                    Clipboard.SetDataObject(licenseNameLabel.Content.ToString());
                }
                catch (Exception ex) { }
            }            
        }
    }
}
