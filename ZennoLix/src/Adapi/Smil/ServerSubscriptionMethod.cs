/*
 * XmlSerializer writes and reads each member as the lowercase text in its XmlEnum attribute;
 * Unknown is zero, so it is the default.
 */
namespace ZennoLix.Adapi.Smil
{
    public enum ServerSubscriptionMethod
    {
        [System.Xml.Serialization.XmlEnum("unknown")]
        Unknown,

        [System.Xml.Serialization.XmlEnum("get")]
        Get,

        [System.Xml.Serialization.XmlEnum("post")]
        Post,

        [System.Xml.Serialization.XmlEnum("put")]
        Put,

        [System.Xml.Serialization.XmlEnum("webdav")]
        Webdav
    }
}
