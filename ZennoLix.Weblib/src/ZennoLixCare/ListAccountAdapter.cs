/*
 * Lists the accounts reachable with an application token. ListAccount rejects a null or empty
 * token and sends a GET to the "accounts" path under ACCOUNT_BASE_PATH with a 30-second wait. The
 * reply is typed as ListAccountResponse, whose payload is a list of ZennoLixCareAccount.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;

namespace ZennoLix.Weblib.ZennoLixCare
{
    public class ListAccountAdapter : SAWebServiceAdapter<DBNull, ListAccountAdapter.ListAccountResponse>
    {
        #region static method
        /// <summary>
        /// Takes the application token, unlike the security adapters, which take an account token.
        /// </summary>
        public static SAWSResponse ListAccount(string applicationToken) {
            if(string.IsNullOrEmpty(applicationToken)) { throw new ArgumentNullException("applicationToken"); }

            var request = new SAWSRequest() {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Get,
                RequestUri = ZennoLixCareConstants.ACCOUNT_BASE_PATH + "accounts",
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = applicationToken
            };
            return SendRequestAsync(request);
        }
        #endregion
        #region ListAccountResponse inner class
        public class ListAccountResponse : ZennoLixCareResponse<List<ZennoLixCareAccount>>
        {
            public ListAccountResponse()
                : base()
            {

            }
        }
        #endregion
    }
}
