/*
 * Tracks the players found on the local network by UPnP discovery, manual probing or saved lists,
 * keeps one shared LANPlayerStatus per player UUID, and runs queued jobs against those players. A
 * discovered or added player is turned into a status record by _upnpdesc_to_status, merged into
 * m_PlayerStatusMap by _add_playerstatus, and given a Locate job; the public NewJob* methods and
 * the online monitor thread queue further jobs through _newjob into the pending list. The job
 * monitor thread moves admitted jobs into the executing list, where _execute_job fills each
 * PlayerJob with Task steps and starts the job's own thread. A running PlayerJob reports back
 * through events that the manager's _update_* handlers turn into changes on the shared status and
 * LANPlayerStatusChanged notifications. Startup must run before any job can be queued, and Close
 * sets m_Finalizing, stops jobs and threads, and then saves the player lists.
 */
using NReco.VideoInfo;
using System;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Diagnostics;
using ZennoLix.Net;
using ZennoLix.Utility;
using ZennoLix.Localization;
using ZennoLix.Adapi.Smil;
using ZennoLix.Weblib;
using ZennoLix.Sign.Player;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using ZennoLix.Sign.Utility;
using System.Threading.Tasks;
using ZennoLix.Panda;

namespace ZennoLix.Sign.Manager
{
    public sealed partial class LANPlayerManager
    {
        /// <summary>
        /// Signature of the callback parameter that AddPlayerAsync accepts.
        /// </summary>
        public delegate void PlayerCountExceedWarningHandler(string warning);
        public delegate void LANPlayerStatusChangeEventHandler(object sender, LANPlayerStatusChangeEventArgs args);
        public delegate void PlayerJobStatusChangeHandler(object sender, LANPlayerJobStatusEventArgs args);
        /// <summary>
        /// Raised from _update_player_job_state when a non-Locate job's state differs from the
        /// state already stored on the player's status record.
        /// </summary>
        public event PlayerJobStatusChangeHandler PlayerJobStatusChanged;
        /// <summary>
        /// Raised through OnPlayerStatusChanged for every add, update and removal the manager makes
        /// on a player's status.
        /// </summary>
        public event LANPlayerStatusChangeEventHandler LANPlayerStatusChanged;
        /// <summary>
        /// Close sets this event to null, dropping every subscriber before shutdown continues.
        /// </summary>
        public event EventHandler<EventArgs> StatusChanged;

        /// <summary>
        /// Handlers run synchronously on whichever thread made the change: the discovery callback,
        /// a monitor thread, a job's executing thread or a caller of a public method, so a UI
        /// subscriber has to marshal to its own thread.
        /// </summary>
        private void OnPlayerStatusChanged(Guid playerID, PlayerChangeMode mode, LANPlayerStatus status)
        {
            if (LANPlayerStatusChanged != null)
            {
                LANPlayerStatusChanged(this, new LANPlayerStatusChangeEventArgs(playerID, mode, status));
            }
        }

        /// <summary>
        /// Save target for every known player; set by SetPlaylistPlayerInfoToFile and written by
        /// _save during Close. While it is null, _save writes neither file.
        /// </summary>
        private FileInfo m_playerInfoInPlaylist = null;
        /// <summary>
        /// Save target for the manually added players held in m_ManualAddPlayerStatusMap; _save
        /// writes it only when m_playerInfoInPlaylist is also set.
        /// </summary>
        private FileInfo m_playerInfoManualAdd = null;
        /// <summary>
        /// Taken only by RefreshPlayer around its bulk removal; the other readers and writers of
        /// m_PlayerStatusMap rely on the concurrent dictionary alone.
        /// </summary>
        private ReaderWriterLock m_StatusMapReadWriteLock = new ReaderWriterLock();
        /// <summary>
        /// Guards m_PendingJobQueue; every acquisition uses a 10 second timeout, and a timeout
        /// surfaces as ApplicationException, which the callers catch.
        /// </summary>
        private ReaderWriterLock m_PendingJobReadWriteLock = new ReaderWriterLock();
        /// <summary>
        /// Guards m_ExecutingJobQueue. _job_monitor takes it while already holding the pending
        /// lock, so code that needs both must take pending first, then executing.
        /// </summary>
        private ReaderWriterLock m_ExecutingJobReadWriteLock = new ReaderWriterLock();
        /// <summary>
        /// Player UUID to shared status object. Jobs and event handlers look players up here and
        /// quietly do nothing when the UUID is gone, which is how RemovePlayer stops late job
        /// events from reviving a player.
        /// </summary>
        private ConcurrentDictionary<Guid, LANPlayerStatus> m_PlayerStatusMap = new ConcurrentDictionary<Guid, LANPlayerStatus>();
        /// <summary>
        /// Manually added players keyed by the UUID string, each stamped with the time it was
        /// added; trimmed to a maximum on load and written to m_playerInfoManualAdd by _save.
        /// </summary>
        private ConcurrentDictionary<string, PlayerHistoryItem> m_ManualAddPlayerStatusMap = new ConcurrentDictionary<string, PlayerHistoryItem>();
        /// <summary>
        /// Jobs created by _newjob that have not started; _job_monitor starts at most one of them
        /// per pass and drops the canceled ones.
        /// </summary>
        private List<PlayerJob> m_PendingJobQueue = new List<PlayerJob>();
        /// <summary>
        /// Jobs whose thread has been started; _job_monitor removes them once they reach Canceled,
        /// Completed or Failed, or all of them during shutdown.
        /// </summary>
        private List<PlayerJob> m_ExecutingJobQueue = new List<PlayerJob>();
        private Thread m_OnlineMonitorThread = null;
        private Thread m_JobMonitorThread = null;
        /// <summary>
        /// Set by Startup once both monitor threads run; nearly every entry point and job handler
        /// returns early while it is false.
        /// </summary>
        private bool m_Startup = false;
        /// <summary>
        /// Set by Close; blocks new jobs and status handlers, and is the exit signal polled by both
        /// monitor threads and the reboot retry tasks.
        /// </summary>
        private bool m_Finalizing = false;
        /// <summary>
        /// Bit mask of accepted device types; a player passes when all bits of its Type are inside
        /// the mask. It gates _add_playerstatus and which players the online monitor relocates.
        /// </summary>
        private ZennoLix.Panda.DeviceType m_PlayerModelFilter = ZennoLix.Panda.DeviceType.Unknown;
        /// <summary>
        /// Countdown value seeded by NewJobReboot(retry: true); _reboot_player_by_job_state
        /// decrements it per failed reboot, which yields at most four retries after the first
        /// attempt.
        /// </summary>
        private const int RebootRetryTimes = 5;
        /// <summary>
        /// Seconds used as the pause before a reboot retry, the relocate interval for Missing
        /// players, the minimum reboot wait window and the login poll interval during an upgrade.
        /// </summary>
        private const int RebootRetryWaitTime = 30;
        /// <summary>
        /// Extra files per hardware family that exports merge into the upload set. _execute_job
        /// indexes the T410_RK3188_NoX264 entry directly, so that entry must be registered through
        /// AddPlayerSyncingContent before exporting to that family or to S900_AM8726m1U players
        /// whose renderer changes.
        /// </summary>
        private Dictionary<ZennoLix.Panda.DeviceHardwareFamily, Dictionary<string, Device.DeviceFile>> m_PlayerSyncingContent = new Dictionary<ZennoLix.Panda.DeviceHardwareFamily, Dictionary<string, Device.DeviceFile>>();
        /// <summary>
        /// Player UUID to remaining reboot attempts; an entry exists only while a retrying reboot
        /// chain is active.
        /// </summary>
        private ConcurrentDictionary<Guid, int> _playerRebootRetryCountDown = new ConcurrentDictionary<Guid, int>();
        /// <summary>
        /// Created and started in Startup; detaches and stops in Close.
        /// </summary>
        private UpnpDiscoverManager _upnpDiscoverManager = null;

        #region  constructor
        /// <summary>
        /// Single shared manager instance, created lazily by GetInstance.
        /// </summary>
        private static LANPlayerManager c_Instance = null;
        /// <summary>
        /// Shared across the process and disposed once in Close.
        /// </summary>
        private static RecycleBin c_RecycledBin = new RecycleBin();
        private LANPlayerManager()
        {
        }
        /// <summary>
        /// Creates the instance on the first call without any locking; later calls return that same
        /// object.
        /// </summary>
        public static LANPlayerManager GetInstance()
        {
            if (c_Instance == null)
            {
                c_Instance = new LANPlayerManager();
            }
            return c_Instance;
        }
        #endregion

        #region public function

        /// <summary>
        /// Reads the app start setting straight from an Adapi20 console at host:port, without
        /// touching the status map or the job queues. Any failure along the way (no driver, no UPnP
        /// description, a UDN without the UUID: prefix, a failed login, a non-Adapi20 driver, or
        /// the read itself) yields null.
        /// </summary>
        public ZennoLix.Adapi20.Console.JsonAppModeSetting GetAppStart(string host, int port, string password = null)
        {
            Device.IDeviceDriver console = ZennoLix.Adapi20.Console.Adapter.Create(host, port);
            if (console == null)
            {                
                return null;
            }
            SAUpnpDeviceDescription upnpDeviceDescription = null;
            // Three attempts at fetching the description, each followed by a 200 ms pause on
            // failure, so a device that never answers costs the parse time plus 600 ms.
            for (int tryIndex = 0; tryIndex <= 2; tryIndex++)
            {             
                if ((upnpDeviceDescription = UpnpDeviceParser.Parse(console.UpnpDescriptionUri())) != null)
                {
                    break;
                }
                Thread.Sleep(200);
            }
            // The UDN must carry the case-insensitive UUID: prefix, the same shape
            // _upnpdesc_to_status needs to derive a player UUID.
            if (upnpDeviceDescription == null || !upnpDeviceDescription.Device.UDN.StartsWith("UUID:", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            int lockoutTimeout = 0;
            // The lockout time returned by the login is not used here; any result other than Ok
            // ends the call with null.
            if (console.Login(password, out lockoutTimeout) != Device.ReturnCode.Ok)
            {                
                return null;
            }
            // Only the Adapi20 adapter exposes GetAppStart, so a driver of any other type yields
            // null.
            Adapi20.Console.Adapter dev20 = console as Adapi20.Console.Adapter;
            if (dev20 == null)
            {
                return null;
            }
            Adapi20.Console.JsonAppModeSetting appsetting = null;
            if (!dev20.GetAppStart(out appsetting))
            {
                return null;
            }
            return appsetting;
        }
        /// <summary>
        /// Remembers the file for _save and loads its players at once; ignored once Close has
        /// begun. Loaded players go through the model filter, so SetModelFilter should be called
        /// first.
        /// </summary>
        public void SetPlaylistPlayerInfoToFile(string path)
        {
            if (m_Finalizing)
            {
                return;
            }
            m_playerInfoInPlaylist = new FileInfo(path);
            // Players found in the file are merged into m_PlayerStatusMap and each raises an
            // Update notification; a missing file or a read error leaves the map unchanged.
            _loadPlayerInfoInPlaylist(ref m_playerInfoInPlaylist);
        }
        /// <summary>
        /// Same as SetPlaylistPlayerInfoToFile for the manual-add list, which additionally fills
        /// m_ManualAddPlayerStatusMap and trims it to the allowed player count.
        /// </summary>
        public void SetManualAddPlayerInfoToFile(string path)
        {
            if (m_Finalizing)
            {
                return;
            }
            m_playerInfoManualAdd = new FileInfo(path);
            _loadManualAddPlayerInfo(ref m_playerInfoManualAdd);
        }

        /// <summary>
        /// Registers a device profile on LANPlayerStatus; the manager keeps no copy of it.
        /// </summary>
        public void AddPlayerProfile(ZennoLix.Panda.DeviceType type, Guid uuid, int prefixByteCount
            , List<string> models, Device.DeviceVersion requiredExport, Device.DeviceVersion requiredConfigure)
        {
            LANPlayerStatus.AddPlayerProfile(type, uuid, prefixByteCount, models, requiredExport, requiredConfigure);
        }
        /// <summary>
        /// Stores the extra files an export merges in for a hardware family. A first registration
        /// keeps the caller's dictionary itself, so later edits by the caller show through, while a
        /// replacement stores a copy.
        /// </summary>
        public void AddPlayerSyncingContent(ZennoLix.Panda.DeviceHardwareFamily family,Dictionary<string, Device.DeviceFile> files)
        {
            if (m_PlayerSyncingContent.ContainsKey(family))
            {
                m_PlayerSyncingContent[family] = new Dictionary<string, Device.DeviceFile>(files);
            }
            else
            {
                m_PlayerSyncingContent.Add(family, files);
            }
        }
        /// <summary>
        /// Starts the online and job monitor threads at lowest priority, waits for each to be
        /// alive, marks the manager started and then starts UPnP auto-detection.
        /// </summary>
        public void Startup()
        {
            m_OnlineMonitorThread = new Thread(new ThreadStart(_online_monitor));
            m_OnlineMonitorThread.Name = "PlayerManager: OnlineMonitor";
            m_OnlineMonitorThread.Priority = ThreadPriority.Lowest;
            m_OnlineMonitorThread.Start();
            while (!m_OnlineMonitorThread.IsAlive) ;
            m_JobMonitorThread = new Thread(new ThreadStart(_job_monitor));
            m_JobMonitorThread.Name = "PlayerManager: JobMonitor";
            m_JobMonitorThread.Priority = ThreadPriority.Lowest;
            m_JobMonitorThread.Start();
            while (!m_JobMonitorThread.IsAlive) ;
            // Set before discovery starts, because the discovery handler drops every device found
            // while m_Startup is false.
            m_Startup = true;
            _upnpDiscoverManager = new ZennoLix.Net.UpnpDiscoverManager();
            _upnpDiscoverManager.IsAutoDetect = true;
            _upnpDiscoverManager.UpnpDiscoverDeviceFound += _upnpDiscoverManager_UpnpDiscoverDeviceFound;
            _upnpDiscoverManager.StartAutoDetect();
        }

        /// <summary>
        /// Discovery callback: converts the description, merges it into the status map under the
        /// model filter, and queues a Locate for the player; _newjob refuses the Locate when one is
        /// already pending or executing for that player.
        /// </summary>
        private void _upnpDiscoverManager_UpnpDiscoverDeviceFound(object sender, SAUpnpDeviceDescription desc)
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }
            if (desc != null)
            {
                LANPlayerStatus addStatus = _upnpdesc_to_status(desc);
                if (addStatus != null)
                {
                    if (_add_playerstatus(addStatus))
                    {
                        _newjob(JobType.Locate, addStatus.Uuid, null);
                    }
                }
            }
        }

