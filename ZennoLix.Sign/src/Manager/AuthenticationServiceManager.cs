/*
 * Decides, for each target player, whether a playlist can be downloaded or published to it.
 * CheckExportability classifies every player through _get_exportability, groups the players by
 * outcome, raises the warning event once per non-Enable group, and returns true only when no
 * warning was raised. Classification reads the player status through PlayerStatusAdapter, the
 * playlist's export settings and the cloud login state. The adapter's license check calls back
 * into the shared Instance's HasCloudUpdatePermission, so the status is read again there when no
 * virtual device ID is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZennoLix.Weblib;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Manager
{
    public class AuthenticationServiceManager
    {
        /// <summary>
        /// Only Enable and Unknow_Player have explicit values; every later member takes the
        /// previous value plus one, so inserting or reordering members shifts the numbers of all
        /// members after it.
        /// </summary>
        public enum Exportability
        {
            Enable = 0,
            Unknow_Player = 1,
            Unknow_Playlist,
            // 本地內容, 播放器不在LAN端, 播放器在登入服務
            Unable_LocalContent_not_in_LAN_in_ZennoLixCare,
            // 本地內容, 播放器不在LAN端, 播放器不在登入服務(LAN不在登入服務)
            Unable_LocalContent_not_in_LAN_not_in_ZennoLixCare,
            // 雲端內容, 在LAN有下載, 播放器在登入服務, 播放器在登入服務內不在線
            Unable_CloudContent_in_LAN_in_ZennoLixCare_offline,
            // 雲端內容, 在LAN有下載, 播放器在登入服務, 播放器在登入服務內但是沒有權限
            Unable_CloudContent_in_LAN_in_ZennoLixCare_no_license,
            // 雲端內容, 在LAN有下載, 播放器不在登入服務(無法確認是否在登入服務LAN端)
            Unable_CloudContent_in_LAN_not_in_ZennoLixCare,
            // 雲端內容, 在LAN有下載, 播放器不在登入服務(此登入服務內存在播放器), 但不是目前登入的登入服務
            Unable_CloudContent_in_LAN_not_current_ZennoLixCare_account,
            // 雲端內容, 在LAN有下載, 播放器在登入服務, 登入服務未登入
            Unable_CloudContent_in_LAN_ZennoLixCare_account_logout,
            // 雲端內容, 播放器不在LAN端, 播放器在登入服務, 播放器在登入服務內不在線
            Unable_CloudContent_not_in_LAN_in_ZennoLixCare_offline,
            // 雲端內容, 播放器不在LAN端, 播放器在登入服務, 播放器在登入服務內但是沒有權限
            Unable_CloudContent_not_in_LAN_in_ZennoLixCare_no_license,
            // 播放器不在LAN端, 播放器不在登入服務(LAN也不在登入服務)
            Unable_CloudContent_not_in_LAN_not_in_ZennoLixCare
        }

        /// <summary>
        /// One instance is built per distinct non-Enable outcome; PlayerIDs is the list of every
        /// player that got that outcome in a single CheckExportability call.
        /// </summary>
        public class ExportabilityWarningParams
        {
            /// <summary>
            /// 下載/發佈 播放表ID
            /// </summary>
            public Guid PlaylistID;
            /// <summary>
            /// 下載/發佈之目標播放器
            /// </summary>
            public IEnumerable<Guid> PlayerIDs;
            /// <summary>
            /// 播放表與播放器下載/發佈之情形
            /// </summary>
            public Exportability Exportability;
        }
        /// <summary>
        /// 每個非Enable之Exportability(且有對應播放器)都會觸發一次此事件.
        /// </summary>
        public EventHandler<ExportabilityWarningParams> ExportabilityWarningEvent;

        /// <summary>
        /// Private so the Lazy factory below is the only way to create the instance.
        /// </summary>
        private AuthenticationServiceManager()
        {
        }

        public static AuthenticationServiceManager Instance { get { return c_Instance.Value; } }

        /// <summary>
        /// Lazy with the default constructor runs the factory once even under concurrent first
        /// access, so every caller of Instance shares one manager and its handler field.
        /// </summary>
        private static Lazy<AuthenticationServiceManager> c_Instance
            = new Lazy<AuthenticationServiceManager>(() => { return new AuthenticationServiceManager(); });

        /// <summary>
        /// An empty playerIDs gives no events and returns true; a null one throws on enumeration. A
        /// duplicated ID is classified twice and appears twice in its group's list. Example: for
        /// players A and B Enable and C Unknow_Player, one event fires carrying [C] and the method
        /// returns false.
        /// </summary>
        public bool CheckExportability(Guid playlistID, IEnumerable<Guid> playerIDs)
        {
            // 紀錄每個Exportability下的playerID清單
            var playersWithExportability = new Dictionary<Exportability, List<Guid>>();
            foreach (var playerID in playerIDs)
            {
                var exportability = _get_exportability(playlistID, playerID);
                // 需要確認是否此可能是非配對之裝置
                if (exportability == Exportability.Unable_CloudContent_in_LAN_not_in_ZennoLixCare)
                {
                    // This blocks the calling thread until pairing finishes. Only a completed task
                    // with a true result causes reclassification; a false result keeps the first
                    // outcome.
                    var pairTask = PlayerManager.GetInstance().PairLANPlayerToZennoLixCareAsync(playerID);
                    pairTask.Wait();
                    if (!pairTask.IsFaulted && pairTask.Result)
                        exportability = _get_exportability(playlistID, playerID);
                }
                // Grouping by outcome is what limits the event to one raise per outcome rather
                // than one per player.
                if (playersWithExportability.ContainsKey(exportability))
                    playersWithExportability[exportability].Add(playerID);
                else playersWithExportability.Add(exportability, new List<Guid>() { playerID });
            }

            bool warning = false;
            // Enable players are dropped here, so they never reach a handler.
            foreach (var kvp in playersWithExportability.Where(kvp => kvp.Key != Exportability.Enable))
            {
                var exportability = kvp.Key;
                var ids = kvp.Value;
                if (ids.Count > 0)
                {
                    warning = true;
                    var eventObject = new ExportabilityWarningParams()
                    {
                        PlaylistID = playlistID,
                        Exportability = exportability,
                        PlayerIDs = ids
                    };
                    // Handlers run synchronously inside this loop, before the return value is
                    // known to the caller.
                    if (ExportabilityWarningEvent != null) ExportabilityWarningEvent(this, eventObject);
                }
            }
            return !warning;
        }
        /// <summary>
        /// Branch order matters: the player status comes first, then the empty-playlist case, then
        /// the playlist lookup, then the cloud/local split. An unknown player is reported before
        /// the playlist is examined at all.
        /// </summary>
        private static Exportability _get_exportability(Guid playlistID, Guid playerID)
        {
            PlayerStatus2 playerStatus;
            if (!PlayerManager.GetInstance().GetPlayerStatus(playerID, out playerStatus)
                || playerStatus == null)
                return Exportability.Unknow_Player;

            var statusAdapter = new PlayerStatusAdapter(playerStatus);

            // 本地內容下架
            if (playlistID == Guid.Empty)
            {
                if (statusAdapter.IsCurrentZennoLixCareAccountDevice)
                {
                    if (ZennoLixCareAuthenticationService.Instance.AccountLoginStatus.LoginStatus != LoginStatus.Login)
                        return Exportability.Unable_CloudContent_in_LAN_ZennoLixCare_account_logout;
                    return Exportability.Enable;
                }
                else if (statusAdapter.IsInLAN)
                {
                    // 因為LAN端Player支援多餘LAN ZennoLixCare之雲端資料, 因此仍須判斷
                    try
                    {
                        // Both this check and the one below only choose which non-Enable value to
                        // return. A player whose LAN virtual device ID is in the account's list
                        // still reaches the final return below, as does any exception, which is
                        // logged.
                        if (string.IsNullOrEmpty(statusAdapter.VirtualDeviceIDFromLAN))
                            return Exportability.Unable_CloudContent_in_LAN_not_in_ZennoLixCare;
                        if (!ZennoLix.Weblib.VirtualDeviceManager.GetInstance().AllVirtualDeviceID.Contains(statusAdapter.VirtualDeviceIDFromLAN))
                            return Exportability.Unable_CloudContent_in_LAN_not_current_ZennoLixCare_account;
                    }
                    catch (Exception ex)
                    {
                        SignApp.Web.Logger.SignStaticLogger.LogError(
     "Exception : " + ex.ToString());
                    }
                    return Exportability.Unable_CloudContent_in_LAN_not_in_ZennoLixCare;
                }
                else
                    return Exportability.Unable_CloudContent_not_in_LAN_not_in_ZennoLixCare;
            }

            // A playlistID that is non-empty but unknown yields Unknow_Playlist, not an exception.
            var playlist = PlaylistManager.GetInstance().GetPlaylist(playlistID);
            if (playlist == null)
                return Exportability.Unknow_Playlist;

            // player只要「雲端輸出 & 且有設定媒體檔, 就是所謂雲端播放表」
            if (playlist.ExportSettings != null
                && playlist.ExportSettings.Mode == PlaylistExportMode.CloudServer
                && playlist.ExportSettings.Parameters != null)
            {
                // The login check comes before any device check, so while logged out every cloud
                // playlist reports the in_LAN logout value, even for players that are not on the
                // LAN.
                if (ZennoLixCareAuthenticationService.Instance.AccountLoginStatus.LoginStatus != LoginStatus.Login)
                    return Exportability.Unable_CloudContent_in_LAN_ZennoLixCare_account_logout;

                // For an account device, online status is checked before the license. Example:
                // online, no license, on the LAN gives
                // Unable_CloudContent_in_LAN_in_ZennoLixCare_no_license; offline and off the LAN
                // gives Unable_CloudContent_not_in_LAN_in_ZennoLixCare_offline.
                if (statusAdapter.IsCurrentZennoLixCareAccountDevice)
                {
                    if (statusAdapter.IsZennoLixCareOnline)
                    {
                        if (statusAdapter.HasCloudUpdateLicense)
                            return Exportability.Enable;

                        // 在IA LAN端
                        if (statusAdapter.IsInLAN)
                            return Exportability.Unable_CloudContent_in_LAN_in_ZennoLixCare_no_license;
                        else
                            return Exportability.Unable_CloudContent_not_in_LAN_in_ZennoLixCare_no_license;
                    }
                    else
                    {
                        if (statusAdapter.IsInLAN)
                            return Exportability.Unable_CloudContent_in_LAN_in_ZennoLixCare_offline;
                        else
                            return Exportability.Unable_CloudContent_not_in_LAN_in_ZennoLixCare_offline;
                    }
                }
                // 在Player LAN端
                else if (statusAdapter.IsInLAN)
                {
                    // 因為LAN端Player支援多餘LAN ZennoLixCare之雲端資料, 因此仍須判斷
                    try
                    {
                        // Same decision as the local-takedown branch, except that exceptions here
                        // are swallowed without logging.
                        if (string.IsNullOrEmpty(statusAdapter.VirtualDeviceIDFromLAN))
                            return Exportability.Unable_CloudContent_in_LAN_not_in_ZennoLixCare;
                        if (!ZennoLix.Weblib.VirtualDeviceManager.GetInstance().AllVirtualDeviceID.Contains(statusAdapter.VirtualDeviceIDFromLAN))
                            return Exportability.Unable_CloudContent_in_LAN_not_current_ZennoLixCare_account;
                    }
                    catch { }
                    return Exportability.Unable_CloudContent_in_LAN_not_in_ZennoLixCare;
                }
                else
                    return Exportability.Unable_CloudContent_not_in_LAN_not_in_ZennoLixCare;
            }
            else
            {
                // 不在Player的LAN端, 亦不是目前IA Login登入之帳號
                if (statusAdapter.IsInLAN)
                    return Exportability.Enable;
                else if (statusAdapter.IsCurrentZennoLixCareAccountDevice)
                    return Exportability.Unable_LocalContent_not_in_LAN_in_ZennoLixCare;
                else
                    return Exportability.Unable_LocalContent_not_in_LAN_not_in_ZennoLixCare;
            }
        }

        /// <summary>
        /// With no virtualDeviceID given, the ID is taken from the player's status. If the status
        /// lookup fails, null is passed on. If the lookup succeeds but yields a null status, the
        /// exception is caught below.
        /// </summary>
        public bool HasCloudUpdatePermission(Guid playerID, string virtualDeviceID = null)
        {
            try
            {
                if (virtualDeviceID == null)
                {
                    PlayerStatus2 playerStatus;
                    if (PlayerManager.GetInstance().GetPlayerStatus(playerID, out playerStatus))
                        virtualDeviceID = playerStatus.VirtualDeviceStatus != null ?
                            playerStatus.VirtualDeviceStatus.VirtualDeviceID : null;
                }
                // Requires the UpdateCloudContent bit to be set; other flags in the returned value are
                // ignored.
                return (ZennoLixCareAuthenticationService.Instance.GetVirtualDeviceFunction(playerID, virtualDeviceID)
                    & DeviceFunction.UpdateCloudContent) == DeviceFunction.UpdateCloudContent;
            }

            catch (Exception ex)
            {
                // Every exception, including one from the cloud service, becomes false, so
                // HasCloudUpdateLicense never throws through here.
                SignApp.Web.Logger.SignStaticLogger.LogError(
$"Check cloud permission exception: {ex.ToString()}");
                return false;
            }
        }

        /// <summary>
        /// Unlike HasCloudUpdatePermission, a null virtualDeviceID is passed to the service as is,
        /// with no status lookup. Any exception becomes DeviceFunction.None.
        /// </summary>
        public DeviceFunction GetDeviceFunction(Guid playerID, string virtualDeviceID = null)
        {
            try
            {
               return ZennoLixCareAuthenticationService.Instance.GetVirtualDeviceFunction(playerID, virtualDeviceID);
            }
            catch { return DeviceFunction.None; }
        }

        /// <summary>
        /// Wraps one status snapshot; every property reads _status on each call, and
        /// HasCloudUpdateLicense also reaches the cloud service each time.
        /// </summary>
        private class PlayerStatusAdapter
        {
            public PlayerStatusAdapter(PlayerStatus2 status)
            {
                _status = status;
            }
            private readonly PlayerStatus2 _status;
            /// <summary>
            /// Any OnlineState other than Missing counts as being on the LAN, and a null LanStatus
            /// counts as not being on it.
            /// </summary>
            public bool IsInLAN { get { return _status.LanStatus != null ? _status.LanStatus.OnlineState != OnlineState.Missing : false; } }
            /// <summary>
            /// Membership in the current cloud account is inferred only from VirtualDeviceStatus
            /// being non-null.
            /// </summary>
            public bool IsCurrentZennoLixCareAccountDevice { get { return _status.VirtualDeviceStatus != null; } }
            public bool IsZennoLixCareOnline
            {
                get
                {
                    if (!IsCurrentZennoLixCareAccountDevice) return false;
                    else return _status.VirtualDeviceStatus.OnlineStatus == VirtualDeviceOnlineStatus.Online;
                }
            }
            /// <summary>
            /// Returns false without a service call when the player has no virtual device status.
            /// </summary>
            public bool HasCloudUpdateLicense
            {
                get
                {
                    if (!IsCurrentZennoLixCareAccountDevice) return false;
                    return AuthenticationServiceManager.Instance.HasCloudUpdatePermission
                        (_status.ID, _status.VirtualDeviceStatus != null ? _status.VirtualDeviceStatus.VirtualDeviceID : null);
                }
            }
            /// <summary>
            /// Returns string.Empty both when the player is off the LAN and when the LAN info is
            /// missing and the read throws, so callers' IsNullOrEmpty checks cover both cases.
            /// </summary>
            public string VirtualDeviceIDFromLAN
            {
                get
                {
                    try
                    {
                        if (IsInLAN)
                            return _status.LanStatus.ZennoLixCareInfo.VirtualDeviceID;
                    }
                    catch { }
                    return string.Empty;
                }
            }
        }
    }
}
