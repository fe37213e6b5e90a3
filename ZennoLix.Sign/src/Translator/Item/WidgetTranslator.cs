/*
 * Translates a widget playitem into one SMIL ref element. A widget named "webpage" becomes a
 * text/html ref sourced from its url preference, with an optional background colour. Any other
 * widget becomes an application/widget ref carrying its preferences as parameters. File-type
 * preferences are sent to WidgetFile.GenerateUserWidget instead, and the generated local path
 * replaces the source while its returned values become extra parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using System.Linq;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Translator.Item
{
    internal class WidgetTranslator : PlayitemTranslator
    {
        public override Type PlayItemType { get { return typeof(WidgetPlayitem); } }
        public override PlayitemTranslateResult Translate(Playitem playitem, System.Drawing.Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount, Model.TemplateSpecialType templateSpecialType, bool calc_play_time)
        {
            if (playitem == null)
                return null;

            var widget = playitem as WidgetPlayitem;

            // Existence is checked on LocalFilePath for remote widgets too; a missing copy skips
            // the item.
            if (!File.Exists(widget.LocalFilePath))
                return null;

            string w_src, w_wellname;
            if (widget.IsLocalFile)
            {
                w_src = widget.LocalFilePath;
                w_wellname = wellname(widget.LocalFilePath);
            }
            else
            {
                var widget_uri = new Uri(widget.FilePath);
                w_src = widget_uri.AbsoluteUri;
                w_wellname = widget_uri.AbsoluteUri;
            }

            var media = new Smil_Media_Ref() { Region = region_playloop_id };
            media.Duration = widget.Duration;

            // With calc_play_time the result carries the widget's Duration; the element carries it
            // in both cases.
            PlayitemTranslateResult result = calc_play_time ?
                new PlayitemTranslateResult(widget.Duration, false) : new PlayitemTranslateResult();
            if (widget.Name.Equals("webpage", StringComparison.InvariantCultureIgnoreCase))
            {
                string url = string.Empty;

                // If url appears more than once, the last value wins; with none, the source stays
                // an empty string.
                foreach (WidgetPlayitem.NameValuePair<string, string> item in widget.PreferencesValue)
                {
                    if (item.Name.Equals("url", StringComparison.OrdinalIgnoreCase))
                        url = item.Value;
                    else if (item.Name.Equals("backgroundColor", StringComparison.OrdinalIgnoreCase))
                        media.BackgroundColor = (Smil_Attr_Color)item.Value;
                }
                media.MediaType = "text/html";
                media.Source = url;
                result.AddMediaItem(media);
            }
            else
            {
                media.SystemComponent = "http://www.w3.org/1999/xhtml";
                media.MediaType = "application/widget";

                // Lazy query that is evaluated again for each preference in the loop below.
                var fileParameters = widget.Preferences.Where(pinfo => pinfo.PreferenceType == PreferenceType.File);
                var fileValues = new Dictionary<PreferenceInfo, Uri>();
                foreach (var pinfo in widget.Preferences)
                {
                    var item = fileParameters.FirstOrDefault(p => p.Name == pinfo.Name);
                    if (item != null)
                        fileValues.Add(item, new Uri(pinfo.Value));
                    else
                    {
                        // Multi-line text turns newlines into <br /> tags, e.g. "a\nb" becomes
                        // "a<br />b".
                        if (pinfo.PreferenceType == PreferenceType.MLText)
                            media.Add(new Smil_Parameter(pinfo.Name, pinfo.Value.Replace("\n", "<br />")));
                        else
                            media.Add(new Smil_Parameter(pinfo.Name, pinfo.Value));
                    }
                }
                var url__ = string.Empty;
                if (fileValues.Count > 0)
                {
                    Dictionary<string, string> values;
                    Uri widgetResource = WidgetFile.GenerateUserWidget(
                        new Uri(widget.FilePath),
                        fileValues,
                        out values);

                    // If no user widget can be generated, the whole item is dropped.
                    if (widgetResource == null)
                        return null;

                    // Generated values are added after the plain preference parameters.
                    foreach (var item in values)
                        media.Add(new Smil_Parameter(item.Key, item.Value));

                    url__ = widgetResource.LocalPath;
                }
                else
                    url__ = w_src;

                // The well name stays the original widget's, even when the source is the generated
                // user widget.
                result.AddMediaItem(url__, w_wellname, media);
            }
            return result;
        }
    }
}
