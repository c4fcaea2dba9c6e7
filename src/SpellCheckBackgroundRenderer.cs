/*
 * Draws a red zigzag under every segment in ErrorSegments; the caller fills and clears that list.
 * A segment that wraps or spans lines yields several rectangles, and each gets its own zigzag
 * along its bottom edge.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace talnelor
{
    /// <summary>
    /// Draws a red wavy line under each spelling error.
    /// </summary>
    internal sealed class SpellCheckBackgroundRenderer : IBackgroundRenderer
    {
        private readonly List<TextSegment> errorSegments = new List<TextSegment>();

        public List<TextSegment> ErrorSegments
        {
            get { return errorSegments; }
        }

        public KnownLayer Layer
        {
            get { return KnownLayer.Selection; }
        }

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            var pen = new Pen(Brushes.Red, 1);
            // The pen and each geometry are frozen because they never change after creation, which
            // lets WPF render them without tracking changes.
            pen.Freeze();
            foreach (TextSegment segment in errorSegments)
            {
                foreach (Rect rect in BackgroundGeometryBuilder.GetRectsForSegment(textView, segment, false))
                {
                    var geometry = new StreamGeometry();
                    using (StreamGeometryContext context = geometry.Open())
                    {
                        context.BeginFigure(rect.BottomLeft, false, false);
                        bool up = true;
                        // Steps right 2 units at a time, alternating between 2 above the bottom
                        // and the bottom itself. For a rect from 10 to 16 it draws to (12,
                        // bottom-2), (14, bottom) and (16, bottom-2). When the width is odd, the
                        // last point falls 1 short of the right edge.
                        for (double x = rect.Left + 2; x <= rect.Right; x += 2)
                        {
                            context.LineTo(new Point(x, up ? rect.Bottom - 2 : rect.Bottom), true, false);
                            up = !up;
                        }
                    }
                    geometry.Freeze();
                    drawingContext.DrawGeometry(null, pen, geometry);
                }
            }
        }
    }
}
