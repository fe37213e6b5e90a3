using System.Globalization;

namespace ZennoLix.Adapi.Smil
{
    /// <summary>
    /// Head metas the players read. They are plain W3C.Smil.Meta objects, since the serializer
    /// knows only that type. The renderer metas pick the player's SMIL renderer: Switch2QT the one
    /// that runs widgets, Switch2V2 the default one.
    /// </summary>
    public static class Meta
    {
        private const string c_Renderer = "adapi:renderer";

        /// <summary>
        /// The player reloads the document every given number of seconds.
        /// </summary>
        public static W3C.Smil.Meta Refresh(int seconds)
        {
            return new W3C.Smil.Meta { HttpEquiv = "refresh", Content = seconds.ToString(CultureInfo.InvariantCulture) };
        }

        public static W3C.Smil.Meta Switch2QT()
        {
            return new W3C.Smil.Meta { Name = c_Renderer, Content = "6d33fe72-05fa-11dd-b015-000000010004" };
        }

        public static W3C.Smil.Meta Switch2V2()
        {
            return new W3C.Smil.Meta { Name = c_Renderer, Content = "6d33fe72-05fa-11dd-b015-000000010003" };
        }

        /// <summary>
        /// Asks the player to drive its output at 1920x1080, to go with a 1080p root layout.
        /// </summary>
        public static W3C.Smil.Meta SwitchTo1080p()
        {
            return new W3C.Smil.Meta { Name = "adapi:resolution", Content = "1920x1080" };
        }
    }
}
