using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace talnelor
{
    /// <summary>
    /// Turns horizontal two-finger swipes on a touchpad (horizontal wheel messages) into four
    /// events: the side of the window where the swipe happens, then its direction.
    /// </summary>
    public class SwipeGestureManager
    {
        private const int WM_MOUSEHWHEEL = 0x020E;
        private const int SwipeThreshold = 240;

        public event EventHandler LeftSwipeLeft;
        public event EventHandler LeftSwipeRight;
        public event EventHandler RightSwipeLeft;
        public event EventHandler RightSwipeRight;

        private Window window;
        private int accumulatedDelta;

        public void setup(Window window)
        {
            this.window = window;
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(window).Handle);
            source?.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_MOUSEHWHEEL)
            {
                // The high word of wParam holds the signed delta; positive scrolls to the right.
                accumulatedDelta += (short)((wParam.ToInt64() >> 16) & 0xFFFF);
                if (Math.Abs(accumulatedDelta) >= SwipeThreshold)
                {
                    // Content scrolling to the right means the fingers move to the left.
                    OnSwipe(accumulatedDelta > 0, Mouse.GetPosition(window).X < window.ActualWidth / 2);
                    accumulatedDelta = 0;
                }
            }
            return IntPtr.Zero;
        }

        private void OnSwipe(bool toTheLeft, bool onTheLeftSide)
        {
            EventHandler handler = onTheLeftSide ? (toTheLeft ? LeftSwipeLeft : LeftSwipeRight) : (toTheLeft ? RightSwipeLeft : RightSwipeRight);
            handler?.Invoke(this, EventArgs.Empty);
        }
    }
}
