/*
 * Builds SMIL ref elements to the "adapi:lightControl" source that switch a light bar or touch
 * buttons, each carrying a single parameter. Light bar values take the form "constant;level=<100%
 * or 0%>;color=#<rgb>". Blinking is an indefinitely repeating sequence of an on ref followed by an
 * off ref.
 */
using System;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Sign.Translator.Smil.Element.TimeContainerElement;
using ZennoLix.Sign.Translator.Smil.Attribute;

namespace ZennoLix.Sign.Translator.Smil.API
{
    public static class Smil_API_LightControl
    {
        static readonly string API_NAME = "adapi:lightControl";
        static readonly string LIGHT_NAME = "frame";
        public static Smil_Media_Base CreateAllTouchButtonOn()
        {
            return CreateTouchButtonControlByButton(0, true);  //0 = all button
        }

        public static Smil_Media_Base CreateAllTouchButtonOff()
        {
            return CreateTouchButtonControlByButton(0, false);  //0 = all button
        }

        public static Smil_Media_Base CreateStaticLightbar(string color, bool isOn)
        {
            var media_ref = new Smil_Media_Ref() { Source = API_NAME };
            var param = new Smil_Parameter(LIGHT_NAME, _getLightValue(color, isOn));
            media_ref.Add(param);
            return media_ref;
        }

        public static Smil_Media_Base CreateOffLightbar()
        {
            var media_ref = new Smil_Media_Ref() { Source = API_NAME };
            // The off state uses black at level 0%.
            var param = new Smil_Parameter(LIGHT_NAME, _getLightValue("#000000", false));
            media_ref.Add(param);
            return media_ref;
        }

        /// <summary>
        /// Each half lasts blinkInterval, so one full on-off cycle lasts twice that; the off step
        /// keeps the same color at 0%.
        /// </summary>
        public static Smil_TimeContainer_Base CreateBlinkLightbar(string color, double blinkInterval)
        {
            var seq = new Smil_TimeContainer_Seq() { RepeatCount = Smil_RepeatCountType.Indefinite };
            Smil_Media_Base onMedia = new Smil_Media_Ref() { Source = API_NAME, Duration = blinkInterval };
            var onParam = new Smil_Parameter(LIGHT_NAME, _getLightValue(color, true));
            onMedia.Add(onParam);
            Smil_Media_Base offMedia = new Smil_Media_Ref() { Source = API_NAME, Duration = blinkInterval };
            var offParam = new Smil_Parameter(LIGHT_NAME, _getLightValue(color, false));
            offMedia.Add(offParam);

            seq.Add(onMedia);
            seq.Add(offMedia);
            return seq;
        }

        /// <summary>
        /// Colors longer than 8 characters drop their first three, so "#FF112233" becomes "112233".
        /// A missing '#' is then prepended, giving "#112233". Shorter input such as "112233" is
        /// only prefixed.
        /// </summary>
        private static string _getLightValue(string color, bool isOn)
        {
            string rgb = (color.Length > 8) ? color.Substring(3) : color;
            if (rgb.IndexOf('#') < 0)
            {
                rgb = "#" + rgb;
            }
            return "constant;level=" + ((isOn) ? "100%" : "0%") + ";color=" + rgb;
        } 

        /// <summary>
        /// The parameter name is "touchButton" plus the button letter, so index 0 gives plain
        /// "touchButton" and index 2 gives "touchButtonB". Indices outside 0 to 6 return null
        /// instead of an element.
        /// </summary>
        public static Smil_Media_Base CreateTouchButtonControlByButton(int buttonIndex, bool isOn)
        {
            string ID = _buttonID(buttonIndex);
            if (ID == null)
            {
                return null;
            }
            var media_ref = new Smil_Media_Ref() { Source = API_NAME };
            var param = new Smil_Parameter("touchButton" + ID, isOn ? "on" : "off");
            media_ref.Add(param);
            return media_ref;
        }

        /// <summary>
        /// 0 maps to an empty suffix, 1 to 6 map to A, B, C, X, Y and Z, and anything else maps to
        /// null.
        /// </summary>
        private static string _buttonID(int idx)
        {
            switch (idx)
            {
                case 0:
                    return "";
                case 1:
                    return "A";
                case 2:
                    return "B";
                case 3:
                    return "C";
                case 4:
                    return "X";
                case 5:
                    return "Y";
                case 6:
                    return "Z";
                default:
                    return null;
            }
        }
    }
}
