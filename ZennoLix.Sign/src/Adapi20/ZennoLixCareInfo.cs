using System;
using Newtonsoft.Json;

namespace ZennoLix.Adapi20.Console
{
    /// <summary>
    /// Whether the player's care service is on and which virtual device it is paired as (empty
    /// when not paired). Two infos are equal when both values are.
    /// </summary>
    public class ZennoLixCareInfo : ICloneable
    {
        [JsonProperty("isEnabled")]
        public bool IsEnabled { get; set; }

        [JsonProperty("virtualDeviceId")]
        public string VirtualDeviceID { get; set; }

        public object Clone()
        {
            return new ZennoLixCareInfo() { IsEnabled = IsEnabled, VirtualDeviceID = VirtualDeviceID };
        }

        public override bool Equals(object obj)
        {
            var other = obj as ZennoLixCareInfo;
            return other != null && other.IsEnabled == IsEnabled
                && string.Equals(other.VirtualDeviceID ?? string.Empty, VirtualDeviceID ?? string.Empty, StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return IsEnabled.GetHashCode() ^ (VirtualDeviceID ?? string.Empty).GetHashCode();
        }
    }
}
