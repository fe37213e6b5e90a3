/*
 * Looks up ZennoLixCare licenses for devices identified by virtual device ID. Send copies the
 * caller's assignee list into an array and serializes it as the body of a POST to
 * licenseKeys/assignee, authorized by the given token. It returns the SAWSResponse from the
 * inherited SendRequestAsync. The reply data is a list of entries, each pairing an assignee with a
 * dictionary of license results keyed by category string. Two read-only properties pick the
 * cloudUpdate and ZennoLixCare categories out of that dictionary, so callers need not know the
 * keys.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// 以 ZennoLixCare 的 InUseDevice (Gadget) 來取得指定設備的 ZennoLix Care授權資訊
    /// </summary>
    public class GetLicenseByAssigneeV1Adapter : SAWebServiceAdapter<DBNull, GetLicenseByAssigneeV1Adapter.GetLicenseByAssigneeV1Response>
    {
        public class GetLicenseByAssigneeV1Response : ZennoLixCareResponse<List<GetLicenseByAssigneeV1RxData>>
        {

        }

        internal class GetLicenseByAssigneeV1TxData
        {
            public LicenseAssigneeInfoV1[] assigneeList;
        }

        public class GetLicenseByAssigneeV1RxData
        {
            public LicenseAssigneeInfoV1 assignee;
            /// <summary>
            /// Keyed by category strings such as LicenseV1Constants.LicenseCategory_iCare. It stays
            /// null when the reply omits it, which the properties below allow for.
            /// </summary>
            public Dictionary<string, LicenseCategoryCombinationResultV1> licenses{ get; set; }

            /// <summary>
            /// Cloud 授權的相關資訊
            /// </summary>
            public LicenseCategoryCombinationResultV1 CloudLicenseCombinationResult
            {
                get
                {
                    LicenseCategoryCombinationResultV1 certainLicense;
                    // Returns null both when the dictionary is absent and when the cloudUpdate key
                    // is missing, so the result must be null-checked.
                    if( this.licenses != null ){
                        if( this.licenses.TryGetValue(LicenseV1Constants.LicenseCategory_cloudUpdate, out certainLicense) ){
                           return certainLicense;
                        }
                    }
                    return null;
                }
            }
            /// <summary>
            /// ZennoLixCare 授權的相關資訊
            /// </summary>
            public LicenseCategoryCombinationResultV1 ZennoLixCareLicenseCombinationResult
            {
                get
                {
                    LicenseCategoryCombinationResultV1 certainLicense;
                    // This lookup uses the ZennoLixCare category key and has the same null cases.
                    if( this.licenses != null ){
                        if( this.licenses.TryGetValue(LicenseV1Constants.LicenseCategory_iCare, out certainLicense) ){
                           return certainLicense;
                        }
                    }
                    return null;
                }
            }
        }

        public static SAWebServiceAdapter<DBNull, GetLicenseByAssigneeV1Response>.SAWSResponse Send(List<LicenseAssigneeInfoV1> assigneeList, string userToken)
        {
            // An empty list passes and is sent as an empty assigneeList array; null entries inside
            // the list are not checked.
            if( assigneeList == null ) { throw new ArgumentNullException("assigneeList"); }
            if( string.IsNullOrEmpty(userToken) ){ throw new ArgumentNullException("userToken"); }

            // ToArray takes a snapshot, so later changes to the caller's list do not alter the
            // body.
            GetLicenseByAssigneeV1TxData txData = new GetLicenseByAssigneeV1TxData(){ assigneeList = assigneeList.ToArray() };

            return SAWebServiceAdapter<DBNull, GetLicenseByAssigneeV1Response>.SendRequestAsync
            (
                new SAWSRequest()
                {
                    Protocal = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Scheme,
                    Host = ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Host,
                    Port = Convert.ToUInt16(ZennoLixCareConstantsV1.IADEACARE_API_SERVER.Port),
                    Method = System.Net.Http.HttpMethod.Post,
                    PayloadMediaType = ZennoLixCareConstantsV1.CONTENT_TYPE_JSON,
                    RequestUri = ZennoLixCareConstantsV1.BASE_URL + "licenseKeys/assignee",
                    WaitTimeout = new TimeSpan(0, 0, ZennoLixCareConstantsV1.URI_DEFAULT_TIMEOUT),
                    AuthToken = userToken,
                    APPID = ZennoLixCareConstantsV1.APP_ID
                },
                null,
                JsonConvert.SerializeObject(txData)
            );
        }
    }
}
