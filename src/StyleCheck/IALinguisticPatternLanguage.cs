/*
 * Pattern languages and pattern categories; None and Cliches are the zero defaults.
 */
namespace talnelor.StyleCheck
{
    public enum IALinguisticPatternLanguage
    {
        None = 0,
        English,
        French,
        German,
        User
    }

    public enum IALinguisticPatternCategory
    {
        Cliches = 0,
        Fillers,
        Redundancies,
        Custom
    }
}
