/*
 * Asks the v1 API for the heartbeat of one paired virtual device. It builds the same GET as the
 * current-settings adapter and differs only in the last path segment and in declaring no payload
 * type for the reply.
 */
using System;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    internal class GetHeartbeatV1Adapter :
        SAWebServiceAdapter<DBNull, GetHeartbeatV1Adapter.GetHeartbeatV1Response>
    {
        /// <summary>
        /// Empty or null IDs and token throw ArgumentNullException before any request is built.
        /// </summary>
        internal static SAWSResponse Send(string virtualDeviceID,
                                          string virtualDevicePairedID,
                                          string userToken)
        {
            if (String.IsNullOrEmpty(virtualDeviceID)) { throw new ArgumentNullException("virtualDeviceID"); }
            if (String.IsNullOrEmpty(virtualDevicePairedID)) { throw new ArgumentNullException("virtualDevicePairedID"); }
            if (String.IsNullOrEmpty(userToken)) { throw new ArgumentNullException("userToken"); }

            var request = new SAWSRequest();
            request.Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme;
            request.Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host;
            request.Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port);
            request.Method = HttpMethod.Get;
            request.PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON;
            // Example: device "a" paired as "b" gives BASE_URL + "virtualDevices/a/b/heartbeat".
            request.RequestUri = ZennoLixCareConstantsV1.BASE_URL +
                           "virtualDevices/" + virtualDeviceID + "/" + virtualDevicePairedID + "/heartbeat";
            request.WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT);
            request.AuthToken = userToken;
            request.APPID = ZennoLixCareConstantsV1.APP_ID;

            return SendRequestAsync(request, null, null);

        }

        /// <summary>
        /// DBNull stands as the payload type, so no data model is declared for the heartbeat reply.
        /// </summary>
        internal class GetHeartbeatV1Response : ZennoLixCareResponse<DBNull>
        {
        }
    }
}
