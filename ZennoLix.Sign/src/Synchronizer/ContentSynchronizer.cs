/*
 * A single shared coordinator queues export jobs that push playlists to players over LAN, to a
 * Google or WAN server, to a cloud server, or to a USB destination. Each public Synchronize method
 * first cancels the requested players in every queued job and then tries to merge them into a job
 * for the same playlist; if none accepts, it enqueues a new job. One background thread, started by
 * StartUp, runs jobs one at a time from the head of the queue. Jobs report status through events
 * that update a per-source ProcessingState table and raise StatusChanged. Close stops the thread,
 * removes stale cache folders and saves the shared translate-data provider. Jobs are only
 * processed after StartUp.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ZennoLix.Sign.Exporter;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Manager;
using System.IO;
using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;
using System.Windows;
using System.Xml.Serialization;
using System.Threading.Tasks;

namespace ZennoLix.Sign.Synchronizer
{
    #region Event Arguments

    public class SmilExportCompleteEventArgs : EventArgs
    {
        public bool IsFault { get; set; }
    }

    public class SmilTranslateCompleteEventArgs : EventArgs
    {
        public bool IsFault { get; set; }
        public TranslateResult Result { get; set; }
        public String PlaylistName { get; set; }
        public IEnumerable<Guid> Players { get; set; }
    }

    /// <summary>
    /// Carries only the source id; listeners read the details through GetContentState.
    /// </summary>
    public class SynchronizerStatusChangedEventArgs : EventArgs
    {
        private Guid _source_id = Guid.Empty;

        public SynchronizerStatusChangedEventArgs(Guid id)
        {
            _source_id = id;
        }

        public Guid SourceID
        {
            get { return _source_id; }
        }
    }

    #endregion

    public class ContentSynchronizer
    {
        #region 變數宣告

        public delegate void SmilTranlateCompleteEventHandler(object sender, SmilTranslateCompleteEventArgs args);
        public delegate void SmilExportCompleteEventHandler(object sender, SmilExportCompleteEventArgs args);
        /// <summary>
        /// Folder name under Settings.DataDir that CachePath resolves to; each playlist has its own
        /// subfolder there.
        /// </summary>
        public static readonly string DIR_CACHE_DATA_ROOT = "Sync";

        /// <summary>
        /// Loop condition for the worker thread; Close clears it so the loop ends after the job it
        /// is running.
        /// </summary>
        private bool _bRunProcessJob;
        private Thread _thread_process_job;

        /// <summary>
        /// Lazy in its default mode builds exactly one instance on the first GetInstance call, even
        /// when threads race.
        /// </summary>
        private static Lazy<ContentSynchronizer> c_Instance = new Lazy<ContentSynchronizer>(() => { return new ContentSynchronizer(); });
        /// <summary>
        /// Built when the type is first used, so Settings must already give a DataDir by then;
        /// every job shares this provider, and StartUp and Close load and save it.
        /// </summary>
        private static ExportDataProvider _dataProvider = new ExportDataProvider(new Uri(System.IO.Path.Combine(Manager.Settings.GetInstance().DataDir, "ContentSynchronizer")));

        public event SmilTranlateCompleteEventHandler SmilTranlateCompleted;
        public event SmilExportCompleteEventHandler SmilExportCompleted;
        public event EventHandler<SynchronizerStatusChangedEventArgs> StatusChanged;
        public event EventHandler<WarningEventArgs> ProcessWarning;

        /// <summary>
        /// The running job stays at the head of the queue until it finishes, so loops over
        /// ToArray() for cancellation also reach the job in progress.
        /// </summary>
        private ConcurrentQueue<ExportBaseJob> _JobQueue = new ConcurrentQueue<ExportBaseJob>();

        /// <summary>
        /// Keyed by playlist or source id; each entry is created when a job is enqueued and updated
        /// in place by later job events.
        /// </summary>
        private ConcurrentDictionary<Guid, ProcessingState> _dicSourceStatus = new ConcurrentDictionary<Guid, ProcessingState>();
        /// <summary>
        /// Filled only from the results of finished LAN-mode jobs, and read by RetryFailExport to
        /// find players that failed or were cancelled.
        /// </summary>
        private ConcurrentDictionary<Guid, ProcessingState> _dicPlayerStatus = new ConcurrentDictionary<Guid, ProcessingState>();
        #endregion

        #region 建構式
        ContentSynchronizer()
        { }
        #endregion

        /// <summary>
        /// 取得 ContentSynchronizer 類別的單一執行個體
        /// </summary>
        /// <returns>回傳 ContentSynchronizer 類別的單一執行個體</returns>
        public static ContentSynchronizer GetInstance()
        {
            return c_Instance.Value;
        }

        /// <summary>
        /// Returns null when the provider holds no translated data for the id.
        /// </summary>
        public static TranslateResult GetTranslateResult(Guid playerID)
        {
            TranslatedData data;
            if (_dataProvider.Get(playerID, out data))
            {
                return data.Data;
            }
            return null;
        }

        /// <summary>
        /// The provider is reloaded on every call, but the worker thread is created only once,
        /// while _thread_process_job is null.
        /// </summary>
        public void StartUp()
        {
            _dataProvider.Load();
            if (_thread_process_job == null)
            {
                _bRunProcessJob = true;
                _thread_process_job = new Thread(_process_job);
                _thread_process_job.Name = "ContentSynchronizer.ProcessJob";
                _thread_process_job.IsBackground = true;
                // The caller then spins until the new thread reports IsAlive, so StartUp returns
                // only with the worker running.
                _thread_process_job.Start();
                while (!_thread_process_job.IsAlive) ;
            }
        }

        /// <summary>
        /// Order matters: clear the loop flag, cancel every queued job so a running Do can return,
        /// wait for the thread to end, and only then clean the cache and save. If StartUp never
        /// ran, only the cleanup and save take place.
        /// </summary>
        public void Close()
        {
            _bRunProcessJob = false;
            if (_thread_process_job != null)
            {
                foreach (var job in _JobQueue.ToArray())
                {
                    job.Cancel();
                    job.JobStatus = ExportJobStatus.Cancel;
                }

                while (_thread_process_job.IsAlive);
                _thread_process_job = null;
            }

            _remove_unused_cache_file();
            _dataProvider.Save();
        }

        /// <summary>
        /// 取得內容的狀態
        /// </summary>
        /// <param name="contentID">內容的識別碼</param>
        /// <param name="state">內容的狀態</param>
        /// <returns>若內容存在則回傳 true ,否則回傳 false</returns>
        public Boolean GetContentState(Guid contentID, out ProcessingState state)
        {
            // On a miss, TryGetValue leaves state null and the method returns false.
            if (_dicSourceStatus.TryGetValue(contentID, out state))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 取消指定的 Playlist ，並停止轉檔與匯出的動作
        /// </summary>
        /// <param name="playlistID">欲取消的 Playlist</param>
        public void CancelPlaylistExport(Guid playlistID)
        {
            // Runs on the thread pool and returns at once; only the first queued job whose source
            // matches the playlist is cancelled.
            Task.Factory.StartNew(() =>
            {
                foreach (var job in _JobQueue.ToArray())
                {
                    if (job.Source.ID == playlistID)
                    {
                        job.Cancel();
                        break;
                    }
                }
            });
        }

        /// <summary>
        /// 取消指定的播放器，並停止匯出的動作
        /// </summary>
        /// <param name="players">欲取消的播放器</param>
        public void CancelPlayerExport(IEnumerable<Guid> players)
        {
            _cancel_player_job(players);
        }

        private void _cancel_player_job(IEnumerable<Guid> players)
        {
            // Runs asynchronously; every queued job is asked to drop the given players.
            Task.Factory.StartNew(() =>
            {
                foreach (var job in _JobQueue.ToArray())
                {
                    job.Cancel(players);
                }
            });
        }

        /// <summary>
        /// LAN export: players reported online go into availablePlayers, and players with a status
        /// but no LanStatus or a Missing state are listed by name as offline. Ids that
        /// PlayerManager has no status for fall into neither list.
        /// </summary>
        public void Synchronize(IPlaylist plst, IEnumerable<Guid> players, Action callback_cachefile_invalid = null)
        {
            if (plst == null)
                throw new ArgumentNullException("plst");

            List<Guid> availablePlayers = new List<Guid>(); //用來存同步中的 players      
            List<string> not_available_plys = new List<string>();  //無法連線的player
            var playerManager = (ZennoLix.Sign.Manager.PlayerManager.GetInstance());
            // If PlayerManager is null both lists stay empty. With an empty players list the
            // counts are 0 == 0, so the all-offline message appears and nothing is exported.
            if (playerManager != null)
            { 
                //檢查每一台 sign是否在線上，如果在線上就將他加入availablePlayers , 如果不在線上就將它加入 not_available_plys
                foreach (var id in players)
                {                              
                    PlayerStatus2 sign_status;
                    if (playerManager.GetPlayerStatus(id, out sign_status))
                    {
                        // A null LanStatus counts as offline.
                        if (sign_status.LanStatus != null
                            && sign_status.LanStatus.OnlineState != OnlineState.Missing
                            )
                        {
                            availablePlayers.Add(id);
                        }
                        else
                        {
                            not_available_plys.Add(sign_status.Name);
                        }
                    }
                }
            }

            // 都沒有player在線上  就return
            if (not_available_plys.Count() == players.Count())
            {
                // Worked case: three players, all with Missing status, give
                // not_available_plys.Count() == 3 == players.Count(). The modal box blocks the
                // calling thread until dismissed, and no job is queued.
                System.Windows.Forms.MessageBox.Show("All the player(s) are offline and the export process won't start.");
                return;
            }
            //有些在線上 有些不在線上 就秀出message
            else if (not_available_plys.Count() > 0)
            {
                // Partly offline, for example one of three: the box names the offline player, then
                // the export continues with the online ones.
                System.Windows.Forms.MessageBox.Show("Following player(s) are offline and won't export:\r\n\r\n   "
                   + String.Join(", ", not_available_plys));
            }

            // Any exception from cancelling, merging or enqueuing is swallowed here, so the caller
            // gets no error.
            try
            {
                Boolean bMerged = false;
                foreach (var job in _JobQueue.ToArray())
                {                  
                    // A player can belong to only one pending export, so each requested player is
                    // pulled out of every queued job, and the returned ids have their LAN job
                    // state reset to None.
                    var cancelIds = job.Cancel(availablePlayers);
                    if (cancelIds.Count() > 0)
                    {
                        PlayerManager.GetInstance().LanJobReset(cancelIds, JobState.None);
                    }

                    // bMerged is reassigned for each job with the same source, so the last such
                    // job in queue order decides whether a new job is created.
                    if (job.Source.ID == plst.ID)
                    {
                        bMerged = job.Merge(ExportMode.Player, availablePlayers);
                    }
                }

                if (!bMerged)
                {
                    // The job gets the complete playlist fetched again by id, not the plst object
                    // passed in.
                    var job = new ExportToLanJob(PlaylistManager.GetInstance().GetCompletePlaylist(plst.ID), availablePlayers, _dataProvider);
                    job.JobStatusChanged += job_JobStatusChanged;
                    job.WarningPrompted += job_WarningPrompted;
                    // The source entry is recorded as pending before the job is queued, so a
                    // status query right after this call already finds it.
                    _update_processing_status(job);
                    _JobQueue.Enqueue(job);
                }
            }
            catch
            {
                // 防呆
            }          
        }
        /// <summary>
        /// WAN export: there is no online check, players cancelled from other jobs go to
        /// CancelToWan, and ConfigureToWan runs only when a new job is created, not when the
        /// players are merged into an existing one.
        /// </summary>
        public void SynchronizeToGoogleServer(IPlaylist plst, IEnumerable<Guid> exportPlayers, Action callback_cachefile_invalid = null)
        {
            if (plst == null)
                throw new ArgumentNullException("plst");

            try
            {
                Boolean bMerged = false;
                foreach (var job in _JobQueue.ToArray())
                {
                    var cancelIds = job.Cancel(exportPlayers);
                    if (cancelIds.Count() > 0)
                        PlayerManager.GetInstance().CancelToWan(cancelIds);

                    if (job.Source.ID == plst.ID)
                    {
                        bMerged = job.Merge(ExportMode.SERVER, exportPlayers);
                    }
                }

                if (!bMerged)
                {
                    var job = new ExportToWanJob(PlaylistManager.GetInstance().GetCompletePlaylist(plst.ID), exportPlayers, _dataProvider);
                    job.JobStatusChanged += job_JobStatusChanged;
                    job.WarningPrompted += job_WarningPrompted;
                    _update_processing_status(job);
                    _JobQueue.Enqueue(job);

                    PlayerManager.GetInstance().ConfigureToWan(exportPlayers);
                }
            }
            catch
            {
                // 防呆
            }
        }

        /// <summary>
        /// server must be non-null because its Uuid is read first; an empty Uuid throws
        /// ArgumentNullException naming serverID before plst is checked.
        /// </summary>
        public void SynchronizeToCloudServer(ICloudServerProperty server, IPlaylist plst, IEnumerable<Guid> exportPlayers)
        {
            if (server.Uuid == Guid.Empty)
                throw new ArgumentNullException("serverID");

            if (plst == null)
                throw new ArgumentNullException("plst");

            try
            {
                Boolean bMerged = false;
                foreach (var job in _JobQueue.ToArray())
                {
                    var cancelIds = job.Cancel(exportPlayers);
                    cancelIds.Count();

                    if (job.Source.ID == plst.ID)
                    {
                        bMerged = job.Merge(ExportMode.CloudServer, exportPlayers);
                    }
                }

                if (!bMerged)
                {
                    // Unlike the LAN and WAN paths, the job receives plst as passed rather than a
                    // freshly loaded complete playlist.
                    var job = new ExportToCloudJob(server, plst, exportPlayers, _dataProvider);
                    job.JobStatusChanged += job_JobStatusChanged;
                    job.WarningPrompted += job_WarningPrompted;
                    _update_processing_status(job);
                    _JobQueue.Enqueue(job);
                }
            }
            catch
            {
                // 防呆
            }
        }

        /// <summary>
        /// Forwards a job warning to ProcessWarning subscribers with the synchronizer as sender, so
        /// handlers can set Cancel or read Retry on the same args object.
        /// </summary>
        void job_WarningPrompted(object sender, WarningEventArgs args)
        {
            if (ProcessWarning != null)
                ProcessWarning(this, args);
        }

        /// <summary>
        /// Only senders derived from ExportBaseJob are handled; their status, progress, description
        /// and error are written to the entry for the job's source.
        /// </summary>
        void job_JobStatusChanged(object sender, JobStatusChangeEventArgs args)
        {
            var exjob = sender as ExportBaseJob;
            if (exjob != null)
            {
                _update_processing_status(exjob.Source.ID, args);
            }
        }

        /// <summary>
        /// USB export does not cancel or merge; every call enqueues a new job, and exceptions reach
        /// the caller.
        /// </summary>
        public void Synchronize(ZennoLix.Sign.Model.Playlist plst, Uri destination, string password)
        {
            var job = new ExportToUsbJob(plst, destination, password, _dataProvider);
            job.JobStatusChanged += job_JobStatusChanged;
            job.WarningPrompted += job_WarningPrompted;
            _update_processing_status(job);
            _JobQueue.Enqueue(job);
        }

        #region 重試、轉檔與匯出處理
        /// <summary>
        /// 播放器開始讀取內容(同aswd一開始的功能)
        /// </summary>
        /// <param name="plstID">Playlist名稱</param>
        /// <param name="players">播放器</param>
        private void _synchronize_playlist_to_player(Guid plstID, IEnumerable<Guid> players, Action callback_cachefile_invalid)
        {
            // Picks the export path from the playlist's stored mode. CloudServer uses Parameters
            // cast to Guid as the server id, so a non-Guid value throws InvalidCastException;
            // every other mode goes through the LAN Synchronize. An unknown playlist id does
            // nothing.
            var plst = PlaylistManager.GetInstance().GetPlaylist(plstID);
            if (plst != null)
            {
                if (plst.ExportSettings.Mode == PlaylistExportMode.CloudServer)
                {
                    var server_id = (Guid)plst.ExportSettings.Parameters;
                    var server = CloudServerManager.GetInstance().GetCloudServerProperty(server_id);
                    SynchronizeToCloudServer(server, plst, players);
                }
                else
                {
                    Synchronize(plst, players, callback_cachefile_invalid);
                }
            }
        }
        /// <summary>
        /// 同步失敗時進行重試的動作
        /// </summary>
        /// <param name="playlistID">Playlist名稱</param>
        /// <param name="callback_cachefile_invalid"></param>
        public void RetryFailExport(Guid playlistID, Action callback_cachefile_invalid)
        {
            // With the Google service both enabled and connected, every player assigned to the
            // playlist is re-exported through WAN. If none are assigned nothing happens, because
            // the LAN retry branch belongs only to the else.
            if (SAGoogleServiceManager.GetInstance().ServiceStatus.IsEnabled &&
                SAGoogleServiceManager.GetInstance().ServiceStatus.IsConnect)
            {

                var players = ZennoLix.Sign.Manager.PlayerGroupManager.GetInstance().GetAssignedPlayersByID(playlistID);
                if (players.Count() > 0)
                {
                    ProcessingState status;
                    if (this._dicSourceStatus.TryGetValue(playlistID, out status))
                    {
                        // Leftover text from the failed run is cleared before the new export
                        // starts writing into the same ProcessingState.
                        status.Progress = null;
                        status.Description = null;
                        status.ErrorMessage = null;
                    }

                    var plst = PlaylistManager.GetInstance().GetCompletePlaylist(playlistID);
                    SynchronizeToGoogleServer(plst, players, null);

                    return;
                }
            }
            else
            {
                #region 取得動作一模一樣 且 狀態一模一樣 的播放器

                var retries = new List<Guid>();

                // Selects players whose group id equals playlistID and whose last recorded LAN
                // result is cancel or export_fail; players with no recorded result are never
                // retried.
                foreach (var kvp in _dicPlayerStatus)
                {
                    Guid playerID = kvp.Key;
                    ProcessingState playerStatus = kvp.Value;

                    if (ZennoLix.Sign.Manager.PlayerGroupManager.GetInstance().GetGroupID(playerID) == playlistID)
                    {
                        if (
                            ProcessingStatus.cancel == playerStatus.Status ||
                            ProcessingStatus.export_fail == playerStatus.Status
                            )
                        {
                            retries.Add(playerID);
                        }
                    }
                }

                #endregion

                if (retries.Count > 0)
                {
                    _synchronize_playlist_to_player(playlistID, retries, callback_cachefile_invalid);
                }
            }
        }

        /// <summary>
        /// Looks up the player's group id and re-exports that one player; a player with no group,
        /// that is Guid.Empty, is ignored.
        /// </summary>
        public void RetryExport(Guid player, Action callback_cachefile_invalid)
        {
            Guid playlistID = ZennoLix.Sign.Manager.PlayerGroupManager.GetInstance().GetGroupID(player);
            if (playlistID != Guid.Empty)
            {
                var ids = new List<Guid>();
                ids.Add(player);
                _synchronize_playlist_to_player(playlistID, ids, callback_cachefile_invalid);
            }
        }

        /// <summary>
        /// Peek, run, then dequeue: the job stays visible at the head while Do runs, so cancel
        /// calls can reach it. Afterwards its results are recorded, its handlers are detached and
        /// it is disposed. The loop sleeps 100 ms when the queue is empty and 1 ms otherwise.
        /// </summary>
        private void _process_job()
        {
            while (_bRunProcessJob)
            {
                ExportBaseJob job = null;

                if (_JobQueue.TryPeek(out job))
                {
                    job.Do();
                    _process_job_result(job);
                    ExportBaseJob result;
                    // Only this thread dequeues, so the item removed here is the job just peeked
                    // and run.
                    _JobQueue.TryDequeue(out result);
                    result.JobStatusChanged -= job_JobStatusChanged;
                    result.WarningPrompted -= job_WarningPrompted;
                    result.Dispose();
                }

                if (_JobQueue.IsEmpty)
                    Thread.Sleep(100);
                else
                    Thread.Sleep(1);
            }
        }

        private void _process_job_result(ExportBaseJob job)
        {
            // Per-player results are recorded only for LAN (Player mode) jobs; Result must hold
            // Guid and JobState pairs.
            if (job.ExportMode == ExportMode.Player && job.Result != null)
            {
                foreach (var player in job.Result as IEnumerable<KeyValuePair<Guid, JobState>>)
                {
                    // Completed or None becomes export_success, Canceled becomes cancel, and any
                    // other state, for example a failure, becomes export_fail.
                    _update_player_status(player.Key, 
                        (player.Value == JobState.Completed || player.Value == JobState.None) ? ProcessingStatus.export_success :
                        (player.Value == JobState.Canceled) ? ProcessingStatus.cancel : ProcessingStatus.export_fail);
                }
            }
        }

        /// <summary>
        /// Maps a job status to a display status; any status not listed, such as a running export,
        /// becomes export_processing.
        /// </summary>
        private ProcessingStatus _get_processing_status(ExportJobStatus exportStatus)
        {
            var status = ProcessingStatus.Unknown;
            switch (exportStatus)
            {
                case ExportJobStatus.Success:
                    status = ProcessingStatus.export_success;
                    break;
                case ExportJobStatus.Fail:
                    status = ProcessingStatus.export_fail;
                    break;
                case ExportJobStatus.Cancel:
                    status = ProcessingStatus.cancel;
                    break;
                case ExportJobStatus.Cancelling:
                    status = ProcessingStatus.canceling;
                    break;
                case ExportJobStatus.Translating:
                    status = ProcessingStatus.playlist_translate;
                    break;
                case ExportJobStatus.Waiting:
                    status = ProcessingStatus.pending;
                    break;
                default:
                    status = ProcessingStatus.export_processing;
                    break;
            }

            return status;
        }

        /// <summary>
        /// 根據匯出工作的狀態來更新來源的處理狀態
        /// </summary>
        /// <param name="job">匯出工作</param>
        private void _update_processing_status(ExportBaseJob job)
        {
            var status = _get_processing_status(job.JobStatus);
            // The first call for a source creates a new entry, with ProcessTime set by the
            // constructor. Later calls change the existing object in place and refresh
            // ProcessTime, so earlier Progress and Description stay until a job event overwrites
            // them.
            _dicSourceStatus.AddOrUpdate(job.Source.ID, new ProcessingState() { Status = status, Mode = job.ExportMode }, (key, oldValue) =>
            {
                oldValue.Status = status;
                oldValue.Mode = job.ExportMode;
                oldValue.ProcessTime = DateTime.Now;
                return oldValue;
            });
            _invoke_status_changed(job.Source.ID);
        }

        private void _update_processing_status(Guid sourceID, JobStatusChangeEventArgs args)
        {
            var status = _get_processing_status(args.JobStatus);
            // The add path stores only Status and Mode. Description, progress and error are copied
            // when the entry already exists, which holds for queued jobs because every enqueue
            // path first calls the job overload above.
            _dicSourceStatus.AddOrUpdate(sourceID, new ProcessingState() { Status = status, Mode = args.ExportMode }, (key, oldValue) =>
            {
                oldValue.Status = status;
                oldValue.Mode = args.ExportMode;
                oldValue.ProcessTime = DateTime.Now;

                oldValue.Description = args.Description;
                oldValue.Progress = args.Progress;
                oldValue.ErrorMessage = args.Error;

                return oldValue;
            });
            _invoke_status_changed(sourceID);
        }

        private void _update_player_status(Guid playerid, ProcessingStatus status)
        {
            // Replaces the whole entry, so ProcessTime becomes the time of the result and Mode is
            // always Player.
            _dicPlayerStatus[playerid] = new ProcessingState() { Status = status, Mode = ExportMode.Player};
        }

        /// <summary>
        /// 呼叫 Raise a StatusChanged event
        /// </summary>
        /// <param name="sourceID">來源的識別碼</param>
        private void _invoke_status_changed(Guid sourceID)
        {
            // Raised synchronously on whichever thread changed the status (the caller's thread at
            // enqueue, or the thread that raised the job event), so UI handlers must marshal to
            // their own thread.
            if (StatusChanged != null)
            {
                StatusChanged(this, new SynchronizerStatusChangedEventArgs(sourceID));
            }
        }
        #endregion

        /// <summary>
        /// 取得使用者設定的檔案存放路徑
        /// </summary>
        private string CachePath
        {
            get { return System.IO.Path.Combine(Manager.Settings.GetInstance().DataDir, DIR_CACHE_DATA_ROOT); }
        }

        /// <summary>
        /// Returns false for null data or when any script or content source file is missing, or its
        /// last-write time differs from the one recorded at translation. With no files the result
        /// is true.
        /// </summary>
        private Boolean _check_translate_file_valid(TranslateResult data)
        {
            if (data == null)
                return false;

            foreach (var info in data.ScriptFiles.Concat(data.ContentFiles))
            {
                if (!System.IO.File.Exists(info.SourceFile))
                    return false;

                if (System.IO.File.GetLastWriteTime(info.SourceFile) != info.SourceFileLastWriteTime)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps only the subfolders of CachePath whose names match a current playlist's cache
        /// folder name and deletes the rest; files directly in CachePath are not touched. Example:
        /// a folder left by a deleted playlist matches no entry and is removed.
        /// </summary>
        private void _remove_unused_cache_file()
        {
            var plstCacheFolders = new List<string>();
            var dirCache = new System.IO.DirectoryInfo(CachePath);
            if (dirCache.Exists)
            {
                foreach (var plst in PlaylistManager.GetInstance().AllPlaylist)
                {
                    var syncpath = new System.IO.DirectoryInfo(_get_cache_path(plst).LocalPath);
                    plstCacheFolders.Add(syncpath.Name);
                }

                var folders = dirCache.GetDirectories();
                foreach (var folder in folders)
                {
                    if (!plstCacheFolders.Contains(folder.Name))
                        DirectoryIO.Delete(folder.FullName);
                }
            }
        }

        /// <summary>
        /// The cache path is CachePath combined with the playlist's own cache folder name; a null
        /// playlist throws.
        /// </summary>
        private Uri _get_cache_path(IPlaylist plst)
        {
            if (plst == null)
                throw new ArgumentNullException();

            return new Uri(System.IO.Path.Combine(CachePath, plst.GetPlaylistCacheFolderName()));
        }
    }


    /// <summary>
    /// The constructor copies the player ids into a private list, so later changes to the caller's
    /// sequence have no effect; null gives an empty list.
    /// </summary>
    public class SyncronizeCommandParams
    {
        private Guid _content = Guid.Empty;
        private List<Guid> _player = new List<Guid>();

        public SyncronizeCommandParams(Guid content, IEnumerable<Guid> players)
        {
            this.Content = content;
            this.Players = players;
        }

        public Guid Content {
            get { return _content; }
            private set { _content = value; }
        }

        public IEnumerable<Guid> Players
        {
            get { return _player; }
            private set {
                this._player.Clear();
                if (value != null)
                {
                    foreach (var p in value) {
                        this._player.Add(p);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Adds the target cloud server id to the content and player ids held by the base class.
    /// </summary>
    public class SyncronizeCloudCommandParams : SyncronizeCommandParams
    {
        public SyncronizeCloudCommandParams(Guid serverid, Guid content, IEnumerable<Guid> players)
            : base(content, players)
        {
            ServerID = serverid;
        }

        public Guid ServerID
        {
            get;
            private set;
        }
    }

    #region Class

    /// <summary>
    /// A new state starts as Unknown status and mode, stamped with the current time; the progress
    /// and text fields stay null until a job event sets them.
    /// </summary>
    public class ProcessingState {
        public ProcessingState() {
            ProcessTime = DateTime.Now;
            Status = ProcessingStatus.Unknown;
            Mode = ExportMode.Unknown;
        }

        public DateTime ProcessTime {
            get;
            set;
        }

        public ProcessingStatus Status {
            get;
            set;
        }

        public ExportMode Mode {
            get; set;
        }


        public string Progress {
            get; set;
        }


        public string Description {
            get; set;
        }


        public string ErrorMessage {
            get; set;
        }
    }

    /// <summary>
    /// Retry is always false in this base class and its internal setter discards the value, so only
    /// a derived class that overrides it can report true.
    /// </summary>
    public abstract class WarningEventArgs
        : EventArgs
    {
        public virtual bool Retry {
            get {
                return false;
            }
            internal set { }
        }

        public abstract string Message {
            get;
            protected set;
        }

        public abstract bool IsCancelable {
            get;
            protected set;
        }

        public abstract bool Cancel {
            get;
            set;
        }

        public abstract ProcessingStatus Status {
            get;
            protected set;
        }

        protected WarningEventArgs() {
        }
    }

    /// <summary>
    /// Entry held by the shared export data provider: the translation result, when it was made, and
    /// the export mode it was last used for.
    /// </summary>
    public class TranslatedData {
        public DateTime TranslateTime {
            get; set;
        }

        public TranslateResult Data {
            get; set;
        }

        public ExportMode LastExportMode {
            get; set;
        }
    }

    /// <summary>
    /// The two-argument constructor records the source file's size and last-write time when the
    /// file exists; otherwise they stay 0 and DateTime.MinValue. That recorded time is what the
    /// validity check compares against.
    /// </summary>
    [XmlRoot("TranslateResult")]
    public class TransFileInfo {
        private String _sourceFile;
        private String _transedValue;

        private long _sourceFileSize;
        private DateTime _sourceFileTime = DateTime.MinValue;

        public TransFileInfo()
        {
        }

        public TransFileInfo(String sourceFile, String transedValue)
            : this()
        {
            _sourceFile = sourceFile;
            _transedValue = transedValue;
            if (System.IO.File.Exists(_sourceFile))
            {
                var fi = new System.IO.FileInfo(_sourceFile);
                _sourceFileSize = fi.Length;
                _sourceFileTime = fi.LastWriteTime;
            }
        }

        [XmlElement("id", typeof(string))]
        public string FileID
        {
            get;
            set;
        }

        [XmlElement("etag", typeof(string))]
        public string ETag
        {
            get;
            set;
        }

        [XmlElement("source", typeof(string))]
        public String SourceFile {
            get {
                return _sourceFile;
            }
            set {
                _sourceFile = value;
            }
        }

        [XmlElement("sourcefilesize", typeof(Int64))]
        public Int64 SourceFileSize
        {
            get { return _sourceFileSize; }
            set { _sourceFileSize = value; }
        }

        [XmlElement("sourcefiletime", typeof(DateTime))]
        public DateTime SourceFileLastWriteTime
        {
            get { return _sourceFileTime; }
            set { _sourceFileTime = value; }
        }

        [XmlElement("transedvalue", typeof(string))]
        public String TransedValue
        {
            get { return _transedValue; }
            set { _transedValue = value; }
        }
    }

    /// <summary>
    /// Maps each source path to its translated entry, separately for scripts and media; the first
    /// entry added for a path is kept and later adds are ignored. Folder names default to SMIL and
    /// media.
    /// </summary>
    public class TranslateResult
    {
        #region 變數宣告
        readonly Dictionary<String, TransFileInfo> _scripts = new Dictionary<String, TransFileInfo>();
        readonly Dictionary<String, TransFileInfo> _medias = new Dictionary<String, TransFileInfo>();
        String _rootDir = "SMIL";
        String _contentDir = "media";
        #endregion

        #region 建構式
        public TranslateResult()
        {
        }
        #endregion

        #region 方法
        /// <summary>
        /// 加入轉檔前後的腳本檔的對應關係
        /// </summary>
        /// <param name="srcFilePath">轉檔前的檔案</param>
        /// <param name="transitionFileName">轉檔後的檔案</param>
        public void AddScriptFile(String srcFilePath, String transitionFileName)
        {
            if (!_scripts.ContainsKey(srcFilePath))
            {
                _scripts.Add(srcFilePath, new TransFileInfo(srcFilePath, transitionFileName));
            }
        }
        /// <summary>
        /// 加入轉檔前後的內容檔的對應關係
        /// </summary>
        /// <param name="srcFilePath">轉檔前的檔案</param>
        /// <param name="transitionFileName">轉檔後的檔案</param>
        public void AddMediaFile(String srcFilePath, String transitionFileName)
        {
            if (!_medias.ContainsKey(srcFilePath))
                _medias.Add(srcFilePath, new TransFileInfo(srcFilePath, transitionFileName));
        }
        #endregion

        #region 屬性
        /// <summary>
        /// 取得或設定所有腳本檔
        /// </summary>
        [XmlArray("script")]
        [XmlArrayItem(typeof(TransFileInfo), ElementName = "file")]
        public TransFileInfo[] ScriptFiles
        {
            get { return _scripts.Values.ToArray(); }
            set
            {
                if (value != null) {
                    // A non-null array replaces all scripts, and a repeated SourceFile throws from
                    // Dictionary.Add; a null array leaves the current entries unchanged.
                    _scripts.Clear();
                    foreach (var tfi in value) {
                        _scripts.Add(tfi.SourceFile, tfi);
                    }
                }
            }
        }

        /// <summary>
        /// 取得或設定所有內容檔
        /// </summary>
        [XmlArray("content")]
        [XmlArrayItem(typeof(TransFileInfo), ElementName = "file")]
        public TransFileInfo[] ContentFiles
        {
            get { return _medias.Values.ToArray(); }
            set
            {
                if (value != null)
                {
                    // Unlike ScriptFiles, a repeated SourceFile is skipped, so the first entry in
                    // the array is kept.
                    _medias.Clear();
                    foreach (var tfi in value) {
                        if (!_medias.ContainsKey(tfi.SourceFile)) {
                            _medias.Add(tfi.SourceFile, tfi);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 取得或設定根目錄名稱
        /// </summary>
        [XmlElement("RootDir", typeof(String))]
        public String RootDir
        {
            get { return _rootDir; }
            set { _rootDir = value; }
        }
        /// <summary>
        /// 取得或設定內容檔存放位置
        /// </summary>
        [XmlElement("ContentDir", typeof(String))]
        public String ContentDir
        {
            get { return _contentDir; }
            set { _contentDir = value; }
        }
        #endregion
    }
    #endregion
}
