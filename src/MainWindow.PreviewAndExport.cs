/*
 * Window handlers that tie the Markdown editor (avalonEditor) to its preview, user settings,
 * licensing prompt and export commands. Start-up runs in two stages: the constructor builds the UI
 * and queues asynchPostCreation, which converts the text once, lays out the preview and creates
 * the NLP, style-check and PDF-export objects that later handlers use. Settings changes arrive
 * through preferencesPropertyChanged, which maps each property name to a redraw, relayout or
 * recheck. The paged PDF preview and the PDF export attach handlers to the exporter's ExportDone
 * and ExportCanceled events before starting an async export, and those handlers detach themselves
 * and update the UI through Invoke. Most other commands flip a setting or call into SdApp's file
 * manager.
 */
using MahApps.Metro.Controls;
using System;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using System.Windows.Media;
using HtmlAgilityPack;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using ICSharpCode.AvalonEdit.Rendering;

using System.Windows.Controls.Primitives;
using System.Windows.Input.StylusPlugIns;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Documents.Serialization;
using PaddleSDK;
using PaddleSDK.Product;

namespace talnelor
{
    public partial class MainWindow
    {

        /// <summary>
        /// Scrolls the editor to match the preview: e.SourceIndex is the character offset in the
        /// source text that the preview reports for its current position.
        /// </summary>
        private void WebKitPreview_OnSyncScroll(object sender, ScrollEventArg e)
        {
            // The flag is raised only for the duration of this one scroll, so the editor does not
            // sync it back to the preview and start a scroll loop.
            avalonEditor.PreventSyncScroll = true;
            EditorUtilities.ScrollToOffset(avalonEditor, e.SourceIndex);
            avalonEditor.PreventSyncScroll = false;

        }

        /// <summary>
        /// Resolves a type by its full assembly-qualified name. Type.GetType with this overload
        /// returns null instead of throwing when the type cannot be loaded, so the result is simply
        /// whether it resolved.
        /// </summary>
        private static bool Is462Installed()
        {
            return Type.GetType("System.Security.Cryptography.AesCng, System.Core, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089") != null;
        }

