/*
 * Looks up ZennoLixCare licenses by owning account rather than by device. Send wraps the account
 * list in an ownerList array and posts it as JSON to licenseKeys/owner, with the token as
 * AuthToken. It returns the SAWSResponse from the inherited SendRequestAsync. Each reply entry
 * pairs an owner with a licenses dictionary keyed by category. There are no helper properties
 * here, so callers look up keys such as LicenseV1Constants.LicenseCategory_cloudUpdate themselves
 * and must allow for a null dictionary.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// 以 ZennoLixCare License Owner 身份來取得設備的 ZennoLix Care授權資訊
    /// </summary>
    public class GetLicenseByOwnerV1Adapter : SAWebServiceAdapter<DBNull, GetLicenseByOwnerV1Adapter.GetLicenseByOwnerV1Response>
    {
        public class GetLicenseByOwnerV1Response : ZennoLixCareResponse<List<GetLicenseByOwnerV1RxData>>
        {

        }

        internal class GetLicenseByOwnerV1TxData
        {
            public LicenseOwnerInfoV1[] ownerList;
        }

        public class GetLicenseByOwnerV1RxData
        {
            public LicenseOwnerInfoV1 owner;
			public Dictionary<string, LicenseCategoryCombinationResultV1> licenses{ get; set; }
        }

        public static SAWebServiceAdapter<DBNull, GetLicenseByOwnerV1Response>.SAWSResponse Send(List<LicenseOwnerInfoV1> ownerList, string token)
        {
            // A null list throws, but an empty one is sent as an empty array. A null or empty
            // token also throws ArgumentNullException.
            if( ownerList == null ) { throw new ArgumentNullException("ownerList"); }
            if( string.IsNullOrEmpty(token) ){ throw new ArgumentNullException("userToken"); }

            GetLicenseByOwnerV1TxData txData = new GetLicenseByOwnerV1TxData(){ ownerList = ownerList.ToArray() };

            return SAWebServiceAdapter<DBNull, GetLicenseByOwnerV1Response>.SendRequestAsync
            (
                new SAWSRequest()
                {
                    Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme,
                    Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host,
                    Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port),
                    Method = System.Net.Http.HttpMethod.Post,
                    PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON,
                    RequestUri = ZennoLixCareConstantsV1.BASE_URL + "licenseKeys/owner",
                    WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT),
                    AuthToken = token,
                    APPID = ZennoLixCareConstantsV1.APP_ID
                },
                null,
                JsonConvert.SerializeObject(txData)
            );
        }
    }
}