        /// <summary>
        /// Snapshot list of the shared status objects; the list is new on every read, but the
        /// objects inside are the live ones that job handlers keep changing.
        /// </summary>
        public ReadOnlyCollection<LANPlayerStatus> PlayerStatus
        {
            get { return m_PlayerStatusMap.Select(x=>x.Value).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// Per-user temp directory that receives device screenshots; _get_new_screenshot_filepath
        /// creates it on demand.
        /// </summary>
        private string ScreenshotDirectory
        {
            get { return Path.Combine(Path.GetTempPath(), "singScreenshot"); }
        }

        /// <summary>
        /// Drops every player that belongs to no group, then starts a fresh discovery whose found
        /// devices come back through the discovery handler. The nested Task class shadows the
        /// library type, which is why System.Threading.Tasks.Task is written out in full throughout
        /// this class.
        /// </summary>
        public System.Threading.Tasks.Task RefreshPlayer()
        {
            try
            {
                // A lock timeout throws ApplicationException; the catch below swallows it, so the
                // removal is skipped but the detection still runs.
                m_StatusMapReadWriteLock.AcquireReaderLock(10000);
                try
                {
                    var groupManager = PlayerGroupManager.GetInstance();
                    // GetGroupID returns Guid.Empty for a player outside every group; the keys are
                    // gathered first so the dictionary is not changed while the query runs.
                    var removeList = (from pair in m_PlayerStatusMap
                                      //1. remove all players out of group, when refreshing players
                                      where groupManager.GetGroupID(pair.Key) == Guid.Empty
                                      select pair.Key).ToList();

                    // Upgrading lets the removals happen without giving up the reader lock held by
                    // this thread.
                    var ck = m_StatusMapReadWriteLock.UpgradeToWriterLock(10000);
                    try
                    {
                        foreach (var id in removeList)
                        {
                            LANPlayerStatus removeStatus = null;
                            m_PlayerStatusMap.TryRemove(id, out removeStatus);
                        }
                    }
                    finally
                    {
                        // Restores the reader lock so the outer ReleaseReaderLock stays balanced.
                        m_StatusMapReadWriteLock.DowngradeFromWriterLock(ref ck);
                    }
                }
                finally
                {
                    m_StatusMapReadWriteLock.ReleaseReaderLock();
                }
            }
            catch (Exception)
            {
            }

            //2. detect and bind player status
            return _upnpDiscoverManager.Detect();
        }

        /// <summary>
        /// Queues a SetWAN job; as with every NewJob* method, false means the manager is not
        /// running, the player is unknown, Missing or InvalidPassword, or a job of the same type is
        /// already queued or running for it.
        /// </summary>
        public bool NewJobConfigureWanMode(Guid playerID)
        {
            return _newjob(JobType.SetWAN, playerID, null);
        }

        /// <summary>
        /// The appStart text becomes the job argument that the SetCloud task passes to the device.
        /// </summary>
        public bool NewJobConfigureCloudMode(Guid playerID, string appStart)
        {
            return _newjob(JobType.SetCloud, playerID, appStart);
        }

        /// <summary>
        /// Keys are local file paths and values the device targets; _execute_job copies the
        /// dictionary before merging family content into it.
        /// </summary>
        public bool NewJobExport(Guid playerID, Dictionary<string, Device.DeviceFile> files)
        {
            return _newjob(JobType.Export, playerID, files);
        }
        /// <summary>
        /// Resets only what the status record shows (job state, progress, message) and notifies;
        /// queued or running jobs are not touched, and unknown IDs are skipped.
        /// </summary>
        public void JobReset(IEnumerable<Guid> playerIDs,JobState state = JobState.None, string jobMessage = null)
        {
            foreach (var playerID in playerIDs)
            {
                LANPlayerStatus status;
                if (m_PlayerStatusMap.TryGetValue(playerID, out status))
                {
                    status.JobState = state;
                    status.JobProgress = 0;
                    status.JobStateMessage = jobMessage;
                    OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, status);
                }
            }          
        }
        /// <summary>
        /// Queues a Configure job and, when the settings include the model's password property,
        /// also stores that password on the status through SetPlayerPassword, which marks the
        /// player Validating and queues a Locate.
        /// </summary>
        public bool NewJobConfigure(Guid playerID, Dictionary<string, string> settings)
        {
            bool res = _newjob(JobType.Configure, playerID, settings);
            LANPlayerStatus status;
            if (res && m_PlayerStatusMap.TryGetValue(playerID, out status))
            {
                // The property entity maps PropertyType values to the model-specific setting names
                // used as keys in settings.
                var prop = PlayerPropertyUtility.CreateEntity(playerID, status.Type);
                string pwdProp = prop.PropertyName(PropertyType.Password);
                string psd;
                if (settings.TryGetValue(pwdProp, out psd))
                {
                    SetPlayerPassword(playerID, psd);
                }
            }

            return res;
        }

        /// <summary>
        /// The firmware path is checked with File.Exists only when the Upgrade task runs, not here.
        /// </summary>
        public bool NewJobUpgrade(Guid playerID, string firmware)
        {
            return _newjob(JobType.Upgrade, playerID, firmware);
        }
        /// <summary>
        /// With retry set, the countdown for this player is (re)set to RebootRetryTimes;
        /// _reboot_player_by_job_state then requeues failed reboots until the countdown runs out.
        /// </summary>
        public bool NewJobReboot(Guid playerID, bool retry = false)
        {
            if (retry)
            {
                _playerRebootRetryCountDown.AddOrUpdate(playerID, RebootRetryTimes, (key, oldValue) => { return RebootRetryTimes; });
            }
            return _newjob(JobType.Reboot, playerID, null);
        }

        /// <summary>
        /// args supplies the four output paths and the logger that the CollectDebugInfo tasks write
        /// to.
        /// </summary>
        public bool NewJobCollectDebugInfo(Guid playerID, CollectDebugInfoArgs args)
        {
            return _newjob(JobType.CollectDebugInfo, playerID, args);
        }

        /// <summary>
        /// The target path is generated now, so the screenshot directory exists before the job runs
        /// and each request gets a distinct file name.
        /// </summary>
        public bool NewJobTakeDeviceScreenshot(Guid playerID)
        {
            string filepath = _get_new_screenshot_filepath(playerID);

            return _newjob(JobType.GetDeviceScreenshot, playerID, filepath);
        }

        /// <summary>
        /// Pending jobs are Cancel()ed, which marks them Canceled at once for _job_monitor to drop;
        /// executing jobs are Abort()ed, which waits up to 5 seconds per job before forcing the
        /// thread down. Locate jobs are left running in both lists.
        /// </summary>
        public void CancelJob(IEnumerable<Guid> canceledPlayerIDs)
        {
            List<PlayerJob> pending_copy = this._get_pendingjob_thread_safe();
            // A null copy means the lock timed out, and that list is then skipped.
            if (pending_copy != null)
            {
                var jobsAreGoingToCancel = pending_copy
                    .Where(x => canceledPlayerIDs.Contains(x.PlayerUuid) && x.Type != JobType.Locate);
                foreach (var job in jobsAreGoingToCancel)
                {
                    job.Cancel();
                }
            }
            List<PlayerJob> execute_copy = this._get_executingjob_thread_safe();
            if (execute_copy != null)
            {
                var jobsAreGoingToCancel = execute_copy
                        .Where(x => canceledPlayerIDs.Contains(x.PlayerUuid) && x.Type != JobType.Locate);
                foreach (var job in jobsAreGoingToCancel)
                {
                    job.Abort();
                }
            }
        }

        /// <summary>
        /// Single-player form of CancelJob with the same Cancel/Abort split and the same exemption
        /// for Locate jobs.
        /// </summary>
        public void CancelJob(Guid playerID)
        {

            List<PlayerJob> pending_copy = this._get_pendingjob_thread_safe();
            if (pending_copy != null)
            {
                foreach (PlayerJob job in pending_copy)
                {
                    if (job.PlayerUuid == playerID && job.Type != JobType.Locate)
                    {
                        job.Cancel();
                    }
                }
            }
            List<PlayerJob> execute_copy = this._get_executingjob_thread_safe();
            if (execute_copy != null)
            {
                foreach (PlayerJob job in execute_copy)
                {
                    if (job.PlayerUuid == playerID && job.Type != JobType.Locate)
                    {
                        job.Abort();
                    }
                }
            }
        }

        /// <summary>
        /// Adds a bare status with only the UUID, forced past the model filter; if the player
        /// already exists its record is kept unchanged. A Locate is then queued, and the result is
        /// true only when both steps succeed.
        /// </summary>
        public bool AddPlayer(Guid id)
        {
            if (!m_Startup || m_Finalizing)
            {
                return false;
            }
            LANPlayerStatus newStatus = new LANPlayerStatus(id);
            return (_add_playerstatus(newStatus, true) && _newjob(JobType.Locate, id, null));
        }

        /// <summary>
        /// Probes host on every port/path pair in parallel and adds the player from the first
        /// description that parses. The given port is tried first unless it is 8080 or 80: port
        /// 9000 gives ports [9000, 8080, 80] and nine probes, while port 80 gives [8080, 80] and
        /// six probes.
        /// </summary>
        public System.Threading.Tasks.Task<LANPlayerManualAddResult> AddPlayerAsync(string host, int port, PlayerCountExceedWarningHandler playerExceedHandler)
        {
            var ports = new List<int>() { 8080, 80 };
            var paths = new string[] { "/upnphost/desc.xml", "/xmpdesc.xml", "/nmpdesc.xml" };
            if (!ports.Contains(port))
            {
                ports.Insert(0, port);
            }

            return System.Threading.Tasks.Task.Factory.StartNew(new Func<LANPlayerManualAddResult>(() =>
            {
                // Completed by the first probe that yields a description; TrySetResult makes later
                // successes no-ops.
                TaskCompletionSource<SAUpnpDeviceDescription> tcs = new TaskCompletionSource<SAUpnpDeviceDescription>();
                System.Threading.Tasks.Task tryTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    List<System.Threading.Tasks.Task> tasks = new List<System.Threading.Tasks.Task>();
                    foreach (var path in paths)
                    {
                        foreach (var p in ports)
                        {
                            // Each probe parses one URI, and its continuation forwards a non-null
                            // result to tcs; a null result simply leaves tcs alone.
                            tasks.Add(System.Threading.Tasks.Task.Factory.StartNew(new Func<SAUpnpDeviceDescription>(() =>
                            {
                                string uri = "http://" + host + ":" + p.ToString(System.Globalization.CultureInfo.InvariantCulture) + path;
                                return UpnpDeviceParser.Parse(new Uri(uri));
                            })).ContinueWith((Task<SAUpnpDeviceDescription> prevTask) =>
                            {

                                if (prevTask.IsCompleted && prevTask.Result != null)
                                {
                                    tcs.TrySetResult(prevTask.Result);
                                }
                            }));
                        }
                    }
                    // tryTask ends only after every probe and continuation has finished, which is
                    // how the outer wait learns that no probe succeeded.
                    System.Threading.Tasks.Task.WaitAll(tasks.ToArray());
                });

                System.Threading.Tasks.Task[] checkTasks = { tcs.Task, tryTask };
                // Returns on the first success through tcs, or once every probe has finished
                // through tryTask, whichever comes first.
                System.Threading.Tasks.Task.WaitAny(checkTasks);

                // tryTask finished with no description found: tcs is canceled and a localized
                // failure naming the host is returned.
                if (!tcs.Task.IsCompleted)
                {
                    tcs.TrySetCanceled();
                    return LANPlayerManualAddResult.CreateErrorResult(string.Format(LangManager.GetInstance().Text("Text.Warning.PlayerAddFail", true), host));
                }

                if (tcs.Task.Result == null)
                {
                    return LANPlayerManualAddResult.CreateErrorResult(string.Format(LangManager.GetInstance().Text("Text.Warning.PlayerAddFail", true), host));
                }

                // A null status here means the UDN lacks the UUID: prefix or does not parse as a
                // GUID.
                LANPlayerStatus addStatus = this._upnpdesc_to_status(tcs.Task.Result);
                if (addStatus != null)
                {
                    // Not forced, so a model outside the filter is rejected and reported as
                    // unsupported.
                    if (this._add_playerstatus(addStatus))
                    {
                        // Recorded with the current time, which later drives the oldest-first
                        // trimming in _loadManualAddPlayerInfo; adding the same player again
                        // overwrites its entry.
                        this.m_ManualAddPlayerStatusMap[addStatus.Uuid.ToString()] = new PlayerHistoryItem(
                            addStatus.Uuid, addStatus.Host, addStatus.Port, addStatus.Name, addStatus.Model, DateTime.Now);
                        this._newjob(JobType.Locate, addStatus.Uuid, null);
                        return LANPlayerManualAddResult.CreateSuccessResult(addStatus);
                    }
                    return LANPlayerManualAddResult.CreateErrorResult("The player model(" + addStatus.Model + ") is not supported");
                }
                return LANPlayerManualAddResult.CreateErrorResult("The description file of player[ip=" + host + "] is wrong");

            }));
        }

        /// <summary>
        /// Removes the status first and cancels the player's jobs second, so events those jobs
        /// still raise find no status and are ignored; a Remove notification follows. False when
        /// not running or when the player is unknown.
        /// </summary>
        public bool RemovePlayer(Guid playerID)
        {
            if (!m_Startup || m_Finalizing)
            {
                return false;
            }

            bool res = false;
            LANPlayerStatus removeStatus;
            if (m_PlayerStatusMap.TryRemove(playerID, out removeStatus))
            {
                res = true;
                CancelJob(playerID);
                OnPlayerStatusChanged(playerID, PlayerChangeMode.Remove, removeStatus);
            }
            return res;
        }

        /// <summary>
        /// Stores the password, marks the player Validating and queues the job chosen by mode:
        /// Locate for None, Upgrade with parameter as the firmware path, and for Export an Export
        /// job when parameter is a file dictionary or a Locate when it is null. An Export parameter
        /// of any other type queues nothing and still returns true.
        /// </summary>
        public bool SetPlayerPassword(Guid playerID, string password, PlayerActionMode mode = PlayerActionMode.None, object parameter = null)
        {
            if (!m_Startup || m_Finalizing)
            {
                return false;
            }

            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(playerID, out status))
            {
                return false;
            }
            // PlayerJob copies the password in its constructor, so only jobs created after this
            // line use the new value.
            status.Password = password;
            status.OnlineState = OnlineState.Validating;

