/*
 * Translates an audio playlist item into a SMIL audio element added to a translate result. It
 * returns null when the item is not audio or its local file is missing. A local file keeps its
 * path and gets a second name from the wellname callback, while a remote source uses its absolute
 * URI for both names.
 */
using System;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Model.Playloops;

namespace ZennoLix.Sign.Translator.Item
{
	class AudioTranslator : PlayitemTranslator
	{
		public override Type PlayItemType
		{
			get { return typeof(AudioPlayitem); }
		}

		public override PlayitemTranslateResult Translate(Playitem playitem, System.Drawing.Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount, Model.TemplateSpecialType templateSpecialType, bool calc_play_time)
		{
			var audioPlayitem = playitem as AudioPlayitem;
			if (audioPlayitem == null)
			{
				return null;
            }
            // The duration is carried only when calc_play_time is set; otherwise the parameterless
            // result is used.
            PlayitemTranslateResult result = calc_play_time ? new PlayitemTranslateResult(audioPlayitem.Duration, false) : new PlayitemTranslateResult();
            string filepath, wellpath;
            if (audioPlayitem.IsLocalFile)
            {
                if (System.IO.File.Exists(audioPlayitem.LocalFilePath) == false)
                {
                    return null;
                }

                filepath = audioPlayitem.LocalFilePath;
                wellpath = wellname(audioPlayitem.LocalFilePath);
            }
            else
            {
                // FilePath must parse as an absolute URI, because the Uri constructor throws
                // rather than returning null.
                Uri value = new Uri(audioPlayitem.FilePath);
                filepath = value.AbsoluteUri;
                wellpath = value.AbsoluteUri;
            }
			var element = new Smil_Media_Audio()
			{
				Region = region_playloop_id,
			};

            result.AddMediaItem(filepath, wellpath, element);
            return result;
		}
	}
}
