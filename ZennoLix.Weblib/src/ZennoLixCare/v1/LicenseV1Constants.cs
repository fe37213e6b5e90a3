namespace ZennoLix.Weblib.ZennoLixCare.v1
{
    /// <summary>
    /// Category keys index the licenses dictionaries in the responses; a changed string makes the
    /// category lookups return null.
    /// </summary>
    public static class LicenseV1Constants
    {
        /// <summary>
        /// ZennoLixCare授權
        /// </summary>
		public static readonly string LicenseCategory_iCare = "com.zennolix.ZennoLixCare";

		/// <summary>
		/// cloudUpdate
		/// </summary>
		public static readonly string LicenseCategory_cloudUpdate = "com.zennolix.cloudUpdate";

        /// <summary>
        /// free授權
        /// </summary>
        public static readonly string LicenseName_Free = "free";

        /// <summary>
        /// warranty授權
        /// </summary>
        public static readonly string LicenseName_Warranty = "warranty";

        /// <summary>
        /// standard授權
        /// </summary>
        public static readonly string LicenseName_Standard = "standard";

        /// <summary>
        /// vip授權 
        /// </summary>
        public static readonly string LicenseName_VIP = "vip";

        /// <summary>
        /// cloudUpdate授權
        /// </summary>
        public static readonly string LicenseName_CloudUpdate = "cloudUpdate";

        /// <summary>
        /// 更新內容(代稱) ：權限為cloudUpdate.cloudUpdate
        /// </summary>
        internal static readonly string DeviceFunction_UpdateCloudContent = "cloudUpdate.cloudUpdate";

        /// <summary>
        /// 修改設定內容(代稱) ：權限為IAdeaCare.task.setConfiguration
        /// </summary>
        internal static readonly string DeviceFunction_ChangeConfiguration = "ZennoLixCare.task.setConfiguration";

        /// <summary>
        /// 遠端取得螢幕畫面(代稱) ：權限為IAdeaCare.screenshot.long
        /// </summary>
        internal static readonly string DeviceFunction_GetScreenshot_Long = "ZennoLixCare.screenshot.long";

        /// <summary>
        /// 遠端取得螢幕畫面(代稱) ：權限為IAdeaCare.screenshot.normal
        /// </summary>
        internal static readonly string DeviceFunction_GetScreenshot_Normal = "ZennoLixCare.screenshot.normal";
    }

}
