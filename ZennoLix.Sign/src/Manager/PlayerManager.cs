/*
 * Merges what the LAN, WAN, cloud and virtual-device managers report about each player into one
 * concurrent map keyed by player ID, and re-raises every merged change as PlayerStatusChanged. The
 * constructor subscribes to the web-service, WAN and LAN managers. Startup starts the LAN and
 * firmware managers, and it subscribes to and starts the cloud and virtual-device managers only
 * when the cloud-server feature is supported. Close sets the finalizing flag, unsubscribes and
 * closes them again. Each map entry is one shared mutable PlayerStatus2 that the handlers update
 * in place, mainly its Category and TranStatus. Public commands usually try a LAN job first and
 * fall back to the virtual-device manager when the player has one.
 */
using ZennoLix.Adapi20.Console;
using ZennoLix.Device;
using ZennoLix.Panda;
using ZennoLix.Panda.Configuration;
using ZennoLix.Sign.Player;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Weblib;
using ZennoLix.Weblib.ZennoLixCare;
using SignApp.Web.Logger;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ZennoLix.Sign.Manager.Setting;
using PlayerPropTypes = ZennoLix.Sign.Player.PropertyType;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// Handlers and public methods mutate the same PlayerStatus2 objects that callers get from
    /// Players and from events, so a Category change made here is seen by every holder of that
    /// entry.
    /// </summary>
    public class PlayerManager
    {
        /// <summary>
        /// Every merged change goes to subscribers with the player ID, a change mode and the shared
        /// status object. That object is live, not a snapshot.
        /// </summary>
        public delegate void PlayerStatusChangeEventHandler(object sender, PlayerStatusChangeEventArgs args);

        /// <summary>
        /// Raised synchronously on whichever manager thread delivered the source event.
        /// TakeDeviceScreenshot is the one exception, because it raises it from a thread-pool task.
        /// </summary>
        public event PlayerStatusChangeEventHandler PlayerStatusChanged;
        /// <summary>
        /// This is a public delegate field, not an event. SetCloudContentToPlayer invokes it and
        /// then reads args.Cancel, so a subscriber can stop the whole cloud assignment by setting
        /// Cancel.
        /// </summary>
        public EventHandler<PlayerHasNoCloudUpdatePermissionArgs> PlayerHasNoCloudUpdatePermissionEvent;

        /// <summary>
        /// Each collaborator is fetched through its own GetInstance during field initialisation, so
        /// every PlayerManager shares the same underlying managers.
        /// </summary>
        private VirtualDeviceManager _virtualDeviceManager = VirtualDeviceManager.GetInstance();
        private CloudPlayerManager _cloudPlayerManager = CloudPlayerManager.GetInstance();
        private WANPlayerManager _wanPlayerManager = WANPlayerManager.GetInstance();
        private LANPlayerManager _lanPlayerManager = LANPlayerManager.GetInstance();
        /// <summary>
        /// The field is typed as SAWebServiceManager but filled from SAGoogleServiceManager. Only
        /// the upload-status and login events, plus Close, are used through it.
        /// </summary>
        private SAWebServiceManager _webSvcManager = SAGoogleServiceManager.GetInstance();
        private FirmwareInfoManager _firmwareInfoManager = FirmwareInfoManager.GetInstance();

        /// <summary>
        /// One entry per player ID, whichever sources have reported it. Entries are only added or
        /// updated here, never removed; a source's Remove event changes the entry's Category
        /// instead.
        /// </summary>
        private ConcurrentDictionary<Guid, PlayerStatus2> _map = new ConcurrentDictionary<Guid, PlayerStatus2>();

        /// <summary>
        /// Set by the web login handler. Cleared after one name-sync pass, which runs on a WAN job
        /// event that carries an empty player ID.
        /// </summary>
        private bool _needSyncPlayerName = false;
        /// <summary>
        /// Set first thing in Close. The polling loops in PairLANPlayerToZennoLixCareAsync check it
        /// on every pass so that they return false instead of waiting out their timeouts.
        /// </summary>
        private bool _Finalizing = false;

        /// <summary>
        /// Exposes the WAN manager's NullChannel constant so callers need not reference
        /// WANPlayerManager directly.
        /// </summary>
        public static string NullChannel => WANPlayerManager.NullChannel;

        /// <summary>
        /// Packs the ID, mode and shared status into event args. The null-conditional invoke makes
        /// raising with no subscribers a no-op.
        /// </summary>
        private void OnPlayerStatusChange(Guid playerID, PlayerChangeMode mode, PlayerStatus2 status)
        {
            PlayerStatusChanged?.Invoke(this, new PlayerStatusChangeEventArgs(playerID, mode, status));
        }

        private static PlayerManager c_Instance;
        /// <summary>
        /// Creates the shared instance on first call and returns the same one afterwards. The
        /// constructor is public as well, and each separately constructed instance adds its own set
        /// of subscriptions.
        /// </summary>
        public static PlayerManager GetInstance()
        {
            if (c_Instance == null)
            {
                c_Instance = new PlayerManager();
            }
            return c_Instance;
        }
        /// <summary>
        /// Only the web-service, WAN and LAN subscriptions are made here. Cloud and virtual-device
        /// subscriptions wait until Startup, because they depend on the cloud-server feature flag.
        /// </summary>
        public PlayerManager()
        {
            _webSvcManager.SAWebFileUploadStatusChanged += _webSvcManager_SAWebFileUploadStatusChanged;
            _webSvcManager.SAWebLoginCompleted += _webSvcManager_SAWebLoginCompleted;
            _wanPlayerManager.WanPlayerStatusChanged += _wanPlayerManager_WanPlayerStatusChanged;
            _wanPlayerManager.WanPlayerJobStatusChanged += _wanPlayerManager_WANPlayerJobStatusChanged;

            _lanPlayerManager.LANPlayerStatusChanged += _lanPlayerManager_LANPlayerStatusChanged;
            _lanPlayerManager.PlayerJobStatusChanged += _lanPlayerManager_PlayerJobStatusChanged;
        }

        /// <summary>
        /// Turns WAN job progress into TranStatus updates and, when a job finishes, into Category
        /// changes. A job with an empty player ID is used only as the trigger for the one-time name
        /// sync after login.
        /// </summary>
        private void _wanPlayerManager_WANPlayerJobStatusChanged(object sender, WebRequestJobStatusChangeEventArgs args)
        {
            if (args == null) return;

            // Player-specific jobs are handled in this branch. The else branch further down
            // handles jobs not tied to a player.
            if (args.PlayerID != Guid.Empty)
            {
                int totalSubTaskCount = 0;
                int finishSubTaskCount = 0;
                int percentage = 0;

                // Percentage for a channel update counts finished sub-tasks out of all sub-tasks.
                // For example, Total 4 and Remaining 1 gives finished 3 and 100*3/4 = 75.
                if (args.Category == WebRequestJobCategory.UpdateChannel)
                {
                    totalSubTaskCount = args.TotalSubTaskCount;
                    finishSubTaskCount = args.TotalSubTaskCount - args.RemainingSubTaskCount;
                    percentage = 100 * finishSubTaskCount / totalSubTaskCount;
                }
                else if (args.Category == WebRequestJobCategory.Export ||
                     args.Category == WebRequestJobCategory.Export2CloudServer)
                {
                    // Export adds one extra unit to the total for the schedule, so Total 4 and
                    // Remaining 1 gives 3 of 5, which is 60 percent. Integer division always
                    // rounds the percentage down. Other job categories leave the percentage at 0.
                    totalSubTaskCount = args.TotalSubTaskCount + 1; // plus schedule
                    finishSubTaskCount = args.TotalSubTaskCount - args.RemainingSubTaskCount;
                    percentage = 100 * finishSubTaskCount / totalSubTaskCount;
                }

                // Progress messages only refresh the description and percentage. The category
                // stays unchanged until the finishing message arrives.
                if (!args.IsFinished)       // for show message
                {
                    PlayerStatus2 status;
                    if (this._map.TryGetValue(args.PlayerID, out status))
                    {
                        status.TranStatus.Description = args.Description;
                        status.TranStatus.Percentage = percentage;
                        this.OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, status);
                    }
                }
                else        // for finish message
                {
                    // Any failed WAN job drops the player back to LAN, whichever job category it
                    // was.
                    if (args.IsFault)
                    {
                        PlayerStatus2 status;
                        if (this._map.TryGetValue(args.PlayerID, out status))
                        {
                            status.Category = PlayerCategory.LAN;
                            this.OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, status);
                        }
                    }
                    else
                    {
                        // A successful channel update normally promotes the player to WAN. If the
                        // LAN side is online and reports a name different from the name sent in
                        // the WAN request, a LAN Configure job first pushes the requested name.
                        // The category is then left untouched here, and the LAN job handler below
                        // resolves Transition to WAN once that Configure job completes.
                        if (args.Category == WebRequestJobCategory.UpdateChannel)
                        {
                            bool sipcontinue = false;
                            PlayerStatus2 status;
                            if (this._map.TryGetValue(args.PlayerID, out status))
                            {
                                if (status.LanStatus != null && status.LanStatus.OnlineState == OnlineState.Online)
                                {
                                    // 如果連得到 player, 但網路上的名稱與現有名稱不同, 則將其設回現有名稱
                                    if (args.Request is string requestName && requestName.Equals(status.LanStatus.Name) == false)
                                    {
                                        // Setting this skips the WAN promotion below, so the entry
                                        // keeps its current category while the Configure job runs.
                                        sipcontinue = true;    // 保持在 transation 的狀態

                                        Dictionary<PlayerPropTypes, string> configs = new Dictionary<PlayerPropTypes, string>()
                                        {
                                            { PlayerPropTypes.PlayerName, requestName },
                                        };
                                        this.ConfigurPlayer(args.PlayerID, configs);
                                    }
                                }
                                if (sipcontinue == false)
                                {
                                    status.Category = PlayerCategory.WAN;
                                    this.OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, status);
                                }
                            }
                        }
                        else if (args.Category == WebRequestJobCategory.Export ||
                                args.Category == WebRequestJobCategory.Export2CloudServer)
                        {
                            // A finished export copies the final description and percentage. For
                            // an online LAN player it also starts a SetWAN job, whose completion
                            // or failure is handled in _lanPlayerManager_PlayerJobStatusChanged.
                            PlayerStatus2 status;
                            if (this._map.TryGetValue(args.PlayerID, out status))
                            {
                                status.TranStatus.Description = args.Description;
                                status.TranStatus.Percentage = percentage;

                                if (status.LanStatus != null && status.LanStatus.OnlineState == OnlineState.Online)
                                {
                                    this.LanJobConfigureToWan(args.PlayerID);
                                }
                                this.OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, status);
                            }
                        }
                        else if (args.Category == WebRequestJobCategory.QueryChannelIndex)
                        {
                            PlayerStatus2 status;
                            if (this._map.TryGetValue(args.PlayerID, out status))
                            {
                                status.Category = PlayerCategory.LAN;
                                this.OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, status);
                            }
                        }
                    }
                }
            }
            else
            {
                // Runs once after a login. For each WAN player it finds the LAN player with the
                // same Uuid. When that LAN player is online, has a non-empty name and the names
                // differ, it renames the WAN side to the LAN name, so the LAN name wins.
                if (this._needSyncPlayerName)
                {
                    ReadOnlyCollection<WanPlayerStatus> wanPlayers = this._wanPlayerManager.PlayerStatus;
                    ReadOnlyCollection<LANPlayerStatus> lanPlayers = this._lanPlayerManager.PlayerStatus;

                    foreach (WanPlayerStatus wanPlayer in wanPlayers)
                    {
                        LANPlayerStatus lanPlayer = lanPlayers.FirstOrDefault(item => item.Uuid.Equals(wanPlayer.PlayerID));
                        if (lanPlayer != null &&
                            lanPlayer.OnlineState == OnlineState.Online &&
                            string.IsNullOrEmpty(lanPlayer.Name) == false &&
                            lanPlayer.Name.Equals(wanPlayer.PlayerName) == false)
                        {
                            this.RenameWanPlayer(wanPlayer.PlayerID, lanPlayer.Name);
                        }
                    }

                    // Cleared even when nothing needed renaming, so another sync only happens
                    // after the next login.
                    this._needSyncPlayerName = false;
                }
            }
        }

        /// <summary>
        /// Resolves the Transition category once a LAN job that moves a player to WAN or cloud, or
        /// that configures it, ends. Job types and states not tested here are ignored.
        /// </summary>
        private void _lanPlayerManager_PlayerJobStatusChanged(object sender, LANPlayerJobStatusEventArgs args)
        {
            if (args.PlayerID != Guid.Empty)
            {
                if (args.Type == JobType.SetWAN ||
                    args.Type == JobType.Configure ||
                    args.Type == JobType.SetCloud)
                {
                    // On success a Transition entry becomes Cloud for a SetCloud job and WAN for
                    // SetWAN or Configure. Entries that are not in Transition keep their category
                    // but still raise an update.
                    if (args.Status == JobState.Completed)
                    {
                        PlayerStatus2 status;
                        if (this._map.TryGetValue(args.PlayerID, out status))
                        {
                            if (status.Category == PlayerCategory.Transition)
                            {
                                status.Category = args.Type == JobType.SetCloud ? PlayerCategory.Cloud : PlayerCategory.WAN;
                            }

                            // After a completed Configure job the virtual-device manager re-reads
                            // that device's settings, so a virtual-device entry reflects the
                            // values just pushed over the LAN.
                            if (args.Type == JobType.Configure)
                            {
                                if (status.VirtualDeviceStatus != null)
                                {
                                    this._virtualDeviceManager.RefreshCurrentSettings(status.VirtualDeviceStatus.VirtualDeviceID);
                                }
                            }

                            this.OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, status);
                        }
                    }
                    else if (args.Status == JobState.Failed || args.Status == JobState.Canceled)
                    {
                        PlayerStatus2 status;
                        if (this._map.TryGetValue(args.PlayerID, out status))
                        {
                            if (status.Category == PlayerCategory.Transition)
                            {
                                this._wanPlayerManager.UnpairAsync(args.PlayerID);
                                status.Category = PlayerCategory.LAN;
                            }
                            this.OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, status);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add and Update insert a new entry as WAN, or attach the WAN status to an existing entry.
        /// An existing entry is promoted only from LAN; Cloud, Transition and ZennoLixCare entries
        /// keep their category.
        /// </summary>
        private void _wanPlayerManager_WanPlayerStatusChanged(object sender, WanPlayerStatusChangeEvent args)
        {
            if (args.Mode == PlayerChangeMode.Add || args.Mode == PlayerChangeMode.Update)
            {
                this._map.AddOrUpdate(
                    args.Status.PlayerID,
                    new PlayerStatus2(args.Status.PlayerID)
                    {
                        WanStatus = args.Status,
                        Category = PlayerCategory.WAN
                    },
                    (key, oldValue) =>
                    {
                        oldValue.WanStatus = args.Status;
                        if (oldValue.Category == PlayerCategory.LAN)
                        {
                            oldValue.Category = PlayerCategory.WAN;
                        }
                        return oldValue;
                    });
            }

            // Subscribers always receive Update mode here, even when the WAN side reported Remove.
            // A removed WAN player's entry stays in the map and falls back to LAN.
            PlayerStatus2 player;
            if (this._map.TryGetValue(args.Status.PlayerID, out player))
            {
                if (args.Mode == PlayerChangeMode.Remove)
                {
                    player.Category = PlayerCategory.LAN;
                }

                this.OnPlayerStatusChange(args.Status.PlayerID, PlayerChangeMode.Update, player);
            }
        }

        /// <summary>
        /// Upserts the LAN status for every mode, Remove included, so a LAN removal never takes the
        /// entry out of the map. New entries start as LAN and existing entries keep their category.
        /// </summary>
        private void _lanPlayerManager_LANPlayerStatusChanged(object sender, LANPlayerStatusChangeEventArgs args)
        {
            PlayerStatus2 player = this._map.AddOrUpdate(
                                            args.PlayerID,
                                            new PlayerStatus2(args.PlayerID)
                                            {
                                                LanStatus = args.Status,
                                                Category = PlayerCategory.LAN
                                            },
                                            (key, oldValue) =>
                                            {
                                                oldValue.LanStatus = args.Status;
                                                return oldValue;
                                            });

            // Unlike the other source handlers, this one forwards the LAN manager's original mode
            // rather than always sending Update.
            this.OnPlayerStatusChange(args.PlayerID, args.Mode, player);
        }

        /// <summary>
        /// Only subscribed when the cloud-server feature is supported. New entries are created
        /// without an initial category and are then set to Cloud. ZennoLixCare is kept, so a
        /// virtual-device category is never downgraded by a cloud update.
        /// </summary>
        private void _cloudPlayerManager_PlayerStatusChanged(object sender, CloudPlayerStatusChangeEvent args)
        {
            if (args.Mode == PlayerChangeMode.Add || args.Mode == PlayerChangeMode.Update)
            {
                PlayerStatus2 player = this._map.AddOrUpdate(
                                                args.Status.ID,
                                                new PlayerStatus2(args.Status.ID)
                                                {
                                                    CloudStatus = args.Status
                                                },
                                                (key, oldValue) =>
                                                {
                                                    oldValue.CloudStatus = args.Status;
                                                    return oldValue;
                                                });
                if (player.Category != PlayerCategory.ZennoLixCare)
                    player.Category = PlayerCategory.Cloud;
            }

            PlayerStatus2 status;
            if (this._map.TryGetValue(args.Status.ID, out status))
            {
                // A cloud Remove drops the entry to LAN, whatever category it had before.
                if (args.Mode == PlayerChangeMode.Remove)
                {
                    status.Category = PlayerCategory.LAN;
                }

                this.OnPlayerStatusChange(args.Status.ID, PlayerChangeMode.Update, status);
            }
        }

        /// <summary>
        /// Add and Update always mark the entry ZennoLixCare. The existing wrapper is reused and
        /// only its Status is replaced, so callers holding the wrapper see the new state.
        /// </summary>
        private void _virtualDeviceManager_VirtualDeviceStatusChanged(object sender, VirtualDeviceStatusChangeEvent args)
        {
            if (args.Mode == PlayerChangeMode.Add || args.Mode == PlayerChangeMode.Update)
            {
                this._map.AddOrUpdate(args.Status.PlayerID, new PlayerStatus2(args.Status.PlayerID)
                {
                    VirtualDeviceStatus = new VirtualDeviceStatusWrapper(args.Status)
                },
                (key, oldValue) =>
                {
                    if (oldValue.VirtualDeviceStatus != null)
                    {
                        oldValue.VirtualDeviceStatus.Status = args.Status;
                    }
                    else
                    {
                        oldValue.VirtualDeviceStatus = new VirtualDeviceStatusWrapper(args.Status);
                    }
                    return oldValue;
                }).Category = PlayerCategory.ZennoLixCare;
            }

            PlayerStatus2 player;
            if (this._map.TryGetValue(args.Status.PlayerID, out player))
            {
                // On Remove the entry falls back to Cloud when the cloud side reports it online,
                // otherwise to LAN. The VirtualDeviceStatus wrapper itself is left on the entry.
                if (args.Mode == PlayerChangeMode.Remove)
                {
                    if (player.CloudStatus != null && player.CloudStatus.OnlineStatus == CloudPlayerOnlineStatus.Online)
                    {
                        player.Category = PlayerCategory.Cloud;
                    }
                    else
                    {
                        player.Category = PlayerCategory.LAN;
                    }
                }

                this.OnPlayerStatusChange(args.Status.PlayerID, PlayerChangeMode.Update, player);
            }
        }

        /// <summary>
        /// Only per-player status updates are mapped onto TranStatus. For example, FinishCount 2 of
        /// TotalCount 8 gives (2*100)/8 = 25 percent.
        /// </summary>
        private void _webSvcManager_SAWebFileUploadStatusChanged(object sender, SAWebFileUploadStateChangeEventArgs args)
        {
            if (args.UpdateType == SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdatePlayerStatus &&
                 args.PlayerID != Guid.Empty)
            {
                PlayerStatus2 playerStatus;
                if (this._map.TryGetValue(args.PlayerID, out playerStatus))
                {
                    playerStatus.TranStatus.Description = args.Description;
                    playerStatus.TranStatus.Percentage = (args.FinishCount * 100) / args.TotalCount;

                    this.OnPlayerStatusChange(args.PlayerID, PlayerChangeMode.Update, playerStatus);
                }
            }
        }

        /// <summary>
        /// Asks the WAN manager for a fresh player list and arms the one-time name sync. That sync
        /// runs in the WAN job handler on the next job event with an empty player ID.
        /// </summary>
        private void _webSvcManager_SAWebLoginCompleted(object sender, EventArgs args)
        {
            this._wanPlayerManager.GetPlayersAsync();
            this._needSyncPlayerName = true;
        }

        /// <summary>
        /// Each manager is subscribed before it is started, so events raised while it starts
        /// already reach the merge handlers.
        /// </summary>
        public void Startup()
        {
            if (this._lanPlayerManager != null)
            {
                this._lanPlayerManager.Startup();
            }

            // The cloud and virtual-device managers stay unsubscribed and unstarted unless the
            // settings report the cloud-server feature as supported. Their map entries then come
            // only from LAN and WAN events.
            if (this._cloudPlayerManager != null &&
                Settings.GetInstance().SupportFeature.CloudServer == FeatureSupportFlag.Support)
            {
                this._cloudPlayerManager.PlayerStatusChanged += this._cloudPlayerManager_PlayerStatusChanged;
                this._cloudPlayerManager.Start();
            }

            if (this._virtualDeviceManager != null &&
                Settings.GetInstance().SupportFeature.CloudServer == FeatureSupportFlag.Support)
            {
                this._virtualDeviceManager.VirtualDeviceStatusChanged += this._virtualDeviceManager_VirtualDeviceStatusChanged;
                this._virtualDeviceManager.Start();
            }

            if (this._firmwareInfoManager != null)
            {
                this._firmwareInfoManager.Start();
            }
        }

        /// <summary>
        /// The finalizing flag is raised before anything is closed, so pairing waits already in
        /// progress stop polling. Handlers are detached before the managers close, so shutdown
        /// events from those managers no longer update the map.
        /// </summary>
        public void Close()
        {
            this._Finalizing = true;

            this._webSvcManager.SAWebFileUploadStatusChanged -= _webSvcManager_SAWebFileUploadStatusChanged;
            this._webSvcManager.SAWebLoginCompleted -= _webSvcManager_SAWebLoginCompleted;
            this._wanPlayerManager.WanPlayerStatusChanged -= _wanPlayerManager_WanPlayerStatusChanged;
            this._wanPlayerManager.WanPlayerJobStatusChanged -= _wanPlayerManager_WANPlayerJobStatusChanged;
            this._lanPlayerManager.LANPlayerStatusChanged -= _lanPlayerManager_LANPlayerStatusChanged;
            this._lanPlayerManager.PlayerJobStatusChanged -= _lanPlayerManager_PlayerJobStatusChanged;

            this._webSvcManager.Close();
            this._lanPlayerManager.Close();
            this._wanPlayerManager.Close();
            this._firmwareInfoManager.Close();

            // Mirrors Startup. Cloud and virtual-device managers are only detached and closed
            // under the same feature check that attached and started them.
            if (Settings.GetInstance().SupportFeature.CloudServer == FeatureSupportFlag.Support)
            {
                this._cloudPlayerManager.PlayerStatusChanged -= this._cloudPlayerManager_PlayerStatusChanged;
                this._virtualDeviceManager.VirtualDeviceStatusChanged -= this._virtualDeviceManager_VirtualDeviceStatusChanged;
                this._cloudPlayerManager.Close();
                this._virtualDeviceManager.Close();
            }
        }

        /// <summary>
        /// Registers player profiles, sync content and player-info file paths with the LAN manager
        /// through _init_lan_device_configuration.
        /// </summary>
        public void Configuration()
        {
            this._init_lan_device_configuration();
        }

        /// <summary>
        /// Returns null, not a task, when there is no LAN manager. Otherwise it returns the LAN
        /// manager's refresh task.
        /// </summary>
        public Task RefreshPlayer()
        {
            if (_lanPlayerManager == null) return null;

            return _lanPlayerManager.RefreshPlayer();
        }

        // public methods.
        public ReadOnlyCollection<PlayerStatus2> Players
        {
            // Copies the current values into a new list, so later map changes do not alter the
            // collection. The PlayerStatus2 objects inside are still the shared live entries.
            get
            {
                return this._map.Select(x => x.Value).ToList().AsReadOnly();
            }
        }

        public bool GetPlayerStatus(Guid playerID, out PlayerStatus2 status)
        {
            // Looks up the shared entry for the player. The result is false when no source has
            // reported that ID.
            return this._map.TryGetValue(playerID, out status);
        }

        #region Methods with actual implementation

        /// <summary>
        /// Asks the LAN manager for the app-start setting using the cached host, port and password.
        /// It returns null when the player is unknown, has no LAN status or is not online.
        /// </summary>
        public JsonAppModeSetting GetLANAppStart(Guid playerID)
        {
            if (this._map.TryGetValue(playerID, out var player))
            {
                if (player.LanStatus != null && player.LanStatus.OnlineState == OnlineState.Online)
                {
                    return this._lanPlayerManager.GetAppStart(player.LanStatus.Host, player.LanStatus.Port, player.LanStatus.Password);
                }
            }
            return null;
        }

        /// <summary>
        /// Rejects the empty GUID with an exception before the LAN manager is asked to cancel the
        /// job.
        /// </summary>
        public void LanJobCancel(Guid playerID)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(playerID));
            }
            this._lanPlayerManager.CancelJob(playerID);
        }

        /// <summary>
        /// An empty sequence skips the LAN call entirely. Count() enumerates the sequence once
        /// before it is passed on.
        /// </summary>
        public void LanJobCancel(IEnumerable<Guid> canceledPlayerIDs)
        {
            //取消選擇的 players
            if (canceledPlayerIDs.Count() > 0)
                this._lanPlayerManager.CancelJob(canceledPlayerIDs);
        }

        /// <summary>
        /// Translates the generic property keys into the device-specific names for the player's
        /// device type and queues a LAN Configure job. If the LAN manager does not accept the job
        /// and the player has a virtual device, the same settings go through the virtual-device
        /// manager instead. The result is true for any player known to the map, whichever path ran.
        /// </summary>
        public bool ConfigurPlayer(Guid playerID, IDictionary<PlayerPropTypes, string> settings)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(playerID));
            }

            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (!this.GetPlayerStatus(playerID, out PlayerStatus2 status))
            {
                return false;
            }

            IPlayerProperties propname = PlayerPropertyUtility.CreateEntity(playerID, status.DeviceType);
            // ToDictionary throws if two property keys resolve to the same device property name.
            Dictionary<string, string> lanSettings = settings.ToDictionary(kvp => propname.PropertyName(kvp.Key), kvp => kvp.Value);
            if (this._lanPlayerManager.NewJobConfigure(playerID, lanSettings) == false)
            {
                if (status.VirtualDeviceStatus != null)
                {
                    string virtualDeviceID = status.VirtualDeviceStatus.VirtualDeviceID;

                    // The converter splits the settings into basic and network groups and drops
                    // keys it has no mapping for. Each non-empty group becomes one modify call,
                    // and the device settings are refreshed once at the end.
                    this._convert_player_config_to_zennolix_care_config(settings, out var basicSettings, out var networkSettings);
                    bool hasModifiedConfigSetting = false;
                    if (basicSettings.Count > 0)
                    {
                        hasModifiedConfigSetting = true;
                        this._virtualDeviceManager.ModifyConfigBasicSetting(virtualDeviceID, basicSettings);
                    }
                    if (networkSettings.Count > 0)
                    {
                        hasModifiedConfigSetting = true;
                        this._virtualDeviceManager.ModifyConfigNetworkSetting(virtualDeviceID, networkSettings);
                    }
                    if (hasModifiedConfigSetting == true)
                    {
                        this._virtualDeviceManager.RefreshCurrentSettings(virtualDeviceID);
                    }
                }
            }

            return true;

        }

        /// <summary>
        /// A player is configurable when its LAN side exists and is not Missing, or when its
        /// virtual device is not Offline and the authentication service grants the
        /// UpdateCloudContent function for that device. An unknown player is not configurable.
        /// </summary>
        public bool IsPlayerConfigurable(Guid playerID)
        {
            if (this.GetPlayerStatus(playerID, out PlayerStatus2 status) == false)
            {
                return false;
            }

            // Local 的機器支援良好
            if (status.LanStatus != null && status.LanStatus.OnlineState != OnlineState.Missing)
            {
                return true;
            }

            // 已知的 ZennoLixCare 機器, 且不為 missing
            if (status.VirtualDeviceStatus != null && status.VirtualDeviceStatus.OnlineStatus != VirtualDeviceOnlineStatus.Offline)
            {
                if (AuthenticationServiceManager.Instance.GetDeviceFunction(playerID, status.VirtualDeviceStatus.VirtualDeviceID).HasFlag(DeviceFunction.UpdateCloudContent))
                {
                    return true;
                }
            }

            // 不支援控制的機器
            return false;
        }

        /// <summary>
        /// Starts the LAN export job. If the player is currently in the Cloud category, its cloud
        /// content is cleared by setting an empty content ID, and the entry is set to LAN. That
        /// happens whether or not the export job was accepted.
        /// </summary>
        public bool LanJobExport(Guid playerID, Dictionary<string, DeviceFile> transFiles)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(playerID));
            }

            if (transFiles == null)
            {
                throw new ArgumentNullException(nameof(transFiles));
            }

            bool success = this._lanPlayerManager.NewJobExport(playerID, transFiles);
            if (this.GetPlayerStatus(playerID, out var playerStatus) && playerStatus.Category == PlayerCategory.Cloud)
            {
                this._cloudPlayerManager.SetContentToPlayer(playerStatus.CloudStatus.ServerID, string.Empty, playerID);
                playerStatus.Category = PlayerCategory.LAN;
            }

            return success;
        }

        /// <summary>
        /// An empty sequence returns without calling the LAN manager. The state and message are
        /// passed through unchanged.
        /// </summary>
        public void LanJobReset(IEnumerable<Guid> playerIDs, JobState state = JobState.None, string jobMessage = null)
        {
            if (playerIDs.Count() == 0)
            {
                return;
            }

            this._lanPlayerManager.JobReset(playerIDs, state, jobMessage);
        }

        /// <summary>
        /// The firmware argument is a file path: PairLANPlayerToZennoLixCareAsync passes the temp
        /// file it downloaded. Empty or null is rejected before the LAN job is created.
        /// </summary>
        public bool LanJobUpgrade(Guid playerID, string firmware)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(playerID));
            }

            if (string.IsNullOrEmpty(firmware))
            {
                throw new ArgumentNullException(nameof(firmware));
            }

            return this._lanPlayerManager.NewJobUpgrade(playerID, firmware);
        }

        /// <summary>
        /// Queues the LAN job that switches the player to WAN mode. The WAN export handler calls
        /// this too, and completion is reported through _lanPlayerManager_PlayerJobStatusChanged.
        /// </summary>
        public bool LanJobConfigureToWan(Guid playerID)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(playerID));
            }

            return this._lanPlayerManager.NewJobConfigureWanMode(playerID);
        }

        /// <summary>
        /// Removal is delegated to the LAN manager. The entry in the map is updated later by the
        /// LAN status events that removal produces.
        /// </summary>
        public void RemoveLanPlayer(Guid playerID)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(playerID));
            }

            this._lanPlayerManager.RemovePlayer(playerID);
        }

        /// <summary>
        /// Validates only the IP. The port and the player-count warning callback are passed
        /// straight to the LAN manager's manual add.
        /// </summary>
        public Task<LANPlayerManualAddResult> AddLanPlayerAsync(string ip, int port, LANPlayerManager.PlayerCountExceedWarningHandler playerCountExceedHandler)
        {
            if (string.IsNullOrEmpty(ip))
            {
                throw new ArgumentNullException(nameof(ip));
            }
            return this._lanPlayerManager.AddPlayerAsync(ip, port, playerCountExceedHandler);
        }

        /// <summary>
        /// The empty GUID is answered with false rather than with an exception, unlike the other
        /// ID-taking methods.
        /// </summary>
        public bool AddLanPlayer(Guid id)
        {
            if (Guid.Empty == id) return false;
            return this._lanPlayerManager.AddPlayer(id);
        }

        /// <summary>
        /// Only the ID is validated here. The password, mode and parameter are passed to the LAN
        /// manager unchanged.
        /// </summary>
        public bool SetLanPlayerPassword(Guid playerID, string password, PlayerActionMode mode = PlayerActionMode.None, object parameter = null)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(playerID));
            }

            return this._lanPlayerManager.SetPlayerPassword(playerID, password, mode, parameter);
        }

        #endregion

        /// <summary>
        /// Builds the LAN export map from a translation result. Content files go under "/" plus
        /// ContentDir and script files under the root "/". For example, with ContentDir "media" a
        /// content file lands in "/media" and a script file in "/". Dictionary.Add throws if two
        /// files share a SourceFile.
        /// </summary>
        public static Dictionary<string, DeviceFile> GetLanExportFileList(TranslateResult exportInfo)
        {
            Dictionary<string, DeviceFile> transFiles = new Dictionary<string, DeviceFile>();

            foreach (TransFileInfo file in exportInfo.ContentFiles)
            {
                transFiles.Add(file.SourceFile, new DeviceFile($"/{exportInfo.ContentDir}", file.TransedValue, Device.FileType.File));
            }

            foreach (TransFileInfo file in exportInfo.ScriptFiles)
            {
                transFiles.Add(file.SourceFile, new DeviceFile($"/", file.TransedValue, Device.FileType.File));
            }

            return transFiles;
        }

        /// <summary>
        /// Tries a LAN reboot job first when the player has LAN status. If that is absent or not
        /// accepted, it reboots through the virtual-device manager. An unknown player gives false.
        /// </summary>
        public bool RebootPlayer(Guid playerID, bool retry = false)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(playerID));
            }

            if (this.GetPlayerStatus(playerID, out PlayerStatus2 player))
            {
                bool success = false;
                if (player.LanStatus != null)
                {
                    success = this._lanPlayerManager.NewJobReboot(playerID, retry);
                }

                if (success == false && player.VirtualDeviceStatus != null)
                {
                    success = this._virtualDeviceManager.RebootDevice(player.VirtualDeviceStatus.VirtualDeviceID);
                }

                return success;
            }

            return false;
        }

        /// <summary>
        /// Both the empty ID and null args throw ArgumentException before the LAN debug-info job is
        /// queued.
        /// </summary>
        public bool CollectDebugInfo(Guid playerID, CollectDebugInfoArgs args)
        {
            if (playerID == Guid.Empty || args == null)
            {
                throw new ArgumentException();
            }

            return this._lanPlayerManager.NewJobCollectDebugInfo(playerID, args);
        }

        /// <summary>
        /// Tries the LAN screenshot job first. The fallback has the virtual-device wrapper refresh
        /// its screenshot, and it counts as success only when a screenshot file path is then set.
        /// </summary>
        public bool TakeDeviceScreenshot(Guid playerID)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentException();
            }

            if (this.GetPlayerStatus(playerID, out PlayerStatus2 status))
            {
                bool success = false;
                if (status.LanStatus != null)
                {
                    success = this._lanPlayerManager.NewJobTakeDeviceScreenshot(playerID);
                }

                if (success == false && status.VirtualDeviceStatus != null)
                {
                    status.VirtualDeviceStatus.UpdateScreenshot();
                    if (string.IsNullOrEmpty(status.VirtualDeviceStatus.ScreenshotFilepath) == false)
                    {
                        success = true;
                        // The update is raised on a thread-pool task, so this method returns
                        // before subscribers run. They therefore observe the status on another
                        // thread.
                        Task.Factory.StartNew(() =>
                        {
                            this.OnPlayerStatusChange(playerID, PlayerChangeMode.Update, status);
                        });
                    }
                }

                return success;
            }

            return false;
        }

        /// <summary>
        /// Reverts every known ID to LAN and raises an update for each. Unknown IDs are skipped
        /// silently.
        /// </summary>
        public void CancelToWan(IEnumerable<Guid> playerIDs)
        {
            foreach (Guid playerID in playerIDs)
            {
                if (this._map.TryGetValue(playerID, out PlayerStatus2 status))
                {
                    status.Category = PlayerCategory.LAN;
                    this.OnPlayerStatusChange(playerID, PlayerChangeMode.Update, status);
                }
            }
        }

        /// <summary>
        /// Marks each known player as Transition with a waiting description. The LAN and WAN job
        /// handlers later move Transition to WAN, Cloud or LAN depending on how the jobs end.
        /// </summary>
        public void ConfigureToWan(IEnumerable<Guid> playerIDs)
        {
            foreach (Guid playerID in playerIDs)
            {
                if (this._map.TryGetValue(playerID, out PlayerStatus2 status))
                {
                    status.Category = PlayerCategory.Transition;
                    status.TranStatus.Description = "Waiting...";
                    this.OnPlayerStatusChange(playerID, PlayerChangeMode.Update, status);
                }
            }
        }

        /// <summary>
        /// Both the ID and a non-empty new name are required. The rename runs asynchronously on the
        /// WAN manager and is not awaited.
        /// </summary>
        public void RenameWanPlayer(Guid playerID, string newName)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(playerID));
            }

            if (string.IsNullOrEmpty(newName))
            {
                throw new ArgumentNullException(nameof(newName));
            }

            this._wanPlayerManager.RenameAsync(playerID, newName);
        }

        /// <summary>
        /// Only players already in the map are sent to WAN. The name passed on is the cached
        /// status.Name, and unknown players are skipped without error.
        /// </summary>
        public void SetToWanMode(Guid playerID, string subPathToContent, string playerName = null)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(playerID));
            }

            if (string.IsNullOrEmpty(subPathToContent))
            {
                throw new ArgumentNullException(nameof(subPathToContent));
            }

            if (this._map.TryGetValue(playerID, out PlayerStatus2 status))
            {
                this._wanPlayerManager.SetToWANAsync(playerID, subPathToContent, status.Name);
            }
        }

        /// <summary>
        /// An empty sequence returns before the content path is validated. Otherwise each known
        /// player gets its own asynchronous WAN request with its cached name.
        /// </summary>
        public void SetToWanMode(IEnumerable<Guid> playerIDs, string subPathToContent)
        {
            if (playerIDs.Count() == 0)
            {
                return;
            }

            if (string.IsNullOrEmpty(subPathToContent))
            {
                throw new ArgumentNullException(nameof(subPathToContent));
            }

            foreach (Guid playerID in playerIDs)
            {
                if (this._map.TryGetValue(playerID, out PlayerStatus2 status))
                {
                    this._wanPlayerManager.SetToWANAsync(playerID, subPathToContent, status.Name);
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous WAN unpair without waiting for it. The entry in the map changes
        /// only when the WAN status events arrive.
        /// </summary>
        public void Unpair(Guid playerID)
        {
            if (playerID == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(playerID));
            }

            this._wanPlayerManager.UnpairAsync(playerID);
        }

        /// <summary>
        /// The pairing code must be non-empty. Pairing runs asynchronously on the WAN manager and
        /// is not awaited.
        /// </summary>
        public void Pair(string pairingCode)
        {
            if (string.IsNullOrEmpty(pairingCode))
            {
                throw new ArgumentNullException(nameof(pairingCode));
            }

            this._wanPlayerManager.PairAsync(pairingCode);
        }

        /// <summary>
        /// Delegates to the WAN manager without checking the map.
        /// </summary>
        public string GetChannelIndex(Guid playerID)
        {
            return this._wanPlayerManager.GetChannelIndex(playerID);
        }

        /// <summary>
        /// Forces a known player into the WAN category and raises an update. Unknown IDs are
        /// ignored.
        /// </summary>
        public void SetWanJobComplete(Guid playerID)
        {
            if (this._map.TryGetValue(playerID, out PlayerStatus2 playerStatus))
            {
                playerStatus.Category = PlayerCategory.WAN;
                this.OnPlayerStatusChange(playerID, PlayerChangeMode.Update, playerStatus);
            }
        }

        /// <summary>
        /// Assigns one cloud content to many players. It first filters out players without
        /// cloud-update permission, letting the permission event cancel everything. It then gets a
        /// content URL per player and, when updateAppStart is set, switches each player to cloud
        /// mode. It returns false on cancel, on an empty effective list, or when any URL is
        /// missing.
        /// </summary>
        public bool SetCloudContentToPlayer(Guid serverId, string contentId, IEnumerable<Guid> playersId, bool updateAppStart = true)
        {
            SignStaticLogger.LogInfo($"Set cloud content {contentId} to players: {string.Join(", ", playersId)}");
            if (serverId == Guid.Empty)
            {
                throw new ArgumentNullException(nameof(serverId));
            }

            // Permission is checked per player before any change. If nobody subscribes to the
            // permission event, the players without permission are simply dropped without notice.
            var noPermissionId = playersId
                .Where(id => !AuthenticationServiceManager.Instance.HasCloudUpdatePermission(id, null))
                .ToArray();
            if (noPermissionId.Count() > 0 && PlayerHasNoCloudUpdatePermissionEvent != null)
            {
                var args = new PlayerHasNoCloudUpdatePermissionArgs(playersId.ToArray(), noPermissionId.ToArray());
                PlayerHasNoCloudUpdatePermissionEvent.Invoke(this, args);
                if (args.Cancel)
                {
                    return false;
                }
            }

            // 繼續執行，過濾掉沒有權限的 Id
            var execPlayersId = playersId.Except(noPermissionId);

            // 對每一個 Player Id 設定 Cloud 的內容物，並合理化判別傳回來的位址）
            var contentUrls = new Dictionary<Guid, string>();
            // Stops at the first empty URL. Players already handled keep their assignment, but the
            // count check below then makes the method return false.
            foreach (Guid playerID in execPlayersId)
            {
                string contentUrl = this._cloudPlayerManager.SetContentToPlayer(serverId, contentId, playerID);
                if (string.IsNullOrEmpty(contentUrl))
                {
                    break;
                }
                contentUrls.Add(playerID, contentUrl);
            }

            // For example, with 3 allowed players and an empty URL for the second, contentUrls has
            // 1 entry against 3, so the result is false. An empty allowed list also gives false.
            if (contentUrls.Count != execPlayersId.Count() || execPlayersId.Count() == 0)
            {
                return false;
            }

            // 若能找到內容則對每個播放器進行適當的處理
            if (updateAppStart)
            {
                foreach (KeyValuePair<Guid, string> pair in contentUrls)
                {
                    Guid playerID = pair.Key;
                    string contentUrl = pair.Value;

                    // An early false here leaves the players earlier in the loop already switched,
                    // so the result can be false after a partial update.
                    if (!this.GetPlayerStatus(playerID, out PlayerStatus2 playerStatus))
                    {
                        return false;
                    }

                    // An empty contentId leaves the category alone. Otherwise the player becomes
                    // Cloud unless it is ZennoLixCare.
                    if (string.IsNullOrEmpty(contentId) == false)
                    {
                        if (playerStatus.Category != PlayerCategory.ZennoLixCare)
                        {
                            playerStatus.Category = PlayerCategory.Cloud;
                        }
                    }

                    bool jobSetCloudMode = false;
                    if (this._lanPlayerManager.NewJobConfigureCloudMode(playerID, contentUrl))
                    {
                        jobSetCloudMode = true;
                    }

                    // A player without a virtual device is paired synchronously. The pairing's
                    // polling loops wait up to one hour for a firmware upgrade and ten more
                    // minutes for the device to come online, so this call can block that long.
                    if (playerStatus.VirtualDeviceStatus == null)
                    {
                        Task<bool> pairTask = this.PairLANPlayerToZennoLixCareAsync(playerID);
                        pairTask.Wait();
                        if (pairTask.IsFaulted || pairTask.IsCanceled)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // With an existing virtual device, the content URL is set through the
                        // virtual-device manager only when the LAN cloud-mode job was not
                        // accepted.
                        if (jobSetCloudMode == false)
                        {
                            this._virtualDeviceManager.SetContentUrl(playerStatus.VirtualDeviceStatus.VirtualDeviceID, contentUrl);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Runs on a background task. Players that already have a virtual device, have no LAN
        /// status, or whose model the firmware manager does not list as supported pass the first
        /// stage with true. Supported models are paired directly, or first upgraded to the latest
        /// firmware and then paired. A continuation then waits for the virtual device to show
        /// online.
        /// </summary>
        public Task<bool> PairLANPlayerToZennoLixCareAsync(Guid playerID)
        {
            SignStaticLogger.LogInfo("Pair LAN player " + playerID.ToString() + " to ZennoLixCare");
            return Task.Factory.StartNew(() =>
            {
                if (!this.GetPlayerStatus(playerID, out PlayerStatus2 player))
                {
                    return false;
                }

                if (player.VirtualDeviceStatus == null && player.LanStatus != null)
                {
                    if (this._firmwareInfoManager.IsSupportZennoLixCareService(player.LanStatus.Model))
                    {
                        // When the LAN side already reports a VirtualDeviceID, it counts as
                        // paired, and only the online wait in the continuation remains.
                        if (player.LanStatus.IsSupportZennoLixCareService)
                        {
                            if (player.LanStatus.ZennoLixCareInfo != null && string.IsNullOrEmpty(player.LanStatus.ZennoLixCareInfo.VirtualDeviceID) == false)
                            {
                                return true;
                            }

                            return this._pair_lan_player_to_ZennoLixCare(playerID);
                        }
                        else
                        {
                            SignStaticLogger.LogInfo("Query firmware info");
                            FirmwareInfo info = this._firmwareInfoManager.GetLatestFirmwareInfo(player.Model);
                            if (info == null || string.IsNullOrEmpty(info.link))
                            {
                                SignStaticLogger.LogInfo("Could not get correct firmware info");
                                return false;
                            }

                            // Equal versions mean an upgrade cannot add the missing support, so
                            // pairing is attempted directly.
                            if (info.FWVersion == player.LanStatus.FirmwareVersion)
                            {
                                // 韌體相同時，有可能是沒連上 CLOUD WAN，此時執行連線看看
                                return this._pair_lan_player_to_ZennoLixCare(playerID);
                            }

                            // The firmware is downloaded synchronously to a fresh temp file, and
                            // that path is handed to LanJobUpgrade.
                            string tmpfile = Path.GetTempFileName();
                            SignStaticLogger.LogInfo("Download firmware " + info.link + " to " + tmpfile);
                            WebClient webClient = new WebClient();
                            webClient.DownloadFile(info.link, tmpfile);
                            if (!File.Exists(tmpfile))
                            {
                                return false;
                            }

                            if (!this.LanJobUpgrade(playerID, tmpfile))
                            {
                                return false;
                            }

                            var waitTime = DateTime.Now;
                            // Polls every 500 ms for up to one hour, since TimeSpan(1, 0, 0) is 1
                            // hour. It leaves early on shutdown or on a successful pairing once
                            // the reported firmware matches and the player is online.
                            while ((DateTime.Now - waitTime) <= new TimeSpan(1, 0, 0))
                            {
                                if (this._Finalizing)
                                {
                                    return false;
                                }

                                if (this.GetPlayerStatus(playerID, out PlayerStatus2 currentStatus))
                                {
                                    if (currentStatus.FirmwareVersion == info.FWVersion &&
                                        currentStatus.LanStatus.OnlineState == OnlineState.Online)
                                    {
                                        if (this._pair_lan_player_to_ZennoLixCare(playerID))
                                        {
                                            return true;
                                        }
                                    }
                                }
                                Thread.Sleep(500);
                            }
                            SignStaticLogger.LogInfo("Firmware update fail?");
                            return false;
                        }
                    }
                }

                // Reached when the entry has a virtual device, has no LAN status, or its model is
                // not supported by the firmware manager. The continuation still waits for an
                // online virtual device.
                return true;
            }).ContinueWith((Task<bool> prevTask) =>
            {
                // IsFaulted is tested first, so Result is not read on a faulted task, where
                // reading it would rethrow.
                if (prevTask.IsFaulted || prevTask.Result == false)
                {
                    return false;
                }

                var waitTime = DateTime.Now;
                // Polls every 100 ms for up to ten minutes, since TimeSpan(0, 10, 0) is 10
                // minutes, and returns true as soon as the entry's virtual device reports Online.
                while ((DateTime.Now - waitTime) <= new TimeSpan(0, 10, 0))
                {
                    if (_Finalizing)
                    {
                        return false;
                    }

                    if (GetPlayerStatus(playerID, out PlayerStatus2 currentStatus))
                    {
                        if (currentStatus.VirtualDeviceStatus != null &&
                            currentStatus.VirtualDeviceStatus.OnlineStatus == VirtualDeviceOnlineStatus.Online)
                        {
                            return true;
                        }
                    }
                    Thread.Sleep(100);
                }
                return false;
            });
        }

        /// <summary>
        /// A player in Transition reports its LastCategory, so callers see where it came from
        /// rather than the in-between state. Unknown players give Unknown and false.
        /// </summary>
        public bool GetPlayerCategory(Guid playerID, out PlayerCategory category)
        {
            category = PlayerCategory.Unknown;
            if (this._map.TryGetValue(playerID, out PlayerStatus2 tmp))
            {
                category = tmp.Category != PlayerCategory.Transition ? tmp.Category : tmp.LastCategory;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Groups the configured profiles by InternalType and registers only the first profile of
        /// each group, with version bounds 0.0. All types are ORed into the LAN model filter. For
        /// example, profiles of types A, A and B register two profiles with filter A|B.
        /// </summary>
        private void _init_lan_device_configuration()
        {
            DeviceType internalTypeFlags = DeviceType.Unknown;
            foreach (IGrouping<DeviceType, Profile> group in Settings.GetInstance().PlayerProfiles.GroupBy(profile => profile.InternalType))
            {
                Profile profile = group.First();
                this._lanPlayerManager.AddPlayerProfile(
                    profile.InternalType,
                    profile.FamilyUuid,
                    profile.FamilyUuidPrefixByteCount,
                    new List<string>(profile.CompatibleModels),
                    DeviceVersion.Parse("0.0"),
                    DeviceVersion.Parse("0.0"));
                internalTypeFlags |= profile.InternalType;
            }
            this._lanPlayerManager.SetModelFilter(internalTypeFlags);

            // 增加更新的內容
            Dictionary<string, DeviceFile> syncFiles = new Dictionary<string, DeviceFile>();
            // Registers the internal __sync.smil file as syncing content for one hardware family.
            // It is placed at the device root, because the directory is empty.
            syncFiles.Add(
                Path.Combine(Settings.GetInstance().InternalContentDir, "__sync.smil"),
                new DeviceFile($"", "__sync.smil", Device.FileType.File));
            this._lanPlayerManager.AddPlayerSyncingContent(DeviceHardwareFamily.T410_RK3188_NoX264, syncFiles);

            // PlayerInfo 檔案路徑
            this._lanPlayerManager.SetPlaylistPlayerInfoToFile(Path.Combine(Settings.GetInstance().DataDir, "players"));
            // Player info for discovered and for manually added players is kept in two separate
            // files under DataDir.
            this._lanPlayerManager.SetManualAddPlayerInfoToFile(Path.Combine(Settings.GetInstance().DataDir, "ManualAddPlayers"));
        }

        #region support method(s)
        /// <summary>
        /// Enables the ZennoLixCare service on the LAN player if it is off, waits synchronously for
        /// the virtual device to pair, then queues a LAN reboot. The result is whether that reboot
        /// job was accepted. LanStatus is read without a null check; the async caller only reaches
        /// this with a LAN status present.
        /// </summary>
        private bool _pair_lan_player_to_ZennoLixCare(Guid playerID)
        {
            SignStaticLogger.LogInfo("pair LAN player " + playerID.ToString() + " to ZennoLixCare.");
            if (!this.GetPlayerStatus(playerID, out PlayerStatus2 lanPlayerStatus))
            {
                SignStaticLogger.LogInfo("No cached player status for " + playerID.ToString());
                return false;
            }

            // 若允許雲端更新的功能不是開啟的, 則將道 ZennoLixCare 的機器設定允許更新的模式
            if (!lanPlayerStatus.LanStatus.IsZennoLixCareServiceEnable)
            {
                if (!this._lanPlayerManager.EnableZennoLixCareService(lanPlayerStatus.ID, true))
                {
                    SignStaticLogger.LogInfo("Could not enable ZennoLixCare service for " + playerID.ToString());
                    return false;
                }
            }

            // Wait blocks the calling thread until pairing ends. A faulted task or a false result
            // stops before the reboot.
            Task<bool> pairDeviceTask = this._virtualDeviceManager.PairVirtualDeviceAsync(lanPlayerStatus.ID, lanPlayerStatus.Name);
            pairDeviceTask.Wait();
            if (pairDeviceTask.IsFaulted || pairDeviceTask.Result == false)
            {
                return false;
            }

            return this._lanPlayerManager.NewJobReboot(lanPlayerStatus.ID, false);
        }

        /// <summary>
        /// Maps generic player properties onto ZennoLixCare basic and network settings. Keys
        /// without a case are dropped. Both output dictionaries are always created, so an empty
        /// input yields two empty ones.
        /// </summary>
        private void _convert_player_config_to_zennolix_care_config(IDictionary<PlayerPropTypes, string> settings, out Dictionary<ConfigBasicSetting, string> basicSettings, out Dictionary<ConfigNetworkSetting, string> networkSettings)
        {
            basicSettings = new Dictionary<ConfigBasicSetting, string>();
            networkSettings = new Dictionary<ConfigNetworkSetting, string>();
            foreach (KeyValuePair<PlayerPropTypes, string> pair in settings)
            {
                switch (pair.Key)
                {
                    case PlayerPropTypes.PlayerName:
                        basicSettings[ConfigBasicSetting.PlayerName] = pair.Value;
                        break;
                    case PlayerPropTypes.TimezoneDescription:
                        basicSettings[ConfigBasicSetting.TimeZone] = pair.Value;
                        break;
                    case PlayerPropTypes.DisplayFormat:
                        basicSettings[ConfigBasicSetting.Screen_Resolution] = pair.Value;
                        break;
                    case PlayerPropTypes.DisplayRotation:
                        basicSettings[ConfigBasicSetting.Screen_Orientation] = pair.Value;
                        break;
                    case PlayerPropTypes.Schedule_Reboot_Time:
                        basicSettings[ConfigBasicSetting.ScheduleReboot_Time] = pair.Value;
                        break;
                    // Only the on/off state is forwarded. An empty or null day list gives "False"
                    // and any other value gives "True", so the days themselves are not sent.
                    case PlayerPropTypes.Schedule_Reboot_Days:
                        if (string.IsNullOrEmpty(pair.Value))
                        {
                            basicSettings[ConfigBasicSetting.ScheduleReboot_Enable] = bool.FalseString;
                        }
                        else
                        {
                            basicSettings[ConfigBasicSetting.ScheduleReboot_Enable] = bool.TrueString;
                        }
                        break;
                    case PlayerPropTypes.ContentServerUrl:
                        basicSettings[ConfigBasicSetting.Content_ServerUrl] = pair.Value;
                        break;
                    case PlayerPropTypes.BootFromServer:
                        basicSettings[ConfigBasicSetting.Content_bootFromServer] = pair.Value;
                        break;
                    case PlayerPropTypes.Ethernet_DHCP_Enabled:
                        networkSettings[ConfigNetworkSetting.Ethernet_DHCP_Enable] = pair.Value;
                        break;
                    case PlayerPropTypes.Ethernet_DnsServers:
                        string[] dnsList = pair.Value.Split(',');
                        if (dnsList.Count() > 0)
                        {
                            networkSettings[ConfigNetworkSetting.Ethernet_DNS1] = dnsList[0].Trim();
                        }
                        if (dnsList.Count() > 1)
                        {
                            networkSettings[ConfigNetworkSetting.Ethernet_DNS2] = dnsList[1].Trim();
                        }
                        break;
                    case PlayerPropTypes.Ethernet_Enable:
                        networkSettings[ConfigNetworkSetting.Ethernet_Enable] = pair.Value;
                        break;
                    case PlayerPropTypes.Ethernet_Gateway:
                        networkSettings[ConfigNetworkSetting.Ethernet_Gateway] = pair.Value;
                        break;
                    case PlayerPropTypes.Ethernet_IP:
                        networkSettings[ConfigNetworkSetting.Ethernet_IP] = pair.Value;
                        break;
                    case PlayerPropTypes.Ethernet_Netmask:
                        networkSettings[ConfigNetworkSetting.Ethernet_Netmask] = pair.Value;
                        break;
                    case PlayerPropTypes.Wifi_DHCP_Enabled:
                        networkSettings[ConfigNetworkSetting.Wifi_DHCP_Enable] = pair.Value;
                        break;
                    case PlayerPropTypes.Wifi_DnsServers:
                        // The same split as the Ethernet DNS list, applied to the Wi-Fi DNS1 and
                        // DNS2 slots.
                        string[] dnsList2 = pair.Value.Split(',');
                        if (dnsList2.Count() > 0)
                        {
                            networkSettings[ConfigNetworkSetting.Wifi_DNS1] = dnsList2[0].Trim();
                        }
                        if (dnsList2.Count() > 1)
                        {
                            networkSettings[ConfigNetworkSetting.Wifi_DNS2] = dnsList2[1].Trim();
                        }
                        break;
                    case PlayerPropTypes.Wifi_Enabled:
                        networkSettings[ConfigNetworkSetting.Wifi_Enable] = pair.Value;
                        break;
                    case PlayerPropTypes.Wifi_Gateway:
                        networkSettings[ConfigNetworkSetting.Wifi_Gateway] = pair.Value;
                        break;
                    case PlayerPropTypes.Wifi_IP:
                        networkSettings[ConfigNetworkSetting.Wifi_IP] = pair.Value;
                        break;
                    case PlayerPropTypes.Wifi_Netmask:
                        networkSettings[ConfigNetworkSetting.Wifi_Netmask] = pair.Value;
                        break;
                    case PlayerPropTypes.Wifi_Ssid:
                        networkSettings[ConfigNetworkSetting.Wifi_SSID] = pair.Value;
                        break;
                    case PlayerPropTypes.Wifi_Authentication:
                        networkSettings[ConfigNetworkSetting.Wifi_Authentication] = pair.Value;
                        break;
                    case PlayerPropTypes.Wifi_password:
                        networkSettings[ConfigNetworkSetting.Wifi_Password] = pair.Value;
                        break;
                }
            }
        }

        #endregion
    }
}
