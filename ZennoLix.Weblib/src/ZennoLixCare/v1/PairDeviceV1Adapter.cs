/*
 * Binds a player to a virtual device. The pairing code from GetPairingCodeV1Adapter is posted to
 * virtualDevices/{virtualDeviceID}/pair with a user token. The reply returns
 * virtualDevicePairedID. SetTicketV1Adapter needs that value together with the virtual device ID
 * to address tasks to the paired player.
 */
using System;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// Binds the player that holds the pairing code to a virtual device.
    /// </summary>
    internal class PairDeviceV1Adapter :
        SAWebServiceAdapter<DBNull, PairDeviceV1Adapter.PairDeviceV1Response>
    {
        internal static SAWSResponse Send(string virtualDeviceID, string pairingCode, string userToken)
        {
            // Each of the three arguments must be non-empty, otherwise ArgumentNullException is
            // thrown before any request.
            if (String.IsNullOrEmpty(virtualDeviceID)) { throw new ArgumentNullException("virtualDeviceID"); }
            if (String.IsNullOrEmpty(pairingCode)) { throw new ArgumentNullException("pairingCode"); }
            if (String.IsNullOrEmpty(userToken)) { throw new ArgumentNullException("userToken"); }

            var request = new SAWSRequest();
            request.Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme;
            request.Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host;
            request.Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port);
            request.Method = HttpMethod.Post;
            request.PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON;
            // The ID is joined into the path as given. For example, ID "vd1" with BASE_URL "/v1/"
            // gives "/v1/virtualDevices/vd1/pair".
            request.RequestUri = ZennoLixCareConstantsV1.BASE_URL + "virtualDevices/" + virtualDeviceID + "/pair";
            request.WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT);
            request.AuthToken = userToken;
            request.APPID = ZennoLixCareConstantsV1.APP_ID;

            return SendRequestAsync(request, null, JsonConvert.SerializeObject(new PairDeviceV1TxData() { pairingCode = pairingCode }));
        }

        internal class PairDeviceV1TxData
        {
            public string pairingCode;
        }

        internal class PairDeviceV1RxData
        {
            public string virtualDeviceID;
            /// <summary>
            /// Keep this value, because every later task call for the device puts it into its path.
            /// </summary>
            public string virtualDevicePairedID;
        }

        internal class PairDeviceV1Response : ZennoLixCareResponse<PairDeviceV1RxData>
        {
        }
    }
}
