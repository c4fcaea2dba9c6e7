namespace talnelor.StyleCheck
{
    public enum StyleCheckLanguage
    {
        None = 0,
        English,
        French,
        German
    }

    public enum StyleCheckCategory
    {
        Cliches = 0,
        Fillers,
        Redundancies,
        Custom
    }
}
