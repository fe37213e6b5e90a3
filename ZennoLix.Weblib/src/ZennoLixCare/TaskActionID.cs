using System.Linq;

namespace ZennoLix.Weblib.ZennoLixCare
{
    /// <summary>
    /// The numeric values identify each action, so existing numbers must not be changed or reused.
    /// </summary>
    public enum TaskActionID
    {
        /// <summary>
        ///     Reboot specified playerId
        /// </summary>
        Reboot = 0,
        /// <summary>
        ///     Don't use this method, because the touchscreen mode. So the screensaver mode don't work as well.
        /// </summary>
        ActiveMode = 1,
        /// <summary>
        ///     Take a screenshot if playerId is available
        /// </summary>
        TakeScreenshot = 2,
        /// <summary>
        ///     Download the firmware from URL to all playerIds.
        /// </summary>
        Download_Firmware = 3,
        /// <summary>
        ///     Install the firmware to all playerIds
        /// </summary>
        Install_Firmware = 4,
        /// <summary>
        ///     Download the specified APK from URL.
        /// </summary>
        Download_APK = 5,
        /// <summary>
        ///     Install the specified APK.
        /// </summary>
        Install_APK = 6,
        /// <summary>
        ///     Modify device properties. All options are optional.
        /// </summary>
        Config_Basic = 7,
        /// <summary>
        ///     Modify network settings. All options are optional.
        /// </summary>
        Config_Network = 8,
        /// <summary>
        ///     Request the latest settings from device's firmware.
        /// </summary>
        Config_CurrentSettings_Refresh = 9,
        /// <summary>
        ///     Request the available settings from device's firmware.
        /// </summary>
        Config_AvailableOptions_Refresh = 10,
        /// <summary>
        ///     1. Start: Start to record the debug log.
        ///     2. Stop: Stop to record the stored debug log and export them to zip file. Then the "task_completed" will called with the URL of zip file.
        /// </summary>
        Collect_DebugLog = 11,
        /// <summary>
        ///     1. Switch: Turn on/off the System App appeared on device's launcher, false: Call by "off", true: Call by "on"
        ///     since v5.1
        /// </summary>
        System_App_Switch = 12,
        /// <summary>
        ///     1. Reload: Reload license
        ///     since v5.1.23
        /// </summary>
        Reload_License = 13,
    }
}
