/*
 * Fetches the current settings of one paired virtual device from the v1 API. It sends a GET with
 * no body and the user token and v1 APPID, and the reply's payload is read as
 * DeviceCurrentSettings.
 */
using System;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    internal class GetCurrentSettingsV1Adapter :
        SAWebServiceAdapter<DBNull, GetCurrentSettingsV1Adapter.GetCurrentSettingsV1Response>
    {
        /// <summary>
        /// Each of the three arguments must be non-empty. An empty string also throws
        /// ArgumentNullException naming that parameter.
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
            // Both IDs become path segments: device "a" paired as "b" gives BASE_URL +
            // "virtualDevices/a/b/currentSettings". This method does not escape them.
            request.RequestUri = ZennoLixCareConstantsV1.BASE_URL +
                           "virtualDevices/" + virtualDeviceID + "/" + virtualDevicePairedID + "/currentSettings";
            request.WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT);
            request.AuthToken = userToken;
            request.APPID = ZennoLixCareConstantsV1.APP_ID;

            return SendRequestAsync(request, null, null);

        }

        internal class GetCurrentSettingsV1Response : ZennoLixCareResponse<DeviceCurrentSettings>
        {
        }
    }
}
