using System;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.CloudServer
{
    /// <summary>
    /// One playlist stored on a cloud server. The content key (ContentZennoLixId) names its
    /// folder and is what players are assigned; ContentID is the playlist's own ID. The server
    /// keeps this record as the content's content.json.
    /// </summary>
    public class CloudContentInfo
    {
        public CloudContentInfo()
        {
            PlayerID = new Guid[0];
        }

        public CloudContentInfo(Guid server, string content)
            : this()
        {
            ServerID = server;
            ContentZennoLixId = content;
        }

        [JsonIgnore]
        public Guid ServerID { get; set; }

        [JsonProperty("contentKey")]
        public string ContentZennoLixId { get; set; }

        [JsonProperty("id")]
        public Guid ContentID { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("modifyTimeUtc")]
        public DateTime ModifyTimeUtc { get; set; }

        [JsonProperty("updateKey")]
        public Guid UpdateKey { get; set; }

        [JsonProperty("players")]
        public Guid[] PlayerID { get; set; }

        [JsonProperty("thumbnailUrl")]
        public string ThumbnailUrl { get; set; }

        /// <summary>
        /// File name of the content's latest script, e.g. "index.smil-637...".
        /// </summary>
        [JsonProperty("script")]
        public string Script { get; set; }
    }
}
