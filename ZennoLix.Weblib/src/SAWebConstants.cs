using System;
using System.Configuration;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Addresses and paths of the signage web service, its web drive and the drive file API.
    /// Each value is a setting: it starts from the application setting of the same name
    /// ("weblib.SignageAddress" and so on) when one is present, else from the built-in value, and
    /// can be set at run time, so a run can point the clients at another host.
    /// </summary>
    public static class SAWebConstants
    {
        public static string SignageAddress { get; set; } = Setting("weblib.SignageAddress", "api.signdrive.example");
        public static UInt16 SignagePort { get; set; } = UInt16.Parse(Setting("weblib.SignagePort", "80"));
        public static string SignageNetUri { get; set; } = Setting("weblib.SignageNetUri", "/api/v1/networks");
        public static string SignageDriveUri { get; set; } = Setting("weblib.SignageDriveUri", "/api/v1/drives");
        public static string SignageExtendNetUri { get; set; } = Setting("weblib.SignageExtendNetUri", "/api/v2/networks");
        public static string SignageSwapUri { get; set; } = Setting("weblib.SignageSwapUri", "/swap/refresh-webview.html");
        /// <summary>
        /// Folder on the web drive below which every exported playlist is stored.
        /// </summary>
        public static string SignDriveFolder { get; set; } = Setting("weblib.SignDriveFolder", "SignageDrive");
        /// <summary>
        /// Seconds a web request may wait for its reply unless the request sets its own.
        /// </summary>
        public static int DefaultWebRequestTimeout { get; set; } = int.Parse(Setting("weblib.DefaultWebRequestTimeout", "60"));

        /// <summary>
        /// Host and port of the drive file API (files, copy, trash, multipart upload).
        /// </summary>
        public static string GoogleApiAddress { get; set; } = Setting("weblib.GoogleApiAddress", "www.googleapis.com");
        public static UInt16 GoogleApiPort { get; set; } = UInt16.Parse(Setting("weblib.GoogleApiPort", "443"));

        /// <summary>
        /// Host of the signage service as it appears in the addresses handed to players: the
        /// port is added when it is not the default one.
        /// </summary>
        public static string SignageWebHost
        {
            get { return SignagePort == 80 ? SignageAddress : SignageAddress + ":" + SignagePort.ToString(); }
        }

        internal static string Setting(string key, string defaultValue)
        {
            try
            {
                var value = ConfigurationManager.AppSettings[key];
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }
            catch (ConfigurationErrorsException)
            {
                return defaultValue;
            }
        }
    }
}
