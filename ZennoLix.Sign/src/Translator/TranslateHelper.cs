using System.IO;
using System.Linq;
using System.Text;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator.Smil.Attribute;
using TransitionType = ZennoLix.Panda.Task.TransitionType;

namespace ZennoLix.Sign.Translator
{
    /// <summary>
    /// Turns play item settings into their SMIL form.
    /// </summary>
    public static class TranslateHelper
    {
        /// <summary>
        /// Stretch fills the region, Fit keeps the aspect ratio inside it (meet), Crop keeps the
        /// aspect ratio and cuts off the overflow (slice).
        /// </summary>
        public static Smil_FitType PlayitemFillToSmilFitType(FillOption fillOption)
        {
            switch (fillOption)
            {
                case FillOption.Stretch:
                    return Smil_FitType.Fill;

                case FillOption.Crop:
                    return Smil_FitType.Slice;

                case FillOption.Fit:
                default:
                    return Smil_FitType.Meet;
            }
        }

        /// <summary>
        /// The id of the head transition (see PlaylistBaseTranslator._write_smil_header) for an
        /// item's transition, or null for none, which leaves transIn out.
        /// </summary>
        public static string PlayitemTransitionToTransitionID(TransitionType transition)
        {
            switch (transition)
            {
                case TransitionType.FadeIn:
                    return "fadein_transition";

                case TransitionType.BarWipeLeftToRight:
                    return "barwipe_left_to_right_transition";

                case TransitionType.BarWipeRightToLeft:
                    return "barwipe_right_to_left_transition";

                case TransitionType.BarWipeTopToButtom:
                    return "barwipe_top_to_bottom_transition";

                case TransitionType.BarWipeBottomToTop:
                    return "barwipe_bottom_to_top_transition";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads a ticker text file (UTF-16 with its byte order mark, UTF-8, or else the system code
        /// page) and gives its lines, trimmed, without empty ones. A crawl runs as one line, so for
        /// a crawl the lines are joined by a space into one.
        /// </summary>
        public static string[] TextPreProcess(string filePath, bool isCrawl)
        {
            byte[] bytes = File.ReadAllBytes(filePath);
            string text;
            if (bytes.Length >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE)
            {
                text = Encoding.Unicode.GetString(bytes, 2, bytes.Length - 2);
            }
            else if (bytes.Length >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF)
            {
                text = Encoding.BigEndianUnicode.GetString(bytes, 2, bytes.Length - 2);
            }
            else
            {
                try
                {
                    text = new UTF8Encoding(false, true).GetString(bytes).TrimStart('\uFEFF');
                }
                catch (DecoderFallbackException)
                {
                    text = Encoding.Default.GetString(bytes);
                }
            }

            string[] lines = text.Split(new[] { "\r\n", "\n", "\r" }, System.StringSplitOptions.None)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0)
                .ToArray();

            if (isCrawl && lines.Length > 1)
            {
                return new string[] { string.Join(" ", lines) };
            }
            return lines;
        }
    }
}
