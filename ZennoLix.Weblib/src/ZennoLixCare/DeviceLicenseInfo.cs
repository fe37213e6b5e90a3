/*
 * Builds a device's license record from either of two raw license response formats. Each static
 * factory passes its input to the matching private constructor. That constructor wraps the raw
 * cloud-update and care results in LicensesCombinationResultInfo objects, which are then exposed
 * only through the read-only ICombinedLicenseInfo properties.
 */
using ZennoLix.Weblib.ZennoLixCare.v1;
using Newtonsoft.Json;

namespace ZennoLix.Weblib.ZennoLixCare
{
    /// <summary>
    /// 裝置授權資訊
    /// </summary>
    public class DeviceLicenseInfo
    {
        #region 建立捷徑
        /// <summary>
        /// Because both constructors are private, these overloads are the only way to create an
        /// instance; the overload is chosen by the static type of the argument.
        /// </summary>
        public static DeviceLicenseInfo CreateLicenseInfo(AssigneeLicensesRawData rawData)
        {
            return new DeviceLicenseInfo(rawData);
        }
        public static DeviceLicenseInfo CreateLicenseInfo(GetLicenseByAssigneeV1Adapter.GetLicenseByAssigneeV1RxData rawData)
        {
            return new DeviceLicenseInfo(rawData);
        }
        #endregion

        #region 初始化
        /// <summary>
        /// 輸入原始資料建立授權資訊
        /// </summary>
        /// <param name="rawData">原始資料</param>
        private DeviceLicenseInfo(AssigneeLicensesRawData rawData)
        {
            // A null response still produces two empty result objects, so callers can read both
            // properties without null checks.
            if(rawData == null)
            {
                CloudUpdateLicense = new LicensesCombinationResultInfo();
                iCareLicense = new LicensesCombinationResultInfo();
            }
            else
            {
                CloudUpdateLicense = new LicensesCombinationResultInfo(rawData.cloudUpdate);
                iCareLicense = new LicensesCombinationResultInfo(rawData.iCare);
            }
            

        }
        /// <summary>
        /// Same rule as the other constructor, for the versioned response format: the Cloud result
        /// maps to CloudUpdateLicense and the ZennoLixCare result to iCareLicense.
        /// </summary>
        private DeviceLicenseInfo(GetLicenseByAssigneeV1Adapter.GetLicenseByAssigneeV1RxData rawData)
        {
            if (rawData == null)
            {
                CloudUpdateLicense = new LicensesCombinationResultInfo();
                iCareLicense = new LicensesCombinationResultInfo();
            }
            else
            {
                CloudUpdateLicense = new LicensesCombinationResultInfo(rawData.CloudLicenseCombinationResult);
                iCareLicense = new LicensesCombinationResultInfo(rawData.ZennoLixCareLicenseCombinationResult);
            }


        }

        #endregion

        #region 屬性
        /// <summary>
        /// Assigned only in a constructor, so it is never null after creation.
        /// </summary>
        public ICombinedLicenseInfo CloudUpdateLicense { get; private set; }
        public ICombinedLicenseInfo iCareLicense { get; private set; }




        #endregion
    }
}
