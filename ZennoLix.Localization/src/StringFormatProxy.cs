/*
 * Formats a bound value with a format string for XAML: when StringFormat or Value changes, Result
 * is recomputed with string.Format so that a binding on Result can show the formatted text.
 */
using System.Windows;

namespace ZennoLix.Localization
{
    public class StringFormatProxy : FrameworkElement
    {
        public string StringFormat
        {
            get { return (string)GetValue(StringFormatProperty); }
            set { SetValue(StringFormatProperty, value); }
        }

        public static readonly DependencyProperty StringFormatProperty =
         DependencyProperty.Register("StringFormat", typeof(string), typeof(StringFormatProxy), new PropertyMetadata("{0}", DataChanged));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(object), typeof(StringFormatProxy), new PropertyMetadata("{0}", DataChanged));

        /// <summary>
        /// Example: StringFormat "{0} items" with Value 3 gives Result "3 items". Both properties
        /// default to "{0}" and the callback runs only on a change, so Result stays null until one
        /// of them is set. A null StringFormat leaves the last Result in place.
        /// </summary>
        private static void DataChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            StringFormatProxy proxy = sender as StringFormatProxy;

            if (proxy != null && proxy.StringFormat != null)
            {
                proxy.Result = string.Format(proxy.StringFormat, proxy.Value);
            }
        }

        public string Result
        {
            get { return (string)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }

        public static readonly DependencyProperty ResultProperty =
            DependencyProperty.Register("Result", typeof(string), typeof(StringFormatProxy), new PropertyMetadata(null));
    }
}
