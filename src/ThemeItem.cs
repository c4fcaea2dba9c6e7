using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace talnelor
{
    /// <summary>
    /// One style rule of a theme. The Safe getters fall back to the theme's "Default" rule, then to
    /// a fixed value, and need OwnerTheme set.
    /// </summary>
    public class ThemeItem : INotifyPropertyChanged
    {
        string targetStyleElement;
        /// <summary>
        /// Not serialized, so an item built by the parameterless constructor must get OwnerTheme
        /// assigned before any Safe getter runs.
        /// </summary>
        [JsonIgnore]
        public Theme OwnerTheme
        {
            get { return ownerTheme; }
            set { ownerTheme = value; }
        }

        public string TargetStyleElement
        {
            get { return targetStyleElement; }
            set { targetStyleElement = value; }
        }

        [JsonIgnore]
        public bool IsFullProperty
        {
            // Substring test: "Background" and any name containing "ground" count as not full.
            // Needs TargetStyleElement set.
            get { return !targetStyleElement.Contains("ground"); }
        }

        Theme ownerTheme;

        string fontName;
        public string FontName
        {
            get { return fontName; }
            set { Set(ref fontName, value,nameof(FontName)); }
        }
        int fontSize;
        public int FontSize
        {
            get { return fontSize; }
            set { Set(ref fontSize, value,nameof(FontSize)); }
        }

        [JsonIgnore]
        public int SafeFontSize
        {
            get {

                // Zero or negative counts as unset. Example: FontSize 0 with Default at 12 gives
                // 12; with Default also 0 gives 15.
                if (fontSize > 0)
                    return fontSize;

                else
                {
                    //if this is a particular definition but it has a 0 or null font size
                    //grab the size from the default definition
                    foreach (var def in OwnerTheme.Definitions)
                    {
                        // Case-sensitive match; a "Default" rule without a positive size is
                        // skipped and the search goes on, so the first usable duplicate wins.
                        if (def.TargetStyleElement == "Default")
                        {
                            if (def.FontSize > 0)
                            {
                                return def.FontSize;
                            }
                        }
                    }
                    //if we never found the default def, return 15
                    return 15;
                }

                }

        }

        [JsonIgnore]
        public string SafeFontName
        {
            get
            {

                // An empty name counts as unset, the same as null.
                if (!string.IsNullOrEmpty(fontName))
                    return fontName;
                else
                {
                    //if this is a particular definition but it has a null font name
                    //grab name from the default definition
                    foreach (var def in OwnerTheme.Definitions)
                    {
                        if (def.TargetStyleElement == "Default")
                        {
                            if (!string.IsNullOrEmpty(def.FontName))
                            {
                                return def.FontName;
                            }
                        }
                    }
                    //if we never found the default definition, return Consolas
                    return "Consolas";
                }

                }

        }

        bool bold;
        [JsonIgnore]
        public System.Windows.FontWeight IsBold
        {
            get
            {
                if (bold)
                    return FontWeights.Bold;
                else
                    return FontWeights.Normal;
            }
        }

        bool underline;
        bool italic;
        [JsonIgnore]
        public System.Windows.FontStyle IsItalic
        {
            get
            {
                if (italic)
                    return FontStyles.Italic;
                else
                    return FontStyles.Normal;
            }
        }
        public bool Bold
        {
            get { return bold; }
            set { Set(ref bold, value, nameof(Bold)); }
        }

        public bool Underline
        {
            get { return underline; }
            // Assigned directly, so no PropertyChanged is raised for Underline.
            set { underline = value; }
        }

        public bool Italic
        {
            get { return italic; }
            set { Set(ref italic,value, nameof(Italic)); }
        }

        string backColor;
        /// <summary>
        /// The value is a hex color code like #66FF3333 - that is AARRGGBB
        /// So for example it may be #00FF0000 to idicate invisible background
        /// </summary>
        public string BackColor
        {
            get { return backColor; }
            set { Set(ref backColor, value,nameof(BackColor)); }
        }

        string foreColor;
        /// <summary>
        /// The value is a hex color code like #66FF3333 - that is AARRGGBB
        /// </summary>
        public string ForeColor
        {
            get { return foreColor; }
            set { Set(ref foreColor, value,nameof(ForeColor)); }
        }

        [JsonIgnore]
        public string SafeForeColor
        {
            get
            {
                // Checked before the stored value, so a target ending in "ground" never returns
                // its own ForeColor. "#00000000" has alpha 00, so it is fully transparent.
                if (targetStyleElement.EndsWith("ground"))
                    //background color values have all black forecolors, always
                    return "#00000000";

                if (!string.IsNullOrEmpty(foreColor))
                    return foreColor;
                else
                {
                    //if this is a particular definition but it has a null forecolor
                    //grab color from the default definition
                    foreach (var def in OwnerTheme.Definitions)
                    {
                        if (def.TargetStyleElement=="Default")
                        {
                            if (!string.IsNullOrEmpty(def.ForeColor))
                            {
                                return def.ForeColor;
                            }
                        }
                    }
                    //if we never found the default definition, return black
                    return "#FF000000";
                }
            }
        }

        [JsonIgnore]
        public string SafeBackColor
        {
            get
            {
                // No target check here, unlike SafeForeColor: every rule, background or not, falls
                // back to the Default BackColor.
                if (!string.IsNullOrEmpty(backColor))
                    return backColor;
                else
                {
                    //if this is a particular definition but it has a null backcolor
                    //grab color from the default definition
                    foreach (var def in OwnerTheme.Definitions)
                    {
                        if (def.TargetStyleElement == "Default")
                        {
                            if (!string.IsNullOrEmpty(def.BackColor))
                            {
                                return def.BackColor;
                            }
                        }
                    }
                    //if we never found the default definition, return transparent
                    return "#00000000";
                }
            }
        }

        public ThemeItem(Theme _theme)
        {
            ownerTheme = _theme;
        }

        /// <summary>
        /// Newtonsoft.Json calls this when deserializing; TargetStyleElement then comes from the
        /// JSON and OwnerTheme stays null until assigned.
        /// </summary>
        public ThemeItem()
        {
        }

        public ThemeItem(string _target ,Theme _theme)
        {
            targetStyleElement = _target;
            ownerTheme = _theme;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void Set<T>(ref T property, T value, string propertyName)
        {
            // An equal value skips the assignment and every event, derived names included.
            if (EqualityComparer<T>.Default.Equals(property, value))
                return;

            property = value;

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

                // Each stored property also raises its derived name so bindings to IsBold,
                // IsItalic and the Safe getters refresh. Other items that fall back to this one
                // are not notified.
                if (propertyName == "Bold")
                    PropertyChanged(this, new PropertyChangedEventArgs("IsBold"));
                if (propertyName == "Italic")
                    PropertyChanged(this, new PropertyChangedEventArgs("IsItalic"));
                if (propertyName == "ForeColor")
                    PropertyChanged(this, new PropertyChangedEventArgs("SafeForeColor"));
                if (propertyName == "BackColor")
                    PropertyChanged(this, new PropertyChangedEventArgs("SafeBackColor"));
                if (propertyName == "FontSize")
                    PropertyChanged(this, new PropertyChangedEventArgs("SafeFontSize"));
                if (propertyName == "FontName")
                    PropertyChanged(this, new PropertyChangedEventArgs("SafeFontName"));

            }

        }
    }
}
