/*
 * Checks that a bound value parses as a URI whose file name ends in an extension listed by
 * FileExtensionProvider, compared case-insensitively. The file name is the last segment of an
 * absolute URI, or the whole original string of a relative one. When IsEnableUriWithoutFileName is
 * set, a URI with no dotted file name also passes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace ZennoLix.Sign.Utility.DataValidator
{
	public class FileExtensionValidator : BaseValidator
	{
		public FileExtensionProvider FileExtensionProvider { get; set; }

		/// <summary>
		/// 是否允許URI及其檔名。亦即若URI不含檔名則判為通過
		/// </summary>
		public bool IsEnableUriWithoutFileName { get; set; }

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{

			Uri uri;
			if (Uri.TryCreate(value.ToString(), UriKind.RelativeOrAbsolute, out uri))
			{
				string filename = Path.GetFileName(uri.IsAbsoluteUri ? uri.Segments.LastOrDefault() : uri.OriginalString);
				if (IsEnableUriWithoutFileName)
				{
					if (String.IsNullOrEmpty(filename) ||
						filename.Last() == '/' ||
						!filename.Contains("."))
					{
						return new ValidationResult(true, null); // OK
					}
				}

				string ext = Path.GetExtension(filename);
				// Path.GetExtension returns an empty string when there is no dot, so a name like
				// "readme" is rejected here; "a/b.PNG" yields "PNG", which matches "png".
				if (ext.StartsWith("."))
				{
					ext = ext.Substring(1);
					if (FileExtensionProvider.FileExtensions.Any(e => e.Equals(ext, StringComparison.InvariantCultureIgnoreCase)))
					{
						return new ValidationResult(true, null); // OK
					}
				}
			}
			return new ValidationResult(false, this.ErrorMessage); // NG
		}
	}
}
