/*
 * Binds to a playlist or a player, written in XML as lowercase text.
 */
using System.Xml.Serialization;
namespace ZennoLix.Sign.RS232
{
    public enum RS232BindType
    {
        [XmlEnum("playlist")]
        Playlist = 0,

        [XmlEnum("player")]
        Player = 1
    }
}
