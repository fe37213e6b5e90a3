/*
 * Fetches one stored security record for the account. GetSecurityData rejects null or empty
 * arguments and sends the ID as the securityID query parameter. The request is a GET to the
 * "security" path under ACCOUNT_BASE_PATH, authorized with the account token and given a 30-second
 * wait. The reply is typed as GetSecurityDataResponse, carrying a SecurityIDInfo.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare
{
    public class GetSecurityDataAdapter : SAWebServiceAdapter<DBNull, GetSecurityDataAdapter.GetSecurityDataResponse> {
#region static method
        public static SAWSResponse GetSecurityData(string securityID, string accountToken) {
            if(string.IsNullOrEmpty(securityID)) { throw new ArgumentNullException("securityID"); }
            if(string.IsNullOrEmpty(accountToken)) { throw new ArgumentNullException("accountToken"); }

            string queryString = SAWebHelper.GetQueryString(new List<KeyValuePair<String, String>>() {
                new KeyValuePair<String, String>("securityID", securityID)
            });

            SAWSRequest request = new SAWSRequest() {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Get,
                RequestUri = ZennoLixCareConstants.ACCOUNT_BASE_PATH + "security",
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = accountToken,
                QueryString = queryString,
            };
            return SendRequestAsync(request);
        }
        #endregion
#region GetSecurityDataResponse
        public class GetSecurityDataResponse : ZennoLixCareResponse<SecurityIDInfo>
        {
            public GetSecurityDataResponse()
                : base()
            {

            }
        }
#endregion
#region SecurityIDInfo
        /// <summary>
        /// These properties bind only through JsonProperty because their setters are private.
        /// accountID is an int here but a string in ZennoLixCareAccount. securityDataMD5 is held as
        /// received and is not compared with securityData in this class.
        /// </summary>
        public class SecurityIDInfo
        {
            [JsonProperty("accountID")]
            public int accountID { get; private set; }

            [JsonProperty("securityID")]
            public string securityID { get; private set; }

            [JsonProperty("securityData")]
            public string securityData { get; private set; }

            [JsonProperty("securityDataMD5")]
            public string securityDataMD5 { get; private set; }
        }
#endregion
    }
}
