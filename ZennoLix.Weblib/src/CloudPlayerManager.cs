/*
 * Keeps a map of cloud player status by player id, updated by a background thread and by content
 * assignments. GetInstance builds the single instance, Start launches the monitor thread and Close
 * stops it. Each monitor pass reads player info from every registered server, adds, updates, marks
 * offline or removes map entries, and at times purges offline players sharing a GetMac value with
 * an online one. Status events are raised on thread-pool tasks, and SetContentToPlayer briefly
 * waits for a pass to settle an Unknown online state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Event payload pairing the kind of change with the status object it concerns.
    /// </summary>
    public class CloudPlayerStatusChangeEvent : EventArgs
    {
        public PlayerChangeMode Mode { get; private set; }
        public CloudPlayerStatus Status { get; private set; }
        public CloudPlayerStatusChangeEvent(PlayerChangeMode mode, CloudPlayerStatus status)
        {
            this.Mode = mode;
            this.Status = status;
        }
    }

    /// <summary>
    /// Singleton owning the status map and the monitor thread; the constructor only creates the
    /// thread, so nothing is polled until Start is called.
    /// </summary>
    public class CloudPlayerManager
    {
        private static CloudPlayerManager c_Instance;
        /// <summary>
        /// Seconds to wait between monitor passes: NORMAL when the map has entries, NO_PLAYER when
        /// it is empty, with DOWNLOADING and OFFLINE applied as upper limits during the wait.
        /// </summary>
        private const int MONITOR_PLAYER_FREQUENCY_SECOND_NORMAL = 30;
        private const int MONITOR_PLAYER_FREQUENCY_SECOND_DOWNLOADING = 5;
        private const int MONITOR_PLAYER_FREQUENCY_SECOND_OFFLINE = 30;
        private const int MONITOR_PLAYER_FREQUENCY_SECOND_NO_PLAYER = 5;
        private Thread _playerMoniterThread = null;
        private bool _isFinilizing = false;
        public static CloudPlayerManager GetInstance()
        {
            if (c_Instance == null)
            {
                c_Instance = new CloudPlayerManager();
            }
            return c_Instance;
        }

        public event PlayerStatusChangedEventHandler PlayerStatusChanged;
        public delegate void PlayerStatusChangedEventHandler(object sender, CloudPlayerStatusChangeEvent args);
        private void OnPlayerStatusChange(PlayerChangeMode mode, CloudPlayerStatus status)
        {
            if (PlayerStatusChanged != null)
            {
                PlayerStatusChanged(this, new CloudPlayerStatusChangeEvent(mode, status));
            }
        }

        /// <summary>
        /// Used twice: a heartbeat older than this on the server's clock means Offline, and a
        /// server still failing this long after a player's last successful read marks that player
        /// Offline.
        /// </summary>
        private static readonly TimeSpan S_TIMESPAN_OFFLINE = new TimeSpan(hours: 0, minutes: 5, seconds: 0);
        /// <summary>
        /// Content that still differs from its assignment this long after assignment, by server
        /// time, is reported as Error rather than Downloading.
        /// </summary>
        private static readonly TimeSpan S_TIMESPAN_CONTENT_DOWNLOAD_LIMIT = new TimeSpan(hours: 12, minutes: 0, seconds: 0);
        
        /// <summary>
        /// Monitor updates swap in new objects, while SetContentToPlayer, offline marking and
        /// unchanged refreshes modify the stored object in place, so an earlier reference may or
        /// may not see later changes.
        /// </summary>
        private ConcurrentDictionary<Guid, CloudPlayerStatus> _mapPlayerStatus = new ConcurrentDictionary<Guid, CloudPlayerStatus>();

        private CloudPlayerManager() 
        {
            _playerMoniterThread = new Thread(_moniter_player) { IsBackground = true };
        }

        /// <summary>
        /// Call once; Thread.Start throws ThreadStateException on a thread already started.
        /// </summary>
        public void Start()
        {
            _playerMoniterThread.Start();
        }

        /// <summary>
        /// Sets the stop flag and polls every 50 ms until the thread ends; the thread sees the flag
        /// only at its 100 ms wait steps, so its first 5 s sleep or a running pass finishes first.
        /// If Start was never called this returns at once.
        /// </summary>
        public void Close()
        {
            _isFinilizing = true;
            while (_playerMoniterThread.IsAlive)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Returns the server's reply, or an empty string when serverId is not registered. A
        /// non-empty reply counts as success, and the local entry is adjusted at once instead of
        /// waiting for the next pass.
        /// </summary>
        public string SetContentToPlayer(Guid serverId, string contentId, Guid playerId)
        {
            var cloudServerInfo = CloudServerManager.GetInstance().GetCloudServerInfo(serverId);
            if (cloudServerInfo == null)
            {
                return string.Empty;
            }
            var apiOutput = cloudServerInfo.Server.SetContentToPlayer(contentId, playerId);
            if (!string.IsNullOrEmpty(apiOutput))
            {
                //先將狀態改變
                CloudPlayerStatus setStatus;
                // A player not yet in the map starts as Unknown, which wakes the monitor early and
                // triggers the wait below.
                if (!_mapPlayerStatus.TryGetValue(playerId, out setStatus))
                {
                    setStatus = new CloudPlayerStatus() { ID = playerId, ServerID = serverId, AssignedContentID = contentId, OnlineStatus = CloudPlayerOnlineStatus.Unknown, LastMonitorTime = DateTime.UtcNow };
                }
                var newStatus = _mapPlayerStatus
                    .AddOrUpdate(playerId, setStatus, (existKey, existStatus)=>
                    {
                        // A new server resets the online state to Unknown since it was measured on
                        // the old server; on the same server a new content id marks the player
                        // Downloading. The stored object is changed in place.
                        if (existStatus.ServerID != serverId)
                        {
                            existStatus.ServerID = serverId;
                            existStatus.OnlineStatus = CloudPlayerOnlineStatus.Unknown;
                        }
                        else if (existStatus.AssignedContentID != contentId)
                        {
                            existStatus.ContentStatus = CloudPlayerContentStatus.Downloading;
                        }
                        existStatus.AssignedContentID = contentId;
                        return existStatus;
                    });

                //確認有無確實更新狀態 (最多等3秒)
                var waitTime = 0;
                // An Unknown entry ends the monitor's wait within about 100 ms; that pass stores a
                // replacement object, so the entry is re-read from the map each step. After 30
                // steps (3000 ms) the method returns regardless.
                while (waitTime < 3000 && newStatus.OnlineStatus == CloudPlayerOnlineStatus.Unknown)
                {
                    Thread.Sleep(100);
                    waitTime += 100;

                    CloudPlayerStatus tmpStatus;
                    if (_mapPlayerStatus.TryGetValue(playerId, out tmpStatus))
                    {
                        newStatus = tmpStatus;
                    }
                }
            }
            return apiOutput;
        }

        /// <summary>
        /// Local time of the last invalid-player sweep; starting at construction puts the first
        /// sweep about five minutes later.
        /// </summary>
        private DateTime _dateTimeMonitorInvalidPlayer = DateTime.Now;
        /// <summary>
        /// Sleeps 5 s, then repeats a status pass, an invalid-player sweep and an interruptible
        /// wait until Close sets the flag.
        /// </summary>
        private void _moniter_player()
        {
            System.Threading.Thread.Sleep(5000);

            while (!_isFinilizing)
            {
                _update_player_status();
                _remove_invalid_player();

                var sleepTimeStart = DateTime.Now;
                // Example: with players known the wait is 30 s; if any player becomes Downloading
                // the limit drops to 5 s measured from the wait's start. OFFLINE equals NORMAL, so
                // its check leaves 30 s unchanged.
                var sleepTimeSec = _mapPlayerStatus.Count > 0 ? MONITOR_PLAYER_FREQUENCY_SECOND_NORMAL : MONITOR_PLAYER_FREQUENCY_SECOND_NO_PLAYER;
                while (DateTime.Now.Subtract(sleepTimeStart) < new TimeSpan(hours: 0, minutes: 0, seconds: sleepTimeSec))
                {
                    if (_isFinilizing) { break; }
                    System.Threading.Thread.Sleep(100);
                    if (_mapPlayerStatus.Any(kvp => kvp.Value.OnlineStatus == CloudPlayerOnlineStatus.Unknown))
                    {
                        break;
                    }
                    if (_mapPlayerStatus.Any(kvp => kvp.Value.ContentStatus == CloudPlayerContentStatus.Downloading))
                    {
                        sleepTimeSec = Math.Min(sleepTimeSec, MONITOR_PLAYER_FREQUENCY_SECOND_DOWNLOADING);
                    }
                    if (_mapPlayerStatus.Any(kvp => kvp.Value.OnlineStatus == CloudPlayerOnlineStatus.Offline))
                    {
                        sleepTimeSec = Math.Min(sleepTimeSec, MONITOR_PLAYER_FREQUENCY_SECOND_OFFLINE);
                    }
                }
            }
        }

        /// <summary>
        /// Reads player info from every registered server, then sorts known and reported players
        /// into update, add, get-info-fail and remove groups and applies each to the map.
        /// </summary>
        private void _update_player_status()
        {
            Dictionary<Guid, CloudServer.CloudPlayerInfo> dicPlayerInfo = new Dictionary<Guid, CloudServer.CloudPlayerInfo>();
            Dictionary<Guid, DateTime> dicServerSuccess = new Dictionary<Guid, DateTime>();
            Dictionary<Guid, DateTime> dicServerFail = new Dictionary<Guid, DateTime>();

            foreach (var cloudServerInfo in CloudServerManager.GetInstance().AllCloudServerInfo)
            {
                IEnumerable<CloudServer.CloudPlayerInfo> playerInfo;
                // A server whose fetch throws is only recorded with the time; its players fall
                // under the get-info-fail rule below instead of being removed.
                try
                {
                    playerInfo = cloudServerInfo.Server.GetPlayerInfo().ToList();
                    dicServerSuccess.Add(cloudServerInfo.Uuid, DateTime.UtcNow);
                }
                catch (Exception)
                {
                    dicServerFail.Add(cloudServerInfo.Uuid, DateTime.UtcNow);
                    continue;
                }

                foreach (var info in playerInfo) //儲存資訊
                {
                    CloudServer.CloudPlayerInfo record;
                    if (dicPlayerInfo.TryGetValue(info.PlayerID, out record))
                    {
                        if (record.ContentAssignedTime < info.ContentAssignedTime)
                        {
                            //有player指向兩個server，以指定時間較晚的為主 (網站設定時會自動移除舊資訊，所以理論上這不太會發生)
                            dicPlayerInfo[info.PlayerID] = info;
                        }
                    }
                    else
                    {
                        dicPlayerInfo.Add(info.PlayerID, info);
                    }
                }
            }

            IEnumerable<CloudServer.CloudPlayerInfo> updatePlayerInfo = dicPlayerInfo.Values.Where(info => _mapPlayerStatus.ContainsKey(info.PlayerID));
            IEnumerable<CloudServer.CloudPlayerInfo> addPlayerInfo = dicPlayerInfo.Values.Where(info => !_mapPlayerStatus.ContainsKey(info.PlayerID));
            // Known players whose recorded server failed this pass and who no other server
            // reported; they are kept.
            List<Guid> playerIDGetInfoFail = _mapPlayerStatus.Values.Where(status => dicServerFail.ContainsKey(status.ServerID) && !dicPlayerInfo.ContainsKey(status.ID)).Select(status => status.ID).ToList();
            // Every other known player missing from all replies is removed, including players
            // whose server is no longer registered.
            List<Guid> playerIDToRemove = _mapPlayerStatus.Keys.Where(id => !dicPlayerInfo.ContainsKey(id) && !playerIDGetInfoFail.Contains(id)).ToList();

            //取回資訊後，更新狀態
            foreach (var info in updatePlayerInfo)
            {
                CloudPlayerStatus status;
                // The success time is found by the player's ServerID, which must equal the Uuid of
                // a server read successfully this pass or the lookup throws.
                if (_update_status_by_playerInfo(info, dicServerSuccess[info.ServerID], out status))
                {
                    System.Threading.Tasks.Task.Factory.StartNew(
                        () => OnPlayerStatusChange(PlayerChangeMode.Update, status));
                }
            }

            foreach (var info in addPlayerInfo)
            {
                CloudPlayerStatus status;
                if (_add_status_by_playerInfo(info, dicServerSuccess[info.ServerID], out status))
                {
                    System.Threading.Tasks.Task.Factory.StartNew(
                        () => OnPlayerStatusChange(PlayerChangeMode.Add, status));
                }
            }

            if (playerIDGetInfoFail.Count > 0)
            {
                SignApp.Web.Logger.SignStaticLogger.LogInfo("Players (get-info-fail): " + string.Join(",", playerIDGetInfoFail));
                foreach (var playerId in playerIDGetInfoFail)
                {
                    CloudPlayerStatus status;
                    // Example: a player last read 4 minutes before this failed fetch is left
                    // alone; at 6 minutes it is set Offline in place, and an Update event follows
                    // on every pass while the server keeps failing.
                    if (_mapPlayerStatus.TryGetValue(playerId, out status) &&
                        dicServerFail[status.ServerID] - status.LastMonitorTime > S_TIMESPAN_OFFLINE)//無法連接Server超過5分鐘
                    {
                        status.OnlineStatus = CloudPlayerOnlineStatus.Offline;
                        System.Threading.Tasks.Task.Factory.StartNew(
                            () => OnPlayerStatusChange(PlayerChangeMode.Update, status));
                    }
                }
            }

            if (playerIDToRemove.Count > 0)
            {
                SignApp.Web.Logger.SignStaticLogger.LogInfo("Players (to remove): " + string.Join(", ", playerIDToRemove));
                foreach (var playerId in playerIDToRemove)
                {
                    _remove_status_by_id(playerId);
                }
            }
        }
        
        /// <summary>
        /// TryAdd fails if the id was added meanwhile, for instance by SetContentToPlayer; nothing
        /// is then stored and false means no Add event.
        /// </summary>
        private bool _add_status_by_playerInfo(CloudServer.CloudPlayerInfo info, DateTime infoTime, out CloudPlayerStatus status)
        {
            status = new CloudPlayerStatus
                {
                    ID = info.PlayerID,
                    ServerID = info.ServerID,
                    AssignedContentID = info.AssignedContentID,
                    OnlineStatus = _get_online_status(info),
                    ContentStatus = _get_content_status(info),
                    LastMonitorTime = infoTime,

                    BaseInfoUpdateTime = info.BaseInfoUpdateTime,
                    Name = info.Name,
                    ModelName = info.ModelName,
                    ModelDescription = info.ModelDescription,
                };
            if (_mapPlayerStatus.TryAdd(info.PlayerID, status))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Throws InvalidOperationException when the player is no longer in the map.
        /// </summary>
        private bool _update_status_by_playerInfo(CloudServer.CloudPlayerInfo info, DateTime infoTime, out CloudPlayerStatus status)
        {
            CloudPlayerStatus originalStatus;
            if (!_mapPlayerStatus.TryGetValue(info.PlayerID, out originalStatus))
            {
                throw new InvalidOperationException();
            }
            status = new CloudPlayerStatus(originalStatus) 
            {   
                AssignedContentID = info.AssignedContentID,
                ContentStatus = _get_content_status(info),
                OnlineStatus = _get_online_status(info),

                BaseInfoUpdateTime = info.BaseInfoUpdateTime,
                Name = info.Name,
                ModelName = info.ModelName,
                ModelDescription = info.ModelDescription,
            };
            // The copy is swapped in with TryUpdate against the original, so a write from another
            // thread since the read wins and no event is raised. When nothing changed, the stored
            // entry's LastMonitorTime is refreshed and the copy is thrown away.
            if (!status.Equals(originalStatus))
            {
                // The copy constructor leaves LastMonitorTime unset, so it is filled here before
                // the copy is stored.
                status.LastMonitorTime = infoTime;
                if (_mapPlayerStatus.TryUpdate(info.PlayerID, status, originalStatus))
                {
                    return true;
                }
            }
            else
            {
                originalStatus.LastMonitorTime = infoTime;
            }
            return false;
        }

        /// <summary>
        /// With matching assigned and current content, Error if the server's latest script for the
        /// assigned id differs, else Normal (also when no id is assigned or the server is
        /// unregistered). Otherwise, assigned 13 hours before ServerTime gives Error and 2 hours
        /// gives Downloading.
        /// </summary>
        private CloudPlayerContentStatus _get_content_status(CloudServer.CloudPlayerInfo info)
        {
            if (info.ContentAssigned == info.ContentCurrent)
            {
                if (!string.IsNullOrEmpty(info.AssignedContentID))
                {
                    var serverInfo = CloudServerManager.GetInstance().GetCloudServerInfo(info.ServerID);
                    if (serverInfo != null)
                        if (serverInfo.Server.GetContentLatestScript(info.AssignedContentID) != info.ContentAssigned)
                            return CloudPlayerContentStatus.Error;
                }                    
                return CloudPlayerContentStatus.Normal;
            }
            else //內容不符
            {
                if (info.ServerTime - info.ContentAssignedTime > S_TIMESPAN_CONTENT_DOWNLOAD_LIMIT) //指定內容超過 S_TIMESPAN_CONTENT_DOWNLOAD_LIMIT
                {
                    return CloudPlayerContentStatus.Error;
                }
                return CloudPlayerContentStatus.Downloading;
            }
        }

        /// <summary>
        /// Both times come from the server, so the local clock plays no part; a heartbeat exactly 5
        /// minutes old still counts as Online.
        /// </summary>
        private CloudPlayerOnlineStatus _get_online_status(CloudServer.CloudPlayerInfo info)
        {
            if (info.ServerTime - info.Heartbeat <= S_TIMESPAN_OFFLINE)
            {
                return CloudPlayerOnlineStatus.Online;
            }
            return CloudPlayerOnlineStatus.Offline;
        }

        /// <summary>
        /// An event is raised only when this call removed the entry, so an absent id is ignored
        /// silently.
        /// </summary>
        private void _remove_status_by_id(Guid id)
        {
            CloudPlayerStatus status;
            if (_mapPlayerStatus.TryRemove(id, out status))
            {
                System.Threading.Tasks.Task.Factory.StartNew(
                    () => OnPlayerStatusChange(PlayerChangeMode.Remove, status));
            }
        }

        private static readonly TimeSpan S_TIMESPAN_MONITOR_INVALID_PLAYER = new TimeSpan(hours: 0, minutes: 5, seconds: 0);
        private void _remove_invalid_player()
        {
            var dtNow = DateTime.Now;
            if (dtNow - _dateTimeMonitorInvalidPlayer < S_TIMESPAN_MONITOR_INVALID_PLAYER)
            {
                return;
            }
            _dateTimeMonitorInvalidPlayer = dtNow;

            // Lower-cased GetMac values of Online players, so later matching ignores case.
            var onlineMacDict = _mapPlayerStatus.Where(kvp => kvp.Value.OnlineStatus == CloudPlayerOnlineStatus.Online)
                .ToDictionary(kvp => kvp.Key, kvp => SAWebHelper.GetMac(kvp.Key).ToLower());

            var invalidPlayerIdDict = new Dictionary<Guid, List<Guid>>();
            foreach (var kvp in _mapPlayerStatus)
            {
                var playerId = kvp.Key;
                var status = kvp.Value;
                // An Offline player whose GetMac value equals any Online player's is grouped under
                // its recorded server; Unknown players are never matched.
                if (!onlineMacDict.ContainsKey(playerId) && status.OnlineStatus == CloudPlayerOnlineStatus.Offline) //某server上的player未在線
                {
                    var mac = SAWebHelper.GetMac(playerId).ToLower();
                    if (onlineMacDict.ContainsValue(mac))//另一server有上線的player，則判定為invalid player
                    {
                        if (!invalidPlayerIdDict.ContainsKey(status.ServerID)) { invalidPlayerIdDict.Add(status.ServerID, new List<Guid>()); }
                        invalidPlayerIdDict[status.ServerID].Add(playerId);
                    }
                }
            }
            foreach (var kvp in invalidPlayerIdDict)
            {
                var server = CloudServerManager.GetInstance().GetCloudServerInfo(kvp.Key);
                if (server != null)
                {
                    // One Remove request per server, its single parameter element being the whole
                    // id list; local entries are dropped and events raised even when the server is
                    // unregistered.
                    server.Server.Remove(CloudServer.CloudServerFactory.CreateRemoveParams(server.Server, string.Empty, new List<object>() { kvp.Value }.ToArray()));
                }
                foreach (var playerId in kvp.Value)
                {
                    _remove_status_by_id(playerId);
                }
            }
        }
    }
}
