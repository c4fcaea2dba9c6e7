using System.Collections.Generic;

namespace talnelor
{
    /// <summary>
    /// A named set of style rules (ThemeItem), one per highlighting colour of the editor.
    /// </summary>
    public class Theme
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List<ThemeItem> Definitions { get; set; } = new List<ThemeItem>();
    }
}
