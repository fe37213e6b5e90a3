using System;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// Asks for a named piece of security data of the account; the service makes it when the
    /// account has none yet. The data comes back base64 encoded.
    /// </summary>
    public class CreateSecurityDataV1Adapter : SAWebServiceAdapter<DBNull, CreateSecurityDataV1Adapter.CreateSecurityDataV1Response>
    {
        public static SAWSResponse Send(string securityDataID,
                                        string token,
                                        bool isSuperToken = false,
                                        string accountID = "")
        {
            if (String.IsNullOrEmpty(securityDataID)) { throw new ArgumentNullException("securityDataID"); }
            if (String.IsNullOrEmpty(token)) { throw new ArgumentNullException("token"); }

            var body = new CreateSecurityDataV1TxData
            {
                securityDataName = securityDataID
            };

            // A super token names the account in the path; a user token stands for its own.
            return SendRequestAsync(new SAWSRequest
            {
                Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Post,
                PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON,
                RequestUri = ZennoLixCareConstantsV1.BASE_URL +
                             (isSuperToken ? ("supers/accounts/" + accountID + "/") : "accounts/") + "securityData",
                WaitTimeout = new TimeSpan(0, 0,
                                           ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT),
                AuthToken = token,
                APPID = ZennoLixCareConstantsV1.APP_ID,
            }, null, JsonConvert.SerializeObject(body));
        }

        public class CreateSecurityDataV1Response : ZennoLixCareResponse<String>
        {
        }

        public class CreateSecurityDataV1TxData
        {
            public string securityDataName;
        }
    }
}
