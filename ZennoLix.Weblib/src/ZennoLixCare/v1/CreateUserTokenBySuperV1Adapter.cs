/*
 * Obtains a user token for a named account by presenting a super token to the ZennoLixCare API
 * server. Send checks the account ID, account name and super token, then packs them with a user
 * name into a JSON body. It posts that body to supers/users/token, with the super token as
 * AuthToken, through the inherited SendRequestAsync. The reply's data carries application, account
 * and user IDs plus the token.
 */
using System;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// 使用 Super 的 Token 來取得 Account 的 User Token
    /// </summary>
    public class CreateUserTokenBySuperV1Adapter : SAWebServiceAdapter<DBNull, CreateUserTokenBySuperV1Adapter.CreateUserTokenBySuperV1Response>
    {
        public class CreateUserTokenBySuperV1Response : ZennoLixCareResponse<CreateUserTokenBySuperV1RxData>
        {

        }

        public class CreateUserTokenBySuperV1TxData
        {
            public string userName;
            public string accountID;
            public string accountName;
        }

        public class CreateUserTokenBySuperV1RxData
        {
            public string applicationID;
            public string accountID;
            public string userID;
            public string token;
        }

        /// <summary>
        /// userName defaults to "admin" and, unlike the other three arguments, is not checked. An
        /// explicit null is therefore sent as "userName":null, which is how Newtonsoft writes null
        /// fields by default.
        /// </summary>
        public static SAWebServiceAdapter<DBNull, CreateUserTokenBySuperV1Response>.SAWSResponse Send(string accountID, string accountName, string superToken, string userName="admin")
        {
            // The checks run in parameter order, so when several arguments are null or empty, the
            // exception names the first one.
            if( string.IsNullOrEmpty(accountID) ){ throw new ArgumentNullException("accountID"); }
            if( string.IsNullOrEmpty(accountName) ){ throw new ArgumentNullException("accountName"); }
            if( string.IsNullOrEmpty(superToken) ){ throw new ArgumentNullException("superToken"); }

            // Field names become the JSON keys, so the server receives userName, accountID and
            // accountName exactly as spelled here.
            CreateUserTokenBySuperV1TxData txData = new CreateUserTokenBySuperV1TxData()
            {
                accountID = accountID,
                accountName = accountName,
                userName = userName,
            };

            return SAWebServiceAdapter<DBNull, CreateUserTokenBySuperV1Response>.SendRequestAsync
            (
                new SAWSRequest()
                {
                    Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme,
                    Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host,
                    Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port),
                    Method = System.Net.Http.HttpMethod.Post,
                    PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON,
                    RequestUri = ZennoLixCareConstantsV1.BASE_URL + "supers/users/token",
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
