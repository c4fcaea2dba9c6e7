namespace talnelor
{
    /// <summary>
    /// The kind of list a selection is turned into or out of.
    /// </summary>
    public enum ListMode
    {
        Unordered,
        Ordered,
        Task
    }
}
