/*
 * Converts a numeric binding value to one of three configurable booleans, depending on whether it
 * is below, equal to or above Threshold.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace ZennoLix.Sign.Utility.ValueConverter {
	public class IntegerBooleanConverter : IValueConverter {
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture ) {
			// Null gives false whatever the settings. A value that Convert.ToInt32 rejects gives
			// EqualToThreshold.
			if ( value == null ) return false;
			try {
				int v = System.Convert.ToInt32( value );
				if ( v < Threshold ) return SmallThanThreshold;
				else if ( v == Threshold ) return EqualToThreshold;
				else return LargeThanThreshold;
			} catch ( Exception ) {
				return EqualToThreshold;
			}
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture ) { throw new NotImplementedException(); }

		/// <summary>
		/// DefaultValue only informs designers and serializers. The properties still start at 0 and
		/// false, so LargeThanThreshold stays false until it is set.
		/// </summary>
		[DefaultValue( 0 )]
		public int Threshold { private get; set; }
		[DefaultValue( false )]
		public bool SmallThanThreshold { private get; set; }
		[DefaultValue( true )]
		public bool LargeThanThreshold { private get; set; }
		[DefaultValue( false )]
		public bool EqualToThreshold { private get; set; }
	}
}
