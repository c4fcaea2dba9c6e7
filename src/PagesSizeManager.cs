/*
 * Keeps the page sizes offered for PDF output and derives the page, header and footer areas from
 * the user's chosen size. Template header and footer heights are in the same units as PixelsHeight
 * and are turned back into size units with the inverse formula. Each getter clones the shared
 * entry before changing its height, so AvailableSizes itself stays unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;

namespace talnelor {
    internal class PageSize : ICloneable {
        public object Clone() {
            // A shallow copy is enough because every member is a string or an int.
            return MemberwiseClone();
        }

        public string Name { get; set; }
        public int Width { get; set; }

        public int PixelsWidth {
            get {
                // Width is in 1/10000 units, e.g. A4 210000 gives 21, times 72 / 2.55957 gives 590.
                return (int)((Width / 10000d) * 72 / 2.55957);
            }
        }
        public int PixelsHeight {
            get {
                // 72 units per inch
                return (int)((Height / 10000d) * 72 / 2.55957);
            }
        }
        public int Height { get; set; }
    }

    internal static class PagesSizeManager {
        static PagesSizeManager() {
            AvailableSizes = new List<PageSize>();

            AvailableSizes.Add(new PageSize() { Name = "A4", Width = 210000, Height = 297000 });
            AvailableSizes.Add(new PageSize() { Name = "Letter", Width = 215900, Height = 279400 });
        }

        /// <summary>
        /// Example: A4 height 297000 with a header of 72 subtracts (int)(72/72*2.55957*10000) =
        /// 25595, leaving 271405; a footer of 72 then leaves 245810.
        /// </summary>
        public static PageSize AdjustedContentPageSize() {
            PageSize pageSize = (PageSize)GetPageSizeFromUserSettings().Clone();
            var template = App.TemplatesManager.CurrentTemplate;
            if (template != null) {
                pageSize.Height = pageSize.Height - (int)(template.HeaderHeight / 72d * 2.55957 * 10000);
                pageSize.Height = pageSize.Height - (int)(template.FooterHeight / 72d * 2.55957 * 10000);
            }
            return pageSize;
        }
        /// <summary>
        /// Height becomes the header band alone while width stays the page width; with no template
        /// the full page size is returned.
        /// </summary>
        public static PageSize HeaderPageSize() {
            PageSize pageSize = (PageSize)GetPageSizeFromUserSettings().Clone();
            var template = App.TemplatesManager.CurrentTemplate;

            if (template != null) {
                pageSize.Height = (int)((template.HeaderHeight / 72d) * 2.55957 * 10000);
            }
            return pageSize;
        }
        public static PageSize FooterPageSize() {
            PageSize pageSize = (PageSize)GetPageSizeFromUserSettings().Clone();
            var template = App.TemplatesManager.CurrentTemplate;

            if (template != null) {
                pageSize.Height = (int)((template.FooterHeight / 72d) * 2.55957 * 10000);
            }
            return pageSize;
        }
        public static PageSize GetPageSizeFromUserSettings() {
            return GetPageSizeFromName(App.UserSettings.PdfPageSize);
        }

        /// <summary>
        /// The name comparison is exact and case-sensitive; null or unknown names reach the
        /// fallback below.
        /// </summary>
        public static PageSize GetPageSizeFromName(string pageSizeName) {
            foreach (PageSize pageSize in AvailableSizes) {
                if (pageSize.Name == pageSizeName) {
                    return pageSize;
                }
            }

            // use A4 as default
            return AvailableSizes[0];
        }

        public static List<PageSize> AvailableSizes { get; }
    }
}
