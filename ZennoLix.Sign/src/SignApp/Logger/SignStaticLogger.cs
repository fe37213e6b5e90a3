using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;

namespace SignApp.Logger
{
    /// <summary>
    /// Static Logger Library (Multi Thread Safe)
    /// </summary>
    public static class SignStaticLogger
    {
        #region private members

        /// <summary>
        /// Cap on one log line in characters, prefix included. Longer lines are cut at 10 * 1024 =
        /// 10240 characters.
        /// </summary>
        private const ulong _maxLogLength = 10 * 1024; // Max length of log
        /// <summary>
        /// Defaults of 10 files and 1 MiB are set in the static constructor. SetParameter can
        /// change them.
        /// </summary>
        private static ulong _fileCount;         // Number of files
        private static ulong _fileMaxSize;       // Maximum size of each log file.

        private static bool _isInitialized;	    // Whether is initailized
        private static bool _recordMethodName;  // Wether the track info is recorded or not.
        private static string _filePath;        // Log file path

        private static string _logFolder;
        private static string _fileNameWithoutExtension;
        private static string _fileExtension;

        private static StreamWriter _fileWriterObject; // Stream writer
        /// <summary>
        /// Locks are always taken in this order: _operationLocker, then _fileWriterObjectLocker,
        /// then _logFileList. Keep this order when adding code, or two threads can deadlock.
        /// </summary>
        private static Object _operationLocker;             // Operation locker

        private static Object _fileWriterObjectLocker; 	    // File writer object locker
        private static List<string> _logFileList;
        /// <summary>
        /// Daily rolling compares the date part of this value with today. Only a line that is
        /// actually written updates it.
        /// </summary>
        private static DateTime _lastLogDate;
        #endregion

        #region Public properties

        /// <summary>
        /// The level of log
        /// </summary>
        public static SignLogLevel LogLevel { get; private set; }

        /// <summary>
        /// The type of log (LogFileSize/LogFileSizeRolling/LogDailyRolling)
        /// </summary>
        public static SignLogType LogType { get; private set; }

        /// <summary>
        /// The path of log file.
        /// </summary>
        public static string FilePath
        {
            get { return string.IsNullOrEmpty(_filePath) ? string.Empty : _filePath; }
        }
        public static string LastErrorMessage { get; private set; }
        #endregion
        #region constructor
        static SignStaticLogger()
        {
            _fileCount = 10;
            _fileMaxSize = 1024 * 1024;

            _isInitialized = false;
            _recordMethodName = true;
            _filePath = "";

            _logFolder = null;
            _fileNameWithoutExtension = null;
            _fileExtension = null;

            _fileWriterObject = null;
            _operationLocker = new Object();

            _fileWriterObjectLocker = new Object();
            _logFileList = null;
            _lastLogDate = DateTime.Now;

            LogLevel = SignLogLevel.Debug;
            LogType = SignLogType.LogFileSize;

            // The list must exist before Initialize runs, because Initialize and the other methods
            // lock on this object.
            _logFileList = new List<string>();
        }
        #endregion
        #region public Functions
        /// <summary>
        /// Specify the log file name (full path or relative path based on '.\') and initialize log service.
        /// Log service will delete old log files when creating a new log file.
        /// </summary>
        /// <param name="filePath">Specify the path of log file. Log service will try to backup the old file if it is already existed.</param>
        /// <param name="logLevel">Specify the logging level.</param>
        /// <param name="logType">Log Type Option (LogFileSize / LogFileSizeRolling / LogDailyRolling)</param>
        /// <param name="appendDateTime">append DateTime infomation to file name </param>
        /// <param name="recordMethodName">Whether the method name when outputting the log.</param>
        public static SignLogReturnCode Initialize(
            string filePath,
            SignLogLevel logLevel = SignLogLevel.Debug,
            SignLogType logType = SignLogType.LogFileSize,
            bool appendDateTime = true,
            bool recordMethodName = true)
        {
            LastErrorMessage = "";
            if (string.IsNullOrWhiteSpace(filePath))
            {
                LastErrorMessage = "Please specify log file path.";
                return SignLogReturnCode.ParameterError;
            }

            SignLogReturnCode ret;

            // Any open writer is closed first, so calling Initialize again switches cleanly to the
            // new file.
            if ((ret = UnInitialize()) != SignLogReturnCode.Success)
            {
                LastErrorMessage = "Uninitialization failed.";
                return ret;
            }

            lock (_operationLocker)
            {
                LogLevel = logLevel;
                LogType = logType;
                _fileWriterObject = null;
                _filePath = Path.GetFullPath(filePath);
                _recordMethodName = recordMethodName;

                try
                {
                    _logFolder = Path.GetDirectoryName(_filePath);
                    _fileNameWithoutExtension = Path.GetFileNameWithoutExtension(_filePath);
                    _fileExtension = Path.GetExtension(_filePath);
                }
                catch (Exception e)
                {
                    LastErrorMessage = e.Message + "\r\nFailed getting file path.";
                    return SignLogReturnCode.ParameterError;
                }

                // With level Off this returns before _isInitialized is set. Later Log calls then
                // report NotInitialized and no file is opened.
                if (LogLevel == SignLogLevel.Off)
                    return SignLogReturnCode.Success;

                lock (_logFileList)
                {
                    _logFileList.Clear();
                    try
                    {
                        if (!Directory.Exists(_logFolder))
                        {
                            Directory.CreateDirectory(_logFolder);
                        }
                    }
                    catch(Exception e)
                    {
                        LastErrorMessage = e.Message + "\r\nFailed creating folder.";
                        return SignLogReturnCode.IOError;
                    }

                    try
                    {
                        if (!Directory.Exists(_logFolder))
                        {
                            Directory.CreateDirectory(_logFolder);
                        }
                        // The pattern name*ext also matches timestamped files from earlier runs,
                        // for example app_<timestamp>.log for app.log. Those files count against
                        // _fileCount during cleanup.
                        foreach (string item in Directory.EnumerateFiles(_logFolder, _fileNameWithoutExtension + "*" + _fileExtension))
                        {
                            _logFileList.Add(item);
                        }
                    }
                    catch (Exception e)
                    {
                        LastErrorMessage = e.Message + "\r\nFailed enumerating files.";
                        return SignLogReturnCode.IOError;
                    }
                }
                _isInitialized = true;
            }
            // This opens the first file outside the operation lock. With appendDateTime false, the
            // plain file name is reused and appended to.
            if ((ret = SetNewFilePath(appendDateTime)) != SignLogReturnCode.Success)
            {
                LastErrorMessage += "\r\nFailed setting new path.";
                return ret;
            }
            // A cleanup failure does not change the Success returned here.
            RemoveLog();

            return SignLogReturnCode.Success;
        }

