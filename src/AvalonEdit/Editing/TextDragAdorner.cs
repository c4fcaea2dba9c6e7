/*
 * Shows a preview of the text area's current selection beside the pointer during drag and drop.
 * The constructor copies the selected text into a size-capped, wrapping TextBox, which is the
 * adorner's single visual child. Measure and arrange pass straight through to that child. Callers
 * move the preview with UpdatePosition, which stores an offset and asks the adorner layer to
 * update so that WPF reads GetDesiredTransform again, and take it away with Destroy.
 */
#region Using directives

using System;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace talnelor.AvalonEdit.Editing {
    /// <summary>
    /// The adorner used for drag'n'drop operations.
    /// </summary>
    public class TextDragAdorner : Adorner {
        /// <summary>
        /// Layer that shows the adorner; UpdatePosition refreshes it and Destroy removes the
        /// adorner from it.
        /// </summary>
        AdornerLayer _adornerLayer;
        /// <summary>
        /// Position last given to UpdatePosition, applied only in GetDesiredTransform.
        /// </summary>
        double _leftOffset, _topOffset;
        TextBox _child;
        public TextDragAdorner(object data, UIElement adornedElement, AdornerLayer adornerLayer, ICSharpCode.AvalonEdit.Editing.TextArea textArea) : base(adornedElement) {
            _adornerLayer = adornerLayer;
            _child = new TextBox();
            _child.Text = textArea.Selection.GetText();
            _child.FontSize = 13;
            _child.MaxWidth = 250;
            _child.MaxHeight = 150;
            _child.TextWrapping = TextWrapping.WrapWithOverflow;
            // An empty selection gives a fully transparent child, so nothing shows while layout
            // still runs; otherwise the text is 75% opaque.
            if(_child.Text == "") {
                _child.Opacity = 0;
            } else {
                _child.Opacity = 0.75;
            }
            Uri url = new Uri("pack://application:,,,/");
            FontFamily font = new FontFamily(url, "./resources/#briroLio Duo 20");
            _child.FontFamily = font;
            AddVisualChild(_child);
        }

        protected override int VisualChildrenCount {
            get {
                return 1;
            }
        }

        protected override Visual GetVisualChild(int index) {
            if (index != 0)
                throw new ArgumentOutOfRangeException();
            return _child;
        }


        /// <summary>
        /// The adorned content.
        /// </summary>
        public Control Child {
            get {
                return _child;
            }
            set {
                if (_child != null) {
                    RemoveVisualChild(_child);
                }
                // Because of the cast, only a TextBox or null is accepted; any other Control
                // throws InvalidCastException.
                _child = (TextBox)value;
                if (_child != null) {
                    AddVisualChild(_child);
                }
            }
        }

        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint) {
            _child.Measure(constraint);
            return _child.DesiredSize;
        }

        protected override System.Windows.Size ArrangeOverride(System.Windows.Size finalSize) {
            // The child sits at the adorner's own origin; where the adorner appears is set only by
            // GetDesiredTransform.
            _child.Arrange(new Rect(new Point(0, 0), finalSize));
            return new Size(_child.ActualWidth, _child.ActualHeight);
        }


        #region Dragging support
        /// <summary>
        /// Updates the position of the drag adorner.
        /// </summary>
        public void UpdatePosition(double left, double top) {
            _leftOffset = left;
            _topOffset = top;
            
            if (_adornerLayer != null) {
                try {
                    _adornerLayer.Update();
                } catch (Exception ) {
                }
            }
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform) {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // Applied after the base transform, this shift puts the preview 20 units right of and
            // 2 units below the stored point, so UpdatePosition(100, 50) draws it at (120, 52).
            result.Children.Add(new TranslateTransform(_leftOffset + 20, _topOffset +2));
            return result;
        }

        public void Destroy() {
            _adornerLayer.Remove(this);
        }
        #endregion
    }
}
