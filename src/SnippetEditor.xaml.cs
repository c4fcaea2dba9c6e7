/*
 * An AvalonEdit editor for snippet text that loads a syntax highlighting definition from an
 * embedded resource and shows a watermark while empty. The constructor registers and applies the
 * highlighting, then sets selection, caret and layout options. OnApplyTemplate finds the watermark
 * part, and each text change raises PropertyChanged for Text and refreshes the watermark.
 * ApplyLightOrDark recolours the highlighting and needs SyntaxHighlighting set, which the
 * constructor does.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace talnelor {
    /// <summary>
    /// Interaction logic for SnippetEditor.xaml
    /// </summary>
    public class SnippetEditor : TextEditor, INotifyPropertyChanged {
        /// <summary>
        /// Hides TextEditor.Text but only forwards to it, so reading or writing it works on the
        /// document text.
        /// </summary>
        public new string Text {
            get { return base.Text; }
            set { base.Text = value; }
        }

        /// <summary>
        /// Its change callback copies a bound value into the document through the Text setter; the
        /// editor's own edits are reported through PropertyChanged rather than written back into
        /// this property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(SnippetEditor),
                                        new PropertyMetadata((obj, args) => {
                                            SnippetEditor target = (SnippetEditor)obj;
                                            target.Text = (string)args.NewValue;
                                        })
            );

        /// <summary>
        /// Stays null until the template is applied, and after that if the template has no
        /// TextBlock named PART_Message; while it is null, watermark updates do nothing.
        /// </summary>
        private TextBlock watermarkTextBlock;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as cast gives null when the part is missing or is not a TextBlock.
            watermarkTextBlock = GetTemplateChild("PART_Message") as TextBlock;
            // Text may already be set before the template is applied, so the watermark's first
            // state is worked out here.
            UpdateWatermarkVisibility();
        }

        // Update the watermark visibility based on the text content.
        protected void UpdateWatermarkVisibility()
        {
            if (watermarkTextBlock != null)
            {
                if (string.IsNullOrEmpty(Text))
                {
                    watermarkTextBlock.Visibility = Visibility.Visible;
                }
                else
                {
                    watermarkTextBlock.Visibility = Visibility.Collapsed;
                }
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // Listeners hear of the change before the base handler runs, and the watermark is
            // refreshed last.
            RaisePropertyChanged("Text");
            base.OnTextChanged(e);
            UpdateWatermarkVisibility();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public void ApplyLightOrDark(Boolean dark)
        {
            // Every named colour gets the same foreground, so token colours no longer differ; only
            // the colour named "replacable" also gets a background and border. If there are no
            // named colours, the editor foreground is not changed either.
            foreach (HighlightingColor namedHighlightingColor in SyntaxHighlighting.NamedHighlightingColors) {
                if (dark) {
                    this.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFCCCCCC"));
                    namedHighlightingColor.Foreground = new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#FFCCCCCC"));
                    if (namedHighlightingColor.Name == "replacable") {
                        namedHighlightingColor.Background = new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#FF0A0A0A"));
                        namedHighlightingColor.Border = new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#FF333333"));
                    }
                } else {
                    this.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
                    namedHighlightingColor.Foreground = new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#FF000000"));
                    if (namedHighlightingColor.Name == "replacable") {
                        namedHighlightingColor.Background = new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
                        namedHighlightingColor.Border = new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString("#FFCCCCCC"));
                    }
                }
            }
        }

        public SnippetEditor() {
            IHighlightingDefinition markdownHighlighting;
            // A null stream means no resource with this name exists in the assembly that holds
            // MdEditor.
            using (var s = typeof(MdEditor).Assembly.GetManifestResourceStream("talnelor.Resources.SnippetHighlighting.xshd")) {
                if (s == null)
                    throw new InvalidOperationException("Could not find embedded resource");
                using (XmlReader reader = new XmlTextReader(s)) {
                    markdownHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
                }
            }

            // and register it in the HighlightingManager
            HighlightingManager.Instance.RegisterHighlighting("Snippets", new[] { ".snippet" }, markdownHighlighting);

            SyntaxHighlighting = HighlightingManager.Instance.GetDefinitionByExtension(".snippet");

            this.TextArea.SelectionCornerRadius = 0;
            this.TextArea.SelectionBrush = new SolidColorBrush(Color.FromRgb(0xC2, 0xE8, 0xF4));
            this.TextArea.SelectionForeground = Brushes.Black;
            // The border uses the selection's own brush at width 1, so it adds no visible outline.
            this.TextArea.SelectionBorder = new System.Windows.Media.Pen(this.TextArea.SelectionBrush, 1);

            this.TextArea.Caret.CaretBrush = new SolidColorBrush(Color.FromRgb(0, 0xBA, 0xFF));
            this.TextArea.Caret.CaretWidth = 2;
            this.FontSize = 14;
            this.Options.TopOffset = 0;
            this.Options.AllowScrollBelowDocument = false;
        }
    }
}
