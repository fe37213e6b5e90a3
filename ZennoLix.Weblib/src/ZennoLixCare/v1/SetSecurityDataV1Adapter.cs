/*
 * Stores a named piece of security data under an account through the v1 supers path. It posts the
 * name and value as a small JSON object with the token and v1 APPID, and the reply's payload is
 * read as a string.
 */
using System;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    public class SetSecurityDataV1Adapter : SAWebServiceAdapter<DBNull, SetSecurityDataV1Adapter.SetSecurityDataV1Response>
    {
        /// <summary>
        /// securityDataID, securityData and token must be non-empty or ArgumentNullException is
        /// thrown. accountID is not checked, so an empty one yields the path
        /// "supers/accounts//securityData".
        /// </summary>
        public static SAWSResponse Send(string securityDataID,
                                        string securityData,
                                        string token,
                                        string accountID)
        {
            if (String.IsNullOrEmpty(securityDataID)) { throw new ArgumentNullException("securityDataID"); }
            if (String.IsNullOrEmpty(securityData)) { throw new ArgumentNullException("securityData"); }
            if (String.IsNullOrEmpty(token)) { throw new ArgumentNullException("token"); }

            // The caller's securityDataID is sent under the JSON key securityDataName, because the
            // field names of SetSecurityDataV1TxData become the keys.
            var body = new SetSecurityDataV1TxData
            {
                securityDataName = securityDataID,
                securityData = securityData
            };

            return SendRequestAsync(new SAWSRequest
            {
                Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Post,
                PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON,
                RequestUri = ZennoLixCareConstantsV1.BASE_URL +
                             "supers/accounts/" + accountID + "/securityData",
                WaitTimeout = new TimeSpan(0, 0,
                                           ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT),
                AuthToken = token,
                APPID = ZennoLixCareConstantsV1.APP_ID,
            }, null, JsonConvert.SerializeObject(body));
        }

        public class SetSecurityDataV1Response : ZennoLixCareResponse<String>
        {
        }

        /// <summary>
        /// Request body shape: ID "k" with data "v" serializes to
        /// {"securityDataName":"k","securityData":"v"}.
        /// </summary>
        public class SetSecurityDataV1TxData
        {
            public string securityDataName;
            public string securityData;
        }
    }
}
