using ZennoLix.Panda.Translator;

namespace ZennoLix.Adapi.Smil
{
    /// <summary>
    /// Media object parameters the players read, as plain W3C.Smil.Parameter objects.
    /// </summary>
    public static class Parameter
    {
        /// <summary>
        /// NoCache makes the player fetch the media again instead of playing a cached copy; Cache
        /// lets it keep one.
        /// </summary>
        public static W3C.Smil.Parameter CacheContorl(CacheControl type)
        {
            return new W3C.Smil.Parameter("cacheControl", type == CacheControl.NoCache ? "no-cache" : "cache");
        }
    }
}
