// Stand-in for AvalonEdit's highlighting definitions, written for this build from the calls in
// src/ (not the library's code). A definition holds its named colours; the colourizer applies no
// rules (plain rendering).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>A syntax highlighting: its name and its named colours.</summary>
    public interface IHighlightingDefinition
    {
        IEnumerable<HighlightingColor> NamedHighlightingColors { get; }
    }

    /// <summary>Finds highlighting definitions by name.</summary>
    public interface IHighlightingDefinitionReferenceResolver
    {
    }

    sealed class HighlightingDefinition : IHighlightingDefinition
    {
        readonly List<HighlightingColor> colors;

        public HighlightingDefinition(List<HighlightingColor> colors)
        {
            this.colors = colors;
        }

        public IEnumerable<HighlightingColor> NamedHighlightingColors
        {
            get { return colors; }
        }
    }

    /// <summary>A named text style; null members leave the text as it is.</summary>
    public class HighlightingColor
    {
        public string Name { get; set; }
        public HighlightingBrush Foreground { get; set; }
        public HighlightingBrush Background { get; set; }
        public HighlightingBrush Border { get; set; }
        public FontFamily FontFamily { get; set; }
        public int? FontSize { get; set; }

        public override string ToString()
        {
            return "[HighlightingColor " + Name + "]";
        }
    }

    /// <summary>A brush of a highlighting colour.</summary>
    public abstract class HighlightingBrush
    {
        public abstract Brush GetBrush(ITextRunConstructionContext context);
    }

    /// <summary>A brush of one fixed colour; ToString gives the colour, e.g. "#FFCCCCCC".</summary>
    public sealed class SimpleHighlightingBrush : HighlightingBrush
    {
        readonly SolidColorBrush brush;

        public SimpleHighlightingBrush(Color color) : this(new SolidColorBrush(color))
        {
        }

        public SimpleHighlightingBrush(SolidColorBrush brush)
        {
            brush.Freeze();
            this.brush = brush;
        }

        public override Brush GetBrush(ITextRunConstructionContext context)
        {
            return brush;
        }

        public override string ToString()
        {
            return brush.ToString();
        }
    }

    /// <summary>The registered highlighting definitions, by name and by file extension.</summary>
    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        static readonly HighlightingManager instance = new HighlightingManager();
        readonly Dictionary<string, IHighlightingDefinition> byExtension = new Dictionary<string, IHighlightingDefinition>(StringComparer.OrdinalIgnoreCase);

        public static HighlightingManager Instance
        {
            get { return instance; }
        }

        /// <summary>Registers a definition; a later one for the same name or extension replaces the earlier.</summary>
        public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
        {
            if (highlighting == null)
                throw new ArgumentNullException("highlighting");
            lock (this) {
                if (extensions != null) {
                    foreach (string extension in extensions)
                        byExtension[extension] = highlighting;
                }
            }
        }

        public IHighlightingDefinition GetDefinitionByExtension(string extension)
        {
            lock (this) {
                IHighlightingDefinition definition;
                return byExtension.TryGetValue(extension, out definition) ? definition : null;
            }
        }
    }

    /// <summary>
    /// The line transformer of a highlighting definition. The stand-in has no highlighting
    /// engine: ColorizeLine finds no spans, so ApplyColorToElement is not reached.
    /// </summary>
    public class HighlightingColorizer : DocumentColorizingTransformer
    {
        public HighlightingColorizer(IHighlightingDefinition definition)
        {
            if (definition == null)
                throw new ArgumentNullException("definition");
        }

        protected override void ColorizeLine(DocumentLine line)
        {
        }

        /// <summary>Gives element the colour's brushes and font.</summary>
        protected virtual void ApplyColorToElement(VisualLineElement element, HighlightingColor color)
        {
            if (color.Foreground != null)
                element.TextRunProperties.SetForegroundBrush(color.Foreground.GetBrush(CurrentContext));
            if (color.Background != null)
                element.BackgroundBrush = color.Background.GetBrush(CurrentContext);
            if (color.FontFamily != null)
                element.TextRunProperties.SetTypeface(new Typeface(color.FontFamily, element.TextRunProperties.Typeface.Style, element.TextRunProperties.Typeface.Weight, element.TextRunProperties.Typeface.Stretch));
            if (color.FontSize != null)
                element.TextRunProperties.SetFontRenderingEmSize(color.FontSize.Value);
        }
    }
}
