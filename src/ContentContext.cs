namespace talnelor
{
    /// <summary>
    /// The editor's layout for the window width, from narrow to wide; the layout tries them in
    /// this order.
    /// </summary>
    public enum ContentContext
    {
        Compact,
        Regular,
        Wide
    }
}
