/*
 * Maps each TaskActionID to the action string that the service's task calls expect.
 * SetTicketV1Adapter looks an action up here before it queues a task.
 */
using System.Collections.Generic;

namespace ZennoLix.Weblib.ZennoLixCare
{
    /// <summary>
    /// Any TaskActionID member without an entry here makes SetTicketV1Adapter.Send throw
    /// ArgumentOutOfRangeException for that action.
    /// </summary>
    internal static class TaskHelper
    {
        /// <summary>
        /// Action ID the service expects for each task.
        /// </summary>
        internal static readonly IReadOnlyDictionary<TaskActionID, string> TaskAction = new Dictionary<TaskActionID, string>()
        {
            { TaskActionID.Reboot, "reboot" },
            { TaskActionID.ActiveMode, "activeMode" },
            { TaskActionID.TakeScreenshot, "screenshot" },
            { TaskActionID.Download_Firmware, "firmware.download" },
            { TaskActionID.Install_Firmware, "firmware.install" },
            { TaskActionID.Download_APK, "apk.download" },
            { TaskActionID.Install_APK, "apk.install" },
            { TaskActionID.Config_Basic, "config.basic" },
            { TaskActionID.Config_Network, "config.network" },
            { TaskActionID.Config_CurrentSettings_Refresh, "config.currentSettings.refresh" },
            { TaskActionID.Config_AvailableOptions_Refresh, "config.availableOptions.refresh" },
            { TaskActionID.Collect_DebugLog, "debugLog.collect" },
            { TaskActionID.System_App_Switch, "systemApp.switch" },
            { TaskActionID.Reload_License, "license.reload" },
        };
    }
}
