/*
 * Fetches the licenses held by one assignee from a remote license service and models the JSON
 * reply. GetLicenses checks its inputs, turns the assignee's four identifiers and the expiry flag
 * into a query string, and passes a GET request to the base adapter's SendRequestAsync. The reply
 * is read as an array of AssigneeLicensesRawData. Each entry keeps a dictionary of
 * LicensesCombinationResult keyed by category, and iCare and cloudUpdate read it with fixed
 * category keys.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ZennoLix.Weblib.ZennoLixCare
{
    public class GetAssigneeLicensesAdapter : SAWebServiceAdapter<DBNull, GetAssigneeLicensesAdapter.GetAssigneeLicensesResponse>
    {
        /// <summary>
        /// Throws ArgumentNullException for an empty token as well as a null one, and for a null
        /// assignee, so a blank token never reaches the request.
        /// </summary>
        public static SAWSResponse GetLicenses(string applicationToken, DeviceCharacteristicInfo assigneeData, bool includeExpired = false)
        {
            if (string.IsNullOrEmpty(applicationToken))
            {
                throw new ArgumentNullException(nameof(applicationToken));
            }
            if (assigneeData == null)
            {
                throw new ArgumentNullException(nameof(assigneeData));
            }

            // The keys use bracket syntax for the nested assignee object. includeExpired is sent
            // through bool.ToString(), so the value is "True" or "False".
            var queryList = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("assignee[accountID]", assigneeData.AccountID),
                new KeyValuePair<string, string>("assignee[playerID]", assigneeData.PlayerID),
                new KeyValuePair<string, string>("assignee[virtualDeviceID]", assigneeData.VirtualDeviceID),
                new KeyValuePair<string, string>("assignee[virtualDevicePairedID]", assigneeData.VirtualDevicePairedID),
                new KeyValuePair<string, string>("includeExpired", includeExpired.ToString()),
            };
            string qs = SAWebHelper.GetQueryString(queryList);
            // Scheme, host and port come from the shared API server setting, and Convert.ToUInt16
            // throws OverflowException if that port falls outside 0 to 65535. The request waits at
            // most 30 seconds and carries the application token as its auth token.
            return SendRequestAsync(new SAWSRequest()
            {
                Protocal = ZennoLixCareConstants.IADEACARE_API_SERVER.Scheme,
                Host = ZennoLixCareConstants.IADEACARE_API_SERVER.Host,
                Port = Convert.ToUInt16(ZennoLixCareConstants.IADEACARE_API_SERVER.Port),
                Method = HttpMethod.Get,
                RequestUri = ZennoLixCareConstants.LICENSE_BASE_PATH + "licenses/assignee",
                WaitTimeout = new TimeSpan(0, 0, 30),
                AuthToken = applicationToken,
                QueryString = qs
            });
        }
        /// <summary>
        /// Adds no members of its own; it only sets the reply payload type to an array of
        /// AssigneeLicensesRawData.
        /// </summary>
        public class GetAssigneeLicensesResponse : ZennoLixCareResponse<AssigneeLicensesRawData[]>
        {

        }
    }

    /// <summary>
    /// Summary of one license category. The property names serve directly as JSON member names, and
    /// detail maps string keys to LicenseDetail entries, each with its own raw license key list.
    /// </summary>
    public class LicensesCombinationResult
    {
        public string expireDate { get; set; }

        public Boolean isExpired { get; set; }

        public List<string> scope { get; set; }

        public List<string> currentActivated { get; set; }

        public Dictionary<string, LicenseDetail> detail { get; set; }
    }

    public class LicenseDetail
    {
        public string licenseLevelInCategory { get; set; }
        public string expireDate { get; set; }

        public Boolean isExpired { get; set; }

        public Boolean isCurrentActivated { get; set; }

        public List<LicenseRawInfo> licenseKeyList { get; set; }
    }

    public class AssigneeLicensesRawData
    {
        /// <summary>
        /// The getter is private, so callers can read this data only through the category
        /// properties below. The value stays null until the dictionary is set.
        /// </summary>
        public Dictionary<string, LicensesCombinationResult> licenses { private get; set; } = null;

        /// <summary>
        /// i-care 家庭照護
        /// </summary>
        public LicensesCombinationResult iCare
        {
            get
            {
                if (licenses == null) { return null; }
                // Returns null both when no dictionary was set and when the category key is
                // absent, so a null result does not tell these two cases apart.
                if (licenses.TryGetValue(License.LicenseConstants.LicenseCategory_iCare, out LicensesCombinationResult retVal))
                {
                    return retVal;
                }
                return null;
            }
        }

        /// <summary>
        /// 雲端更新授權函
        /// </summary>
        public LicensesCombinationResult cloudUpdate
        {
            get
            {
                if (licenses == null) { return null; }
                if (licenses.TryGetValue(License.LicenseConstants.LicenseCategory_cloudUpdate, out LicensesCombinationResult retVal))
                {
                    return retVal;
                }
                return null;
            }
        }
    }
}
