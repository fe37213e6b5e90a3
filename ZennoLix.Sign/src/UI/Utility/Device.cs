using System;
using System.ComponentModel;
using ZennoLix.Panda;
using ZennoLix.Sign.Manager;

namespace ZennoLix.Sign.UI.Utility {
    /// <summary>
    /// One player row in the player lists: its identity read from a PlayerStatus2, the view's flags
    /// (what the row may do and show), and the state shown, worked out by StatusStrategy. Call
    /// UpdateDeviceStatus with each new status of the player; every bound property is then
    /// announced as changed.
    /// </summary>
    public class Device : INotifyPropertyChanged, IDisposable {
        private static readonly PlayerCategory[] DEFAULT_PRIORITY = new PlayerCategory[] {
            PlayerCategory.LAN, PlayerCategory.Transition, PlayerCategory.WAN, PlayerCategory.Cloud, PlayerCategory.ZennoLixCare
        };

        private PlayerStatus2 _status;
        private CustomPriorityStrategy _strategy;
        private bool _isSelected;
        private string _password = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        public Device(PlayerStatus2 status) {
            _status = status;
            _strategy = new CustomPriorityStrategy(DEFAULT_PRIORITY) { Status = status };
            IsEditable = true;
            AllowSelect = true;
        }

        #region Identity

        public Guid Uuid {
            get { return _status.ID; }
        }

        public string Name {
            get { return _status.Name; }
        }

        public string IP {
            get { return _status.Host; }
        }

        public string Model {
            get { return _status.Model; }
        }

        public string ModelDescription {
            get { return _status.ModelDescription; }
        }

        public string FirmwareVersion {
            get { return _status.FirmwareVersion; }
        }

        public PlayerCategory Category {
            get { return _status.Category; }
        }

        public DeviceHardwareFamily HardwareFamily {
            get { return _status.DeviceType.FamilyOfType(); }
        }

        #endregion

        #region View flags

        public bool IsSelected {
            get { return _isSelected; }
            set {
                if (_isSelected != value) {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsRemovable { get; set; }

        public bool IsSupportRetry { get; set; }

        public bool IsConfigurable { get; set; }

        public bool IsEditable { get; set; }

        public bool AllowSelect { get; set; }

        public bool ShowWorkingStatus { get; set; }

        public bool ShowFirmwareVersion { get; set; }

        public bool ShowPlaylistName { get; set; }

        public string PlaylistNameText { get; set; }

        /// <summary>
        /// The password typed into the row's password box.
        /// </summary>
        public string Password {
            get { return _password; }
            set {
                if (_password != value) {
                    _password = value;
                    OnPropertyChanged("Password");
                }
            }
        }

        #endregion

        #region State

        /// <summary>
        /// Replacing the strategy points it at this player's status.
        /// </summary>
        public CustomPriorityStrategy StatusStrategy {
            get { return _strategy; }
            set {
                _strategy = value;
                if (null != _strategy) {
                    _strategy.Status = _status;
                }
                OnPropertyChanged(string.Empty);
            }
        }

        public OnlineState OnlineStatus {
            get { return (null == _strategy) ? OnlineState.Missing : _strategy.OnlineStatus; }
        }

        public JobState JobStatus {
            get { return (null == _strategy) ? JobState.None : _strategy.JobStatus; }
        }

        public int JobProgress {
            get { return (null == _strategy) ? 0 : _strategy.JobProgress; }
        }

        public bool IsShowContentStatus {
            get { return (null != _strategy) && _strategy.IsShowContentStatus; }
        }

        public ContentState ContentStatus {
            get { return (null == _strategy) ? ContentState.Unknown : _strategy.ContentStatus; }
        }

        /// <summary>
        /// The job message the player manager reports, e.g. "Export 2/5"; its first word names the
        /// job type.
        /// </summary>
        public string Job_Detail {
            get {
                if (_status.Category == PlayerCategory.Transition) {
                    return _status.TranStatus.Description;
                }
                return (null == _status.LanStatus) ? string.Empty : _status.LanStatus.JobStateMessage;
            }
        }

        public bool IsOffline {
            get { return OnlineStatus == OnlineState.Missing; }
        }

        public bool IsWorking {
            get {
                var job = JobStatus;
                return job == JobState.Pending || job == JobState.Executing || job == JobState.Cancelling;
            }
        }

        /// <summary>
        /// The player asks for its password (it refused the stored one).
        /// </summary>
        public bool IsShowEnterPassword {
            get { return OnlineStatus == OnlineState.InvalidPassword; }
        }

        /// <summary>
        /// The job failed, or the player refuses us: a wrong password or a lockout.
        /// </summary>
        public bool IsErrorOccured {
            get {
                var online = OnlineStatus;
                return JobStatus == JobState.Failed || online == OnlineState.InvalidPassword || online == OnlineState.Lockout;
            }
        }

        public bool ShowProgressBar {
            get { return ShowWorkingStatus && IsWorking; }
        }

        /// <summary>
        /// A row the view lets the user edit, of a player that answers.
        /// </summary>
        public bool CapableOfRename {
            get { return IsEditable && !IsOffline; }
        }

        #endregion

        public void UpdateDeviceStatus(PlayerStatus2 status) {
            _status = status;
            if (null != _strategy) {
                _strategy.Status = status;
            }
            OnPropertyChanged(string.Empty);
        }

        protected void OnPropertyChanged(string name) {
            var handler = PropertyChanged;
            if (null != handler) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Drops the listeners and the strategy, so a row removed from a list keeps nothing
        /// alive.
        /// </summary>
        public void Dispose() {
            PropertyChanged = null;
            if (null != _strategy) {
                _strategy.Status = null;
                _strategy = null;
            }
        }
    }
}
