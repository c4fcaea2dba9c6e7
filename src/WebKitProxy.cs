using System;

namespace talnelor
{
    /// <summary>
    /// Bound into the export page as "boundAsync": the export script calls imagesLoaded() once
    /// every image of the document has loaded.
    /// </summary>
    public class WebKitProxy
    {
        public event EventHandler OnImagesLoaded;

        public void ImagesLoaded()
        {
            OnImagesLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
