using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ZennoLix.Sign.Manager.Render
{
    /// <summary>
    /// Static description of one editable element as the template page reports it: its id, type
    /// ("text", "playloop", "logo"), stacking order, group, whether it may be moved and the content
    /// filters ("text", "media") of a playloop.
    /// </summary>
    class ElementStaticInfo
    {
        public string id = string.Empty;
        public string elementtype = string.Empty;
        public int ZIndex = -1;
        public string groupname = string.Empty;
        public bool enableChangePos;
        public List<string> contentFilter = new List<string>();
    }

    /// <summary>
    /// Rectangle of one element in page pixels.
    /// </summary>
    class RectangleInfo
    {
        public string ID { get; set; }
        public Rectangle Rect { get; set; }
    }

    /// <summary>
    /// Position of an element as returned by ia_getAbsolutePos / ia_getMultiAbsolutePos. A hidden
    /// or collapsed element reports no area and is not valid.
    /// </summary>
    class JsonRectangle
    {
        public string id = string.Empty;
        public int left;
        public int top;
        public int width;
        public int height;

        public bool IsValid { get { return width > 0 && height > 0; } }
    }

    /// <summary>
    /// Pixel access to a 32-bit ARGB bitmap through a copy of its bits. LockImage takes the copy,
    /// UnlockImage writes it back. Different pixels may be read and written from several threads
    /// at once.
    /// </summary>
    class FastBitmap
    {
        private readonly Bitmap _bitmap;
        private BitmapData _data;
        private byte[] _bits;
        private int _stride;

        public FastBitmap(Bitmap bitmap)
        {
            _bitmap = bitmap;
        }

        public void LockImage()
        {
            _data = _bitmap.LockBits(new Rectangle(0, 0, _bitmap.Width, _bitmap.Height), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            _stride = _data.Stride;
            _bits = new byte[_stride * _bitmap.Height];
            Marshal.Copy(_data.Scan0, _bits, 0, _bits.Length);
        }

        public void UnlockImage()
        {
            if (_data == null)
                return;
            Marshal.Copy(_bits, 0, _data.Scan0, _bits.Length);
            _bitmap.UnlockBits(_data);
            _data = null;
            _bits = null;
        }

        // Format32bppArgb is stored as B, G, R, A in memory.
        private int _offset(int x, int y) { return y * _stride + x * 4; }

        public byte GetPixelB(int x, int y) { return _bits[_offset(x, y)]; }
        public byte GetPixelG(int x, int y) { return _bits[_offset(x, y) + 1]; }
        public byte GetPixelR(int x, int y) { return _bits[_offset(x, y) + 2]; }
        public byte GetPixelAlpha(int x, int y) { return _bits[_offset(x, y) + 3]; }

        public void SetPixel(int x, int y, byte a, byte r, byte g, byte b)
        {
            int i = _offset(x, y);
            _bits[i] = b;
            _bits[i + 1] = g;
            _bits[i + 2] = r;
            _bits[i + 3] = a;
        }
    }
}
