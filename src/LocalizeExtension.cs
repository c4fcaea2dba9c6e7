/*
 * A XAML markup extension that puts in place of its key the text TranslationProvider.Translate
 * returns for it.
 */
using System;
using System.Windows.Markup;

namespace talnelor
{
    class LocalizeExtension : MarkupExtension
    {
        private readonly string _key;
        public LocalizeExtension(string key)
        {
            _key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return TranslationProvider.Translate(_key);

        }
    }
}
