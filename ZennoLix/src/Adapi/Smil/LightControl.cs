namespace ZennoLix.Adapi.Smil
{
    /// <summary>
    /// Switches the lights of every touch button at once. Each read gives a new element, so the
    /// caller may set its timing.
    /// </summary>
    public static class LightControl
    {
        private const string c_Api = "adapi:lightControl";

        public static W3C.Smil.MediaObject AllOn
        {
            get { return _touch_buttons("on"); }
        }

        public static W3C.Smil.MediaObject AllOff
        {
            get { return _touch_buttons("off"); }
        }

        private static W3C.Smil.MediaObject _touch_buttons(string state)
        {
            var light = new W3C.Smil.MediaObject { Source = c_Api };
            light.Add(new W3C.Smil.Parameter("touchButton", state));
            return light;
        }
    }
}
