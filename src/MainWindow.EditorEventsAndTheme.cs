/*
 * Handles the main window's command and UI events. Menu commands go to the file manager singleton,
 * the editor, the preview or the shell. Title, statistics and banner messages are kept in step
 * with the editor. Edits flow through onTextChanged, which notifies auto save, converts or
 * refreshes the preview and sets textHasChangedSinceLastStats; the stats timer consumes that flag,
 * so stats are recounted at most once per tick. Three messages share one bottom banner, and the
 * library sidebar's visibility is held in its column width, with the last non-zero width kept in
 * sideBarWidth. Theme changes overwrite brushes and colors in the application resource dictionary
 * under fixed keys.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Windows.Media.Animation;
using System.IO;
using System.Linq;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Document;
using talnelor.Helpers;
using System.ComponentModel;
using System.Management;
using System.Threading;
using Microsoft.Win32;
using MahApps.Metro.Controls;
using MahApps.Metro;
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Threading;
using Menu = System.Windows.Controls.Menu;
using Image = System.Windows.Controls.Image;
using ICSharpCode.AvalonEdit.Editing;
using Path = System.IO.Path;
using ICSharpCode.AvalonEdit.Folding;
using AutoUpdaterDotNET;
using ICSharpCode.AvalonEdit.Utils;
using Utility = talnelor.Utility;

namespace talnelor
{
  public partial class MainWindow : MetroWindow
  {
    /// <summary>
    /// Hands the current file's path to the file manager's whitelist; when currentFilePath gives
    /// null or an empty string, nothing is called.
    /// </summary>
    void ExecuteWhiteListOutsideOfLibrary(object sender, ExecutedRoutedEventArgs ea)
    {
      var path = currentFilePath();
      if (!string.IsNullOrEmpty(path))
      {
        SdApp.GetInstance().FileMngr.WhiteListOutsideLibraryPath(path);
      }
    }

    void ExecuteNoMoreSeeOutsideOfLibrary(object sender, ExecutedRoutedEventArgs ea)
    {
      // The setting is cleared before the file manager re-checks the current file, so that
      // re-check already sees the message turned off.
      App.UserSettings.ShowOutsideLibraryMessage = false;
      SdApp.GetInstance().FileMngr.CheckCurrentFileOutsideLibraryStatus();
    }

    /// <summary>
    /// Both branches flip UseBetaChannel only after Yes in a translated confirmation; the current
    /// channel only picks which prompt is shown. The update check runs right after the flip, so it
    /// uses the newly chosen channel, and No leaves the setting and updates untouched.
    /// </summary>
    void ToggleBetaChannel(object sender, ExecutedRoutedEventArgs ea)
    {
      if (!App.UserSettings.UseBetaChannel)
      {
        if (System.Windows.MessageBox.Show(TranslationProvider.Translate("from-stable-to-beta"), "Quillpad", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          App.UserSettings.UseBetaChannel = !App.UserSettings.UseBetaChannel;
          App.checkForUpdate();
        }
      }
      else
      {
        if (System.Windows.MessageBox.Show(TranslationProvider.Translate("from-beta-to-stable"), "Quillpad", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
          App.UserSettings.UseBetaChannel = !App.UserSettings.UseBetaChannel;
          App.checkForUpdate();
        }
      }
    }
    public static void ShowHelpFile(string helpFile)
    {
      try
      {
        // The path is the assembly folder, then Help, then helpFile, and Process.Start opens it
        // through the shell's default handler. Any exception from the start, such as a missing
        // file, is caught and shown in a message box instead of propagating.
        Process.Start(Path.Combine(Path.Combine(Utility.AssemblyFolder(), "Help"), helpFile));
      }
      catch (Exception)
      {
        System.Windows.MessageBox.Show("File " + helpFile + "cannot be found.");
      }
    }

    void ExecuteHelp(object sender, ExecutedRoutedEventArgs ea)
    {
      // Opens the help index page from the Help folder through ShowHelpFile, so a missing file
      // yields its message box.
      ShowHelpFile("index.htm");
    }

    void ExecuteWhatsNew(object sender, ExecutedRoutedEventArgs ea)
    {
      ShowHelpFile("release_notes.htm");
    }

    void ExecuteTwitter(object sender, ExecutedRoutedEventArgs ea)
    {
      // Opens a fixed web address through the shell's default handler; unlike ShowHelpFile, a
      // failure here is not caught.
      Process.Start("https://twitter.com/QuillpadApp");
    }

    void ExecuteNewsletter(object sender, ExecutedRoutedEventArgs ea)
    {
      Process.Start("https://quillpad.example/newsletter");
    }

    void ExecuteOnlineSupport(object sender, ExecutedRoutedEventArgs ea)
    {
      Process.Start("https://quillpad.example/support");
    }

    void ExecuteTranscludeMarkdown(object sender, ExecutedRoutedEventArgs ea)
    {
      // The file manager receives a file-dialog filter string, and any result other than an empty
      // string is taken as the reference to insert.
      var transcludeFile = SdApp.GetInstance().FileMngr.TranscludeFile("Markdown Documents|*.md|Text Files|*.txt|CSV files (*.csv)|*.csv|All files (*.*)|*.*");
      if (transcludeFile != string.Empty)
      {
        // The returned text is inserted at the caret between newlines, so it stands on its own
        // line, and backslashes become forward slashes. For example, docs\part.md is inserted as
        // "\ndocs/part.md\n".
        avalonEditor.Document.Insert(avalonEditor.TextArea.Caret.Offset, string.Format("\n{0}\n", transcludeFile.Replace("\\", "/")));
      }
    }

    void ExecuteTranscludeCsv(object sender, ExecutedRoutedEventArgs ea)
    {
      // Same flow as the Markdown transclusion, but the dialog filter offers only CSV files.
      var transcludeFile = SdApp.GetInstance().FileMngr.TranscludeFile("CSV files|*.csv");
      if (transcludeFile != string.Empty)
      {
        avalonEditor.Document.Insert(avalonEditor.TextArea.Caret.Offset, string.Format("\n{0}\n", transcludeFile.Replace("\\", "/")));
      }
    }

    void ExecuteTranscludeImage(object sender, ExecutedRoutedEventArgs ea)
    {
      // Same flow again, with a filter limited to JPEG and PNG images.
      var transcludeFile = SdApp.GetInstance().FileMngr.TranscludeFile("All supported graphics|*.jpg;*.jpeg;*.png|JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|Portable Network Graphic (*.png)|*.png");
      if (transcludeFile != string.Empty)
      {
        avalonEditor.Document.Insert(avalonEditor.TextArea.Caret.Offset, string.Format("\n{0}\n", transcludeFile.Replace("\\", "/")));
      }
    }

    void ExecuteShowDevTools(object sender, ExecutedRoutedEventArgs ea)
    {
      webKitPreview.ShowDevTools();
    }

    void ExecutePrintFile(object sender, ExecutedRoutedEventArgs ea)
    {
      PrintDialog dlg = new PrintDialog();

      // ShowDialog returns null or false on cancel, and both cases leave without printing.
      if (dlg.ShowDialog() != true)
      {
        return;
      }

      var document = DocumentPrinter.CreateFlowDocumentForEditor(avalonEditor);
      document.PageHeight = dlg.PrintableAreaHeight;
      document.PageWidth = dlg.PrintableAreaWidth;
      // Thickness takes left, top, right and bottom, so the page gets 30, 50, 20 and 30 units of
      // padding.
      document.PagePadding = new Thickness(30, 50, 20, 30);
      document.IsOptimalParagraphEnabled = true;
      document.IsHyphenationEnabled = true;
      document.IsColumnWidthFlexible = true;
      // Setting ColumnWidth to the full printable width keeps the text in one column, since a
      // FlowDocument otherwise splits wide pages into several columns.
      document.ColumnWidth = dlg.PrintableAreaWidth;
      IDocumentPaginatorSource idpSource = document;

      dlg.PrintDocument(idpSource.DocumentPaginator, "Quillpad Printing...");
    }

    void ExecuteToggleFullScreen(object sender, ExecutedRoutedEventArgs ea)
    {
      // The focused element is captured before the window state flips between Maximized and
      // Normal, and focus is handed back to it afterwards.
      var element = Keyboard.FocusedElement;
      WindowState = WindowState == System.Windows.WindowState.Maximized ? System.Windows.WindowState.Normal : System.Windows.WindowState.Maximized;
      SetFocus(element);
    }

    void ExecuteOpenFile(object sender, ExecutedRoutedEventArgs ea)
    {
      SdApp.GetInstance().FileMngr.OpenFile();
    }

    void ExecuteNewFile(object sender, ExecutedRoutedEventArgs ea)
    {
      SdApp.GetInstance().FileMngr.createNewBlankFile();
    }

    void ExecuteSaveAs(object sender, ExecutedRoutedEventArgs ea)
    {
      SdApp.GetInstance().FileMngr.SaveCurrent(false, true, true);
    }

    public void Print()
    {

    }

    public string getText()
    {
      // Returns an empty string rather than failing when the editor has not been created yet.
      return avalonEditor != null ? avalonEditor.Text : string.Empty;
    }

    private void updateStats()
    {
      // ShowStats drives the visibility of both the stats menu and the always-visible border
      // together.
      if (App.UserSettings.ShowStats)
      {
        statsMenu.Visibility = alwaysVisibleStatsBorder.Visibility = Visibility.Visible;
      }
      else
      {
        statsMenu.Visibility = alwaysVisibleStatsBorder.Visibility = Visibility.Collapsed;
      }

      // Stats are recounted once before both strings are built, so the menu text (Undefined mode)
      // and the always-visible text (Full mode) come from the same count.
      stats.Update();

      statsTextBlock.Text = stats.ToString(StatsDisplayMode.Undefined);

      alwaysVisibleStats.Text = stats.ToString(StatsDisplayMode.Full);
    }

    private void statsTimer_Tick(object sender, EventArgs e)
    {
      if (!textHasChangedSinceLastStats)
      {
        return;
      }

      // The flag is cleared before updating. A change that lands during the update sets it again
      // and is handled on the next tick instead of being lost.
      textHasChangedSinceLastStats = false;
      updateStats();
    }

     void FileNameChanged(object sender, EventArgs e)
    {
      // The recursion banner and flag are reset first, so a recursion found in the previous file
      // does not carry over to the new one.
      hideRecursionMessage();
      Converter.HasRecursion = false;

      // Runs the full text-changed path with null arguments, so auto save, preview conversion and
      // the stats flag are refreshed for the renamed or newly opened file.
      onTextChanged(null, null);

      Title = BuildTitle();

      webKitPreview.Update();

      windowTitle.Text = Title;
    }

    void EditorOnPropertyChanged(object sender, PropertyChangedEventArgs ea)
    {
      textHasChangedSinceLastStats = true;
      Title = BuildTitle();

      windowTitle.Text = Title;
    }

    string BuildTitle()
    {
      // The marker follows the display name; a modified file named notes.md gives "notes.md* - "
      // followed by the application name.
      string isModified = avalonEditor.IsModified ? "* " : "";
      return string.Format("{0}{1} - Quillpad", avalonEditor.DisplayName, isModified);
    }

    private void AvalonEditor_ScrollChanged(object sender, ScrollChangedEventArgs e)
    {
      // The editor handles the scroll first. The chrome is hidden only when the View submenu is
      // closed and the main menu lacks keyboard focus, so scrolling while using the menu leaves it
      // visible.
      avalonEditor.scrollChanged(sender, e);
      if (!viewMenuItem.IsSubmenuOpen && !mainMenu.IsKeyboardFocusWithin)
      {
        hideChrome();
      }

      if (App.UserSettings.PreviewMode != PreviewMode.NoPreview && App.UserSettings.SyncPreviewScroll)
      {
        var block = avalonEditor.VisibleBlockNumber();

        // The preview is aligned to the editor's visible block with a 63-unit offset. When the
        // text view is scrolled above its top (negative Y), the offset shrinks by that amount; Y =
        // -10 gives 53, truncated to an integer.
        int yoffset = 63;

        if (avalonEditor.TextArea.TextView.ScrollOffset.Y < 0)
          yoffset = (int)(63 - Math.Abs(avalonEditor.TextArea.TextView.ScrollOffset.Y));

        // While the editor sets PreventSyncScroll, the block and offset are computed but not sent
        // to the preview.
        if (avalonEditor.PreventSyncScroll == false)
          webKitPreview.SetScrollOffset(block, yoffset, e);
      }
    }

    /// <summary>
    /// This method can be called from places where there is no Avalon event and no routed event,
    /// e.g. for auto save, so that it can be called explicitly, ensuring the webbrowser is updated properly.
    /// </summary>
    void onTextChangedInternal()
    {
      // The latest text is stored on the preview in every mode, even with the preview turned off.
      webKitPreview.LastMarkdown = avalonEditor.Text;

      if (App.UserSettings.PreviewMode != PreviewMode.NoPreview)
      {
        webKitPreview.FilePath = avalonEditor.FileName;

        if (webKitPreview.PreviewType == PreviewType.Pdf)
        {
          // For a PDF preview the conversion runs straight away, updating mappingMngr through the
          // ref argument. A refresh button is shown instead of asking the preview to re-render.
          Converter.convert(avalonEditor.Text, MarkdownConversionOptions.None, ref mappingMngr, false);

          webKitPreview.ShowRefreshButton();
        }
        else
        {
          webKitPreview.RequestPreviewUpdate();
        }
      }
      else
      {
        // With no preview, conversion still runs, so mappingMngr is still updated through the ref
        // argument.
        Converter.convert(avalonEditor.Text, MarkdownConversionOptions.None, ref mappingMngr, false);
      }

      if (App.UserSettings.ShowToolbar)
      {
        // The undo and redo buttons are refreshed only while the toolbar is shown.
        undoButton.IsEnabled = avalonEditor.CanUndo;
        redoButton.IsEnabled = avalonEditor.CanRedo;
      }
    }

    /// <summary>
    /// <see cref="AvalonEditor.TextChanged"/> is an Avalon Edit event.
    /// </summary>
    void onTextChanged(object sender, System.EventArgs args)
    {
      // Auto save is notified first, then the preview and conversion run, and the stats flag is
      // set last for the timer.
      autoSaveManager.OnTextChanged();
      onTextChangedInternal();
      textHasChangedSinceLastStats = true;
    }

    double MeasureString(string s, Control ctrl)
    {
      // Width is measured in the control's own family, style, weight, stretch and size. The brush
      // has no effect on width.
      var formattedText = new FormattedText(
        s,
        CultureInfo.CurrentCulture,
        FlowDirection.LeftToRight,
        new Typeface(ctrl.FontFamily, ctrl.FontStyle, ctrl.FontWeight, ctrl.FontStretch),
        ctrl.FontSize,
        Brushes.Black);
      // Trailing whitespace is included, so text ending in spaces is not measured short.
      return formattedText.WidthIncludingTrailingWhitespace;
    }

    private void adjustWordCountVisibility()
    {
      // Available width is the menu column's width minus the main menu's desired width minus 41
      // reserved units; a 500-wide column with a 300-wide menu leaves 159.
      var available = editorMenuGridColumn.ActualWidth - mainMenu.DesiredSize.Width - 41;

      var text = stats.ToString(StatsDisplayMode.Full);
      // The Full, Compact and Minimized forms are tried in that order, and the first that fits is
      // used. Minimized is used even if it also overflows.
      if (MeasureString(text, statsMenu) > available)
      {
        text = stats.ToString(StatsDisplayMode.Compact);
        if (MeasureString(text, statsMenu) > available)
          text = stats.ToString(StatsDisplayMode.Minimized);
      }

      statsTextBlock.Text = text;
    }

    void animateColumn(GridLength from, GridLength to, GridUnitType unit, FrameworkContentElement element, Action onCompletion)
    {
      // Animates the named element's Width between the two lengths over 250 ms.
      var animation = new GridLengthAnimation();

      animation.GridUnitType = unit;
      animation.From = from;

      animation.To = to;
      animation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 250));
      // The animation is targeted by name, so Begin(this) must resolve element.Name in this
      // window's name scope.
      Storyboard.SetTargetName(animation, element.Name);
      Storyboard.SetTargetProperty(animation, new PropertyPath("Width"));
      Storyboard storyboard = new Storyboard();
      storyboard.Children.Add(animation);
      storyboard.Completed += (object o, EventArgs s) =>
      {
        // The timer variable is declared before it is assigned so that the callback can dispose
        // its own timer.
        Timer timer = null;
        // Fires once, 400 ms after the storyboard completes, because the period is
        // Timeout.Infinite. The callback runs off the UI thread, so it clears cancelChromeFadeOut
        // there and passes onCompletion to Invoke rather than calling it directly.
        timer = new Timer((obj) =>
          {
            cancelChromeFadeOut = false;
            timer.Dispose();
            this.Invoke(onCompletion.Invoke);
          }, null, 400, Timeout.Infinite);
      };
      storyboard.Begin(this);
    }

    void checkAndShowBanner()
    {
      // A left margin of the library column's width plus one unit keeps the banner from sliding
      // under an open sidebar.
      if (sidebarColumn.Width.Value > 0)
        bottomFlyout.Margin = new Thickness(sidebarColumn.Width.Value + 1, 0, 0, 0);
      else
        bottomFlyout.Margin = new Thickness(0);

      // The editor gets focus back after the banner opens, so typing continues in the text.
      bottomFlyout.IsOpen = true;
      avalonEditor.Focus();
    }

    /// <summary>
    /// The banner closes only when all three message areas are collapsed; while any one is still
    /// visible, it stays open.
    /// </summary>
    void checkAndHideBanner()
    {
      if (recursionLabel.Visibility == Visibility.Collapsed && outsideLibraryGrid.Visibility == Visibility.Collapsed && nonSupportedSyntaxControlLanguageGrid.Visibility == Visibility.Collapsed)
      { // All messages are hidden. Hide banner too
        bottomFlyout.IsOpen = false;
        avalonEditor.Focus();
      }
    }

    void showNonSupportedSyntaxControlMessage()
    {
      // Each show method makes its own area visible before opening the banner, so the banner never
      // opens empty.
      nonSupportedSyntaxControlLanguageGrid.Visibility = Visibility.Visible;

      checkAndShowBanner();
    }

    void hideNonSupportedSyntaxControlMessage()
    {
      nonSupportedSyntaxControlLanguageGrid.Visibility = Visibility.Collapsed;

      checkAndHideBanner();
    }

    void showOutsideLibraryMessage()
    {
      outsideLibraryGrid.Visibility = Visibility.Visible;

      checkAndShowBanner();
    }

    void hideOutsideLibraryMessage()
    {
      outsideLibraryGrid.Visibility = Visibility.Collapsed;

      checkAndHideBanner();
    }

    void showRecursionMessage()
    {
      // The label text is rebuilt on every show from the current display name and a translated
      // suffix, so it names the file that is open now.
      recursionLabel.Content = avalonEditor.DisplayName + " " + TranslationProvider.Translate("recursive-recursion");
      recursionLabel.Visibility = Visibility.Visible;

      checkAndShowBanner();
    }

    void hideRecursionMessage()
    {
      recursionLabel.Visibility = Visibility.Collapsed;

      checkAndHideBanner();
    }

    void setToggleLibraryButtonPath(bool isCollapsed)
    {
      // True shows the expand icon and hides the collapse icon; false does the reverse.
      if (isCollapsed)
      {
        expandLibraryButtonPath.Visibility = Visibility.Visible;
        collapseLibraryButtonPath.Visibility = Visibility.Collapsed;
      }
      else
      {
        expandLibraryButtonPath.Visibility = Visibility.Collapsed;
        collapseLibraryButtonPath.Visibility = Visibility.Visible;
      }
    }

    void hideLibrary()
    {
      // The current sidebar width is stored before the column is zeroed; an already hidden
      // sidebar keeps the width stored before.
      if (sidebarColumn.Width.Value > 0)
        sideBarWidth = sidebarColumn.Width.Value;
      // The separator column and both flyout margins go to zero too, since no sidebar is left to
      // clear.
      sidebarColumn.Width = new GridLength(0);
      App.UserSettings.IsLibrarySideBarVisible = false;
      sidebarSeparatorColumn.Width = new GridLength(0);
      topFlyout.Margin = new Thickness(0);
      bottomFlyout.Margin = new Thickness(0);
      setToggleLibraryButtonPath(true);
    }

    void showLibrary()
    {
      // The library reopens at the width stored when it was hidden, and the flyouts are offset
      // by one more to clear it.
      sidebarColumn.Width = new GridLength(sideBarWidth);
      App.UserSettings.IsLibrarySideBarVisible = true;
      // The separator column returns to Auto so it sizes to its content.
      sidebarSeparatorColumn.Width = GridLength.Auto;
      topFlyout.Margin = new Thickness(sideBarWidth + 1, 0, 0, 0);
      bottomFlyout.Margin = new Thickness(sideBarWidth + 1, 0, 0, 0);
      setToggleLibraryButtonPath(false);
    }

    public void ExecuteMoveLineDown(object sender, ExecutedRoutedEventArgs ea)
    {
      EditorUtilities.MoveSegmentDown(avalonEditor);
    }

    public void ExecuteMoveLineUp(object sender, ExecutedRoutedEventArgs ea)
    {
      EditorUtilities.MoveSegmentUp(avalonEditor);
    }

    public void ExecuteToggleLibrary(object sender, ExecutedRoutedEventArgs ea)
    {
      // The decision rests on the column's current width, not on the stored setting, so any width
      // of 0 counts as hidden.
      if (sidebarColumn.Width.Value > 0)
      {
        hideLibrary();
      }
      else
      {
        showLibrary();
      }
    }

    void backStage_OnClose(object sender, EventArgs e)
    {
      // Focus goes back to the editor whenever the backstage closes.
      avalonEditor.Focus();
    }

    void applyLightOrDarkMode()
    {
      var verbsAndNounsCanBeConfused = false;

      var dictionary = System.Windows.Application.Current.Resources;

      var theme = ThemeManager.DetectAppStyle(System.Windows.Application.Current);
      // The accent is always Blue; only the base theme and the brushes below depend on the
      // setting.
      var accent = ThemeManager.GetAccent("Blue");
      // Only the exact string "Dark" selects the dark palette; any other value, null included,
      // gets the light one.
      if (App.UserSettings.Theme == "Dark")
      {
        ThemeManager.ChangeAppStyle(Application.Current, accent, ThemeManager.GetAppTheme("CustomDark"));

        // Values replace entries in the application-wide resource dictionary. Most keys hold
        // SolidColorBrush, but ShadowSeparator1, ShadowSeparator2 and the LibraryBackgroundColor
        // keys hold raw Color values, so consumers of those keys must expect that type.
        dictionary["EditorBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF1A1A1A"));

        dictionary["MenuBarBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF1A1A1A"));

        dictionary["SeparatorBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF212121"));
        dictionary["TitleBarBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF1A1A1A"));
        dictionary["PreviewBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF101010"));

        dictionary["LibraryMainText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCCC6BF"));
        dictionary["LibrarySecondaryText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF6B7575"));

        dictionary["styleCheckDimmedBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF707070"));
        if (verbsAndNounsCanBeConfused)
        {
          dictionary["verbsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF55B4E9"));
          dictionary["conjunctionsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF049E73"));
          dictionary["adjectivesBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFDE8F07"));
          dictionary["adverbsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCD78BD"));
          dictionary["nounsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD55F00"));
        }
        else
        {
          dictionary["verbsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF7b9ec2"));
          dictionary["conjunctionsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF82a570"));
          dictionary["adjectivesBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFc1944e"));
          dictionary["adverbsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFba8db3"));
          dictionary["nounsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFd98467"));
        }

        dictionary["LibraryBackgroundBrush2"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF171717"));
        dictionary["LibraryBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0C0C0C"));
        // TextBoxBorderBrush, CheckBoxBrush and LibraryBackgroundColor2 are set only in this
        // branch, so the light branch leaves whatever values they already hold.
        dictionary["TextBoxBorderBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF666666"));

        dictionary["CheckBoxBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF666666"));

        dictionary["ShadowSeparator1"] = (Color)ColorConverter.ConvertFromString("#FFF3F3F6");
        dictionary["ShadowSeparator2"] = (Color)ColorConverter.ConvertFromString("#FFF3F3F6");

        dictionary["LibraryBackgroundColor"] = (Color)ColorConverter.ConvertFromString("#FF0C0C0C");
        dictionary["LibraryBackgroundColor2"] = (Color)ColorConverter.ConvertFromString("#FF0C0C0C");

        GradientStopCollection gradientStopCollection = new GradientStopCollection();
        GradientStop gradientStop1 = new GradientStop();
        gradientStop1.Color = (Color)ColorConverter.ConvertFromString("#FF1A1A1A");
        gradientStop1.Offset = 0;
        gradientStopCollection.Add(gradientStop1);
        GradientStop gradientStop2 = new GradientStop();
        gradientStop2.Color = (Color)ColorConverter.ConvertFromString("#FF1E1E1F");
        gradientStop2.Offset = 1;
        gradientStopCollection.Add(gradientStop2);

        LinearGradientBrush linearGradientBrush = new LinearGradientBrush(gradientStopCollection);
        // The gradient runs horizontally from x 0.975 to 1.0. With the default pad spread, the
        // first stop's color fills the rest, and the blend covers only the last 2.5% of the width.
        linearGradientBrush.StartPoint = new Point(0.975, 0.5);
        linearGradientBrush.EndPoint = new Point(1.0, 0.5);

        dictionary["ShadowGradientSeparator"] = linearGradientBrush;
      }
      else
      {
        ThemeManager.ChangeAppStyle(Application.Current, accent, ThemeManager.GetAppTheme("BaseLight"));

        dictionary["EditorBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF7F7F7"));

        dictionary["MenuBarBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFAFAFA"));

        dictionary["SeparatorBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE3E3E3"));
        dictionary["TitleBarBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF7F7F7"));
        dictionary["PreviewBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFCFCFC"));

        dictionary["LibraryMainText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
        dictionary["LibrarySecondaryText"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF333333"));

        dictionary["ShadowSeparator1"] = (Color)ColorConverter.ConvertFromString("#FFF7F7F7");
        dictionary["LibraryBackgroundColor"] = (Color)ColorConverter.ConvertFromString("#FFF7F7F7");
        dictionary["ShadowSeparator2"] = (Color)ColorConverter.ConvertFromString("#FFE9E9E9");

        dictionary["styleCheckDimmedBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFC2C2C2"));
        if (verbsAndNounsCanBeConfused)
        {
          dictionary["verbsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0477B8"));
          dictionary["conjunctionsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF01825E"));
          dictionary["adjectivesBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFA06600"));
          dictionary["adverbsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF991B81"));
          dictionary["nounsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFA70100"));
        }
        else
        {
          dictionary["verbsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0473b2"));
          dictionary["conjunctionsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF01825e"));
          dictionary["adjectivesBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFa06600"));
          dictionary["adverbsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF991b81"));
          dictionary["nounsBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFa70100"));
        }

        dictionary["LibraryBackgroundBrush2"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF7F7F7"));
        dictionary["LibraryBackgroundBrush"] = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));

        GradientStopCollection gradientStopCollection = new GradientStopCollection();
        GradientStop gradientStop3 = new GradientStop();
        gradientStop3.Color = (Color)ColorConverter.ConvertFromString("#FFF7F7F7");
        gradientStop3.Offset = 0;
        gradientStopCollection.Add(gradientStop3);
        GradientStop gradientStop4 = new GradientStop();
        gradientStop4.Color = (Color)ColorConverter.ConvertFromString("#FFE9E9E9");
        gradientStop4.Offset = 1;
        gradientStopCollection.Add(gradientStop4);

        // The 90-degree angle argument sets start and end points, but the next lines overwrite
        // them, giving the same horizontal band as the dark branch.
        LinearGradientBrush linearGradientBrush = new LinearGradientBrush(gradientStopCollection, 90);

        linearGradientBrush.StartPoint = new Point(0.975, 0.5);
        linearGradientBrush.EndPoint = new Point(1.0, 0.5);

        dictionary["ShadowGradientSeparator"] = linearGradientBrush;
      }

      // The editor is switched separately after the resources, using the same "Dark" check.
      avalonEditor.ApplyLightOrDarkTheme(App.UserSettings.Theme == "Dark");
    }
    Regex GetRegEx(string textToFind, bool previous)
    {
      // Multiline and case-insensitive. previous adds RightToLeft, so matching runs backwards from
      // the search start.
      RegexOptions options = RegexOptions.Multiline;
      if (previous) options = options | RegexOptions.RightToLeft;
      options = options | RegexOptions.IgnoreCase;
      // The text is escaped, so it matches literally; "a.b" matches only "a.b" and not "axb".
      return new Regex(Regex.Escape(textToFind), options);
    }



    /// <summary>
    /// http://stackoverflow.com/questions/3049382/search-and-replace-all-with-avalonedit-text-editor-control
    /// https://github.com/icsharpcode/AvalonEdit/blob/master/ICSharpCode.AvalonEdit/Search/AbstractSearchStrategy.cs#L59-L113
    /// </summary>
    void ExecuteReplace(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      // The find text becomes a forward, case-insensitive, literal pattern. Any exception from
      // building it or from the replace is caught and produces no message.
      try
      {
        string textToFind = findTextBox.Text;
        Regex regExToFind = GetRegEx(textToFind, false);
        string textToReplace = replaceTextBox.Text;

        Tuple<Regex, string> tuple = new Tuple<Regex, string>(regExToFind, textToReplace);
        EditorUtilities.Replace(avalonEditor, tuple.Item1, tuple.Item2);    
      }
      catch (Exception)
      {

      }
    }

    void ExecuteReplaceAll(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      // Same pattern building as the single replace, but every match is handed to
      // EditorUtilities.ReplaceAll. Exceptions are again caught without any message.
      try
      {
        string textToFind = findTextBox.Text;
        Regex regExToFind = GetRegEx(textToFind, false);
        string textToReplace = replaceTextBox.Text;

        Tuple<Regex, string> tuple = new Tuple<Regex, string>(regExToFind, textToReplace);
        EditorUtilities.ReplaceAll(avalonEditor, tuple.Item1, tuple.Item2);
      }
      catch (Exception)
      {

      }
    }
    private void FindTextBox_KeyDown(object sender, KeyEventArgs e)
    {
      // Enter moves to the next match and Escape closes the find panel. Other keys pass on
      // unchanged, and the event is not marked handled in either case.
      if (e.Key == Key.Return)
      {
        ExecuteFindNextInternal();
      }
      else if (e.Key == Key.Escape)
      {
        closeFindPanelInternal();
      }
    }
  }
}
