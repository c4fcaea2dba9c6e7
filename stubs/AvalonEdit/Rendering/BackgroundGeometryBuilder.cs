// Stand-in for AvalonEdit's BackgroundGeometryBuilder, written for this build from the calls in
// src/ (not the library's code). Rectangles come from the drawn text of the TextView's lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>Collects rectangles of text and makes one geometry of them.</summary>
    public sealed class BackgroundGeometryBuilder
    {
        readonly List<Rect> rectangles = new List<Rect>();

        public bool AlignToWholePixels { get; set; }

        public bool ExtendToFullWidthAtLineEnd { get; set; }

        public void AddRectangle(TextView textView, Rect rectangle)
        {
            if (AlignToWholePixels)
                rectangle = new Rect(Math.Round(rectangle.X), Math.Round(rectangle.Y), Math.Round(rectangle.Width), Math.Round(rectangle.Height));
            rectangles.Add(rectangle);
        }

        public void AddSegment(TextView textView, ISegment segment)
        {
            foreach (Rect rect in GetRectsForSegment(textView, segment, ExtendToFullWidthAtLineEnd))
                AddRectangle(textView, rect);
        }

        /// <summary>The geometry of all rectangles added, or null when there are none.</summary>
        public Geometry CreateGeometry()
        {
            if (rectangles.Count == 0)
                return null;
            var group = new GeometryGroup { FillRule = FillRule.Nonzero };
            foreach (Rect rect in rectangles)
                group.Children.Add(new RectangleGeometry(rect));
            return group;
        }

        /// <summary>One rectangle per row of each visual line that the segment covers, in view coordinates.</summary>
        public static IEnumerable<Rect> GetRectsForSegment(TextView textView, ISegment segment, bool extendToFullWidthAtLineEnd = false)
        {
            var result = new List<Rect>();
            if (textView.Document == null || segment == null)
                return result;
            int start = segment.Offset, end = segment.EndOffset;
            foreach (VisualLine line in textView.VisualLines) {
                int lineEnd = line.LastDocumentLine.EndOffset;
                if (lineEnd < start || line.StartOffset > end)
                    continue;
                foreach (Rect rect in line.GetRects(Math.Max(start, line.StartOffset) - line.StartOffset, Math.Min(end, lineEnd) - line.StartOffset)) {
                    double right = end > lineEnd && extendToFullWidthAtLineEnd ? Math.Max(textView.ActualWidth, rect.Left) : rect.Right;
                    result.Add(new Rect(rect.Left, line.VisualTop - textView.ScrollOffset.Y + rect.Top, right - rect.Left, rect.Height));
                }
            }
            return result;
        }

        /// <summary>One rectangle per row of the columns startVC..endVC of a visual line, in view coordinates.</summary>
        public static IEnumerable<Rect> GetRectsFromVisualSegment(TextView textView, VisualLine line, int startVC, int endVC)
        {
            return line.GetRects(startVC, endVC).Select(rect => new Rect(rect.Left, line.VisualTop - textView.ScrollOffset.Y + rect.Top, rect.Width, rect.Height));
        }
    }
}
