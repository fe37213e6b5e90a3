/*
 * Sends an authenticated POST that binds the player holding a pairing code to one virtual device
 * on the care API server. The code travels as a JSON body. The reply is read into a care envelope
 * whose payload gives the device and paired IDs and whether pairing has finished.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare
{
    /// <summary>
    /// Wraps the POST on the device "virtualDevices/&lt;id&gt;/pairingCode" path, which binds the
    /// player holding the pairing code to the virtual device.
    /// </summary>
    internal class RegisterDeviceByPairingCodeAdapter : SAWebServiceAdapter<DBNull, RegisterDeviceByPairingCodeAdapter.RegisterDeviceResponse>
    {
        #region static method
        /// <summary>
        /// All three arguments must be non-empty, or ArgumentNullException is thrown;
        /// virtualDeviceID goes into the path unescaped.
        /// </summary>
        internal static SAWSResponse RegisterDevice(string virtualDeviceID, string pairingCode, string accountToken) {
            if(string.IsNullOrEmpty(virtualDeviceID)) { throw new ArgumentNullException("virtualDeviceID"); }
            if(string.IsNullOrEmpty(pairingCode)) { throw new ArgumentNullException("pairingCode"); }
            if(string.IsNullOrEmpty(accountToken)) { throw new ArgumentNullException("accountToken"); }

            // The anonymous type takes its member name from the variable, so for code X the body
            // is a JSON object with the single property pairingCode set to X.
            string content = JsonConvert.SerializeObject(new {
                pairingCode
            });

            SAWSRequest request = new SAWSRequest {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Post,
                RequestUri = ZennoLixCareConstants.DEVICE_BASE_PATH + "virtualDevices/" + virtualDeviceID + "/pairingCode",
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = accountToken
            };
            // The JSON body goes in as the third argument, with null for the second.
            return SendRequestAsync(request, null, content);
        }
        #endregion
        #region RegisterDeviceInfo class
        /// <summary>
        /// Filled only by deserialization: the JsonProperty attributes let Json.NET set these
        /// non-public properties through their private setters.
        /// </summary>
        internal class RegisterDeviceInfo
        {
            [JsonProperty("virtualDeviceID")]
            internal string virtualDeviceID { get; private set; }

            [JsonProperty("virtualDevicePairedID")]
            internal string virtualDevicePairedID { get; private set; }

            /// <summary>
            /// False while the player has not taken the pairing yet.
            /// </summary>
            [JsonProperty("isPairFinished")]
            internal bool isPairFinished { get; private set; }
        }
        #endregion
        #region RegisterDeviceResponse wrapper class
        /// <summary>
        /// Fixes the envelope's payload to RegisterDeviceInfo.
        /// </summary>
        internal class RegisterDeviceResponse : ZennoLixCareResponse<RegisterDeviceInfo>
        {
        }
        #endregion
    }
}
