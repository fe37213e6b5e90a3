using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model.Playloops;

namespace signlib.Tests.Model
{
    /// <summary>
    /// The scaling maths behind image previews: how an image is fitted into or made to cover a
    /// zone, and which part of the source a crop takes.
    /// </summary>
    [Collection("signlib model")]
    public class ResourcePoolTests
    {
        private readonly ModelFixture _fx;

        public ResourcePoolTests(ModelFixture fx)
        {
            _fx = fx;
        }

        [Theory]
        // A square image in a landscape zone: Fit matches the height and centres (negative X),
        // Stretch covers the zone and cuts top and bottom.
        [InlineData(1000, 1000, FitOption.Fit, 1080, 1080, -420, 0)]
        [InlineData(1000, 1000, FitOption.Stretch, 1920, 1920, 0, 420)]
        // A wide image in the same zone is limited by its width when fitted.
        [InlineData(4000, 1000, FitOption.Fit, 1920, 480, 0, -300)]
        // Shrink leaves an image that already fits at its own size, centred.
        [InlineData(800, 600, FitOption.Shrink, 800, 600, -560, -240)]
        // Shrink scales an image that does not fit like Fit.
        [InlineData(3840, 2160, FitOption.Shrink, 1920, 1080, 0, 0)]
        public void FillFitSetting_ScalesAndCentresTheImage(int w, int h, FitOption option, int width, int height, int x, int y)
        {
            Rectangle result;
            Assert.True(ResourcePool.GetInstance().GetImageFillFitSetting(new Rectangle(0, 0, 1920, 1080), new Size(w, h), option, out result));
            Assert.Equal(new Rectangle(x, y, width, height), result);
        }

        [Fact]
        public void CroppedImage_TakesTheSourceRectOfTheScaledCrop()
        {
            string pool = Path.Combine(_fx.DataDir, "resourcePool");
            ResourcePool.GetInstance().StartUp(pool, 100, Recent.GetInstance());
            string src = Path.Combine(_fx.DataDir, "big.png");
            using (var bmp = new Bitmap(3840, 2160))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.Blue);
                    // The part the crop below takes: (200,100) 1920x1080 in source pixels.
                    g.FillRectangle(Brushes.Red, 200, 100, 1920, 1080);
                }
                bmp.Save(src, ImageFormat.Png);
            }

            // Shown 1920 wide (half size), the zone's top-left at (100,50) of the scaled image.
            Uri cropped = ResourcePool.GetInstance().GetCroppedImage(new Uri(src), new Size(960, 540), 1920, new Point(100, 50));

            Assert.NotNull(cropped);
            Assert.EndsWith("_960_200_100_1920_1080_0.png", cropped.LocalPath);
            using (var img = new Bitmap(cropped.LocalPath))
            {
                Assert.Equal(new Size(960, 540), img.Size);
                Assert.Equal(Color.Red.ToArgb(), img.GetPixel(5, 5).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), img.GetPixel(954, 534).ToArgb());
            }
        }
    }
}
