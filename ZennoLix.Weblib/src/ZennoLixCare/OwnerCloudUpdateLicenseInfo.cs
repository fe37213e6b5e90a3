/*
 * Builds arrays of cloud-update license wrappers from two shapes of owner-license response data by
 * picking the cloud-update category, then the cloud-update entry in its detail map, then that
 * entry's key list. Each key becomes one wrapper that holds the raw record. The properties read
 * fields from that record at runtime, so both raw types share one set of getters. If a lookup step
 * fails or throws, callers get an empty array instead of null.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace ZennoLix.Weblib.ZennoLixCare {
    public class OwnerCloudUpdateLicenseInfo : ILicenseInfo, ISingleLicense {
        /// <summary>
        /// Held as dynamic so member names resolve at runtime against whichever raw type was passed
        /// in; a name missing on that type throws only when read.
        /// </summary>
        private readonly dynamic _rawInfo;

        public static OwnerCloudUpdateLicenseInfo[] CreateLicenseInfo(
            GetOwnerLicensesAdapter.OwnerLicensesRawData rawData) {

            try {
                // The category and the name are matched in two stages, mirroring the nesting of
                // the response.
                var csrList = rawData
                    .licenses
                    .FirstOrDefault(kvp => kvp.Key == License.LicenseConstants.LicenseCategory_cloudUpdate).Value
                    .detail
                    .FirstOrDefault(kvp => kvp.Key == License.LicenseConstants.LicenseName_CloudUpdate).Value.licenseKeyList;

                if (csrList != null) {
                    return csrList
                        .Select(rawInfo => new OwnerCloudUpdateLicenseInfo(rawInfo)).ToArray();
                }
            }
            catch {
            }

            // Reached when the key list is null or when any step above throws, because the empty
            // catch swallows the error.
            return new System.Collections.Generic.List<OwnerCloudUpdateLicenseInfo>().ToArray();
        }




        public static OwnerCloudUpdateLicenseInfo[] CreateLicenseInfo(
            v1.GetLicenseByOwnerV1Adapter.GetLicenseByOwnerV1RxData rawData) {

            try {
                // This overload checks each lookup level for null instead of relying only on the
                // catch.
                var cloudUpdateLicenseObject = rawData
                    .licenses
                    .Where(kvp => kvp.Key == License.LicenseConstants.LicenseCategory_cloudUpdate)
                    .Select(kvp => kvp.Value).FirstOrDefault();

                if (cloudUpdateLicenseObject != null) {

                    var license = cloudUpdateLicenseObject
                            .detail
                            .Where(kvp => kvp.Key == License.LicenseConstants.LicenseName_CloudUpdate)
                            .Select(kvp => kvp.Value).FirstOrDefault();


                    if (license != null) {

                        var licenseList = license.licenseKeyList;


                        if (cloudUpdateLicenseObject != null) {
                            return licenseList
                                .Select(rawInfo => new OwnerCloudUpdateLicenseInfo(rawInfo)).ToArray();
                        }
                    }
                }

            } catch {
            }

            return new System.Collections.Generic.List<OwnerCloudUpdateLicenseInfo>().ToArray();
        }




        internal OwnerCloudUpdateLicenseInfo(LicenseRawInfo rawInfo) {
            this._rawInfo = rawInfo;
        }

        internal OwnerCloudUpdateLicenseInfo(v1.LicenseDetailInfoV1 rawInfo) {
            this._rawInfo = rawInfo;
        }

        public string expiryDate {
            get {
                if (this._rawInfo == null) { return string.Empty; }
                DateTime resultDate;
                // Parses with the current culture and reformats as that culture's short date;
                // unparseable text is returned unchanged.
                if (DateTime.TryParse(this._rawInfo.licenseKeyExpiryDate, out resultDate)) {
                    return resultDate.ToString("d");
                }

                return (string)this._rawInfo.licenseKeyExpiryDate;
            }
        }

        public bool isExpired {
            get {
                // A wrapper without raw data counts as expired.
                if (this._rawInfo == null) { return true; }
                // The v1 record names this field differently, so it is read through a typed cast
                // rather than dynamically.
                if (this._rawInfo is v1.LicenseDetailInfoV1) {
                    return (this._rawInfo as v1.LicenseDetailInfoV1).isLicenseKeyExpired;
                }
                return (bool)this._rawInfo.isExpired;
            }
        }

        public bool isCurrentActivated {
            get {
                // A wrapper without raw data counts as not activated.
                if (this._rawInfo == null) { return false; }
                return (bool)this._rawInfo.isLicenseKeyActivated;
            }
        }

        public string PartialCode {
            get {
                if (this._rawInfo == null) { return string.Empty; }
                return (string)this._rawInfo.licenseKeyPartialCode;
            }
        }
    }
}
