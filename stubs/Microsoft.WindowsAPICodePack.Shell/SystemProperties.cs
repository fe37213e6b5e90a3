// Stand-in for the Windows API Code Pack shell library, written from this program's callers:
// the keys of the shell properties the program asks for by key.
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public static class SystemProperties
    {
        public static class System
        {
            public static class Image
            {
                public static PropertyKey HorizontalSize
                {
                    get { return new PropertyKey("System.Image.HorizontalSize"); }
                }

                public static PropertyKey VerticalSize
                {
                    get { return new PropertyKey("System.Image.VerticalSize"); }
                }
            }

            public static class Photo
            {
                public static PropertyKey Orientation
                {
                    get { return new PropertyKey("System.Photo.Orientation"); }
                }
            }
        }
    }
}
