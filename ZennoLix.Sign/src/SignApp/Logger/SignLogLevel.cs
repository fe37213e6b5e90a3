/*
 * Three logger enums: levels, return codes and log file types.
 */
namespace SignApp.Logger
{
    /// <summary>
    /// Levels rise with severity from Trace at 0 to Off at 6.
    /// </summary>
    public enum SignLogLevel
    {
        Trace = 0,
        Debug = 1,
        Info = 2,
        Warn = 3,
        Error = 4,
        Fatal = 5,
        Off = 6
    }

    /// <summary>
    /// Success is 0; every failure code is nonzero.
    /// </summary>
    public enum SignLogReturnCode
    {
        Success = 0,
        IOError = 1,
        FileNotExist = 2,
        NotInitialized = 3,
        ParameterError = 4,
        UnknownError = 5
    }

    public enum SignLogType
    {
        LogDaily = 0,
        LogFileSize = 1,
        LogDailyRolling = 2,
        LogFileSizeRolling = 3
    }
}
