/*
 * Colors Markdown through AvalonEdit's highlighting colorizer for a given definition, applying
 * each highlighting color through the base implementation.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using System;
using System.Linq;

namespace talnelor
{
  internal class MarkdownHighlightingColorizer : HighlightingColorizer
  {
    /// <summary>
    /// There is no setup of its own; the definition is handed to the base colorizer.
    /// </summary>
    public MarkdownHighlightingColorizer(IHighlightingDefinition definition) : base(definition)
    {
    }

    protected override void ApplyColorToElement(VisualLineElement element, HighlightingColor color)
    {
      base.ApplyColorToElement(element, color);

      var overridenItems = new[] { "link", "image", "footnote" };

      overridenItems.Contains(color.Name?.ToLower());
    }
  }
}
