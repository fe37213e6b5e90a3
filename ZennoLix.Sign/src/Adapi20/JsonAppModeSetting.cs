using Newtonsoft.Json;

namespace ZennoLix.Adapi20.Console
{
    /// <summary>
    /// What the player starts at boot: the address of its start content. A player in LAN mode
    /// starts its own local content, so its uri begins with "http://localhost".
    /// </summary>
    public class JsonAppModeSetting
    {
        [JsonProperty("uri")]
        public string uri { get; set; }
    }
}
