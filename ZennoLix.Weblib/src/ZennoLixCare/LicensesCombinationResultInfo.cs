/*
 * Presents either of two license combination results through one license-info interface, reading
 * members at runtime through a dynamic field; with no result, it reports no date, inactive,
 * expired and no scope.
 */
namespace ZennoLix.Weblib.ZennoLixCare
{
    internal class LicensesCombinationResultInfo : ICombinedLicenseInfo, ILicenseInfo
    {
        private readonly dynamic _licensesResult;

        internal LicensesCombinationResultInfo()
        {
        }

        internal LicensesCombinationResultInfo(LicensesCombinationResult licensesResult)
        {
            _licensesResult = licensesResult;
        }

        internal LicensesCombinationResultInfo(v1.LicenseCategoryCombinationResultV1 licenseResult)
        {
            _licensesResult = licenseResult;
        }

        /// <summary>
        /// LicensesCombinationResult names its date expireDate; any other wrapped result is read by
        /// name as expiryDate.
        /// </summary>
        public string expiryDate => (_licensesResult == null) ? string.Empty : (_licensesResult is LicensesCombinationResult r) ? r.expireDate : _licensesResult.expiryDate;
        /// <summary>
        /// Activated only when currentActivated holds at least one entry.
        /// </summary>
        public bool isCurrentActivated => (_licensesResult == null) ? false : (_licensesResult.currentActivated.Count > 0);
        public bool isExpired => (_licensesResult == null) ? true : _licensesResult.isExpired;
        /// <summary>
        /// A null scope yields an empty array rather than null.
        /// </summary>
        public string[] FunctionScope => (_licensesResult == null || _licensesResult.scope == null) ? new System.Collections.Generic.List<string>().ToArray() : _licensesResult.scope.ToArray();
    }
}
