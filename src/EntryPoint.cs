namespace talnelor
{
    // Transitional: the entry point while App.cs is not yet in the build; deleted when it comes in.
    static class EntryPoint
    {
        [System.STAThread]
        static void Main() { }
    }
}
