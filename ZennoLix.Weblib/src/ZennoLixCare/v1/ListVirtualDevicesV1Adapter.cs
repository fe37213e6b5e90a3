/*
 * Lists virtual devices from the v1 API, asking for 30 per page starting at the given skip offset.
 * When isSuperToken is set, the list is scoped to the given account. The requested detail
 * properties go into the query string. The reply is read into a paging envelope that holds a list
 * of VirtualDevicesRawData items.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    public class ListVirtualDevicesV1Adapter :
        SAWebServiceAdapter<DBNull, ListVirtualDevicesV1Adapter.ListVirtualDevicesV1Response>
    {
        public static SAWSResponse Send(List<String> requestedDeviceProperties,
                                        String token,
                                        UInt32 skip = 0,
                                        bool includeSharedDevices = false,
                                        bool isSuperToken = false,
                                        String accountID = "")
        {
            if (String.IsNullOrEmpty(token)) { throw new ArgumentNullException("token"); }
            // A null property list is treated as empty, which leaves the detail parameter out of
            // the query entirely.
            if (requestedDeviceProperties == null)
            {
                requestedDeviceProperties = new List<String>();
            }

            var request = new SAWSRequest
            {
                Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Get,
                PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON,
                RequestUri = ZennoLixCareConstantsV1.BASE_URL + (isSuperToken ? ("supers/accounts/" + accountID + "/") : "") + "virtualDevices",
                QueryString = "limit=30&skip=" + skip.ToString() +
                               (requestedDeviceProperties.Count > 0 ?
                                   ("&detail=" + String.Join(",", requestedDeviceProperties)) : ""),
                WaitTimeout = new TimeSpan(0, 0,
                                           ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT),
                AuthToken = token,
                APPID = ZennoLixCareConstantsV1.APP_ID
            };

            return SendRequestAsync(request, null, null);
        }

        public class ListVirtualDevicesV1Response : ZennoLixCareResponse<ListVirtualDevicesV1RxData>
        {
        }

        /// <summary>
        /// One device entry in the list. Its public fields are matched to reply keys by name.
        /// virtualDeviceSharing is typed as object, so its inner shape is not fixed here.
        /// </summary>
        public class VirtualDevicesRawData
        {
            public String playerID;
            public String virtualDeviceID;
            public String virtualDeviceName;
            public String virtualDeviceOwnerAccountName;
            public String virtualDeviceOwnerAccountID;
            public String virtualDevicePairedID;
            public VirtualDeviceDetailItem virtualDeviceDetail;
            public String[] virtualDeviceSharedAccountID;
            public object virtualDeviceSharing;
        }

        /// <summary>
        /// Paging envelope: when skip plus the itemList count is below total, another request with
        /// a larger skip returns the next page.
        /// </summary>
        public class ListVirtualDevicesV1RxData
        {
            public UInt32 total;
            public UInt32 limit;
            public UInt32 skip;
            public List<VirtualDevicesRawData> itemList;
        }
    }
}
