/*
 * Exports a playlist to LAN players by asking the player manager to start a file-list export on
 * each player, then waits until no tracked player is Pending or Executing. Per-player states are
 * kept in _lanPlayerStatus. The constructor and AddPlayer seed it, _export_to_lan refreshes it
 * right after the exports start, and a PlayerStatusChanged handler keeps it current.
 * _export_to_lan subscribes that handler once, and Dispose removes it. Do polls the dictionary,
 * copies it into _result and turns it into the job's final status. Cancel and RemovePlayer drop
 * players and send a LAN cancel to those still pending or executing.
 */
using ZennoLix.Adapi20.Console;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Weblib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZennoLix.Sign.Exporter
{
    public class ExportToLanJob : ExportBaseJob
    {
        #region Data Member

        /// <summary>
        /// Set once the status handler is attached, so it is attached at most once and Dispose
        /// detaches it only if it was attached.
        /// </summary>
        private bool _flag_register_player_status;
        /// <summary>
        /// Holds the last known LAN job state for each player in this job; it is written from the
        /// status event as well as from the job's own methods.
        /// </summary>
        private ConcurrentDictionary<Guid, JobState> _lanPlayerStatus = new ConcurrentDictionary<Guid, JobState>();

        #endregion

        #region Constructor & Destructor

        public ExportToLanJob(Playlist source, IEnumerable<Guid> playerIDs, ExportDataProvider dataProvider) : base(source, playerIDs, ExportMode.Player, dataProvider)
        {
            foreach (Guid playerID in playerIDs)
            {
                // Players start as None, which Do counts as success if nothing later changes it.
                _lanPlayerStatus.TryAdd(playerID, JobState.None);
            }

            PlayerManager.GetInstance().LanJobReset(playerIDs, JobState.Pending, null);
        }

        #endregion

        #region Public Function Member

        public override void Do()
        {
            try
            {
                // With no players, or with a cancel already requested, the job ends as Cancel
                // before any data is prepared.
                if (ExportPlayers.Count() == 0 ||
                    JobStatus == ExportJobStatus.Cancelling)
                {
                    JobStatus = ExportJobStatus.Cancel;
                    return;
                }

                string hint;
                TranslatedData translatedData = this.CheckAndGetTranslateData(out hint);
                // A missing translation fails every tracked player unless a cancel came in
                // meanwhile; in that case the else branch below marks them Canceled instead.
                if (translatedData == null && JobStatus != ExportJobStatus.Cancelling)
                {
                    JobStatus = ExportJobStatus.Fail;
                    PlayerManager.GetInstance().LanJobReset(_lanPlayerStatus.Keys, JobState.Failed, "Export");
                    return;
                }
                if (JobStatus != ExportJobStatus.Cancelling)
                {
                    JobStatus = ExportJobStatus.Exporting;
                    PlayerManager.GetInstance().LanJobReset(ExportPlayers, JobState.Pending, null);
                    _export_to_lan(ExportPlayers, translatedData.Data);
                }
                else
                {
                    PlayerManager.GetInstance().LanJobReset(_lanPlayerStatus.Keys, JobState.Canceled, "Export");
                }

                // Polls every 100 ms while the status event updates the states, so the loop ends
                // once no player is Pending or Executing; an empty dictionary ends it at once.
                while (!IsExportComplete)
                {
                    Thread.Sleep(100);
                }

                if (JobStatus == ExportJobStatus.Cancelling)
                {
                    // On cancel, every remaining player is reported as Canceled in the result,
                    // whatever its last state was.
                    foreach (Guid k in _lanPlayerStatus.Keys)
                    {
                        _lanPlayerStatus[k] = JobState.Canceled;
                    }
                }

                // A snapshot copy, so status events arriving after this point do not change the
                // stored result.
                var jobResult = _lanPlayerStatus.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                _result = jobResult;

                // An empty dictionary means every player was removed, and that counts as a cancel.
                if (_lanPlayerStatus.Count == 0)
                {
                    JobStatus = ExportJobStatus.Cancel;
                }
                else 
                {
                    if (JobStatus != ExportJobStatus.Cancelling)
                    {
                        // Success needs every player to be Completed or None: {A: Completed, B:
                        // None} succeeds, while {A: Completed, B: Failed} fails.
                        JobStatus = (jobResult.All(kvp => kvp.Value == JobState.Completed || kvp.Value == JobState.None)) ? ExportJobStatus.Success : ExportJobStatus.Fail;
                    }
                    else
                    {
                        JobStatus = ExportJobStatus.Cancel;
                    }
                }
            }
            catch(Exception)
            {
                // Any unexpected exception ends the job as Fail without updating the player
                // states.
                JobStatus = ExportJobStatus.Fail;
            }
        }

        public override void Cancel()
        {
            IEnumerable<Guid> removed = this.RemoveAllPlayers();
            // Only removed players whose last known state is Pending or Executing get a LAN
            // cancel.
            var cancels = _lanPlayerStatus.Where(x => removed.Contains(x.Key) && (x.Value == JobState.Pending || x.Value == JobState.Executing)).Select(x => x.Key);
            PlayerManager.GetInstance().LanJobCancel(cancels);
        }

        public override void Dispose()
        {
            base.Dispose();

            if (_flag_register_player_status)
            {
                PlayerManager.GetInstance().PlayerStatusChanged -= ExportToLanJob_PlayerStatusChanged;
            }
        }

        protected override IEnumerable<Guid> AddPlayer(IEnumerable<Guid> playerIDs)
        {
            IEnumerable<Guid> added = base.AddPlayer(playerIDs);
            foreach (Guid playerID in added)
            {
                _lanPlayerStatus.TryAdd(playerID, JobState.Pending);
            }

            PlayerManager.GetInstance().LanJobReset(added, JobState.Pending, null);

            // Players added while exporting get the files straight away from the cached
            // translation; players added before exporting starts are not sent anything here.
            if (this.JobStatus == ExportJobStatus.Exporting)
            {
                TranslatedData data;
                if (_dataProvider.Get(_source.ID, out data))
                {
                    _export_to_lan(added, data.Data);
                }
            }
            return added;
        }

        protected override IEnumerable<Guid> RemovePlayer(IEnumerable<Guid> playerIDs)
        {
            IEnumerable<Guid> removed = base.RemovePlayer(playerIDs);
            foreach (Guid playerID in removed)
            {
                JobState state;
                // Once the entry is removed, the status handler ignores later events for this
                // player.
                if(_lanPlayerStatus.TryRemove(playerID, out state))
                {
                    if(state == JobState.Pending || state == JobState.Executing)
                    {
                        PlayerManager.GetInstance().LanJobCancel(playerID);
                    }
                }
            }
            return removed;
        }

        #endregion



        #region Private Member - Export

        private bool _export_to_lan(IEnumerable<Guid> exportPlayers, TranslateResult transResult)
        {
            if (exportPlayers.Count() == 0)
            {
                return false;
            }

            List<Guid> failedPlayers = new List<Guid>();
            foreach (var playerID in exportPlayers)
            {
                int retryCount = 0;
                // Allows up to three attempts per player, 100 ms apart; retryCount reaches 3 only
                // when all three failed.
                while (retryCount < 3)
                {
                    JobState state = (PlayerManager.GetInstance().LanJobExport(playerID, PlayerManager.GetLanExportFileList(transResult))) ? JobState.Executing : JobState.Failed;
                    if (state == JobState.Failed)
                    {
                        ++retryCount;
                        Thread.Sleep(100);
                        continue;
                    }

                    _lanPlayerStatus.TryAdd(playerID, state);
                    break;
                }

                if (retryCount == 3)
                {
                    failedPlayers.Add(playerID);
                    continue;
                }
            }

            if (failedPlayers.Count > 0)
            {
                // Failed players are marked Failed in the manager, and their dictionary entries
                // take whatever state the manager reports in the refresh below.
                PlayerManager.GetInstance().LanJobReset(failedPlayers, JobState.Failed, "Export");
            }

            if (!_flag_register_player_status && _lanPlayerStatus.Count > 0)
            {
                _flag_register_player_status = true;
                PlayerManager.GetInstance().PlayerStatusChanged += ExportToLanJob_PlayerStatusChanged;
            }

            PlayerManager mgr = PlayerManager.GetInstance();
            if (mgr != null)
            {
                // Keys are copied to a list first because the loop writes into the dictionary it
                // reads. The refresh also picks up states that changed before the handler was
                // attached.
                IEnumerable<Guid> keys = _lanPlayerStatus.Select(x => x.Key).ToList();
                foreach (Guid key in keys)
                {
                    PlayerStatus2 status;
                    if (mgr.GetPlayerStatus(key, out status))
                    {
                        _lanPlayerStatus[key] = status.LanStatus.JobState;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Private Member - Event Handler

        private void ExportToLanJob_PlayerStatusChanged(object sender, PlayerStatusChangeEventArgs args)
        {
            // Ignores changes that carry no LAN status and players that are not part of this job
            // or were removed from it.
            if (args.Status.LanStatus != null && _lanPlayerStatus.ContainsKey(args.PlayerID))
            {
                _lanPlayerStatus[args.PlayerID] = args.Status.LanStatus.JobState;
            }
        }

        #endregion

        #region Private Helper - Generic

        private bool IsExportComplete
        {
            get
            {
                foreach (JobState state in _lanPlayerStatus.Select(x => x.Value))
                {
                    if (state == JobState.Pending || state == JobState.Executing)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        #endregion
    }
}
