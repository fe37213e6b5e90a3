/*
 * Multi-value converter that turns values[0] into a WPF image at the width given by values[1].
 * values[0] may be an IDynamicImage or a GDI Bitmap; for a bitmap, a width of zero or NaN falls
 * back to the bitmap's own width.
 */
using ZennoLix.Sign.Utility;

using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ZennoLix.Sign.Utility.ValueConverter {
	public class GDIImageWPFImageConverter : IMultiValueConverter {
		public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture ) {
			try {
				double width = 0;
				if ( values.Length > 1 ) {
					if ( values[0] == null ) throw new Exception( "No bitmap image applied" );
					// values[1] must be a boxed double. Any other type throws
					// InvalidCastException, and that case, like every other exception, yields an
					// empty BitmapImage.
					if ( ( double )values[1] != 0 && !double.IsNaN( ( double )values[1] ) ) width = ( double )values[1];
				}
				// With a single value, width stays 0 and is passed to CreateImage as is.
				if ( values[0] is IDynamicImage ) return ((IDynamicImage)values[0]).CreateImage( ( int )width );
				else {
					Bitmap image = values[0] as Bitmap;
					if ( 0 == width && image!=null ) width = image.Width;
					return CommonAPIs.BitmapToBitmapSource( image, ( int )width );
				}
			} catch ( NullReferenceException ) {
				return new BitmapImage();
			} catch ( InvalidCastException ) {
				return new BitmapImage();
			} catch ( Exception ) {
				return new BitmapImage();
			}
		}

		public object[] ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture ) { throw new NotImplementedException(); }
	}
}
