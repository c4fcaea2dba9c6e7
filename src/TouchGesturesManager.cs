/*
 * Reports a horizontal touch swipe as one of four events, chosen by the half of the window where
 * the touch went down and by the swipe's direction. Touch-down records the start point; touch-up
 * measures the movement from it, then clears it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace talnelor
{
    /// <summary>
    /// Turns horizontal one-finger swipes on a touch screen into four events: the side of the
    /// window where the swipe starts, then its direction.
    /// </summary>
    public class TouchGesturesManager
    {
        private const double SwipeDistance = 100;

        public event EventHandler LeftSwipeLeft;
        public event EventHandler LeftSwipeRight;
        public event EventHandler RightSwipeLeft;
        public event EventHandler RightSwipeRight;

        private readonly Window window;
        private Point? start;

        public TouchGesturesManager(Window window)
        {
            this.window = window;
            window.PreviewTouchDown += (s, e) => start = e.GetTouchPoint(window).Position;
            window.PreviewTouchUp += Window_PreviewTouchUp;
        }

        private void Window_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (start == null) { return; }
            Point from = start.Value;
            Point to = e.GetTouchPoint(window).Position;
            start = null;

            double dx = to.X - from.X;
            // Needs at least 100 units across, and no more vertical than horizontal movement: from
            // (50,10) to (180,60) gives dx 130 and dy 50, so a rightward swipe.
            if (Math.Abs(dx) < SwipeDistance || Math.Abs(dx) < Math.Abs(to.Y - from.Y)) { return; }

            bool onTheLeftSide = from.X < window.ActualWidth / 2;
            EventHandler handler = onTheLeftSide ? (dx < 0 ? LeftSwipeLeft : LeftSwipeRight) : (dx < 0 ? RightSwipeLeft : RightSwipeRight);
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
