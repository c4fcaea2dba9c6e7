namespace talnelor
{
    /// <summary>
    /// Whether the preview is shown beside the editor. None and NoPreview name the same value.
    /// </summary>
    public enum PreviewMode
    {
        None = 0,
        NoPreview = None,
        SidePreview
    }
}
