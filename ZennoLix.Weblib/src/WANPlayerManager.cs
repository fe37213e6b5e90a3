/*
 * Keeps an in-memory table of the players paired to the signage network, keyed by player ID, and
 * keeps it in step with the web service. A single process-wide instance starts a timer that
 * relists the players while the service is enabled and connected. The listing and the pair, rename
 * and unpair requests each run on a task, call a static adapter, and then add, update or remove
 * table entries. Every table change raises WanPlayerStatusChanged. Every request raises
 * WanPlayerJobStatusChanged once when it starts and once when it ends, on the thread that did the
 * work.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SignApp.Web.Logger;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// A player paired to the signage web service's network.
    /// </summary>
    public class WanPlayerStatus
    {
        /// <summary>
        /// Derives the online state once, from the time passed in, so a stored status never turns
        /// from Online to Offline by itself; it changes only when a newer listing or reply replaces
        /// the entry.
        /// </summary>
        internal WanPlayerStatus(SAWebPlayerContent content, DateTime nowUtc)
        {
            PlayerID = content.PlayerID;
            PlayerMac = content.PlayerMac;
            PlayerName = content.PlayerName;
            // A null channel becomes NullChannel, so GetOnlineState sees an empty string and gives
            // NoBundle.
            ChannelIndex = content.ChannelURL ?? WANPlayerManager.NullChannel;
            HeartBeat = content.HeartBeat;
            OnlineState = WANPlayerManager.GetOnlineState(ChannelIndex, HeartBeat, nowUtc);
        }

        public Guid PlayerID { get; private set; }
        public string PlayerMac { get; private set; }
        /// <summary>
        /// RenameAsync writes this in place on the stored instance when the service returns no
        /// player data.
        /// </summary>
        public string PlayerName { get; internal set; }
        /// <summary>
        /// The script the player plays; NullChannel when it has none.
        /// </summary>
        public string ChannelIndex { get; private set; }
        public string HeartBeat { get; private set; }
        public WanPlayerOnlineState OnlineState { get; private set; }

        /// <summary>
        /// Compares every field except PlayerID, because _set_player only compares two statuses
        /// stored under the same ID. A null other counts as different.
        /// </summary>
        internal bool IsSame(WanPlayerStatus other)
        {
            return other != null && PlayerMac == other.PlayerMac && PlayerName == other.PlayerName &&
                ChannelIndex == other.ChannelIndex && HeartBeat == other.HeartBeat && OnlineState == other.OnlineState;
        }
    }

    public class WanPlayerStatusChangeEvent : EventArgs
    {
        public WanPlayerStatusChangeEvent(PlayerChangeMode mode, WanPlayerStatus status)
        {
            Mode = mode;
            Status = status;
        }

        public PlayerChangeMode Mode { get; private set; }
        public WanPlayerStatus Status { get; private set; }
    }

    /// <summary>
    /// Progress of one request to the web service for a player (PlayerID empty for requests on
    /// the whole network). Request is what was asked for, e.g. the new name.
    /// </summary>
    public class WebRequestJobStatusChangeEventArgs : EventArgs
    {
        public Guid PlayerID { get; internal set; }
        public WebRequestJobCategory Category { get; internal set; }
        public WebRequestJobStatus Status { get; internal set; }
        public WebRequestJobErrorType ErrorType { get; internal set; }
        public string Description { get; internal set; }
        public int TotalSubTaskCount { get; internal set; }
        public int RemainingSubTaskCount { get; internal set; }
        public object Request { get; internal set; }

        /// <summary>
        /// True for Success, Fail, GiveUp and Cancel; a job still Processing is not finished.
        /// </summary>
        public bool IsFinished
        {
            get { return Status == WebRequestJobStatus.Success || Status == WebRequestJobStatus.Fail || Status == WebRequestJobStatus.GiveUp || Status == WebRequestJobStatus.Cancel; }
        }

        /// <summary>
        /// Both fault states are also finished states, so IsFault implies IsFinished; Cancel is
        /// finished but not a fault.
        /// </summary>
        public bool IsFault
        {
            get { return Status == WebRequestJobStatus.Fail || Status == WebRequestJobStatus.GiveUp; }
        }
    }

    /// <summary>
    /// The players paired to the web service's network: lists them (also every minute while the
    /// service is connected), pairs, renames and unpairs them. Each request runs on a worker
    /// thread and reports through WanPlayerJobStatusChanged; list changes come through
    /// WanPlayerStatusChanged.
    /// </summary>
    public class WANPlayerManager
    {
        /// <summary>
        /// Empty string, which GetChannelIndex also returns for an unknown player, so callers
        /// cannot tell an unknown player from one without a channel.
        /// </summary>
        public static readonly string NullChannel = string.Empty;
        /// <summary>
        /// Inclusive bound: a heartbeat exactly five minutes old still counts as online.
        /// </summary>
        internal static readonly TimeSpan OnlineHeartbeatAge = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Not readonly, but only the constructor reads it, so changing it after the instance
        /// exists does not alter the running timer.
        /// </summary>
        internal static TimeSpan RefreshInterval = TimeSpan.FromMinutes(1);

        public delegate void WanPlayerStatusChangedEventHandler(object sender, WanPlayerStatusChangeEvent args);
        public delegate void WanPlayerJobStatusChangedEventHandler(object sender, WebRequestJobStatusChangeEventArgs args);

        public event WanPlayerStatusChangedEventHandler WanPlayerStatusChanged;
        public event WanPlayerJobStatusChangedEventHandler WanPlayerJobStatusChanged;

        private static WANPlayerManager c_Instance;
        private static readonly object c_Lock = new object();

        /// <summary>
        /// Creates the instance on the first call, under c_Lock, so concurrent first calls share
        /// one instance and with it one refresh timer.
        /// </summary>
        public static WANPlayerManager GetInstance()
        {
            lock (c_Lock)
            {
                if (c_Instance == null)
                {
                    c_Instance = new WANPlayerManager();
                }
                return c_Instance;
            }
        }

        /// <summary>
        /// Player table keyed by PlayerID. Task and timer threads write it while callers read it at
        /// any time, hence the concurrent dictionary.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, WanPlayerStatus> _players = new ConcurrentDictionary<Guid, WanPlayerStatus>();
        private Timer _refreshTimer;

        private WANPlayerManager()
        {
            // The first tick comes one interval after creation, then one every interval; no
            // listing runs at construction.
            _refreshTimer = new Timer(_refresh, null, RefreshInterval, RefreshInterval);
        }

        public ReadOnlyCollection<WanPlayerStatus> PlayerStatus
        {
            // Builds a new list on each read, so callers get a snapshot that later table changes
            // do not alter; the status objects themselves are shared with the table.
            get { return new ReadOnlyCollection<WanPlayerStatus>(_players.Values.ToList()); }
        }

        public string GetChannelIndex(Guid playerID)
        {
            WanPlayerStatus status;
            return _players.TryGetValue(playerID, out status) ? status.ChannelIndex : NullChannel;
        }

        /// <summary>
        /// Stops only the refresh timer. The singleton field keeps this instance, so GetInstance
        /// still returns it afterwards, now without periodic refresh. A second Close does nothing
        /// because the field is nulled.
        /// </summary>
        public void Close()
        {
            if (_refreshTimer != null)
            {
                _refreshTimer.Dispose();
                _refreshTimer = null;
            }
        }

        /// <summary>
        /// Online needs a channel and a heartbeat at most five minutes old; a player without a
        /// channel has NoBundle.
        /// </summary>
        internal static WanPlayerOnlineState GetOnlineState(string channelIndex, string heartbeat, DateTime nowUtc)
        {
            // Checked first: a player without a channel is NoBundle whatever its heartbeat.
            if (string.IsNullOrEmpty(channelIndex)) { return WanPlayerOnlineState.NoBundle; }
            DateTime time;
            long ms;
            // A heartbeat made only of digits is read as Unix milliseconds. Any other heartbeat is
            // tried as date text, taken as UTC when it has no zone. A null or unreadable heartbeat
            // gives Offline.
            if (long.TryParse(heartbeat, out ms))
            {
                time = DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
            }
            else if (!DateTime.TryParse(heartbeat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out time))
            {
                return WanPlayerOnlineState.Offline;
            }
            // Example: a heartbeat 4 minutes before nowUtc gives Online, and one 6 minutes before
            // gives Offline. A heartbeat later than nowUtc has a negative age, which is within the
            // bound, so it gives Online.
            return nowUtc - time <= OnlineHeartbeatAge ? WanPlayerOnlineState.Online : WanPlayerOnlineState.Offline;
        }

        #region Requests

        public Task GetPlayersAsync()
        {
            return Task.Factory.StartNew(() =>
            {
                // The listing is reported under the HeartBeat category with an empty player ID,
                // because it covers the whole network.
                var job = _new_job(Guid.Empty, WebRequestJobCategory.HeartBeat, null, "Listing players");
                var service = SAGoogleServiceManager.GetInstance();
                // Listing needs only the network ID; both pairing requests also need the drive ID.
                if (string.IsNullOrEmpty(service.NetworkID))
                {
                    _finish(job, false, WebRequestJobErrorType.ParameterFault, "No network is registered.");
                    return;
                }
                var response = SAWebListPlayerAdapter.GetAllPlayers(service.NetworkID);
                if (response.IsFault || response.ResponseData == null || response.ResponseData.Data == null)
                {
                    // When the adapter gives no exception, _error_type maps the failure to
                    // ServiceUnavailable.
                    _finish(job, false, _error_type(response.Exception), "Could not list the players.");
                    return;
                }

                var now = DateTime.UtcNow;
                // Entries with an empty ID are dropped before both the upsert and the removal set,
                // so they never enter the table.
                var listed = response.ResponseData.Data.Where(p => p.PlayerID != Guid.Empty).ToList();
                foreach (var content in listed)
                {
                    _set_player(new WanPlayerStatus(content, now));
                }
                // Reconciles the table with the listing. Example: the table holds A and B and the
                // service lists B and C. C raises Add, B raises Update only if a field differs,
                // and A raises Remove. ToList copies the stale keys before any removal.
                var ids = new HashSet<Guid>(listed.Select(p => p.PlayerID));
                foreach (var id in _players.Keys.Where(id => !ids.Contains(id)).ToList())
                {
                    _remove_player(id);
                }
                _finish(job, true);
            });
        }

        /// <summary>
        /// Pairs a player the program reaches on the LAN to the network, with the script at
        /// subPathToContent (below the drive's root) as its channel.
        /// </summary>
        public Task SetToWANAsync(Guid playerID, string subPathToContent, string playerName)
        {
            return Task.Factory.StartNew(() =>
            {
                // The requested name becomes the job's Request; subPathToContent goes to the
                // adapter as given.
                var job = _new_job(playerID, WebRequestJobCategory.UpdateChannel, playerName, "Pairing the player to the web service");
                var service = SAGoogleServiceManager.GetInstance();
                if (string.IsNullOrEmpty(service.NetworkID) || string.IsNullOrEmpty(service.DriveID))
                {
                    _finish(job, false, WebRequestJobErrorType.ParameterFault, "The web service is not connected.");
                    return;
                }
                var response = SAWebAddPlayerAdapter.AddPlayerByID(service.NetworkID, service.DriveID, playerID.ToString(), subPathToContent, playerName);
                // On rejection, _accept has already raised the failed finish, so the task just
                // returns. ResponseData.Data is read only after _accept passes.
                if (!_accept(job, response.IsFault, response.ResponseData != null ? response.ResponseData.Result : null, response.Exception))
                {
                    return;
                }
                // A success without player data leaves the table alone until a later listing
                // brings the player in.
                if (response.ResponseData.Data != null)
                {
                    _set_player(new WanPlayerStatus(response.ResponseData.Data, DateTime.UtcNow));
                }
                _finish(job, true);
            });
        }

        public Task PairAsync(string pairingCode)
        {
            return Task.Factory.StartNew(() =>
            {
                // The player is not known yet, so the start event carries an empty PlayerID. It is
                // filled from the reply before _finish, so the finish event names the new player.
                var job = _new_job(Guid.Empty, WebRequestJobCategory.PairByPairingCode, pairingCode, "Pairing the player by its code");
                var service = SAGoogleServiceManager.GetInstance();
                if (string.IsNullOrEmpty(service.NetworkID) || string.IsNullOrEmpty(service.DriveID))
                {
                    _finish(job, false, WebRequestJobErrorType.ParameterFault, "The web service is not connected.");
                    return;
                }
                // No player name is sent with a code pairing.
                var response = SAWebAddPlayerAdapter.AddPlayerByPairingCode(service.NetworkID, service.DriveID, pairingCode, null);
                if (!_accept(job, response.IsFault, response.ResponseData != null ? response.ResponseData.Result : null, response.Exception))
                {
                    return;
                }
                if (response.ResponseData.Data != null && response.ResponseData.Data.PlayerID != Guid.Empty)
                {
                    job.PlayerID = response.ResponseData.Data.PlayerID;
                    _set_player(new WanPlayerStatus(response.ResponseData.Data, DateTime.UtcNow));
                }
                _finish(job, true);
            });
        }

        public Task RenameAsync(Guid playerID, string newName)
        {
            return Task.Factory.StartNew(() =>
            {
                var job = _new_job(playerID, WebRequestJobCategory.UpdateName, newName, "Renaming the player");
                var service = SAGoogleServiceManager.GetInstance();
                // Renaming needs only the network ID.
                if (string.IsNullOrEmpty(service.NetworkID))
                {
                    _finish(job, false, WebRequestJobErrorType.ParameterFault, "The web service is not connected.");
                    return;
                }
                var response = SAWebAddPlayerAdapter.Rename(service.NetworkID, playerID.ToString(), newName);
                if (!_accept(job, response.IsFault, response.ResponseData != null ? response.ResponseData.Result : null, response.Exception))
                {
                    return;
                }
                // Prefers the service's copy of the player. Otherwise it patches the stored name
                // in place and raises Update even if the name is unchanged. A player not in the
                // table gets no status event, only the job finish.
                if (response.ResponseData.Data != null && response.ResponseData.Data.PlayerID != Guid.Empty)
                {
                    _set_player(new WanPlayerStatus(response.ResponseData.Data, DateTime.UtcNow));
                }
                else
                {
                    WanPlayerStatus status;
                    if (_players.TryGetValue(playerID, out status))
                    {
                        status.PlayerName = newName;
                        _raise_status(PlayerChangeMode.Update, status);
                    }
                }
                _finish(job, true);
            });
        }

        public Task UnpairAsync(Guid playerID)
        {
            return Task.Factory.StartNew(() =>
            {
                // Unpairing checks no network or drive ID; the adapter takes only the player ID.
                var job = _new_job(playerID, WebRequestJobCategory.UnPair, null, "Unpairing the player");
                var response = SAWebDeletePlayerAdapter.DeletePlayer(playerID.ToString());
                if (!_accept(job, response.IsFault, response.ResponseData != null ? response.ResponseData.Result : null, response.Exception))
                {
                    return;
                }
                // The entry is removed only after the service accepts, so a failure leaves it in
                // the table.
                _remove_player(playerID);
                _finish(job, true);
            });
        }

        #endregion

        #region Private

        /// <summary>
        /// Timer callback on a thread-pool thread. It starts a listing without waiting for it, and
        /// skips the tick when the service is disabled or disconnected.
        /// </summary>
        private void _refresh(object state)
        {
            var service = SAGoogleServiceManager.GetInstance();
            if (service.ServiceStatus.IsEnabled && service.ServiceStatus.IsConnect)
            {
                GetPlayersAsync();
            }
        }

        /// <summary>
        /// Upserts one status. It raises Add for a new ID, or Update when the replacement differs
        /// from the old entry by IsSame; an identical replacement is stored silently.
        /// </summary>
        private void _set_player(WanPlayerStatus status)
        {
            WanPlayerStatus old = null;
            bool added = false;
            // The delegates record which branch stored the value: the add delegate sets added, and
            // the update delegate keeps the replaced entry in old.
            _players.AddOrUpdate(status.PlayerID, id => { added = true; return status; }, (id, existing) => { old = existing; return status; });
            if (added)
            {
                _raise_status(PlayerChangeMode.Add, status);
            }
            else if (!status.IsSame(old))
            {
                _raise_status(PlayerChangeMode.Update, status);
            }
        }

        /// <summary>
        /// Raises Remove with the removed status only when this call took the entry out. An absent
        /// ID, or one already removed by another call, raises nothing.
        /// </summary>
        private void _remove_player(Guid playerID)
        {
            WanPlayerStatus removed;
            if (_players.TryRemove(playerID, out removed))
            {
                _raise_status(PlayerChangeMode.Remove, removed);
            }
        }

        /// <summary>
        /// Raises the Processing event at once and returns its arguments as the job; each request
        /// counts as one subtask.
        /// </summary>
        private WebRequestJobStatusChangeEventArgs _new_job(Guid playerID, WebRequestJobCategory category, object request, string description)
        {
            var job = new WebRequestJobStatusChangeEventArgs()
            {
                PlayerID = playerID,
                Category = category,
                Status = WebRequestJobStatus.Processing,
                ErrorType = WebRequestJobErrorType.None,
                Description = description,
                TotalSubTaskCount = 1,
                RemainingSubTaskCount = 1,
                Request = request,
            };
            _raise_job(job);
            return job;
        }

        /// <summary>
        /// Ends the job as failed when the request faulted or was not answered with API_OK.
        /// </summary>
        private bool _accept(WebRequestJobStatusChangeEventArgs job, bool isFault, string result, Exception exception)
        {
            // The error type comes from the exception when there is one, otherwise it is
            // RequestError for a reply that the service rejected. The message is the service's
            // result text first, then the exception message.
            if (isFault || !SAWebServiceManager.IsAPIQuerySuccess(result))
            {
                _finish(job, false, exception != null ? _error_type(exception) : WebRequestJobErrorType.RequestError, result ?? (exception != null ? exception.Message : null));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Raises a new arguments object instead of changing the job, so a handler still holding
        /// the Processing event sees it unchanged. Only Success or Fail come out of here, and
        /// RemainingSubTaskCount drops to 0.
        /// </summary>
        private void _finish(WebRequestJobStatusChangeEventArgs job, bool success, WebRequestJobErrorType errorType = WebRequestJobErrorType.None, string error = null)
        {
            var done = new WebRequestJobStatusChangeEventArgs()
            {
                PlayerID = job.PlayerID,
                Category = job.Category,
                Status = success ? WebRequestJobStatus.Success : WebRequestJobStatus.Fail,
                ErrorType = errorType,
                Description = success ? job.Description : (error ?? job.Description),
                TotalSubTaskCount = job.TotalSubTaskCount,
                RemainingSubTaskCount = 0,
                Request = job.Request,
            };
            if (!success)
            {
                // Failures are logged with the category, player ID and error text before the event
                // is raised.
                SignStaticLogger.LogError("Web request " + job.Category + " for " + job.PlayerID + " failed: " + error);
            }
            _raise_job(done);
        }

        /// <summary>
        /// TimeoutException maps to ServerQueryTimeout, HttpRequestException to NetworkError, no
        /// exception to ServiceUnavailable, and any other exception to Unknown.
        /// </summary>
        private static WebRequestJobErrorType _error_type(Exception exception)
        {
            if (exception is TimeoutException) { return WebRequestJobErrorType.ServerQueryTimeout; }
            if (exception is System.Net.Http.HttpRequestException) { return WebRequestJobErrorType.NetworkError; }
            return exception == null ? WebRequestJobErrorType.ServiceUnavailable : WebRequestJobErrorType.Unknown;
        }

        private void _raise_status(PlayerChangeMode mode, WanPlayerStatus status)
        {
            // Handlers run synchronously on the task or timer thread that made the change, so a
            // handler that touches thread-bound objects has to marshal to their thread.
            WanPlayerStatusChanged?.Invoke(this, new WanPlayerStatusChangeEvent(mode, status));
        }

        private void _raise_job(WebRequestJobStatusChangeEventArgs args)
        {
            WanPlayerJobStatusChanged?.Invoke(this, args);
        }

        #endregion
    }
}
