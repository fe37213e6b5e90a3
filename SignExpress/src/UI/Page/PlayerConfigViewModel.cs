/*
 * Backs the player configuration page: which players can be configured, which are selected, the
 * edited settings and the debug actions. Init subscribes to player status changes and fills the
 * list; Uninit reverses both and drops edits. Each setting property reads a pending edit first and
 * otherwise the first selected player's status; setters store pending values, and Apply sends a
 * copy of them to each selected player and clears them. Any change of selection clears the pending
 * edits and re-raises every setting and visibility property. Which network and debug sections show
 * is asked of an authority adapter built from the player support configuration file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Setting;
using ZennoLix.Sign.Player;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Sign.Utility;
using SignExpress.Utility;

namespace SignExpress.UI.Page
{
    /// <summary>
    /// Model of the player configuration page. It lists the players that can be configured, and
    /// the settings edited here are kept as pending values until they are applied (SetConfig)
    /// to every selected player. A setting nobody edited shows the first selected player's value.
    /// Rebooting, taking a screenshot and collecting the debug log act on the selected players
    /// at once.
    /// </summary>
    public class PlayerConfigViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Section keys handed to the authority adapter: the first two for the network sections,
        /// the rest for the debug actions.
        /// </summary>
        public static readonly string Network_Config_Key_LAN = "lan";
        public static readonly string Network_Config_Key_WiFi = "wifi";
        public static readonly string Debug_Config_Key_LogDownload = "logDownload";
        public static readonly string Debug_Config_Key_Screenshot = "screenshot";
        public static readonly string Debug_Config_Key_Reboot = "reboot";

        /// <summary>
        /// How long a log collected for e-mail is waited for before the mail opens without it.
        /// </summary>
        private const int LogWaitSeconds = 120;

        /// <summary>
        /// Devices are owned here: each is subscribed when added and unsubscribed and disposed when
        /// removed.
        /// </summary>
        private readonly ObservableCollection<Device> _devices = new ObservableCollection<Device>();
        /// <summary>
        /// Edited values keyed by setting; a null value is stored as an empty string.
        /// </summary>
        private readonly Dictionary<PropertyType, string> _pending = new Dictionary<PropertyType, string>();
        private readonly PlayerConfigAuthorityAdapter _authority;
        private readonly IPSetting _ethernet;
        private readonly IPSetting _wifi;
        /// <summary>
        /// Held as a list copy; applied to the devices only while initialized.
        /// </summary>
        private IEnumerable<Guid> _selectedPlayerID = new List<Guid>();
        private LogProcessMode _logMode = LogProcessMode.SaveToLocal;
        private string _logEmailAddress = string.Empty;
        /// <summary>
        /// True only between Init and Uninit; a selection set before Init is kept and applied by
        /// Init, and status events handled outside this window are ignored.
        /// </summary>
        private bool _isInitialized = false;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public PlayerConfigViewModel()
        {
            // The support filter is read once, from Defaults/PlayerSupportConfig.xml under the
            // application startup path.
            _authority = new PlayerConfigAuthorityAdapter(PlayerSupportConfigFilter.Load(Path.Combine(ManagerService.Settings.ApplicationStartupPath, "Defaults", "PlayerSupportConfig.xml")));
            // Both IP settings use the same getter, setter and remover, so their edits land in
            // _pending and are applied with the other settings.
            _ethernet = new IPSetting(IPSetting.NetworkType.Ethernet, _get_property_value, _set_property_value, _remove_property_value);
            _wifi = new IPSetting(IPSetting.NetworkType.Wifi, _get_property_value, _set_property_value, _remove_property_value);
            // Reboot needs any selection, a screenshot any selected player that supports it, and
            // log collection a selection with the log section shown; these are re-queried after
            // InvalidateRequerySuggested.
            RebootCommand = new RelayCommand(p => _execute_reboot(), p => HasSelection);
            ScreenshotCommand = new RelayCommand(p => _execute_screenshot(), p => SelectedDevices.Any(d => _is_support_screenshot(d)));
            LogDownloadCommand = new RelayCommand(p => _execute_log_download(), p => HasSelection && ShowLogDownload);
        }

        #region Players
        public ObservableCollection<Device> Devices
        {
            get { return _devices; }
        }

        /// <summary>
        /// The players to select, handed over by the page that opened this one.
        /// </summary>
        public IEnumerable<Guid> SelectedPlayerID
        {
            get { return _selectedPlayerID; }
            set
            {
                // ToList copies the caller's sequence, so later changes to it do not move the
                // selection; null becomes an empty list.
                _selectedPlayerID = value != null ? value.ToList() : new List<Guid>();
                if (_isInitialized)
                {
                    _apply_selection();
                }
            }
        }

        public IList<Device> SelectedDevices
        {
            // A new list is built on every read, and the properties below read it again each time.
            get { return _devices.Where(d => d.IsSelected).ToList(); }
        }

        public bool HasSelection
        {
            get { return _devices.Any(d => d.IsSelected); }
        }

        public bool IsSingleSelection
        {
            get { return SelectedDevices.Count == 1; }
        }
        #endregion

        #region Settings
        /// <summary>
        /// Each setting shows the pending edit if there is one, else the first selected player's
        /// value; e.g. with two players selected and the first named "A", the name reads "A",
        /// setting "A" changes nothing, and setting "B" stores a pending edit that Apply sends to
        /// both.
        /// </summary>
        public string PlayerName
        {
            get { return _get_property_value(PropertyType.PlayerName); }
            set { _set_and_notify(PropertyType.PlayerName, value, "PlayerName"); }
        }

        public string SoundLevel
        {
            get { return _get_property_value(PropertyType.SoundLevel); }
            set { _set_and_notify(PropertyType.SoundLevel, value, "SoundLevel"); }
        }

        public string DisplayFormat
        {
            get { return _get_property_value(PropertyType.DisplayFormat); }
            set { _set_and_notify(PropertyType.DisplayFormat, value, "DisplayFormat"); }
        }

        public string DisplayRotation
        {
            get { return _get_property_value(PropertyType.DisplayRotation); }
            set { _set_and_notify(PropertyType.DisplayRotation, value, "DisplayRotation"); }
        }

        public string TimezoneDescription
        {
            get { return _get_property_value(PropertyType.TimezoneDescription); }
            set { _set_and_notify(PropertyType.TimezoneDescription, value, "TimezoneDescription"); }
        }

        public string ContentServerUrl
        {
            get { return _get_property_value(PropertyType.ContentServerUrl); }
            set { _set_and_notify(PropertyType.ContentServerUrl, value, "ContentServerUrl"); }
        }

        public string Password
        {
            get { return _get_property_value(PropertyType.Password); }
            set { _set_and_notify(PropertyType.Password, value, "Password"); }
        }

        public string WifiSsid
        {
            get { return _get_property_value(PropertyType.Wifi_Ssid); }
            set { _set_and_notify(PropertyType.Wifi_Ssid, value, "WifiSsid"); }
        }

        public string WifiAuthentication
        {
            get { return _get_property_value(PropertyType.Wifi_Authentication); }
            set { _set_and_notify(PropertyType.Wifi_Authentication, value, "WifiAuthentication"); }
        }

        public string WifiPassword
        {
            get { return _get_property_value(PropertyType.Wifi_password); }
            set { _set_and_notify(PropertyType.Wifi_password, value, "WifiPassword"); }
        }

        public string ScheduleRebootDays
        {
            get { return _get_property_value(PropertyType.Schedule_Reboot_Days); }
            set { _set_and_notify(PropertyType.Schedule_Reboot_Days, value, "ScheduleRebootDays"); }
        }

        public string ScheduleRebootTime
        {
            get { return _get_property_value(PropertyType.Schedule_Reboot_Time); }
            set { _set_and_notify(PropertyType.Schedule_Reboot_Time, value, "ScheduleRebootTime"); }
        }

        public IPSetting EthernetSetting
        {
            get { return _ethernet; }
        }

        public IPSetting WifiSetting
        {
            get { return _wifi; }
        }

        public bool ShowEthernet
        {
            // Asked again with the current selection on every read; _on_selection_changed raises
            // all five visibility properties.
            get { return _authority.IsShowNetworkConfig(Network_Config_Key_LAN, SelectedDevices); }
        }

        public bool ShowWifi
        {
            get { return _authority.IsShowNetworkConfig(Network_Config_Key_WiFi, SelectedDevices); }
        }

        public bool ShowLogDownload
        {
            get { return _authority.IsShowDebugConfig(Debug_Config_Key_LogDownload, SelectedDevices); }
        }

        public bool ShowScreenshot
        {
            get { return _authority.IsShowDebugConfig(Debug_Config_Key_Screenshot, SelectedDevices); }
        }

        public bool ShowReboot
        {
            get { return _authority.IsShowDebugConfig(Debug_Config_Key_Reboot, SelectedDevices); }
        }

        /// <summary>
        /// The last screenshot of the first selected player that has one.
        /// </summary>
        public string ScreenshotPath
        {
            get
            {
                foreach (var device in SelectedDevices)
                {
                    PlayerStatus2 status;
                    // A player is skipped unless its status is known, names a screenshot path, and
                    // that file exists on disk.
                    if (ManagerService.PlayerManager.GetPlayerStatus(device.Uuid, out status) && !string.IsNullOrEmpty(status.DeviceScreenshot) && File.Exists(status.DeviceScreenshot))
                    {
                        return status.DeviceScreenshot;
                    }
                }
                return null;
            }
        }

        public IEnumerable<LogProcessMode> LogModes
        {
            // Every LogProcessMode value, in declaration order.
            get { return Enum.GetValues(typeof(LogProcessMode)).Cast<LogProcessMode>(); }
        }

        public LogProcessMode LogMode
        {
            get { return _logMode; }
            set
            {
                _logMode = value;
                OnPropertyChanged("LogMode");
            }
        }

        public string LogEmailAddress
        {
            get { return _logEmailAddress; }
            set
            {
                // Null is stored as an empty string.
                _logEmailAddress = value ?? string.Empty;
                OnPropertyChanged("LogEmailAddress");
            }
        }

        public ICommand RebootCommand { get; private set; }
        public ICommand ScreenshotCommand { get; private set; }
        public ICommand LogDownloadCommand { get; private set; }
        #endregion

        #region Life time
        /// <summary>
        /// Lists the configurable players and follows their changes until Uninit.
        /// </summary>
        public void Init()
        {
            ManagerService.PlayerManager.PlayerStatusChanged += PlayerManager_PlayerStatusChanged;
            // Clears any list left from an earlier Init before filling it again.
            _clear_devices();
            foreach (var status in ManagerService.PlayerManager.Players)
            {
                if (ManagerService.PlayerManager.IsPlayerConfigurable(status.ID))
                {
                    _add_device(status);
                }
            }
            // The flag is set before the selection is applied, so later sets of SelectedPlayerID
            // take effect at once.
            _isInitialized = true;
            _apply_selection();
        }

        public void Uninit()
        {
            // Cleared first, so status handlers already queued on the dispatcher return when they
            // run.
            _isInitialized = false;
            ManagerService.PlayerManager.PlayerStatusChanged -= PlayerManager_PlayerStatusChanged;
            _clear_devices();
            _pending.Clear();
        }
        #endregion

        #region Apply
        /// <summary>
        /// Whether there are edited settings and players to send them to.
        /// </summary>
        public bool CanApply
        {
            // False when nothing is edited or no player is selected.
            get { return HasSelection && _pending.Count > 0; }
        }

        /// <summary>
        /// Sends the edited settings to every selected player.
        /// </summary>
        public void Apply()
        {
            var devices = SelectedDevices;
            foreach (var device in devices)
            {
                // Each player gets its own copy of the edits, since _pending is cleared right
                // after the loop.
                ManagerService.PlayerManager.ConfigurPlayer(device.Uuid, new Dictionary<PropertyType, string>(_pending));
            }
            _pending.Clear();
            // With the edits gone the getters fall back to the player values, so every setting is
            // raised for the bindings to read again.
            _raise_settings_changed();
        }
        #endregion

        #region Private
        private string _get_property_value(PropertyType type)
        {
            string value;
            if (_pending.TryGetValue(type, out value))
            {
                // A pending edit wins even when it is an empty string.
                return value ?? string.Empty;
            }
            var device = SelectedDevices.FirstOrDefault();
            PlayerStatus2 status;
            if (device != null && ManagerService.PlayerManager.GetPlayerStatus(device.Uuid, out status))
            {
                // A missing property reads as an empty string, as does a setting with no selection
                // or no known status.
                return status.GetProperty(type) ?? string.Empty;
            }
            return string.Empty;
        }

        private void _set_property_value(PropertyType type, string value)
        {
            // The Unknnown type is never stored.
            if (type == PropertyType.Unknnown)
            {
                return;
            }
            _pending[type] = value ?? string.Empty;
            // The pending count changes CanApply, so WPF is asked to re-query the commands'
            // CanExecute.
            CommandManager.InvalidateRequerySuggested();
        }

        private void _remove_property_value(PropertyType type)
        {
            _pending.Remove(type);
            CommandManager.InvalidateRequerySuggested();
        }

        private void _set_and_notify(PropertyType type, string value, string name)
        {
            // Compared with the shown value, so writing what is displayed adds no pending entry;
            // null and empty string count as equal.
            if (_get_property_value(type) == (value ?? string.Empty))
            {
                return;
            }
            _set_property_value(type, value);
            OnPropertyChanged(name);
        }

        private void _apply_selection()
        {
            var ids = new HashSet<Guid>(_selectedPlayerID);
            // An empty ID list leaves the devices' current IsSelected flags untouched.
            if (ids.Count > 0)
            {
                foreach (var device in _devices)
                {
                    device.IsSelected = ids.Contains(device.Uuid);
                }
            }
            // The selection refresh runs even when no flag changed, so opening the page always
            // clears edits and raises every property.
            _on_selection_changed();
        }

        private void _on_selection_changed()
        {
            // Edits belong to the players they were made for; another selection starts afresh.
            _pending.Clear();
            OnPropertyChanged("SelectedDevices");
            OnPropertyChanged("HasSelection");
            OnPropertyChanged("IsSingleSelection");
            OnPropertyChanged("ShowEthernet");
            OnPropertyChanged("ShowWifi");
            OnPropertyChanged("ShowLogDownload");
            OnPropertyChanged("ShowScreenshot");
            OnPropertyChanged("ShowReboot");
            _raise_settings_changed();
            // Re-queries the commands, whose CanExecute depends on the selection.
            CommandManager.InvalidateRequerySuggested();
        }

        private void _raise_settings_changed()
        {
            foreach (var name in new[] { "PlayerName", "SoundLevel", "DisplayFormat", "DisplayRotation", "TimezoneDescription",
                "ContentServerUrl", "Password", "WifiSsid", "WifiAuthentication", "WifiPassword", "ScheduleRebootDays",
                "ScheduleRebootTime", "ScreenshotPath" })
            {
                OnPropertyChanged(name);
            }
            // The IP settings are told to refresh as well, since they read through the same
            // getter.
            _ethernet.trigger();
            _wifi.trigger();
        }

        private void _add_device(PlayerStatus2 status)
        {
            // Every device listed here is marked configurable.
            var device = new Device(status) { IsConfigurable = true };
            device.PropertyChanged += Device_PropertyChanged;
            _devices.Add(device);
        }

        private void _clear_devices()
        {
            foreach (var device in _devices)
            {
                device.PropertyChanged -= Device_PropertyChanged;
                device.Dispose();
            }
            _devices.Clear();
        }

        private void Device_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only selection changes matter; other device properties do not touch the settings.
            if (e.PropertyName == "IsSelected")
            {
                _on_selection_changed();
            }
        }

        private void PlayerManager_PlayerStatusChanged(object sender, PlayerStatusChangeEventArgs args)
        {
            // Status changes are applied on the UI thread, where the device list and its bindings
            // live.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Checked inside the queued action because Uninit may run between the event and
                // this action.
                if (!_isInitialized || args.Status == null)
                {
                    return;
                }
                var device = _devices.FirstOrDefault(d => d.Uuid == args.Status.ID);
                bool configurable = ManagerService.PlayerManager.IsPlayerConfigurable(args.Status.ID);
                // A new configurable player is added, one that is no longer configurable is
                // removed, and a known one is updated.
                if (device == null && configurable)
                {
                    _add_device(args.Status);
                }
                else if (device != null && !configurable)
                {
                    device.PropertyChanged -= Device_PropertyChanged;
                    _devices.Remove(device);
                    device.Dispose();
                    // The removed player may have been selected, so the selection refresh runs and
                    // clears the edits.
                    _on_selection_changed();
                }
                else if (device != null)
                {
                    device.UpdateDeviceStatus(args.Status);
                    if (device.IsSelected)
                    {
                        // Only a selected player can change the shown screenshot.
                        OnPropertyChanged("ScreenshotPath");
                    }
                }
            }));
        }

        private void _execute_reboot()
        {
            foreach (var device in SelectedDevices)
            {
                // Every selected player is sent a reboot, without a confirmation here.
                ManagerService.PlayerManager.RebootPlayer(device.Uuid);
            }
        }

        private void _execute_screenshot()
        {
            // Players that do not report screenshot support are skipped.
            foreach (var device in SelectedDevices.Where(d => _is_support_screenshot(d)))
            {
                ManagerService.PlayerManager.TakeDeviceScreenshot(device.Uuid);
            }
        }

        /// <summary>
        /// Each player's configuration, playing SMIL, device information and screenshot are
        /// collected into a folder of their own: under a chosen folder, or under the temporary
        /// folder to be attached to an e-mail.
        /// </summary>
        private void _execute_log_download()
        {
            string root;
            // Saving locally asks for a folder first; Cancel ends here before any folder is
            // created.
            if (_logMode == LogProcessMode.SaveToLocal)
            {
                var dlg = new System.Windows.Forms.FolderBrowserDialog() { ShowNewFolderButton = true };
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                root = dlg.SelectedPath;
            }
            else
            {
                // For e-mail, files go to TmpPath/playerlog/ in a folder named by the current
                // local time as yyyyMMdd-HHmmss.
                root = Path.Combine(ManagerService.Settings.TmpPath, "playerlog", DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            }

            var files = new List<string>();
            foreach (var device in SelectedDevices)
            {
                // Each player's folder is its file-safe name, an underscore and the same kind of
                // time stamp, e.g. "Hall:1" becomes "Hall_1_" followed by the stamp.
                string dir = Path.Combine(root, _safe_name(device.Name) + "_" + DateTime.Now.ToString("yyyyMMdd-HHmmss"));
                Directory.CreateDirectory(dir);
                var args = new CollectDebugInfoArgs()
                {
                    ConfigFilePath = Path.Combine(dir, "config.xml"),
                    SmilFilePath = Path.Combine(dir, "index.smil"),
                    DeviceInfoFilePath = Path.Combine(dir, "deviceinfo.xml"),
                    DeviceScreenshotFilePath = Path.Combine(dir, "screenshot.jpg"),
                };
                // The four paths are listed only when the manager accepts the collection request
                // for that player.
                if (ManagerService.PlayerManager.CollectDebugInfo(device.Uuid, args))
                {
                    files.Add(args.ConfigFilePath);
                    files.Add(args.SmilFilePath);
                    files.Add(args.DeviceInfoFilePath);
                    files.Add(args.DeviceScreenshotFilePath);
                }
            }

            if (_logMode == LogProcessMode.Email)
            {
                // The address and subject are taken before the task starts, so later edits on the
                // page do not change this mail.
                string address = _logEmailAddress;
                string subject = ManagerService.Settings.ProductName + " player log";
                // The players write the files while their jobs run; the mail waits for them.
                Task.Factory.StartNew(() =>
                {
                    var deadline = DateTime.Now.AddSeconds(LogWaitSeconds);
                    // Polls once a second until every listed file exists or 120 seconds have
                    // passed; e.g. if one file never appears, the mail opens after about two
                    // minutes with the others.
                    while (DateTime.Now < deadline && files.Any(f => !File.Exists(f)))
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    // Only files that exist by then are attached; the task is not awaited and the
                    // page does not wait for it.
                    CommonAPIs.MailTo(address, subject, files.Where(File.Exists).ToList());
                });
            }
        }

        private static bool _is_support_screenshot(Device device)
        {
            PlayerStatus2 status;
            // False when the player's status is unknown.
            return ManagerService.PlayerManager.GetPlayerStatus(device.Uuid, out status) && status.IsSupportDeviceScreenshot;
        }

        private static string _safe_name(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            // Each character invalid in a file name becomes '_', and a null name becomes "player".
            var chars = (name ?? "player").Select(c => invalid.Contains(c) ? '_' : c).ToArray();
            // An empty name also becomes "player", so the folder name never starts with the
            // underscore.
            return chars.Length > 0 ? new string(chars) : "player";
        }
        #endregion
    }
}
