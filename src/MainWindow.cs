/*
 * Main window logic that keeps the editor and title in step with the file manager, toggles a
 * banner for files outside the library, and checks licensing through PaddleSDK. A rename event
 * defers its UI update through the dispatcher so the new path is read after the rename has
 * settled. Once content has rendered, refreshLicense refreshes product state, shows the access
 * window when the product is not activated or the refresh fails, and updates the trial button.
 * CheckLicense runs activation verification only for products already marked activated.
 */
using AutoUpdaterDotNET;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using Markdig;
using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using talnelor.StyleCheck;
using Newtonsoft.Json;
using PaddleSDK;
using PaddleSDK.Licensing;
using PaddleSDK.Product;
using SQLite;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace talnelor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        #region Junk needed to make designer work
#pragma warning disable IDE1006 // Naming Styles
        /// <summary>
        /// Default side bar width. The live width is kept separately in sideBarWidth.
        /// </summary>
        public const double defaultSideBarWidth = 400;
#pragma warning restore IDE1006 // Naming Styles
        #endregion Junk needed to make designer work


        #region Properties
        public MarkDownConverter Converter { get; set; }
        public StyleCheckManager StyleCheckManager { get; private set; }
        #endregion Properties


        #region Private Members
        private double sideBarWidth;
        private ContentContext currentContentContext;
        private System.Windows.Threading.DispatcherTimer statsTimer;
        private bool textHasChangedSinceLastStats = false;
        private bool cancelUseSyntaxChangedEvent;
        private bool cancelUseStyleCheckChangedEvent;
        private PdfExportParamsDialog pdfExportDialog;
        private WordExporter wordExporter;
        private WordExportDialog wordExportDialog;
        private SnippetsDialog snippetsDialog;
        private PreferencesDialog preferencesDialog;
        private AboutDialog aboutDialog;
        private AutoSaveManager autoSaveManager;
        private MarkdownStats stats;
        private bool wasEmptySelection;
        private bool hasSubMenuOpen = false;
        private bool cancelChromeFadeOut;
        private Point previousMouseLocation;
        private WebKitPdfExporter webKitPdfExporter;
        private NlpManager nlpManager;
        #endregion Private Members


        #region Private Event Handlers
        private void app_FileMngr_CurrentFileRenamed(object sender, EventArgs e)
        {
            // With no current item there is no path to read, so the handler returns before
            // queueing any UI update.
            if (SdApp.GetInstance().FileMngr.CurrentItem == null)
            {
                return;
            }

            // Wait for rename to take affect
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                this.avalonEditor.FileName = SdApp.GetInstance().FileMngr.CurrentItem.FilePath;
                // The title is rebuilt with BuildTitle and then copied into windowTitle, so the
                // custom title text matches the window's Title.
                Title = BuildTitle();
                windowTitle.Text = this.Title;
            }));
        }

        /// <summary>
        /// Each call applies the file manager's present flag, so repeated events just reapply the
        /// same banner state.
        /// </summary>
        private void OutsideLibraryStatusChanged(object sender, EventArgs e)
        {
            if (SdApp.GetInstance().FileMngr.IsCurrentFileOutsideLibrary)
            {
                this.showOutsideLibraryMessage();
            }
            else
            {
                this.hideOutsideLibraryMessage();
            }
        }

        /// <summary>
        /// Verification runs only when the product is already activated. On a Verified result, the
        /// callback uses Invoke to run synchronously on the UI dispatcher, and it opens the window
        /// for Paddle.Instance.Product rather than for the local product. Exceptions, whether outer
        /// or inside the dispatched call, are swallowed.
        /// </summary>
        private void CheckLicense()
        {
            try
            {
                PaddleProduct produkt = PaddleProduct.CreateProduct("PADDLE_PRODUCT_ID");
                if (produkt.Activated)
                {
                    produkt.VerifyActivation((state, errorMessage) => {
                        if (state == VerificationState.Verified)
                        {
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                try
                                {
                                    Paddle.Instance.ShowLicenseActivationWindowForProduct(Paddle.Instance.Product, null, true);
                                }
                                catch (Exception ee)
                                {

                                }
                            }));

                        }
                    });
                }

            }
            catch (Exception ee)
            {

            }
        }


        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // base runs first, so ContentRendered subscribers run before the license refresh
            // starts.
            refreshLicense();
        }

        protected void refreshLicense()
        {

            try
            {
                PaddleProduct produkt = PaddleProduct.CreateProduct("PADDLE_PRODUCT_ID");

                // Success with an inactive product, or any failed refresh, opens the access
                // window. The else covers only the next statement, so SetTrialButtonContent runs
                // after both branches.
                produkt.Refresh(success =>
                {
                if (success)
                {
                    if (!produkt.Activated)
                    {
                        Paddle.Instance.ShowProductAccessWindowForProduct(produkt, null, true);
                    }
                }
                else
                    // You offline - check if trial time has expired
                    Paddle.Instance.ShowProductAccessWindowForProduct(produkt, null, true);

                    SetTrialButtonContent(produkt);
                });
            }
            catch (Exception ee)
            {
                // Exceptions from creating the product or starting the refresh are shown to the
                // user as full exception text.
                MessageBox.Show(ee.ToString());
            }
        }


        


        #endregion Private Event Handlers
    }
}
