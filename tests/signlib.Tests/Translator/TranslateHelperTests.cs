using System.IO;
using System.Text;
using Xunit;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator;
using ZennoLix.Sign.Translator.Smil.Attribute;

namespace signlib.Tests.Translator
{
    public class TranslateHelperTests
    {
        [Fact]
        public void FillAndTransition_MapToTheirSmilNames()
        {
            Assert.Equal(Smil_FitType.Fill, TranslateHelper.PlayitemFillToSmilFitType(FillOption.Stretch));
            Assert.Equal(Smil_FitType.Meet, TranslateHelper.PlayitemFillToSmilFitType(FillOption.Fit));
            Assert.Equal(Smil_FitType.Slice, TranslateHelper.PlayitemFillToSmilFitType(FillOption.Crop));

            Assert.Null(TranslateHelper.PlayitemTransitionToTransitionID(ZennoLix.Panda.Task.TransitionType.None));
            Assert.Equal("fadein_transition", TranslateHelper.PlayitemTransitionToTransitionID(ZennoLix.Panda.Task.TransitionType.FadeIn));
            Assert.Equal("barwipe_bottom_to_top_transition", TranslateHelper.PlayitemTransitionToTransitionID(ZennoLix.Panda.Task.TransitionType.BarWipeBottomToTop));
        }

        [Fact]
        public void TextPreProcess_DropsEmptyLines_JoinsACrawl_AndReadsEachEncoding()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "  One \r\n\r\nTwo\rThree\n", new UTF8Encoding(true));
                Assert.Equal(new[] { "One", "Two", "Three" }, TranslateHelper.TextPreProcess(path, false));
                Assert.Equal(new[] { "One Two Three" }, TranslateHelper.TextPreProcess(path, true));

                File.WriteAllText(path, "Un\r\nDeux", Encoding.Unicode);
                Assert.Equal(new[] { "Un", "Deux" }, TranslateHelper.TextPreProcess(path, false));

                // Bytes that are not UTF-8 fall back to the system code page instead of failing.
                File.WriteAllBytes(path, new byte[] { 0x43, 0x61, 0x66, 0xE9 });
                Assert.Equal(Encoding.Default.GetString(new byte[] { 0x43, 0x61, 0x66, 0xE9 }), TranslateHelper.TextPreProcess(path, false)[0]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