        /// <summary>
        /// Unition the logging service
        /// </summary>
        public static SignLogReturnCode UnInitialize()
        {
            LastErrorMessage = "";

            lock (_operationLocker)
            {
                // Not being initialized counts as success, so Initialize can call this
                // unconditionally.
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
                catch (Exception e)
                {
                    LastErrorMessage = e.Message;
                    return SignLogReturnCode.IOError;
                }

                _isInitialized = false;
                return SignLogReturnCode.Success;
            }
        }

        #region extended methods

        /// <summary>
        /// Set parameters.
        /// </summary>
        /// <param name="fileCount">Specify the number of logging file. Log service will delete the old files when the number of log file exceeded maximum count.</param>
        /// <param name="fileMaxSize"></param>
        /// <returns></returns>
        public static SignLogReturnCode SetParameter(ulong fileCount, ulong fileMaxSize)
        {
            LastErrorMessage = string.Empty;

            // New limits are applied at the next size check or cleanup. Files already on disk are
            // not re-examined until then.
            lock (_operationLocker)
            {
                _fileCount = fileCount;
                _fileMaxSize = fileMaxSize;
            }

            return SignLogReturnCode.Success;
        }
        #endregion

        #region Logging operations

        /// <summary>
        /// Outputs a log message with a specified log level and a specified function name.
        /// </summary>
        /// <param name="logLevel">Indicates what level of log message should be output (log message will be output when the level is higher than the auguments of initialize.)</param>
        /// <param name="functionName">The name of function.</param>
        /// <param name="message">The log message to be output (the contents of message will be surrounded by , [message]).</param>
        public static SignLogReturnCode Log(SignLogLevel logLevel, string functionName, string message)
        {
            LastErrorMessage = string.Empty;
            try
            {
                lock (_operationLocker)
                {
                    if (!_isInitialized)
                        return SignLogReturnCode.NotInitialized;

                    SignLogReturnCode ret;
                    // The rollover check runs before every write and inside the operation lock, so
                    // no other thread writes while the file is being swapped.
                    if ((ret = RollingFile()) != SignLogReturnCode.Success)
                        return ret;

                    lock (_fileWriterObjectLocker)
                    {
                        if (_fileWriterObject == null)
                            return SignLogReturnCode.FileNotExist;

                        // Filtering happens after the rollover check, so a message below LogLevel
                        // can still cause a rollover. Such a message still returns Success.
                        if (LogLevel == SignLogLevel.Off || logLevel < LogLevel)
                            return SignLogReturnCode.Success;

                        message = message == null ? string.Empty : message;

                        // Thread id is 4 hex digits, e.g. thread 26 prints as "001A". Each field
                        // is separated by a tab.
                        string content = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff\t[") + Thread.CurrentThread.ManagedThreadId.ToString("X4") + "]\t<" + logLevel.ToString() + ">\t";

                        content += string.IsNullOrEmpty(functionName) ? message : ("[" + functionName + "]\t" + message);

                        if (content.Length > (int)_maxLogLength)
                        {
                            content = content.Substring(0, (int)_maxLogLength);
                        }
                        _fileWriterObject.WriteLine(content);
                        _lastLogDate = DateTime.Now;
                        return SignLogReturnCode.Success;
                    }
                }
            }
            catch
            {
                // Any exception thrown here leaves LastErrorMessage empty. Only the UnknownError
                // code reports it.
                return SignLogReturnCode.UnknownError;
            }
        }

