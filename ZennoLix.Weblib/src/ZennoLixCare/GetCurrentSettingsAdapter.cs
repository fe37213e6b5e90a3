/*
 * Builds an authenticated GET for the current settings of one paired virtual device on the care
 * API server. It returns the adapter base's reply, typed as the settings object.
 */
using System;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare
{
    /// <summary>
    /// Wraps the GET on the device "virtualDevices/&lt;id&gt;/&lt;pairedID&gt;/currentSettings" path;
    /// the reply is the settings object itself, with no envelope.
    /// </summary>
    internal class GetCurrentSettingsAdapter : SAWebServiceAdapter<DBNull, DeviceCurrentSettings>
    {
        /// <summary>
        /// Each of the three arguments must be non-empty, or ArgumentNullException is thrown. The
        /// two IDs are joined into the path unescaped, so they must already be safe in a path. The
        /// timeout is 30 seconds.
        /// </summary>
        internal static SAWSResponse GetCurrentSettings(string virtualDeviceID, string virtualDevicePairedID, string applicationToken)
        {
            if (string.IsNullOrEmpty(virtualDeviceID)) { throw new ArgumentNullException("virtualDeviceID"); }
            if (string.IsNullOrEmpty(virtualDevicePairedID)) { throw new ArgumentNullException("virtualDevicePairedID"); }
            if (string.IsNullOrEmpty(applicationToken)) { throw new ArgumentNullException("applicationToken"); }

            return SendRequestAsync(new SAWSRequest()
            {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Get,
                RequestUri = ZennoLixCareConstants.DEVICE_BASE_PATH + "virtualDevices/" + virtualDeviceID + "/" + virtualDevicePairedID + "/currentSettings",
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = applicationToken,
            });
        }
    }
}
