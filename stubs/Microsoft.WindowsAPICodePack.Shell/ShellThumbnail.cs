// Stand-in for the Windows API Code Pack shell library, written from this program's callers:
// a file's thumbnail. Files System.Drawing can open are scaled down to fit 256x256; other files have none (null).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Media.Imaging;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public enum ShellThumbnailFormatOption
    {
        Default
    }

    public class ShellThumbnail
    {
        private const int MaxSide = 256;
        private readonly string _path;

        internal ShellThumbnail(string path)
        {
            _path = path;
        }

        public ShellThumbnailFormatOption FormatOption { get; set; }

        public Bitmap Bitmap
        {
            get
            {
                Image source;
                try
                {
                    source = Image.FromStream(new MemoryStream(File.ReadAllBytes(_path)));
                }
                catch (ArgumentException)
                {
                    return null; // not an image System.Drawing knows
                }
                using (source)
                {
                    double scale = Math.Min(1.0, Math.Min((double)MaxSide / source.Width, (double)MaxSide / source.Height));
                    int w = Math.Max(1, (int)Math.Round(source.Width * scale));
                    int h = Math.Max(1, (int)Math.Round(source.Height * scale));
                    Bitmap bmp = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(source, 0, 0, w, h);
                    }
                    return bmp;
                }
            }
        }

        public BitmapSource BitmapSource
        {
            get
            {
                using (Bitmap bmp = Bitmap)
                {
                    if (bmp == null)
                        return null;
                    MemoryStream png = new MemoryStream();
                    bmp.Save(png, System.Drawing.Imaging.ImageFormat.Png);
                    png.Position = 0;
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.CacheOption = BitmapCacheOption.OnLoad;
                    bi.StreamSource = png;
                    bi.EndInit();
                    bi.Freeze();
                    return bi;
                }
            }
        }
    }
}
