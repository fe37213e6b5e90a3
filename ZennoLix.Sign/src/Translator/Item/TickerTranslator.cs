/*
 * Builds one SMIL ref element that plays a text ticker widget. Local tickers play the bundled
 * textTicker.wgt from the internal content folder; remote tickers point at their own absolute URI.
 * The text file's lines are joined with newlines and sent as widget parameters. Colours, effect,
 * scroll direction, font size, writing direction and alignment go along as further parameters on
 * the same element.
 */
using System;
using System.IO;
using System.Text;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using TextEffect = ZennoLix.Panda.Task.TextEffect;

namespace ZennoLix.Sign.Translator.Item
{
    internal class TickerTranslator : PlayitemTranslator
    {
        /// <summary>
        /// Values sent as the fontSize parameter; the switch below falls back to the normal value
        /// for any TextFontSize it does not list.
        /// </summary>
        private const string TICKER_FONT_SIZE_SMALL = "0.5";
        private const string TICKER_FONT_SIZE_NORMAL = "0.6";
        private const string TICKER_FONT_SIZE_LARGE = "0.7";

        public override Type PlayItemType { get { return typeof(TickerPlayitem); } }

        public override PlayitemTranslateResult Translate(Playitem playitem, System.Drawing.Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount, Model.TemplateSpecialType templateSpecialType, bool calc_play_time)
        {
            if (playitem == null)
                return null;

            var ticker = playitem as TickerPlayitem;

            string src_uri, src_wellname;
            if (ticker.IsLocalFile)
            {
                // For a local ticker the played widget is the shared textTicker.wgt; the ticker's
                // own file only supplies text through the lines parameter.
                src_uri = System.IO.Path.Combine(Manager.Settings.GetInstance().InternalContentDir, "textTicker.wgt");
                src_wellname = wellname(src_uri);
            }
            else
            {
                var ticker_uri = new Uri(ticker.FilePath);
                src_uri = ticker_uri.AbsoluteUri;
                src_wellname = ticker_uri.AbsoluteUri;
            }

            var ticker_file_uri = new Uri(ticker.LocalFilePath);
            // Text is always read from LocalFilePath, so a remote ticker still needs its local
            // copy; without it the item is skipped with null.
            if (!File.Exists(ticker_file_uri.LocalPath))
                return null;

            // Whether the effect is Crawl is passed to TextPreProcess, which shapes the lines it
            // returns.
            string[] lines = TranslateHelper.TextPreProcess(ticker_file_uri.LocalPath,
                TextEffect.Crawl == ticker.Effect);
            StringBuilder txtLines = new StringBuilder();
            foreach (var l in lines)
            {
                // A newline goes only between lines, e.g. ["a","b"] becomes "a\nb" with no
                // trailing newline.
                if (txtLines.Length > 0) txtLines.Append("\n");
                txtLines.Append(l);
            }

            Smil_Media_Base e = new Smil_Media_Ref()
            {
                Region = region_playloop_id,
                SystemComponent = "http://www.w3.org/1999/xhtml",
                Duration = ticker.Duration,
                MediaType = "application/widget"
            };
            // When the ticker is the only item in its playloop, it runs indefinitely instead of
            // for its Duration.
            if (1 == playloopItemCount)
                e.Duration = Smil_DurationType.Indefinite;
            e.Add(new Smil_Parameter("lines", txtLines.ToString()));
            e.Add(new Smil_Parameter("color", ((W3C.Smil.Color)ticker.Background).ToString()));
            e.Add(new Smil_Parameter("foreColor", ((W3C.Smil.Color)ticker.Foreground).ToString()));

            e.Add(new Smil_Parameter("margin", "0"));
            // None and Scroll send the per-line interval, while Crawl sends setCrawlDuration=false
            // instead.
            switch (ticker.Effect)
            {
                case TextEffect.None:
                    e.Add(new Smil_Parameter("interval", ticker.TextlineDuration.ToString()));
                    break;
                case TextEffect.Crawl:
                    e.Add(new Smil_Parameter("setCrawlDuration", "false"));
                    break;
                case TextEffect.Scroll:
                    e.Add(new Smil_Parameter("interval", ticker.TextlineDuration.ToString()));
                    break;
            }

            switch (ticker.Direction)
            {
                case ScrollDirection.None:
                    e.Add(new Smil_Parameter("direction", "caption"));
                    break;
                case ScrollDirection.Left:
                    e.Add(new Smil_Parameter("direction", "scrollleft"));
                    break;
                case ScrollDirection.Right:
                    throw new NotImplementedException();
                case ScrollDirection.Up:
                    e.Add(new Smil_Parameter("direction", "up"));
                    break;
                case ScrollDirection.Down:
                    throw new NotImplementedException();
            }

            switch (ticker.FontSize)
            {
                case TextFontSize.Small:
                    e.Add(new Smil_Parameter("fontSize", TICKER_FONT_SIZE_SMALL)); break;
                case TextFontSize.Normal:
                default:
                    e.Add(new Smil_Parameter("fontSize", TICKER_FONT_SIZE_NORMAL)); break;
                case TextFontSize.Large:
                    e.Add(new Smil_Parameter("fontSize", TICKER_FONT_SIZE_LARGE)); break;
            }

            switch (ticker.WritingDirection)
            {
                // Writing direction is inverted when scrolling left: LeftToRight with
                // ScrollDirection.Left sends "rtl", and any other direction sends "ltr".
                // RightToLeft is the mirror case.
                case TextWritingDirection.LeftToRight:
                    e.Add(new Smil_Parameter("WritingDirection",
                        ticker.Direction == ScrollDirection.Left ? "rtl" : "ltr")); break;
                case TextWritingDirection.RightToLeft:
                    e.Add(new Smil_Parameter("WritingDirection",
                        ticker.Direction == ScrollDirection.Left ? "ltr": "rtl")); break;
            }

            switch(ticker.TextAlign)
            {
                case TextAlignment.Left:
                    e.Add(new Smil_Parameter("textAlignment", "left")); break;
                case TextAlignment.Center:
                    e.Add(new Smil_Parameter("textAlignment", "center")); break;
                case TextAlignment.Right:
                    e.Add(new Smil_Parameter("textAlignment", "right")); break;
            }

            // With calc_play_time the result carries the ticker's Duration; otherwise the
            // parameterless result is used.
            PlayitemTranslateResult result = calc_play_time ?
                new PlayitemTranslateResult(ticker.Duration, false) : new PlayitemTranslateResult();
            result.AddMediaItem(src_uri, src_wellname, e);
            return result;
        }
    }
}
