/*
 * Lets XAML give a translation key as a markup extension and passes it on to
 * WPFLocalizeExtension's LocExtension.
 */
using WPFLocalizeExtension.Extensions;
using System;
using System.Windows.Markup;

namespace ZennoLix.Localization
{
    public class TranslateExtension : MarkupExtension
    {
        private string _key;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A new LocExtension is created on each use and resolves the key through the shared
            // dictionary's default provider.
            return new LocExtension(Key).ProvideValue(serviceProvider);
        }

        public TranslateExtension(string key)
        {
            _key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get => _key; set => _key = value; }
    }
}
