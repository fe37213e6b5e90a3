using ZennoLix.Weblib.CloudServer;
using ZennoLix.Weblib.CloudServer.AWS;
using ZennoLix.Weblib.ZennoLixCare;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ZennoLix.Weblib.Manager
{
    /// <summary>
    /// Says whether a change to cloud content added, updated or removed it.
    /// </summary>
    public enum CloudContentChangedMode
    {
        /// <summary>
        ///     upload add new content
        /// </summary>
        Add,
        /// <summary>
        ///     upload update content
        /// </summary>
        Update,
        /// <summary>
        ///     remove the content
        /// </summary>
        Remove,
    }
}
