/*
 * Builds an authenticated GET for the heartbeat of one paired virtual device on the care API
 * server. It returns the adapter base's reply, whose envelope leaves the payload as a plain
 * object.
 */
using System;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare
{
    /// <summary>
    /// Wraps the GET on the device "virtualDevices/&lt;id&gt;/&lt;pairedID&gt;/heartbeat" path; the
    /// answer is in the time headers, the body is not read.
    /// </summary>
    internal class GetHeartbeatAdapter : SAWebServiceAdapter<DBNull, ZennoLixCareResponse<object>>
    {
        /// <summary>
        /// A null or empty ID or token throws ArgumentNullException before any request is made. The
        /// IDs go into the path unescaped, and the wait limit is 30 seconds.
        /// </summary>
        internal static SAWSResponse GetDeviceHeartbeat(string virtualDeviceID, string virtualDevicePairedID, string applicationToken)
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
                RequestUri = ZennoLixCareConstants.DEVICE_BASE_PATH + "virtualDevices/" + virtualDeviceID + "/" + virtualDevicePairedID + "/heartbeat",
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = applicationToken,
            });
        }
    }
}
