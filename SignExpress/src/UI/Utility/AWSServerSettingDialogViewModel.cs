/*
 * Holds the state of a two-step WPF dialog that adds or edits an AWS S3 cloud server
 * configuration. The constructor makes two clones of the given config: one stays unchanged as a
 * baseline, and the bound properties write every edit into the other. In the Credential step the
 * user picks a CSV credential file, and validity is checked again each time the path changes. OK
 * in that step asks the cloud server manager for settings tied to the credential, copies any it
 * finds into the edits and moves to the Others step. OK in the Others step closes the window with
 * a true result. Regions are shown by display name but stored by system name, through a lookup
 * built once in the constructor.
 */
using ZennoLix.Weblib.CloudServer.AWS;
using Microsoft.Win32;
using SignExpress.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace SignExpress.UI.Utility
{
    public class AWSServerSettingDialogViewModel : INotifyPropertyChanged
    {
        #region Data member, event handler, property and method
        /// <summary>
        /// Chooses the dialog title; OK in the Credential step switches it to Modify when the cloud
        /// returns an AWS config for the credential.
        /// </summary>
        public enum SettingMode
        {
            Add,
            Modify
        }
        /// <summary>
        /// The dialog starts in Credential and moves to Others on OK; the OK rules and the file
        /// picker depend on which step is current.
        /// </summary>
        public enum Step
        {
            Credential,
            Others
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region Data member and constructor
        private SettingMode _mode;
        /// <summary>
        /// Baseline used only to compare the IAM user ID of the chosen credential.
        /// </summary>
        private readonly AWSS3ServerConfig _oldConfig;
        /// <summary>
        /// Working copy that every property setter writes to.
        /// </summary>
        private readonly AWSS3ServerConfig _newConfig;
        /// <summary>
        /// Never set in the constructor, so it starts at the enum default, Credential.
        /// </summary>
        private Step _step;
        private bool _isCredentialInvalid;
        /// <summary>
        /// Built from the tuples in AllRegions, with Item2 as the key and Item1 as the value;
        /// ToDictionary throws if two regions share a display name.
        /// </summary>
        private Dictionary<string, string> _dicBucketRegionDisplayNameToSystemName; // key = display name, value = system name

        public AWSServerSettingDialogViewModel(AWSS3ServerConfig config, SettingMode mode)
        {
            _mode = mode;
            _oldConfig = config.Clone() as AWSS3ServerConfig;
            _newConfig = config.Clone() as AWSS3ServerConfig;

            // Sets the initial validity; no handlers can be attached yet, so the change events it
            // raises reach nobody.
            _update_is_credential_invalid();

            _dicBucketRegionDisplayNameToSystemName = AWSS3ServerConfig.AllRegions.ToDictionary(x => x.Item2, x => x.Item1);
            this.OKCommand = new RelayCommand(_execute_ok_command, _can_execute_ok_command);
            this.CancelCommand = new RelayCommand(_execute_cancel_command);
            this.SelectCredentialFileCommand = new RelayCommand(_execute_select_credential_file_command, _can_execute_select_credential_file_command);
        }
        #endregion

        #region properties of dialog appearance
        public string DialogTitle
        {
            get
            {
                switch (_mode)
                {
                    case SettingMode.Add:
                        return ManagerService.LangManager.Text(@"Text.CloudServerSetting.Title.Add");
                    case SettingMode.Modify:
                        return ManagerService.LangManager.Text(@"Text.CloudServerSetting.Title.Update");
                    default:
                        return string.Empty;
                }
            }
        }
        #endregion

        #region properties of business logic
        public SettingMode Mode
        {
            get { return _mode; }
            private set
            {
                if (_mode != value)
                {
                    _mode = value;
                    OnPropertyChanged("Mode");
                }
            }
        }
        public Step SettingStep
        {
            get { return _step; }
            set
            {
                if (_step != value)
                {
                    _step = value;
                    OnPropertyChanged("SettingStep");
                }
            }
        }
        /// <summary>
        /// Returns a new clone on each read, so changes the caller makes do not reach the dialog's
        /// working copy.
        /// </summary>
        public AWSS3ServerConfig Config
        {
            get
            {
                var config = _newConfig.Clone() as AWSS3ServerConfig;
                return config;
            }
        }
        public string CredentialFilepath
        {
            get { return _newConfig.CredentialFilepath; }
            // Has no equality check, so every assignment validates again and notifies both path
            // and file name, because the file name is derived from the path.
            set
            {
                _newConfig.CredentialFilepath = value;
                _update_is_credential_invalid();
                OnPropertyChanged("CredentialFilepath");
                OnPropertyChanged("CredentialFilename");
            }
        }
        public string CredentialFilename
        {
            get { return Path.GetFileName(this.CredentialFilepath); }
        }
        public bool IsCredentialInvalid
        {
            get { return _isCredentialInvalid; }
            // IsShowCredentialWarning is derived from this value, so both are notified.
            private set
            {
                if (_isCredentialInvalid != value)
                {
                    _isCredentialInvalid = value;
                    OnPropertyChanged("IsCredentialInvalid");
                    OnPropertyChanged("IsShowCredentialWarning");
                }
            }
        }
        /// <summary>
        /// Hides the warning while no file is chosen, even though the credential counts as invalid
        /// then.
        /// </summary>
        public bool IsShowCredentialWarning
        {
            get
            {
                if (string.IsNullOrEmpty(this.CredentialFilepath))
                    return false;
                return this.IsCredentialInvalid;
            }
        }
        /// <summary>
        /// If the baseline has no user ID, any credential passes; otherwise the new ID must equal
        /// the old one exactly.
        /// </summary>
        public bool IsSameIAMUserID
        {
            get
            {
                if (string.IsNullOrEmpty(_oldConfig.CredentialUserID))
                    return true;
                return _oldConfig.CredentialUserID == _newConfig.CredentialUserID;
            }
        }
        public IEnumerable<string> AllBucketRegion
        {
            get { return _dicBucketRegionDisplayNameToSystemName.Keys; }
        }
        /// <summary>
        /// Reverse lookup by system name; with no match, FirstOrDefault yields a default pair whose
        /// Key is null, and the OK check treats that as empty.
        /// </summary>
        public string BucketRegion
        {
            get
            {
                try
                {
                    var kvp = _dicBucketRegionDisplayNameToSystemName.FirstOrDefault(x => x.Value == _newConfig.BucketRegionSystemName);
                    return kvp.Key;
                }
                catch
                {
                    return string.Empty;
                }

            }

            // A display name that is not in the lookup is ignored, so the stored region stays
            // unchanged.
            set
            {
                string sys;
                if (_dicBucketRegionDisplayNameToSystemName.TryGetValue(value, out sys) == true)
                {
                    if (_newConfig.BucketRegionSystemName != sys)
                    {
                        _newConfig.BucketRegionSystemName = sys;
                        OnPropertyChanged("BucketRegion");
                    }
                }
            }
        }
        public string ServerNickname
        {
            get { return _newConfig.Name; }
            set
            {
                if (_newConfig.Name != value)
                {
                    _newConfig.Name = value;
                    OnPropertyChanged("ServerNickname");
                }
            }
        }
        /// <summary>
        /// OK in the Others step needs this to be greater than zero.
        /// </summary>
        public int PlayerCheckFrequency
        {
            get { return _newConfig.PlayerCheckFrequency; }
            set
            {
                if (_newConfig.PlayerCheckFrequency != value)
                {
                    _newConfig.PlayerCheckFrequency = value;
                    OnPropertyChanged("PlayerCheckFrequency");
                }
            }
        }
        public bool EnablePlaylog
        {
            get { return _newConfig.EnablePlaylog; }
            set
            {
                if (_newConfig.EnablePlaylog != value)
                {
                    _newConfig.EnablePlaylog = value;
                    OnPropertyChanged("EnablePlaylog");
                }
            }
        }
        /// <summary>
        /// The playlog option is shown only when the Playlog feature flag is Support.
        /// </summary>
        public bool ShowEnablePlaylog
        {
            get
            {
                return (ManagerService.Settings.SupportFeature.Playlog == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support);
            }
        }
        #endregion

        #region Command
        public ICommand OKCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }
        public ICommand SelectCredentialFileCommand { get; private set; }
        /// <summary>
        /// The parameter must be the dialog Window, or OK stays disabled. Credential step: the file
        /// must exist and pass validation. Others step: frequency above zero, a nickname and a
        /// region that maps to a display name; e.g. frequency 0 with a valid name and region still
        /// disables OK.
        /// </summary>
        private bool _can_execute_ok_command(object p)
        {
            var result = p is Window;

            switch (SettingStep)
            {
                case Step.Credential:
                    // A missing file disables OK in this step before validity is even checked.
                    if (!File.Exists(this.CredentialFilepath))
                        return false;
                    result &= (!this.IsCredentialInvalid);
                    break;
                case Step.Others:
                    result &= ((this.PlayerCheckFrequency > 0) && (!string.IsNullOrEmpty(this.ServerNickname)) && (!string.IsNullOrEmpty(this.BucketRegion)));
                    break;
            }
            return result;
        }
        private void _execute_ok_command(object p)
        {
            var step = this.SettingStep;
            switch (step)
            {
                case Step.Credential:
                    ZennoLix.Weblib.CloudServer.ICloudServerProperty _prop;
                    // When the lookup fails or returns a non-AWS property, the step still advances
                    // and keeps the local values.
                    if (ManagerService.CloudServerManager.GetCloudServerPropertybyCredentialFile(CredentialFilepath, out _prop))
                        if (_prop is ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig)
                        {
                            var propertyOnCloud = _prop as ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig;
                            // An empty Guid from the cloud keeps the local Uuid.
                            if (propertyOnCloud.Uuid != Guid.Empty)
                                _newConfig.Uuid = propertyOnCloud.Uuid;
                            // A region from the cloud that is not in the known list keeps the local one.
                            var regionKvp = _dicBucketRegionDisplayNameToSystemName.FirstOrDefault(kvp => kvp.Value == propertyOnCloud.BucketRegionSystemName);
                            if (regionKvp.Key != null)
                                this.BucketRegion = regionKvp.Key;
                            // The cloud name is taken as is; if it is empty, OK stays disabled
                            // until the user types a nickname.
                            this.ServerNickname = propertyOnCloud.Name;
                            // Only a positive cloud frequency replaces the local one.
                            if (propertyOnCloud.PlayerCheckFrequency > 0)
                                this.PlayerCheckFrequency = propertyOnCloud.PlayerCheckFrequency;
                            this.EnablePlaylog = propertyOnCloud.EnablePlaylog;
                            // Raises only the Mode notification; DialogTitle is not notified here.
                            this.Mode = SettingMode.Modify;
                        }
                    // Advances whether or not the cloud lookup found settings.
                    this.SettingStep = Step.Others;
                    break;
                case Step.Others:
                    var win = p as Window;
                    if (win != null)
                    {
                        // Makes ShowDialog return true to whoever opened the window.
                        win.DialogResult = true;
                        win.Close();
                    }
                    break;
            }
        }
        private void _execute_cancel_command(object p)
        {
            var win = p as Window;
            if (win != null)
            {
                win.DialogResult = false;
                win.Close();
            }
        }
        /// <summary>
        /// The picker works only in the Credential step, so the credential cannot change after the
        /// cloud settings have been copied in.
        /// </summary>
        private bool _can_execute_select_credential_file_command(object obj)
        {
            return (this.SettingStep == Step.Credential);
        }
        private void _execute_select_credential_file_command(object obj)
        {
            // Invoke runs the picker on the UI thread and waits for it to finish.
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                var dialog = new OpenFileDialog();
                dialog.Filter = @"Credentials (*.csv)|*.csv";
                var result = dialog.ShowDialog();
                // ShowDialog returns a nullable bool; cancelling gives false and leaves the path
                // unchanged.
                if (result == true)
                {
                    this.CredentialFilepath = dialog.FileName;
                }
            }));
        }
        #endregion

        #region Helper
        /// <summary>
        /// Checks in order: an empty path is invalid, then a missing file, and otherwise the IAM
        /// user ID decides. IsSameIAMUserID is computed rather than stored, so it is notified every
        /// time.
        /// </summary>
        private void _update_is_credential_invalid()
        {
            if (string.IsNullOrEmpty(_newConfig.CredentialFilepath))
                this.IsCredentialInvalid = true;
            else if (!File.Exists(_newConfig.CredentialFilepath))
                this.IsCredentialInvalid = true;
            else
                this.IsCredentialInvalid = !this.IsSameIAMUserID;
            OnPropertyChanged("IsSameIAMUserID");
        }
        #endregion
    }
}
