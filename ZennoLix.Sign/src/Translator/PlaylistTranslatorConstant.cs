using System.Collections.Generic;

namespace ZennoLix.Sign.Translator
{
    /// <summary>
    /// Names and numbers the playlist translators share with the exporters.
    /// </summary>
    public static class PlaylistTranslatorConstant
    {
        /// <summary>
        /// Folder under Settings.TmpPath where translations are written.
        /// </summary>
        public const string EXPORT_ROOT_DIR_NAME = "export";

        /// <summary>
        /// Folder holding index.smil and the media folder, as exported (e.g. &lt;usb&gt;/SMIL).
        /// </summary>
        public const string EXPORT_PLAYLIST_ROOT_DIR_NAME = "SMIL";

        public const string MEDIA_DIR_NAME = "media";

        public const string SCRIPT_FILENAME = "index.smil";

        /// <summary>
        /// Seconds between the player's reloads of index.smil (the refresh meta).
        /// </summary>
        public const int TIME_REFRESH_SEC = 60;

        /// <summary>
        /// GPIO seq ids are this head and the zero-based trigger number: gpio0, gpio1, ...
        /// </summary>
        public const string GPIO_ID_HEAD = "gpio";

        public const string ID_AUDIENCE = "audience";

        /// <summary>
        /// Triggers a slide can have: one per GPIO input.
        /// </summary>
        public const int GPIO_MAX_COUNT = 10;

        /// <summary>
        /// The access keys that start each GPIO seq: key A to F and input GPI0 to GPI5 share a
        /// trigger; GPI6 to GPI9 have no letter.
        /// </summary>
        public static readonly Dictionary<string, string[]> s_dicGPIOtoAccessKey = _create_gpio_keys();

        public static readonly Dictionary<string, string> s_dicAudiencetoAccessKey = new Dictionary<string, string>()
        {
            { ID_AUDIENCE, "AUDIENCE" }
        };

        private static Dictionary<string, string[]> _create_gpio_keys()
        {
            const string letters = "ABCDEF";
            var keys = new Dictionary<string, string[]>();
            for (int i = 0; i < GPIO_MAX_COUNT; i++)
            {
                string gpi = "GPI" + i.ToString();
                keys[GPIO_ID_HEAD + i.ToString()] = (i < letters.Length) ?
                    new string[] { letters[i].ToString(), gpi } : new string[] { gpi };
            }
            return keys;
        }
    }
}
