/*
 * Maps a boolean binding value to one of two configured values of type T and back. The subclasses
 * fix the pair, either to invert a boolean or to make an element visible when the value is false.
 * Convert treats anything that is not a true bool, including null, as false. ConvertBack returns
 * true only when the value is a T equal to TrueConvertTo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;

namespace ZennoLix.Sign.Utility.ValueConverter {
	public class BooleanConverter<T> : IValueConverter
	{
		public BooleanConverter(T trueValue, T falseValue)
		{
			this.TrueConvertTo = trueValue;
			this.FalseConvertTo = falseValue;
		}

		public T TrueConvertTo { get; set; }
		public T FalseConvertTo { get; set; }


		public virtual object Convert(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			return value is bool && (bool)value ? this.TrueConvertTo : this.FalseConvertTo;
		}

		public virtual object ConvertBack(object value, Type targetType,
			object parameter, System.Globalization.CultureInfo culture)
		{
			return value is T && EqualityComparer<T>.Default.Equals((T)value, this.TrueConvertTo);
		}
	}

	public sealed class BooleanToInvertBooleanConverter : BooleanConverter<bool>
	{
		public BooleanToInvertBooleanConverter() : base(false, true) { }
	}

	public sealed class BooleanToVisibilityInvertConverter : BooleanConverter<Visibility>
	{
		public BooleanToVisibilityInvertConverter()
			: base(Visibility.Collapsed, Visibility.Visible)
		{ }
	}
}
