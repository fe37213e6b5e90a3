/*
 * Value converters for page bindings that turn bools, numbers and sizes into visibility, labels
 * and text. None of them keeps state, so each exposes one shared Instance that every binding can
 * use. The display-only converters return Binding.DoNothing from ConvertBack, so an update from
 * the target never writes back to the source.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SignExpress.UI.Page
{
    /// <summary>
    /// true → Visible, anything else → Collapsed.
    /// </summary>
    public class SwitchVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// One shared object is enough because Convert and ConvertBack read only their arguments.
        /// </summary>
        public static readonly SwitchVisibilityConverter Instance = new SwitchVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true gives Visible; false, null and any non-bool, such as the string
            // "True", give Collapsed.
            return (value is bool && (bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Visible converts back to true; Hidden, Collapsed and any non-Visibility value give
            // false.
            return value is Visibility && (Visibility)value == Visibility.Visible;
        }
    }

    /// <summary>
    /// The reverse of SwitchVisibilityConverter: true → Collapsed, anything else → Visible.
    /// </summary>
    public class SwitchReserseVisibilityConverter : IValueConverter
    {
        public static readonly SwitchReserseVisibilityConverter Instance = new SwitchReserseVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same test as SwitchVisibilityConverter with the results swapped, so null or a
            // non-bool value shows the element.
            return (value is bool && (bool)value) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden and Collapsed both convert back to true; only Visible gives false.
            return value is Visibility && (Visibility)value != Visibility.Visible;
        }
    }

    /// <summary>
    /// A load progress (0-100) as a label, e.g. 42 → "42 %".
    /// </summary>
    public class SwitchLabelConverter : IValueConverter
    {
        public static readonly SwitchLabelConverter Instance = new SwitchLabelConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            // Any non-null value is formatted with the binding's culture and is not limited to
            // 0-100, so 150 shows as "150 %" and a double 42.5 under a comma-decimal culture as
            // "42,5 %".
            return string.Format(culture, "{0} %", value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// A template count as a label, e.g. 12 → "12 templates".
    /// </summary>
    public class SwitchNumerousConverter : IValueConverter
    {
        public static readonly SwitchNumerousConverter Instance = new SwitchNumerousConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed int is counted; a long, a string or null gives an empty label.
            if (!(value is int))
            {
                return string.Empty;
            }
            int count = (int)value;
            // The plural is chosen only for exactly 1: 1 → "1 template", 0 → "0 templates", -1 →
            // "-1 templates".
            return string.Format(culture, "{0} {1}", count, count == 1 ? "template" : "templates");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// A layout size as "width x height", e.g. 1920 x 1080.
    /// </summary>
    public class ResolutionFormatConverter : IValueConverter
    {
        public static readonly ResolutionFormatConverter Instance = new ResolutionFormatConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both size types are accepted; System.Drawing.Size has int fields, while the WPF Size
            // has doubles that format with the culture's decimal separator, e.g. 1920.5 x 1080.
            if (value is System.Drawing.Size)
            {
                var size = (System.Drawing.Size)value;
                return string.Format(culture, "{0} x {1}", size.Width, size.Height);
            }
            if (value is System.Windows.Size)
            {
                var size = (System.Windows.Size)value;
                return string.Format(culture, "{0} x {1}", size.Width, size.Height);
            }
            // Any other value falls back to its ToString, and null to an empty string.
            return value == null ? string.Empty : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    /// <summary>
    /// Negates a bool, e.g. to disable a button while something runs.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public static readonly InverseBooleanConverter Instance = new InverseBooleanConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-bool value, including null, counts as false and so converts to true.
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack negates the same way, so a two-way binding round-trips a bool unchanged.
            return !(value is bool && (bool)value);
        }
    }
}
