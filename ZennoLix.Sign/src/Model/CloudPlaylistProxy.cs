/*
 * Stands in for a playlist kept on a cloud server. Identity, name, modify time and player list
 * come from a CloudContentInfo record, while a local Playlist is built lazily on a background task
 * that downloads its config file, and LoadContent fills it with media on demand. Assigning
 * CloudContent drives the lifecycle: it drops a stale local playlist, starts creating a new one
 * and resets local player edits. Events from the local playlist and thumbnail cache updates are
 * raised again with this proxy as sender. The creation task and content downloads share one
 * CancellationTokenSource field, and player edits and CloudContent swaps share one lock.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Wpf = System.Windows;

using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;
using ZennoLix.Weblib.Manager;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Player;
using ZennoLix.Sign.Utility;
using CommonAPIs = ZennoLix.Sign.Utility.CommonAPIs;


namespace ZennoLix.Sign.Model
{
    public class CloudPlaylistProxy : IPlaylist, IDisposable
    {
        /// <summary>
        /// Both arguments are required; rootDirectory is where the config file is downloaded and
        /// the local playlist is created. RootDirectory and RealPlaylist are set before
        /// CloudContent because the CloudContent setter may start the creation task, which reads
        /// RootDirectory. That task only starts when no playlist is present, so a supplied plst
        /// suppresses the download. With no earlier record at that point, plst is kept whatever its
        /// update key.
        /// </summary>
        public CloudPlaylistProxy(CloudContentInfo cloudContent, string rootDirectory, Playlist plst = null)
        {
            if (cloudContent == null)
                throw new ArgumentNullException();
            if (string.IsNullOrEmpty(rootDirectory))
                throw new ArgumentException();

            RootDirectory = rootDirectory;
            RealPlaylist = plst;
            CloudContent = cloudContent;
        }

        public event EventHandler<Guid> ContentChanged;
        public event EventHandler<Guid> ThumbnailChanged;
        public event EventHandler<PlaylistBackupEventArgs> BackupProgressUpdated;

        public Guid ID
        {
            // Guid.Empty once CloudContent has been cleared, for example by Dispose.
            get { return CloudContent != null ? CloudContent.ContentID : Guid.Empty; }
        }

        public bool Show
        {
            get { return _show; }
            set { _show = value; }
        }

        public DateTime ModifyTimeUtc
        {
            get { return CloudContent != null ? CloudContent.ModifyTimeUtc : DateTime.MinValue; }
        }

        public string Name
        {
            get { return CloudContent != null ? CloudContent.Name : null; }
            // Writes the cloud record first and mirrors the name into the local playlist only when
            // one exists.
            set
            {
                CloudContent.Name = value;

                if(_playlist != null)
                    _playlist.Name = value;
            }
        }

        public Guid[] PlayerID
        {
            // Builds a new array on each call, under the lock. It uses the locally edited set when
            // AddPlayer or RemovePlayer has run since CloudContent was last assigned, otherwise
            // the cloud record's list, or an empty array when there is no record. The edited set
            // is a HashSet, so its order need not match the cloud list.
            get
            {
                lock (lockObjForModifiedPlayerIDs)
                {
                    if(_modifiedPlayerIDs != null)
                        return _modifiedPlayerIDs.ToArray();

                    return CloudContent != null ? CloudContent.PlayerID.ToArray() : new List<Guid>().ToArray();
                }
            }
        }

        public Uri ThumbnailPath
        {
            // Prefers the local cache file for the cloud thumbnail URL, and treats any exception
            // here (no record, an unparsable URL) as no cache. It then falls back to the local
            // playlist's thumbnail, so the result is null when neither exists.
            get
            {
                Uri uri = null;

                //先读取云端的 cache 档
                try
                {
                    var cacheFile = ResourcePool.GetInstance().GetCloudServerUrlCacheFile(new Uri(CloudContent.ThumbnailUrl));
                    if (cacheFile != null)
                    {
                        uri = new Uri(cacheFile.LocalFilePath);
                    }
                }
                catch
                {
                    uri = null;
                }

                if (uri == null && _playlist != null)  //再读取播片表中的 thumbnail
                    uri = _playlist.ThumbnailPath;

                return uri;
            }
        }

        public string RootDirectory
        {
            get { return _rootDirectory; }
            private set { _rootDirectory = value; }
        }

        public bool IsContentLoaded
        {
            get { return _playlist != null ? _playlist.IsContentLoaded : false; }
        }

        public ExportSettings ExportSettings
        {
            get { return _exportSetting; }
            // Copies the value into the held instance through Update instead of replacing it, so
            // the getter keeps returning the same object; the value is mirrored into the local
            // playlist when present.
            set 
            {
                _exportSetting.Update(value);
                if (_playlist != null)
                    _playlist.ExportSettings.Update(value); 
            }
        }

        public PlaylistFuncFilter FuncFilter
        {
            // FuncFilter, IsSyncronizePlaybackEnable and IsContentLoaded return neutral defaults
            // until a local playlist exists.
            get { return _playlist != null ? _playlist.FuncFilter : PlaylistFuncFilter.NoFuncFilter; }
        }

        public bool IsSyncronizePlaybackEnable
        {
            get { return _playlist != null ? _playlist.IsSyncronizePlaybackEnable : false; }
        }

        /// <summary>
        /// Blocks the caller in three steps: obtain the local playlist, download content when the
        /// local copy is outdated or empty, then load it. Returns false when no playlist appears in
        /// time, the download reports failure, or loading throws. An exception thrown by the
        /// download itself is swallowed and loading still goes ahead.
        /// </summary>
        public bool LoadContent()
        {
            //1. 创建真正的播片表
            if (RealPlaylist == null)
            {
                // A creation task in flight is waited on. Otherwise creation is restarted for up
                // to 20 seconds: each call returns at once while a task exists, and starts a new
                // round of tries once the previous task's continuation has cleared the field.
                if (_tskCreatePlaylist != null)
                {
                    _tskCreatePlaylist.Wait();
                }
                else
                {
                    DateTime time = DateTime.Now;
                    while (RealPlaylist == null && DateTime.Now - time <= s_timeoutDownloadPlaylistConfig)
                    {
                        _create_playlist_async();
                    }
                }

                // Still no playlist here means the config file could not be downloaded or loaded.
                if (RealPlaylist == null)
                    return false;
            }

            // After the download step, a changed update key makes the playlist reload its file
            // together with its content. An unchanged key with missing content loads only the
            // content.
            try
            {
                //2. 下载素材
                if (RealPlaylist.UpdatedKey != CloudContent.UpdateKey ||
                    RealPlaylist.Content == null)
                {
                    //有新的播片表文件
                    //先取消正在进行中的下载
                    if (_cancelToken != null)
                        _cancelToken.Cancel();

                    // A download is needed when the local update key differs from the cloud
                    // record's, or when no content is loaded. Any earlier download is cancelled
                    // first, and the new source becomes the shared token so Dispose or a later
                    // call can cancel this one.
                    var cts = new CancellationTokenSource();
                    _cancelToken = cts;
                    try
                    {
                        var targetDir = Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().DataDir,
                                                     TaskFileInfo.STR_UNZIP_DIR,
                                                     TaskFileInfo.STR_USERUNZIP);
                        if (!CloudContentManager.GetInstance().DownloadContent(CloudContent.ServerID, CloudContent.ContentID, targetDir, CommonAPIs.ConvertToZennoLixID, cts.Token))
                            return false;
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Clears the shared field only if it still holds this source, leaving a
                        // source installed by another call alone. The source is disposed in every
                        // case.
                        Interlocked.CompareExchange(ref _cancelToken, null, cts);
                        cts.Dispose();
                    }
                }

                //3. 读取播片表文件
                if (RealPlaylist.UpdatedKey != CloudContent.UpdateKey)
                    return !RealPlaylist.Load(loadContent: true).IsFault;
                else if (RealPlaylist.Content == null)
                    return RealPlaylist.LoadContent();
            }
            catch
            {
                // Any exception from the loads turns into false.
                return false;
            }

            // Reached when the key matched and content was already loaded, so there was nothing to
            // do.
            return true;
        }

        public string GetPlaylistCacheFolderName()
        {
            // Uses the same content-ID conversion that LoadContent passes to DownloadContent.
            return CommonAPIs.ConvertToZennoLixID(ID);
        }

        public bool Backup(string backupName, string backupFolder)
        {
            return false;
        }

        public void AddPlayer(Guid playerID)
        {
            // The first edit since CloudContent was assigned seeds the local set from the cloud
            // record, and later edits build on that set; with no record, nothing is recorded.
            // Adding an existing ID changes nothing. Example: with cloud list {A, B}, AddPlayer(C)
            // makes PlayerID return A, B and C until CloudContent is reassigned. The change
            // reaches the local playlist only if LoadContent succeeds, and that call may download
            // while the lock is held.
            lock(lockObjForModifiedPlayerIDs)
            {
                if(_modifiedPlayerIDs == null)
                {
                    if(CloudContent != null)
                    {
                        _modifiedPlayerIDs = new HashSet<Guid>(CloudContent.PlayerID);
                        _modifiedPlayerIDs.Add(playerID);
                    }
                }
                else
                {
                    _modifiedPlayerIDs.Add(playerID);
                }

                if(LoadContent())
                    RealPlaylist.AddPlayer(playerID);
            }
        }

        public void RemovePlayer(Guid playerID)
        {
            // Works like AddPlayer: it seeds the set from the cloud list, removes the ID (an
            // absent ID is ignored) and forwards the change after a successful load. Example: with
            // cloud list {A, B}, RemovePlayer(B) leaves PlayerID returning only A.
            lock (lockObjForModifiedPlayerIDs)
            {
                if (_modifiedPlayerIDs == null)
                {
                    if(CloudContent != null)
                    {
                        _modifiedPlayerIDs = new HashSet<Guid>(CloudContent.PlayerID);
                        _modifiedPlayerIDs.Remove(playerID);
                    }
                }
                else
                {
                    _modifiedPlayerIDs.Remove(playerID);
                }

                if (LoadContent())
                    RealPlaylist.RemovePlayer(playerID);
            }
        }

        /// <summary>
        /// Runs once, guarded by disposedValue. Cancelling the shared token stops a pending config
        /// retry loop or content download at its next check. Clearing RealPlaylist and CloudContent
        /// goes through their setters, which detach the playlist events and the ResourcePool
        /// handler.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (_cancelToken != null)
                    {
                        _cancelToken.Cancel();
                        _cancelToken.Dispose();   
                        _cancelToken = null;
                    }

                    RealPlaylist = null;
                    CloudContent = null;
                    _modifiedPlayerIDs = null;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        internal Playlist RealPlaylist
        {
            get { return _playlist; }
            // Moves the ContentChanged and ThumbnailChanged subscriptions from the old playlist to
            // the new one, so only the current playlist's events are forwarded. Also assigned from
            // the creation task's thread.
            private set
            {
                if(_playlist != null)
                {
                    _playlist.ContentChanged -= _playlist_ContentChanged;
                    _playlist.ThumbnailChanged -= _playlist_ThumbnailChanged;
                }

                _playlist = value;

                if(_playlist != null)
                {
                    _playlist.ContentChanged += _playlist_ContentChanged;
                    _playlist.ThumbnailChanged += _playlist_ThumbnailChanged;
                }
            }
        }

        internal CloudContentInfo CloudContent
        {
            get { return _cloudContentInfo; }
            // Runs under the player-ID lock. The ResourcePool handler is removed before it is
            // added again, so it is never attached twice.
            set
            { 
                lock(lockObjForModifiedPlayerIDs)
                {
                    if(_cloudContentInfo != null)
                    {
                        ResourcePool.GetInstance().UrlCacheFileUpdated -= ResourcePool_UrlCacheFileUpdated;

                        // The local playlist is dropped only when the update key changes and the
                        // playlist does not already carry the new key. Example: old key K1, new
                        // key K2, playlist at K1 is dropped and recreated; a playlist already at
                        // K2, as after UpdateModifyTime, is kept.
                        if (value == null || value.UpdateKey != _cloudContentInfo.UpdateKey)
                        {
                            if (_playlist != null &&
                                (value == null || _playlist.UpdatedKey != value.UpdateKey))
                            {
                                RealPlaylist = null;
                            }
                        }
                    }

                    _cloudContentInfo = value;

                    if (_cloudContentInfo != null)
                    {
                        ResourcePool.GetInstance().UrlCacheFileUpdated += ResourcePool_UrlCacheFileUpdated;

                        // With no local playlist, creation starts in the background; this call
                        // returns at once and does nothing if a task is already running.
                        if (_playlist == null)
                            _create_playlist_async();

                        ExportSettings = new ExportSettings
                        {
                            Mode = PlaylistExportMode.CloudServer,
                            Parameters = _cloudContentInfo.ServerID
                        };
                    }
                    else
                    {
                        ExportSettings = null;
                    }

                    // Local player edits are discarded so PlayerID reflects the new record.
                    _modifiedPlayerIDs = null;
                }
            }
        }

        /// <summary>
        /// Copies the local playlist's modify time, update key and player list into the cloud
        /// record. Because the keys then match, a later CloudContent assignment carrying that key
        /// keeps the playlist. Does nothing unless both objects exist, and exceptions are
        /// swallowed.
        /// </summary>
        internal void UpdateModifyTime()
        {
            try
            {
                if (RealPlaylist != null && CloudContent != null)
                {
                    CloudContent.ModifyTimeUtc = RealPlaylist.ModifyTimeUtc;
                    CloudContent.UpdateKey = RealPlaylist.UpdatedKey;
                    CloudContent.PlayerID = RealPlaylist.PlayerID.ToArray();
                }
            }
            catch { }
        }

        private void ResourcePool_UrlCacheFileUpdated(object sender, UrlCacheFileUpdatedEventArgs e)
        {
            // Raises ThumbnailChanged only when the updated cache entry is this record's thumbnail
            // URL, compared as Uri values.
            if (CloudContent.ThumbnailUrl != null && e.Url == new Uri(CloudContent.ThumbnailUrl) && ThumbnailChanged != null)
                ThumbnailChanged(this, ID);
        }

        /// <summary>
        /// Starts at most one background task at a time. The task makes up to three tries to
        /// download the config file into RootDirectory and load it as a Playlist without content,
        /// and installs the first successful load as RealPlaylist. Between tries it sleeps about
        /// one second in ten 100 ms steps and checks cancellation at each step. The token is also
        /// passed to StartNew, so a cancel before the task starts skips the work.
        /// </summary>
        private void _create_playlist_async()
        {
            if (_tskCreatePlaylist != null)
                return;

            var cts = new System.Threading.CancellationTokenSource();
            _cancelToken = cts;

            _tskCreatePlaylist = Task.Factory
                .StartNew((o) =>
                          {
                              CancellationToken cancelToken = (CancellationToken)o;
                              var targetFile = Path.Combine(RootDirectory, Playlist.STR_CONFIG_FILENAME);

                              for (int retrytimes = 0; retrytimes < 3; retrytimes++)
                              {
                                  if (CloudContentManager.GetInstance().DownloadFile(CloudContent.ServerID, ID, 
                                                                                     Playlist.STR_CONFIG_FILENAME, 
                                                                                     targetFile, 
                                                                                     cancelToken,
                                                                                     out string extra_err_msg))
                                  {
                                      var plst = new Playlist(RootDirectory);
                                      if (!plst.Load().IsFault)
                                      {
                                          RealPlaylist = plst;
                                          return;
                                      }
                                  }

                                  //沉睡一端时间之后再试
                                  for (int i = 0; i < 10; i++)
                                  {
                                      if (cancelToken.IsCancellationRequested)
                                          return;
                                      Thread.Sleep(100);
                                  }
                              }
                          }, cts.Token);
            // Runs however the task ends, including cancellation. It clears the shared token only
            // if it is still this task's, disposes the source and clears the task field so a later
            // call can start again.
            _tskCreatePlaylist.ContinueWith((prevTask) =>
                {
                    Interlocked.CompareExchange(ref _cancelToken, null, cts);
                    cts.Dispose();
                    _tskCreatePlaylist = null;
                });
        }

        /// <summary>
        /// Raises the local playlist's event again with the proxy as sender, keeping the id the
        /// playlist supplied.
        /// </summary>
        private void _playlist_ThumbnailChanged(object sender, Guid id)
        {
            if (ThumbnailChanged != null)
                ThumbnailChanged(this, id);
        }

        private void _playlist_ContentChanged(object sender, Guid id)
        {
            if (ContentChanged != null)
                ContentChanged(this, id);
        }

        private ExportSettings _exportSetting = new ExportSettings();
        private Playlist _playlist = null;
        private CloudContentInfo _cloudContentInfo = null;
        private string _rootDirectory;
        private CancellationTokenSource _cancelToken = null;
        private Task _tskCreatePlaylist = null;
        /// <summary>
        /// Upper bound on LoadContent's restart loop when no creation task is running.
        /// </summary>
        private static readonly TimeSpan s_timeoutDownloadPlaylistConfig = new TimeSpan(0, 0, 20);
        /// <summary>
        /// Null means no local player edits since the last CloudContent assignment; otherwise this
        /// set overrides the cloud list in PlayerID.
        /// </summary>
        private HashSet<Guid> _modifiedPlayerIDs = null;
        /// <summary>
        /// Guards _modifiedPlayerIDs and CloudContent replacement; AddPlayer and RemovePlayer hold
        /// it across LoadContent.
        /// </summary>
        private object lockObjForModifiedPlayerIDs = new object();
        private bool _show;

        #region IDisposable Support
        private bool disposedValue = false; 
        #endregion
    }
}
