/*
 * Gets an application token from the ZennoLixCare API server by presenting a super token, such as
 * the one CreateSuperTokenV1Adapter returns. Send checks the token and serializes a body holding
 * the fixed application ID from ZennoLixCareConstantsV1. It passes a POST to
 * supers/applications/token, with the super token as AuthToken, to the inherited SendRequestAsync
 * and returns that call's SAWSResponse unchanged.
 */
using System;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// 使用 Super Token 來建立 Application Token
    /// </summary>
    public class CreateApplicationTokenBySuperV1Adapter : SAWebServiceAdapter<DBNull, CreateApplicationTokenBySuperV1Adapter.CreateApplicationTokenBySuperV1Response>
    {
        public class CreateApplicationTokenBySuperV1Response : ZennoLixCareResponse<CreateApplicationTokenBySuperV1RxData>
        {

        }

        public class CreateApplicationTokenBySuperV1TxData
        {
            public string applicationID;
        }

        public class CreateApplicationTokenBySuperV1RxData
        {
            public string applicationID;
            public string applicationToken;
        }

        public static SAWebServiceAdapter<DBNull, CreateApplicationTokenBySuperV1Response>.SAWSResponse Send(string superToken)
        {
            // IsNullOrEmpty makes an empty string fail like null, both with ArgumentNullException,
            // while a whitespace-only token still passes.
            if( string.IsNullOrEmpty(superToken) ){ throw new ArgumentNullException("superToken"); }

            CreateApplicationTokenBySuperV1TxData txData = new CreateApplicationTokenBySuperV1TxData()
            {
                applicationID = ZennoLixCareConstantsV1.IADEACARE_APPLICATION_ID
            };

            // The TimeSpan(hours, minutes, seconds) form reads the timeout constant as seconds, so
            // a value of 30 gives 00:00:30. Convert.ToUInt16 throws OverflowException for a port
            // outside 0 to 65535.
            return SAWebServiceAdapter<DBNull, CreateApplicationTokenBySuperV1Response>.SendRequestAsync
            (
                new SAWSRequest()
                {
                    Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme,
                    Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host,
                    Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port),
                    Method = System.Net.Http.HttpMethod.Post,
                    PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON,
                    RequestUri = ZennoLixCareConstantsV1.BASE_URL + "supers/applications/token",
                    WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT),
                    APPID = ZennoLixCareConstantsV1.APP_ID,
                    AuthToken = superToken
                },
                null,
                JsonConvert.SerializeObject(txData)
            );
        }
    }
}
