namespace talnelor
{
    /// <summary>
    /// A "major.minor..." version string; a missing or unreadable major part counts as 0.
    /// </summary>
    public class IAVersion
    {
        public int Major { get; }

        public IAVersion(string version)
        {
            int major;
            int.TryParse((version ?? "").Split('.')[0], out major);
            Major = major;
        }
    }
}
