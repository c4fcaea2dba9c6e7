// Stand-in for AvalonEdit's XSHD loader, written for this build from the calls in src/ (not the
// library's code). It reads the definition's name and its named colours (name, foreground,
// background, border, fontFamily, fontSize); the rules are not read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>Loads highlighting definitions from XSHD files.</summary>
    public static class HighlightingLoader
    {
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            XDocument xml = XDocument.Load(reader);
            XElement root = xml.Root;
            var colors = new List<HighlightingColor>();
            foreach (XElement element in root.Descendants().Where(e => e.Name.LocalName == "Color")) {
                var color = new HighlightingColor { Name = (string)element.Attribute("name") };
                color.Foreground = Brush((string)element.Attribute("foreground"));
                color.Background = Brush((string)element.Attribute("background"));
                color.Border = Brush((string)element.Attribute("border"));
                string fontFamily = (string)element.Attribute("fontFamily");
                if (!string.IsNullOrEmpty(fontFamily))
                    color.FontFamily = new FontFamily(fontFamily);
                string fontSize = (string)element.Attribute("fontSize");
                if (!string.IsNullOrEmpty(fontSize))
                    color.FontSize = int.Parse(fontSize, CultureInfo.InvariantCulture);
                if (color.Name != null && !colors.Any(c => c.Name == color.Name))
                    colors.Add(color);
            }
            return new HighlightingDefinition(colors);
        }

        static HighlightingBrush Brush(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            return new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString(value));
        }
    }
}
