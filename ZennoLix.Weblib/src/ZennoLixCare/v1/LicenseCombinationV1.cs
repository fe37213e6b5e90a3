/*
 * Data shapes shared by the license adapters' requests and replies, nested from the top down. A
 * category result keeps its per-license-type results in detail, each type result lists its license
 * keys, and each key names its owner account and its assignee device. All dates are kept as plain
 * strings and are not parsed.
 */
using System.Collections.Generic;
namespace ZennoLix.Weblib.ZennoLixCare.v1
{
	/// <summary>
	/// Web API的Assignee相關資訊
	/// </summary>
	public class LicenseAssigneeInfoV1
	{
		/// <summary>
		/// 設備VID
		/// </summary>
		public string virtualDeviceID;
	}

	/// <summary>
	/// Web API的Owner相關資訊
	/// </summary>
	public class LicenseOwnerInfoV1
	{
		/// <summary>
		/// 帳號ID
		/// </summary>
		public string accountID;
	}

	/// <summary>
	/// 經過階層式彙整後，某Category(ZennoLixCare/cloudUpdate)下的授權資訊
	/// </summary>
	public class LicenseCategoryCombinationResultV1
	{
		public List<string> currentActivated;
		/// <summary>
		/// Keyed by license type name, such as the free, standard, vip and warranty values in
		/// LicenseV1Constants.
		/// </summary>
		public Dictionary<string, LicenseTypeCombinationResultV1> detail;
		public List<string> scope;
		public string expiryDate;
		public bool isExpired;
	}

	/// <summary>
	/// 經過階層式彙整後，某LicenseType(free/standard/vip/warranty)下的授權資訊
	/// </summary>
	public class LicenseTypeCombinationResultV1
	{
		public string expiryDate;
		public bool isCurrentActivated;
		public bool isExpired;
        public List<LicenseDetailInfoV1> licenseKeyList;
	}

	/// <summary>
	/// Web API的客戶端授權資訊
	/// </summary>
	public class LicenseDetailInfoV1
	{
		public bool isLicenseKeyActivated;
		public bool isLicenseKeyExpired;

		public string licenseKeyActivateDate;
		public string licenseKeyExpiryDate;

		public uint licenseKeyDurationInDay;
		public string licenseKeyPartialCode;
		public string licenseKeyToken;

		public LicenseOwnerInfoV1 licenseKeyOwner;
		public LicenseAssigneeInfoV1 licenseKeyAssignee;
	}
}
