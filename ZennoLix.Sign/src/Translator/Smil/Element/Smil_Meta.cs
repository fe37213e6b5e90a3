/*
 * Builds meta elements for the head of a SMIL document, each serialized as name, http-equiv and
 * content attributes. Static factories return ready-made entries for a page refresh, the renderer
 * setting and synchronized playback. Properties a factory leaves unset stay null and are left out
 * of the output.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public class Smil_Meta
    {
        /// <summary>
        /// 設定 meta 的名稱
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// 設定 meta 的種類
        /// </summary>
        [XmlAttribute("http-equiv")]
        public string HttpEquiv { get; set; }

        /// <summary>
        /// 設定 meta 的內容
        /// </summary>
        [XmlAttribute("content")]
        public string Content { get; set; }

        public static Smil_Meta CreateRefreshMeta(int duration)
        {
            // The duration is written with invariant culture, so 30 gives content "30". Its sign
            // is not checked.
            return new Smil_Meta()
            {
                HttpEquiv = "refresh",
                Content = duration.ToString(CultureInfo.InvariantCulture)
            };

        }

        /// <summary>
        /// The widget and default metas share the renderer name and differ only in their content
        /// value.
        /// </summary>
        public static Smil_Meta CreateWidgetMeta()
        {
            return new Smil_Meta()
            {
                Name = "adapi:renderer",
                Content = "6d33fe72-05fa-11dd-b015-000000010004"
            };
        }

        public static Smil_Meta CreateDefaultMeta()
        {
            return new Smil_Meta()
            {
                Name = "adapi:renderer",
                Content = "6d33fe72-05fa-11dd-b015-000000010003"
            };
        }

        /// <summary>
        /// The two entries go together: one sets the sync mode to event and one turns sync input
        /// on. The array keeps that order.
        /// </summary>
        public static IEnumerable<Smil_Meta> CreateSynchronizePlayback()
        {
            return new Smil_Meta[]
            {
                new Smil_Meta()
                {
                    Name = "adapi:sync",
                    Content = "event"
                },
                new Smil_Meta()
                {
                    Name = "adapi:syncInput",
                    Content = "true"
                }
            };
        }
    }
}
