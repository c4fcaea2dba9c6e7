using System.Collections.Generic;
using System.Runtime.Serialization;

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

        /// <summary>
        /// OwnerTheme is not serialized, so items read from JSON get it back here.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            foreach (ThemeItem item in Definitions) {
                item.OwnerTheme = this;
            }
        }
    }
}