        /// <summary>
        /// Walks the stack to the first frame whose type name differs from this class, so the
        /// logged method is the external caller (e.g. LogInfo -&gt; Log -&gt; caller). The match is
        /// on the simple type name only.
        /// </summary>
        public static SignLogReturnCode Log(SignLogLevel logLevel, string message)
        {
            string methodName = null;
            if (_recordMethodName)
            {
                methodName = "UnknownMethod";
                StackTrace st = new StackTrace(false);
                StackFrame sf = null;
                MethodBase mi = null;
                for (int i = 0; i < st.FrameCount; i++)
                {
                    sf = st.GetFrame(i);
                    mi = sf.GetMethod();
                    if (mi.DeclaringType != null && mi.DeclaringType.Name.CompareTo(typeof(SignStaticLogger).Name) != 0)
                        break;
                    sf = null;
                    mi = null;
                }

                // If every frame belongs to this class, "UnknownMethod" is kept.
                if (sf != null)
                {
                    methodName = (mi.DeclaringType != null ? (GetFullName(mi.DeclaringType) + ".") : "") + mi.Name + "()";
                }
            }

            return Log(logLevel, methodName, message);
        }

        /// <summary> 
        /// Outputs a log message with level LogTrace.
        /// </summary>
        /// <param name="message">The log message to be output (the contents of message will be surrounded by , [message]).</param>
        public static SignLogReturnCode LogTrace(string message)
        {
            return Log(SignLogLevel.Trace, message);
        }

        /// <summary>
        /// Outputs a log message with level LogDebug.
        /// </summary>
        /// <param name="message">The log message to be output (the contents of message will be surrounded by , [message]).</param>
        public static SignLogReturnCode LogDebug(string message)
        {
            return Log(SignLogLevel.Debug, message);
        }

        /// <summary> 
        /// Outputs a log message with level LogInfo.
        /// </summary>
        /// <param name="message">The log message to be output (the contents of message will be surrounded by , [message]).</param>
        public static SignLogReturnCode LogInfo(string message)
        {
            return Log(SignLogLevel.Info, message);
        }

        /// <summary>
        /// Outputs a log message with level LogWarn.
        /// </summary>
        /// <param name="message">The log message to be output (the contents of message will be surrounded by , [message]).</param>
        public static SignLogReturnCode LogWarn(string message)
        {
            return Log(SignLogLevel.Warn, message);
        }

        /// <summary>
        /// Outputs a log message with level LogError.
        /// </summary>
        /// <param name="message">The log message to be output (the contents of message will be surrounded by , [message]).</param>
        public static SignLogReturnCode LogError(string message)
        {
            return Log(SignLogLevel.Error, message);
        }

        /// <summary>
        /// Outputs a log message with level LogFatal.
        /// </summary>
        /// <param name="message">The log message to be output (the contents of message will be surrounded by , [message]).</param>
        public static SignLogReturnCode LogFatal(string message)
        {
            return Log(SignLogLevel.Fatal, message);
        }

