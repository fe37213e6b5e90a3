/*
 * Maps a player's reported configuration and status from JSON into objects for Json.NET.
 * DeviceCurrentSettings is the top level: its "settings" object binds to DeviceDisplaySettings and
 * its "status" object binds to DeviceSettings. The ZennoLixCareDevice* classes mirror nested JSON
 * sections: app start, time, device info, adb debugging, ethernet and wifi networking, and the
 * reboot schedule. DeviceSettings holds the same kinds of values flat. It computes the read-only
 * PlayerID and AppStartUri from its internal PlayerIDFromJson and AppStart.
 */
using Newtonsoft.Json;
using System;

namespace ZennoLix.Weblib.ZennoLixCare
{

    /// <summary>
    /// Both properties stay null when their key is missing, since nothing initializes them.
    /// </summary>
    public class DeviceCurrentSettings
    {
        [JsonProperty("settings")]
        public DeviceDisplaySettings DisplaySettings { get; set; }

        [JsonProperty("status")]
        public DeviceSettings DeviceSettings { get; set; }

    }

    public class DeviceDisplaySettings
    {
        /// <summary>
        /// Json.NET treats each dotted name as one literal key of the object, not as a path. The
        /// JSON must hold a key spelled exactly "hardware.videoOut.0.format".
        /// </summary>
        [JsonProperty("hardware.videoOut.0.format")]
        public string DisplayFormat { get; set; }
        [JsonProperty("hardware.videoOut.0.rotation")]
        public string DisplayRotation { get; set; }
        /// <summary>
        /// Null marks a display value the JSON did not supply.
        /// </summary>
        public DeviceDisplaySettings()
        {
            DisplayFormat = null;
            DisplayRotation = null;
        }
    }


    /// <summary>
    /// Flattened view of one player. It has no JsonProperty attributes, so its values come from the
    /// nested ZennoLixCareDevice*Setting classes or from name-matching deserialization.
    /// </summary>
    public class DeviceSettings
    {

        #region DeviceSettings visible properties

        /// <summary>
        /// A null, empty or malformed PlayerIDFromJson gives Guid.Empty, so a caller cannot tell a
        /// missing ID from a bad one. For example, "abc" yields Guid.Empty, while 32 hex digits
        /// parse with or without hyphens.
        /// </summary>
        public Guid PlayerID
        {
            get
            {
                if (Guid.TryParse(PlayerIDFromJson, out Guid g))
                {
                    return g;
                }
                return Guid.Empty;
            }
        }
        /// <summary>
        /// Reads through AppStart, which the constructor sets to an empty setting object, so this
        /// is null until Data is filled. It throws NullReferenceException if AppStart is later set
        /// to null.
        /// </summary>
        public String AppStartUri { get { return this.AppStart.Data; } }
        public string SoundLevel { get; set; }
        public string HDMIAudioSamplingRate { get; set; }
        public string VideoFormat { get; set; }
        public string VideoRotation { get; set; }
        public string FirmwareVersion { get; set; }
        public string ModelName { get; set; }
        public string ModelDescription { get; set; }
        public string PCB { get; set; }
        public string PCBRevision { get; set; }
        public string PlayerName { get; set; }
        public bool EthernetDHCPEnable { get; set; }
        public string EthernetDNS1 { get; set; }
        public string EthernetDNS2 { get; set; }
        public bool EthernetEnable { get; set; }
        public string EthernetGateway { get; set; }
        public string EthernetIP { get; set; }
        public string EthernetMAC { get; set; }
        public string EthernetNetmask { get; set; }
        public string WifiAuthentication { get; set; }
        public bool WifiDHCPEnable { get; set; }
        public string WifiDNS1 { get; set; }
        public string WifiDNS2 { get; set; }
        public bool WifiEnable { get; set; }
        public string WifiGateway { get; set; }
        public string WifiIP { get; set; }
        public string WifiMAC { get; set; }
        public string WifiNetmask { get; set; }
        public string WifiSSID { get; set; }
        /// <summary>
        /// Null, not an empty array, when no reboot days are set.
        /// </summary>
        public string[] RebootDays { get; set; }
        public bool RebootEnable { get; set; }
        public string RebootTime { get; set; }
        public string TimeZone { get; set; }
        #endregion

        #region DeviceSettings internal properties
        /// <summary>
        /// Json.NET skips non-public properties that have no JsonProperty attribute. Deserializing
        /// DeviceSettings therefore leaves these at their constructor defaults, and only direct
        /// assignment fills them.
        /// </summary>
        internal ZennoLixCareDeviceAppStartSetting AppStart { get; set; }
        internal bool EnableDebugAdb { get; set; }
        internal bool EnableDebugTcp { get; set; }

