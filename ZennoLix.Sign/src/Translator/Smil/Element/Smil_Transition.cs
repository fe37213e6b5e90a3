/*
 * Describes a SMIL transition element with its id, duration, type, subtype, direction and fade
 * color, for writing with XmlSerializer. Duration and FadeColor are typed and XmlIgnore. Unlike in
 * the media and container classes, their string mirrors convert in both directions, so values read
 * from XML are kept. Static factories fill in fixed ids and type combinations for a crossfade and
 * four bar wipes, taking the duration and usually the color from the caller. Media elements name a
 * transition by this id through their transIn attribute.
 */
using ZennoLix.Sign.Translator.Smil.Attribute;
using System;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    /// <summary>
    /// 表示在 smil 中描述的轉場效果
    /// </summary>
    public class Smil_Transition
    {
        /// <summary>
        /// 轉場效果的時間長短
        /// </summary>
        [XmlIgnore]
        public Smil_Attr_Duration Duration { get; set; }

        /// <summary>
        /// 在目前的 smil 中，轉場效果的 id
        /// </summary>
        [XmlAttribute("xml:id")]
        public string Id { get; set; }

        /// <summary>
        /// This getter calls ToString on Duration directly, so Duration must be set before the
        /// object is serialized.
        /// </summary>
        [XmlAttribute("dur")]
        public string DurationText
        {
            get
            {
                return Duration.ToString();
            }
            set
            {
                // Parsing goes through the string conversion: "indefinite" or whole seconds such
                // as "2" give a value, while "1.5" or "2s" give null.
                Duration = value;
            }
        }

        /// <summary>
        /// 轉場效果的種類
        /// </summary>
        [XmlAttribute("type")]
        public Smil_TransitionType Type { get; set; }

        /// <summary>
        /// 轉場效果的副種類
        /// </summary>
        [XmlAttribute("subtype")]
        public Smil_TransitionSubType SubType { get; set; }

        /// <summary>
        /// 轉場效果的方向
        /// </summary>
        [XmlAttribute("direction")]
        public Smil_TransitionDirection Direction { get; set; }

        /// <summary>
        /// The color is written through FadeColorText. Every factory sets it, either from the
        /// caller's argument or as black.
        /// </summary>
        [XmlIgnore]
        public Color FadeColor { get; set; }

        [XmlAttribute("fadeColor")]
        public string FadeColorText
        {
            get
            {
                // ToHtml writes a named color by its name and any other color as hex, dropping
                // alpha. Color.Black gives "Black", and Color.FromArgb(255,0,0) gives "#FF0000".
                return ColorTranslator.ToHtml(FadeColor);
            }

            set
            {
                // FromHtml throws on text it cannot read, so a bad fadeColor value makes
                // deserialization fail.
                FadeColor = ColorTranslator.FromHtml(value);
            }
        }

        /// <summary>
        /// 建立一個自訂的轉場效果
        /// </summary>
        /// <param name="transID">此轉場效果的 ID</param>
        /// <param name="transDuration">此轉場效果的持續時間</param>
        /// <param name="transMainType">此轉場效果的主種類</param>
        /// <param name="transSubType">此轉場效果的副種類</param>
        /// <param name="transDirection">此轉場效果的方向</param>
        /// <param name="transColor">此轉場效果使用的顏色</param>
        /// <returns></returns>
        public static Smil_Transition CreateCustomTransition(string transID, Smil_Attr_Duration transDuration, Smil_TransitionType transMainType, Smil_TransitionSubType transSubType, Smil_TransitionDirection transDirection, Color transColor)
        {
            // Every field comes from the caller. The duration can be any value the implicit
            // conversions accept, such as 2 or "indefinite".
            return new Smil_Transition()
            {
                Id = transID,
                Duration = transDuration,
                Type = transMainType,
                SubType = transSubType,
                Direction = transDirection,
                FadeColor = transColor,
            };
        }

        /// <summary>
        /// 建立一個 Crossfade 的轉場效果
        /// </summary>
        /// <param name="transDuration">轉場效果的持續時間</param>
        /// <returns></returns>
        public static Smil_Transition CreateFadeCrossTransition(Smil_Attr_Duration transDuration, Color transColor)
        {
            // This factory uses the fixed id "fadein_transition".
            // CreateFadeFromBlackColorTransition uses the same id, and the two differ only in
            // where the color comes from.
            return new Smil_Transition()
            {
                Id = "fadein_transition",
                Duration = transDuration,
                Type = Smil_TransitionType.Fade,
                SubType = Smil_TransitionSubType.Crossfade,
                Direction = Smil_TransitionDirection.Forward,
                FadeColor = transColor
            };
        }

        /// <summary>
        /// 建立一個從黑畫面 Crossfade 到內容的轉場效果
        /// </summary>
        /// <param name="transDuration"></param>
        /// <returns></returns>
        public static Smil_Transition CreateFadeFromBlackColorTransition(Smil_Attr_Duration transDuration)
        {
            // This is the same as CreateFadeCrossTransition, with the color fixed to black.
            return new Smil_Transition()
            {
                Id = "fadein_transition",
                Duration = transDuration,
                Type = Smil_TransitionType.Fade,
                SubType = Smil_TransitionSubType.Crossfade,
                Direction = Smil_TransitionDirection.Forward,
                FadeColor = Color.Black,
            };
        }

        /// <summary>
        /// 建立一個 BarWipe LeftToRight 的轉場效果
        /// </summary>
        /// <param name="transDuration">轉場效果的持續時間</param>
        /// <returns></returns>
        public static Smil_Transition CreateBarwipeLRTransition(Smil_Attr_Duration transDuration, Color transColor)
        {
            // All the bar wipes share type BarWipe and differ only in subtype, direction and id.
            // This one runs the LeftToRight subtype forward.
            return new Smil_Transition() 
            {
                Id = "barwipe_left_to_right_transition",
                Duration = transDuration,
                Type = Smil_TransitionType.BarWipe,
                SubType = Smil_TransitionSubType.LeftToRight,
                Direction = Smil_TransitionDirection.Forward,
                FadeColor = transColor,
            };
        }

        /// <summary>
        /// 建立一個 BarWipe RightToLeft 的轉場效果
        /// </summary>
        /// <param name="transDuration">轉場效果的持續時間</param>
        /// <returns></returns>
        public static Smil_Transition CreateBarwipeRLTransition(Smil_Attr_Duration transDuration, Color transColor)
        {
            // Right to left is built from the LeftToRight subtype with direction Reverse, not from
            // a subtype of its own.
            return new Smil_Transition()
            {
                Id = "barwipe_right_to_left_transition",
                Duration = transDuration,
                Type = Smil_TransitionType.BarWipe,
                SubType = Smil_TransitionSubType.LeftToRight,
                Direction = Smil_TransitionDirection.Reverse,
                FadeColor = transColor,
            };
        }

        /// <summary>
        /// 建立一個 BarWipe TopToBottom 的轉場效果
        /// </summary>
        /// <param name="transDuration">轉場效果的持續時間</param>
        /// <returns></returns>
        public static Smil_Transition CreateBarwipeTBTransition(Smil_Attr_Duration transDuration, Color transColor)
        {
            // Top to bottom runs the TopToBottom subtype forward.
            return new Smil_Transition()
            {
                Id = "barwipe_top_to_bottom_transition",
                Duration = transDuration,
                Type = Smil_TransitionType.BarWipe,
                SubType = Smil_TransitionSubType.TopToBottom,
                Direction = Smil_TransitionDirection.Forward,
                FadeColor = transColor,
            };
        }

        /// <summary>
        /// 建立一個 BarWipe BottomToTop 的轉場效果
        /// </summary>
        /// <param name="transDuration">轉場效果的持續時間</param>
        /// <returns></returns>
        public static Smil_Transition CreateBarwipeBTTransition(Smil_Attr_Duration transDuration, Color transColor)
        {
            // Bottom to top reuses the TopToBottom subtype with direction Reverse, in the same way
            // the right-to-left wipe is built.
            return new Smil_Transition()
            {
                Id = "barwipe_bottom_to_top_transition",
                Duration = transDuration,
                Type = Smil_TransitionType.BarWipe,
                SubType = Smil_TransitionSubType.TopToBottom,
                Direction = Smil_TransitionDirection.Reverse,
                FadeColor = transColor,
            };
        }
    }
}
