using System;

namespace ZennoLix.Weblib.CloudServer
{
    /// <summary>
    /// The first member, Unknown, is the default value of a field that was never set. Validating
    /// lasts while the server checks its credential and bucket.
    /// </summary>
    public enum AuthorityStatus { Unknown, Validating, Authorized, Forbidden }

    public interface ICloudServerProperty
    {
        Guid Uuid { get; }

        string Name { get; set; }

        /// <summary>
        /// In minutes; the SMIL builders multiply it by 60 and require it above zero.
        /// </summary>
        int PlayerCheckFrequency { get; set; }

        bool EnablePlaylog { get; set; }
    }
}
