/*
 * Fetches the pairing code the service issues for a player. The player ID is sent as the uniqueId
 * query parameter of a GET to pairingCode, and a super token switches the path under supers/. The
 * reply holds the code and echoes uniqueId. PairDeviceV1Adapter then sends that code to bind the
 * player to a virtual device.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// Gets the pairing code the service issues for a player, identified by its player ID.
    /// </summary>
    internal class GetPairingCodeV1Adapter :
        SAWebServiceAdapter<DBNull, GetPairingCodeV1Adapter.GetPairingCodeV1Response>
    {
        internal static SAWSResponse Send(string playerID, string token, bool isSuperToken = false)
        {
            if (String.IsNullOrEmpty(playerID)) { throw new ArgumentNullException("playerID"); }
            if (String.IsNullOrEmpty(token)) { throw new ArgumentNullException("token"); }

            var request = new SAWSRequest();
            request.Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme;
            request.Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host;
            request.Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port);
            request.Method = HttpMethod.Get;
            request.PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON;
            // With BASE_URL "/v1/", a super token gives "/v1/supers/pairingCode" and a user token
            // gives "/v1/pairingCode".
            request.RequestUri = ZennoLixCareConstantsV1.BASE_URL + (isSuperToken ? "supers/" : "") + "pairingCode";
            // The player ID travels in the query string, not in a body, under the key uniqueId.
            request.QueryString = SAWebHelper.GetQueryString(new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("uniqueId", playerID)
            });
            request.WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT);
            request.AuthToken = token;
            request.APPID = ZennoLixCareConstantsV1.APP_ID;

            // A GET carries no payload, so none is passed.
            return SendRequestAsync(request, null, null);
        }

        internal class GetPairingCodeV1RxData
        {
            public string pairingCode;
            public string uniqueId;
        }

        internal class GetPairingCodeV1Response : ZennoLixCareResponse<GetPairingCodeV1RxData>
        {
        }
    }
}
