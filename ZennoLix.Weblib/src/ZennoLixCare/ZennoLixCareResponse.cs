using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Envelope of every device-care reply: Error 0 means the call succeeded and Data holds the
    /// result; any other value names the failure and ErrorMessage describes it.
    /// </summary>
    public class ZennoLixCareResponse<T>
    {
        [JsonProperty("error")]
        public int Error { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("data")]
        public T Data { get; set; }
    }
}
