namespace talnelor
{
    /// <summary>
    /// Full: the main editor with all its features; Simple: a plain text view (the backup preview).
    /// </summary>
    public enum EditorMode
    {
        Full,
        Simple
    }
}