        internal string DebugTcpPort { get; set; }
        internal bool HDCPEnable { get; set; }

        internal string ForegroundActivity { get; set; }
        internal string iCareVersion { get; set; }
        /// <summary>
        /// Held as text, so an unparsable value reaches PlayerID as Guid.Empty instead of failing
        /// deserialization.
        /// </summary>
        internal string PlayerIDFromJson { get; set; }
        internal string WarrantyName { get; set; }
        internal string WarrantyEndDate { get; set; }
        internal bool EthernetConnected { get; set; }
        internal bool WifiConnected { get; set; }
        internal string LocalTime { get; set; }
        #endregion

        /// <summary>
        /// The defaults stand for "not reported": strings are null and flags are false, except for
        /// the values noted below.
        /// </summary>
        public DeviceSettings() {
            AppStart = new ZennoLixCareDeviceAppStartSetting();
            EnableDebugAdb = false;
            EnableDebugTcp = false;
            DebugTcpPort = null;
            SoundLevel = null;
            HDMIAudioSamplingRate = null;
            VideoFormat = null;
            HDCPEnable = false;
            // The only string with a non-null default, so an unreported rotation reads as "0".
            VideoRotation = "0";
            FirmwareVersion = null;
            ForegroundActivity = null;
            iCareVersion = null;
            ModelName = null;
            ModelDescription = null;
            PCB = null;
            PCBRevision = null;
            PlayerIDFromJson = null;
            PlayerName = null;
            WarrantyName = null;
            WarrantyEndDate = null;
            EthernetConnected = false;
            // DHCP defaults to on for both interfaces, while the interfaces themselves default to
            // disabled.
            EthernetDHCPEnable = true;
            EthernetDNS1 = null;
            EthernetDNS2 = null;
            EthernetEnable = false;
            EthernetGateway = null;
            EthernetIP = null;
            EthernetMAC = null;
            EthernetNetmask = null;
            WifiAuthentication = null;
            WifiConnected = false;
            WifiDHCPEnable = true;
            WifiDNS1 = null;
            WifiDNS2 = null;
            WifiEnable = false;
            WifiGateway = null;
            WifiIP = null;
            WifiMAC = null;
            WifiNetmask = null;
            WifiSSID = null;
            RebootDays = null;
            RebootEnable = false;
            RebootTime = null;
            LocalTime = null;
            TimeZone = null;
        }

    }

    /// <summary>
    /// Settings and Solutions are typed object, so Json.NET stores their JSON as a JObject, a
    /// JArray or a primitive value. Callers must cast or inspect it.
    /// </summary>
    public class ZennoLixCareDeviceAppSetting
    {
        [JsonProperty("start")]
        public ZennoLixCareDeviceAppStartSetting Start { get; set; }
        [JsonProperty("settings")]
        public object Settings { get; set; }
        [JsonProperty("solutions")]
        public object Solutions { get; set; }
    }
    /// <summary>
    /// Any field missing from the JSON stays null, and Extras and Overlay keep their JSON untyped.
    /// </summary>
    public class ZennoLixCareDeviceAppStartSetting
    {
        [JsonProperty("packageName")]
        public string PackageName { get; set; }
        [JsonProperty("className")]
        public string ClassName { get; set; }

        [JsonProperty("action")]
        public string Action { get; set; }
        [JsonProperty("data")]
        public string Data { get; set; }
        [JsonProperty("extras")]
        public object Extras { get; set; }
        [JsonProperty("overlay")]
        public object Overlay { get; set; }
    }

    /// <summary>
    /// AutoTime is untyped, so its JSON is kept in whatever shape it arrives.
    /// </summary>
    public class ZennoLixCareDeviceTimeSetting
    {
        [JsonProperty("localTime")]
        public string LocalTime { get; set; }

        [JsonProperty("timeZone")]
        public string TimeZone { get; set; }

        [JsonProperty("autoTime")]
        public object AutoTime { get; set; }
    }
    public class ZennoLixCareDeviceInfoSetting
    {
        [JsonProperty("warrantyOverrideEndDate")]
        public string WarrantyEndDate { get; set; }
        [JsonProperty("warrantyName")]
        public string WarrantyName { get; set; }
        [JsonProperty("iCareVersion")]
        public string iCareVersion { get; set; }
        [JsonProperty("security")]
        public object Security { get; set; }
        [JsonProperty("playerName")]
        public string PlayerName { get; set; }
        /// <summary>
        /// The key is matched literally as foregroudActivity. Respelling it to match the property
        /// name would stop the value binding.
        /// </summary>
        [JsonProperty("foregroudActivity")]
        internal string ForegroundActivity { get; set; }
        [JsonProperty("firmware")]
        public string FirmwareVersion { get; set; }
        [JsonProperty("model")]
        public string ModelName { get; set; }
        [JsonProperty("modelDescription")]
        public string ModelDescription { get; set; }
        [JsonProperty("PCBName")]
        public string PCB { get; set; }
        [JsonProperty("PCBRevision")]
        public string PCBRevision { get; set; }
        /// <summary>
        /// Kept as a string here, while DeviceSettings turns its own copy into a Guid through
        /// PlayerID.
        /// </summary>
        [JsonProperty("playerId")]
        internal string PlayerID { get; set; }

    }

