using Newtonsoft.Json;

namespace ZennoLix.Adapi20.Console
{
    /// <summary>
    /// The player's system information. Any part the player does not report is null.
    /// </summary>
    public class PlayerSystemInfo
    {
        [JsonProperty("factoryInfo")]
        public PlayerFactoryInfo FactoryInfo { get; set; }

        [JsonProperty("firmwareInfo")]
        public PlayerFirmwareInfo FirmwareInfo { get; set; }

        [JsonProperty("modelInfo")]
        public PlayerModelInfo ModelInfo { get; set; }

        /// <summary>
        /// When the player last started; it changes with every reboot.
        /// </summary>
        [JsonProperty("bootTime")]
        public string BootTime { get; set; }
    }

    public class PlayerFactoryInfo
    {
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("factoryDefaults")]
        public string[] FactoryDefaults { get; set; }
    }

    public class PlayerFirmwareInfo
    {
        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }
    }

    public class PlayerModelInfo
    {
        [JsonProperty("pcb")]
        public string PCB { get; set; }

        [JsonProperty("pcbRevision")]
        public string PCBRevision { get; set; }
    }
}
