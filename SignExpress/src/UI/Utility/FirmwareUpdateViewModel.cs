/*
 * Drives a three-page firmware update wizard: pick a .pkg file, pick compatible players, then
 * confirm. The OK command advances UIPage. On leaving the file page it reads the package's
 * compatibility list (PCB entries and firmware level) into _pcblist and _targetFirmwareSeries,
 * then filters the manager's players into Devices. Changing the file clears the cached list and
 * the devices, so the next OK re-reads the package. Window-facing work (file dialog, closing,
 * refilling Devices) goes through each command's ReportProgress, and Dispose disposes every Device
 * still in the list.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Apex.MVVM;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Sign.UI.Controls;
using ZennoLix.Sign.Utility;
using ZennoLix.Panda;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using ZennoLix.Sign.Manager;
using Microsoft.Win32;

namespace SignExpress.UI.Utility
{
    public class FirmwareUpdateViewModel : INotifyPropertyChanged, IDisposable
    {
        private bool disposed = false;
        private AsynchronousCommand _chooseFirmwareCmd;
        private AsynchronousCommand _okCmd;
        private Command _prevCmd;
        private AsynchronousCommand _cancelCmd;

        /// <summary>
        /// The default C44 applies when the package has no firmwareLevel line, or has one that
        /// sorts below "1".
        /// </summary>
        private FirmwareCategory _targetFirmwareSeries = FirmwareCategory.C44;
        /// <summary>
        /// Empty means the package has not been read yet or listed no PCBs. FindCompatibleDevices
        /// re-reads the package only in that case, and _do_get_devices returns no devices while the
        /// list is empty.
        /// </summary>
        private List<string> _pcblist = new List<string>();
        private ObservableCollection<Device> _devices = new ObservableCollection<Device>();

        private string _updateFilePath = String.Empty;
        private string _errorMessage = String.Empty;
        private string _playerSelectNumber = String.Empty;
        private bool _isBusy = false;
        private FirmwareUIPage _uiPage = FirmwareUIPage.Page_SelectFile;

        public enum FirmwareCategory
        {
            C44, C71, Other
        }

        public enum FirmwareUIPage
        {
            Page_SelectFile,
            Page_SelectPlayer,
            Page_Statement,
        }

        /// <summary>
        /// Maps a package file-name prefix to a hardware family and is used only for players that
        /// are currently updating. The match is a case-sensitive StartsWith on the bare file name.
        /// </summary>
        static readonly Dictionary<string, DeviceHardwareFamily> FIRMWARE_DEVICEFAMILY = new Dictionary<string, DeviceHardwareFamily>()
        {
            { "SMP864X-", DeviceHardwareFamily.SMP864X },
            { "AML8726M3-", DeviceHardwareFamily.AML8726M3 },
            { "RK3188-", DeviceHardwareFamily.RK3188 },
            { "RK3288-", DeviceHardwareFamily.RK3288 },
            { "OCTOPUS-", DeviceHardwareFamily.OCTOPUS },
            { "RK3566-", DeviceHardwareFamily.RK3566 },
        };

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            var ev = PropertyChanged;
            if (ev != null)
                ev(this, new PropertyChangedEventArgs(name));
        }

        public FirmwareUpdateViewModel()
        {
            _okCmd = new AsynchronousCommand(HandleOKActionAsync, true);
            _prevCmd = new Command(() =>
            {
                ErrorMessage = null;
                UIPage = FirmwareUIPage.Page_SelectFile;
            });
            // The command parameter is expected to be the dialog window; any other value leaves
            // the dialog open.
            _cancelCmd = new AsynchronousCommand(o =>
            {
                _cancelCmd.ReportProgress(() =>
                {
                    Window window = o as Window;
                    if (window != null)
                    {
                        window.DialogResult = false;
                        window.Close();
                    }
                });
            });
            // The picker runs inside ReportProgress, and a cancelled dialog leaves the current
            // path untouched.
            _chooseFirmwareCmd = new AsynchronousCommand(() =>
            {
                _chooseFirmwareCmd.ReportProgress(() =>
                {
                    OpenFileDialog fileDialog = new OpenFileDialog();
                    fileDialog.Filter = "Firmware package (*.pkg)|*.pkg";

                    if (fileDialog.ShowDialog() == true)
                    {
                        UpdateFirmwareFile = fileDialog.FileName;
                    }
                });
            });
        }

        ~FirmwareUpdateViewModel()
        {
            Dispose(false);
        }

        public string UpdateFirmwareFile
        {
            get { return _updateFilePath; }
            private set
            {
                // Null, empty, or the same path in a different case are ignored, so reselecting
                // the same file keeps the parsed PCB list and the device list. A new path clears
                // both so the next OK re-parses the package.
                if (!string.IsNullOrEmpty(value) && !_updateFilePath.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    _updateFilePath = value;
                    _pcblist.Clear();
                    _clear_devices();
                    ErrorMessage = null;
                    OnPropertyChanged("UpdateFirmwareFile");
                }
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            private set
            {
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public ObservableCollection<Device> Devices { get { return _devices; } }

        public ReadOnlyCollection<Guid> SelectPlayerIDs
        {
            // Builds a new list on every read, so callers get a snapshot that later selection
            // changes do not alter.
            get { return _devices.Where(p => p.IsSelected).Select(p => p.Uuid).ToList().AsReadOnly(); }
        }

        public AsynchronousCommand ChooseFirmwareCommand { get { return _chooseFirmwareCmd; } }
        public AsynchronousCommand OKCommand { get { return _okCmd; } }
        public Command PrevCommand { get { return _prevCmd; } }
        public Command CancelCommand { get { return _cancelCmd; } }

        public FirmwareUIPage UIPage
        {
            get { return _uiPage; }
            private set { if (_uiPage != value) { _uiPage = value; OnPropertyChanged("UIPage"); } }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            private set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged("IsBusy");
                }
            }
        }

        public string PlayerSelectNumber
        {
            get
            {
                return _playerSelectNumber;
            }
            private set
            {
                _playerSelectNumber = value;
                OnPropertyChanged("PlayerSelectNumber");
            }
        }

        public void UpdatePlayerSelectionChange()
        {
            // Formats the selected count over the total; for example, 2 of 5 devices selected
            // gives "2/5".
            PlayerSelectNumber = _devices.Where(p => p.IsSelected).Count().ToString() + "/" + _devices.Count().ToString();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeat calls no-ops. The finalizer path passes false and leaves
        /// the devices alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    _clear_devices();
                }
            }
            disposed = true;
        }

        /// <summary>
        /// Acts on the current page. The file page checks that the path exists, then switches to
        /// the player page and loads devices. The player page requires at least one selection. The
        /// statement page closes the window passed as the parameter with DialogResult true. Any
        /// earlier error is cleared first, and a failed check leaves the page unchanged.
        /// </summary>
        private void HandleOKActionAsync(object o)
        {
            this.ErrorMessage = null;

            switch (UIPage)
            {
                case FirmwareUIPage.Page_SelectFile:
                    if (String.IsNullOrEmpty(UpdateFirmwareFile))
                    {
                        this.ErrorMessage = "Please select a firmware file";
                    }
                    else if (!File.Exists(UpdateFirmwareFile))
                    {
                        this.ErrorMessage = "The file does not exist";
                    }
                    else
                    {
                        // The page changes before the device search, so the player page is shown
                        // even if the search finds nothing.
                        this.UIPage = FirmwareUIPage.Page_SelectPlayer;
                        FindCompatibleDevices();
                    }
                    break;
                case FirmwareUIPage.Page_SelectPlayer:
                    if (SelectPlayerIDs.Count() > 0)
                    {
                        UIPage = FirmwareUIPage.Page_Statement;
                    }
                    else
                    {
                        ErrorMessage = "Please select a player";
                    }
                    break;
                case FirmwareUIPage.Page_Statement:
                    this.OKCommand.ReportProgress(() =>
                    {
                        Window window = o as Window;
                        if (window != null)
                        {
                            window.DialogResult = true;
                            window.Close();
                        }
                    });
                    break;
            }
        }

        private void FindCompatibleDevices()
        {
            // IsBusy guards against re-entry while a search runs; it is set true here and reset at
            // the end.
            if (this.OKCommand != null && !IsBusy)
            {
                IsBusy = true;
                if (_pcblist.Count() == 0)
                {
                    // Reset before parsing so that a package without a firmwareLevel line is
                    // treated as C44.
                    this._targetFirmwareSeries = FirmwareCategory.C44;
                    // Gets the compatibility file from the package using the settings' temp path.
                    // A null result leaves _pcblist empty, so no devices will be offered.
                    var subfile = CommonAPIs.GetFirmwareCompatibleListByTag(new Uri(_updateFilePath), ManagerService.Settings.TmpPath);
                    if (subfile != null)
                    {
                        string pcbStr = "PCB";
                        string categoryStr = "firmwareLevel";
                        using (var reader = new StreamReader(subfile.FullName))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                // Each line is read as key=value with case-insensitive keys. A
                                // later PCB line replaces the list rather than adding to it.
                                string[] keyvalue = line.Split('=');

                                if (String.Compare(keyvalue[0], pcbStr, true) == 0)
                                {
                                    // Turns a value like ["A-1","B-2"] into the list A-1, B-2 by
                                    // stripping one bracket at each end, removing quotes and
                                    // splitting on commas.
                                    if (keyvalue[1].StartsWith("["))
                                        keyvalue[1] = keyvalue[1].Substring(1);
                                    if (keyvalue[1].EndsWith("]"))
                                        keyvalue[1] = keyvalue[1].Substring(0, keyvalue[1].Length - 1);
                                    string pcbs = keyvalue[1].Replace("\"", "");
                                    _pcblist = pcbs.Split(',').ToList();
                                }
                                else if (String.Compare(keyvalue[0], categoryStr, true) == 0)
                                {
                                    // Compares the value as a string against "1": "1" selects C71,
                                    // a value sorting after it such as "2" selects Other, and one
                                    // sorting before it such as "0" keeps C44.
                                    int compResult = String.Compare(keyvalue[1], "1");
                                    if (compResult == 0)
                                    {
                                        this._targetFirmwareSeries = FirmwareCategory.C71;
                                    }
                                    else if (compResult > 0)
                                    {
                                        this._targetFirmwareSeries = FirmwareCategory.Other;
                                    }
                                }
                            }
                        }
                    }
                }
                this.OKCommand.ReportProgress(() =>
                {
                    // Selections made before the refresh are carried over by UUID to the rebuilt
                    // Device objects, because _clear_devices disposes the old ones.
                    var selectedPlayerUUIDs = _devices.Where(p => p.IsSelected).Select(p => p.Uuid).ToList();
                    _clear_devices();
                    foreach (Device it in _do_get_devices())
                    {
                        if (selectedPlayerUUIDs.Contains(it.Uuid))
                            it.IsSelected = true;
                        Devices.Add(it);
                    }
                    // The counter is reset to zero over the new total, for example "0/4". It is
                    // recomputed when UpdatePlayerSelectionChange is called.
                    PlayerSelectNumber = "0/" + _devices.Count().ToString();
                });
                IsBusy = false;
            }
        }

        /// <summary>
        /// Disposes each Device before removing it, so any emptying of the list should go through
        /// here.
        /// </summary>
        private void _clear_devices()
        {
            foreach (var it in _devices)
            {
                it.Dispose();
            }
            _devices.Clear();
        }

        /// <summary>
        /// Returns the players offered for this package, in name order. These are online players
        /// whose PCB matches _pcblist and whose firmware line fits the target series, followed by
        /// updating players whose hardware family matches the package file name. Players in any
        /// other online state are left out.
        /// </summary>
        private Device[] _do_get_devices()
        {
            var reVal = new List<Device>();
            if (_pcblist.Count() > 0)
            {
                List<Guid> playerId4SpecialFirmware = new List<Guid>();
                foreach (PlayerStatus2 ps2 in ManagerService.PlayerManager.Players.OrderBy(x => x.Name))
                {
                    // The strategy is used here only to derive OnlineStatus from the player's
                    // status.
                    CustomPriorityStrategy v21Strategy = new CustomPriorityStrategy(new[]
                    {
                        PlayerCategory.AllDone,
                        PlayerCategory.InProgress,
                        PlayerCategory.Failed
                    });
                    v21Strategy.Status = ps2;
                    // Updating players skip the PCB and series checks and are handled after the
                    // loop by file-name family.
                    if (v21Strategy.OnlineStatus == OnlineState.Updating)
                    {
                        playerId4SpecialFirmware.Add(ps2.ID);
                        continue;
                    }

                    // Matches on prefix, first as PCB-Revision (for example "XMP-6400-B") and then
                    // as PCB\/Revision with a literal backslash and slash. A player matching
                    // neither form is skipped.
                    var devPCB = string.Format("{0}-{1}", ps2.PCB, ps2.PCBRevision);
                    if (!this._pcblist.Exists(allowPCB => { return allowPCB.StartsWith(devPCB, StringComparison.OrdinalIgnoreCase); }))
                    {
                        devPCB = string.Format("{0}\\/{1}", ps2.PCB, ps2.PCBRevision);
                        if (!this._pcblist.Exists(allowPCB => { return allowPCB.StartsWith(devPCB, StringComparison.OrdinalIgnoreCase); }))
                            continue;
                    }

                    if (v21Strategy.OnlineStatus == OnlineState.Online)
                    {
                        FirmwareCategory devCategory = FirmwareCategory.C44;
                        if (ps2.FirmwareVersion.Split('.')[0] == "2")
                        {
                            devCategory = FirmwareCategory.C71;
                        }
                        // A C44 package excludes C71 devices, while an Other package applies no
                        // series filter.
                        if (this._targetFirmwareSeries == FirmwareCategory.C44 && devCategory == FirmwareCategory.C71)
                        {
                            continue;
                        }
                        else if (this._targetFirmwareSeries == FirmwareCategory.C71 && devCategory == FirmwareCategory.C44)
                        {
                            // 1100 is no Clock APIs, 6400 is a request especially
                            if (ps2.PCB.Equals("MBR-1100A", StringComparison.OrdinalIgnoreCase) || ps2.PCB.Equals("MBR-1100", StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            else if (ps2.PCB.Equals("XMP-6400", StringComparison.OrdinalIgnoreCase))
                            {
                                if (ps2.Model.Equals("XMP-6400", StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }
                                else if (ps2.Model.Equals("XMP-6250", StringComparison.OrdinalIgnoreCase))
                                {
                                    string[] rev = ps2.FirmwareVersion.Split('.');
                                    if (rev.Length != 4 || !int.TryParse(rev[3], out int build) || build < 631)
                                        continue;
                                }
                            }
                        }
                        reVal.Add(new Device(ps2)
                        {
                            ShowFirmwareVersion = true,
                            IsEditable = false,
                            ShowWorkingStatus = false
                        });
                    }
                }

                if (playerId4SpecialFirmware.Count > 0)
                {
                    // The family comes from the package file name. A name with no known prefix
                    // yields DeviceHardwareNone, and then no updating player is added.
                    var pf = _get_family_by_file(_updateFilePath);
                    if (pf != DeviceHardwareFamily.DeviceHardwareNone)
                    {
                        foreach (var id in playerId4SpecialFirmware)
                        {
                            // Status is fetched again by ID, and a player that is no longer found
                            // is skipped.
                            if (ManagerService.PlayerManager.GetPlayerStatus(id, out PlayerStatus2 status))
                            {
                                if (pf == DeviceTypeUtility.FamilyOfType(status.DeviceType))
                                {
                                    reVal.Add(new Device(status)
                                    {
                                        ShowFirmwareVersion = true,
                                        IsEditable = false,
                                        ShowWorkingStatus = false
                                    });
                                }
                            }
                        }
                    }
                }
            }
            return reVal.ToArray();
        }

        private DeviceHardwareFamily _get_family_by_file(string firmwarePath)
        {
            var filename = Path.GetFileName(firmwarePath);
            // No key is a prefix of another, so at most one matches; for example,
            // "RK3288-build.pkg" gives RK3288. FirstOrDefault returns null when none match, which
            // maps to DeviceHardwareNone.
            var matchedPrefix = FIRMWARE_DEVICEFAMILY.Keys.FirstOrDefault(prefix => filename.StartsWith(prefix));
            return string.IsNullOrEmpty(matchedPrefix)
                ? DeviceHardwareFamily.DeviceHardwareNone
                : FIRMWARE_DEVICEFAMILY[matchedPrefix];
        }
    }
}
