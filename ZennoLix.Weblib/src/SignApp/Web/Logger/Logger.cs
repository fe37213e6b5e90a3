using System;

namespace SignApp.Web.Logger
{
    /// <summary>
    /// Return values of methods
    /// </summary>
    public enum SignLogReturnCode
    {
        /// <summary>
        /// Success is first, so it is also the default value of this enum.
        /// </summary>
        Success,
        IOError,
        FileNotExist,
        NotInitialized,
        ParameterError,
        UnknownError,

    }

    /// <summary>
    /// Type for making a log file
    /// </summary>
    public enum SignLogType
    {
        /// <summary>
        /// Create new log file every day
        /// </summary>
        LogDaily,
        /// <summary>
        /// Create new log file depending file size
        /// </summary>
        LogFileSize,
        /// <summary>
        /// Create and rotate daily log file
        /// </summary>
        LogDailyRolling,
        /// <summary>
        /// Create and rotate log file depending file size
        /// </summary>
        LogFileSizeRolling,
    }
}
