/*
 * Kind of play item; Unknown is zero, so an unset value reads as Unknown.
 */
namespace ZennoLix.Panda
{
    /// <summary>
    /// 播送項的類型。
    /// </summary>
    public enum PlayitemType
    {
        Unknown,
        Text,
        Video,
        Image,
        PPT,
        Internal,
        Audio,
        VideoInput,
        Widget
    }
}
