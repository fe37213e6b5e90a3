/*
 * Plain models that Newtonsoft.Json fills from the hardware part of a device status reply, with
 * JsonProperty binding each camelCase key to a property. Format, rotation, sound level and
 * sampling rate stay text, just as the service sends them. Any key missing from the reply leaves
 * its property null, except Enable, which stays false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare
{
    /// <summary>
    /// The "hardware" section of a device's status: the outputs are arrays, so setting
    /// "hardware.videoOut.0.format" is VideoOut[0].Format.
    /// </summary>
    public class ZennoLixCareDeviceHarderwareSetting
    {
        /// <summary>
        /// Null, not empty, when the reply has no "videoOut" key, so callers must check before
        /// indexing.
        /// </summary>
        [JsonProperty("videoOut")]
        public List<ZennoLixCareDeviceVideoOutSetting> VideoOut { get; set; }
        [JsonProperty("audioOut")]
        public List<ZennoLixCareDeviceAudioOutSetting> AudioOut { get; set; }
        [JsonProperty("hdmi")]
        public ZennoLixCareDeviceHDMISetting HDMI { get; set; }
    }
    public class ZennoLixCareDeviceVideoOutSetting
    {
        [JsonProperty("format")]
        public string Format { get; set; }
        [JsonProperty("rotation")]
        public string Rotation { get; set; }
        [JsonProperty("hdcp")]
        public ZennoLixCareDeviceEnabledSetting HDCP { get; set; }
    }
    public class ZennoLixCareDeviceAudioOutSetting
    {
        [JsonProperty("masterSoundLevel")]
        public string MasterSoundLevel { get; set; }
    }
    public class ZennoLixCareDeviceHDMISetting
    {
        [JsonProperty("audio")]
        public ZennoLixCareDeviceHDMIAudioSetting Audio { get; set; }
    }
    public class ZennoLixCareDeviceHDMIAudioSetting
    {
        /// <summary>
        /// This key is all lowercase, unlike the others, so a renamed property must keep this exact
        /// attribute.
        /// </summary>
        [JsonProperty("samplingrate")]
        public string SamplingRate { get; set; }
    }
    public class ZennoLixCareDeviceEnabledSetting
    {
        /// <summary>
        /// A missing "enabled" key reads as false, the same as a disabled output.
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enable { get; set; }
    }
}
