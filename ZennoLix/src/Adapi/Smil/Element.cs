namespace ZennoLix.Adapi.Smil
{
    /// <summary>
    /// Player built-in media: VideoOff blanks the screen, VideoInput shows the capture input. Each
    /// read gives a new element, so the caller may set its timing, region and fit.
    /// </summary>
    public static class Element
    {
        public static W3C.Smil.MediaObject VideoOff
        {
            get { return new W3C.Smil.MediaObject { Source = "adapi:blankScreen" }; }
        }

        public static W3C.Smil.MediaObject VideoInput
        {
            get { return new W3C.Smil.Video { Source = "adapi:capture" }; }
        }
    }
}
