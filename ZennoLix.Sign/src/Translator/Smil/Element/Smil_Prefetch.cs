using ZennoLix.Sign.Translator.Smil.Element.MediaElement;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    /// <summary>
    /// A prefetch element: the player fetches Source into its cache ahead of playback. Condition
    /// (the expr attribute) usually holds a SmilHelper cache condition, so a file already cached is
    /// not fetched again.
    /// </summary>
    public class Smil_Prefetch : Smil_Media_Base
    {
    }
}
