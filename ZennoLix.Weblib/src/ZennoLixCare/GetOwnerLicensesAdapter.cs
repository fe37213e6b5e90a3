/*
 * Fetches the licenses held by one owner, following the same steps as the assignee lookup but with
 * owner[...] query keys and the licenses/owner path. The reply is read as an array of
 * OwnerLicensesRawData. That is a slimmer shape that keeps only each category's detail map and
 * each detail's raw key list.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare
{
    public class GetOwnerLicensesAdapter : SAWebServiceAdapter<DBNull, GetOwnerLicensesAdapter.GetOwnerLicensesResponse>
    {
        /// <summary>
        /// includeExpired has no default value here, unlike in the assignee call. An empty or null
        /// token, or a null owner, throws ArgumentNullException before any request is built.
        /// </summary>
        public static SAWSResponse GetLicenses(string applicationToken, DeviceCharacteristicInfo ownerData, bool includeExpired)
        {
            if (string.IsNullOrEmpty(applicationToken)) { throw new ArgumentNullException(nameof(applicationToken)); }
            if (ownerData == null) { throw new ArgumentNullException(nameof(ownerData)); }

            var queryList = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("owner[accountID]", ownerData.AccountID),
                new KeyValuePair<string, string>("owner[playerID]", ownerData.PlayerID),
                new KeyValuePair<string, string>("owner[virtualDeviceID]", ownerData.VirtualDeviceID),
                new KeyValuePair<string, string>("owner[virtualDevicePairedID]", ownerData.VirtualDevicePairedID),
                new KeyValuePair<string, string>("includeExpired", includeExpired.ToString()),
            };
            string qs = SAWebHelper.GetQueryString(queryList);
            // Sends a GET that waits at most 30 seconds. A configured port outside 0 to 65535
            // makes Convert.ToUInt16 throw.
            return SendRequestAsync(new SAWSRequest()
            {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Get,
                RequestUri = ZennoLixCareConstants.LICENSE_BASE_PATH + "licenses/owner",
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = applicationToken,
                QueryString = qs
            });
        }
        public class GetOwnerLicensesResponse : ZennoLixCareResponse<OwnerLicensesRawData[]>
        {

        }

        public class OwnerLicensesRawData
        {
            
            /// <summary>
            /// Keyed by license category. Each LicensesResult in turn keys its detail entries by
            /// string.
            /// </summary>
            public Dictionary<string, LicensesResult> licenses { get; set; }
            public class LicensesResult
            {
                public Dictionary<string, LicenseDetail> detail { get; set; }
            }
            /// <summary>
            /// Inside OwnerLicensesRawData this nested LicenseDetail hides the namespace-level
            /// LicenseDetail. The detail property above therefore uses this smaller type, which
            /// holds only licenseKeyList.
            /// </summary>
            public class LicenseDetail
            {
                public List<LicenseRawInfo> licenseKeyList { get; set; }
            }            
        }
    }
}
