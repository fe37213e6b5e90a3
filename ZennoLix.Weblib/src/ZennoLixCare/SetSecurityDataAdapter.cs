/*
 * Stores security data for the account. SetSecurityData rejects null or empty arguments and
 * serializes the ID and data into a JSON body. It POSTs that body to the "security" path under
 * ACCOUNT_BASE_PATH, the same path GetSecurityDataAdapter reads with GET, using the account token
 * and a 30-second wait. The reply's SecurityIDInfo holds only the account and security IDs.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare
{
    public class SetSecurityDataAdapter : SAWebServiceAdapter<DBNull, SetSecurityDataAdapter.SetSecurityDataResponse> {
        #region static method
        public static SAWSResponse SetSecurityData(string securityID, string securityData, string accountToken) {
            if(string.IsNullOrEmpty(securityID)) { throw new ArgumentNullException("securityID"); }
            if(string.IsNullOrEmpty(securityData)) { throw new ArgumentNullException("securityData"); }
            if(string.IsNullOrEmpty(accountToken)) { throw new ArgumentNullException("accountToken"); }

            // The JSON keys are taken from the parameter names, so renaming securityID or
            // securityData changes the body the server receives.
            string content = JsonConvert.SerializeObject(new
            {
                securityID,
                securityData
            });
            SAWSRequest request = new SAWSRequest {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Post,
                RequestUri = ZennoLixCareConstants.ACCOUNT_BASE_PATH + "security",
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = accountToken,
            };
            return SendRequestAsync(request, null, content);
        }
        #endregion
        #region SetSecurityDataResponse
        public class SetSecurityDataResponse : ZennoLixCareResponse<SecurityIDInfo>
        {
            public SetSecurityDataResponse()
                : base()
            {
            }
        }
        #endregion
        #region SecurityIDInfo
        /// <summary>
        /// A separate type from GetSecurityDataAdapter.SecurityIDInfo; the two are not
        /// interchangeable despite sharing a name.
        /// </summary>
        public class SecurityIDInfo
        {
            [JsonProperty("accountID")]
            public int accountID { get; private set; }

            [JsonProperty("securityID")]
            public string securityID { get; private set; }

        }
        #endregion
    }
}
