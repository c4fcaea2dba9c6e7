using System;

namespace talnelor
{
    /// <summary>
    /// Bound into the preview page as "boundAsync": scrollhelpers.js calls scrollChanged() when the
    /// page scrolls.
    /// </summary>
    public class PreviewWebKitProxy
    {
        public event EventHandler OnScrollChanged;

        public void ScrollChanged()
        {
            OnScrollChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
