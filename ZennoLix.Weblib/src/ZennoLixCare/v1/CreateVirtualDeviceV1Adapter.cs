/*
 * Creates a virtual device with the given name by posting it to virtualDevices with a user token.
 * The reply gives the new device's ID and name. That ID is the virtualDeviceID that
 * PairDeviceV1Adapter and SetTicketV1Adapter put into their request paths.
 */
using System;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// Creates a virtual device under the account of the user token.
    /// </summary>
    internal class CreateVirtualDeviceV1Adapter :
        SAWebServiceAdapter<DBNull, CreateVirtualDeviceV1Adapter.CreateVirtualDeviceV1Response>
    {
        internal static SAWSResponse Send(string virtualDeviceName, string userToken)
        {
            // Both arguments must be non-empty, otherwise ArgumentNullException is thrown and
            // nothing is sent.
            if (String.IsNullOrEmpty(virtualDeviceName)) { throw new ArgumentNullException("virtualDeviceName"); }
            if (String.IsNullOrEmpty(userToken)) { throw new ArgumentNullException("userToken"); }

            var request = new SAWSRequest();
            request.Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme;
            request.Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host;
            request.Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port);
            request.Method = HttpMethod.Post;
            request.PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON;
            // The path names no account, so the user token alone decides which account owns the
            // new device.
            request.RequestUri = ZennoLixCareConstantsV1.BASE_URL + "virtualDevices";
            request.WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT);
            request.AuthToken = userToken;
            request.APPID = ZennoLixCareConstantsV1.APP_ID;

            return SendRequestAsync(request, null, JsonConvert.SerializeObject(new CreateVirtualDeviceV1TxData() { virtualDeviceName = virtualDeviceName }));
        }

        internal class CreateVirtualDeviceV1TxData
        {
            public string virtualDeviceName;
        }

        internal class CreateVirtualDeviceV1RxData
        {
            /// <summary>
            /// Keep this value: it forms a path segment of the pair and task calls.
            /// </summary>
            public string virtualDeviceID;
            public string virtualDeviceName;
        }

        internal class CreateVirtualDeviceV1Response : ZennoLixCareResponse<CreateVirtualDeviceV1RxData>
        {
        }
    }
}
