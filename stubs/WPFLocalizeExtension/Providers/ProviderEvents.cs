// Stand-in for the WPFLocalizeExtension library (not served by NuGet here): the events a
// localization provider raises and their arguments. Only the members this program uses.
using System;
using System.Windows;

namespace WPFLocalizeExtension.Providers
{
    public delegate void ProviderChangedEventHandler(object sender, ProviderChangedEventArgs args);

    public delegate void ProviderErrorEventHandler(object sender, ProviderErrorEventArgs args);

    public delegate void ValueChangedEventHandler(object sender, ValueChangedEventArgs args);

    /// <summary>
    /// The provider's values changed; Object is the one target concerned, or null for all.
    /// </summary>
    public class ProviderChangedEventArgs : EventArgs
    {
        public DependencyObject Object { get; }

        public ProviderChangedEventArgs(DependencyObject obj)
        {
            Object = obj;
        }
    }

    /// <summary>
    /// A lookup of Key for Object failed; Message says why.
    /// </summary>
    public class ProviderErrorEventArgs : EventArgs
    {
        public DependencyObject Object { get; }
        public string Key { get; }
        public string Message { get; }

        public ProviderErrorEventArgs(DependencyObject obj, string key, string message)
        {
            Object = obj;
            Key = key;
            Message = message;
        }
    }

    /// <summary>
    /// The value of Key changed to Value.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public string Key { get; }
        public object Value { get; }

        public ValueChangedEventArgs(string key, object value)
        {
            Key = key;
            Value = value;
        }
    }
}