        /// <summary>
        /// Builds the label from three translated pieces around the day count. With 7 days left it
        /// reads "{paddle-trial}: 7 {paddle-remaining-days}. {paddle-buy-now}.", where each brace
        /// stands for the translated text of that key.
        /// </summary>
        private void SetTrialButtonContent(PaddleProduct product)
        {
            try
            {
                betaVersionButton.Content = TranslationProvider.Translate("paddle-trial") + ": " + product.TrialDaysRemaining + " " + TranslationProvider.Translate("paddle-remaining-days") + ". " + TranslationProvider.Translate("paddle-buy-now") + ".";
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Decides once whether the trial button is shown. An activated product hides it. Otherwise
        /// the button is shown with the remaining days, and a subscription to ApplicationRegistered
        /// hides it later if registration happens while the window is open.
        /// </summary>
        private void SetupTrial()
        {
            try
            {
                PaddleProduct product = Paddle.Instance.Product;
                if (product.Activated)
                {
                    betaVersionButton.Visibility = System.Windows.Visibility.Hidden;
                }
                else                
                {

                    // Subscribed before the button is made visible, so a registration event raised
                    // from here on still reaches MainWindow_ApplicationRegistered.
                    SdApp.GetInstance().ApplicationRegistered += MainWindow_ApplicationRegistered;
                    betaVersionButton.Visibility = System.Windows.Visibility.Visible;
                    SetTrialButtonContent(product);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void MainWindow_ApplicationRegistered(object sender, EventArgs e)
        {
            betaVersionButton.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Shows or hides the recursion notice to match Converter.HasRecursion whenever the
        /// converter reports that the value changed.
        /// </summary>
        private void Converter_HasRecursionChanged(object sender, EventArgs e)
        {
            // The preview converts on a background thread.
            this.Invoke(() =>
            {
                if (Converter.HasRecursion)
                {
                    showRecursionMessage();
                }
                else
                {
                    hideRecursionMessage();
                }
            });
        }

        /// <summary>
        /// Returns the horizontal pixels per inch of the monitor the window is on, for example 96
        /// at 100% scaling or 144 at 150%.
        /// </summary>
        double getDpi()
        {
            DpiScale dpi = VisualTreeHelper.GetDpi(this);
            return dpi.PixelsPerInchX;
        }

        /// <summary>
        /// Font setup depends on the DPI, so this goes through getDpi rather than assuming a fixed
        /// density.
        /// </summary>
        private void loadCustomFonts()
        {
            this.setEditorFont(getDpi());
        }
       
        /// <summary>
        /// The window title and the windowTitle text block are kept identical, so both are
        /// refreshed from one BuildTitle call whenever the modified state changes.
        /// </summary>
        private void Modified_Changed(object sender, System.EventArgs e)
        {
            this.Title = this.BuildTitle();
            this.windowTitle.Text = this.Title;
        }

        /// <summary>
        /// Spell checking is switched off first and switched back on only when a dictionary is
        /// chosen. An empty setting leaves it off with an empty language. Any other value, "auto"
        /// included, is passed to SetLanguage and checking is re-enabled.
        /// </summary>
        private void ApplySpellCheckLanguage()
        {
            SpellingService spellingService = this.avalonEditor.SpellCheckProvider.SpellingService();

            this.avalonEditor.SpellCheckProvider.Enabled = false;

            // "auto" takes the else branch here. The actual language for "auto" is chosen later in
            // AvalonEditor_LanguageChanged from the detected document language.
            if (App.UserSettings.SpellCheckDictionary == "")
            {
                spellingService.SetLanguage("");

            }
            else
            {
                spellingService.SetLanguage(App.UserSettings.SpellCheckDictionary);
                avalonEditor.SpellCheckProvider.Enabled = true;
            }
        }

        /// <summary>
        /// Swaps the menu checkmark brush in application resources: one ARGB color when syntax
        /// control is on, the other when it is off. Anything bound to the resource key picks up the
        /// new brush.
        /// </summary>
        void SetSyntaxControlCheckmarkBrush()
        {
            ResourceDictionary CurrentApplicationResources = System.Windows.Application.Current.Resources;
            if (App.UserSettings.UseSyntaxControl)
            {
                CurrentApplicationResources["syntaxColorMenuItemCheckmarkBrush"] = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF00BAFF"));
            }
            else
            {
                CurrentApplicationResources["syntaxColorMenuItemCheckmarkBrush"] = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFCCCCCC"));
            }
        }
        
        /// <summary>
        /// Same pattern as SetSyntaxControlCheckmarkBrush, keyed on the style-check setting and its
        /// own resource key.
        /// </summary>
        void SetStyleCheckCheckmarkBrush()
        {
            ResourceDictionary CurrentApplicationResources = System.Windows.Application.Current.Resources;
            if (App.UserSettings.UseStyleCheck)
            {
                CurrentApplicationResources["styleCheckColorMenuItemCheckmarkBrush"] = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF00BAFF"));
            }
            else
            {
                CurrentApplicationResources["styleCheckColorMenuItemCheckmarkBrush"] = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFCCCCCC"));
            }
        }
        /// <summary>
        /// Dispatches on the changed preference's name. nameof keeps the case labels in step with
        /// the PreferencesDataModel property names, so renaming a property cannot silently break a
        /// case. Properties with no case are ignored here.
        /// </summary>
        private void preferencesPropertyChanged(object sender, PropertyChangedEventArgs ea)
        {

                      
            switch (ea.PropertyName)
            {
                case nameof(PreferencesDataModel.UseSyntaxControl):
                    SetSyntaxControlCheckmarkBrush();
                    break;
                // A template change only affects the paged PDF, so the PDF is regenerated only
                // while that view is active. The HTML preview is left as it is.
                case nameof(PreferencesDataModel.CurrentTemplate):
                    if (webKitPreview.PreviewType == PreviewType.Pdf)
                    {
                        requestPagedPdfPreview();
                    }
                    break;
                // The line length limit affects the editor's layout, so the layout is recomputed
                // at the editor's current width, truncated to whole pixels.
                case nameof(PreferencesDataModel.LineLengthLimit):
                    LayoutEditor((int)avalonEditor.ActualWidth);
                    break;

                // One setting drives all three visibility options, so end-of-line marks, spaces
                // and tabs are always shown or hidden together.
                case nameof(PreferencesDataModel.ShowHiddenChars):
                    avalonEditor.Options.ShowEndOfLine = App.UserSettings.ShowHiddenChars;
                    avalonEditor.Options.ShowSpaces = App.UserSettings.ShowHiddenChars;
                    avalonEditor.Options.ShowTabs = App.UserSettings.ShowHiddenChars;
                    break;



                // After the language is applied, the editor is forced to update so words are
                // rechecked against the new dictionary. Focus goes back to the editor.
                case nameof(PreferencesDataModel.SpellCheckDictionary):
                    ApplySpellCheckLanguage();

                    this.avalonEditor.forceEditorUpdate();
                    this.avalonEditor.Focus();
                    break;
                case nameof(PreferencesDataModel.IgnoreTaskbarOnMaximize):
                    this.IgnoreTaskbarOnMaximize = App.UserSettings.IgnoreTaskbarOnMaximize;

                    break;

                // Fonts are reloaded before the layout pass because the layout depends on the font
                // metrics just set.
                case nameof(PreferencesDataModel.Typography):
                    this.loadCustomFonts();
                    LayoutEditor((int)avalonEditor.ActualWidth);
                    break;

                case nameof(PreferencesDataModel.FocusMode):
                    avalonEditor.FocusLevel = App.UserSettings.FocusMode;
                    break;
                case nameof(PreferencesDataModel.UseStyleCheck):
                    SetStyleCheckCheckmarkBrush();
                    break;
                // Style-check category and language changes go to StyleCheckManager, which decides
                // how to recompute its highlights.
                case nameof(PreferencesDataModel.HighlightCliches):
                case nameof(PreferencesDataModel.HighlightFillers):
                case nameof(PreferencesDataModel.HighlightRedundancies):
                case nameof(PreferencesDataModel.HighlightCustom):
                case nameof(PreferencesDataModel.StyleCheckLanguage):
                    StyleCheckManager.PreferencesChanged();
                    break;
                // Part-of-speech highlighting only needs the language-support check while syntax
                // control is enabled. With it off, nothing happens here.
                case nameof(PreferencesDataModel.HighlightNouns):
                case nameof(PreferencesDataModel.HighlightConjunctions):
                case nameof(PreferencesDataModel.HighlightAdjectives):
                case nameof(PreferencesDataModel.HighlightAdverbs):
                case nameof(PreferencesDataModel.HighlightVerbs):
                    if (App.UserSettings.UseSyntaxControl)
                    {
                        CheckIfLanguageIsSupported();
                    }
                    break;
                    
            }
        }

        public MainWindow()
        {
            try {
                // Any exception from InitializeComponent or from queuing the call is caught by the
                // empty catch below.
                this.InitializeComponent();
                // Dispatcher.BeginInvoke at Background priority runs the rest of start-up only
                // after higher-priority work such as layout and rendering is processed, so the
                // window can appear first.
                base.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                                        new Action(
                                        delegate
                                        {
                                            asynchPostCreation();
                                        }));
            }
            catch (System.Exception ex)
            {

            }

        }

        /// <summary>
        /// Second stage of start-up, run from the dispatcher queue. It does a first conversion with
        /// a source index, shows or collapses the preview, then builds the NLP and style-check
        /// managers and hooks them into the editor's text view. Any exception skips the remaining
        /// steps.
        /// </summary>
        private void asynchPostCreation()
        {
            try
            {
                // GenerateSourceIndex asks for source positions in the output. mappingMngr is
                // passed by ref, so the converter can assign the mapping it builds to the field.
                this.Converter.convert(avalonEditor.Text, MarkdownConversionOptions.GenerateSourceIndex, ref mappingMngr, false);
                this.updateStats();

                // The saved preview mode decides the first layout. With no preview only the
                // preview menu column is collapsed, since the other preview columns are handled by
                // showPreview and hidePreview.
                if (App.UserSettings.PreviewMode == talnelor.PreviewMode.None)
                {
                    this.previewMenuGridColumn.Width = new GridLength(0);
                }
                else
                {
                    this.showPreview();
                }

                // Both managers must exist before the colorizing transformer below, which receives
                // them in its constructor.
                this.nlpManager = new NlpManager();
                this.StyleCheckManager = new talnelor.StyleCheck.StyleCheckManager();
       
      

                // The editor gets the same StyleCheckManager instance the transformer uses, and a
                // rules change triggers a full redraw through StyleCheckManager_RulesChanged.
                this.avalonEditor.StyleCheckManager = this.StyleCheckManager;
                this.StyleCheckManager.RulesChanged += StyleCheckManager_RulesChanged;

                // The object is not stored here. It stays in use only through whatever its
                // constructor attaches it to in the text view and text area.
                new SyntaxAndStyleColorizingTransformer(avalonEditor.TextArea.TextView, avalonEditor.TextArea, nlpManager, avalonEditor.Ast, avalonEditor.FocusModeTransformer, StyleCheckManager);

                new ImagesAndLinksColorizingTransformer(avalonEditor.TextArea.TextView, avalonEditor.TextArea);

                this.avalonEditor.LanguageChanged += AvalonEditor_LanguageChanged;

                // The exporter created here is shared by the paged PDF preview and the PDF export,
                // which set its converter, host and event handlers before each use.
                this.webKitPdfExporter = new WebKitPdfExporter();

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// A redraw makes the text view's colorizers run again, so highlights reflect the new
        /// rules.
        /// </summary>
        private void StyleCheckManager_RulesChanged(object sender, EventArgs e)
        {
            avalonEditor.TextArea.TextView.Redraw();
        }

        /// <summary>
        /// Reacts to the editor detecting a new document language. Spelling follows the detected
        /// language only when the dictionary setting is "auto", and a null language leaves it
        /// unchanged. The syntax support check runs only with syntax control on. Style check is
        /// always told.
        /// </summary>
        private void AvalonEditor_LanguageChanged(object sender, LanguageChangedEventArgs e)
        {
            if (App.UserSettings.SpellCheckDictionary == "auto")
            {
                SpellingService spellingService = this.avalonEditor.SpellCheckProvider.SpellingService();
                if (e.Language != null)
                {
                    spellingService.TrySetAutoLanguage(e.Language);
                    avalonEditor.ForceRedraw();

                }
            }

            if (App.UserSettings.UseSyntaxControl)
            {
                this.CheckIfLanguageIsSupported();
            }
            StyleCheckManager.OnLanguageChanged(e);
        }

        /// <summary>
        /// Does nothing once the user has turned the notice off. Otherwise it shows the notice for
        /// a language NlpManager does not support and hides it for a supported one.
        /// </summary>
        private void CheckIfLanguageIsSupported()
        {
            if (App.UserSettings.ShowNonSupportedSyntaxControlLanguage)
            {
                if (!NlpManager.IsSupportedLanguage(avalonEditor.CurrentLanguage))
                {
                    showNonSupportedSyntaxControlMessage();
                }
                else
                {
                    hideNonSupportedSyntaxControlMessage();
                }
            }
        }

        public void ExecuteCloseOnceNonSupportedLanguageNotification(Object sender, ExecutedRoutedEventArgs ea)
        {
            hideNonSupportedSyntaxControlMessage();
        }

        /// <summary>
        /// Unlike the close-once command, this stores the opt-out in user settings, so
        /// CheckIfLanguageIsSupported stops showing the notice from then on.
        /// </summary>
        public void ExecuteCloseForeverNonSupportedLanguageNotification(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.ShowNonSupportedSyntaxControlLanguage = false;
            hideNonSupportedSyntaxControlMessage();
        }

        private void ExecuteSelectAll(Object sender, ExecutedRoutedEventArgs ea)
        {
            avalonEditor.SelectAll();
        }

        /// <summary>
        /// Starts building the paged PDF preview. The text is taken now, so later edits need
        /// another request. Each call attaches the temp Done and Canceled handlers, and whichever
        /// fires first detaches both.
        /// </summary>
        private void requestPagedPdfPreview()
        {
            var text = avalonEditor.Text;
            this.pdfGenerationProgressBar.Visibility = Visibility.Visible;

            this.webKitPdfExporter.converter = Converter;
            webKitPdfExporter.ExportDone += WebKitPdfExporter_TmpExportDone;
            webKitPdfExporter.ExportCanceled += WebKitPdfExporter_TmpExportCanceled;
            webKitPdfExporter.browserGridHost = this.printingBrowserHost;


            // Each request writes the same file name under App.TempPath, so a new preview
            // overwrites the previous one.
            var tmpFilePath = System.IO.Path.Combine(App.TempPath, "iapreview.pdf");
            this.webKitPreview.tempPdfPreviewPath = tmpFilePath;

            // The preview switches to PDF before the export finishes. That is why
            // WebKitPdfExporter_TmpExportDone usually takes its loadPdf branch to reload the fresh
            // file.
            this.webKitPreview.PreviewType = PreviewType.Pdf;

            webKitPdfExporter.ExportAsyncTemp(text, ExportFormat.Pdf, tmpFilePath);
        }

        /// <summary>
        /// Applies the paged-preview toggle. With an empty document nothing changes apart from
        /// hiding the refresh button. Checked starts a PDF build. Unchecked hides the progress bar
        /// and returns to HTML.
        /// </summary>
        void togglePdfPreviewInternal()
        {
            this.webKitPreview.HideRefreshButton();
            if (!String.IsNullOrEmpty(avalonEditor.Text))
            {
                // IsChecked is a nullable bool, so comparing with true treats both null and false
                // as unchecked.
                if (showPagedPreviewButton.IsChecked == true)
                {

                    requestPagedPdfPreview();
                }
                else
                {
                 
               
                    this.pdfGenerationProgressBar.Visibility = Visibility.Hidden;

                    this.webKitPreview.PreviewType = PreviewType.Html;
                }
            }
        }

        async void RefreshPagedPdfPreview(Object sender, ExecutedRoutedEventArgs ea)
        {
            requestPagedPdfPreview();
            this.webKitPreview.HideRefreshButton();
        }

        async void ExecuteShowPdfPreview(Object sender, ExecutedRoutedEventArgs ea)
        {
            this.togglePdfPreviewInternal();
            this.webKitPreview.HideRefreshButton();

        }


        /// <summary>
        /// The export was canceled. Both temp handlers are detached so the next
        /// requestPagedPdfPreview attaches a fresh pair, then the progress bar is hidden. The UI
        /// change goes through Invoke, the same pattern the recursion handler uses.
        /// </summary>
        private void WebKitPdfExporter_TmpExportCanceled(object sender, EventArgs e)
        {

            webKitPdfExporter.ExportCanceled -= WebKitPdfExporter_TmpExportCanceled;
            webKitPdfExporter.ExportDone -= WebKitPdfExporter_TmpExportDone;
            this.Invoke(() =>
            {
                this.pdfGenerationProgressBar.Visibility = Visibility.Hidden;
                          

            });

        }

        /// <summary>
        /// Detaches both temp handlers first, for the same reason as the cancel path, then updates
        /// the preview through Invoke. If the user unchecked paged preview meanwhile, the finished
        /// PDF is not shown.
        /// </summary>
        private void WebKitPdfExporter_TmpExportDone(object sender, EventArgs e)
        {
            webKitPdfExporter.ExportDone -= WebKitPdfExporter_TmpExportDone;
            webKitPdfExporter.ExportCanceled -= WebKitPdfExporter_TmpExportCanceled;
            this.Invoke(() =>
            {
                this.pdfGenerationProgressBar.Visibility = Visibility.Hidden;

                if (showPagedPreviewButton.IsChecked == true)
                {
                    // Setting the type is the path when the preview is not in PDF mode yet.
                    // Otherwise the type is already PDF and loadPdf reloads the file that was just
                    // rewritten.
                    if (this.webKitPreview.PreviewType != PreviewType.Pdf)
                    {
                        this.webKitPreview.PreviewType = PreviewType.Pdf;

                    }
                    else
                    {

                        this.webKitPreview.loadPdf();
                    }
                }
            });
        }

        /// <summary>
        /// The parameters dialog is created once and reused. Its step is reset on each opening so a
        /// finished previous export does not show through.
        /// </summary>
        async void ExecutePdfExportAsync(Object sender, ExecutedRoutedEventArgs ea)
        {
            if (pdfExportDialog == null)
            {
                pdfExportDialog = new PdfExportParamsDialog();
            }

            pdfExportDialog.DialogStep = ExportDialogStep.GettingUserInfos;
            // Removing before adding keeps exactly one subscription, however many times the dialog
            // is opened.
            pdfExportDialog.ExportStarted -= PdfExportDialog_ExportStarted;
            pdfExportDialog.ExportStarted += PdfExportDialog_ExportStarted;

            pdfExportDialog.ShowDialog();

        }

        /// <summary>
        /// Runs once per dialog showing because it detaches itself first. With an empty document no
        /// export starts and the dialog stays as it is. Otherwise the exporter is set up and the
        /// final PDF export begins.
        /// </summary>
        private void PdfExportDialog_ExportStarted(object sender, EventArgs e)
        {
            pdfExportDialog.ExportStarted -= PdfExportDialog_ExportStarted;

            var text = avalonEditor.Text;
            if (!String.IsNullOrEmpty(text))
            {
                this.webKitPdfExporter.converter = Converter;

                // Each -= before += pair keeps a single subscription even if an earlier export
                // never raised either event.
                webKitPdfExporter.ExportDone -= WebKitPdfExporter_ExportDone;
                webKitPdfExporter.ExportDone += WebKitPdfExporter_ExportDone;
                webKitPdfExporter.ExportCanceled -= WebKitPdfExporter_ExportCanceled;
                webKitPdfExporter.ExportCanceled += WebKitPdfExporter_ExportCanceled;
                webKitPdfExporter.browserGridHost = this.printingBrowserHost;
                webKitPdfExporter.ExportAsync(text, ExportFormat.Pdf);
            }



        }

        /// <summary>
        /// Detaches both final-export handlers and closes the parameters dialog through Invoke.
        /// </summary>
        private void WebKitPdfExporter_ExportCanceled(object sender, EventArgs e)
        {
            webKitPdfExporter.ExportCanceled -= WebKitPdfExporter_ExportCanceled;
            webKitPdfExporter.ExportDone -= WebKitPdfExporter_ExportDone;
            this.Invoke(() =>
            {
                pdfExportDialog.CloseDialog();
            });
        }

        /// <summary>
        /// Detaches both final-export handlers, then hands the written file's path to the dialog
        /// and moves it to its Finished step.
        /// </summary>
        private void WebKitPdfExporter_ExportDone(object sender, FileEventArgs e)
        {
            webKitPdfExporter.ExportDone -= WebKitPdfExporter_ExportDone;
            webKitPdfExporter.ExportCanceled -= WebKitPdfExporter_ExportCanceled;
            this.Invoke(() =>
            {
                pdfExportDialog.ExportPath = e.Path;
                pdfExportDialog.DialogStep = ExportDialogStep.Finished;
            });

        }

        /// <summary>
        /// Lets the user pick a template archive (the filter only lists .zip files) and hands it to
        /// the templates manager. Any failure, including one during extraction, is shown as the
        /// full exception text.
        /// </summary>
        private void ExecuteInstallTemplate(Object sender, ExecutedRoutedEventArgs ea)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.DefaultExt = ".md";
                openFileDialog.Filter = "briroLio templates|*.zip";
                if (openFileDialog.ShowDialog() == true)
                {
                    App.TemplatesManager.ExtractTemplate(openFileDialog.FileName);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), TranslationProvider.Translate("template-install-error"));
            }
        }

        private void ExecuteSave(Object sender, ExecutedRoutedEventArgs ea)
        {
            SdApp.GetInstance().FileMngr.SaveCurrent(false, true, false);
        }

        /// <summary>
        /// Stores "no preview" in user settings and collapses the preview, its menu column and the
        /// two preview-only controls. ExecuteToggleSidePreview reads this stored mode as its on/off
        /// state.
        /// </summary>
        private void hidePreview()
        {
            App.UserSettings.PreviewMode = talnelor.PreviewMode.None;
            previewColumn.Width = new GridLength(0);
            this.templatesStandaloneMenuItem.Visibility = Visibility.Collapsed;
            this.showPagedPreviewButton.Visibility = Visibility.Collapsed;
            this.previewMenuGridColumn.Width = new GridLength(0, GridUnitType.Pixel);


        }

        /// <summary>
        /// Stores the side-preview mode and gives the preview column a star share of the width. The
        /// content is then refreshed to match its type: HTML is updated in place, while PDF is
        /// regenerated from the current text.
        /// </summary>
        private void showPreview()
        {
            App.UserSettings.PreviewMode = talnelor.PreviewMode.SidePreview;

            double editorColumnWidth = editorColumn.ActualWidth / 2;
            previewColumn.Width = new GridLength(1, GridUnitType.Star);


            if (webKitPreview.PreviewType == PreviewType.Html)
            {
                webKitPreview.Update();
            }
            else
            {
                requestPagedPdfPreview();
                webKitPreview.HideRefreshButton();
            }

            // The separator gets a fixed 1-pixel width, and the menu column gets a star share like
            // the preview.
            previewSeparatorColumn.Width = new GridLength(1);
            this.templatesStandaloneMenuItem.Visibility = Visibility.Visible;
            this.showPagedPreviewButton.Visibility = Visibility.Visible;
            this.previewMenuGridColumn.Width = new GridLength(1, GridUnitType.Star);



        }

        /// <summary>
        /// The stored preview mode is the toggle's state: None shows the preview, and any other
        /// mode hides it.
        /// </summary>
        private void ExecuteToggleSidePreview(Object sender, ExecutedRoutedEventArgs ea)
        {
            if (App.UserSettings.PreviewMode == talnelor.PreviewMode.None)
            {
                this.showPreview();

            }
            else
            {
                this.hidePreview();

            }
        }

        /// <summary>
        /// Raises the font size override by one, for example 16 to 17, then relays out the editor
        /// at its current width. This method applies no bound to the value.
        /// </summary>
        void executeIncreaseFontInternal()
        {
            App.UserSettings.FontSizeOverride = App.UserSettings.FontSizeOverride + 1;

            LayoutEditor((int)avalonEditor.ActualWidth);
        }

        void ExecuteIncreaseFont(Object sender, ExecutedRoutedEventArgs ea)
        {
            this.executeIncreaseFontInternal();
        }

        /// <summary>
        /// Lowers the font size override by one, for example 16 to 15, then relays out the editor
        /// at its current width. This method applies no bound to the value.
        /// </summary>
        void executeDecreaseFontInternal()
        {
            App.UserSettings.FontSizeOverride = App.UserSettings.FontSizeOverride - 1;

            LayoutEditor((int)avalonEditor.ActualWidth);
        }

        void ExecuteDecreaseFont(Object sender, ExecutedRoutedEventArgs ea)
        {

            this.executeDecreaseFontInternal();
        }

        /// <summary>
        /// Each highlight command below flips one boolean setting and redraws the text view so the
        /// colorizers apply the new value at once.
        /// </summary>
        void ExecuteHighlightAdjectives(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.HighlightAdjectives = !App.UserSettings.HighlightAdjectives;
            avalonEditor.TextArea.TextView.Redraw();
        }

        void ExecuteHighlightAdverbs(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.HighlightAdverbs = !App.UserSettings.HighlightAdverbs;
            avalonEditor.TextArea.TextView.Redraw();
        }

        void ExecuteHighlightConjunctions(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.HighlightConjunctions = !App.UserSettings.HighlightConjunctions;
            avalonEditor.TextArea.TextView.Redraw();

        }

        void ExecuteHighlightNouns(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.HighlightNouns = !App.UserSettings.HighlightNouns;
            avalonEditor.TextArea.TextView.Redraw();
        }

        void ExecuteHighlightVerbs(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.HighlightVerbs = !App.UserSettings.HighlightVerbs;
            avalonEditor.TextArea.TextView.Redraw();
        }

        void ExecuteUseSyntaxControl(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.UseSyntaxControl = !App.UserSettings.UseSyntaxControl;
            avalonEditor.TextArea.TextView.Redraw();
        }

        void ExecuteHighlightCliches(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.HighlightCliches = !App.UserSettings.HighlightCliches;
            avalonEditor.TextArea.TextView.Redraw();
        }

        void ExecuteHighlightFillers(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.HighlightFillers = !App.UserSettings.HighlightFillers;
            avalonEditor.TextArea.TextView.Redraw();
        }

        void ExecuteHighlightRedundancies(Object sender, ExecutedRoutedEventArgs ea)
        {
                  App.UserSettings.HighlightRedundancies = !App.UserSettings.HighlightRedundancies;
            avalonEditor.TextArea.TextView.Redraw();
         
        }

        void ExecuteHighlightCustom(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.HighlightCustom = !App.UserSettings.HighlightCustom;
            avalonEditor.TextArea.TextView.Redraw();
            
        }

        /// <summary>
        /// The style-check language commands only store a language value. Any reaction to the new
        /// value goes through the StyleCheckLanguage case of preferencesPropertyChanged.
        /// </summary>
        void ExecuteStyleCheckLanguageAuto(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.StyleCheckLanguage = "auto";
        }

        void ExecuteStyleCheckLanguageGerman(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.StyleCheckLanguage = "de";
        }

        void ExecuteStyleCheckLanguageEnglish(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.StyleCheckLanguage = "en";
        }
        void ExecuteStyleCheckLanguageFrench(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.StyleCheckLanguage = "fr";
        }
        void ExecuteUseStyleCheck(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.UseStyleCheck = !App.UserSettings.UseStyleCheck;
            avalonEditor.TextArea.TextView.Redraw();
        }


        /// <summary>
        /// Restores font size 16 and line length 64. No layout call is made here; relayout for the
        /// line length goes through the LineLengthLimit case of preferencesPropertyChanged.
        /// </summary>
        void ExecuteResetViewDefaults(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.FontSizeOverride = 16;
            App.UserSettings.LineLengthLimit = 64;

        }

        /// <summary>
        /// Unlike ExecuteResetViewDefaults, this relays out the editor directly after restoring the
        /// font size.
        /// </summary>
        void ExecuteDefaultFont(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.FontSizeOverride = 16;

            LayoutEditor((int)avalonEditor.ActualWidth);
        }

        void ExecuteLineLength(Object sender, ExecutedRoutedEventArgs ea)
        {
            // The numeric up-down's value is cast to int, so a fractional value is truncated, for
            // example 72.9 becomes 72.
            App.UserSettings.LineLengthLimit = (int)this.lineLengthNumericUpDown.Value;

        }
        void ExecuteToggleShowHiddenChars(Object sender, ExecutedRoutedEventArgs ea)
        {
            App.UserSettings.ShowHiddenChars = !App.UserSettings.ShowHiddenChars;
        }

        /// <summary>
        /// The preferences dialog is created once and reused. The editor's spell-check provider is
        /// handed over on every opening, cast to the concrete SpellCheckProvider type.
        /// </summary>
        void ExecutePreferences(Object sender, ExecutedRoutedEventArgs ea)
        {
            if (preferencesDialog == null)
            {
                preferencesDialog = new PreferencesDialog();
            }
            preferencesDialog.Spellingprovider = (SpellCheckProvider)this.avalonEditor.SpellCheckProvider;
            preferencesDialog.ShowDialog();
        }

        /// <summary>
        /// A new blank file is created only when SaveCurrent returns true. On false the current
        /// file stays open.
        /// </summary>
        private void ExecuteCloseFile(Object sender, ExecutedRoutedEventArgs ea)
        {
            if (SdApp.GetInstance().FileMngr.SaveCurrent(true, false, false))
                SdApp.GetInstance().FileMngr.createNewBlankFile();
        }

        /// <summary>
        /// Shutdown happens only when SaveCurrent returns true. On false the method returns and the
        /// application keeps running.
        /// </summary>
        private void ExecuteQuit(Object sender, ExecutedRoutedEventArgs ea)
        {
            if (!SdApp.GetInstance().FileMngr.SaveCurrent(true, false, false))
                return;
            Application.Current.Shutdown();
        }

        private void ExecuteWordImport(Object sender, ExecutedRoutedEventArgs ea)
        {
            SdApp.GetInstance().FileMngr.ImportWord();
        }

        static void ConsolePrint(int i)
        {
            Console.WriteLine(i);
        }

        /// <summary>
        /// Converts the editor text to HTML without a source index and wraps it in a minimal page
        /// whose title is the current file name, for example notes.md gives
        /// &lt;title&gt;notes.md&lt;/title&gt;. An empty result from ExportToHtml counts as
        /// failure.
        /// </summary>
        private void ExecuteHtmlExport(Object sender, ExecutedRoutedEventArgs ea)
        {
            var text = avalonEditor.Text;
            string htmlBody = Converter.convert(text, MarkdownConversionOptions.None, ref mappingMngr, false);
            string res = ImportExport.ExportToHtml("<html>\n<head>\n<title>" + SdApp.GetInstance().FileMngr.CurrentFileName() + "</title>\n</head>\n<body>\n" + htmlBody + "</body>\n</html>");

            MessageBoxDialog dialog = new MessageBoxDialog();
            if (String.IsNullOrEmpty(res))
            {
                dialog.ShowMessageBox(TranslationProvider.Translate("html-export"), TranslationProvider.Translate("export-error"), "", TranslationProvider.Translate("crash-close"), null);
            }
            else
            {

                // The first button opens the exported path with Process.Start. Any error from that
                // call is caught and ignored, and the dialog stays closed.
                dialog.ShowMessageBox(TranslationProvider.Translate("html-export"), TranslationProvider.Translate("export-done"), TranslationProvider.Translate("File-Open"), TranslationProvider.Translate("crash-close"), new Action<MessageBoxDialogResult>((dialogResult) => {
                    if (dialogResult == MessageBoxDialogResult.Button1)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start(res);
                        }
                        catch (System.Exception ex)
                        {

                        }
                    }
                }));
            }

        }






        /// <summary>
        /// Nothing happens for an empty document. The Word exporter is created once and its Done
        /// and Canceled handlers are attached only then, so they stay attached for every later
        /// export. The dialog is set to its in-progress step before it is shown and before the
        /// export starts.
        /// </summary>
        private void ExecuteDocxExport(Object sender, ExecutedRoutedEventArgs ea)
        {
            var docToExport = avalonEditor.Text;
            if (!String.IsNullOrEmpty(docToExport))
            {
                if (this.wordExporter == null)
                {
                    this.wordExporter = new WordExporter();
                    this.wordExporter.converter = Converter;
                    this.wordExporter.browserGridHost = this.printingBrowserHost;
                    this.wordExporter.ExportDone += WordExporter_ExportDone;
                    this.wordExporter.ExportCanceled += WordExporter_ExportCanceled;

                }

                if(wordExportDialog == null)
                {
                    wordExportDialog = new WordExportDialog();
                }
                wordExportDialog.DialogStep = ExportDialogStep.InProgress;
                wordExportDialog.ShowDialog();
                this.wordExporter.ExportAsync(docToExport, ExportFormat.Word);
            }


        }

        /// <summary>
        /// Moves the reused Word dialog to its Canceled step. The handler stays attached for later
        /// exports.
        /// </summary>
        private void WordExporter_ExportCanceled(object sender, EventArgs e)
        {
            wordExportDialog.DialogStep = ExportDialogStep.Canceled;
        }

        /// <summary>
        /// Passes the written file's path to the dialog and moves it to its Finished step.
        /// </summary>
        private void WordExporter_ExportDone(object sender, FileEventArgs e)
        {
            wordExportDialog.ExportPath = e.Path;
            wordExportDialog.DialogStep = ExportDialogStep.Finished;
        }



        /// <summary>
        /// Converts the editor text to standard Markdown using the current mapping, then writes it
        /// through ExportToMarkdown. As with HTML, an empty result counts as failure and only a
        /// success offers the File-Open button.
        /// </summary>
        private void ExecuteMarkdownExport(Object sender, ExecutedRoutedEventArgs ea)
        {
            var text = avalonEditor.Text;
            string md = Converter.StandardMarkdown(text, mappingMngr, MarkdownConversionOptions.None);
            // mappingMngr is passed by ref here, so this conversion can assign a new mapping to
            // the field.
            Converter.convert(md, MarkdownConversionOptions.None, ref mappingMngr, false);
            string res = ImportExport.ExportToMarkdown(md);
            MessageBoxDialog dialog = new MessageBoxDialog();
            if (String.IsNullOrEmpty(res))
            {
                dialog.ShowMessageBox(TranslationProvider.Translate("markdown-export"), TranslationProvider.Translate("export-error"), "", TranslationProvider.Translate("crash-close"), null);
            }
            else
            {

                dialog.ShowMessageBox(TranslationProvider.Translate("markdown-export"), TranslationProvider.Translate("export-done"), TranslationProvider.Translate("File-Open"), TranslationProvider.Translate("crash-close"), new Action<MessageBoxDialogResult>((dialogResult) => {
                    if (dialogResult == MessageBoxDialogResult.Button1)
                    {
                        try
                        {
                            System.Diagnostics.Process.Start(res);
                        }
                        catch (System.Exception ex)
                        {

                        }
                    }
                }));
            }

        }

        /// <summary>
        /// Nothing happens while the current file has no path. Otherwise the path is shown in the
        /// file explorer.
        /// </summary>
        void ExecuteShowInExplorer(Object sender, ExecutedRoutedEventArgs ea)
        {
            var path = SdApp.GetInstance().FileMngr.CurrentFile;
            if (path != null)
            {
                path.ShowFileInExplorer();
            }
        }


        /// <summary>
        /// CanExecute handler: commands bound to it are enabled only while the file manager has a
        /// current item.
        /// </summary>
        private void IsSavedFile(object sender, CanExecuteRoutedEventArgs e)
        {
            var isSaved = SdApp.GetInstance().FileMngr.CurrentItem != null;
            e.CanExecute = isSaved;
        }

        /// <summary>
        /// Word export is enabled before any exporter exists and afterwards only while no export is
        /// running, which prevents a second export from starting during one in progress.
        /// </summary>
        private void CanExportWord(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.wordExporter == null ? true : !this.wordExporter.ExportInProgress;
        }







        /// <summary>
        /// The about dialog is created on first use and reused afterwards.
        /// </summary>
        async void ExecuteAbout(Object sender, ExecutedRoutedEventArgs ea)
        {
            if (aboutDialog == null)
            {
                aboutDialog = new AboutDialog();
            }
            aboutDialog.ShowDialog();
        }

        /// <summary>
        /// Opens Paddle's license activation window for the product. Any exception from the SDK is
        /// caught and ignored.
        /// </summary>
        private void ExecuteRegister(Object sender, ExecutedRoutedEventArgs ea)
        {
            try
            {
                Paddle.Instance.ShowLicenseActivationWindowForProduct(Paddle.Instance.Product, null, true);
            }
            catch(Exception ex)
            {

            }
        }


        string currentFilePath()
        {
            return SdApp.GetInstance().FileMngr.CurrentFile;
        }

        /// <summary>
        /// Adds the current file to the library. A null or empty path, for example a file that has
        /// never been saved, adds nothing.
        /// </summary>
        private void ExecuteAddFileToLibrary(Object sender, ExecutedRoutedEventArgs ea)
        {
            var path = currentFilePath();
            if (!String.IsNullOrEmpty(path))
            {
                SdApp.GetInstance().FileMngr.AddFavorite(path, -1);
            }
        }

        /// <summary>
        /// Adds the folder holding the current file instead of the file, for example docs\notes.md
        /// gives docs. A null or empty path adds nothing.
        /// </summary>
        private void ExecuteAddParentFolderToLibrary(Object sender, ExecutedRoutedEventArgs ea)
        {
            var path = currentFilePath();
            if (!String.IsNullOrEmpty(path))
            {
                var folder = System.IO.Path.GetDirectoryName(path);
                SdApp.GetInstance().FileMngr.AddFavorite(folder, -1);
            }
        }
    }
}
