/*
 * Static helpers for media probing, image loading, rotation and shrinking across WPF and GDI+,
 * network and text checks, page-range text, zip and directory copying, launching files and a few
 * environment lookups. Most helpers stand alone. A few share pieces: the static FFProbe serves
 * GetVideoResolution, _get_shell_property_value feeds GetTransform and GetImageResolution, and
 * ShrinkImage with _create_BitmapSource builds BitmapToBitmapSource. Failures are mostly caught
 * and turned into false, null, empty strings or empty images instead of being thrown.
 * AvailableFileLength builds on AvailableExportPathLength, which reads the current presentation
 * from EditInfoManager and paths from ResourcePool.
 */
using WinForms = System.Windows.Forms;
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Net.Sockets;
using System.Windows.Media.Imaging;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.WindowsAPICodePack.Shell;
using System.Security.AccessControl;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;

namespace ZennoLix.Sign.Utility
{
	public static class CommonAPIs
	{
		/// <summary>
		/// Path-length budget of 250 that AvailableFileLength subtracts from.
		/// </summary>
		const int WINDOWS_MAX_PATH = 250;

		/// <summary>
		/// Frees the HBITMAP made by Bitmap.GetHbitmap in _create_BitmapSource; without it every
		/// conversion would keep a GDI handle alive.
		/// </summary>
		[DllImport("gdi32.dll")]
		static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Takes the size from the first stream whose codec type is "video". It returns true with
        /// 0x0 when there is no such stream, and false with an empty Size on any exception.
        /// video_path must be a string that Uri accepts as absolute, because LocalPath is what gets
        /// probed.
        /// </summary>
        public static bool GetVideoResolution(string video_path, ref Size videoSize)
        {
            videoSize = new Size();
            int width = 0, height = 0;
            try
            {
                var ffInfo = _ffProbe.GetMediaInfo(new Uri(video_path).LocalPath);
                foreach (var streamInfo in ffInfo.Streams)
                {
                    if (streamInfo.CodecType=="video")
                    {
                        width = streamInfo.Width;
                        height = streamInfo.Height;
                        break;
                    }
                }
                videoSize.Width = width;
                videoSize.Height = height;
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

		/// <summary>
		/// Scans linearly and inserts before the first element that compares &gt;= item, so a
		/// sorted list stays sorted and an item goes before its equals. Example: inserting 3 into
		/// [1,3,5] stops at index 1, giving [1,3,3,5]. A null comparer falls back to
		/// Comparer&lt;T&gt;.Default.
		/// </summary>
		public static void AddSorted<T>(this IList<T> list, T item, IComparer<T> comparer = null)
		{
			if (comparer == null)
				comparer = Comparer<T>.Default;

			int i = 0;

			for (;i < list.Count; i++)
			{
			   if (comparer.Compare(list[i],item) >= 0)
				  break;
			}

			list.Insert(i, item);
		}

		/// <summary>
		/// Checks the GUID's default lowercase "D" text with a cheap prefix test, then a regex that
		/// also fixes the third and fourth groups; \w admits the hex digits. Returns true only when
		/// both tests pass.
		/// </summary>
		public static bool IsGenericDevice(Guid playerID)
		{
			string g = playerID.ToString();

			if (!g.StartsWith("00000002"))
				return false;

			string pattern = @"^00000002-[\w]{4}-4000-8000-[\w]{12}$";

			bool isMatch = Regex.Match(g, pattern).Success;

			if (!isMatch)
				return false;

			return true;
		}

		/// <summary>
		/// Returns the first IPv4 address in the order DNS lists the host's addresses, or null when
		/// there is none. DNS exceptions propagate to the caller.
		/// </summary>
		public static string GetLocalIPAddress()
		{
			var host = Dns.GetHostEntry(Dns.GetHostName());

			foreach (var ip in host.AddressList)
			{
				if (ip.AddressFamily == AddressFamily.InterNetwork)
				{
					return ip.ToString();
				}
			}

			return null;
		}

		/// <summary>
		/// Sends a HEAD request, so no body is downloaded; any response that does not throw counts
		/// as Exist. A WebException whose message contains "404" gives NotExist, and any other
		/// gives Unknown with the message. The url must be http or https, because other schemes
		/// make the HttpWebRequest cast throw out of this method.
		/// </summary>
		public static RemoteFileExistType IsRemoteFileExist(string url, out string errorMessage)
		{
			errorMessage = null;

			HttpWebResponse hwr = null;
			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
			req.Method = "HEAD";

			try
			{
				hwr = (HttpWebResponse)req.GetResponse();
			}
			catch (WebException wex)
			{
				errorMessage = wex.Message;

				if (errorMessage.Contains("404"))
					return RemoteFileExistType.NotExist;

				return RemoteFileExistType.Unknown;
			}
			finally
			{
				// On the exception paths hwr is still null, so only a successful response is
				// closed here.
				if (hwr != null) hwr.Close();
			}

			return RemoteFileExistType.Exist;
		}

		/// <summary>
		/// Loads the whole file (OnLoad, so the file is not held open), optionally decoded to
		/// DecodeWidth, then rotates it by the shell's photo Orientation property. Values 3, 6 and
		/// 8 become 180, 90 and 270 degrees; every other value returns the bitmap as loaded. A
		/// missing property yields "", Convert.ToInt32 throws, the catch runs and orientation stays
		/// 1.
		/// </summary>
		public static ImageSource GetTransform(Uri filepath, int DecodeWidth = 0)
		{
			BitmapImage bi = new BitmapImage();
			bi.BeginInit();
			bi.UriSource = filepath;
			bi.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
			bi.CacheOption = BitmapCacheOption.OnLoad;
			// Setting only DecodePixelWidth keeps the aspect ratio; 0 means full size.
			if (DecodeWidth != 0)
			{
				bi.DecodePixelWidth = DecodeWidth;
			}
			bi.EndInit();

			// Freezing makes the bitmap usable from other threads and lets the frozen
			// TransformedBitmap wrap it.
			bi.Freeze();

			int orientation = 1;
			using (var shellFile = ShellFile.FromFilePath(filepath.LocalPath))
			{
				if (shellFile != null && shellFile.Properties != null)
				{
					string s = _get_shell_property_value(
									shellFile.Properties.GetProperty(SystemProperties.System.Photo.Orientation));

					try
					{
						orientation = Convert.ToInt32(s);
					}
					catch (Exception)
					{
					}
				}
			}

			if (orientation == 1)
				return bi;

			int angle = 0;

			switch (orientation)
			{
				case 3:
					angle = 180;
					break;
				case 6:
					angle = 90;
					break;
				case 8:
					angle = 270;
					break;
				default:
					{
						return bi;
					}
			}

			TransformedBitmap tb = new TransformedBitmap();
			tb.BeginInit();
			tb.Source = bi;
			RotateTransform transform = new RotateTransform(angle);
			tb.Transform = transform;
			tb.EndInit();

			tb.Freeze();
			return tb;
		}

		/// <summary>
		/// Same load as GetTransform but without orientation handling. Only file URIs are frozen;
		/// other URIs are returned unfrozen and stay bound to the calling thread.
		/// </summary>
		public static BitmapImage GetBitmapImage(this Uri filepath, int sizes = 0)
		{
			BitmapImage bi = new BitmapImage();
			bi.BeginInit();
			bi.UriSource = filepath;
			bi.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
			bi.CacheOption = BitmapCacheOption.OnLoad;
			if (sizes != 0)
			{
				bi.DecodePixelWidth = sizes;
			}
			bi.EndInit();

			if (filepath.IsFile)
				bi.Freeze();

			return bi;
		}

		/// <summary>
		/// Reads width and height from shell image properties instead of decoding pixels. Returns
		/// false with Size.Empty when the file is missing, and false when the properties are
		/// unavailable or either value fails to convert. On that failure Width may already hold a
		/// value.
		/// </summary>
		public static bool GetImageResolution(Uri fileUri, out Size szImage)
		{
			if (!File.Exists(fileUri.LocalPath))
			{
				szImage = Size.Empty;
				return false;
			}

			szImage = new Size();

			using (var shellFile = ShellFile.FromFilePath(fileUri.LocalPath))
			{
				if (shellFile == null || shellFile.Properties == null)
				{
					return false;
				}

				try
				{
					szImage.Width = Convert.ToInt32(
										_get_shell_property_value(
											shellFile.Properties.GetProperty(SystemProperties.System.Image.HorizontalSize)));

					szImage.Height = Convert.ToInt32(
										_get_shell_property_value(
											shellFile.Properties.GetProperty(SystemProperties.System.Image.VerticalSize)));
				}
				catch (Exception)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Copies the whole file into a MemoryStream so the file handle closes when the using block
		/// ends. GDI+ needs the source stream for the image's lifetime, so ms is left open. Only
		/// FileNotFoundException and IOException map to null; bad image data or access errors
		/// propagate.
		/// </summary>
		public static System.Drawing.Image GetImage(Uri filepath)
		{
			try
			{
				using (FileStream fs = new FileStream(filepath.LocalPath, FileMode.Open, FileAccess.Read))
				{
					byte[] bytes = new byte[fs.Length];
					fs.Read(bytes, 0, (int)fs.Length);
					MemoryStream ms = new MemoryStream();
					ms.Write(bytes, 0, (int)fs.Length);
					ms.Position = 0;
					return System.Drawing.Image.FromStream(ms);
				}
			}
			catch (System.IO.FileNotFoundException)
			{
				return null;
			}
			catch (System.IO.IOException)
			{
				return null;
			}
		}
        /// <summary>
        /// Lets _create_BitmapSource be passed to Dispatcher.Invoke with the bitmap as its
        /// argument.
        /// </summary>
        private delegate BitmapSource CreateBitmapSourceCallback(Bitmap bitmap);
        /// <summary>
        /// Converts through an HBITMAP; the finally block deletes the handle even when the
        /// conversion throws.
        /// </summary>
        private static BitmapSource _create_BitmapSource(Bitmap bitmap)
        {
            IntPtr hBitmap = bitmap.GetHbitmap();
            BitmapSource bitmapSource = null;
            try
            {
                bitmapSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
            return bitmapSource;
        }
		/// <summary>
		/// The target width is DecodeWidth, or the bitmap's own width when it is 0, and the height
		/// follows the aspect ratio. Example: 1000x500 with DecodeWidth 200 gives
		/// ShrinkImage(bitmap, 200, 100) and a 200x100 result. Off the application's UI thread the
		/// conversion runs through its Dispatcher. Any exception, including a null bitmap, yields
		/// an empty BitmapImage.
		/// </summary>
		public static BitmapSource BitmapToBitmapSource(Bitmap bitmap, int DecodeWidth = 0)
		{
            try
            {
                double width = DecodeWidth != 0 ? DecodeWidth : bitmap.Width;
                // ShrinkImage always returns a new image, so the using disposes that copy and
                // never the caller's bitmap.
                using (Bitmap newBitmap = ShrinkImage(bitmap, (int)width, (int)(width * bitmap.Height / bitmap.Width)) as Bitmap)
                {
                    if (InvokeRequired)
                    {
                        return (BitmapSource)System.Windows.Application.Current.Dispatcher.Invoke(new CreateBitmapSourceCallback(_create_BitmapSource), newBitmap);
                    }
                    else
                    {
                        return _create_BitmapSource(newBitmap);               
                    }
                }
            }
            catch (System.NullReferenceException)
            {
                return new BitmapImage();
            }
            catch (Exception ex)
            {
				var msg = ex.Message;
                return new BitmapImage();
			}
        }
        /// <summary>
        /// CurrentDispatcher creates a dispatcher for a thread that has none, so any non-UI thread
        /// compares unequal. A null Application.Current throws here, and BitmapToBitmapSource
        /// catches it.
        /// </summary>
        private static bool InvokeRequired
        {
            get
            {
                return System.Windows.Threading.Dispatcher.CurrentDispatcher != System.Windows.Application.Current.Dispatcher;
            }
        }
        /// <summary>
        /// Re-encodes as JPEG, which is lossy and drops alpha, then decodes it with GDI+. It copies
        /// the result into a second Bitmap so the result does not depend on the MemoryStream
        /// disposed at the end of the using block.
        /// </summary>
        public static bool ConvertBitmapImageToImage(out Image img, BitmapImage bmp)
        {
            img = null;
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    var encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bmp));
                    encoder.Save(ms);

                    Bitmap temp = new Bitmap(ms);
                    img = new Bitmap(temp);
                }
            }
            catch (Exception)
            {
                img = null;
            }
            return img != null;
        }

		/// <summary>
		/// Scales the longer side down to its limit with integer math and never enlarges. Width is
		/// compared with minWidth only when the image is wider than tall; otherwise, including
		/// squares, height is compared with minHeight. Example: 1600x900 with minWidth 800 gives
		/// height 800*900/1600 = 450, so 800x450. Null input returns null, and the caller owns the
		/// returned image.
		/// </summary>
		public static Image ShrinkImage(Image img_input, int minWidth, int minHeight)
		{
			if (img_input == null)
				return null;

			Image img = (Image)img_input.Clone();

			Size szOld = img.Size;
			if (szOld.Width > szOld.Height)
			{
				if (szOld.Width > minWidth)
				{
					szOld.Height = minWidth * szOld.Height / szOld.Width;
					szOld.Width = minWidth;
				}
			}
			else
			{
				if (szOld.Height > minHeight)
				{
					szOld.Width = minHeight * szOld.Width / szOld.Height;
					szOld.Height = minHeight;
				}
			}

			// Redraws only when a dimension changed; otherwise the clone is returned.
			if (szOld != img.Size)
			{
				Bitmap newBitmap = new Bitmap(szOld.Width, szOld.Height);

				using (Graphics g = Graphics.FromImage(newBitmap))
				{
					g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
					g.DrawImage(
						img,
						new Rectangle(new Point(0, 0), szOld),
						new Rectangle(new Point(0, 0), img.Size),
						GraphicsUnit.Pixel
					);
				}
				img = newBitmap;
			}
			return img;
		}

		/// <summary>
		/// Parsing uses the current culture, so decimal and group separators depend on the user's
		/// locale.
		/// </summary>
		public static bool isNumeric(string val, System.Globalization.NumberStyles NumberStyle)
		{
			Double result;
			return Double.TryParse(val, NumberStyle,
				System.Globalization.CultureInfo.CurrentCulture, out result);
		}

		/// <summary>
		/// Checks only the last path segment for a space, an apostrophe or a plus. A null filename
		/// throws, because GetFileName returns null.
		/// </summary>
		public static bool isFilenameValid(string filename)
		{
			var name = Path.GetFileName(filename);
			if (name.Contains(" ") || name.Contains("'") || name.Contains("+"))
				return false;

			return true;
		}

		/// <summary>
		/// The regex is unanchored and only requires a dotted-quad shape somewhere in the text,
		/// with groups up to 999. IPAddress.TryParse must then accept the whole string.
		/// </summary>
		public static bool isIPAddressValid(string address)
		{
            if (!Regex.IsMatch(address, @"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b"))
                return false;

            IPAddress ip;
            return IPAddress.TryParse(address, out ip);
		}

		public static string GetIPDomain(string ip)
		{
			if (!isIPAddressValid(ip))
				return string.Empty;

			IPAddress enIp;
			if (!IPAddress.TryParse(ip, out enIp))
				return string.Empty;

			return ip.Substring(0, ip.LastIndexOf('.'));
		}

		/// <summary>
		/// Rejects invalid path characters and the characters that are reserved in file names; an
		/// empty string passes.
		/// </summary>
		public static bool isNameValidToPath(string name)
		{
			// Check for invalid characters in path
			char[] invalidPathChars = Path.GetInvalidPathChars();
			if (name.IndexOfAny(invalidPathChars) != -1)
			{
				return false;
			}

			char[] invalidNameChars = new char[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };
			if (name.IndexOfAny(invalidNameChars) != -1)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Deduplicates and sorts, then collapses runs of consecutive values. Example:
		/// [5,1,2,3,3,7,8] becomes [1,2,3,5,7,8] and then "1-3, 5, 7-8". An empty list gives "",
		/// and one value gives that value alone.
		/// </summary>
		public static string ConvertToRangeExpansion(this List<int> integers)
		{
			var unique_integers = integers.Distinct().ToList();
			unique_integers.Sort();

			List<string> pages = new List<string>();

			if (unique_integers.Count == 0)
			{
				return string.Empty;
			}


			if (1 == unique_integers.Count)
			{
				return unique_integers[0].ToString();
			}


			int start = unique_integers[0];
			int end = unique_integers[0];

			// start..end is the current run of consecutive values that has not yet been written to
			// pages.
			for (int i = 1; i < unique_integers.Count; i++)
			{
				int cur = unique_integers[i];
				if ((cur == (end + 1)))
				{
					end = cur; // cur page is continuous page.
					if (i != (unique_integers.Count - 1)) // handle last element
					{
						continue;
					}
				}

				// cur page is non-continuous page.
				if (start != end) // range page
				{
					pages.Add(string.Format("{0}-{1}", start, end));
				}
				else // single page
				{
					pages.Add(start.ToString());
				}

				// For the last element, a consecutive value has already been folded into end and
				// written; a non-consecutive one is written here on its own. Example: [1,2,5]
				// writes "1-2", then "5".
				if (i != (unique_integers.Count - 1))
				{
					start = cur; // Reset for next round of processing
					end = cur; // Reset for next round of processing
				}
				else
				{
					// handle last element
					if (end != cur)
					{
						pages.Add(cur.ToString());
					}
				}
			}
			return string.Join(", ", pages);
		}

		/// <summary>
		/// Inverse of ConvertToRangeExpansion: "1-3, 5" gives [1,2,3,5]. Each comma part, with
		/// spaces removed, must be exactly "n" or "a-b" with a &lt;= b; "3-1", "5-" or "01-3" fail
		/// the exact-text checks. failed starts true and turns false at the first bad part, after
		/// which the whole list is cleared. Duplicates are kept, "" yields an empty list, and
		/// numbers beyond int range throw.
		/// </summary>
		public static List<int> ParseRangeExpansion(string rangeString)
		{
			bool failed = true;
			List<int> values = new List<int>();
			Regex single_pattern = new Regex(@"(-?\d+)");
			Regex range_pattern = new Regex(@"(?<first>-?\d+)-(?<second>-?\d+)");

			string[] parts = rangeString.Split(',');
			foreach (var p in parts)
			{
				var range_str = p.Replace(" ", string.Empty);

				if (range_pattern.IsMatch(range_str))
				{
					var range_match = range_pattern.Match(range_str, 0);
					var start = Convert.ToInt32(range_match.Groups["first"].Value);
					var end = Convert.ToInt32(range_match.Groups["second"].Value);

					if (start <= end)
					{
						var range_str2 = string.Format("{0}-{1}", start, end);
						if (range_str2 == range_str)
						{
							// Range takes a count, so end - start + 1 includes both ends.
							values.AddRange(Enumerable.Range(start, end - start + 1).Select(v => Convert.ToInt32(v)));
							continue; // match success
						}
					}
				}
				else
				{
					if (single_pattern.IsMatch(range_str))
					{
						var match = single_pattern.Match(range_str, 0);
						if (match.Groups[0].Success &&
							match.Value == range_str)
						{
							values.Add(Convert.ToInt32(match.Value));
							continue;  // match success
						}
					}
				}
				failed = false; // match fail
				break;
			}

			if (!failed)
			{
				values.Clear();
			}

			return values;
		}


		/// <summary>
		/// Starts a local file or directory with its shell association, or passes an absolute
		/// non-file URI as text. A null URI or a missing local path returns silently, and launch
		/// errors are swallowed.
		/// </summary>
		public static void OpenByWindowsProgram(Uri uri, string arguments = null)
		{
			if (uri == null)
				return;

			string file_path = uri.IsFile ? uri.LocalPath : (uri.IsAbsoluteUri ? uri.AbsoluteUri : String.Empty);
			if (String.IsNullOrEmpty(file_path))
				return;

			if (uri.IsFile && !File.Exists(file_path) && !Directory.Exists(file_path))
			{
				return;
			}

			try
			{
				if (arguments == null)
				{
					System.Diagnostics.Process.Start(file_path);
				}
				else
				{
					System.Diagnostics.Process.Start(file_path, arguments);
				}
			}
			catch
			{
				// do nothing
			}
		}
        
		/// <summary>
		/// 250, minus the larger of the two extra lengths, minus the export path length. Example:
		/// an extra length of 20 and a path of 100 leave 130. The result can go negative.
		/// </summary>
		public static int AvailableFileLength
		{
			get
			{
				int ADDITINAL_LENGTH = Math.Max(
					ResourcePool.GetInstance().AdditinalLength,
					ZennoLix.Sign.Translator.Item.PowerPointTranslateHelper.ADDITINAL_LENGTH
					);

				return WINDOWS_MAX_PATH - ADDITINAL_LENGTH - AvailableExportPathLength;
			}
		}

		/// <summary>
		/// Uses the longer of the working path and the current presentation's user resource image
		/// path.
		/// </summary>
		public static int AvailableExportPathLength
		{
			get
			{
				Presentation ppt = EditInfoManager.GetInstance().CurrentPresentation;
				return Math.Max(
					ResourcePool.GetInstance().WorkingPath.Length,
					PresentationParser.GetEditUserResourceImg(ppt).Length
					);
			}
		}

		/// <summary>
		/// A missing property or value gives "", which makes the callers' Convert.ToInt32 throw
		/// into their catch blocks.
		/// </summary>
		private static string _get_shell_property_value(Microsoft.WindowsAPICodePack.Shell.PropertySystem.IShellProperty value)
		{
			if (value == null || value.ValueAsObject == null)
			{
				return string.Empty;
			}
			return value.ValueAsObject.ToString();
		}
        /// <summary>
        /// A single FFProbe instance shared by every GetVideoResolution call.
        /// </summary>
        private static NReco.VideoInfo.FFProbe _ffProbe = new NReco.VideoInfo.FFProbe();
        
		/// <summary>
		/// The extraction folder is named "pkg_" plus the zip's last-write UTC ticks, so an
		/// unchanged zip reuses its earlier extraction and a changed one gets a new folder. Returns
		/// the first "compatibility_list" file at any depth, or null when there is none or any step
		/// throws.
		/// </summary>
		public static FileInfo GetFirmwareCompatibleListByTag(Uri firmwarePath, string unzipBaseDir)
		{
			DirectoryInfo diBase = null;
			try
			{

				string format_pkg = "pkg_{0}";

				diBase = new DirectoryInfo(Path.Combine(unzipBaseDir,
					string.Format(format_pkg, File.GetLastWriteTimeUtc(firmwarePath.LocalPath).Ticks.ToString())
					));

				string errorMessage;
				if (!diBase.Exists && ExtractZip(firmwarePath, diBase, out errorMessage))
				{
					// DirectoryInfo caches Exists, so Refresh is needed for the check below to see
					// the new folder.
					diBase.Refresh();
				}

				if (diBase.Exists)
				{
					return diBase.GetFiles("compatibility_list", SearchOption.AllDirectories).FirstOrDefault();
				}
			}
			catch (Exception)
			{

			}
			return null;
		}

		/// <summary>
		/// Returns false with the full exception text; ExtractToDirectory throws if a file it would
		/// write already exists.
		/// </summary>
		public static bool ExtractZip(Uri uriZipfile, DirectoryInfo destDirectory, out string errorMessage)
		{
			errorMessage = string.Empty;
			try
			{
				System.IO.Compression.ZipFile.ExtractToDirectory(uriZipfile.LocalPath, destDirectory.FullName);
			}
			catch (Exception ex)
			{
				errorMessage = ex.ToString();
				return false;
			}
			return true;
		}

		/// <summary>
		/// True when any character is outside printable ASCII 0x20-0x7E, control characters such as
		/// tab included; an empty string gives false.
		/// </summary>
		internal static bool RequiresUnicode(string test)
		{
			foreach (char c in test)
			{
				if (c > '~' || c < ' ')
					return true;
			}
			return false;
		}

		/// <summary>
		/// The existing zip is deleted first because CreateFromDirectory throws when the
		/// destination exists.
		/// </summary>
		public static bool CreateZip(Uri zipFile, DirectoryInfo sourceDirectory, out string errorMessage)
		{
			errorMessage = string.Empty;
			try
			{
				if (File.Exists(zipFile.LocalPath))
					File.Delete(zipFile.LocalPath);

				System.IO.Compression.ZipFile.CreateFromDirectory(sourceDirectory.FullName, zipFile.LocalPath);
			}
			catch (Exception ex)
			{
				errorMessage = ex.ToString();
				return false;
			}
			return true;
		}

		/// <summary>
		/// Empties the target completely, recreates the folder tree, then copies files unless
		/// includeFiles is false. Paths are mapped by replacing the srcDir text with targetDir, so
		/// srcDir must be written as GetDirectories returns it. A failure after the delete leaves
		/// the target partly built.
		/// </summary>
		public static bool CopyAllDirectory(string srcDir, string targetDir, out string exceptionMessage, bool includeFiles = true, bool overwrite=true)
		{
			try
			{
				exceptionMessage = null;

				if (Directory.Exists(targetDir))
					Directory.Delete(targetDir, true);

				Directory.CreateDirectory(targetDir);
				foreach (var directory in Directory.GetDirectories(srcDir, "*", SearchOption.AllDirectories))
				{
					Directory.CreateDirectory(directory.Replace(srcDir, targetDir));
				}
				if (includeFiles)
				{
					foreach (var file in Directory.GetFiles(srcDir, "*", SearchOption.AllDirectories))
					{
						File.Copy(file, file.Replace(srcDir, targetDir), overwrite);
					}
				}
			}
			catch (Exception ex)
			{
				exceptionMessage = ex.Message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Falls back to the user's Documents folder. For each USB disk drive it takes the first
		/// logical disk of every partition, so the last volume found wins. A drive name such as
		/// "E:" gets a trailing backslash, and WMI errors keep the value found so far.
		/// </summary>
		public static string FindUSBPath()
		{
			string baseArg = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			try
			{
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(
					"root\\CIMV2",
					"SELECT * FROM Win32_DiskDrive"
					);

				foreach (ManagementObject wmi_HD in searcher.Get())
				{
					if (wmi_HD["InterfaceType"].ToString() == "USB")
					{
						foreach (ManagementObject partition in wmi_HD.GetRelated("Win32_DiskPartition"))
						{
							foreach (ManagementObject volume in partition.GetRelated("Win32_LogicalDisk"))
							{
								baseArg = volume["Name"].ToString();
								break;
							}
						}
					}
				}
			}
			catch (ManagementException)
			{
				/* do nothing */
			}
			catch (Exception)
			{
				/* do nothing */
			}

			if (baseArg.EndsWith(":"))
			{
				baseArg += @"\";
			}

			return baseArg;
		}


		/// <summary>
		/// Builds a MAPI message with one recipient and the given attachments and shows the mail
		/// client. It always returns true, and a null attachment throws.
		/// </summary>
		public static bool MailTo(string addressTo, string subject, IEnumerable<string> attachment)
		{
			//Create the object
			MapiMailMessage email = new MapiMailMessage(subject);

			// Add recipient
			email.Recipients.Add(addressTo);
			foreach (var file in attachment)
				email.Files.Add(file);

			// Show the mail client that comes with the OS
			email.ShowDialog();

			return true;
		}

		/// <summary>
		/// Appends the first four characters of the GUID text to
		/// ZennoLix.Utility.Id.NewFromGuid(id); Guid.Empty throws.
		/// </summary>
		public static string ConvertToZennoLixID(this Guid id)
		{
			if (id == Guid.Empty)
				throw new ArgumentException("Not support empty guid");

			return string.Format("{0}{1}", ZennoLix.Utility.Id.NewFromGuid(id), id.ToString().Substring(0, 4));
		}
		/// <summary>
		/// Opens the file with FileShare.None; any IOException, including a missing file, reports
		/// true. acceptReadonlyFile asks for read access only, and an UnauthorizedAccessException
		/// is not an IOException, so it propagates.
		/// </summary>
		public static bool IsFileLocked(FileInfo file, bool acceptReadonlyFile = false)
		{
			FileStream stream = null;

			try
			{
				stream = file.Open(FileMode.Open,
					(acceptReadonlyFile ? FileAccess.Read : FileAccess.ReadWrite),
					FileShare.None);
			}
			catch (IOException)
			{
				return true;
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}

			return false;
		}
	}
}