        /// <summary>
        ///  Outputs an enter log message of a method with level LogTrace.
        /// </summary>
        /// <param name="methodName">The name of method. If it is not specified, the method name will be obtained automatically.</param>
        public static SignLogReturnCode TrackEnter(string methodName = null)
        {
            StackTrace st = new StackTrace(false);
            if (methodName == null)
            {
                // Frame 0 is TrackEnter itself, so frame 1 is the method being tracked.
                StackFrame sf = st.GetFrame(1);
                MethodBase mi = sf != null ? sf.GetMethod() : null;
                methodName = mi != null ? (mi.DeclaringType != null ? (GetFullName(mi.DeclaringType) + ".") : "") + mi.Name : "unknown method";
            }

            return Log(SignLogLevel.Trace, ">>>>>> ========= Enter [" + methodName + "] ========= >>>>>>");
        }

        /// <summary>
        ///  Outputs a exit log message of a method with level LogTrace.
        /// </summary>
        /// <param name="methodName">The name of method. If it is not specified, the method name will be obtained automatically.</param>
        public static SignLogReturnCode TrackLeave(string methodName = null)
        {
            StackTrace st = new StackTrace(false);
            if (methodName == null)
            {
                // Frame 0 is TrackLeave itself, so frame 1 is the method being tracked.
                StackFrame sf = st.GetFrame(1);
                MethodBase mi = sf != null ? sf.GetMethod() : null;
                methodName = mi != null ? (mi.DeclaringType != null ? (GetFullName(mi.DeclaringType) + ".") : "") + mi.Name : "unknown method";
            }

            return Log(SignLogLevel.Trace, "<<<<<< ========= Leave [" + methodName + "] ========= <<<<<<");
        }
        #endregion
        #endregion
        #region private functions
        /// <summary>
        /// Deletes files oldest-first by creation time until at most _fileCount remain. Example: 12
        /// listed files with a limit of 10 deletes two. The first error stops the loop and leaves
        /// the rest in place.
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
                        string oldestFile = null;
                        foreach(string file in _logFileList)
                        {
                            try
                            {
                                if(oldestFile == null || File.GetCreationTimeUtc(file) < File.GetCreationTimeUtc(oldestFile))
                                {
                                    oldestFile = file;
                                }
                            }
                            catch(Exception e)
                            {
                                LastErrorMessage = e.Message;
                                return SignLogReturnCode.IOError;
                            }
                        }
                        if (oldestFile != null)
                        {
                            try
                            {
                                File.Delete(oldestFile);
                            }
                            catch (Exception e)
                            {
                                LastErrorMessage = e.Message + "\r\nFailed deleting '" + oldestFile + "'.";
                                return SignLogReturnCode.IOError;
                            }
                            // The path leaves the list only after a successful delete, so a failed
                            // delete is retried on the next cleanup.
                            _logFileList.Remove(oldestFile);
                        }
                    }
                }
                return SignLogReturnCode.Success;
            }
            catch(Exception e)
            {
                LastErrorMessage = e.Message;
                return SignLogReturnCode.UnknownError;
            }
        }
        /// <summary>
        /// LogFileSize keeps a single file: when it is full, a new file is opened and the old one
        /// deleted. LogFileSizeRolling keeps old files and prunes them to _fileCount.
        /// </summary>
        private static SignLogReturnCode RollingFile()
        {
            LastErrorMessage = string.Empty;

            try
            {
                // If the current file was removed from outside, nothing is written and no new file
                // is opened until Initialize runs again.
                if (string.IsNullOrEmpty(_filePath) || !File.Exists(_filePath))
                    return SignLogReturnCode.FileNotExist;

                // The length is accurate only because AutoFlush writes every line straight to
                // disk.
                long _fileSize = new FileInfo(_filePath).Length;

                SignLogReturnCode ret;

                // The single-file types open a new file and delete the old one; daily rolling is
                // handled by the second branch, so a date change keeps the previous file.
                if (LogType == SignLogType.LogDaily && _lastLogDate.Date != DateTime.Now.Date
                    || LogType == SignLogType.LogFileSize && _fileSize >= (long)_fileMaxSize)
                {
                    // The old path must be saved because SetNewFilePath overwrites _filePath. The
                    // delete runs after that call has closed the writer, since an open file cannot
                    // be deleted.
                    string filePathToDelete = _filePath;
                    if ((ret = SetNewFilePath()) != SignLogReturnCode.Success)
                        return ret;

                    lock (_logFileList)
                    {
                        _logFileList.Remove(filePathToDelete);
                    }

                    try
                    {
                        File.Delete(filePathToDelete);
                    }
                    catch (Exception e)
                    {
                        LastErrorMessage = e.Message;
                        return SignLogReturnCode.IOError;
                    }
                }
                else if (LogType == SignLogType.LogDailyRolling && _lastLogDate.Date != DateTime.Now.Date
                    || LogType == SignLogType.LogFileSizeRolling && _fileSize >= (long)_fileMaxSize)
                {
                    // SetNewFilePath is called with its default, so files created by rollover
                    // always get a timestamp, even if Initialize used appendDateTime false.
                    if ((ret = SetNewFilePath()) != SignLogReturnCode.Success)
                        return ret;

                    if ((ret = RemoveLog()) != SignLogReturnCode.Success)
                        return ret;
                }
            } 
            catch(Exception e)
            {
                LastErrorMessage = e.Message;
                return SignLogReturnCode.UnknownError;
            }
            return SignLogReturnCode.Success;
        }
        /// <summary>
        /// Closes the current writer and opens the next file, then registers it for cleanup. Flush
        /// and close errors are ignored so that a new file can still be opened.
        /// </summary>
        private static SignLogReturnCode SetNewFilePath(bool appendDateTime = true)
        {
            LastErrorMessage = string.Empty;

            lock (_fileWriterObjectLocker)
            {
                if (_fileWriterObject != null)
                {
                    try
                    {
                        _fileWriterObject.Flush();
                        _fileWriterObject.Close();
                    }
                    catch
                    {

                    }
                }

                try
                {
                    // Example: app.log becomes app_yyyy_MM_dd_HH_mm_ss_fff.log. Two calls within
                    // the same millisecond produce the same name, and the file is appended to.
                    _filePath = Path.Combine(_logFolder, _fileNameWithoutExtension + (appendDateTime ? "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff") : "") + _fileExtension);
                    _fileWriterObject = new StreamWriter(_filePath, true);
                    // Without AutoFlush, the size check in RollingFile would see stale lengths and
                    // lines could be lost on exit.
                    _fileWriterObject.AutoFlush = true;
                }
                catch(Exception e)
                {
                    LastErrorMessage = e.Message;
                    return SignLogReturnCode.IOError;
                }

                lock (_logFileList)
                {
                    _logFileList.Add(_filePath);
                }
            }
            return SignLogReturnCode.Success;
        }
        /// <summary>
        /// Builds a readable name in place of the CLR form. Example: List&lt;int&gt; gives
        /// "System.Collections.Generic.List&lt;System.Int32&gt;" instead of "List`1".
        /// </summary>
        private static string GetFullName(Type type)
        {
            try
            {
                string typeName = "";
                if (type.IsGenericType)
                {
                    Type[] genericArguments = type.GetGenericArguments();
                    typeName = GetSpecifiedName(type.Name, ref genericArguments);
                    // For a nested generic type, GetGenericArguments lists the outer arguments
                    // first. Example: Outer<A>.Inner<B> yields [A, B]. Inner takes B, which leaves
                    // [A] for Outer.
                    if (type.DeclaringType != null)
                        typeName = (type.DeclaringType.ContainsGenericParameters ? GetSpecifiedName(type.DeclaringType.Name, ref genericArguments) : type.DeclaringType.Name) + "." + typeName;
                }
                else
                {
                    typeName = type.Name;
                    if (type.DeclaringType != null)
                        typeName = type.DeclaringType.Name + "." + typeName;
                }
                if (!string.IsNullOrEmpty(type.Namespace))
                    typeName = type.Namespace + "." + typeName;
                return typeName;
            }
            catch
            {
                // If building the name fails, the CLR full name is used instead.
                return type.FullName;
            }
        }

        private static string GetSpecifiedName(string name, ref Type[] additionalGenericParameters)
        {
            int length = 0;
            // Matches the arity suffix, e.g. "Dictionary`2" gives the base name and 2. A name
            // without a suffix is returned unchanged and uses no arguments.
            Match match = Regex.Match(name, "^(.*)`([0-9]+)$", RegexOptions.Compiled);
            if (match.Success)
            {
                length = Convert.ToInt32(match.Groups[2].Value);
                // Uses the last `length` arguments. Example: 3 arguments with arity 1 takes only
                // the third.
                string str = match.Groups[1].Value + "<" + string.Join(",", ((IEnumerable<Type>)additionalGenericParameters.Skip<Type>(additionalGenericParameters.Length - length).Take<Type>(length)).Select<Type, string>((Func<Type, string>)(item => GetFullName(item)))) + ">";
                // The arguments used are removed through ref, so the declaring type gets only the
                // ones that remain.
                additionalGenericParameters = additionalGenericParameters.Take<Type>(additionalGenericParameters.Length - length).ToArray<Type>();
                return str;
            }
            return name;
        }
        #endregion
    }
}
