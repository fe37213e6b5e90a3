/*
 * Builds an authenticated GET that lists the account's virtual devices on the care API server,
 * optionally asking for extra detail fields. It returns the adapter base's reply, typed as a list
 * of devices inside the care envelope.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare
{
    /// <summary>
    /// Wraps the GET on the device "virtualDevices" path: every device of the account, each with
    /// the requested settings keys in its detail.
    /// </summary>
    public class ListVirtualDevicesAdapter : SAWebServiceAdapter<DBNull, ListVirtualDevicesAdapter.ListVirtualDevicesResponse>
    {
        #region static method
        /// <summary>
        /// Only the token is checked; fields may be null.
        /// </summary>
        public static SAWSResponse ListAllVirtualDevices(string accountToken, List<string> fields) {
            if(string.IsNullOrEmpty(accountToken)) { throw new ArgumentNullException("accountToken"); }

            var query = new List<KeyValuePair<string, string>>();
            // A null or empty field list adds no detail parameter. Otherwise all names go into one
            // comma-joined value: for fields a and b the pair is detail with value a,b, which
            // GetQueryString turns into the query text.
            if (fields != null && fields.Count > 0)
            {
                query.Add(new KeyValuePair<string, string>("detail", string.Join(",", fields)));
            }

            var request = new SAWSRequest() {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Get,
                RequestUri = ZennoLixCareConstants.DEVICE_BASE_PATH + "virtualDevices",
                QueryString = SAWebHelper.GetQueryString(query),
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = accountToken
            };
            return SendRequestAsync(request);
        }
        #endregion
        #region ListVirtualDevicesResponse inner class
        /// <summary>
        /// Fixes the envelope's payload to a list of virtual devices.
        /// </summary>
        public class ListVirtualDevicesResponse : ZennoLixCareResponse<List<VirtualDevice>>
        {
        }
        #endregion
    }
}
