/*
 * Asks the API server for a pairing code for one player. CreatePairingCode rejects null or empty
 * arguments and puts the player ID and name into the query string as uniqueId and deviceName. It
 * then sends a GET to the "pairingCode" path under DEVICE_BASE_PATH, authorized with the
 * application token and given a 30-second wait. The reply is typed as CreatePairingCodeResponse,
 * whose PairingCodeInfo payload nests a PairingData object for the device side of the pairing.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare
{
    internal class CreatePairingCodeAdapter : SAWebServiceAdapter<DBNull, CreatePairingCodeAdapter.CreatePairingCodeResponse>
    {
        #region static method
        internal static SAWSResponse CreatePairingCode(string playerID, string playerName, string applicationToken) {
            // ArgumentNullException is thrown for an empty string as well as for null. The checks
            // run in parameter order, so the first bad argument is the one named.
            if(string.IsNullOrEmpty(playerID)) { throw new ArgumentNullException("playerID"); }
            if(string.IsNullOrEmpty(playerName)) { throw new ArgumentNullException("playerName"); }
            if(string.IsNullOrEmpty(applicationToken)) { throw new ArgumentNullException("applicationToken"); }

            string queryString = SAWebHelper.GetQueryString(new List<KeyValuePair<String, String>>() {
                new KeyValuePair<String, String>("uniqueId", playerID), 
                new KeyValuePair<String, String>("deviceName", playerName), 
            });

            SAWSRequest request = new SAWSRequest {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Get,
                RequestUri = ZennoLixCareConstants.DEVICE_BASE_PATH + "pairingCode",
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = applicationToken,
                QueryString = queryString
            };
            // A GET carries no body, so no content argument is passed.
            return SendRequestAsync(request);
        }
        #endregion
        #region PairingCodeInfo class
        internal class PairingCodeInfo
        {
            /// <summary>
            /// Json.NET can fill these internal properties with private setters only because of
            /// their JsonProperty attributes. Without the attributes, the properties keep their
            /// defaults.
            /// </summary>
            [JsonProperty("pairingCode")]
            internal string pairingCode { get; private set; }

            /// <summary>
            /// Stored as int, so a numeric value above Int32.MaxValue makes deserialization throw.
            /// </summary>
            [JsonProperty("issueDateTime")]
            internal int issueDateTime { get; private set; }

            [JsonProperty("expireDateTime")]
            internal int expireDateTime { get; private set; }

            [JsonProperty("virtualDeviceID")]
            internal string virtualDeviceID { get; private set; }

            [JsonProperty("virtualDevicePairedID")]
            internal string virtualDevicePairedID { get; private set; }

            [JsonProperty("pairingData")]
            internal PairingData pairingData { get; private set; }
        }

        #endregion

        #region PairingData class
        internal class PairingData{
            [JsonProperty("uniqueId")]
            internal string uniqueId { get; private set; }

            [JsonProperty("deviceName")]
            internal string deviceName { get; private set; }

            [JsonProperty("isPairFinished")]
            internal bool isPairFinished { get; private set; }

            [JsonProperty("virtualDeviceID")]
            internal string virtualDeviceID { get; private set; }
        }
        #endregion

        #region PairingCodeResponse wrapper class
        internal class CreatePairingCodeResponse : ZennoLixCareResponse<PairingCodeInfo>
        {
            public CreatePairingCodeResponse()
            : base()
            {
            }
        }
    #endregion
    }
}
