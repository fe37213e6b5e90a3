using System;

namespace ZennoLix.Weblib.CloudServer
{
    /// <summary>
    /// The first member, unknown, is the default value of a field that was never set.
    /// </summary>
    public enum AuthorityStatus { unknown, normal, unauthorized }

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
