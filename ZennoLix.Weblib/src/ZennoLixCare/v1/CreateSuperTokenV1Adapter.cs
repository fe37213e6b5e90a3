/*
 * Logs in to the ZennoLixCare API server with a super user's name and password, and the reply's
 * data holds a super ID and a token. It is the only request in these adapters that sets no
 * AuthToken, so it is the step that yields the super token the two BySuper adapters need. Send
 * checks both credentials, serializes them as JSON and posts them to tokens/superUser through the
 * inherited SendRequestAsync.
 */
using System;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// 使用 Super 的帳號和密碼來取得 Super Token
    /// </summary>
    public class CreateSuperTokenV1Adapter : SAWebServiceAdapter<DBNull, CreateSuperTokenV1Adapter.CreateSuperTokenV1Response>
    {
        public class CreateSuperTokenV1Response : ZennoLixCareResponse<CreateSuperTokenV1RxData>
        {

        }

        public class CreateSuperTokenV1TxData
        {
            public string superUserName;
            public string superUserPassword;
        }

        public class CreateSuperTokenV1RxData
        {
            public string superID;
            public string token;
        }


        public static SAWebServiceAdapter<DBNull, CreateSuperTokenV1Response>.SAWSResponse Send(string superName, string superPwd)
        {
            // Empty strings are rejected the same way as null, each with ArgumentNullException.
            if( string.IsNullOrEmpty(superName) ){ throw new ArgumentNullException("superName"); }
            if( string.IsNullOrEmpty(superPwd) ){ throw new ArgumentNullException("superPwd"); }

            // Newtonsoft writes public fields under their own names, so the body is
            // {"superUserName":...,"superUserPassword":...}, with the password sent as given.
            CreateSuperTokenV1TxData txData = new CreateSuperTokenV1TxData()
            {
                superUserName = superName,
                superUserPassword = superPwd
            };

            return SAWebServiceAdapter<DBNull, CreateSuperTokenV1Response>.SendRequestAsync
            (
                new SAWSRequest()
                {
                    Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme,
                    Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host,
                    Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port),
                    Method = System.Net.Http.HttpMethod.Post,
                    PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON,
                    RequestUri = ZennoLixCareConstantsV1.BASE_URL + "tokens/superUser",
                    WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT),
                    APPID = ZennoLixCareConstantsV1.APP_ID
                },
                null,
                JsonConvert.SerializeObject(txData)
            );
        }
    }
}
