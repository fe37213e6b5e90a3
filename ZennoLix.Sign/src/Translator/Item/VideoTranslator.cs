/*
 * Turns a video playitem into one SMIL video element. The source is either the local path or the
 * absolute URI of FilePath.
 */
using System;
using System.IO;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Translator.Smil.Element;

namespace ZennoLix.Sign.Translator.Item
{
    internal class VideoTranslator : PlayitemTranslator
    {
        public override Type PlayItemType { get { return typeof(VideoPlayitem); } }

        public override PlayitemTranslateResult Translate(Playitem playitem, System.Drawing.Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount, Model.TemplateSpecialType templateSpecialType, bool calc_play_time)
        {
            if (playitem == null)
                return null;

            var video = playitem as VideoPlayitem;

            // Existence is checked on LocalFilePath even for remote videos, so a missing local
            // copy drops the item with null.
            if (!File.Exists(video.LocalFilePath))
                return null;

            string src, src_wellname;
            // Local files get their well name from the callback; remote ones use their absolute
            // URI as both source and well name.
            if (video.IsLocalFile)
            {
                src = video.LocalFilePath;
                src_wellname = wellname(video.LocalFilePath);
            }
            else
            {
                var video_uri = new Uri(video.FilePath);
                src = video_uri.AbsoluteUri;
                src_wellname = video_uri.AbsoluteUri;
            }

            PlayitemTranslateResult result = new PlayitemTranslateResult(calc_play_time ? video.Duration : 0, true);
            Smil_Media_Base video_element = new Smil_Media_Video()
            {
                Region = region_playloop_id,
                Fit = TranslateHelper.PlayitemFillToSmilFitType(video.FillOption)
            };
            // Outside special templates the video gets an indefinite duration and a fresh ID from
            // SmilEventId.New; special templates leave both unset.
            if (templateSpecialType == Model.TemplateSpecialType.None)
            {
                video_element.Duration = Smil.Attribute.Smil_DurationType.Indefinite;
                video_element.ID = ZennoLix.Utility.SmilEventId.New().ToString();
            }
            result.AddMediaItem(src, src_wellname, video_element);
            return result;
        }
    }
}
