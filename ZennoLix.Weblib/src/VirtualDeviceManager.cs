/*
 * Keeps a status table of the signed-in account's virtual devices and reports its changes as
 * events. Start runs one background thread that loops until Close. While an Account or User token
 * is held, the loop lists the devices from the care service, rebuilds each status, stores it in a
 * concurrent map keyed by device ID and raises Add, Update or Remove. Without such a token it
 * empties the map instead. UpdateToken, pairing and Close wake the loop early through an
 * auto-reset event. The task methods look up a paired device in that map and forward the call with
 * its paired ID.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SignApp.Web.Logger;
using ZennoLix.Weblib.ZennoLixCare;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// One virtual device of the signed-in account: the device record, the player paired to it,
    /// its settings as last reported and whether it is online.
    /// </summary>
    public class VirtualDeviceStatus
    {
        /// <summary>
        /// Starts a status from one listing entry; OnlineStatus stays Unknown until _update_devices
        /// decides it, and PlayerID and CurrentSettings are filled in later.
        /// </summary>
        internal VirtualDeviceStatus(VirtualDevice device)
        {
            VirtualDeviceInfo = device;
            OnlineStatus = VirtualDeviceOnlineStatus.Unknown;
        }

        /// <summary>
        /// Copies every property of another status, so _read_current_settings can change the copy
        /// and swap it into the map while the instance stored before, which event handlers may
        /// still hold, is left as it was.
        /// </summary>
        internal VirtualDeviceStatus(VirtualDeviceStatus status)
        {
            VirtualDeviceInfo = status.VirtualDeviceInfo;
            PlayerID = status.PlayerID;
            CurrentSettings = status.CurrentSettings;
            OnlineStatus = status.OnlineStatus;
        }

        public VirtualDevice VirtualDeviceInfo { get; internal set; }
        public Guid PlayerID { get; internal set; }
        public DeviceCurrentSettings CurrentSettings { get; internal set; }
        public VirtualDeviceOnlineStatus OnlineStatus { get; internal set; }
    }

    public class VirtualDeviceStatusChangeEvent : EventArgs
    {
        public VirtualDeviceStatusChangeEvent(PlayerChangeMode mode, VirtualDeviceStatus status)
        {
            Mode = mode;
            Status = status;
        }

        public PlayerChangeMode Mode { get; private set; }
        public VirtualDeviceStatus Status { get; private set; }
    }

    /// <summary>
    /// Follows the virtual devices of the signed-in account: lists them while tokens are held,
    /// raises Add, Update and Remove as devices with a player come, change and go, and sends tasks (settings,
    /// reboot, content address, screenshot) to them. A device is Online while its last heartbeat
    /// is at most five minutes old on the service's clock, Offline after that, and Disconnected
    /// while no player is paired to it.
    /// </summary>
    public class VirtualDeviceManager
    {
        public delegate void VirtualDeviceStatusChangedEventHandler(object sender, VirtualDeviceStatusChangeEvent args);
        public event VirtualDeviceStatusChangedEventHandler VirtualDeviceStatusChanged;

        /// <summary>
        /// Read by GetOnlineStatus with &lt;=, so a heartbeat exactly five minutes old still counts
        /// as Online.
        /// </summary>
        internal static readonly TimeSpan OnlineHeartbeatAge = TimeSpan.FromMinutes(5);
        /// <summary>
        /// Seconds between two listings of the devices.
        /// </summary>
        internal static int MonitorIntervalSeconds = 30;

        /// <summary>
        /// Created on the first GetInstance call; c_Lock makes concurrent first calls get the same
        /// instance.
        /// </summary>
        private static VirtualDeviceManager c_Instance;
        private static readonly object c_Lock = new object();

        public static VirtualDeviceManager GetInstance()
        {
            lock (c_Lock)
            {
                if (c_Instance == null)
                {
                    c_Instance = new VirtualDeviceManager();
                }
                return c_Instance;
            }
        }

        /// <summary>
        /// Keyed by virtual device ID. The monitor thread writes it, the settings-refresh task
        /// replaces entries, and task methods read it on caller threads, so it must allow
        /// concurrent access.
        /// </summary>
        private readonly ConcurrentDictionary<string, VirtualDeviceStatus> _devices = new ConcurrentDictionary<string, VirtualDeviceStatus>();
        /// <summary>
        /// Last token of each type from UpdateToken; a null token is stored as empty, which
        /// _has_token and _take_screenshot treat as absent.
        /// </summary>
        private readonly ConcurrentDictionary<ZennoLixCareTokenType, string> _tokens = new ConcurrentDictionary<ZennoLixCareTokenType, string>();
        /// <summary>
        /// Auto-reset: a Set made while the loop is busy makes its next wait return at once, so a
        /// wake-up is not lost, and each wait consumes it.
        /// </summary>
        private readonly AutoResetEvent _wakeUp = new AutoResetEvent(false);
        private Thread _monitorThread;
        /// <summary>
        /// Volatile so the monitor thread sees the flag that Close sets from another thread.
        /// </summary>
        private volatile bool _isClosing;

        private VirtualDeviceManager()
        {
        }

        public void Start()
        {
            // A second Start while a thread exists does nothing; after Close has cleared
            // _monitorThread, Start makes a new thread.
            if (_monitorThread != null) { return; }
            _isClosing = false;
            _monitorThread = new Thread(_monitor) { IsBackground = true, Name = "VirtualDeviceMonitor" };
            _monitorThread.Start();
        }

        public void Close()
        {
            // The flag is set before the event so the loop, once woken from its wait, sees it and
            // ends.
            _isClosing = true;
            _wakeUp.Set();
            if (_monitorThread != null)
            {
                // Waits at most ten seconds; a loop still inside a slow service call may outlive
                // Close, but as a background thread it does not keep the process alive.
                _monitorThread.Join(TimeSpan.FromSeconds(10));
                _monitorThread = null;
            }
        }

        /// <summary>
        /// Takes the tokens of a new sign-in; empty tokens (sign-out) drop every device.
        /// </summary>
        internal void UpdateToken(IEnumerable<KeyValuePair<ZennoLixCareTokenType, string>> tokens)
        {
            // Only the types in the list are overwritten; other types keep their earlier token.
            foreach (var token in tokens)
            {
                _tokens[token.Key] = token.Value ?? string.Empty;
            }
            // Wakes the loop so a new sign-in lists devices, or a sign-out removes them, without
            // waiting for the interval.
            _wakeUp.Set();
        }

        public IEnumerable<string> AllVirtualDeviceID
        {
            // An array snapshot, so callers can enumerate it while the monitor changes the map.
            get { return _devices.Keys.ToArray(); }
        }

        internal string GetPairedID(string virtualDeviceID)
        {
            VirtualDeviceStatus status;
            // Null for an unknown device; an empty PairedID is returned as it is.
            return _devices.TryGetValue(virtualDeviceID, out status) ? status.VirtualDeviceInfo.PairedID : null;
        }

        #region Tasks

        /// <summary>
        /// Asks the device to report its settings again, and reads them once it had time to.
        /// </summary>
        public bool RefreshCurrentSettings(string virtualDeviceID)
        {
            VirtualDeviceStatus status;
            // Fails without a request when the device is unknown or has no paired ID.
            if (!_try_get_paired(virtualDeviceID, out status)) { return false; }
            if (!ZennoLixCareService.Instance.RefreshCurrentSettings(virtualDeviceID, status.VirtualDeviceInfo.PairedID))
            {
                return false;
            }
            // Returns true as soon as the request is accepted; the settings are read five seconds
            // later on a pool thread, and Update is raised only if that read succeeds.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(TimeSpan.FromSeconds(5));
                _read_current_settings(virtualDeviceID);
            });
            return true;
        }

        public bool ModifyConfigBasicSetting(string virtualDeviceID, IDictionary<ConfigBasicSetting, string> settings)
        {
            VirtualDeviceStatus status;
            // The && chain skips the service call and returns false for an unknown or unpaired
            // device; the other Modify, Reboot and SetContentUrl methods work the same way.
            return _try_get_paired(virtualDeviceID, out status) &&
                ZennoLixCareService.Instance.ModifyConfigBasicSetting(virtualDeviceID, status.VirtualDeviceInfo.PairedID, settings);
        }

        public bool ModifyConfigNetworkSetting(string virtualDeviceID, IDictionary<ConfigNetworkSetting, string> settings)
        {
            VirtualDeviceStatus status;
            return _try_get_paired(virtualDeviceID, out status) &&
                ZennoLixCareService.Instance.ModifyConfigNetworkSetting(virtualDeviceID, status.VirtualDeviceInfo.PairedID, settings);
        }

        public bool RebootDevice(string virtualDeviceID)
        {
            VirtualDeviceStatus status;
            return _try_get_paired(virtualDeviceID, out status) &&
                ZennoLixCareService.Instance.RebootDevice(virtualDeviceID, status.VirtualDeviceInfo.PairedID);
        }

        public bool SetContentUrl(string virtualDeviceID, string contentUrl)
        {
            VirtualDeviceStatus status;
            return _try_get_paired(virtualDeviceID, out status) &&
                ZennoLixCareService.Instance.SetContentUrl(virtualDeviceID, status.VirtualDeviceInfo.PairedID, contentUrl);
        }

        /// <summary>
        /// Makes a virtual device for the player and pairs the player to it; the device list is
        /// read again right after.
        /// </summary>
        public Task<bool> PairVirtualDeviceAsync(Guid playerID, string playerName)
        {
            // The continuation runs whether pairing succeeded or faulted: the loop is woken either
            // way so the list is read soon, and a fault becomes false because Result is read only
            // when IsFaulted is false.
            return ZennoLixCareService.Instance.PairDeviceAsync(playerID, playerName).ContinueWith(task =>
            {
                _wakeUp.Set();
                return !task.IsFaulted && task.Result;
            });
        }

        /// <summary>
        /// Address of the device's screenshot; null when the device is unknown, not online or
        /// not licensed for screenshots. forceUpdate asks the device for a new screenshot first
        /// and makes the address unique, so no cached picture is shown.
        /// </summary>
        public Uri GetDeviceScreenshot(string virtualDeviceID, bool forceUpdate)
        {
            VirtualDeviceStatus status;
            // The online state checked here is the one from the last listing, so it can be up to
            // one interval old.
            if (!_try_get_paired(virtualDeviceID, out status) || status.OnlineStatus != VirtualDeviceOnlineStatus.Online)
            {
                return null;
            }
            // The device's licensed functions come from the authentication service, keyed by
            // player ID and device ID.
            var function = ZennoLixCareAuthenticationService.Instance.GetVirtualDeviceFunction(status.PlayerID, virtualDeviceID);
            if (!function.HasFlag(DeviceFunction.GetScreenshot))
            {
                return null;
            }
            // With forceUpdate, a failed request for a new screenshot gives null rather than an
            // address to an older picture.
            if (forceUpdate && !_take_screenshot(virtualDeviceID, status.VirtualDeviceInfo.PairedID))
            {
                return null;
            }
            return ZennoLixCareService.Instance.GetDeviceScreenshotUrl(virtualDeviceID, status.VirtualDeviceInfo.PairedID, forceUpdate);
        }

        private bool _take_screenshot(string virtualDeviceID, string virtualDevicePairedID)
        {
            string token;
            // The API version the service reports picks the route: v23July2019 sends a task with
            // the Application token; any other version sends a ticket through the v1 adapter with
            // the User token. A missing or empty token returns false without a request.
            if (ZennoLixCareService.Instance.APIVersion == ZennoLixCareAPIVersion.v23July2019)
            {
                return _tokens.TryGetValue(ZennoLixCareTokenType.Application, out token) && !string.IsNullOrEmpty(token) &&
                    !SetVirtualDeviceTaskAdapter.SetVirtualDeviceTask(token, virtualDeviceID, TaskActionID.TakeScreenshot).IsFault;
            }
            return _tokens.TryGetValue(ZennoLixCareTokenType.User, out token) && !string.IsNullOrEmpty(token) &&
                !ZennoLixCare.v1.ZennoLixCareAPIV1Helper.IsRequestFail(
                    ZennoLixCare.v1.SetTicketV1Adapter.Send(virtualDeviceID, virtualDevicePairedID, token, TaskActionID.TakeScreenshot, null, null, 0u, 0u, 0u), false);
        }

        #endregion

        #region Monitor

        private bool _has_token
        {
            get
            {
                string token;
                // Needs a non-empty Account or User token; an Application token alone does not
                // count, so the loop then removes every device.
                return _tokens.Values.Any(t => !string.IsNullOrEmpty(t)) &&
                    (_tokens.TryGetValue(ZennoLixCareTokenType.Account, out token) && !string.IsNullOrEmpty(token) ||
                     _tokens.TryGetValue(ZennoLixCareTokenType.User, out token) && !string.IsNullOrEmpty(token));
            }
        }

        private void _monitor()
        {
            while (!_isClosing)
            {
                // Each pass is caught so an exception from the service or an event handler is
                // logged and the loop goes on after the next wait.
                try
                {
                    if (_has_token)
                    {
                        _update_devices();
                    }
                    else
                    {
                        _remove_all();
                    }
                }
                catch (Exception ex)
                {
                    SignStaticLogger.LogError("Monitor virtual devices exception: " + ex.ToString());
                }
                // Waits MonitorIntervalSeconds, or less when UpdateToken, PairVirtualDeviceAsync
                // or Close sets the event.
                _wakeUp.WaitOne(TimeSpan.FromSeconds(MonitorIntervalSeconds));
            }
        }

        private void _update_devices()
        {
            string serverTime;
            // A null list leaves the map unchanged and raises nothing, so a failed call does not
            // report every device as removed.
            var devices = ZennoLixCareService.Instance.ListVirtualDevices(out serverTime);
            if (devices == null)
            {
                return;
            }
            // Heartbeat ages are measured on the service's clock when it sends a time, and on the
            // local UTC clock when it does not.
            var now = _parse_ms(serverTime) ?? DateTime.UtcNow;

            // Entries with an empty ID get no status.
            foreach (var device in devices.Where(d => !string.IsNullOrEmpty(d.ID)))
            {
                var status = new VirtualDeviceStatus(device);
                VirtualDeviceStatus old;
                bool known = _devices.TryGetValue(device.ID, out old);
                if (known)
                {
                    // Settings from earlier passes are kept, so a listing without status detail
                    // neither clears them nor forces a new fetch; fresh detail replaces them
                    // below.
                    status.CurrentSettings = old.CurrentSettings;
                }

                if (device.Detail != null && device.Detail.Status != null)
                {
                    status.CurrentSettings = ToCurrentSettings(device.Detail.Status);
                }
                // The player ID from the listing detail wins; the one inside the settings is the
                // fallback.
                status.PlayerID = device.Detail != null ? device.Detail.PlayerID : Guid.Empty;
                if (status.PlayerID == Guid.Empty && status.CurrentSettings != null && status.CurrentSettings.DeviceSettings != null)
                {
                    status.PlayerID = status.CurrentSettings.DeviceSettings.PlayerID;
                }

                // An unpaired device is Disconnected and gets neither a heartbeat check nor a
                // settings fetch.
                if (!device.isPaired || string.IsNullOrEmpty(device.PairedID))
                {
                    status.OnlineStatus = VirtualDeviceOnlineStatus.Disconnected;
                }
                else
                {
                    // HeartbeatTime is Unix milliseconds; zero or less counts as no heartbeat.
                    DateTime? heartbeat = device.Detail != null && device.Detail.HeartbeatTime > 0
                        ? DateTimeOffset.FromUnixTimeMilliseconds(device.Detail.HeartbeatTime).UtcDateTime
                        : (DateTime?)null;
                    var deviceNow = now;
                    // Only when the listing has no heartbeat is the service asked per device; that
                    // reply's own server time is then used, and a null reply leaves the heartbeat
                    // null, which means Offline.
                    if (heartbeat == null)
                    {
                        var data = ZennoLixCareService.Instance.GetHeartbeat(device.ID, device.PairedID);
                        if (data != null)
                        {
                            heartbeat = _parse_ms(data.UpdateTime);
                            deviceNow = _parse_ms(data.Servertime) ?? now;
                        }
                    }
                    status.OnlineStatus = GetOnlineStatus(heartbeat, deviceNow);
                    // If this fetch fails, settings stay null and the next pass tries again.
                    if (status.CurrentSettings == null)
                    {
                        _fill_current_settings(status);
                    }
                }

                // Stored before the event, so a handler that asks the manager sees the new status.
                _devices[device.ID] = status;
                if (!known)
                {
                    // _raise drops events for a device with no player ID, so a device whose player
                    // ID appears on a later pass is first reported by an Update, because PlayerID
                    // differs from the stored status.
                    _raise(PlayerChangeMode.Add, status);
                }
                else if (_is_changed(old, status))
                {
                    _raise(PlayerChangeMode.Update, status);
                }
            }

            // Any stored device missing from this listing is removed; ToList copies the keys first
            // so the map can change during the loop.
            var ids = new HashSet<string>(devices.Select(d => d.ID));
            foreach (var id in _devices.Keys.Where(id => !ids.Contains(id)).ToList())
            {
                VirtualDeviceStatus removed;
                // Remove is raised only for an entry this call actually removed.
                if (_devices.TryRemove(id, out removed))
                {
                    _raise(PlayerChangeMode.Remove, removed);
                }
            }
        }

        /// <summary>
        /// Online when the last heartbeat is at most five minutes older than now, on the
        /// service's clock; Offline otherwise or with no heartbeat at all.
        /// </summary>
        internal static VirtualDeviceOnlineStatus GetOnlineStatus(DateTime? heartbeatUtc, DateTime nowUtc)
        {
            // Example: with the service at 1,000,000 ms, a heartbeat at 760,000 ms is 4 minutes
            // old and Online, while one at 640,000 ms is 6 minutes old and Offline.
            if (heartbeatUtc.HasValue && nowUtc - heartbeatUtc.Value <= OnlineHeartbeatAge)
            {
                return VirtualDeviceOnlineStatus.Online;
            }
            return VirtualDeviceOnlineStatus.Offline;
        }

        private void _remove_all()
        {
            // Keys are copied first; each removed device raises Remove, subject to the player-ID
            // rule in _raise.
            foreach (var id in _devices.Keys.ToList())
            {
                VirtualDeviceStatus removed;
                if (_devices.TryRemove(id, out removed))
                {
                    _raise(PlayerChangeMode.Remove, removed);
                }
            }
        }

        private void _read_current_settings(string virtualDeviceID)
        {
            VirtualDeviceStatus old;
            // The device may have gone in the five seconds since the refresh request; then nothing
            // happens.
            if (!_devices.TryGetValue(virtualDeviceID, out old)) { return; }
            var status = new VirtualDeviceStatus(old);
            // On success the copy replaces the map entry and Update is raised even when the
            // settings are unchanged; on failure the map is left alone.
            if (_fill_current_settings(status))
            {
                _devices[virtualDeviceID] = status;
                _raise(PlayerChangeMode.Update, status);
            }
        }

        private bool _fill_current_settings(VirtualDeviceStatus status)
        {
            DeviceCurrentSettings settings;
            string raw;
            // On failure the status is not touched and false tells the caller nothing was read.
            if (!ZennoLixCareService.Instance.GetCurrentSettings(status.VirtualDeviceInfo.ID, status.VirtualDeviceInfo.PairedID, out settings, out raw))
            {
                return false;
            }
            status.CurrentSettings = settings;
            // The player ID is taken from the settings only when none is known yet.
            if (status.PlayerID == Guid.Empty && settings != null && settings.DeviceSettings != null)
            {
                status.PlayerID = settings.DeviceSettings.PlayerID;
            }
            return true;
        }

        private static bool _is_changed(VirtualDeviceStatus a, VirtualDeviceStatus b)
        {
            // Settings are compared through their JSON text, so a change in any serialized member
            // counts without relying on Equals.
            return a.OnlineStatus != b.OnlineStatus ||
                a.PlayerID != b.PlayerID ||
                a.VirtualDeviceInfo.Name != b.VirtualDeviceInfo.Name ||
                a.VirtualDeviceInfo.PairedID != b.VirtualDeviceInfo.PairedID ||
                JsonConvert.SerializeObject(a.CurrentSettings) != JsonConvert.SerializeObject(b.CurrentSettings);
        }

        private bool _try_get_paired(string virtualDeviceID, out VirtualDeviceStatus status)
        {
            status = null;
            // False for an empty ID, an unknown device or an empty PairedID; callers use status
            // only when the result is true.
            return !string.IsNullOrEmpty(virtualDeviceID) &&
                _devices.TryGetValue(virtualDeviceID, out status) &&
                !string.IsNullOrEmpty(status.VirtualDeviceInfo.PairedID);
        }

        private void _raise(PlayerChangeMode mode, VirtualDeviceStatus status)
        {
            // A device with no player yet stays in the device list only; it is reported once it has one.
            if (status.PlayerID == Guid.Empty) { return; }
            // Handlers run on the calling thread, usually the monitor thread, so an exception from
            // one ends the rest of that pass and is logged by _monitor.
            VirtualDeviceStatusChanged?.Invoke(this, new VirtualDeviceStatusChangeEvent(mode, status));
        }

        private static DateTime? _parse_ms(string milliseconds)
        {
            long ms;
            // An empty or non-numeric text gives null, and callers then fall back to another clock
            // or treat the heartbeat as absent.
            if (!string.IsNullOrEmpty(milliseconds) && long.TryParse(milliseconds, out ms))
            {
                return DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime;
            }
            return null;
        }

        /// <summary>
        /// Flattens the nested status sections of a device into the settings view.
        /// </summary>
        internal static DeviceCurrentSettings ToCurrentSettings(VirtualDeviceDetailStatus detail)
        {
            // Only format and rotation go into the display view; everything else goes into the
            // device settings.
            var s = new DeviceSettings();
            var display = new DeviceDisplaySettings();
            if (detail.Info != null)
            {
                s.PlayerIDFromJson = detail.Info.PlayerID;
                s.PlayerName = detail.Info.PlayerName;
                s.FirmwareVersion = detail.Info.FirmwareVersion;
                s.ModelName = detail.Info.ModelName;
                s.ModelDescription = detail.Info.ModelDescription;
                s.PCB = detail.Info.PCB;
                s.PCBRevision = detail.Info.PCBRevision;
                s.WarrantyName = detail.Info.WarrantyName;
                s.WarrantyEndDate = detail.Info.WarrantyEndDate;
                s.iCareVersion = detail.Info.iCareVersion;
                s.ForegroundActivity = detail.Info.ForegroundActivity;
            }
            if (detail.Time != null)
            {
                s.TimeZone = detail.Time.TimeZone;
                s.LocalTime = detail.Time.LocalTime;
            }
            if (detail.App != null && detail.App.Start != null)
            {
                s.AppStart = detail.App.Start;
            }
            if (detail.Hardware != null)
            {
                // Only the first video output and the first audio output are read.
                var video = detail.Hardware.VideoOut != null ? detail.Hardware.VideoOut.FirstOrDefault() : null;
                if (video != null)
                {
                    s.VideoFormat = display.DisplayFormat = video.Format;
                    // A null rotation keeps the default value of VideoRotation, and that same
                    // value goes to the display view.
                    s.VideoRotation = display.DisplayRotation = video.Rotation ?? s.VideoRotation;
                    // A missing HDCP section reads as disabled.
                    s.HDCPEnable = video.HDCP != null && video.HDCP.Enable;
                }
                var audio = detail.Hardware.AudioOut != null ? detail.Hardware.AudioOut.FirstOrDefault() : null;
                if (audio != null)
                {
                    s.SoundLevel = audio.MasterSoundLevel;
                }
                if (detail.Hardware.HDMI != null && detail.Hardware.HDMI.Audio != null)
                {
                    s.HDMIAudioSamplingRate = detail.Hardware.HDMI.Audio.SamplingRate;
                }
            }
            if (detail.Net != null && detail.Net.Ethernet != null)
            {
                var e = detail.Net.Ethernet;
                s.EthernetConnected = e.Connected;
                // A missing DHCP section reads as DHCP enabled; the Wi-Fi block below does the
                // same.
                s.EthernetDHCPEnable = e.DHCP == null || e.DHCP.DHCPEnable;
                s.EthernetDNS1 = e.DNS1;
                s.EthernetDNS2 = e.DNS2;
                s.EthernetEnable = e.Enable;
                s.EthernetGateway = e.Gateway;
                s.EthernetIP = e.IP;
                s.EthernetMAC = e.MAC;
                s.EthernetNetmask = e.Netmask;
            }
            if (detail.Net != null && detail.Net.Wifi != null)
            {
                var w = detail.Net.Wifi;
                s.WifiAuthentication = w.Authentication;
                s.WifiConnected = w.Connected;
                s.WifiDHCPEnable = w.DHCP == null || w.DHCP.DHCPEnable;
                s.WifiDNS1 = w.DNS1;
                s.WifiDNS2 = w.DNS2;
                s.WifiEnable = w.Enable;
                s.WifiGateway = w.Gateway;
                s.WifiIP = w.IP;
                s.WifiMAC = w.MAC;
                s.WifiNetmask = w.Netmask;
                s.WifiSSID = w.SSID;
            }
            if (detail.Debug != null && detail.Debug.ADB != null)
            {
                s.EnableDebugAdb = detail.Debug.ADB.Enable;
                if (detail.Debug.ADB.Tcp != null)
                {
                    s.EnableDebugTcp = detail.Debug.ADB.Tcp.Enable;
                    s.DebugTcpPort = detail.Debug.ADB.Tcp.Port;
                }
            }
            if (detail.Schedule != null && detail.Schedule.Reboot != null)
            {
                s.RebootDays = detail.Schedule.Reboot.RebootDays;
                s.RebootEnable = detail.Schedule.Reboot.RebootEnable;
                s.RebootTime = detail.Schedule.Reboot.RebootTime;
            }
            return new DeviceCurrentSettings() { DeviceSettings = s, DisplaySettings = display };
        }

        #endregion
    }
}
