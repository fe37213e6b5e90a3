/*
 * Produces a WPF BitmapSource for the width passed in.
 */
using System.Windows.Media.Imaging;


namespace ZennoLix.Sign.Utility.ValueConverter
{
    public interface IDynamicImage
    {
        BitmapSource CreateImage(int width);
    }
}
