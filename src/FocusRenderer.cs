/*
 * Dims everything in an AvalonEdit text view except the sentence or paragraph around a stored
 * document offset. The constructor registers the renderer with the view. Setting Offset or
 * FocusLevel invalidates the caret layer, which makes the view call Draw. Draw gets the focus
 * bounds from sentenceStart and sentenceEnd, clamps them to the visible lines and to any
 * selection, and fills the area above and below the bounds with BackgroundBrush.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;
using MahApps.Metro.Controls;
using Markdig.Syntax;

namespace talnelor
{
	/// <summary>
	/// Class used to handle the focus mode background color
	/// </summary>
	internal sealed class FocusRenderer : IBackgroundRenderer
	{
		/// <summary>
		/// The document offset that the focus region is built around. The Offset setter redraws
		/// only when the value actually changes.
		/// </summary>
		private int offset;
		private TextView textView;
		private TextArea textArea;
		private FocusModeLevel focusLevel;


		private ImageBrush backGroundBrush { get; set; }
		public int Offset
		{
			get { return offset; }
			set
			{
				if (offset != value)
				{
					offset = value;
					textView.InvalidateLayer(this.Layer);
				}
			}
		}

		public FocusModeLevel FocusLevel
		{
			get => focusLevel;
			set
			{
				// Unlike Offset, this setter invalidates even when the same level is assigned
				// again.
				focusLevel = value;
				textView.InvalidateLayer(this.Layer);
			}
		}

		public void Invalidate()
		{
			textView.InvalidateLayer(this.Layer);
		}

		public KnownLayer Layer
		{
			get
			{
				// Draw the layer above selection
				return KnownLayer.Caret;
			}
		}

		public Brush BackgroundBrush { get; set; }

		public Pen BorderPen { get; set; }

		public FocusRenderer(TextView textView, TextArea area)
		{
			if (textView == null)
				throw new ArgumentNullException("textView");

			if (area == null)
				throw new ArgumentNullException("textArea");

			this.textView = textView;
			this.textArea = area;
			// After this registration the view calls Draw on every render of the caret layer, so
			// callers only need to update Offset or FocusLevel.
			this.textView.BackgroundRenderers.Add(this);
			offset = 0;
		}

		private bool isSentenceSeparatorChar(char c)
		{
			if (c == '.' || c == '?' || c == '!' || c == '。')
				return true;
			return false;
		}
		private bool isEndOfDocLine(int off)
		{
			if (this.textView.Document.GetLineByOffset(off).EndOffset == off)
				return true;
			return false;
		}
		/// <summary>
		/// Looks one character back, at off-1, so a caret just past a line's last character still
		/// resolves to that line. In Sentence mode it scans backward for a separator followed by a
		/// space and returns the space's index. For a line "Hi. Yo" at offset 0 with off=6, the
		/// scan finds '.' at 2 with a space at 3 and returns 3.
		/// </summary>
		private int sentenceStart(int off)
		{
			int offlook = off - 1;
			if (offlook < 0)
				offlook = 0;
			DocumentLine line = this.textView.Document.GetLineByOffset(offlook);
			if (line == null)
			{
				return 0;
			}

			int lineStart = line.Offset;

			//EOF
			if (offlook >= this.textView.Document.TextLength)
			{
				return lineStart;
			}

			//Block out whole paragraph
			if (focusLevel == FocusModeLevel.Paragraph)
			{
				return lineStart;
			}

			//Sentence Base
			if (focusLevel == FocusModeLevel.Sentence)
			{
				// The check i < offlook keeps GetCharAt(i+1) from reading past the caret position.
				for (int i = offlook; i >= lineStart; i--)
				{
					if (isSentenceSeparatorChar(this.textView.Document.GetCharAt(i))
						&& i < offlook && this.textView.Document.GetCharAt(i+1) == ' ')
					{
						return i+1; //No space, no rounded corner
					}
				}
			}

			//Return lineStart if no sentece is shown; to get Paragraph Mode
			return lineStart;
		}
		/// <summary>
		/// Scans forward from off for a separator followed by a space and returns the space's
		/// index. For "Hi. Yo. Ok" with off=4 it returns 7. The check i &lt; lineEnd-1 keeps i+1
		/// inside the line.
		/// </summary>
		private int sentenceEnd(int off)
		{
            DocumentLine line= this.textView.Document.GetLineByOffset(off);
			if (line==null)
			{
				return 0;
			}

			int lineEnd = line.EndOffset;

			//EOF
			if (off >= this.textView.Document.TextLength - 1)
			{
				return lineEnd;
			}

			//Block out whole paragraph
			if (focusLevel == FocusModeLevel.Paragraph)
			{
				return lineEnd;
			}

			//Sentence Base
			if (focusLevel == FocusModeLevel.Sentence)
			{
				for (int i = off; i < lineEnd; i++)
				{
					if (isSentenceSeparatorChar(this.textView.Document.GetCharAt(i))
						&& i < lineEnd-1 && this.textView.Document.GetCharAt(i+1) == ' ')
					{
						return i+1; //No space always, no rounded corner always
					}
				}
			}

			//Return lineEnd if no sentece is shown; to change to Paragraph Mode
			return lineEnd;
		}

		private Rect aligneRect(Rect r)
		{
			r.Offset(0.5,0.5);
			return r;
		}
		public void Draw(TextView textView, DrawingContext drawingContext)
		{
			// Any exception thrown while building the mask is swallowed, so that frame draws no
			// dimming at all.
			try
			{
				if (this.FocusLevel == FocusModeLevel.None)
				{
					return;
				}

				if (this.textView == null)
				{
					return;
				}

				if (this.textView.VisualLines == null)
				{
					return;
				}

				if (this.textView.VisualLines.Count == 0)
				{
					return;
				}

				ICSharpCode.AvalonEdit.Document.TextSegment textSegmentUpper = new ICSharpCode.AvalonEdit.Document.TextSegment();
				ICSharpCode.AvalonEdit.Document.TextSegment textSegmentBottom = new ICSharpCode.AvalonEdit.Document.TextSegment();

                BackgroundGeometryBuilder builder= new BackgroundGeometryBuilder();
				builder.AlignToWholePixels = true;
				builder.ExtendToFullWidthAtLineEnd = true;

				//Assume by default the full doc is shown in Doc; edgecase not handled
				Int32 highOffset = this.textView.VisualLines[this.textView.VisualLines.Count - 1].LastDocumentLine.EndOffset;
				Int32 lowOffset = this.textView.VisualLines[0].FirstDocumentLine.Offset;

				//Any selection found?
				if (!this.textArea.Selection.IsEmpty)
				{
					highOffset = this.textArea.Selection.Segments.First().StartOffset;
					lowOffset = this.textArea.Selection.Segments.Last().EndOffset;
				}

				//Get the higher sentence bounds
				textSegmentUpper.StartOffset = this.textView.VisualLines[0].FirstDocumentLine.Offset;
				// The Max keeps the segment from ending before it starts when the focus begins
				// above the viewport.
				textSegmentUpper.EndOffset = Math.Max(Math.Min(sentenceStart(offset), highOffset), textSegmentUpper.StartOffset);

				//Get the lower sentence bounds
				textSegmentBottom.StartOffset = Math.Max(sentenceEnd(offset), lowOffset);
				textSegmentBottom.EndOffset = Math.Max(this.textView.VisualLines[this.textView.VisualLines.Count - 1].LastDocumentLine.EndOffset,textSegmentBottom.StartOffset);


				Rect screenRect;

				//Background masking
				if (BackgroundGeometryBuilder.GetRectsForSegment(textView, textSegmentUpper, false).Any())
				{
					//Cover Above
					screenRect = BackgroundGeometryBuilder.GetRectsForSegment(textView, textSegmentUpper, false).Last();
					// The last rectangle of the upper segment is the line where the focus starts.
					// The first added rectangle covers everything above that line. The second
					// covers the text on that line up to the sentence start.
					builder.AddRectangle(textView,new Rect(0d,-1d,
						Math.Max(textView.ActualWidth,0d),
						Math.Round(Math.Max(screenRect.Top, 0d))));

					//Shape under sentence start if any
					builder.AddRectangle(textView,new Rect(0d,
						Math.Round(screenRect.Top),
						Math.Max(screenRect.Right - 1d, 0d),
						Math.Round(Math.Max(screenRect.Height, 0d))));
				}
				
				//Bottom mask
				if (BackgroundGeometryBuilder.GetRectsForSegment(textView, textSegmentBottom, false).Any())
				{
					//Cover Below
					screenRect = BackgroundGeometryBuilder.GetRectsForSegment(textView, textSegmentBottom, false).First();
					// The first rectangle of the lower segment is the line where the focus ends.
					// The first added rectangle covers from 2 px below that line to the view's
					// bottom. The second covers the rest of that line after the sentence end.
					builder.AddRectangle(textView,new Rect(0d,Math.Round(screenRect.Bottom + 2d),
						Math.Max(textView.ActualWidth,0d),
						Math.Max(textView.ActualHeight- screenRect.Bottom + 1d,0d)));

					//Shape under sentence end if any
					builder.AddRectangle(textView,new Rect(screenRect.Left+(isEndOfDocLine(offset)?2:0),
						screenRect.Top,
						Math.Max(textView.ActualWidth - screenRect.Left,0d),
						Math.Max(screenRect.Height,0d)));
				}

				//Render
				Geometry geometry = builder.CreateGeometry();
				// CreateGeometry yields null when no rectangle was added, for example when neither
				// segment is visible.
				if (geometry != null)
				{
					//Draw Layer is used
					drawingContext.DrawGeometry(this.BackgroundBrush, null, geometry);
				}
			}
			catch (System.Exception)
			{
			}
		}
	}
}
