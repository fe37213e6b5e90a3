/*
 * Keeps, for each cloud server, the list of contents last read from it, and uses that list to
 * fetch files. CloudContentManager is a lazily created singleton that subscribes to
 * CloudServerManager's status and removal events once it is created. A server becoming Authorized
 * starts a background read of its contents the first time. After that, a read starts only when the
 * server reports a successful upload. Each read replaces the cached array and raises
 * CloudContentLoaded; removing a server drops its entry. Downloads look a content up in this cache
 * to get the ID the server stores it under.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SignApp.Web.Logger;
using ZennoLix.Weblib.CloudServer;

namespace ZennoLix.Weblib.Manager
{
    /// <summary>
    /// Raised once the contents of a server have been read.
    /// </summary>
    public class CloudContentLoadedEventArgs : EventArgs
    {
        /// <summary>
        /// Contents is copied into a new array by ToArray, so the array handlers receive is
        /// separate from the one the manager caches.
        /// </summary>
        public CloudContentLoadedEventArgs(Guid serverID, IEnumerable<CloudContentInfo> contents)
        {
            ServerID = serverID;
            Contents = contents.ToArray();
        }

        public Guid ServerID { get; private set; }
        public CloudContentInfo[] Contents { get; private set; }
    }

    /// <summary>
    /// Knows the playlists stored on the cloud servers: reads a server's list whenever the
    /// server becomes authorized or finishes an upload, and fetches content files from it.
    /// </summary>
    public class CloudContentManager
    {
        private static CloudContentManager c_Instance;
        private static readonly object c_Lock = new object();

        public static CloudContentManager GetInstance()
        {
            lock (c_Lock)
            {
                if (c_Instance == null)
                {
                    c_Instance = new CloudContentManager();
                }
                return c_Instance;
            }
        }

        public event EventHandler<CloudContentLoadedEventArgs> CloudContentLoaded;

        /// <summary>
        /// Maps a server ID to the contents last read from that server. Background loads write it
        /// and downloads read it, so it is a concurrent dictionary. A server with no entry has not
        /// been read yet.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, CloudContentInfo[]> _contents = new ConcurrentDictionary<Guid, CloudContentInfo[]>();

        private CloudContentManager()
        {
            // These subscriptions are made once, because the constructor only runs from
            // GetInstance under c_Lock.
            CloudServerManager.GetInstance().CloudServerStatusChanged += _cloudServer_StatusChanged;
            CloudServerManager.GetInstance().CloudServerRemoved += _cloudServer_Removed;
        }

        /// <summary>
        /// Stores the content's file fileName as targetFile.
        /// </summary>
        public bool DownloadFile(Guid serverID, Guid contentID, string fileName, string targetFile, CancellationToken cancelToken, out string extra_err_msg)
        {
            var info = CloudServerManager.GetInstance().GetCloudServerInfo(serverID);
            var content = _find(serverID, contentID);
            // Fails when the server is unknown, or its contents have not been read yet or do not
            // include contentID; the server is not asked in that case.
            if (info == null || content == null)
            {
                extra_err_msg = "The content is not on the cloud server.";
                return false;
            }
            // The server addresses the content by its ContentZennoLixId, not by contentID.
            return info.Server.DownloadFile(content.ContentZennoLixId, fileName, targetFile, cancelToken, out extra_err_msg);
        }

        /// <summary>
        /// Stores every file of the content below targetDir, in the folder convertToFolderName
        /// gives for the content ID.
        /// </summary>
        public bool DownloadContent(Guid serverID, Guid contentID, string targetDir, Func<Guid, string> convertToFolderName, CancellationToken cancelToken)
        {
            var info = CloudServerManager.GetInstance().GetCloudServerInfo(serverID);
            if (info == null)
            {
                return false;
            }
            var content = _find(serverID, contentID);
            // Unlike DownloadFile, an unknown content does not fail here: the folder name comes
            // from convertToFolderName instead, so a download can run before the server's list has
            // been read.
            var folder = content != null ? content.ContentZennoLixId : convertToFolderName(contentID);
            return info.Server.DownloadContent(folder, targetDir, cancelToken);
        }

        private CloudContentInfo _find(Guid serverID, Guid contentID)
        {
            CloudContentInfo[] contents;
            // Returns the first match by ContentID, or null when the server has no cached list or
            // the ID is not in it.
            return _contents.TryGetValue(serverID, out contents) ? contents.FirstOrDefault(c => c.ContentID == contentID) : null;
        }

        private void _cloudServer_StatusChanged(Guid serverID)
        {
            var status = CloudServerManager.GetInstance().GetCloudServerStatus(serverID);
            if (status == null || status.AuthorityStatus != AuthorityStatus.Authorized)
            {
                return;
            }
            // A server that has already been read is read again only after a successful upload, so
            // repeated status changes while it is authorized do not each trigger a reload.
            if (_contents.ContainsKey(serverID) && status.JobStatus != JobStatus.uploadSuccess)
            {
                return;
            }
            // The read runs on a worker task so the status event returns at once;
            // CloudContentLoaded is therefore raised on that task.
            Task.Factory.StartNew(() => _load(serverID));
        }

        private void _cloudServer_Removed(Guid serverID)
        {
            CloudContentInfo[] removed;
            _contents.TryRemove(serverID, out removed);
        }

        private void _load(Guid serverID)
        {
            var info = CloudServerManager.GetInstance().GetCloudServerInfo(serverID);
            if (info == null) { return; }
            try
            {
                var contents = info.Server.GetContents().ToArray();
                // The cache is updated before the event is raised, so handlers that call
                // DownloadFile already find the new list.
                _contents[serverID] = contents;
                CloudContentLoaded?.Invoke(this, new CloudContentLoadedEventArgs(serverID, contents));
            }
            catch (Exception ex)
            {
                // On failure any earlier list stays cached and no event is raised.
                SignStaticLogger.LogError("Load cloud contents of " + serverID + " exception: " + ex.ToString());
            }
        }
    }
}
