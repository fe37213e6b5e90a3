// Stand-in for the WPFLocalizeExtension library (not served by NuGet here): the markup extension
// that gives the localized value of a key. Only the members this program uses.
using System;
using System.Windows;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    /// <summary>
    /// Looks Key up through LocalizeDictionary.Instance for its current culture. When it gives a
    /// value to a dependency property, it sets the property again whenever the dictionary's values
    /// change, until disposed.
    /// </summary>
    public class LocExtension : MarkupExtension, IDisposable
    {
        private WeakReference _target;
        private DependencyProperty _targetProperty;

        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        /// <summary>
        /// The value of Key in the current culture as text; false (and null) when there is none.
        /// </summary>
        public bool ResolveLocalizedValue(out string resolvedValue)
        {
            return Resolve(null, out resolvedValue);
        }

        /// <summary>
        /// The localized text, or the key itself when there is none.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var pvt = serviceProvider == null ? null : serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            var target = pvt == null ? null : pvt.TargetObject as DependencyObject;
            var property = pvt == null ? null : pvt.TargetProperty as DependencyProperty;

            if (target != null && property != null && _target == null)
            {
                _target = new WeakReference(target);
                _targetProperty = property;
                LocalizeDictionary.Instance.DictionaryChanged += Dictionary_Changed;
            }

            string value;
            return Resolve(target, out value) ? value : Key;
        }

        public void Dispose()
        {
            if (_target != null)
            {
                LocalizeDictionary.Instance.DictionaryChanged -= Dictionary_Changed;
                _target = null;
                _targetProperty = null;
            }
        }

        private bool Resolve(DependencyObject target, out string resolvedValue)
        {
            resolvedValue = null;
            if (string.IsNullOrEmpty(Key)) return false;

            var dict = LocalizeDictionary.Instance;
            object value = dict.GetLocalizedObject(Key, target, dict.Culture);
            if (value == null) return false;

            resolvedValue = value as string ?? value.ToString();
            return true;
        }

        private void Dictionary_Changed(object sender, EventArgs e)
        {
            var target = _target == null ? null : _target.Target as DependencyObject;
            if (target == null)
            {
                // The element is gone: stop listening.
                Dispose();
                return;
            }

            string value;
            if (!Resolve(target, out value)) value = Key;

            var property = _targetProperty;
            if (target.CheckAccess())
                target.SetValue(property, value);
            else
                target.Dispatcher.BeginInvoke(new Action(() => target.SetValue(property, value)));
        }
    }
}
