/*
 * Describes one progress or result notification from a file upload process, passed as event data.
 * Static factories fill in one of four update kinds: script file info (UpdateSmilInfo), media file
 * info, UI progress with finish and total counts, and per-player status keyed by a Guid. Errors
 * are reported as UI status updates with IsFault set. The constructor seeds defaults that each
 * factory then overrides, so any field a factory does not set keeps an empty string, a zero count
 * or Guid.Empty. Outside the assembly, all properties are read-only.
 */
using System;
using System.Net;

namespace ZennoLix.Weblib {
    public class SAWebFileUploadStateChangeEventArgs : EventArgs  {
        /// <summary>
        /// Tells receivers which properties to read. An instance built directly with the
        /// constructor defaults to UpdatePlayerStatus, the zero value.
        /// </summary>
        public enum SAWebFileUploadStateType {
            UpdatePlayerStatus, UpdateUIStatus, UpdateSmilInfo, UpdateMediaInfo, 
        }
        public bool IsFault {
            get;
            internal set;
        }
        public string Error {
            get;
            internal set;
        }
        public string SourceFilePath {
            get;
            internal set;
        }
        public string UploadFileName {
            get {
                if(string.IsNullOrEmpty(SourceFilePath)) {
                    return null;
                }
                try {
                    return System.IO.Path.GetFileName(SourceFilePath);
                } catch {                    
                    return null;
                }
            }
        }
        public string Description {
            get;
            internal set;
        }
        public string UploadFileID {
            get;
            internal set;
        }
        public string UploadFileEtag {
            get;
            internal set;
        }
        public int TotalCount
        {
            get;
            internal set; 
        }
        public int FinishCount
        {
            get;
            internal set;
        }
        public SAWebFileUploadStateType UpdateType { 
            get; 
            internal set; 
        }
        public Guid PlayerID {
            get;
            internal set;
        }
        /// <summary>
        /// Error and SourceFilePath start as empty strings here, but every success factory then
        /// sets Error to null, so receivers should test IsFault rather than Error.
        /// </summary>
        public SAWebFileUploadStateChangeEventArgs() {
            IsFault = false;
            Error = string.Empty;
            SourceFilePath = string.Empty;
            Description = string.Empty;
            UploadFileID = string.Empty;
            UploadFileEtag = string.Empty;
            TotalCount = FinishCount = 0;            
            PlayerID = Guid.Empty;
        }

        /// <summary>
        /// Differs from CreateSuccessMediaFileInfoUpdate only in UpdateType. Counts, Description
        /// and PlayerID keep their constructor defaults.
        /// </summary>
        public static SAWebFileUploadStateChangeEventArgs CreateSuccessScriptFileInfoUpdate(string srcFilePath, string uploadFileID, string uploadFileEtag)
        {
            return new SAWebFileUploadStateChangeEventArgs()
            {
                IsFault = false,
                Error = null,
                UpdateType = SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdateSmilInfo,
                SourceFilePath = srcFilePath,
                UploadFileID = uploadFileID,
                UploadFileEtag = uploadFileEtag
            };
        }
        public static SAWebFileUploadStateChangeEventArgs CreateSuccessMediaFileInfoUpdate(string srcFilePath, string uploadFileID, string uploadFileEtag)
        {
           return new SAWebFileUploadStateChangeEventArgs()
            {
                IsFault = false,
                Error = null,
                UpdateType = SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdateMediaInfo,
                SourceFilePath = srcFilePath,
                UploadFileID = uploadFileID,
                UploadFileEtag = uploadFileEtag
            };
        }
        /// <summary>
        /// The counts are passed through unchecked: finishCount is not compared against totalCount.
        /// </summary>
        public static SAWebFileUploadStateChangeEventArgs CreateSuccessUIStatusUpdate(int finishCount, int totalCount, string srcFilePath, string description)
        {
            return new SAWebFileUploadStateChangeEventArgs()
            {
                IsFault = false,
                Error = null,
                UpdateType = SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdateUIStatus,
                SourceFilePath = srcFilePath,
                Description = description,
                FinishCount = finishCount,
                TotalCount = totalCount
            };
        }

        /// <summary>
        /// SourceFilePath is set to null here, so UploadFileName also reads as null for player
        /// status updates.
        /// </summary>
        public static SAWebFileUploadStateChangeEventArgs CreateSuccessPlayerStatusUpdate(int finishCount, int totalCount, Guid playerID, string description)
        {
            return new SAWebFileUploadStateChangeEventArgs()
            {
                IsFault = false,
                Error = null,
                UpdateType = SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdatePlayerStatus,
                SourceFilePath = null,
                Description = description,
                PlayerID = playerID,
                FinishCount = finishCount,
                TotalCount = totalCount
            };
        }

        /// <summary>
        /// When a status code is given, it is prefixed to the message: NotFound with "timeout"
        /// becomes "NotFound(404) : timeout". Errors always use UpdateUIStatus, and srcFilePath may
        /// stay null.
        /// </summary>
        public static SAWebFileUploadStateChangeEventArgs CreateErrorUpdate(string errorMessage, string srcFilePath = null, HttpStatusCode? statusCode=null)
        {
            SAWebFileUploadStateChangeEventArgs args = new SAWebFileUploadStateChangeEventArgs();
            args.IsFault = true;
            args.Error = statusCode.HasValue == true ? statusCode.ToString() + "(" + ((int)statusCode.Value) + ") : " + errorMessage : errorMessage;
            args.UpdateType = SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdateUIStatus;
            args.SourceFilePath = srcFilePath;
            return args;
        }
    }
}
