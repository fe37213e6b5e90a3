/*
 * Writes timestamped, level-filtered text log lines to a file through one static StreamWriter, and
 * rotates or prunes log files according to the chosen SignLogType. Initialize must run first. It
 * closes any earlier writer via UnInitialize, splits the given path into folder, base name and
 * extension, records existing files that match base*extension, opens a new file through
 * SetNewFilePath and trims the list with RemoveLog. Every Log call then holds _operationLocker,
 * lets RollingFile decide whether to switch files, and writes under _fileWriterObjectLocker.
 * Nested locks are taken as operation lock, then writer lock, then file list, never in reverse,
 * and Initialize, UnInitialize, SetParameter and Log clear LastErrorMessage before filling it on
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;

namespace SignApp.Web.Logger
{
    #region Log Control

    /// <summary>
    /// Log return codes
    /// </summary>
    public enum SignLogReturnCode
    {
        /// <summary>
        /// Returned when an unexpected exception is caught; the other codes count up from Success =
        /// 0.
        /// </summary>
        UnknownError = -1,
        Success = 0,
        IOError,
        ParameterError,
        FileNotExist,
        NotInitialized,
    }

    /// <summary>
    /// Log levels
    /// </summary>
    public enum SignLogLevel
    {
        /// <summary>
        /// Log drops a message whose numeric value is below the configured LogLevel, so this order
        /// is the severity ranking. All lets everything through, and Off is tested separately and
        /// suppresses everything.
        /// </summary>
        All = 0,
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        Off,
    }

    /// <summary>
    /// Log types
    /// </summary>
    public enum SignLogType
    {
        /// <summary>
        /// RollingFile reads this value. LogFileSize keeps one file and replaces it on a new day or
        /// when it reaches _fileMaxSize. LogFileSizeRolling starts a new file on size,
        /// LogDailyRolling on a date change, and LogDailyRollingFileSize on either; these three
        /// keep up to _fileCount files.
        /// </summary>
        LogFileSize = 0,
        LogFileSizeRolling,
        LogDailyRolling,
        LogDailyRollingFileSize,
    }

    public static class SignStaticLogger
    {
        #region Private Members

        /// <summary>
        /// Upper bound in characters on one formatted line, 10 * 1024 = 10240; Log cuts longer
        /// lines.
        /// </summary>
        private const UInt64 _maxLogLength = 10 * 1024;
        /// <summary>
        /// Max number of log files kept. 
        /// </summary>
        private static UInt64 _fileCount = 10;
        /// <summary>
        /// Max file size of a log file (bytes), applies when logging type is <see cref="SignLogType.LogFileSize"/> or <see cref="SignLogType.LogFileSizeRolling"/> 
        /// </summary>
        private static UInt64 _fileMaxSize = 1 * 1024 * 1024; // Default 1MB
        /// <summary>
        /// Set once Initialize has resolved the path and listed existing files; Log returns
        /// NotInitialized while it is false.
        /// </summary>
        private static Boolean _isInitialized = false;
        private static Boolean _recordMethodName = true;
        private static String _filePath = string.Empty;
        private static String _logFolder = null;
        private static String _fileNameWithoutExtension = null;
        private static String _fileExtension = null;
        /// <summary>
        /// The open log file, created by SetNewFilePath with AutoFlush on, replaced on every roll
        /// and closed by UnInitialize.
        /// </summary>
        private static StreamWriter _fileWriterObject = null;
        /// <summary>
        /// Serializes Initialize, UnInitialize, SetParameter, Log and the rolling that Log
        /// triggers, so settings cannot change during a write.
        /// </summary>
        private static object _operationLocker = new object();
        /// <summary>
        /// Guards _fileWriterObject; when both locks are held, this one is taken inside
        /// _operationLocker.
        /// </summary>
        private static object _fileWriterObjectLocker = new object();
        /// <summary>
        /// Paths of known log files: matching files found by Initialize plus every file this logger
        /// opens. RemoveLog deletes from it oldest first, and the list object also serves as its
        /// own lock.
        /// </summary>
        private static List<String> _logFileList = null;
        /// <summary>
        /// Date of the last completed write, starting at type load; RollingFile compares its Date
        /// with today's to detect a day change.
        /// </summary>
        private static DateTime _lastLogDate = DateTime.Now;

        #endregion Private Members

        #region Properties

        /// <summary>
        /// current log level, logs will be ignored those ranking lower than this level. 
        /// </summary>
        public static SignLogLevel LogLevel { get; private set; } = SignLogLevel.Debug;

        /// <summary>
        /// Current log type. 
        /// </summary>
        public static SignLogType LogType { get; private set; } = SignLogType.LogFileSize;

        /// <summary>
        /// Current log file path. 
        /// </summary>
        public static String FilePath
        {
            get { return (!string.IsNullOrEmpty(_filePath) ? _filePath : string.Empty); }
        }


        public static String LastErrorMessage { get; private set; }

        #endregion Properties

        #region Methods


        static SignStaticLogger()
        {
            _logFileList = new List<string>();
        }

        /// <summary>
        /// Initialize logger. 
        /// </summary>
        /// <param name="filePath">Path of the log file. If there are log files already existing, 
        /// the new log file with specified file path will be created by adding serial number and date postfix to specified file path. </param>
        /// <param name="logLevel">All the logs ranking lower than this level will be ignored. </param>
        /// <param name="logType"><see cref = "SignLogType" /></param>
        /// <param name="appendDateTime">Whether to append date time to the end of log file name. </param>
        /// <param name="recordMethodName">Whether to record method name for log. </param>
        /// <returns><see cref="SignLogReturnCode"/></returns>
        public static SignLogReturnCode Initialize(String filePath, SignLogLevel logLevel = SignLogLevel.Debug, SignLogType logType = SignLogType.LogFileSize, Boolean appendDateTime = true, Boolean recordMethodName = true)
        {
            SignLogReturnCode result;
            LastErrorMessage = "";
            if (string.IsNullOrWhiteSpace(filePath))
            {
                LastErrorMessage = "Please specify log file path.";
                return SignLogReturnCode.ParameterError;
            }
            // Closing any previous writer first makes re-initializing switch to the new path; if
            // the old writer cannot be flushed, the new settings are not applied.
            if ((result = UnInitialize()) != SignLogReturnCode.Success)
            {
                LastErrorMessage = "Uninitialization failed.";
                return result;
            }
            lock (_operationLocker)
            {
                LogLevel = logLevel;
                LogType = logType;
                _fileWriterObject = null;
                // Relative paths are resolved against the current directory now, so later rolls
                // stay in the same folder even if the current directory changes.
                _filePath = Path.GetFullPath(filePath);
                _recordMethodName = recordMethodName;
                try
                {
                    _logFolder = Path.GetDirectoryName(_filePath);
                    _fileNameWithoutExtension = Path.GetFileNameWithoutExtension(_filePath);
                    _fileExtension = Path.GetExtension(_filePath);
                }
                catch (Exception ex)
                {
                    LastErrorMessage = ex.Message + "\r\nFailed getting file path.";
                    return SignLogReturnCode.ParameterError;
                }
                // With Off, the method reports Success but returns before _isInitialized is set
                // and before any file is opened, so later Log calls return NotInitialized.
                if (LogLevel == SignLogLevel.Off)
                {
                    return SignLogReturnCode.Success;
                }
                lock (_logFileList)
                {
                    _logFileList.Clear();
                    try
                    {
                        if (!Directory.Exists(_logFolder))
                            Directory.CreateDirectory(_logFolder);
                    }
                    catch (Exception ex)
                    {
                        LastErrorMessage = ex.Message + "\r\nFailed creating folder.";
                        return SignLogReturnCode.IOError;
                    }
                    try
                    {
                        if (!Directory.Exists(_logFolder))
                            Directory.CreateDirectory(_logFolder);
                        // The pattern is base*extension: logs\app.log searches app*.log, which
                        // matches app.log, timestamped files such as app_<time>.log, and any other
                        // name starting with app, all of which count toward _fileCount.
                        foreach (String t in Directory.EnumerateFiles(_logFolder, _fileNameWithoutExtension + "*" + _fileExtension))
                        {
                            _logFileList.Add(t);
                        }
                    }
                    catch (Exception ex)
                    {
                        LastErrorMessage = ex.Message + "\r\nFailed enumerating files.";
                        return SignLogReturnCode.IOError;
                    }
                }
                _isInitialized = true;
            }
            // Opens the actual file after releasing _operationLocker; with appendDateTime false,
            // the given path itself is reopened in append mode.
            if ((result = SetNewFilePath(appendDateTime)) != SignLogReturnCode.Success)
            {
                LastErrorMessage += "\r\nFailed setting new path.";
                return result;
            }
            // Prunes earlier files down to _fileCount right away; its return code is not checked,
            // so a failed deletion does not fail Initialize.
            RemoveLog();
            return SignLogReturnCode.Success;
        }

        /// <summary>
        /// Uninitialize logger. 
        /// </summary>
        /// <returns><see cref="SignLogReturnCode"/></returns>
        public static SignLogReturnCode UnInitialize()
        {
            LastErrorMessage = "";
            lock (_operationLocker)
            {
                // When not initialized this does nothing and reports Success, which lets
                // Initialize call it unconditionally.
                if (!_isInitialized)
                    return SignLogReturnCode.Success;
                try
                {
                    lock (_fileWriterObjectLocker)
                    {
                        if (_fileWriterObject != null)
                        {
                            _fileWriterObject.Flush();
                            _fileWriterObject.Close();
                            _fileWriterObject = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // If flushing or closing fails, _isInitialized stays true and the writer
                    // reference is kept.
                    LastErrorMessage = ex.Message;
                    return SignLogReturnCode.IOError;
                }

                _isInitialized = false;
            }
            return SignLogReturnCode.Success;
        }

        /// <summary>
        /// Set parameters for log type <see cref="SignLogType"/> <see cref="SignLogType.LogFileSize"/> and <see cref="SignLogType.LogFileSizeRolling"/> 
        /// </summary>
        /// <param name="fileCount">Max count of log files. Default 10. </param>
        /// <param name="fileMaxSize">Max size of a single log file (bytes). Default 1MB (1 * 1024 * 1024). </param>
        /// <returns><see cref="SignLogReturnCode"/></returns>
        public static SignLogReturnCode SetParameter(UInt64 fileCount, UInt64 fileMaxSize)
        {
            // No validation or pruning happens here. The new count and size are first used at the
            // next RollingFile or RemoveLog, so a lower count deletes surplus files only at the
            // next rolling-type roll or the next Initialize.
            LastErrorMessage = string.Empty;
            lock (_operationLocker)
            {
                _fileCount = fileCount;
                _fileMaxSize = fileMaxSize;
            }
            return SignLogReturnCode.Success;
        }

        /// <summary>
        /// Log with this method. 
        /// </summary>
        /// <param name="logLevel">Log messages ranking lower than current level will be ignored. </param>
        /// <param name="functionName">Function Name must be provided generally, if not provide, make sure intializer parameter <see cref="Initialize(String, SignLogLevel, SignLogType, Boolean, Boolean)"/> recordMethodName to true. </param>
        /// <param name="message">Log message body. </param>
        /// <returns><see cref="SignLogReturnCode"/></returns>
        public static SignLogReturnCode Log(SignLogLevel logLevel, String functionName, String message)
        {
            SignLogReturnCode result;
            LastErrorMessage = string.Empty;
            try
            {
                lock (_operationLocker)
                {
                    if (!_isInitialized)
                        return SignLogReturnCode.NotInitialized;

                    // Rolling runs before the level test, so even a filtered message can trigger a
                    // switch to a new file. A failure here, such as FileNotExist when the current
                    // file has vanished, is returned and nothing is written.
                    result = RollingFile();
                    if (result != SignLogReturnCode.Success)
                        return result;

                    lock (_fileWriterObjectLocker)
                    {
                        if (_fileWriterObject == null)
                        {
                            return SignLogReturnCode.FileNotExist;
                        }
                        // Compares levels as numbers: with LogLevel Info (3), a Debug (2) message
                        // is skipped yet reported as Success, while Warn (4) is written.
                        if ((LogLevel == SignLogLevel.Off) || ((int)logLevel < (int)LogLevel))
                        {
                            return SignLogReturnCode.Success;
                        }
                        message = message ?? string.Empty;
                        // Each line holds the local time to milliseconds, a tab, and the managed
                        // thread id as four uppercase hex digits in brackets (thread 10 gives
                        // [000A]). A tab and the level name in angle brackets follow, then an
                        // optional [functionName] and tab before the message.
                        String log = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff\t[") + Thread.CurrentThread.ManagedThreadId.ToString("X4") + "]\t<" + logLevel.ToString() + ">\t";
                        log += string.IsNullOrEmpty(functionName) ? message : "[" + functionName + "]\t" + message;
                        // The limit counts the whole line including the prefix, so a long message
                        // loses its tail.
                        if (log.Length > (int)_maxLogLength)
                            log = log.Substring(0, (int)_maxLogLength);

                        _fileWriterObject.WriteLine(log);
                        // Only a completed write advances _lastLogDate; RollingFile compares
                        // against it on the next call.
                        _lastLogDate = DateTime.Now;
                        return SignLogReturnCode.Success;
                    }
                }
            }
            catch
            {
                // Any exception, including one from the writer, becomes UnknownError without
                // setting LastErrorMessage.
                return SignLogReturnCode.UnknownError;
            }
        }

        /// <summary>
        /// Finds the calling method itself when _recordMethodName is on; otherwise functionName
        /// stays null and the line has no [name] part.
        /// </summary>
        public static SignLogReturnCode Log(SignLogLevel logLevel, String message)
        {
            String functionName = null;
            if (_recordMethodName)
            {
                // Get the name of the calling routine.
                functionName = "UnknownMethod";
                StackTrace st = new StackTrace(false);
                MethodBase mb = null;
                StackFrame sf = null;
                // Walks frames from the innermost outward and stops at the first whose declaring
                // type is not named SignStaticLogger. That skips this method, the LogX wrappers,
                // TrackEnter and TrackLeave, as well as frames with no declaring type. The test
                // uses the simple type Name, so any other class with the same short name is
                // skipped too.
                for (int i = 0; i < st.FrameCount; i++)
                {
                    sf = st.GetFrame(i);
                    mb = sf.GetMethod();
                    if (mb.DeclaringType != null && mb.DeclaringType.Name.CompareTo(typeof(SignStaticLogger).Name) != 0)
                        break;
                    sf = null;
                    mb = null;
                }
                if (sf != null)
                {
                    // Produces a name such as MyApp.Worker.Run(); if every frame was skipped, sf
                    // ends null and "UnknownMethod" remains.
                    functionName = (mb.DeclaringType != null ? GetFullName(mb.DeclaringType) + "." : "") + mb.Name + "()";
                }
            }
            return Log(logLevel, functionName, message);
        }

        /// <summary>
        /// Write trace log. This method will include calling method name in log. 
        /// </summary>
        /// <param name="message">Log message body. </param>
        /// <returns><see cref="SignLogReturnCode"/></returns>
        public static SignLogReturnCode LogTrace(string message)
        {
            return Log(SignLogLevel.Trace, message);
        }
        public static SignLogReturnCode LogDebug(string message)
        {
            return Log(SignLogLevel.Debug, message);
        }
        public static SignLogReturnCode LogInfo(string message)
        {
            return Log(SignLogLevel.Info, message);
        }
        public static SignLogReturnCode LogWarn(string message)
        {
            return Log(SignLogLevel.Warn, message);
        }
        public static SignLogReturnCode LogError(string message)
        {
            return Log(SignLogLevel.Error, message);
        }
        public static SignLogReturnCode LogFatal(string message)
        {
            return Log(SignLogLevel.Fatal, message);
        }
        /// <summary>
        /// Track method start. 
        /// </summary>
        public static SignLogReturnCode TrackEnter(string methodName = null)
        {
            // Frame 1 is the method that called TrackEnter, and its name goes into the banner
            // without parentheses. Log(level, message) then also adds that caller as the
            // [Namespace.Type.Method()] prefix when method recording is on.
            StackTrace st = new StackTrace(false);
            if (methodName == null)
            {
                StackFrame sf = st.GetFrame(1);
                MethodBase mb = sf != null ? sf.GetMethod() : null;
                methodName = mb != null ? (mb.DeclaringType != null ? GetFullName(mb.DeclaringType) + "." : "") + mb.Name : "unknown method";
            }
            return Log(SignLogLevel.Trace, ">>>>>> ========= Enter [" + methodName + "] ========= >>>>>>");
        }
        /// <summary>
        /// Track method leave. 
        /// </summary>
        public static SignLogReturnCode TrackLeave(string methodName = null)
        {
            // Mirrors TrackEnter with a Leave banner; both write at Trace, so they appear only
            // when LogLevel is Trace or All.
            StackTrace st = new StackTrace(false);
            if (methodName == null)
            {
                StackFrame sf = st.GetFrame(1);
                MethodBase mb = sf != null ? sf.GetMethod() : null;
                methodName = mb != null ? (mb.DeclaringType != null ? GetFullName(mb.DeclaringType) + "." : "") + mb.Name : "unknown method";
            }
            return Log(SignLogLevel.Trace, "<<<<<< ========= Leave [" + methodName + "] ========= <<<<<<");
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Deletes listed files in order of creation time (UTC) until at most _fileCount remain.
        /// With the default 10 and 12 files listed, two passes each scan the whole list and delete
        /// the earliest-created file. A file whose time cannot be read, or which cannot be deleted,
        /// stops the pruning with IOError and leaves the rest in place.
        /// </summary>
        private static SignLogReturnCode RemoveLog()
        {
            LastErrorMessage = string.Empty;
            try
            {
                lock (_logFileList)
                {
                    while (_logFileList.Count > (int)_fileCount)
                    {
                        String target = null;
                        foreach (String file in _logFileList)
                        {
                            try
                            {
                                if (target == null || File.GetCreationTimeUtc(file) < File.GetCreationTimeUtc(target))
                                {
                                    target = file;
                                }
                            }
                            catch (Exception ex)
                            {
                                LastErrorMessage = ex.Message;
                                return SignLogReturnCode.IOError;
                            }
                        }
                        if (target != null)
                        {
                            try
                            {
                                File.Delete(target);
                            }
                            catch (Exception ex)
                            {
                                LastErrorMessage = ex.Message + "\r\nFailed deleting '" + target + "'.";
                                return SignLogReturnCode.IOError;
                            }
                            // A path leaves the list only after a successful delete, so the count
                            // still matches the files on disk if deletion fails.
                            _logFileList.Remove(target);
                        }
                    }
                }
                return SignLogReturnCode.Success;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                return SignLogReturnCode.UnknownError;
            }
        }

        /// <summary>
        /// Rolling file function called before log operation. If new daily or exceeding max size (if rolling type), logger will restart. 
        /// </summary>
        /// <returns><see cref="SignLogReturnCode"/></returns>
        private static SignLogReturnCode RollingFile()
        {
            LastErrorMessage = string.Empty;
            try
            {
                // Once the current file has been removed from disk, every Log call returns
                // FileNotExist until Initialize opens a file again.
                if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
                {
                    return SignLogReturnCode.FileNotExist;
                }
                // The size is read from disk, and AutoFlush on the writer keeps it current with
                // each WriteLine. With the default 1 MB, a file of 1048576 bytes or more triggers
                // a roll.
                long fileSize = new System.IO.FileInfo(_filePath).Length;
                SignLogReturnCode result;

                // For LogFileSize, the new file is opened first, then the old path is dropped from
                // the list and deleted, so only one log file exists at a time.
                if ((LogType == SignLogType.LogFileSize && _lastLogDate.Date != DateTime.Now.Date)
                    || (LogType == SignLogType.LogFileSize && fileSize >= (long)_fileMaxSize)
                )
                {
                    // 
                    // Create new log file and delete the previous one. 
                    // 
                    String target = _filePath;
                    if ((result = SetNewFilePath()) != SignLogReturnCode.Success)
                        return result;
                    lock (_logFileList)
                    {
                        _logFileList.Remove(target);
                    }
                    try
                    {
                        File.Delete(target);
                    }
                    catch (Exception ex)
                    {
                        LastErrorMessage = ex.Message;
                        return SignLogReturnCode.IOError;
                    }
                }
                else if (((LogType == SignLogType.LogDailyRolling || LogType == SignLogType.LogDailyRollingFileSize) && _lastLogDate.Date != DateTime.Now.Date)
                    || ((LogType == SignLogType.LogFileSizeRolling || LogType == SignLogType.LogDailyRollingFileSize) && fileSize >= (long)_fileMaxSize))
                {
                    // 
                    // Create new log file and delete oldest one if log file exceeds max count limitation. 
                    // 
                    if ((result = SetNewFilePath()) != SignLogReturnCode.Success)
                        return result;
                    // Rolling types keep old files and let RemoveLog trim them to _fileCount,
                    // oldest first.
                    if ((result = RemoveLog()) != SignLogReturnCode.Success)
                        return result;
                }
                return SignLogReturnCode.Success;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                return SignLogReturnCode.UnknownError;
            }
        }

        /// <summary>
        /// Create new log file. 
        /// </summary>
        /// <returns><see cref="SignLogReturnCode"/></returns>
        private static SignLogReturnCode SetNewFilePath(Boolean appendDateTime = true)
        {
            LastErrorMessage = string.Empty;
            lock (_fileWriterObjectLocker)
            {
                // Close errors on the old writer are swallowed so that they do not stop the next
                // file from opening.
                if (_fileWriterObject != null)
                {
                    try
                    {
                        _fileWriterObject.Flush();
                        _fileWriterObject.Close();
                    }
                    catch { }
                }
                try
                {
                    // The suffix is an underscore plus the current time as
                    // year_month_day_hour_minute_second_milliseconds, placed before the extension.
                    // Two rolls within the same millisecond reuse the name, and append: true then
                    // keeps the existing content, as it also does for the fixed path when
                    // appendDateTime is false.
                    _filePath = Path.Combine(_logFolder, _fileNameWithoutExtension + (appendDateTime == true ? "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") : "") + _fileExtension);
                    // AutoFlush makes each line reach the file at once, which RollingFile's size
                    // check relies on.
                    _fileWriterObject = new StreamWriter(_filePath, append: true);
                    _fileWriterObject.AutoFlush = true;
                }
                catch (Exception ex)
                {
                    LastErrorMessage = ex.Message;
                    return SignLogReturnCode.IOError;
                }
                lock (_logFileList)
                {
                    // Every newly opened file joins the list so that rolling types can later prune
                    // it.
                    _logFileList.Add(_filePath);
                }
            }
            return SignLogReturnCode.Success;
        }

        /// <summary>
        /// Get full name of class. 
        /// </summary>
        private static String GetFullName(Type type)
        {
            // Builds Namespace.Outer.Name with generic arguments spelled out; for example,
            // Dictionary`2 over String and Int32 becomes
            // System.Collections.Generic.Dictionary<System.String,System.Int32>. Only one level of
            // declaring type is included, and any exception falls back to Type.FullName.
            try
            {
                String str = "";
                if (type.IsGenericType)
                {
                    // On a nested generic type the argument array lists the outer type's arguments
                    // first and its own last. GetSpecifiedName consumes from the end, so the inner
                    // name takes its own arguments and the declaring type gets the rest:
                    // Outer`1+Inner`1 over A, B gives Ns.Outer<A>.Inner<B>.
                    Type[] additionalGenericParameters = type.GetGenericArguments();
                    str = GetSpecifiedName(type.Name, ref additionalGenericParameters);
                    if (type.DeclaringType != null)
                    {
                        str = (type.DeclaringType.ContainsGenericParameters ? GetSpecifiedName(type.DeclaringType.Name, ref additionalGenericParameters) : type.DeclaringType.Name) + "." + str;
                    }
                }
                else
                {
                    str = type.Name;
                    if (type.DeclaringType != null)
                    {
                        str = type.DeclaringType.Name + "." + str;
                    }
                }
                if (!string.IsNullOrEmpty(type.Namespace))
                {
                    str = type.Namespace + "." + str;
                }
                return str;
            }
            catch
            {
                return type.FullName;
            }
        }
        /// <summary>
        /// Rewrites a name with a backtick arity suffix into angle-bracket form using the last num
        /// entries of the array, then shortens the array by num through the ref parameter. Names
        /// without the suffix, such as a non-generic nested type, are returned unchanged and
        /// consume nothing.
        /// </summary>
        private static String GetSpecifiedName(String name, ref Type[] additionalGenericParameters)
        {
            Int32 num = 0;
            Match match = Regex.Match(name, "^(.*)`([0-9]+)$", RegexOptions.Compiled);
            if (match.Success)
            {
                num = Convert.ToInt32(match.Groups[2].Value);
                // Each argument is rendered recursively with GetFullName, so nested generics
                // expand fully, e.g. List<System.Collections.Generic.List<System.Int32>>.
                string text = match.Groups[1].Value + "<" + string.Join(",", (from item in additionalGenericParameters.Skip(additionalGenericParameters.Length - num).Take(num)
                                                                              select GetFullName(item)).ToArray()) + ">";
                additionalGenericParameters = additionalGenericParameters.Take(additionalGenericParameters.Length - num).ToArray();
                return text;
            }
            return name;
        }
        #endregion Private Methods
    }
    #endregion Log Control
}
