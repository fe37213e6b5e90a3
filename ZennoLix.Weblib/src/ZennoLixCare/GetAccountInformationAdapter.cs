/*
 * Builds an authenticated GET for one account on the care API server and returns what the shared
 * adapter base gives back, typed so the reply is read as an account inside the care response
 * envelope.
 */
using System;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare
{
    /// <summary>
    /// Wraps the GET on the account "accounts/&lt;accountID&gt;" path, which returns one account.
    /// </summary>
    public class GetAccountInformationAdapter : SAWebServiceAdapter<DBNull, GetAccountInformationAdapter.GetAccountInformationResponse>
    {
        #region static method
        /// <summary>
        /// Null and empty arguments both throw ArgumentNullException before anything is sent. The
        /// account ID is escaped, so a slash or space in it cannot change the path. The wait limit
        /// is 30 seconds.
        /// </summary>
        public static SAWSResponse GetAccountInformation(string accountID, string applicationToken) {
            if(string.IsNullOrEmpty(accountID)) { throw new ArgumentNullException("accountID"); }
            if(string.IsNullOrEmpty(applicationToken)) { throw new ArgumentNullException("applicationToken"); }

            var request = new SAWSRequest() {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Get,
                RequestUri = ZennoLixCareConstants.ACCOUNT_BASE_PATH + "accounts/" + Uri.EscapeDataString(accountID),
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = applicationToken
            };
            return SendRequestAsync(request);
        }
        #endregion
        #region GetAccountInformationResponse inner class
        /// <summary>
        /// Empty subclass that fixes the envelope's payload type to the account; the base class
        /// uses it as the response type.
        /// </summary>
        public class GetAccountInformationResponse : ZennoLixCareResponse<ZennoLixCareAccount>
        {
        }
        #endregion
    }
}
