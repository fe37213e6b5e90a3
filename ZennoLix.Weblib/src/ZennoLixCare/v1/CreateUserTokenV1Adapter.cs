/*
 * Signs a user in. The account name, password and user name are posted with the application ID to
 * users/token on the V1 server. The reply's Data carries the account ID, user ID and user token.
 * The other V1 adapters take that token as their userToken or token argument and send it as
 * AuthToken. No token authorizes this call itself.
 */
using System;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// 使用帳號和密碼來取得 Account 的 User Token
    /// </summary>
    public class CreateUserTokenV1Adapter : SAWebServiceAdapter<DBNull, CreateUserTokenV1Adapter.CreateUserTokenV1Response>
    {
        public class CreateUserTokenV1Response : ZennoLixCareResponse<CreateUserTokenV1RxData>
        {

        }

        public class CreateUserTokenV1TxData
        {
            public string applicationID;
            public string accountName;
            public string password;
            public string userName;
        }

        /// <summary>
        /// The token field holds the value that later calls pass as AuthToken.
        /// </summary>
        public class CreateUserTokenV1RxData
        {
            public string applicationID;
            public string accountID;
            public string userID;
            public string token;
        }

        /// <summary>
        /// Signs the account in; the credentials travel in the JSON body, like the super sign-in.
        /// </summary>
        public static SAWebServiceAdapter<DBNull, CreateUserTokenV1Response>.SAWSResponse Send(string accountName, string password, string userName = "admin")
        {
            // A null or empty account name or password throws before any request is made. userName
            // is not checked and defaults to "admin".
            if( string.IsNullOrEmpty(accountName) ){ throw new ArgumentNullException("accountName"); }
            if( string.IsNullOrEmpty(password) ){ throw new ArgumentNullException("password"); }

            // applicationID in the body comes from IADEACARE_APPLICATION_ID. The APPID header set
            // below comes from the separate APP_ID setting, although both default to the same
            // text.
            CreateUserTokenV1TxData txData = new CreateUserTokenV1TxData()
            {
                applicationID = ZennoLixCareConstantsV1.IADEACARE_APPLICATION_ID,
                accountName = accountName,
                password = password,
                userName = userName
            };

            // AuthToken is left unset, because the credentials in the body are what the service
            // checks.
            return SAWebServiceAdapter<DBNull, CreateUserTokenV1Response>.SendRequestAsync
            (
                new SAWSRequest()
                {
                    Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme,
                    Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host,
                    Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port),
                    Method = System.Net.Http.HttpMethod.Post,
                    PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON,
                    RequestUri = ZennoLixCareConstantsV1.BASE_URL + "users/token",
                    WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT),
                    APPID = ZennoLixCareConstantsV1.APP_ID
                },
                null,
                JsonConvert.SerializeObject(txData)
            );
        }
    }
}
