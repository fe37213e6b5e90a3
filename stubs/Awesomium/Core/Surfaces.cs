// Stand-in for the Awesomium HTML renderer (Awesomium.Core), written from this program's callers:
// the surfaces a view draws into. The stand-in draws a blank page of the view's size.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Awesomium.Core
{
    public interface ISurface
    {
    }

    internal interface IBlankSurface : ISurface
    {
        void Paint(int width, int height, bool transparent);
    }

    public class SurfaceUpdatedEventArgs : EventArgs
    {
    }

    /// <summary>Keeps the page as a System.Drawing image and raises Updated after each paint.</summary>
    public class ImageSurface : IBlankSurface, IDisposable
    {
        public event EventHandler<SurfaceUpdatedEventArgs> Updated;

        public Image Image { get; private set; }

        void IBlankSurface.Paint(int width, int height, bool transparent)
        {
            Bitmap bmp = new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(transparent ? Color.Transparent : Color.White);
            Image old = Image;
            Image = bmp;
            old?.Dispose();
            Updated?.Invoke(this, new SurfaceUpdatedEventArgs());
        }

        public void Dispose()
        {
            Image?.Dispose();
            Image = null;
        }
    }

    /// <summary>Keeps the page as 32-bit BGRA pixels that CopyTo writes into a caller's buffer.</summary>
    public class BitmapSurface : IBlankSurface, IDisposable
    {
        private byte[] _buffer;

        public BitmapSurface(int width, int height)
        {
            ((IBlankSurface)this).Paint(width, height, false);
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        void IBlankSurface.Paint(int width, int height, bool transparent)
        {
            Width = width;
            Height = height;
            _buffer = new byte[Math.Max(0, width) * Math.Max(0, height) * 4];
            if (!transparent)
            {
                for (int i = 0; i < _buffer.Length; i++)
                    _buffer[i] = 0xFF;
            }
        }

        /// <summary>Copies the pixels row by row, destDepth bytes a pixel, optionally as RGBA and bottom-up.</summary>
        public void CopyTo(IntPtr destBuffer, int destRowSpan, int destDepth, bool convertToRGBA, bool flipY)
        {
            byte[] row = new byte[Width * destDepth];
            for (int y = 0; y < Height; y++)
            {
                int src = (flipY ? Height - 1 - y : y) * Width * 4;
                for (int x = 0; x < Width; x++)
                {
                    for (int c = 0; c < destDepth && c < 4; c++)
                    {
                        int sc = convertToRGBA && c < 3 ? 2 - c : c;
                        row[x * destDepth + c] = _buffer[src + x * 4 + sc];
                    }
                }
                Marshal.Copy(row, 0, destBuffer + y * destRowSpan, row.Length);
            }
        }

        public void Dispose()
        {
            _buffer = new byte[0];
            Width = 0;
            Height = 0;
        }
    }
}
