/*
 * Exchanges the configured application ID and secret for an application token. Send posts them as
 * JSON to applications/token on the V1 server. The request carries no AuthToken. The reply
 * envelope's Data echoes the application ID and holds the token. The server address is read from
 * ZennoLixCareConstantsV1 on every call, so a call made after UpdateServerBaseUrl goes to the new
 * server.
 */
using System;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// 使用 Application ID 和 Secret 來取得 Application Token
    /// </summary>
    public class CreateApplicationTokenV1Adapter : SAWebServiceAdapter<DBNull, CreateApplicationTokenV1Adapter.CreateApplicationTokenV1Response>
    {
        public class CreateApplicationTokenV1Response : ZennoLixCareResponse<CreateApplicationTokenV1RxData>
        {

        }

        /// <summary>
        /// The field names become the JSON keys, so they must stay spelled as the service expects.
        /// </summary>
        public class CreateApplicationTokenV1TxData
        {
            public string applicationID;
            public string applicationSecret;
        }

        public class CreateApplicationTokenV1RxData
        {
            public string applicationID;
            public string token;
        }

        /// <summary>
        /// The application ID and secret come from constants; no token authorizes this call.
        /// </summary>
        public static SAWebServiceAdapter<DBNull, CreateApplicationTokenV1Response>.SAWSResponse Send()
        {
            CreateApplicationTokenV1TxData txData = new CreateApplicationTokenV1TxData()
            {
                applicationID = ZennoLixCareConstantsV1.IADEACARE_APPLICATION_ID,
                applicationSecret = ZennoLixCareConstantsV1.IADEACARE_APPLICATION_SECRET
            };

            // Uri.Port gives the scheme's default port (443 for https) when the address names
            // none. WaitTimeout is URI_DEFAULT_TIMEOUT, which is 30 seconds.
            return SAWebServiceAdapter<DBNull, CreateApplicationTokenV1Response>.SendRequestAsync
            (
                new SAWSRequest()
                {
                    Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme,
                    Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host,
                    Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port),
                    Method = System.Net.Http.HttpMethod.Post,
                    PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON,
                    RequestUri = ZennoLixCareConstantsV1.BASE_URL + "applications/token",
                    WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT),
                    APPID = ZennoLixCareConstantsV1.APP_ID
                },
                null,
                JsonConvert.SerializeObject(txData)
            );
        }
    }
}