            if (mode == PlayerActionMode.None)
            {
                if (!_newjob(JobType.Locate, playerID, null))
                {
                    return false;
                }
            }
            else if (mode == PlayerActionMode.Upgrade)
            {
                if (!_newjob(JobType.Upgrade, playerID, parameter))
                {
                    return false;
                }
            }
            else if (mode == PlayerActionMode.Export)
            {
                if (parameter == null)
                {
                    if (!_newjob(JobType.Locate, playerID, null))
                    {
                        return false;
                    }
                }
                else
                {
                    if (parameter is Dictionary<string, Device.DeviceFile> && !_newjob(JobType.Export, playerID, parameter))
                    {
                        return false;
                    }
                }
            }
            // Reached only when the chosen job was queued or none was needed; a refused job
            // returns false with the password and Validating state already set.
            OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, status);
            return true;
        }
        /// <summary>
        /// Affects later adds and the online monitor's relocation; players already in the map stay.
        /// </summary>
        public void SetModelFilter(ZennoLix.Panda.DeviceType filter)
        {
            m_PlayerModelFilter = filter;
        }
        /// <summary>
        /// Shutdown order: set m_Finalizing so no new jobs or status changes are accepted, abort
        /// pending then executing jobs, stop discovery, wait for both monitor threads, dispose the
        /// shared recycle bin and save. Calling it twice, or before Startup, does nothing.
        /// </summary>
        public void Close()
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }

            m_Finalizing = true;
            this.StatusChanged = null;
            // Pending jobs have no thread yet, so Abort only sets their abort flag and returns at
            // once.
            List<PlayerJob> pending_copy = this._get_pendingjob_thread_safe();
            if (pending_copy != null)
            {
                foreach (PlayerJob job in pending_copy)
                {
                    job.Abort();
                }
            }
            // Each executing job's Abort waits up to 5 seconds for its thread before forcing it
            // down, so this loop can take 5 seconds per running job.
            List<PlayerJob> exe_copy = this._get_executingjob_thread_safe();
            if (exe_copy != null)
            {
                foreach (PlayerJob job in exe_copy)
                {
                    job.Abort();
                }
            }
            _upnpDiscoverManager.Stop();
            _upnpDiscoverManager.UpnpDiscoverDeviceFound -= _upnpDiscoverManager_UpnpDiscoverDeviceFound;
            DateTime exitTime = DateTime.Now;
            // Both monitors poll m_Finalizing and normally exit within about 200 ms; after 5
            // seconds any survivor is aborted, and the loop keeps polling every 50 ms until both
            // are dead.
            while (m_OnlineMonitorThread.IsAlive || m_JobMonitorThread.IsAlive)
            {
                if ((DateTime.Now - exitTime) > new TimeSpan(0, 0, 5))
                {
                    if (m_OnlineMonitorThread.IsAlive)
                    {
                        m_OnlineMonitorThread.Abort();
                    }
                    if (m_JobMonitorThread.IsAlive)
                    {
                        m_JobMonitorThread.Abort();
                    }
                }
                Thread.Sleep(50);
            }
            c_RecycledBin.Dispose();
            // Saved last so the files reflect the map after all jobs have stopped changing it.
            _save();
        }

        /// <summary>
        /// Queues a Configure job that sets the care-service flag, then blocks the caller, polling
        /// the player's reported property every 500 ms for up to 15 minutes until it matches
        /// enable. False when the job is refused or the value never matches in time.
        /// </summary>
        internal bool EnableZennoLixCareService(Guid playerID, bool enable)
        {
            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(playerID, out status))
            {
                return false;
            }

            var prop = PlayerPropertyUtility.CreateEntity(playerID, status.Type);
            // bool.ToString gives True/False, so the value is lower-cased to true/false before it
            // is stored.
            prop.AddOrUpdate(PropertyType.ZennoLixCareService_Enable, enable.ToString().ToLower());
            // Rekeys every stored setting from PropertyType to the model-specific name that
            // Configure expects.
            var settings = prop.Settings.ToDictionary(s => prop.PropertyName(s.Key), s => s.Value);
            if (!_newjob(JobType.Configure, playerID, settings))
            {
                return false;
            }

            DateTime eTime = DateTime.Now;
            // 15 minutes at 500 ms per poll is about 1800 checks while the caller's thread is
            // held.
            while (DateTime.Now - eTime <= new TimeSpan(0, 15, 0))
            {
                LANPlayerStatus st;
                if (m_PlayerStatusMap.TryGetValue(playerID, out st))
                {
                    string ss = string.Empty;
                    if (st.TryGetPropertyValue(PropertyType.ZennoLixCareService_Enable, out ss)
                        && !string.IsNullOrEmpty(ss) && Convert.ToBoolean(ss) == enable)
                    {
                        return true;
                    }
                }
                Thread.Sleep(500);
            }
            return false;
        }
        #endregion

        #region private function
        /// <summary>
        /// Returns a shallow copy of the pending list so callers can iterate without holding the
        /// lock; the jobs themselves are shared. Null when the lock could not be had within 10
        /// seconds, so callers must check.
        /// </summary>
        private List<PlayerJob> _get_pendingjob_thread_safe()
        {
            List<PlayerJob> tmp_copy = null;
            //get a copy of joblist
            try
            {
                m_PendingJobReadWriteLock.AcquireReaderLock(10000);
                try
                {
                    tmp_copy = new List<PlayerJob>(m_PendingJobQueue);
                }
                finally
                {
                    m_PendingJobReadWriteLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException) //timeout
            {
            }
            return tmp_copy;
        }

        /// <summary>
        /// Executing-list counterpart of _get_pendingjob_thread_safe, with the same copy semantics
        /// and the same null on timeout.
        /// </summary>
        private List<PlayerJob> _get_executingjob_thread_safe()
        {
            List<PlayerJob> tmp_copy = null;
            //get a copy of joblist
            try
            {
                m_ExecutingJobReadWriteLock.AcquireReaderLock(10000);
                try
                {
                    tmp_copy = new List<PlayerJob>(m_ExecutingJobQueue);
                }
                finally
                {
                    m_ExecutingJobReadWriteLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException) //timeout
            {
            }
            return tmp_copy;
        }
        /// <summary>
        /// Creates and queues one job. Refused when the manager is not running, the player is
        /// unknown, a non-Locate job targets a Missing or InvalidPassword player, the same job type
        /// is already queued or running for the player, or the pending lock times out.
        /// </summary>
        private bool _newjob(JobType jobType, Guid playerID, object argument)
        {
            if (!m_Startup || m_Finalizing)
            {
                return false;
            }
            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(playerID, out status))
            {
                return false;
            }
            if (jobType != JobType.Locate)
            {
                // Locate stays allowed in these states, because it is the job that can bring such
                // a player back to Online.
                if (status.OnlineState == OnlineState.Missing || status.OnlineState == OnlineState.InvalidPassword)
                {
                    return false;
                }
            }
            if (!_permission_add_job(jobType, playerID))
            {
                return false;
            }
            // The job snapshots type, API, family, firmware, address and password now; later
            // status changes do not reach it.
            PlayerJob newjob = new PlayerJob(jobType, status.Uuid, status.Type, status.Api, status.Family, status.FirmwareVersion, status.Host, status.Port, status.Password, argument);
            // Wires every job event to the manager's handlers; _job_monitor removes the same set
            // when it drops the job.
            newjob.UpdatePlayerOnlineStateEvent += _update_player_online_state;
            newjob.UpdatePlayerJobStateEvent += _update_player_job_state;
            newjob.UpdatePlayerJobProgressEvent += _update_player_job_progress;
            newjob.UpdatePlayerJobLogEvent += _update_player_job_log;
            newjob.PlayerSettingUpdated += newjob_PlayerSettingUpdated;
            newjob.UpdatePlayerPasswordEvent += _update_player_password;
            newjob.UpdatePlayerAddressEvent += _update_player_address;
            newjob.PlayerSystemInfoUpdated += newjob_PlayerSystemInfoUpdated;
            newjob.UpdatePlayerScreenshotEvent += _update_player_screenshot;
            newjob.UpdatePlayerZennoLixCareInfoEvent += _update_player_iadeacareinfo;
            try
            {
                m_PendingJobReadWriteLock.AcquireWriterLock(10000);
                try
                {
                    m_PendingJobQueue.Add(newjob);
                }
                finally
                {
                    m_PendingJobReadWriteLock.ReleaseWriterLock();
                }
            }
            catch (ApplicationException)//timeout
            {
                return false;
            }
            // Reports the Pending state right away so the status shows the queued job; the handler
            // ignores Locate jobs.
            _update_player_job_state(newjob, "");
            return true;
        }

        /// <summary>
        /// Stores new care info and notifies when it changes: null to a value, or a value that
        /// Equals says differs, including a value replaced by null.
        /// </summary>
        private void _update_player_iadeacareinfo(Guid playerID, Adapi20.Console.ZennoLixCareInfo info)
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }
            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(playerID, out status))
            {
                return;
            }

            bool changed = false;
            if (status.ZennoLixCareInfo == null)
            {
                if (info != null)
                {
                    status.ZennoLixCareInfo = info;
                    changed = true;
                }
            }
            else
            {
                if (!status.ZennoLixCareInfo.Equals(info))
                {
                    status.ZennoLixCareInfo = info;
                    changed = true;
                }
            }

            if (changed)
            {
                OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, status);
            }
        }
        /// <summary>
        /// Records a new screenshot path on the status. A path that sorts before the screenshot
        /// directory string is first copied into that directory under a fresh name; paths inside
        /// the directory sort after it and are kept as they are. A failed copy leaves the status
        /// unchanged, and the existing ScreenshotFilepath must be non-null for the comparison.
        /// </summary>
        private void _update_player_screenshot(Guid playerID, string filepath)
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }
            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(playerID, out status))
            {
                return;
            }

            if (!status.ScreenshotFilepath.Equals(filepath, StringComparison.InvariantCultureIgnoreCase))
            {
                string absolutePath = filepath;
                if (String.Compare(absolutePath, ScreenshotDirectory, StringComparison.InvariantCultureIgnoreCase) < 0)
                {
                    absolutePath = _get_new_screenshot_filepath(playerID);
                    try
                    {
                        System.IO.File.Copy(filepath, absolutePath);
                    }
                    catch
                    {
                        return;
                    }
                }
                status.ScreenshotFilepath = absolutePath;
                OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, status);
            }
        }
        /// <summary>
        /// Builds a name from the player UUID and the current tick count, e.g. {uuid}-{ticks}.jpg,
        /// creating the directory first.
        /// </summary>
        private string _get_new_screenshot_filepath(Guid playerID)
        {
            Directory.CreateDirectory(ScreenshotDirectory);
            return Path.Combine(ScreenshotDirectory, string.Format("{0}-{1}.jpg", playerID.ToString(), DateTime.Now.Ticks.ToString()));
        }

        /// <summary>
        /// Merges a status into the map and always raises Update with the stored object. A new UUID
        /// is inserted as given; for an existing one, force keeps the old record untouched,
        /// otherwise name, host, port, model and description are copied onto it while password,
        /// online state and job data stay.
        /// </summary>
        private bool _add_playerstatus(LANPlayerStatus addStatus, bool force = false)
        {
            if (addStatus == null)
            {
                return false;
            }

            //singled out this check only for generic device, change it to generic only following unified.
            if (!force && ((addStatus.Type & m_PlayerModelFilter) != addStatus.Type)
                && !ZennoLix.Sign.Utility.CommonAPIs.IsGenericDevice(addStatus.Uuid))
            {
                return false;
            }
            try
            {
                LANPlayerStatus st = this.m_PlayerStatusMap.AddOrUpdate(addStatus.Uuid,
                                                              addStatus,
                                                              (key, oldValue) =>
                                                              {
                                                                  if (force)
                                                                  {
                                                                      return oldValue;
                                                                  }
                                                                  oldValue.Name = addStatus.Name;
                                                                  oldValue.Host = addStatus.Host;
                                                                  oldValue.Port = addStatus.Port;
                                                                  oldValue.Model = addStatus.Model;
                                                                  oldValue.ModelDescription = addStatus.ModelDescription;
                                                                  return oldValue;
                                                              });
                OnPlayerStatusChanged(addStatus.Uuid, PlayerChangeMode.Update, st);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Turns a description whose UDN reads UUID:&lt;guid&gt; (prefix in any case) into a new
        /// status carrying model, host, port and nickname. Null when the prefix is absent or the
        /// text after its five characters is not a GUID.
        /// </summary>
        private LANPlayerStatus _upnpdesc_to_status(SAUpnpDeviceDescription desc)
        {
            LANPlayerStatus status = null;
            if (desc.Device.UDN.StartsWith("UUID:", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    status = new LANPlayerStatus(new Guid(desc.Device.UDN.Substring(5)));
                }
                catch (FormatException)
                {
                    return null;
                }
                status.Model = desc.Device.ModelName;
                status.ModelDescription = desc.Device.ModelDescription;
                status.Host = desc.Host;
                status.Port = desc.Port;
                status.Name = desc.IANickname;
            }
            return status;
        }

        /// <summary>
        /// Admits a new job only when neither list holds a job of the same type for this player and
        /// the player is still in the map. A lock timeout on either list is treated as no
        /// duplicate.
        /// </summary>
        private bool _permission_add_job(JobType jobType, Guid playerID)
        {
            if (!m_Startup || m_Finalizing)
            {
                return false;
            }

            //check pending queue
            try
            {
                m_PendingJobReadWriteLock.AcquireReaderLock(10000);
                try
                {
                    if (m_PendingJobQueue.Exists(x => x.PlayerUuid == playerID && x.Type == jobType))
                    {
                        return false;
                    }
                }
                finally
                {
                    m_PendingJobReadWriteLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException)//timeout
            {
            }
            //check executing queue
            try
            {
                m_ExecutingJobReadWriteLock.AcquireReaderLock(10000);
                try
                {
                    if (m_ExecutingJobQueue.Exists(x => x.PlayerUuid == playerID && x.Type == jobType))
                    {
                        return false;
                    }
                }
                finally
                {
                    m_ExecutingJobReadWriteLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException)//timeout
            {
            }
            LANPlayerStatus playerStatus;
            if (!m_PlayerStatusMap.TryGetValue(playerID, out playerStatus))
            {
                return false;
            }


            return true;
        }
        /// <summary>
        /// Decides whether a pending job may start now. It is refused when the executing list
        /// already exceeds MAX_EXECUTING_JOBS, or when any non-Locate job is running for the same
        /// player, so a player runs at most one non-Locate job, alongside Locate jobs. Otherwise
        /// the count of running jobs of the same type is compared with that type's limit.
        /// </summary>
        private bool _permission_execute_job(PlayerJob job)
        {
            if (!m_Startup || m_Finalizing)
            {
                return false;
            }
            int countJobLocate = 0;
            //check executing queue
            try
            {
                m_ExecutingJobReadWriteLock.AcquireReaderLock(10000);
                try
                {
                    // The test is strictly greater, so with Count equal to the limit a job is
                    // still admitted.
                    if (m_ExecutingJobQueue.Count > LANPlayerConstant.MAX_EXECUTING_JOBS)
                    {
                        return false;
                    }
                    foreach (PlayerJob executed in m_ExecutingJobQueue)
                    {
                        if (executed.PlayerUuid == job.PlayerUuid && executed.Type != JobType.Locate)//only one task except locate job
                        {
                            return false;
                        }
                        // Despite its name, countJobLocate counts running jobs of the same type as
                        // the candidate, whatever that type is.
                        if (executed.Type == job.Type)
                        {
                            countJobLocate++;
                        }
                    }
                }
                finally
                {
                    m_ExecutingJobReadWriteLock.ReleaseReaderLock();
                }
            }
            catch (ApplicationException)//timeout
            {
            }
            // CollectDebugInfo and GetDeviceScreenshot have no per-type limit; a type missing from
            // the switch stays false and is never started.
            bool accept = false;
            switch (job.Type)
            {
                case JobType.Locate:
                    if (countJobLocate < LANPlayerConstant.MAX_EXECUTING_LOCATE)
                    {
                        accept = true;
                    }
                    break;
                case JobType.Export:
                    if (countJobLocate < LANPlayerConstant.MAX_EXECUTING_EXPORT)
                    {
                        accept = true;
                    }
                    break;
                case JobType.Configure:
                    if (countJobLocate < LANPlayerConstant.MAX_EXECUTING_CONFIGURE)
                    {
                        accept = true;
                    }
                    break;
                case JobType.Upgrade:
                    if (countJobLocate < LANPlayerConstant.MAX_EXECUTING_UPGRADE)
                    {
                        accept = true;
                    }
                    break;
                case JobType.SetWAN:
                    if (countJobLocate < LANPlayerConstant.MAX_EXECUTING_SETWAN)
                    {
                        accept = true;
                    }
                    break;
                case JobType.SetCloud:
                    if (countJobLocate < LANPlayerConstant.MAX_EXECUTING_SETCLOUD)
                    {
                        accept = true;
                    }
                    break;
                case JobType.Reboot:
                    if (countJobLocate < LANPlayerConstant.MAX_EXECUTING_REBOOT)
                    {
                        accept = true;
                    }
                    break;
                case JobType.CollectDebugInfo:
                    accept = true;
                    break;
                case JobType.GetDeviceScreenshot:
                    accept = true;
                    break;
            }
            return accept;
        }

        /// <summary>
        /// Decides by online state how long since LastMoniterTime before another Locate is due:
        /// Idle 15 s, Missing 30 s, Online, InvalidPassword and Validating 60 s, anything else 5
        /// min. An Online player checked 45 s ago is not due; at 61 s it is.
        /// </summary>
        private bool _need_to_relocate(LANPlayerStatus status)
        {
            TimeSpan longTime = DateTime.Now - status.LastMoniterTime;
            switch (status.OnlineState)
            {
                case OnlineState.Idle:
                    return longTime > new TimeSpan(0, 0, 15);
                case OnlineState.Missing:
                    return longTime > new TimeSpan(0, 0, RebootRetryWaitTime);
                case OnlineState.Online:
                case OnlineState.InvalidPassword:
                case OnlineState.Validating:
                    return longTime > new TimeSpan(0, 1, 0);
                default://lockout/...
                    return longTime > new TimeSpan(0, 5, 0);
            }
        }
        /// <summary>
        /// Applies the online state a job reports. InvalidPassword clears the stored password, the
        /// reachable states refresh LastOnlineTime, and Missing within 2 minutes of the last online
        /// time is turned into Idle. An event follows when anything changed, which is every time
        /// for the reachable states.
        /// </summary>
        private void _update_player_online_state(Guid playerID, OnlineState state, int lockoutTimeout)
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }

            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(playerID, out status))
            {
                return;
            }

            bool changed = false;
            // The lockout time from the latest login is stored whatever the new state is.
            status.LockoutTimeout = lockoutTimeout;
            if (state == OnlineState.InvalidPassword)
            {
                status.Password = "";
                changed = true;
            }
            if (state == OnlineState.Online ||
                state == OnlineState.InvalidPassword ||
                state == OnlineState.Lockout ||
                state == OnlineState.Validating)
            {
                status.LastOnlineTime = DateTime.Now;
                changed = true;
            }
            else if (state == OnlineState.Missing)
            {
                // Last online 90 s ago plus Missing gives Idle, which is relocated after 15 s; 150
                // s ago keeps Missing, relocated after 30 s.
                if ((System.DateTime.Now - status.LastOnlineTime) <= new TimeSpan(0, 2, 0))//2 mins,grace time
                {
                    state = OnlineState.Idle;
                    changed = true;

                }
            }
            else if (state == OnlineState.Idle)
            {
                // Leaving Validating for Idle is a change even though the state assignment below
                // would detect it too.
                if (status.OnlineState == OnlineState.Validating)
                {
                    changed = true;
                }
            }
            if (status.OnlineState != state)
            {
                status.OnlineState = state;
                changed = true;
            }
            if (changed)
            {
                OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, status);
            }
        }

        /// <summary>
        /// Copies whichever of factory, firmware and model info the job returned; each present part
        /// overwrites the status fields and triggers one notification.
        /// </summary>
        private void newjob_PlayerSystemInfoUpdated(Guid playerID, Adapi20.Console.PlayerSystemInfo info)
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }
            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(playerID, out status))
            {
                return;
            }

            bool changed = false;
            if (info.FactoryInfo != null)
            {
                status.SerialNumber = info.FactoryInfo.SerialNumber;
                status.FactoryDefaults = info.FactoryInfo.FactoryDefaults;
                changed = true;
            }

            if (info.FirmwareInfo != null)
            {
                status.FirmwareVersion = info.FirmwareInfo.FirmwareVersion;
                changed = true;
            }

            if (info.ModelInfo != null)
            {
                status.PCB = info.ModelInfo.PCB;
                status.PCBRevision = info.ModelInfo.PCBRevision;
                changed = true;
            }
            if (changed)
            {
                OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, status);
            }
        }

        /// <summary>
        /// Appends a timestamped HH:mm:ss line to the player's log and notifies; Locate jobs and
        /// empty messages are ignored, which keeps background polling out of the log.
        /// </summary>
        private void _update_player_job_log(PlayerJob job, string message)
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }
            if (job.Type == JobType.Locate)
            {
                return;
            }
            if (String.IsNullOrEmpty(message))
            {
                return;
            }
            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(job.PlayerUuid, out status))
            {
                return;
            }
            status.MutableLog.AppendLine(DateTime.Now.ToString("HH:mm:ss") + " " + message);
            OnPlayerStatusChanged(job.PlayerUuid, PlayerChangeMode.Update, status);
        }
        /// <summary>
        /// Stores job progress for non-Locate jobs and notifies only on a change, so repeated
        /// identical percentages cost nothing.
        /// </summary>
        private void _update_player_job_progress(PlayerJob job, int percentage)
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }
            if (job.Type == JobType.Locate)
            {
                return;
            }
            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(job.PlayerUuid, out status))
            {
                return;
            }
            if (status.JobProgress != percentage)
            {
                status.JobProgress = percentage;
                OnPlayerStatusChanged(job.PlayerUuid, PlayerChangeMode.Update, status);
            }
        }

        /// <summary>
        /// A password learned by a job replaces the stored one and marks the player Validating
        /// until the next login result arrives.
        /// </summary>
        private void _update_player_password(Guid playerID, string password)
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }
            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(playerID, out status))
            {
                return;
            }
            // Equals is called on the stored password, which therefore must be non-null; the
            // invalid-password path stores an empty string rather than null.
            if (!status.Password.Equals(password))
            {
                status.Password = password;
                status.OnlineState = OnlineState.Validating;
                OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, status);
            }
        }

        /// <summary>
        /// Updates host and port when a job reports a different address; the reboot task uses this
        /// with port 80.
        /// </summary>
        private void _update_player_address(Guid playerID, string host, int port)
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }
            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(playerID, out status))
            {
                return;
            }
            bool changed = false;
            if (!status.Host.Equals(host))
            {
                status.Host = host;
                changed = true;
            }
            if (status.Port != port)
            {
                status.Port = port;
                changed = true;
            }
            if (changed)
            {
                OnPlayerStatusChanged(playerID, PlayerChangeMode.Update, status);
            }
        }

        /// <summary>
        /// Merges the settings read from the device into the status: nickname, firmware version and
        /// each property that is new or has a different value. LastGetSettingsTime is stamped even
        /// when nothing changed, so Locate jobs skip the settings refresh for the next 5 minutes.
        /// </summary>
        private void newjob_PlayerSettingUpdated(PlayerJob job, PlayerSettingEventArgs args)
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }
            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(job.PlayerUuid, out status))
            {
                return;
            }
            bool changed = false;
            if (!status.Name.Equals(args.NickName))
            {
                status.Name = args.NickName;
                changed = true;
            }
            // The firmware version in these args is the one the job captured at creation, so a new
            // firmware reaches the status through newjob_PlayerSystemInfoUpdated instead.
            if (!status.FirmwareVersion.Equals(args.FirmwareVersion))
            {
                status.FirmwareVersion = args.FirmwareVersion;
                changed = true;
            }
            foreach (KeyValuePair<PropertyType, string> kv in args.PlayerProperty.Settings)
            {
                bool _changed = false;
                string playerPropertyOldValue;
                if (status.TryGetPropertyValue(kv.Key, out playerPropertyOldValue))
                {
                    if (playerPropertyOldValue != kv.Value)
                    {
                        _changed = true;
                    }
                }
                else
                {
                    _changed = true;
                }
                if (_changed)
                {
                    status.UpdatePropertyValue(kv.Key, kv.Value);
                    changed = true;
                }
            }
            status.LastGetSettingsTime = DateTime.Now;
            if (changed)
            {
                OnPlayerStatusChanged(args.PlayerID, PlayerChangeMode.Update, status);
            }
        }

        /// <summary>
        /// Mirrors a non-Locate job's state and message onto the status, raising
        /// PlayerJobStatusChanged on a state change and logging each new message, then lets the
        /// reboot retry logic react to the job's state.
        /// </summary>
        private void _update_player_job_state(PlayerJob job, string message)
        {
            if (!m_Startup || m_Finalizing)
            {
                return;
            }
            if (job.Type == JobType.Locate)
            {
                return;
            }
            LANPlayerStatus status;
            if (!m_PlayerStatusMap.TryGetValue(job.PlayerUuid, out status))
            {
                return;
            }
            bool changed = false;
            if (status.JobState != job.State)
            {
                status.JobState = job.State;
                changed = true;
                if (PlayerJobStatusChanged != null)
                {
                    PlayerJobStatusChanged(this, new LANPlayerJobStatusEventArgs
                                                     {
                                                         PlayerID = job.PlayerUuid,
                                                         Status = job.State,
                                                         Type = job.Type,
                                                     });
                }
            }
            // Only a non-empty message that differs from the stored one is stored and logged, so
            // repeated progress texts do not flood the log.
            if (!String.IsNullOrEmpty(message) && status.JobStateMessage != message)
            {
                status.JobStateMessage = message;
                changed = true;
                _update_player_job_log(job, message);
            }
            if (changed)
            {
                OnPlayerStatusChanged(job.PlayerUuid, PlayerChangeMode.Update, status);
            }
            _reboot_player_by_job_state(job);
        }

        /// <summary>
        /// Drives the reboot retry chain. A completed Reboot ends it, and a failed Reboot with a
        /// countdown entry starts a background step that waits 30 s, decrements the countdown and
        /// queues another Reboot. Starting at 5 the step requeues at 5, 4, 3 and 2 and removes the
        /// entry at 1, giving four retries after the first attempt.
        /// </summary>
        private void _reboot_player_by_job_state(PlayerJob job)
        {
            int times;
            Guid playerID = job.PlayerUuid;
            bool boot = false;

            if (job.Type == JobType.Reboot)
            {
                if (job.State == JobState.Completed)
                {
                    _playerRebootRetryCountDown.TryRemove(job.PlayerUuid, out times);
                }
                else if (job.State == JobState.Failed)
                {
                    boot = _playerRebootRetryCountDown.ContainsKey(playerID);
                }
            }
            else if (job.Type == JobType.Locate && job.State == JobState.Completed)
            {
                boot = _playerRebootRetryCountDown.ContainsKey(playerID);
            }

            if (boot)
            {
                System.Threading.Tasks.Task.Factory.StartNew(new Action(() =>
                {
                    // Re-read inside the task because the value may have changed between
                    // scheduling and running.
                    if (_playerRebootRetryCountDown.TryGetValue(job.PlayerUuid, out times))
                    {
                        if ((times - 1) > 0)
                        {
                            if (job.Type == JobType.Reboot)
                            {
                                // Waits the 30 s one second at a time so Close can stop the chain
                                // early.
                                for (int xx = 0; xx < RebootRetryWaitTime; xx++)
                                {
                                    if (m_Finalizing)
                                    {
                                        return;
                                    }
                                    Thread.Sleep(1000);
                                }
                            }
                            // TryUpdate only succeeds when the value is still the one read; if it
                            // changed meanwhile, the decrement is skipped but the reboot is still
                            // queued.
                            _playerRebootRetryCountDown.TryUpdate(job.PlayerUuid, times - 1, times);
                            _newjob(JobType.Reboot, job.PlayerUuid, null);
                        }
                        else
                        {
                            _playerRebootRetryCountDown.TryRemove(job.PlayerUuid, out times);
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Writes every player in the map, with its password DES-encrypted to Base64, to the
        /// playlist file, then the manual-add map to its own file. Each file is replaced
        /// completely, and write errors are swallowed.
        /// </summary>
        private void _save()
        {
            if (m_playerInfoInPlaylist == null)
            {
                return;
            }
            //save playerInfoFilePath
            PlayerHistory history = new PlayerHistory();
            foreach (var x in (from x in m_PlayerStatusMap.ToArray() select x.Value))
            {
                history.Add(new PlayerHistoryItem(x.Uuid, x.Host, x.Port, x.Name, x.Model, Cipher.DESEncryptToBase64(x.Password)));
            }
            // The same serializer instance is used for both files, since both hold a
            // PlayerHistory.
            var xs = new System.Xml.Serialization.XmlSerializer(typeof(PlayerHistory));
            try
            {
                var fs = System.IO.File.Create(m_playerInfoInPlaylist.FullName);
                xs.Serialize(fs, history);
                fs.Close();
            }
            catch (Exception)
            {
            }

            if (m_playerInfoManualAdd == null)
            {
                return;
            }

            // Manual-add items are written as stored, keeping the add time used for trimming.
            var _history = new PlayerHistory();
            try
            {
                foreach (var item in m_ManualAddPlayerStatusMap.Values)
                {
                    _history.Add(item);
                }
                var fs = System.IO.File.Create(m_playerInfoManualAdd.FullName);
                xs.Serialize(fs, _history);
                fs.Close();
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Loads saved manually added players into both maps, decrypting each password, then trims
        /// the manual-add map when it exceeds MAX_ALLOW_PLAYERS. Returns false on a missing file or
        /// on any error, in which case items read before the error stay added.
        /// </summary>
        private bool _loadManualAddPlayerInfo(ref FileInfo fInfo)
        {
            if (fInfo == null || !fInfo.Exists)
            {
                return false;
            }
            var x = new System.Xml.Serialization.XmlSerializer(typeof(PlayerHistory));
            StreamReader sr = new StreamReader(fInfo.FullName);
            try
            {
                var playerHistory = (PlayerHistory)x.Deserialize(sr);
                sr.Close();

                //add history player status
                foreach (var item in playerHistory.Items)
                {
                    // A malformed UUID throws here, which the catch turns into false; entries with
                    // Guid.Empty are skipped.
                    Guid itemUuid = new Guid(item.Uuid);
                    if (itemUuid != Guid.Empty)
                    {
                        LANPlayerStatus addStatus = new LANPlayerStatus(itemUuid);
                        addStatus.Name = item.Name;
                        addStatus.Host = item.Host;
                        addStatus.Model = item.ModelName;
                        addStatus.Port = item.Port;
                        addStatus.Password = Cipher.DESDecryptFromBase64(item.Password);

                        // Not forced, so the model filter applies, while the item still goes into
                        // the manual-add map below.
                        _add_playerstatus(addStatus);
                        // TryAdd keeps the first item when the file lists the same UUID twice.
                        m_ManualAddPlayerStatusMap.TryAdd(item.Uuid, item);
                    }
                }
                //check player count
                int count = m_ManualAddPlayerStatusMap.Count;
                // Trimming touches only the manual-add map; the players stay in m_PlayerStatusMap.
                if (count > LANPlayerConstant.MAX_ALLOW_PLAYERS)
                {
                    //1.delete the other network ip cell
                    string ipv4 = ZennoLix.Sign.Utility.CommonAPIs.GetLocalIPAddress();
                    // Without a local IPv4 address the first pass is skipped and only the
                    // oldest-first pass runs.
                    if (!string.IsNullOrEmpty(ipv4))
                    {
                        // With 7 entries over the limit, up to 7 are removed in this pass.
                        int removeCount = count - LANPlayerConstant.MAX_ALLOW_PLAYERS;
                        // Values hands back a snapshot, so removing entries inside the loop is
                        // allowed.
                        foreach (var playerItem in m_ManualAddPlayerStatusMap.Values)
                        {
                            if (removeCount <= 0)
                            {
                                break;
                            }
                            // Compares everything before the last dot: a local a.b.c.d and a host
                            // a.b.c.e share the prefix a.b.c, and such hosts are removed first. A
                            // host without a dot makes Substring throw, ending the load with
                            // false.
                            var upper = ipv4.Substring(0, ipv4.LastIndexOf('.'));
                            var sub = playerItem.Host.Substring(0, playerItem.Host.LastIndexOf('.'));
                            if (upper.Equals(sub, StringComparison.OrdinalIgnoreCase))
                            {
                                PlayerHistoryItem removeItem;
                                m_ManualAddPlayerStatusMap.TryRemove(playerItem.Uuid, out removeItem);
                                removeCount--;
                            }
                        }
                    }
                    //2.delete the oldest players
                    count = m_ManualAddPlayerStatusMap.Count;
                    // Whatever the first pass left over the limit is removed oldest first by
                    // ManualAddTime.
                    if (count > LANPlayerConstant.MAX_ALLOW_PLAYERS)
                    {
                        int removeCount = count - LANPlayerConstant.MAX_ALLOW_PLAYERS;
                        var playersordedbyAddingtime = m_ManualAddPlayerStatusMap.Values.ToList();
                        playersordedbyAddingtime.Sort((left, right) => left.ManualAddTime.CompareTo(right.ManualAddTime));
                        foreach (var playerItem in playersordedbyAddingtime)
                        {
                            if (removeCount <= 0)
                            {
                                break;
                            }
                            PlayerHistoryItem removeItem;
                            m_ManualAddPlayerStatusMap.TryRemove(playerItem.Uuid, out removeItem);
                            removeCount--;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Loads saved players into the status map only, decrypting each password; the model filter
        /// applies and nothing is trimmed. Returns false on a missing file or on any error.
        /// </summary>
        private bool _loadPlayerInfoInPlaylist(ref FileInfo fInfo)
        {
            if (fInfo == null || !fInfo.Exists)
            {
                return false;
            }
            var x = new System.Xml.Serialization.XmlSerializer(typeof(PlayerHistory));
            StreamReader sr = new StreamReader(fInfo.FullName);
            try
            {
                var playerHistory = (PlayerHistory)x.Deserialize(sr);
                sr.Close();

                //add history player status
                foreach (var item in playerHistory.Items)
                {
                    // A malformed UUID throws here, which the catch turns into false; entries with
                    // Guid.Empty are skipped.
                    Guid itemUuid = new Guid(item.Uuid);
                    if (itemUuid != Guid.Empty)
                    {
                        LANPlayerStatus addStatus = new LANPlayerStatus(itemUuid);
                        addStatus.Name = item.Name;
                        addStatus.Host = item.Host;
                        addStatus.Model = item.ModelName;
                        addStatus.Port = item.Port;
                        addStatus.Password = Cipher.DESDecryptFromBase64(item.Password);
                        _add_playerstatus(addStatus);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Waits 5 s after start, then roughly every 5 s queues a Locate for each player that
        /// passes the model filter and whose relocate interval has elapsed. Exits once m_Finalizing
        /// is set.
        /// </summary>
        private void _online_monitor()
        {
            Thread.Sleep(5000);
            while (true)
            {
                if (m_Finalizing)
                {
                    break;
                }
                //1. relocation
                var relocatePlayers = m_PlayerStatusMap.Select(x => x.Value)
                                                       .Where(x => (x.Type & m_PlayerModelFilter) == x.Type
                                                              && _need_to_relocate(x));

                foreach (var p in relocatePlayers)
                {
                    // Stamped before queuing, so a refused duplicate still resets the interval and
                    // the player is not retried on the next pass.
                    p.LastMoniterTime = DateTime.Now;
                    _newjob(JobType.Locate, p.Uuid, null);
                }

                //sleep
                for (int x = 0; x < 25; x++)
                {
                    // 25 sleeps of 200 ms make the 5 s pause while letting shutdown interrupt it
                    // within 200 ms.
                    if (this.m_Finalizing)
                    {
                        break;
                    }
                    Thread.Sleep(200);
                }
            }
        }


        /// <summary>
        /// Runs about every 200 ms: removes finished executing jobs (all of them during shutdown),
        /// drops canceled pending jobs, starts at most one admitted pending job, then disposes the
        /// arguments of every removed job once it has ended. Exits after a full pass with
        /// m_Finalizing set.
        /// </summary>
        private void _job_monitor()
        {
            while (true)
            {
                //1.执行完成GUID超时队列清理
                List<PlayerJob> executingJobtoRemove = new List<PlayerJob>();
                // A lock timeout anywhere in this block skips the cleanup for this pass; it is
                // retried on the next one.
                try
                {
                    m_ExecutingJobReadWriteLock.AcquireReaderLock(10000);
                    try
                    {
                        foreach (PlayerJob job in m_ExecutingJobQueue)
                        {
                            // During shutdown every executing job is treated as finished so its
                            // thread is stopped and it leaves the list.
                            if (m_Finalizing || job.State == JobState.Canceled || job.State == JobState.Completed || job.State == JobState.Failed)
                            {
                                // For a job whose thread has already ended this returns at once; a
                                // running job is given up to 5 seconds.
                                job.Abort();
                                //取消事件绑定
                                job.UpdatePlayerOnlineStateEvent -= _update_player_online_state;
                                job.UpdatePlayerJobStateEvent -= _update_player_job_state;
                                job.UpdatePlayerJobProgressEvent -= _update_player_job_progress;
                                job.UpdatePlayerJobLogEvent -= _update_player_job_log;
                                job.PlayerSettingUpdated -= newjob_PlayerSettingUpdated;
                                job.UpdatePlayerPasswordEvent -= _update_player_password;
                                job.UpdatePlayerAddressEvent -= _update_player_address;
                                job.PlayerSystemInfoUpdated -= newjob_PlayerSystemInfoUpdated;
                                job.UpdatePlayerScreenshotEvent -= _update_player_screenshot;
                                job.UpdatePlayerZennoLixCareInfoEvent -= _update_player_iadeacareinfo;
                                executingJobtoRemove.Add(job);
                            }
                        }
                        if (executingJobtoRemove.Count > 0)
                        {
                            // The writer upgrade lets the removal happen without dropping the
                            // reader lock this loop holds.
                            var ck = m_ExecutingJobReadWriteLock.UpgradeToWriterLock(10000);
                            try
                            {
                                m_ExecutingJobQueue.RemoveAll(x => executingJobtoRemove.Contains(x));
                            }
                            finally
                            {
                                m_ExecutingJobReadWriteLock.DowngradeFromWriterLock(ref ck);
                            }
                        }
                    }
                    finally
                    {
                        m_ExecutingJobReadWriteLock.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException) //timeout
                {
                }

                //2.执行队列处理
                List<PlayerJob> pendingJobtoRemove = new List<PlayerJob>();
                // Holding the pending lock while _permission_execute_job and the add below take
                // the executing lock fixes the lock order as pending, then executing.
                try
                {
                    m_PendingJobReadWriteLock.AcquireReaderLock(10000);
                    try
                    {
                        foreach (PlayerJob job in m_PendingJobQueue)
                        {
                            // A canceled pending job never started, so it is unhooked and dropped
                            // without any Abort.
                            if (job.State == JobState.Canceled)
                            {
                                pendingJobtoRemove.Add(job);
                                //取消事件绑定
                                job.UpdatePlayerOnlineStateEvent -= _update_player_online_state;
                                job.UpdatePlayerJobStateEvent -= _update_player_job_state;
                                job.UpdatePlayerJobProgressEvent -= _update_player_job_progress;
                                job.UpdatePlayerJobLogEvent -= _update_player_job_log;
                                job.PlayerSettingUpdated -= newjob_PlayerSettingUpdated;
                                job.UpdatePlayerPasswordEvent -= _update_player_password;
                                job.UpdatePlayerAddressEvent -= _update_player_address;
                                job.PlayerSystemInfoUpdated -= newjob_PlayerSystemInfoUpdated;
                                job.UpdatePlayerScreenshotEvent -= _update_player_screenshot;
                                job.UpdatePlayerZennoLixCareInfoEvent -= _update_player_iadeacareinfo;
                                continue;
                            }

                            // Jobs are scanned in queue order, but one refused job does not block
                            // later ones for other players or types.
                            if (_permission_execute_job(job))
                            {
                                // A timeout here throws ApplicationException, which the outer
                                // catch swallows, skipping this pass's removals from the pending
                                // list.
                                m_ExecutingJobReadWriteLock.AcquireWriterLock(10000);
                                try
                                {
                                    m_ExecutingJobQueue.Add(job);
                                }
                                finally
                                {
                                    m_ExecutingJobReadWriteLock.ReleaseWriterLock();
                                }
                                pendingJobtoRemove.Add(job);
                                // Builds the task list and starts the job's thread from this
                                // monitor thread.
                                _execute_job(job);
                                // Stops the scan after one start, so at most one job starts per
                                // pass, about five per second.
                                break;
                            }

                        }
                        if (pendingJobtoRemove.Count > 0)
                        {
                            var ck = m_PendingJobReadWriteLock.UpgradeToWriterLock(10000);
                            try
                            {
                                m_PendingJobQueue.RemoveAll(x => pendingJobtoRemove.Contains(x));
                            }
                            finally
                            {
                                m_PendingJobReadWriteLock.DowngradeFromWriterLock(ref ck);
                            }
                        }
                    }
                    finally
                    {
                        m_PendingJobReadWriteLock.ReleaseReaderLock();
                    }
                }
                catch (ApplicationException) //timeout
                {
                }
                //3.release resource 
                foreach (var job in pendingJobtoRemove.Union(executingJobtoRemove).Distinct())
                {
                    // Each removed job gets a pool task that polls every 200 ms until the job
                    // reaches a final state or shutdown begins, then disposes its argument if that
                    // argument is IDisposable.
                    System.Threading.Tasks.Task.Factory.StartNew(new Action(() =>
                    {
                        do
                        {
                            Thread.Sleep(200);
                        } while (!m_Finalizing && job.State != JobState.Canceled && job.State != JobState.Completed && job.State != JobState.Failed);
                        System.IDisposable d = job.Argument as System.IDisposable;
                        if (d != null)
                        {
                            d.Dispose();
                        }
                    }));
                }
                //sleep
                if (m_Finalizing)
                {
                    break;
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Fills a job with tasks according to its type and starts its thread. Returns without
        /// starting when the player has left the map, for an Upgrade with no firmware path, or for
        /// an unknown type.
        /// </summary>
        private void _execute_job(PlayerJob job)
        {
            //1. 
            LANPlayerStatus playerStatus;
            if (!m_PlayerStatusMap.TryGetValue(job.PlayerUuid, out playerStatus))
            {
                return;
            }

            //2. 
            switch (job.Type)
            {
                case JobType.SetWAN:
                    {
                        job.AddTask(Task.CreateSetWAN());
                        break;
                    }
                case JobType.SetCloud:
                    {
                        job.AddTask(Task.CreateSetCloud((string)job.Argument));
                        break;
                    }
                case JobType.Locate:
                    {
                        job.AddTask(Task.CreateLocate());
                        // Settings, system info and care info are refreshed only when the last
                        // settings read is older than 5 minutes; at 3 minutes the Locate runs
                        // alone.
                        if (DateTime.Now - playerStatus.LastGetSettingsTime > new System.TimeSpan(0, 5, 0))
                        {
                            job.AddTask(Task.CreateGetSettings());
                            job.AddTask(Task.CreateGetSystemInfo());
                            job.AddTask(Task.CreateGetZennoLixCareInfo());
                        }
                        break;
                    }
                case JobType.Export:
                    // The copy keeps the caller's dictionary free of the family files added below;
                    // the argument must be that dictionary type.
                    Dictionary<string, Device.DeviceFile> files = new Dictionary<string, Device.DeviceFile>((Dictionary<string, Device.DeviceFile>)job.Argument);
                    // PreAction checks the firmware version and a login before anything is changed
                    // on the device.
                    job.AddTask(Task.CreatePreAction());
                    bool founded;
                    switch (playerStatus.Family)
                    {
                        // Stop with no extra content, then delete stale files, upload and play.
                        case Panda.DeviceHardwareFamily.T410_RK2918:
                            job.AddTask(Task.CreateStopOfStopThen());
                            job.AddTask(Task.CreateRollCallStopThen(files));
                            break;
                        // Merges the family's files into the upload set; Add throws if a caller's
                        // local path equals one of those keys.
                        case Panda.DeviceHardwareFamily.T410_RK3188_NoX264:
                            foreach (var c in m_PlayerSyncingContent[ZennoLix.Panda.DeviceHardwareFamily.T410_RK3188_NoX264])
                            {
                                files.Add(c.Key, c.Value);
                            }
                            job.AddTask(Task.CreateStopOfStopThen(m_PlayerSyncingContent[ZennoLix.Panda.DeviceHardwareFamily.T410_RK3188_NoX264]));
                            job.AddTask(Task.CreateRollCallStopThen(files));
                            break;
                        // Looks only at the first file named index.smil. When its renderer meta
                        // differs from the renderer recorded for this player, the full stop-then
                        // path with the NoX264 family content runs and the new renderer is
                        // recorded; otherwise, or with no index.smil, files upload while playback
                        // continues.
                        case Panda.DeviceHardwareFamily.S900_AM8726m1U:
                            founded = false;
                            foreach (var f in files) //update contents of syncinglist
                            {
                                if (f.Value.Name == "index.smil")
                                {
                                    string metanamekey = "adapi:renderer";
                                    string oldRenderer = string.Empty;
                                    //target player
                                    if (playerStatus.MutableJobProperty.ContainsKey(metanamekey))
                                    {
                                        oldRenderer = playerStatus.MutableJobProperty[metanamekey];
                                    }
                                    //current playlist
                                    string newRenderer = string.Empty;
                                    // Reads the content attribute of the adapi:renderer meta in
                                    // the local playlist file named by the key.
                                    var localproperties = ZennoLix.Utility.Xml.QuickGetNodesAttribute(f.Key, "/smil/head/meta[@name='" + metanamekey + "']", "content");
                                    foreach (var rendererstr in localproperties)
                                    {
                                        // Only the two known renderer values are kept; the last
                                        // match wins, and no match leaves an empty string. No
                                        // renderer meta with none recorded gives empty against
                                        // empty, so no stop is needed.
                                        if (rendererstr.Equals(Meta.Switch2QT().Content)
                                            || rendererstr.Equals(Meta.Switch2V2().Content))
                                        {
                                            newRenderer = rendererstr;
                                        }
                                    }
                                    if (!newRenderer.Equals(oldRenderer))
                                    {
                                        foreach (var c in m_PlayerSyncingContent[ZennoLix.Panda.DeviceHardwareFamily.T410_RK3188_NoX264])
                                        {
                                            files.Add(c.Key, c.Value);
                                        }
                                        job.AddTask(Task.CreateStopOfStopThen(m_PlayerSyncingContent[ZennoLix.Panda.DeviceHardwareFamily.T410_RK3188_NoX264]));
                                        job.AddTask(Task.CreateRollCallStopThen(files));
                                        playerStatus.MutableJobProperty[metanamekey] = newRenderer;
                                        founded = true;
                                    }
                                    // Ends the scan after the first index.smil whether or not a
                                    // stop-then path was set up.
                                    break;
                                }
                            }
                            if (!founded)
                            {
                                job.AddTask(Task.CreateRollCallPlayAnd(files));
                            }

                            break;
                        default:
                            // Other families upload while the device keeps playing, then play the
                            // new playlist and delete leftovers.
                            job.AddTask(Task.CreateRollCallPlayAnd(files));
                            break;
                    }

                    // A final login check that marks the export as ending with the player
                    // reachable.
                    job.AddTask(Task.CreatePostAction());
                    break;
                // Applies the settings, then relocates and rereads the settings so the status
                // shows what the device now reports.
                case JobType.Configure:
                    {
                        Dictionary<string, string> config = (Dictionary<string, string>)job.Argument;
                        job.AddTask(Task.CreateConfig(config));
                        job.AddTask(Task.CreateLocate());
                        job.AddTask(Task.CreateGetSettings());
                        break;
                    }
                case JobType.Upgrade:
                    {
                        string firmware = (string)job.Argument;
                        if (firmware == null)
                        {
                            return;
                        }
                        job.AddTask(Task.CreateUpgrade(firmware));
                        break;
                    }
                case JobType.Reboot:
                    {
                        // A forced reboot with a 150 s wait window, expecting the player back at
                        // its current host.
                        job.AddTask(Task.CreateReboot(150, true, playerStatus.Host));
                        job.AddTask(Task.CreateGetSettings());
                        break;
                    }
                case JobType.CollectDebugInfo:
                    {
                        // The argument must be CollectDebugInfoArgs; any other type yields null
                        // here and the field access throws.
                        CollectDebugInfoArgs args = job.Argument as CollectDebugInfoArgs;
                        job.AddTask(Task.CreateExportConfig(args.ConfigFilePath, args.Logger));
                        job.AddTask(Task.CreateExportActiveSmil(args.SmilFilePath, args.Logger));
                        job.AddTask(Task.CreateExportDeviceInfo(args.DeviceInfoFilePath, args.Logger));
                        job.AddTask(Task.CreateExportDeviceScreenshot(args.DeviceScreenshotFilePath, args.Logger));
                        break;
                    }
                case JobType.GetDeviceScreenshot:
                    {
                        job.AddTask(Task.CreateExportDeviceScreenshot(job.Argument as string, null));
                        break;
                    }
                default:
                    return;
            }
            // Returns at once; the job's thread runs the tasks and reports through events.
            job.ExecuteAsync();
        }

        private sealed partial class PlayerJob
        {
            /// <summary>
            /// Working copy of the task list for the current attempt; virtual tasks insert concrete
            /// tasks right after themselves, so the list grows while it runs and is rebuilt from
            /// m_originTaskList on each retry.
            /// </summary>
            private List<Task> m_TaskList = new List<Task>();
            /// <summary>
            /// Tasks added through AddTask before the job starts; never modified during execution.
            /// </summary>
            private List<Task> m_originTaskList = new List<Task>();
            /// <summary>
            /// Moves Pending to Executing in ExecuteAsync, then to Completed, Failed or Canceled at
            /// the end of _execute; Cancel and Abort can set Canceled directly.
            /// </summary>
            private JobState m_ExecuteState = JobState.Pending;
            private JobType m_Type = JobType.Locate;
            private object m_Argument = null;
            /// <summary>
            /// Cooperative stop flag, checked before and inside tasks and passed to uploads through
            /// _is_abort.
            /// </summary>
            private bool m_Abort = false;
            private Thread m_ExecutingThread = null;
            private Guid _playerID = Guid.Empty;
            /// <summary>
            /// Written by every login; a positive value after a failed attempt stops the retry loop
            /// in _execute.
            /// </summary>
            private int _lockoutTimeout = 0;
            /// <summary>
            /// Cleared on an Unauthorized login, so later logins in this job send an empty
            /// password.
            /// </summary>
            private string _password = string.Empty;
            private string _host = string.Empty;
            private int _port = 80;
            private Panda.DeviceType _deviceType = Panda.DeviceType.Unknown;
            private Panda.DeviceApi _api = Panda.DeviceApi.Unknown;
            private Panda.DeviceHardwareFamily _family = Panda.DeviceHardwareFamily.Unknown;
            private string _firmwareVersion = string.Empty;

            public delegate void UpdatePlayerOnlineStateEventHandler(Guid player, OnlineState state, int lockoutTimeout);
            public delegate void UpdatePlayerJobStateEventHandler(PlayerJob job, string message);
            public delegate void UpdatePlayerSystemInfoEventHandler(Guid playerID, Adapi20.Console.PlayerSystemInfo info);
            public delegate void UpdatePlayerJobProgressEventHandler(PlayerJob job, int percentage);
            public delegate void UpdatePlayerJobLogEventHandler(PlayerJob job, string message);
            public delegate void UpdatePlayerSettingsEventHandler(PlayerJob sender, PlayerSettingEventArgs args);
            public delegate void UpdatePlayerPasswordEventHandler(Guid player, string password);
            public delegate void UpdatePlayerAddressEventHandler(Guid player, string host, int port);
            public delegate void UpdatePlayerScreenshotEventHandler(Guid player, string filepath);
            public delegate void UpdatePlayerZennoLixCareInfoEventHandler(Guid player, Adapi20.Console.ZennoLixCareInfo info);

            /// <summary>
            /// The manager subscribes to every event below in _newjob; each raiser checks for
            /// subscribers first, so an unhooked job raises nothing.
            /// </summary>
            public event UpdatePlayerOnlineStateEventHandler UpdatePlayerOnlineStateEvent;
            public event UpdatePlayerJobStateEventHandler UpdatePlayerJobStateEvent;
            /// <summary>
            /// event use to update player status.
            /// </summary>
            public event UpdatePlayerSystemInfoEventHandler PlayerSystemInfoUpdated;
            public event UpdatePlayerJobProgressEventHandler UpdatePlayerJobProgressEvent;
            public event UpdatePlayerJobLogEventHandler UpdatePlayerJobLogEvent;
            public event UpdatePlayerSettingsEventHandler PlayerSettingUpdated;
            public event UpdatePlayerPasswordEventHandler UpdatePlayerPasswordEvent;
            public event UpdatePlayerAddressEventHandler UpdatePlayerAddressEvent;
            public event UpdatePlayerScreenshotEventHandler UpdatePlayerScreenshotEvent;
            public event UpdatePlayerZennoLixCareInfoEventHandler UpdatePlayerZennoLixCareInfoEvent;


            public JobType Type
            {
                get { return m_Type; }
            }
            public Guid PlayerUuid
            {
                get { return _playerID; }
            }
            public object Argument
            {
                get { return m_Argument; }
            }
            public JobState State
            {
                get { return m_ExecuteState; }
            }
            /// <summary>
            /// False when the job never started, otherwise whether its thread still runs.
            /// </summary>
            public bool ThreadAlive
            {
                get
                {
                    if (m_ExecutingThread == null)
                    {
                        return false;
                    }
                    return m_ExecutingThread.IsAlive;
                }
            }

            #region constructor

            /// <summary>
            /// Snapshots everything the tasks need, so the job runs without reading the manager's
            /// status map.
            /// </summary>
            public PlayerJob(JobType type, Guid playerID, Panda.DeviceType devType, Panda.DeviceApi api
                , Panda.DeviceHardwareFamily family, string firmwareVersion
                , string host, int port, string password, object argument)
            {
                m_Type = type;
                _playerID = playerID;
                _deviceType = devType;
                _api = api;
                _family = family;
                _firmwareVersion = firmwareVersion;
                _host = host;
                _port = port;
                _password = password;
                m_Argument = argument;
            }

            #endregion

            #region PlayerJob public mothod

            #region job public mothod
            /// <summary>
            /// Only effective before ExecuteAsync, because each attempt copies this list at its
            /// start.
            /// </summary>
            public void AddTask(Task task)
            {
                m_originTaskList.Add(task);
            }
            /// <summary>
            /// A position at or past the end appends: in a 3-item list, position 3 or 5 both place
            /// the task last.
            /// </summary>
            private void InsertTask(Task newTask, int position)
            {
                if (position < 0 || position >= m_TaskList.Count)
                {
                    m_TaskList.Add(newTask);
                    return;
                }
                m_TaskList.Insert(position, newTask);
            }
            /// <summary>
            /// Starts only from Pending, so a job canceled before start never runs. Reports 0%
            /// first, then runs _execute on a new thread named after the host and job type.
            /// </summary>
            public void ExecuteAsync()
            {
                if (m_ExecuteState != JobState.Pending)
                {
                    return;
                }
                _update_player_job_progress(0);
                m_ExecuteState = JobState.Executing;
                m_ExecutingThread = new Thread(new ThreadStart(this._execute));
                m_ExecutingThread.Name = _host + " " + m_Type.ToString();
                m_ExecutingThread.Priority = ThreadPriority.BelowNormal;
                m_ExecutingThread.Start();
            }
            /// <summary>
            /// Sets the stop flag and waits up to 5 seconds, polling every 50 ms, for the thread to
            /// finish on its own; after that it forces Thread.Abort, marks the job Canceled and
            /// reports it. A job without a thread returns immediately with its state unchanged.
            /// </summary>
            public void Abort()
            {
                m_Abort = true;
                DateTime mark = DateTime.Now;
                while (m_ExecutingThread != null && m_ExecutingThread.IsAlive)
                {
                    if (DateTime.Now - mark > new TimeSpan(0, 0, 5))
                    {
                        m_ExecutingThread.Abort();
                        m_ExecuteState = JobState.Canceled;
                        _update_player_job_state(m_Type.ToString() + " Process stopped");
                        return;
                    }
                    Thread.Sleep(50);
                }
            }

            /// <summary>
            /// Marks the job Canceled at once without waiting; a running thread sees the flag,
            /// stops at its next check and reports Canceled itself.
            /// </summary>
            public void Cancel()
            {
                m_Abort = true;
                m_ExecuteState = JobState.Canceled;
                _update_player_job_state(m_Type.ToString() + " process canceled");
            }
            #endregion

            #region event
            private void _update_player_online_state(OnlineState state, int lockoutDuration = 0)
            {
                if (UpdatePlayerOnlineStateEvent != null)
                {
                    UpdatePlayerOnlineStateEvent(_playerID, state, lockoutDuration);
                }
            }
            private void _update_player_system_info(Adapi20.Console.PlayerSystemInfo systemInfo)
            {
                if (PlayerSystemInfoUpdated != null)
                {
                    PlayerSystemInfoUpdated(PlayerUuid, systemInfo);
                }
            }
            /// <summary>
            /// Appends the attempt number on retries: Export 2/5 with retryCount 1 becomes Export
            /// 2/5 (Retry 1).
            /// </summary>
            private void _update_player_job_state(string message, int retryCount = 0)
            {
                if (UpdatePlayerJobStateEvent != null)
                {
                    UpdatePlayerJobStateEvent(this, message + (retryCount > 0 ? " (Retry " + retryCount.ToString() + ")" : ""));
                }
            }
            private void _update_player_job_progress(int percentage)
            {
                if (UpdatePlayerJobProgressEvent != null)
                {
                    UpdatePlayerJobProgressEvent(this, percentage);
                }
            }
            private void _update_player_job_log(string message)
            {
                if (UpdatePlayerJobLogEvent != null)
                {
                    UpdatePlayerJobLogEvent(this, message);
                }
            }
            private void _update_player_password(string password)
            {
                if (UpdatePlayerPasswordEvent != null)
                {
                    UpdatePlayerPasswordEvent(_playerID, password);
                }
            }
            private void _update_player_address(string ip, int port)
            {
                if (UpdatePlayerAddressEvent != null)
                {
                    UpdatePlayerAddressEvent(_playerID, ip, port);
                }
            }

            private void _update_player_iadeacareinfo(Adapi20.Console.ZennoLixCareInfo info)
            {
                if (UpdatePlayerZennoLixCareInfoEvent != null)
                {
                    UpdatePlayerZennoLixCareInfoEvent(_playerID, info);
                }
            }
            #endregion
            #endregion

            #region PlayerJob internal function
            /// <summary>
            /// Locates the device, then logs in with the job's password and reports the matching
            /// online state. Returns a logged-in driver, which the caller must log out, or null on
            /// any failure.
            /// </summary>
            private Device.IDeviceDriver _login()
            {
                if (m_Abort)
                {
                    return null;
                }
                Device.IDeviceDriver device = _locate();
                if (device == null)
                {
                    return null;
                }

                Device.ReturnCode result = Device.ReturnCode.BadRequest;
                // Login also writes the lockout time through _lockoutTimeout, which later decides
                // whether _execute retries.
                result = device.Login(_password, out _lockoutTimeout);

                switch (result)
                {
                    case Device.ReturnCode.Ok:
                        _update_player_online_state(OnlineState.Online, 0);
                        return device;
                    case Device.ReturnCode.Unauthorized:
                        // Clearing the password keeps later logins in this job from resending a
                        // rejected one.
                        _password = "";
                        _update_player_online_state(OnlineState.InvalidPassword, _lockoutTimeout);
                        break;
                    case Device.ReturnCode.Lockout:
                        _update_player_online_state(OnlineState.Lockout, _lockoutTimeout);
                        break;
                    // Any other result, such as a connection failure, is reported as Missing.
                    default: //Device.ReturnCode.ConnectionFail ...
                        _update_player_online_state(OnlineState.Missing, 0);
                        break;
                }
                return null;
            }
            /// <summary>
            /// Builds a driver for the job's API and confirms that the device at host:port is this
            /// player by matching the UUID in its UPnP description, so a different device that took
            /// over the address is reported Missing. An API other than Adapi10 or Adapi20 yields
            /// null without any state report.
            /// </summary>
            private Device.IDeviceDriver _locate()
            {
                if (m_Abort)
                {
                    return null;
                }
                Device.IDeviceDriver device = null;

                switch (_api)
                {
                    case Panda.DeviceApi.Adapi10:
                        device = Device.XmpApi.Create(_host, _port);
                        break;
                    case Panda.DeviceApi.Adapi20:
                        device = Adapi20.Console.Adapter.Create(_host, _port);
                        break;
                }
                if (device == null)
                {
                    return null;
                }
                SAUpnpDeviceDescription upnpDeviceDescription = null;
                // Up to three description fetches 200 ms apart, each skipped once the job is
                // aborted.
                for (int tryIndex = 0; tryIndex <= 2; tryIndex++)
                {
                    if (m_Abort)
                    {
                        return null;
                    }
                    if ((upnpDeviceDescription = UpnpDeviceParser.Parse(device.UpnpDescriptionUri())) != null)
                    {
                        break;
                    }
                    Thread.Sleep(200);
                }
                if (upnpDeviceDescription == null || !upnpDeviceDescription.Device.UDN.StartsWith("UUID:", StringComparison.OrdinalIgnoreCase)
                    || _playerID != new Guid(upnpDeviceDescription.Device.UDN.Substring(5)))
                {
                    _update_player_online_state(OnlineState.Missing, 0);
                    return null;
                }
                return device;
            }

            /// <summary>
            /// Runs the task list up to three times. Each attempt rebuilds the list from the
            /// original tasks and runs them in order; a failing task ends the attempt, and after
            /// 200 ms the next one starts again from the first task. The final state is Canceled
            /// when aborted, Completed when every task ran, and Failed otherwise.
            /// </summary>
            private void _execute()
            {
                int taskIndex = 0;
                int progressPercentage = 0;
                for (int retryIndex = 0; retryIndex < 3; retryIndex++)
                {
                    // A lockout reported by the last login ends the retries, since logging in
                    // again would not succeed.
                    if (m_Abort || _lockoutTimeout > 0)
                    {
                        break;
                    }

                    taskIndex = 0;
                    progressPercentage = 0;
                    // Rebuilt each attempt so tasks inserted by virtual tasks during the previous
                    // attempt do not linger.
                    m_TaskList.Clear();
                    foreach (var task in this.m_originTaskList)
                    {
                        m_TaskList.Add(task);
                    }
                    _update_player_job_progress(progressPercentage);
                    // Reports the first step, e.g. Export 1/4, plus the retry suffix from the
                    // second attempt on.
                    _update_player_job_state(m_Type.ToString() + " " + (taskIndex + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);
                    while (taskIndex < m_TaskList.Count) //doing tasks
                    {
                        if (m_Abort)
                        {
                            break;
                        }

                        bool res = true;
                        switch (m_TaskList[taskIndex].Type)
                        {
                            case TaskType.Locate:
                                res = _execute_locate();
                                break;
                            case TaskType.Upload:
                                res = _execute_upload(taskIndex, retryIndex);
                                break;
                            case TaskType.Delete:
                                res = _execute_delete(taskIndex, retryIndex);
                                break;
                            case TaskType.GetSystemInfo:
                                res = _execute_get_systeminfo();
                                break;
                            case TaskType.GetZennoLixCareInfo:
                                res = _excute_export_iadeacareinfo();
                                break;
                            case TaskType.SetWAN:
                                res = _execute_set_wan();
                                break;
                            case TaskType.SetCloud:
                                res = _execute_set_cloud(taskIndex);
                                break;
                            case TaskType.Play:
                                res = _execute_play();
                                break;
                            case TaskType.PlayCustom:
                                res = _execute_play_custom(taskIndex);
                                break;
                            case TaskType.Stop:
                                res = _execute_stop(taskIndex, retryIndex);
                                break;
                            case TaskType.GetSettings:
                                res = _execute_get_settings(taskIndex, retryIndex);
                                break;
                            case TaskType.Reboot:
                                res = _execute_reboot(taskIndex, retryIndex);
                                break;
                            case TaskType.Wait:
                                res = _execute_wait(taskIndex, retryIndex);
                                break;
                            case TaskType.Config:
                                res = _execute_configurate(taskIndex, retryIndex);
                                break;
                            case TaskType.Upgrade:
                                res = _execute_upgrade(taskIndex, retryIndex);
                                break;
                            //virtual task
                            case TaskType.PreAction:
                                res = _execute_preaction(retryIndex);
                                break;
                            case TaskType.StopOfStopThen:
                                res = _execute_stopofstopthen(taskIndex);
                                break;
                            case TaskType.RollCall_StopThen:
                                res = _execute_rollcall_stopthen(taskIndex);
                                break;
                            case TaskType.RollCall_PlayAnd:
                                res = _execute_rollcall_playand(taskIndex);
                                break;
                            case TaskType.PostAction:
                                res = _execute_post_action();
                                break;
                            case TaskType.ExportConfig:
                                res = this._execute_expost_config(taskIndex, retryIndex);
                                break;
                            case TaskType.ExportActiveSmil:
                                res = this._execute_active_smil(taskIndex, retryIndex);
                                break;
                            case TaskType.ExportDeviceInfo:
                                res = this._execute_export_deviceinfo(taskIndex, retryIndex);
                                break;
                            case TaskType.ExportDeviceScreenshot:
                                res = this._excute_export_device_screenshot(taskIndex, retryIndex);
                                break;
                            default:
                                res = false;
                                break;

                        }
                        // Any task returning false ends the attempt; there is no per-task retry
                        // here apart from the Upload task requeuing itself.
                        if (!res)//fail,retry
                        {
                            break;
                        }
                        taskIndex++;
                        // Count can grow as virtual tasks insert steps, so the raw percentage can
                        // fall; the maximum keeps progress from going back. With 4 tasks, the
                        // first done gives 25; a second that inserts two more gives 2*100/6 = 33.
                        int percentage = (taskIndex * 100) / m_TaskList.Count;
                        if (percentage > progressPercentage)
                        {
                            progressPercentage = percentage;
                        }
                        _update_player_job_progress(progressPercentage);
                    }
                    // Every task finished, so no further attempt runs.
                    if (taskIndex == m_TaskList.Count)
                    {
                        break;
                    }
                    Thread.Sleep(200);
                }
                // The final report carries only the job type; the state travels in the job object
                // that the manager reads.
                string stateMessage = m_Type.ToString() + " ";
                if (m_Abort)
                {
                    m_ExecuteState = JobState.Canceled;
                }
                else
                {
                    if (taskIndex == m_TaskList.Count)
                    {
                        // A complete run proves the player reachable, so Online is reported before
                        // the state changes.
                        _update_player_online_state(OnlineState.Online, 0);
                        m_ExecuteState = JobState.Completed;
                    }
                    else
                    {
                        m_ExecuteState = JobState.Failed;
                    }
                }
                // Logs e.g. Export Completed; the manager ignores logs from Locate jobs.
                _update_player_job_log(Type.ToString() + " " + State.ToString());
                _update_player_job_state(stateMessage);
            }

            /// <summary>
            /// Selects the FAIL or TRACE tag of a trace line.
            /// </summary>
            enum TraceMessageLevel { Trace, Fail }
            /// <summary>
            /// Writes one line such as time [TRACE]&lt;tab&gt;module&lt;tab&gt;message with
            /// HH:mm:ss.ff time; without a logger it does nothing.
            /// </summary>
            private static void s_write_trace_log(TraceMessageLevel tml, string module, string message, TraceListener logger)
            {
                if (logger == null)
                {
                    return;
                }
                string head = string.Empty;
                switch (tml)
                {
                    case TraceMessageLevel.Fail:
                        head = "FAIL";
                        break;
                    case TraceMessageLevel.Trace:
                    default:
                        head = "TRACE";
                        break;
                }
                logger.WriteLine(string.Format("{0} [{1}]\t{2}\t{3}", DateTime.Now.ToString("HH:mm:ss.ff"), head, module, message));
            }

            /// <summary>
            /// Exports the device configuration to the path in the task argument object[]{path,
            /// logger}. Only an Adapi20 adapter exports; other drivers log in and out and count as
            /// success. Logout always runs once logged in.
            /// </summary>
            private bool _execute_expost_config(int idx, int retryIndex)
            {
                var pars = m_TaskList[idx].Argument as object[];
                string filepath = pars[0] as string;
                TraceListener logger = pars[1] as TraceListener;
                s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_config", "start", logger);
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);

                var device = _login();
                if (device == null)
                {
                    s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_config", "login fail", logger);
                    return false;
                }
                try
                {
                    if (m_Abort)
                    {
                        s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_config", "playerjob abort", logger);
                        return false;
                    }

                    var dev20 = device as Adapi20.Console.Adapter;
                    if (dev20 != null)
                    {
                        s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_config", "adapi20 device", logger);
                        var adapi = device as Adapi20.Console.Adapter;
                        if (adapi == null)
                        {
                            s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_config", "cast to adapi20 device fail", logger);
                            return false;
                        }
                        if (!adapi.ExportConfiguration(filepath, logger))
                        {
                            s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_config", "adapi20 device export fail", logger);
                            return false;
                        }
                    }
                    else
                    {
                        s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_config", "not adapi20 device", logger);
                    }
                }
                finally
                {
                    device.Logout();
                }
                s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_config", "end", logger);
                return true;
            }

            /// <summary>
            /// Exports the currently active SMIL playlist to the given path; same argument shape,
            /// Adapi20-only export and logout handling as the configuration export.
            /// </summary>
            private bool _execute_active_smil(int idx, int retryIndex)
            {
                var pars = m_TaskList[idx].Argument as object[];
                string filepath = pars[0] as string;
                System.Diagnostics.TraceListener logger = pars[1] as TraceListener;
                s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_smil", "start", logger);
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);

                var device = _login();
                if (device == null)
                {
                    s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_smil", "login fail", logger);
                    return false;
                }
                try
                {
                    if (m_Abort)
                    {
                        s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_smil", "playjob abort", logger);
                        return false;
                    }
                    var dev = device as Adapi20.Console.Adapter;
                    if (dev != null)
                    {
                        s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_smil", "adapi20 device", logger);
                        var adapi = device as Adapi20.Console.Adapter;
                        if (adapi == null)
                        {
                            s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_smil", "cast adapi20 device fail", logger);
                            return false;
                        }
                        bool res = adapi.ExportActiveSmil(filepath, logger);
                        if (!res)
                        {
                            s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_smil", "playjob abort", logger);
                            return false;
                        }
                    }
                    else
                    {                        
                        s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_smil", "not adapi20 device", logger);
                    }
                }
                finally
                {
                    device.Logout();
                }

                return true;
            }
            /// <summary>
            /// Saves a device screenshot to the given path, then reports the path to the manager.
            /// The report is raised whenever the method gets past the export, including for
            /// non-Adapi20 drivers where nothing was written.
            /// </summary>
            private bool _excute_export_device_screenshot(int idx, int retryIndex)
            {
                var pars = m_TaskList[idx].Argument as object[];
                string filepath = pars[0] as string;
                System.Diagnostics.TraceListener logger = pars[1] as System.Diagnostics.TraceListener;
                s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_device_screenshot", "start", logger);
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);

                var device = _login();
                if (device == null)
                {
                    s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_device_screenshot", "login fail", logger);
                    return false;
                }
                try
                {
                    if (m_Abort)
                    {
                        s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_device_screenshot", "playerjob abort", logger);
                        return false;
                    }
                    var dev = device as Adapi20.Console.Adapter;
                    if (dev != null)
                    {
                        s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_device_screenshot", "adpai20 device", logger);
                        var adapi = device as Adapi20.Console.Adapter;
                        if (adapi == null)
                        {
                            s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_device_screenshot", "cast to adpai20 device fail", logger);
                            return false;
                        }
                        if (!adapi.ExportDeviceScreenshot(filepath, logger))
                        {
                            s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_device_screenshot", "adpai20 device export fail", logger);
                            return false;
                        }
                    }
                    else
                    {
                        s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_device_screenshot", "not adpai20 device", logger);
                    }
                }
                finally
                {
                    device.Logout();
                }
                if (UpdatePlayerScreenshotEvent != null)
                {
                    UpdatePlayerScreenshotEvent(this._playerID, filepath);
                }
                return true;
            }
            /// <summary>
            /// Exports device information to the given path; same argument shape, Adapi20-only
            /// export and logout handling as the other exports.
            /// </summary>
            private bool _execute_export_deviceinfo(int idx, int retryIndex)
            {
                var pars = m_TaskList[idx].Argument as object[];
                string filepath = pars[0] as string;
                System.Diagnostics.TraceListener logger = pars[1] as System.Diagnostics.TraceListener;
                s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_deviceinfo", "start", logger);
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);

                var device = _login();
                if (device == null)
                {
                    s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_deviceinfo", "login fail", logger);
                    return false;
                }
                try
                {
                    if (m_Abort)
                    {
                        s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_deviceinfo", "playerjob abort", logger);
                        return false;
                    }
                    var dev = device as Adapi20.Console.Adapter;
                    if (dev != null)
                    {
                        s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_deviceinfo", "adpai20 device", logger);
                        var adapi = device as Adapi20.Console.Adapter;
                        if (adapi == null)
                        {
                            s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_deviceinfo", "cast to adpai20 device fail", logger);
                            return false;
                        }
                        if (!adapi.ExportDeviceInfo(filepath, logger))
                        {
                            s_write_trace_log(TraceMessageLevel.Fail, "PlayerJob export_deviceinfo", "adpai20 device export fail", logger);
                            return false;
                        }
                    }
                    else
                    {
                        s_write_trace_log(TraceMessageLevel.Trace, "PlayerJob export_deviceinfo", "not adpai20 device", logger);
                    }
                }
                finally
                {
                    device.Logout();
                }
                s_write_trace_log(TraceMessageLevel.Trace, "export_deviceinfo", "end", logger);
                return true;
            }

            /// <summary>
            /// A plain login and logout, used as the last export step to confirm the player is
            /// still reachable.
            /// </summary>
            private bool _execute_post_action()
            {
                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                device.Logout();
                return true;
            }
            /// <summary>
            /// Plans a sync that keeps the player playing: upload each missing file with three
            /// upload retries, then play, then delete leftovers. Old files remain until the new
            /// playlist is running, and the steps are inserted right after this task.
            /// </summary>
            private bool _execute_rollcall_playand(int idx)
            {
                List<Device.DeviceFile> delete_list = null;
                Dictionary<string, Device.DeviceFile> upload_list = null;
                if (!this._get_devicefile_for_delete_and_upload(idx, out delete_list, out upload_list))
                {
                    return false;
                }
                if (m_Abort)
                {
                    return false;
                }
                // A stale remote file at the same directory and name as an upload target is
                // overwritten by that upload instead of being deleted first.
                delete_list.RemoveAll(f => upload_list.Values.Any(u => u.Directory == f.Directory && u.Name == f.Name));
                List<Task> taskFollowingDelete = new List<Task>();
                foreach (var item in upload_list)
                {
                    taskFollowingDelete.Add(Task.CreateUpload(item.Key, item.Value, 3, false));
                }
                taskFollowingDelete.Add(Task.CreatePlay());
                if (delete_list.Count > 0)
                {
                    taskFollowingDelete.Add(Task.CreateDelete(delete_list.ToArray()));
                }
                int insertIdx = idx + 1;
                foreach (var newtask in taskFollowingDelete)
                {
                    this.InsertTask(newtask, insertIdx++);
                }
                return true;
            }
            /// <summary>
            /// Plans a sync for a stopped player: delete stale files first, then upload each
            /// missing file with three upload retries, then play. The steps are inserted right
            /// after this task.
            /// </summary>
            private bool _execute_rollcall_stopthen(int idx)
            {
                //step1. get all devicefile in player 
                List<Device.DeviceFile> delete_list = null;
                Dictionary<string, Device.DeviceFile> upload_list = null;
                if (!this._get_devicefile_for_delete_and_upload(idx, out delete_list, out upload_list))
                {
                    return false;
                }
                if (m_Abort)
                {
                    return false;
                }

                List<Task> taskFollowingDelete = new List<Task>();
                if (delete_list.Count > 0)
                {
                    taskFollowingDelete.Add(Task.CreateDelete(delete_list.ToArray()));
                }
                foreach (var item in upload_list)
                {
                    taskFollowingDelete.Add(Task.CreateUpload(item.Key, item.Value, 3, false));
                }
                taskFollowingDelete.Add(Task.CreatePlay());
                int insertIdx = idx + 1;
                foreach (var newtask in taskFollowingDelete)
                {
                    this.InsertTask(newtask, insertIdx++);
                }

                return true;
            }

            /// <summary>
            /// Compares the task's local-path-to-target map with the device's file list. Each
            /// existing local file is reused when a fully transferred remote file matches by
            /// directory, name, size and modification second, resumed onto the most-transferred
            /// partial copy, or otherwise uploaded; every remote file neither reused nor resumed
            /// ends up in the delete list. Local files that do not exist are neither uploaded nor
            /// protected from deletion.
            /// </summary>
            private bool _get_devicefile_for_delete_and_upload(int idx, out List<Device.DeviceFile> delete_list, out Dictionary<string, Device.DeviceFile> upload_list)
            {
                delete_list = null;
                upload_list = null;
                Dictionary<string, Device.DeviceFile> syncingContent = (Dictionary<string, Device.DeviceFile>)this.m_TaskList[idx].Argument;
                if (syncingContent == null)
                {
                    return false;
                }

                Device.DeviceFile[] currentContent = null;
                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                // Queries the device's files with an empty directory and name; the session is
                // closed before the comparison starts.
                currentContent = device.FindFile(new Device.DeviceFile(string.Empty, string.Empty, Device.FileType.File), true);
                device.Logout();
                if (m_Abort)
                {
                    return false;
                }
                // A null listing counts as a failure, with an advice line logged for Adapi10 and
                // Adapi20 players.
                if (currentContent == null)
                {
                    if (this._api == Panda.DeviceApi.Adapi10
                        || this._api == Panda.DeviceApi.Adapi20)
                    {
                        this._update_player_job_log("File system error, reset player first.");
                    }
                    return false;
                }
                upload_list = new Dictionary<string, Device.DeviceFile>();

                List<Device.DeviceFile> reuse_list = new List<Device.DeviceFile>();
                List<Device.DeviceFile> reupload_list = new List<Device.DeviceFile>();
                foreach (var kvPair in syncingContent)
                {
                    FileInfo fInfo = new FileInfo(kvPair.Key);
                    if (fInfo.Exists)
                    {
                        bool matched = false;
                        //find uncompleted file
                        Device.DeviceFile uncompleted = null;
                        foreach (Device.DeviceFile remoteFile in currentContent)
                        {
                            // Remote names starting with PLAYLIST never match, so they always stay
                            // in the delete list.
                            if (remoteFile.FileType == Device.FileType.File
                                && !remoteFile.Name.StartsWith("PLAYLIST", StringComparison.OrdinalIgnoreCase)
                                && remoteFile.Directory.Equals(kvPair.Value.Directory, StringComparison.Ordinal)
                                && remoteFile.Name.Equals(kvPair.Value.Name, StringComparison.Ordinal))
                            {
                                // LanModeApi players skip the timestamp test, so size and transfer
                                // state alone decide.
                                if (this._api == Panda.DeviceApi.LanModeApi
                                    || _compare_mtime(remoteFile.ModifiedTime, fInfo.LastWriteTime))
                                {
                                    if (remoteFile.Size == fInfo.Length)
                                    {
                                        if (remoteFile.TransferedSize == remoteFile.Size)
                                        {
                                            matched = true;
                                            reuse_list.Add(remoteFile);
                                            break;
                                        }
                                        else
                                        {
                                            if (remoteFile.TransferedSize < remoteFile.Size)
                                            {
                                                // Among several partial copies the one with the most
                                                // bytes wins: with 10 MB and 40 MB of a 100 MB file,
                                                // the 40 MB copy is resumed and the 10 MB one is
                                                // deleted.
                                                if (uncompleted != null && remoteFile.TransferedSize <= uncompleted.TransferedSize)
                                                {
                                                    continue;
                                                }
                                                uncompleted = remoteFile;
                                            }
                                        }
                                        continue;
                                    }
                                }
                                // Reached on a timestamp or size mismatch. For Adapi10 the stale
                                // remote entry is kept out of the delete list while matched stays
                                // false, so the file is still uploaded over it.
                                if (this._api == Panda.DeviceApi.Adapi10)
                                {
                                    reuse_list.Add(remoteFile);
                                    break;
                                }
                            }
                        }
                        if (!matched)
                        {
                            if (uncompleted != null)
                            {
                                upload_list.Add(kvPair.Key, uncompleted);
                                reupload_list.Add(uncompleted);
                            }
                            else
                            {
                                upload_list.Add(kvPair.Key, kvPair.Value);
                            }
                        }
                    }

                }
                // Starts from every remote file and removes the reused and resumed ones; the rest
                // are deleted.
                delete_list = new List<Device.DeviceFile>(currentContent);
                foreach (var item in reuse_list)
                {
                    delete_list.Remove(item);
                }
                foreach (var item in reupload_list)
                {
                    delete_list.Remove(item);
                }
                return true;
            }

            /// <summary>
            /// For Adapi10 and Adapi20 players inserts Stop, then, when the task carries content,
            /// an upload of each item without retries followed by a custom play of the last .smil
            /// among them (index.smil at the root if none), and for Adapi20 a 5 s wait. Other APIs
            /// insert nothing; the login only proves the player reachable.
            /// </summary>
            private bool _execute_stopofstopthen(int idx)
            {
                Dictionary<string, Device.DeviceFile> syncingContent = (Dictionary<string, Device.DeviceFile>)this.m_TaskList[idx].Argument;
                List<Task> taskFollowingDelete = new List<Task>();
                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                if (this._api == Panda.DeviceApi.Adapi10
                    || this._api == Panda.DeviceApi.Adapi20)
                {
                    taskFollowingDelete.Add(Task.CreateStop());
                    if (syncingContent.Count > 0)
                    {
                        Device.DeviceFile playlist = new Device.DeviceFile("", "index.smil", Device.FileType.File);
                        foreach (var item in syncingContent)
                        {
                            if (item.Value.Name.EndsWith(".smil", StringComparison.OrdinalIgnoreCase))
                            {
                                playlist = item.Value;
                            }
                            taskFollowingDelete.Add(Task.CreateUpload(item.Key, item.Value, 0, false));
                        }
                        taskFollowingDelete.Add(Task.CreatePlayCunstom(playlist, false));
                    }
                    if (this._api == Panda.DeviceApi.Adapi20)
                    {
                        taskFollowingDelete.Add(Task.CreateWait(5000));
                    }
                }
                device.Logout();
                int insertIdx = idx + 1;
                foreach (var newtask in taskFollowingDelete)
                {
                    this.InsertTask(newtask, insertIdx++);
                }
                return true;
            }
            /// <summary>
            /// Fails when the job's firmware parses to a version older than the export requirement
            /// for its device type, logging the minimum version; an unparsable version skips the
            /// check. A successful login completes the step.
            /// </summary>
            private bool _execute_preaction(int retryIndex)
            {
                //check firmware version           
                Device.DeviceVersion devFirmware = Device.DeviceVersion.Parse(_firmwareVersion);
                Device.DeviceVersion requiredFirmware = LANPlayerStatus.ExportRequiredVersion(this._deviceType);
                if (devFirmware != null && devFirmware < requiredFirmware)
                {
                    _update_player_job_state(m_Type.ToString() + " Firmware is out of date.", retryIndex);
                    _update_player_job_log("Minimum required version: " + requiredFirmware.ToString());
                    return false;
                }

                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                device.Logout();
                return true;
            }
            /// <summary>
            /// Uploads the firmware as __update.pkg and starts the upgrade. On Adapi20 it then
            /// waits up to 5 minutes for the device to come back, without failing on timeout;
            /// otherwise, or when the upgrade call fails, it hands over to _upgrade_by_smil. A
            /// Delete task for the uploaded package is queued after the current index either way.
            /// </summary>
            private bool _execute_upgrade(int idx, int retryIndex)
            {
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);
                string firmware = (string)m_TaskList[idx].Argument;
                if (!System.IO.File.Exists(firmware))
                {
                    _update_player_job_state(m_Type.ToString() + " File not found: " + firmware, retryIndex);
                    return false;
                }
                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                try
                {
                    if (m_Abort)
                    {
                        return false;
                    }
                    _update_player_job_log("Firmware upload: " + firmware);
                    Device.DeviceFile uploadedFirmware = new Device.DeviceFile("", "__update.pkg", Device.FileType.File);
                    // The upload can be cut short through _is_abort, and it may update
                    // uploadedFirmware through ref with the device-side file.
                    if (!device.Upload(firmware, ref uploadedFirmware, this._is_abort))
                    {

                        _update_player_job_log("Firmware upload fail.");
                        return false;
                    }
                    _update_player_job_log("Firmware updating");

                    bool success = false;
                    var adapi20 = device as Adapi20.Console.Adapter;
                    if (adapi20 != null)
                    {
                        success = adapi20.Upgrade(uploadedFirmware);
                        if (success)
                        {
                            DateTime starttime = DateTime.Now;
                            DateTime now = DateTime.Now;
                            DateTime lastlogintime = DateTime.MinValue;
                            TimeSpan checkLoginInterval = new TimeSpan(0, 0, RebootRetryWaitTime);
                            TimeSpan allowedUpgradeTime = new TimeSpan(0, 5, 0);
                            while ((now - starttime) <= allowedUpgradeTime)//fail 5mins
                            {
                                if (m_Abort)
                                {
                                    break;
                                }
                                Thread.Sleep(1000);//主动入睡降低线程优线级
                                // lastlogintime starts at MinValue, so the first check runs after
                                // the first 1 s sleep and then about every 30 s, roughly ten
                                // checks within the 5 minute window.
                                if ((now - lastlogintime) >= checkLoginInterval && adapi20 != null)
                                {
                                    Device.IDeviceDriver deviceTemp = _login();
                                    try
                                    {
                                        // A login that works after the upgrade started only ends
                                        // the wait when IsDeviceRebootCompleted confirms it
                                        // against the original session.
                                        if (deviceTemp != null)//can login is meaning that the device has restart!
                                        {
                                            var adapi20Temp = deviceTemp as Adapi20.Console.Adapter;
                                            if (adapi20Temp != null && adapi20Temp.IsDeviceRebootCompleted(adapi20))
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    catch { }
                                    finally
                                    {
                                        if (deviceTemp != null)
                                        {
                                            deviceTemp.Logout();
                                        }
                                    }
                                    lastlogintime = now;//update of last login time
                                }
                                now = DateTime.Now;
                            }
                        }
                    }
                    if (!success)
                    {
                        // idx is passed by ref, so the Delete below lands after any tasks the
                        // fallback may have placed after this one.
                        success = _upgrade_by_smil(_playerID, firmware, uploadedFirmware, ref idx);
                    }

                    // With an Upgrade at index 0 of a one-task list, position 1 is at the end and
                    // the Delete is appended.
                    InsertTask(Task.CreateDelete(new Device.DeviceFile[] { uploadedFirmware }), idx = idx + 1);
                    return success;
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    device.Logout();
                }
            }
            /// <summary>
            /// Waits the number of milliseconds stored in the task, polling every 500 ms; 5000 ms
            /// is about ten polls. An abort ends the wait early and still returns true, leaving the
            /// stop to the task loop's own check.
            /// </summary>
            private bool _execute_wait(int idx, int retryIndex)
            {
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);
                int msec = (int)m_TaskList[idx].Argument;
                DateTime mark = DateTime.Now;
                TimeSpan span = new TimeSpan(0, 0, 0, 0, msec);
                _update_player_job_log("Waiting");
                while (DateTime.Now - mark < span)
                {
                    if (m_Abort)
                    {
                        break;
                    }
                    Thread.Sleep(500);
                }
                return true;
            }
            /// <summary>
            /// Applies the setting name/value map from the task; only Adapi20 players receive it,
            /// while other APIs just log in and out and succeed.
            /// </summary>
            private bool _execute_configurate(int idx, int retryIndex)
            {
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);
                Dictionary<string, string> config = (Dictionary<string, string>)m_TaskList[idx].Argument;
                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                if (m_Abort)
                {
                    return false;
                }
                if (this._api == Panda.DeviceApi.Adapi20)
                {
                    var dev20 = device as Adapi20.Console.Adapter;
                    if (dev20 == null)
                    {
                        return false;
                    }
                    if (!dev20.ChangeConfig(config))
                    {
                        return false;
                    }
                }
                device.Logout();
                return true;
            }
            /// <summary>
            /// Reboots and waits for the player to come back. The task argument is
            /// object[]{seconds, force, host}; seconds is clamped to [30, 600], so 150 stays 150
            /// and 10 becomes 30. Returns true once the player is located, even if the later logins
            /// all fail.
            /// </summary>
            private bool _execute_reboot(int idx, int retryIndex)
            {
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);
                object[] _Argument = (object[])m_TaskList[idx].Argument;
                int seconds = (int)_Argument[0];
                bool force = (bool)_Argument[1];
                string host = (string)_Argument[2];

                // The window starts before the forced reboot, so its 10 s pause counts against the
                // wait.
                DateTime mark = DateTime.Now;
                if (seconds < LANPlayerManager.RebootRetryWaitTime)
                {
                    seconds = LANPlayerManager.RebootRetryWaitTime;
                }
                if (seconds > 600)
                {
                    seconds = 600;
                }
                TimeSpan span = new TimeSpan(0, 0, seconds);
                Device.IDeviceDriver device = null;
                if (force)
                {
                    _update_player_job_log("Forcing reboot");
                    device = _login();
                    if (device == null)
                    {
                        return false;
                    }
                    if (!device.Reboot())
                    {
                        return false;
                    }
                    // 20 sleeps of 500 ms give the device about 10 s to go down before polling
                    // starts.
                    for (int sleepcounter = 0; sleepcounter < 20; sleepcounter++)
                    {
                        if (m_Abort)
                        {
                            break;
                        }
                        Thread.Sleep(500);
                    }
                    device = null;
                }
                //reset player ip
                if (!this._host.Equals(host))
                {
                    _update_player_address(host, 80);
                }
                _update_player_job_log("Waiting reboot");
                // Tries _locate about every 10 s, so a 150 s window allows roughly 14 attempts.
                while (DateTime.Now - mark < span)
                {
                    if (m_Abort)
                    {
                        break;
                    }
                    device = _locate();
                    if (device != null)
                    {
                        break;
                    }
                    for (int sleepcounter = 0; sleepcounter < 20; sleepcounter++)
                    {
                        if (m_Abort)
                        {
                            break;
                        }
                        Thread.Sleep(500);
                    }
                }

                if (m_Abort)
                {
                    return false;
                }
                if (device == null)
                {
                    _update_player_job_state(m_Type.ToString() + " Player not found", retryIndex);
                    return false;
                }
                // Up to 20 logins 500 ms apart let the device finish starting; the result does not
                // change the return value.
                for (int sleepcounter = 0; sleepcounter < 20; sleepcounter++)
                {
                    if (m_Abort)
                    {
                        break;
                    }
                    device = _login();
                    if (device != null)
                    {
                        device.Logout();
                        break;
                    }
                    Thread.Sleep(500);
                }

                return true;
            }
            /// <summary>
            /// Reads all settings from an Adapi10 or Adapi20 player and reports them as a property
            /// set with name, firmware and the current password. Without a UPnP description nothing
            /// is reported but the step still succeeds; any other API fails.
            /// </summary>
            private bool _execute_get_settings(int idx, int retryIndex)
            {
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);
                _update_player_job_log("Get settings");

                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                if (m_Abort)
                {
                    return false;
                }
                switch (this._api)
                {
                    case ZennoLix.Panda.DeviceApi.Adapi20:
                    case ZennoLix.Panda.DeviceApi.Adapi10:
                        {
                            Dictionary<string, string> pairs = new Dictionary<string, string>();
                            string playername = string.Empty;
                            string model = string.Empty;
                            //call xmp API
                            string[] settings = device.GetSettings();
                            // The device returns a flat name/value array: [a, 1, b, 2] becomes {a:
                            // 1, b: 2}; an odd trailing name is dropped, and a repeated name makes
                            // Add throw.
                            for (int i = 0; (i + 1) < settings.Length; i += 2)
                            {
                                pairs.Add(settings[i], settings[i + 1]);
                            }

                            var desc = Net.UpnpDeviceParser.Parse(device.UpnpDescriptionUri());
                            if (desc != null)
                            {
                                // The player name comes from info.playerName when present, else
                                // from the UPnP nickname.
                                if (pairs.ContainsKey("info.playerName"))
                                {
                                    playername = pairs["info.playerName"];
                                }
                                else if (desc != null)
                                {
                                    playername = desc.IANickname;
                                }

                                if (desc != null)
                                {
                                    model = desc.Device.ModelNumber;
                                }

                                var playerProperty = PlayerPropertyUtility.CreateEntity(_playerID, _deviceType);
                                foreach (var pair in pairs)
                                {
                                    // Names with no matching PropertyType are left out of the
                                    // reported set.
                                    PropertyType p = playerProperty.ConvertToPropertyType(pair.Key);
                                    if (p != PropertyType.Unknnown)
                                    {
                                        playerProperty.AddOrUpdate(p, pair.Value);
                                    }
                                }
                                playerProperty.AddOrUpdate(PropertyType.PlayerName, playername);
                                playerProperty.AddOrUpdate(PropertyType.Password, _password);
                                if (PlayerSettingUpdated != null)
                                {
                                    // The firmware version sent is the one this job was created
                                    // with, not a fresh reading.
                                    PlayerSettingUpdated(this, new PlayerSettingEventArgs(_playerID, playername, _firmwareVersion, playerProperty));
                                }
                            }
                            break;
                        }
                    default:
                        {
                            return false;
                        }
                }
                device.Logout();
                return true;
            }
            /// <summary>
            /// Stops playback on an Adapi10 player; an Adapi20 player is only logged in and out
            /// here, and other APIs fail.
            /// </summary>
            private bool _execute_stop(int idx, int retryIndex)
            {
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);
                _update_player_job_log("Stop playback.");
                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }

                if (m_Abort)
                {
                    return false;
                }
                switch (this._api)
                {
                    case Panda.DeviceApi.Adapi10:
                        var xmp = (Device.XmpApi)device;
                        if (xmp == null)
                        {
                            return false;
                        }
                        if (!xmp.Stop())
                        {
                            return false;
                        }
                        device.Logout();
                        break;
                    case Panda.DeviceApi.Adapi20:
                        device.Logout();
                        break;
                    default:
                        return false;
                }
                return true;
            }
            /// <summary>
            /// Plays one file from the task argument object[]{file, background}. Adapi10 honours
            /// the background flag and waits 3 s more on T410_RK3188_NoX264; Adapi20 calls
            /// PlayCustom with the file only; other APIs fail.
            /// </summary>
            private bool _execute_play_custom(int idx)
            {
                var _Argument = (object[])m_TaskList[idx].Argument;
                Device.DeviceFile file = (Device.DeviceFile)_Argument[0];
                bool background = (bool)_Argument[1];
                _update_player_job_log("Play " + file.Name);
                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                if (m_Abort)
                {
                    return false;
                }
                switch (_api)
                {
                    case Panda.DeviceApi.Adapi10:
                        var xmp = (Device.XmpApi)device;
                        if (xmp == null)
                        {
                            return false;
                        }
                        xmp.Play(file, background);
                        if (_family == Panda.DeviceHardwareFamily.T410_RK3188_NoX264)
                        {
                            //因為t410會放兩次,所以放進sleep讓第一次的放完，因為目前沒有api可以讓在play subfile完後再back to background
                            Thread.Sleep(3000);
                        }
                        break;
                    case Panda.DeviceApi.Adapi20:
                        {
                            var adapi = (Adapi20.Console.Adapter)device;
                            if (adapi == null)
                            {
                                return false;
                            }
                            if (!adapi.PlayCustom(file))
                            {
                                return false;
                            }
                            break;
                        }
                    default:
                        return false;
                }

                device.Logout();
                return true;
            }
            /// <summary>
            /// Restarts playback of /index.smil; Adapi10 does not check the play result, Adapi20
            /// fails the step when play returns false.
            /// </summary>
            private bool _execute_play()
            {
                _update_player_job_log("Resume playback.");

                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                if (m_Abort)
                {
                    return false;
                }
                switch (_api)
                {
                    case Panda.DeviceApi.Adapi10:
                        var xmp = (Device.XmpApi)device;
                        if (xmp == null)
                        {
                            return false;
                        }
                        xmp.Play(new Device.DeviceFile("/", "index.smil", Device.FileType.File));
                        break;
                    case Panda.DeviceApi.Adapi20:
                        {
                            var adapi = (Adapi20.Console.Adapter)device;
                            if (adapi == null)
                            {
                                return false;
                            }
                            if (!adapi.Play(new Device.DeviceFile("/", "index.smil", Device.FileType.File)))
                            {
                                return false;
                            }
                            break;
                        }
                    default:
                        return false;
                }

                device.Logout();
                return true;
            }

            /// <summary>
            /// Switches an Adapi20 player to WAN mode; any other driver fails the step.
            /// </summary>
            private bool _execute_set_wan()
            {
                _update_player_job_log("Set WAN.");

                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                if (m_Abort)
                {
                    return false;
                }

                var adapi = device as Adapi20.Console.Adapter;
                if (adapi == null)
                {
                    return false;
                }
                if (!adapi.SetWanMode())
                {
                    return false;
                }

                device.Logout();
                return true;
            }
            /// <summary>
            /// Switches an Adapi20 player to cloud mode with the app start text from the task. A
            /// failed login leaves device null, which the as cast turns into null, so the step
            /// fails.
            /// </summary>
            private bool _execute_set_cloud(int idx)
            {
                Device.IDeviceDriver device = null;
                device = this._login();
                if (m_Abort)
                {
                    return false;
                }
                var adapi = device as Adapi20.Console.Adapter;
                if (adapi == null)
                {
                    return false;
                }
                string appstart = (string)this.m_TaskList[idx].Argument;
                if (!adapi.SetCloudMode(appstart))
                {
                    return false;
                }
                device.Logout();
                return true;
            }
            /// <summary>
            /// Reads system info from an Adapi20 player and reports it to the manager after logging
            /// out; other drivers fail.
            /// </summary>
            private bool _execute_get_systeminfo()
            {
                _update_player_job_log("Get Player System Info.");
                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                if (m_Abort)
                {
                    return false;
                }
                var adapi = device as Adapi20.Console.Adapter;
                if (adapi == null)
                {
                    return false;
                }
                Adapi20.Console.PlayerSystemInfo playerInfo;
                if (!adapi.GetSystemInfo(out playerInfo))
                {
                    return false;
                }
                //logout
                device.Logout();
                //update player status
                _update_player_system_info(playerInfo);
                return true;
            }

            /// <summary>
            /// Reads care info from an Adapi20 player and reports it; the finally block logs out on
            /// every path after login.
            /// </summary>
            private bool _excute_export_iadeacareinfo()
            {
                _update_player_job_log("Get Player ZennoLixCare Info.");
                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                if (m_Abort)
                {
                    return false;
                }
                try
                {
                    var adapi = device as Adapi20.Console.Adapter;
                    if (adapi == null)
                    {
                        return false;
                    }
                    Adapi20.Console.ZennoLixCareInfo info;
                    if (!adapi.GetZennoLixCareInfo(out info))
                    {
                        return false;
                    }
                    _update_player_iadeacareinfo(info);
                    return true;
                }
                finally
                {
                    device.Logout();
                }
            }
            /// <summary>
            /// Deletes the files listed in the task after logging each one; an empty list still
            /// needs a successful login and then succeeds.
            /// </summary>
            private bool _execute_delete(int idx, int retryIndex)
            {
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);
                var files = (Device.DeviceFile[])m_TaskList[idx].Argument;
                foreach (var f in files)
                {
                    _update_player_job_log("Delete: " + f.FullName);
                }
                Device.IDeviceDriver device = null;
                device = _login();
                if (device == null)
                {
                    return false;
                }
                if (m_Abort)
                {
                    return false;
                }
                if (files.Length > 0)
                {
                    if (!device.DeleteFiles(files))
                    {
                        return false;
                    }
                }
                //logout
                device.Logout();
                return true;
            }
            /// <summary>
            /// Uploads one file from the task argument object[]{source, target, retry, resume}. On
            /// failure with retries left, a new Upload with one fewer retry and resume set is
            /// inserted next and this step succeeds, so retry 3 allows up to four tries; with none
            /// left the attempt fails. Only Adapi10 and Adapi20 players are handled.
            /// </summary>
            private bool _execute_upload(int idx, int retryIndex)
            {
                _update_player_job_state(m_Type.ToString() + " " + (idx + 1).ToString() + "/" + m_TaskList.Count.ToString(), retryIndex);
                object[] _Argument = (object[])m_TaskList[idx].Argument;
                FileInfo file = new FileInfo((string)_Argument[0]);
                // Cloned so the ref upload cannot change the target stored in the task, which a
                // later attempt reuses.
                Device.DeviceFile target = ((Device.DeviceFile)_Argument[1]).Clone();
                int retry = (int)_Argument[2];
                bool resume = (bool)_Argument[3];
                Device.IDeviceDriver device = null;
                _update_player_job_log("Upload: " + target + " " + file);
                device = _login();
                if (device == null)
                {
                    return false;
                }
                if (this._api == Panda.DeviceApi.Adapi10
                    || this._api == Panda.DeviceApi.Adapi20)
                {
                    Device.DeviceFile _target = target;
                    bool success = false;
                    // T410_RK3188_NoX264 players use the XmpApi upload overload that takes an
                    // extra numeric argument.
                    if (this._family == Panda.DeviceHardwareFamily.T410_RK3188_NoX264)
                    {
                        if (((Device.XmpApi)device).Upload(file.FullName, _target, 716800, this._is_abort))
                        {
                            success = true;
                        }
                    }
                    else
                    {
                        if (device.Upload(file.FullName, ref _target, this._is_abort))
                        {
                            success = true;
                        }
                    }
                    if (!success)
                    {

                        if (retry > 0)
                        {
                            // The retry targets _target as left by the failed upload, so it
                            // continues on the same device-side file.
                            InsertTask(Task.CreateUpload(file.FullName, _target, retry - 1, true), idx + 1);
                        }
                        else
                        {
                            _update_player_job_state(m_Type.ToString() + " Failed", retryIndex);
                            return false;
                        }
                    }
                }
                else
                {
                    return false;
                }
                device.Logout();
                return true;
            }
            private bool _execute_locate()
            {
                /*
                 * 改為登入即證明online
                 */
                Device.IDeviceDriver device = _login();
                // A successful login is the whole check; the login itself reports the online
                // state.
                if (device == null)
                {
                    return false;
                }
                device.Logout();
                return true;
            }
            #endregion

            #region PlayerJob private static mothod
            /// <summary>
            /// Passed to uploads as a callback so they can stop mid-transfer when the job is
            /// aborted.
            /// </summary>
            private bool _is_abort()
            {
                return m_Abort;
            }
            /// <summary>
            /// Compares two times in UTC down to whole seconds: 12:00:05.9 and 12:00:05.1 match,
            /// 12:00:05.9 and 12:00:06.0 do not.
            /// </summary>
            private static bool _compare_mtime(DateTime t1, DateTime t2)
            {
                DateTime utc1 = t1.ToUniversalTime();
                DateTime utc2 = t2.ToUniversalTime();
                return (utc1.Year == utc2.Year
                   && utc1.Month == utc2.Month
                   && utc1.Day == utc2.Day
                   && utc1.Hour == utc2.Hour
                   && utc1.Minute == utc2.Minute
                   && utc1.Second == utc2.Second);
            }

            #endregion
        }

        /// <summary>
        /// Step kinds a job can run. Locate through GetZennoLixCareInfo act on the device directly,
        /// PreAction through PostAction check or expand into further steps, and the Export kinds
        /// save diagnostics to files; SyncTimeUtc and ChangePassword reach the default branch of
        /// _execute and fail.
        /// </summary>
        private enum TaskType
        {
            GetSettings,
            SyncTimeUtc,
            ChangePassword,
            Locate,
            Upload,
            Delete,
            Play,
            PlayCustom,
            Stop,
            Reboot,
            Upgrade,
            Config,
            Wait,
            SetWAN,
            SetCloud,
            GetSystemInfo,
            GetZennoLixCareInfo,
            //
            PreAction,
            StopOfStopThen,
            RollCall_StopThen,
            RollCall_PlayAnd,
            PostAction,
            //
            ExportConfig,
            ExportActiveSmil,
            ExportDeviceInfo,
            ExportDeviceScreenshot,
        }
        /// <summary>
        /// One job step: a kind plus an untyped argument whose shape each factory fixes and the
        /// matching executor casts back, e.g. Upload object[]{string, DeviceFile, int, bool} or
        /// Reboot object[]{int, bool, string}. A factory and its executor must change together.
        /// </summary>
        private sealed class Task
        {
            private TaskType m_Type;
            private object m_Argument;

            public TaskType Type { get { return m_Type; } }
            public object Argument { get { return m_Argument; } }

            private Task(TaskType type, object argument)
            {
                m_Type = type;
                m_Argument = argument;
            }
            public override string ToString()
            {
                return m_Type.ToString();
            }
            /// <summary>
            /// retry is how many further attempts the Upload step may insert for itself after a
            /// failure.
            /// </summary>
            public static Task CreateUpload(String source, Device.DeviceFile target, int retry, bool resume)
            {
                return new Task(TaskType.Upload, new object[] { source, target, retry, resume });
            }
            public static Task CreateDelete(Device.DeviceFile[] files)
            {
                return new Task(TaskType.Delete, files);
            }
            public static Task CreateStop()
            {
                return new Task(TaskType.Stop, null);
            }
            public static Task CreateGetSystemInfo()
            {
                return new Task(TaskType.GetSystemInfo, null);
            }
            internal static Task CreateGetZennoLixCareInfo()
            {
                return new Task(TaskType.GetZennoLixCareInfo, null);
            }
            public static Task CreateSetWAN()
            {
                return new Task(TaskType.SetWAN, null);
            }
            public static Task CreateSetCloud(string appstart)
            {
                return new Task(TaskType.SetCloud, appstart);
            }
            public static Task CreatePlay()
            {
                return new Task(TaskType.Play, null);
            }
            public static Task CreatePlayCunstom(Device.DeviceFile file, bool background)
            {
                return new Task(TaskType.PlayCustom, new object[] { file, background });
            }

            public static Task CreateLocate()
            {
                return new Task(TaskType.Locate, null);
            }
            public static Task CreateGetSettings()
            {
                return new Task(TaskType.GetSettings, null);
            }
            /// <summary>
            /// The executor clamps seconds to between 30 and 600, and newip is the host the player
            /// is expected to return at.
            /// </summary>
            public static Task CreateReboot(int seconds, bool force, string newip)
            {
                return new Task(TaskType.Reboot, new object[] { seconds, force, newip });
            }
            public static Task CreateConfig(Dictionary<string, string> nameValue)
            {
                return new Task(TaskType.Config, nameValue);
            }
            public static Task CreateUpgrade(string firmware)
            {
                return new Task(TaskType.Upgrade, firmware);
            }

            /// <summary>
            /// Milliseconds, stored boxed and unboxed as int by _execute_wait.
            /// </summary>
            public static Task CreateWait(int milliseconds)
            {
                return new Task(TaskType.Wait, milliseconds);
            }
            public static Task CreatePreAction()
            {
                return new Task(TaskType.PreAction, null);
            }
            /// <summary>
            /// Empty content makes StopOfStopThen insert only Stop, plus the Wait for Adapi20
            /// players.
            /// </summary>
            public static Task CreateStopOfStopThen()
            {
                return CreateStopOfStopThen(new Dictionary<string, Device.DeviceFile>());
            }
            /// <summary>
            /// Content that StopOfStopThen uploads before its custom play.
            /// </summary>
            public static Task CreateStopOfStopThen(Dictionary<string, Device.DeviceFile> contents_of_syncing)
            {
                return new Task(TaskType.StopOfStopThen, contents_of_syncing);
            }
            /// <summary>
            /// Local-path-to-target map that is compared with the device's files; stale files are
            /// deleted before uploads.
            /// </summary>
            public static Task CreateRollCallStopThen(Dictionary<string, Device.DeviceFile> contents_to_sync)
            {
                return new Task(TaskType.RollCall_StopThen, contents_to_sync);
            }
            /// <summary>
            /// Same map shape as RollCall_StopThen, but deletions run after the new playlist plays.
            /// </summary>
            public static Task CreateRollCallPlayAnd(Dictionary<string, Device.DeviceFile> contents_to_sync)
            {
                return new Task(TaskType.RollCall_PlayAnd, contents_to_sync);
            }
            public static Task CreatePostAction()
            {
                return new Task(TaskType.PostAction, null);
            }

            /// <summary>
            /// The four Export factories share the object[]{filepath, logger} shape, and a null
            /// logger turns off their trace output.
            /// </summary>
            public static Task CreateExportConfig(string filepath, TraceListener logger)
            {
                return new Task(TaskType.ExportConfig, new object[] { filepath, logger });
            }
            public static Task CreateExportActiveSmil(string filepath, TraceListener logger)
            {
                return new Task(TaskType.ExportActiveSmil, new object[] { filepath, logger });
            }

            public static Task CreateExportDeviceInfo(string filepath, TraceListener logger)
            {
                return new Task(TaskType.ExportDeviceInfo, new object[] { filepath, logger });
            }
            public static Task CreateExportDeviceScreenshot(string filepath, TraceListener logger)
            {
                return new Task(TaskType.ExportDeviceScreenshot, new object[] { filepath, logger });
            }
        }
        #endregion
    }
}
