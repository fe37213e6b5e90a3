/*
 * Exchanges the application ID and secret from ZennoLixCareConstants for an application token.
 * GetApplicationToken serializes both into a JSON body and builds a POST to the "token" path under
 * APPLICATION_BASE_PATH, with a 30-second wait. It passes the request and body to the inherited
 * SendRequestAsync. The adapter's second type argument, ApplicationTokenResponse, wraps
 * ApplicationTokenInfo as the expected payload.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare
{
    public class CreateApplicationTokenAdapter : SAWebServiceAdapter<DBNull, CreateApplicationTokenAdapter.ApplicationTokenResponse>
    {
        #region static method
        /// <summary>
        /// Takes no arguments: the ID and secret come from ZennoLixCareConstants, and the request
        /// carries no auth token.
        /// </summary>
        public static SAWSResponse GetApplicationToken() {

            string content = JsonConvert.SerializeObject(new
            {
                applicationId = ZennoLixCareConstants.IADEACARE_APPLICATION_ID,
                applicationSecret = ZennoLixCareConstants.IADEACARE_APPLICATION_SECRET,
            });
            // Convert.ToUInt16 throws OverflowException if the server URI's Port is outside
            // 0..65535. For example, Uri reports -1 when its scheme has no known default port.
            SAWSRequest request = new SAWSRequest() {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Post,
                RequestUri = ZennoLixCareConstants.APPLICATION_BASE_PATH + "token",
                WaitTimeout = new TimeSpan(0, 0, 30),
            };
            return SendRequestAsync(request, null, content);
        }
        #endregion
        #region ApplicationTokenInfo class
        public class ApplicationTokenInfo
       {
            public string applicationId { get; set; }
            public string applicationToken { get; set; }
       }
        #endregion

        #region ApplicationTokenResponse wrapper class
        public class ApplicationTokenResponse : ZennoLixCareResponse<ApplicationTokenInfo>
        {
            public ApplicationTokenResponse()
            : base()
            {
            }
        }
    #endregion
    }
}
