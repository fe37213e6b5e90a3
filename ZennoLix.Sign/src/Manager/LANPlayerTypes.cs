using System;
using System.Diagnostics;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// State of a LAN player job. None is zero, so a player that was never given a job reads as
    /// None.
    /// </summary>
    public enum JobState
    {
        None = 0,
        Pending,
        Executing,
        Completed,
        Failed,
        Canceled,
        Cancelling
    }

    /// <summary>
    /// Kind of LAN player job; each has its own limit of jobs running at once.
    /// </summary>
    public enum JobType
    {
        None = 0,
        Locate,
        Export,
        Configure,
        Upgrade,
        SetWAN,
        SetCloud,
        Reboot,
        CollectDebugInfo,
        GetDeviceScreenshot
    }

    /// <summary>
    /// Reachability of a LAN player. Missing is the state of a player not reached yet. Updating is
    /// a player busy with a firmware update.
    /// </summary>
    public enum OnlineState
    {
        Missing = 0,
        Idle,
        Online,
        Validating,
        InvalidPassword,
        Lockout,
        Updating
    }

    /// <summary>
    /// What a password entry or retry from the player status dialog continues with.
    /// </summary>
    public enum PlayerActionMode
    {
        None = 0,
        Upgrade,
        Export
    }

    /// <summary>
    /// Where a player is managed from. The player kinds after ZennoLixCare are never assigned by
    /// the player managers.
    /// </summary>
    public enum PlayerCategory
    {
        Unknown = 0,
        LAN,
        WAN,
        Transition,
        Cloud,
        ZennoLixCare,
        AdeaBox,
        TLEX,
        Windows,
        Android,
        PcPlayer,
        Wifi,
        File,
        BrightSignCloud,
        BrightSignLan,
        AllDone,
        InProgress,
        Failed
    }

    /// <summary>
    /// Raised when a LAN job of a player changes state (Locate jobs are not reported).
    /// </summary>
    public class LANPlayerJobStatusEventArgs : EventArgs
    {
        public Guid PlayerID { get; set; }
        public JobState Status { get; set; }
        public JobType Type { get; set; }
    }

    /// <summary>
    /// Outcome of adding a player by its address: the added status, or the reason it failed.
    /// </summary>
    public class LANPlayerManualAddResult
    {
        public bool IsFault { get; private set; }
        public string Error { get; private set; }
        public LANPlayerStatus Status { get; private set; }

        public static LANPlayerManualAddResult CreateErrorResult(string error)
        {
            return new LANPlayerManualAddResult() { IsFault = true, Error = error };
        }

        public static LANPlayerManualAddResult CreateSuccessResult(LANPlayerStatus status)
        {
            return new LANPlayerManualAddResult() { IsFault = false, Error = string.Empty, Status = status };
        }
    }

    /// <summary>
    /// Where a debug-info job writes each export from the player, and the log it traces to (may be
    /// null).
    /// </summary>
    public class CollectDebugInfoArgs
    {
        public string ConfigFilePath { get; set; }
        public string SmilFilePath { get; set; }
        public string DeviceInfoFilePath { get; set; }
        public string DeviceScreenshotFilePath { get; set; }
        public TraceListener Logger { get; set; }
    }

    /// <summary>
    /// Limits of the LAN job engine.
    /// </summary>
    public static class LANPlayerConstant
    {
        /// <summary>
        /// No job starts while more than this many are running.
        /// </summary>
        public const int MAX_EXECUTING_JOBS = 32;
        public const int MAX_EXECUTING_LOCATE = 16;
        public const int MAX_EXECUTING_EXPORT = 8;
        public const int MAX_EXECUTING_CONFIGURE = 8;
        public const int MAX_EXECUTING_UPGRADE = 4;
        public const int MAX_EXECUTING_SETWAN = 8;
        public const int MAX_EXECUTING_SETCLOUD = 8;
        public const int MAX_EXECUTING_REBOOT = 8;

        /// <summary>
        /// The most manually added players kept in the history file.
        /// </summary>
        public const int MAX_ALLOW_PLAYERS = 100;
    }
}