    public class ZennoLixCareDeviceDebugSetting
    {
        [JsonProperty("adb")]
        public ZennoLixCareDeviceDebugADBSetting ADB { get; set; }
    }
    /// <summary>
    /// Enable is internal, so it binds only through its attribute, and a missing "enabled" key
    /// leaves it false. Tcp stays null when "tcp" is absent.
    /// </summary>
    public class ZennoLixCareDeviceDebugADBSetting
    {
        [JsonProperty("enabled")]
        internal bool Enable { get; set; }
        [JsonProperty("tcp")]
        public ZennoLixCareDeviceDebugADBTcpSetting Tcp { get; set; }
    }
    public class ZennoLixCareDeviceDebugADBTcpSetting
    {
        [JsonProperty("enabled")]
        internal bool Enable { get; set; }
        [JsonProperty("port")]
        internal string Port { get; set; }
    }

    public class ZennoLixCareDeviceNetSetting
    {
        [JsonProperty("ethernet")]
        public ZennoLixCareDeviceNetEthernetSetting Ethernet { get; set; }
        [JsonProperty("wifi")]
        public ZennoLixCareDeviceNetWifiSetting Wifi { get; set; }
    }
    /// <summary>
    /// Shared by ethernet and wifi. Each "dhcp" key must hold an object with an "enabled" flag; a
    /// bare JSON true or false there makes deserialization throw.
    /// </summary>
    public class ZennoLixCareDeviceNetDHCPSetting
    {
        [JsonProperty("enabled")]
        public bool DHCPEnable { get; set; }

    }

    public class ZennoLixCareDeviceScheduleSetting
    {
        [JsonProperty("reboot")]
        public ZennoLixCareDeviceScheduleRebootSetting Reboot { get; set; }
    }
    /// <summary>
    /// A missing "enabled" key leaves RebootEnable false, and a missing "days" key leaves
    /// RebootDays null.
    /// </summary>
    public class ZennoLixCareDeviceScheduleRebootSetting
    {
        [JsonProperty("days")]
        public string[] RebootDays { get; set; }
        [JsonProperty("enabled")]
        public bool RebootEnable { get; set; }
        [JsonProperty("time")]
        public string RebootTime { get; set; }
    }
    /// <summary>
    /// Connected is internal and binds only through its attribute. DHCP stays null when the "dhcp"
    /// object is absent.
    /// </summary>
    public class ZennoLixCareDeviceNetEthernetSetting
    {
        [JsonProperty("connected")]
        internal bool Connected { get; set; }
        [JsonProperty("dhcp")]
        public ZennoLixCareDeviceNetDHCPSetting DHCP { get; set; }
        [JsonProperty("dns1")]
        public string DNS1 { get; set; }
        [JsonProperty("dns2")]
        public string DNS2 { get; set; }
        [JsonProperty("enabled")]
        public bool Enable { get; set; }
        [JsonProperty("gateway")]
        public string Gateway { get; set; }
        [JsonProperty("ip")]
        public string IP { get; set; }
        [JsonProperty("mac")]
        public string MAC { get; set; }
        [JsonProperty("netmask")]
        public string Netmask { get; set; }
    }
    /// <summary>
    /// Same layout as the ethernet class, plus authentication and SSID keys.
    /// </summary>
    public class ZennoLixCareDeviceNetWifiSetting
    {
        [JsonProperty("authentication")]
        public string Authentication { get; set; }
        [JsonProperty("connected")]
        internal bool Connected { get; set; }
        [JsonProperty("dhcp")]
        public ZennoLixCareDeviceNetDHCPSetting DHCP { get; set; }
        [JsonProperty("dns1")]
        public string DNS1 { get; set; }
        [JsonProperty("dns2")]
        public string DNS2 { get; set; }
        [JsonProperty("enabled")]
        public bool Enable { get; set; }
        [JsonProperty("gateway")]
        public string Gateway { get; set; }
        [JsonProperty("ip")]
        public string IP { get; set; }
        [JsonProperty("mac")]
        public string MAC { get; set; }
        [JsonProperty("netmask")]
        public string Netmask { get; set; }
        [JsonProperty("SSID")]
        public string SSID { get; set; }
    }

}
