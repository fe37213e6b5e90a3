using System.Collections.Generic;
using System.Linq;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Where one uploaded file goes and what the drive last knew of it: the name it takes on the
    /// drive, and the file ID and ETag from an earlier upload (empty when there was none), which
    /// let an unchanged file be copied instead of sent again.
    /// </summary>
    public class SAWebUploadFileInfo
    {
        public SAWebUploadFileInfo(string targetName)
            : this(targetName, null, null)
        {
        }

        public SAWebUploadFileInfo(string targetName, string fileID, string fileEtag)
        {
            TargetName = targetName;
            FileID = fileID;
            FileEtag = fileEtag;
        }

        public string TargetName { get; private set; }
        public string FileID { get; private set; }
        public string FileEtag { get; private set; }
    }

    /// <summary>
    /// One upload: the script files go to RootFolderPath and the media files to MediaFolderPath.
    /// Both maps are keyed by the local source path, so a file added twice is sent once.
    /// </summary>
    public class SAWebUploadFileEntity
    {
        public SAWebUploadFileEntity(string rootFolderPath, string mediaFolderPath)
        {
            RootFolderPath = rootFolderPath;
            MediaFolderPath = mediaFolderPath;
            ScriptFiles = new Dictionary<string, SAWebUploadFileInfo>();
            MediaFiles = new Dictionary<string, SAWebUploadFileInfo>();
        }

        public string RootFolderPath { get; private set; }
        public string MediaFolderPath { get; private set; }
        public Dictionary<string, SAWebUploadFileInfo> ScriptFiles { get; private set; }
        public Dictionary<string, SAWebUploadFileInfo> MediaFiles { get; private set; }

        public int TotalFileCount
        {
            get { return ScriptFiles.Count + MediaFiles.Count; }
        }

        public void AddScriptFile(string sourceFilePath, SAWebUploadFileInfo info)
        {
            ScriptFiles[sourceFilePath] = info;
        }

        public void AddMediaFile(string sourceFilePath, SAWebUploadFileInfo info)
        {
            MediaFiles[sourceFilePath] = info;
        }

        /// <summary>
        /// Every file of the upload, scripts first.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, SAWebUploadFileInfo>> AllFiles
        {
            get { return ScriptFiles.Concat(MediaFiles); }
        }
    }
}
