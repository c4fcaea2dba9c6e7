/*
 * Runs MainWindow's event handlers, which keep the editor, stats display, window chrome, gestures,
 * fonts and settings switches in step. Selection changes reconvert either the whole text or only
 * the selection and then refresh the stats. The `wasEmptySelection` field makes an empty selection
 * trigger that full reconversion only once. Window placement and gesture handlers are wired once
 * the native window exists. Fonts and margins change with DPI. The `cancelUse...` flags let the
 * Focus menu sync its switches without the switch handlers flipping the settings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System;
using System.Net.Http;
using System.Windows.Documents;
using talnelor.Helpers;

namespace talnelor
{
	public partial class MainWindow : MahApps.Metro.Controls.MetroWindow
	{
		void SelectionChanged(object sender, EventArgs e)
		{
			// Reconverts the whole text only when the selection has just become empty. Without the
			// flag, every caret move with nothing selected would rerun the full conversion.
			if (avalonEditor.TextArea.Selection.IsEmpty && wasEmptySelection == false)
			{
				wasEmptySelection = true;
				Converter.convert(avalonEditor.Text, MarkdownConversionOptions.None, ref mappingMngr, false);
				updateStats();
				statsTextBlock.Background = null;

				// Puts the foreground back to the theme brush from application resources, undoing
				// the fixed colors used while text is selected.
				ResourceDictionary resources = Application.Current.Resources;
				this.statsTextBlock.Foreground = (System.Windows.Media.SolidColorBrush)resources["LibraryMainText"];
			}
			else if (!avalonEditor.TextArea.Selection.IsEmpty)
			{
				wasEmptySelection = false;

				// Converts only the selected text, passing true where the empty-selection branch
				// passes false, so the stats cover just the selection.
				Converter.convert(avalonEditor.SelectedText, MarkdownConversionOptions.None, ref mappingMngr, true);

				// The fixed background and foreground mark the stats as belonging to the selection
				// rather than the document.
				statsTextBlock.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#ffc2e8f4");
				statsTextBlock.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString("#ff222222");

				updateStats();
			}
		}


		/// <summary>
		/// Walks up the visual tree recursively until an element's runtime type equals `type`
		/// exactly; subclasses do not match. Returns null once the root's parent is reached. Each
		/// FrameworkElement has its template applied before its parent is read.
		/// </summary>
		public static Visual GetParentByType(Visual element, Type type)
		{
			if (element == null)
				return null;

			if (element.GetType() == type)
				return element;

			if (element is FrameworkElement)
				(element as FrameworkElement).ApplyTemplate();

			return GetParentByType(VisualTreeHelper.GetParent(element) as Visual, type);
		}
		void StatsMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			// Get latest stats data
			Converter.updateStats();

			// Read once because it feeds both the word header and the reading-time estimate.
			var words = Converter.Words;
			statsWordsMenuItem.Header = words.ToString() + " " + TranslationProvider.Translate("stats-words");
			statsCharsMenuItem.Header = Converter.Chars.ToString() + " " + TranslationProvider.Translate("stats-chars");
			statsSentencesMenuItem.Header = Converter.Sentences.ToString() + " " + TranslationProvider.Translate("stats-sentences");
			statsReadingTimeMenuItem.Header = MarkdownStats.LocalizedReadingTime(words, StatsDisplayMode.Full);

			var goalString = App.UserSettings.CurrentGoal;
		}
		void AddGoalButton_Click(object sender, RoutedEventArgs e)
		{
			// The goal is stored as text, and the stats unit is switched to "goal" so
			// `updateStats` shows progress toward it.
			App.UserSettings.CurrentGoal = addGoalNumericUpDown.Value.ToString();
			App.UserSettings.StatsUnit = "goal";
			updateStats();
			// Raises a synthetic left-button MouseUp on the goal menu item, as if the user had
			// clicked it.
			addGoalMenuItem.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = MouseUpEvent });
		}

		void MetroWindow_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				// Dragging the window from its top 30 pixels only happens while the top flyout is
				// open; otherwise the click is left alone.
				if (this.topFlyout.IsOpen)
				{
					Point pos = e.GetPosition(this);
					if (pos.Y < 30)
					{
						this.DragMove();
					}
					return;
				}
			}
		}

		void MetroWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Typewriter mode keeps the caret centred, so start there; otherwise start at the top.
			// The saved file state is restored afterwards, then the editor takes focus.
			if (App.UserSettings.TypewriterMode)
			{
				this.avalonEditor.TextArea.Caret.CenterCaret();
			}
			else
			{
				this.avalonEditor.TextArea.TextView.ScrollToTop();
			}
			SdApp.GetInstance().FileMngr.RestoreCurrentFileState();
			this.avalonEditor.Focus();
		}

		void MetroWindow_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				Point pos = e.GetPosition(this);
				// Double-clicking in the top 30 pixels toggles between Maximized and Normal. A
				// minimized window matches neither branch and is left unchanged.
				if (pos.Y < 30)
				{
					if (this.WindowState == WindowState.Maximized)
					{
						this.WindowState = WindowState.Normal;
					}
					else if (this.WindowState == WindowState.Normal)
					{
						this.WindowState = WindowState.Maximized;
					}

				}
			}

		}
		private void ensureProperScrollPosition()
		{
			// Deferred to Input priority so that layout from a state change has settled before the
			// heights are compared.
			Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
			{
				// When typewriter mode is off and the whole document fits in the viewport, the
				// view is scrolled back to the top.
				if (!App.UserSettings.TypewriterMode &&
				(this.avalonEditor.TextArea.TextView.DocumentHeight <= ((IScrollInfo)this.avalonEditor.TextArea.TextView).ViewportHeight))
				{
					this.avalonEditor.TextArea.TextView.ScrollToTop();
				}
			}));
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);

			// Restores the saved placement only if its normal rectangle has nonzero width (Left
			// differs from Right). The window handle is valid here because
			// base.OnSourceInitialized has already run.
			if (App.UserSettings.Placement.normalPosition.Left != App.UserSettings.Placement.normalPosition.Right)
			{
				var helper = new WindowInteropHelper(this);
				WindowPlacement.SetPlacement(helper.Handle, App.UserSettings.Placement);
			}

			// The swipe manager and the touch gesture manager get the same four handlers, so both
			// input paths give the same show/hide actions. `setup` runs after the handlers are
			// attached.
			SwipeGestureManager swipeManager = new SwipeGestureManager();
			swipeManager.LeftSwipeLeft += SwipeManager_LeftSwipeLeft;
			swipeManager.LeftSwipeRight += SwipeManager_LeftSwipeRight;
			swipeManager.RightSwipeLeft += SwipeManager_RightSwipeLeft;
			swipeManager.RightSwipeRight += SwipeManager_RightSwipeRight;
			swipeManager.setup(this);

			var touchGestures = new TouchGesturesManager(this);
			touchGestures.LeftSwipeLeft += SwipeManager_LeftSwipeLeft;
			touchGestures.LeftSwipeRight += SwipeManager_LeftSwipeRight;
			touchGestures.RightSwipeLeft += SwipeManager_RightSwipeLeft;
			touchGestures.RightSwipeRight += SwipeManager_RightSwipeRight;
		}


		/// <summary>
		/// Swipes on the right side show or hide the preview; swipes on the left side show or hide
		/// the library.
		/// </summary>
		private void SwipeManager_RightSwipeRight(object sender, EventArgs e)
		{
			hidePreview();
		}

		private void SwipeManager_RightSwipeLeft(object sender, EventArgs e)
		{
			showPreview();
		}

		private void SwipeManager_LeftSwipeRight(object sender, EventArgs e)
		{
			showLibrary();
		}


		private void SwipeManager_LeftSwipeLeft(object sender, EventArgs e)
		{
			hideLibrary();
		}


		void MetroWindow_StateChanged(object sender, EventArgs e)
		{
			// Keeps the full-screen menu check and the library in step with whether the window is
			// maximized, then rechecks the scroll position.
			if (this.WindowState == WindowState.Maximized)
			{
				viewToggleFullScreenMenuItem.IsChecked = true;
				fileLibrary.OnWindowStateChanged(true);
			}
			else
			{
				viewToggleFullScreenMenuItem.IsChecked = false;
				fileLibrary.OnWindowStateChanged(false);
			}
			ensureProperScrollPosition();
		}

		private void setEditorFont(double dpi)
		{
			// Chooses a font by typography setting and DPI. At 96 DPI the "20" cut is used; at 192
			// DPI, which is above 145, the "R 5" cut is used. Any other Typography value leaves
			// the font unchanged.
			switch (App.UserSettings.Typography)
			{
				case "Mono":
					if (dpi <= 145)
					{
						FontFamily fontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Mono 20");
						this.avalonEditor.FontFamily = fontFamily;
					}
					else
					{
						FontFamily fontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Mono R 5");
						this.avalonEditor.FontFamily = fontFamily;
					}
					break;
				case "Duo":
					if (dpi <= 145)
					{
						FontFamily fontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Duo 20");
						this.avalonEditor.FontFamily = fontFamily;
					}
					else
					{
						FontFamily fontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Duo R 5");
						this.avalonEditor.FontFamily = fontFamily;
					}
					break;
				case "Quattro":
					if (dpi <= 145)
					{
						FontFamily fontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Quattro 20");
						this.avalonEditor.FontFamily = fontFamily;
					}
					else
					{
						FontFamily fontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Quattro R 5");
						this.avalonEditor.FontFamily = fontFamily;
					}
					break;
			}
		}

		private void performDpiDependentAlignments(double newDpi)
		{
			// Uses the same 145 DPI threshold as `setEditorFont`; above it the button's top margin
			// grows from 4 to 5.5.
			if (newDpi <= 145)
			{
				this.toggleLibraryButton.Margin = new Thickness(5, 4, 5, 6);
			}
			else
			{
				this.toggleLibraryButton.Margin = new Thickness(5, 5.5, 5, 6);
			}
		}
		void MetroWindow_DpiChanged(object sender, DpiChangedEventArgs e)
		{
			// Only the horizontal DPI is compared, so a change in vertical DPI alone leaves fonts
			// and margins as they are.
			if (e.NewDpi.PixelsPerInchX != e.OldDpi.PixelsPerInchX)
			{
				setEditorFont(e.NewDpi.PixelsPerInchX);
				performDpiDependentAlignments(e.NewDpi.PixelsPerInchX);
			}
		}

		void Regular0MenuItem_Click(object sender, RoutedEventArgs e)
		{
			// Sets the Duo "20" cut directly, ignoring the typography setting and the DPI.
			FontFamily fontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Duo 20");
			this.avalonEditor.FontFamily = fontFamily;

		}

		void Text0MenuItem_Click(object sender, RoutedEventArgs e)
		{
			FontFamily fontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./resources/#iA Writer Duo R 5");
			this.avalonEditor.FontFamily = fontFamily;

			var listOfTypefaces = Fonts.GetTypefaces(new Uri("pack://application:,,,/"), "./resources/");
		}

		void BottomFlyout_ClosingFinished(object sender, RoutedEventArgs e)
		{
			// Gives keyboard focus back to the editor once the bottom flyout has finished closing.
			avalonEditor.Focus();
		}

		void showDevToolsMenuItem_Click(object sender, RoutedEventArgs e)
		{
			webKitPreview.ShowDevTools();
		}

		void ShowPagedPreview_Click(object sender, RoutedEventArgs e)
		{
			webKitPreview.PreviewType = PreviewType.Pdf;
		}

		void InnerEditorMenuGrid_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			adjustWordCountVisibility();
		}

		void UndoButton_Click(object sender, RoutedEventArgs e)
		{
			avalonEditor.Undo();
		}
		void RedoButton_Click(object sender, RoutedEventArgs e)
		{
			avalonEditor.Redo();
		}

		void CrashMenuItem_Click(object sender, RoutedEventArgs e)
		{
		}

		void SyntaxControlSwitch_IsCheckedChanged(object sender, EventArgs e)
		{
			// The handler flips the stored setting instead of reading IsChecked. The flag
			// therefore has to suppress the change event when the menu sets the switch in code, or
			// syncing would invert the setting. Redraw lets the view pick up the new mode.
			if (!cancelUseSyntaxChangedEvent)
			{
				App.UserSettings.UseSyntaxControl = !App.UserSettings.UseSyntaxControl;
				this.avalonEditor.TextArea.TextView.Redraw();
			}
		}

		void FocusMenu_SubmenuOpened(object sender, RoutedEventArgs e)
		{
			// Each switch is synced inside its own flag pair so that the change event it raises is
			// ignored.
			cancelUseSyntaxChangedEvent = true;
			this.syntaxControlSwitch.IsChecked = App.UserSettings.UseSyntaxControl;
			cancelUseSyntaxChangedEvent = false;
			cancelUseStyleCheckChangedEvent = true;
			this.styleCheckSwitch.IsChecked = App.UserSettings.UseStyleCheck;
			cancelUseStyleCheckChangedEvent = false;
		}
		void StyleCheckSwitch_IsCheckedChanged(object sender, EventArgs e)
		{
			// Same guard-and-flip pattern as the syntax switch, applied to the style-check
			// setting.
			if (!cancelUseStyleCheckChangedEvent)
			{
				App.UserSettings.UseStyleCheck = !App.UserSettings.UseStyleCheck;
				this.avalonEditor.TextArea.TextView.Redraw();
			}
		}
	}
}
