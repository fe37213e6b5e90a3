/*
 * Creates a named virtual device on the API server. CreateVirtualDevice rejects null or empty
 * input and serializes the name as {"virtualDeviceName": name}. It POSTs that to the
 * "virtualDevices" path under DEVICE_BASE_PATH with a 30-second wait, authorized with the account
 * token rather than the application token. The reply is typed as CreateVirtualDeviceResponse,
 * carrying a VirtualDeviceInfo.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare
{
    internal class CreateVirtualDeviceAdapter : SAWebServiceAdapter<DBNull, CreateVirtualDeviceAdapter.CreateVirtualDeviceResponse>
    {
        #region static method
        internal static SAWSResponse CreateVirtualDevice(string devicename, string accountToken) {
            if(string.IsNullOrEmpty(devicename)) { throw new ArgumentNullException("devicename"); }
            if(string.IsNullOrEmpty(accountToken)) { throw new ArgumentNullException("accountToken"); }

            // The JSON key comes from the anonymous member's name, so renaming virtualDeviceName
            // changes what the server receives.
            string content = JsonConvert.SerializeObject(new {
                virtualDeviceName = devicename
            });

            SAWSRequest request = new SAWSRequest {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Post,
                RequestUri = ZennoLixCareConstants.DEVICE_BASE_PATH + "virtualDevices",
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = accountToken
            };
            // Null fills the second argument, and the serialized JSON goes as the body.
            return SendRequestAsync(request, null, content);
        }
        #endregion
        #region VirtualDeviceInfo class
        internal class VirtualDeviceInfo
        {
            /// <summary>
            /// This property is internal with a private setter, so the JsonProperty attribute is
            /// needed for Json.NET to bind it.
            /// </summary>
            [JsonProperty("virtualDeviceID")]
            internal string virtualDeviceID { get; private set; }

            [JsonProperty("virtualDeviceName")]
            internal string virtualDeviceName { get; private set; }

            /// <summary>
            /// Null marks fields that the response did not fill.
            /// </summary>
            internal VirtualDeviceInfo() {
                virtualDeviceName = null;
                virtualDeviceID = null;
            }
        }

        #endregion

        #region VirtualDeviceResponse wrapper class
        internal class CreateVirtualDeviceResponse : ZennoLixCareResponse<VirtualDeviceInfo>
        {
            public CreateVirtualDeviceResponse()
            : base()
            {
            }
        }
    #endregion
    }
}
