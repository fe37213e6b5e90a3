/*
 * Data shapes for a virtual device record read from JSON, mapping the service's member names onto
 * shorter property names. A VirtualDevice carries its identity, its pairing state, a nested data
 * object and a Detail. Detail holds the heartbeat time and a status made of several setting
 * groups, and it also derives the player ID from the status info.
 */
using Newtonsoft.Json;
using System;

namespace ZennoLix.Weblib.ZennoLixCare
{
    public class VirtualDevice
    {
        [JsonProperty("virtualDeviceID")]
        public string ID { get; set; }
        
        [JsonProperty("virtualDeviceName")]
        public string Name { get; set; }
        
        [JsonProperty("virtualDevicePairedID")]
        public string PairedID { get; set; }

        /// <summary>
        /// 在回應中是直接讀取成員 isVirtualDevicePaired
        /// </summary>
        [JsonProperty("isVirtualDevicePaired")]
        public bool isPaired { get; set; }

        [JsonProperty("virtualDeviceData")]
        public virtualDeviceData Data { get; set; }

        [JsonProperty("detail")]
        public VirtualDeviceDetailItem Detail { get; set; }       
    }

    public class VirtualDeviceDetailItem
    {
        /// <summary>
        /// JsonProperty lets Json.NET assign the value through the internal setter, while code
        /// outside the assembly can only read it.
        /// </summary>
        [JsonProperty("heartbeatTime")]
        public long HeartbeatTime { get; internal set; }

        [JsonProperty("status")]
        public VirtualDeviceDetailStatus Status { get; internal set; }

        /// <summary>
        /// Returns Guid.Empty when the status or its info is missing, or when the text does not
        /// parse. For example, a player ID of "not-a-guid" yields Guid.Empty, so Empty means no
        /// usable player ID.
        /// </summary>
        public Guid PlayerID
        {
            get
            {
                if(Status == null || Status.Info == null)
                {
                    return Guid.Empty;
                }
                if (Guid.TryParse(Status.Info.PlayerID, out Guid retVal))
                {
                    return retVal;
                }
                return Guid.Empty;
            }
        }
    }    
    /// <summary>
    /// Each member maps one status section of the JSON, and a section absent from the reply stays
    /// null. PlayerID checks Info for exactly that case.
    /// </summary>
    public class VirtualDeviceDetailStatus
    {
        [JsonProperty("info")]
        public ZennoLixCareDeviceInfoSetting Info { get; set; }

        [JsonProperty("time")]
        public ZennoLixCareDeviceTimeSetting Time { get; set; }

        [JsonProperty("app")]
        public ZennoLixCareDeviceAppSetting App { get; set; }

        [JsonProperty("hardware")]
        public ZennoLixCareDeviceHarderwareSetting Hardware { get; set; }

        [JsonProperty("net")]
        public ZennoLixCareDeviceNetSetting Net { get; set; }

        [JsonProperty("debug")]
        public ZennoLixCareDeviceDebugSetting Debug { get; set; }

        [JsonProperty("schedule")]
        public ZennoLixCareDeviceScheduleSetting Schedule { get; set; }
    }
    /// <summary>
    /// Nested data object that reuses the same virtualDeviceID and virtualDeviceName member names
    /// as VirtualDevice itself.
    /// </summary>
    public class virtualDeviceData
    {
        [JsonProperty("virtualDeviceID")]
        public string ID { get; set; }

        [JsonProperty("virtualDeviceName")]
        public string Name { get; set; }
    }
}
