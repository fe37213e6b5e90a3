/*
 * Builds the list of players a user can pick for the current playlist, leaving out players already
 * in that playlist. The constructor reads the current playlist's cloud state and model filter,
 * fills Devices from the player manager, and then subscribes to PlayerStatusChanged so later
 * status events add, update or remove entries. The dialog's code-behind reports selection counts
 * through UpdateSelectionChange, which drives SelectionText and IsSelectItem for the bindings.
 * Dispose unsubscribes from the player manager and disposes every listed device.
 */
using System;
using System.Linq;
using System.Collections.Generic;using System.Windows;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Sign.Manager;
using ZennoLix.Localization;
using ZennoLix.Weblib;
using ZennoLix.Sign.Model.FunctionFilter;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.UI.Controls;
using ZennoLix.Sign.Model;
using SignExpress.UI.Utility.Adapter;
using CommonAPIs = ZennoLix.Sign.Utility.CommonAPIs;

namespace SignExpress.UI.Utility
{
    public class SelectPlayerDialogViewModel : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name when a handler is attached. With no handlers,
        /// nothing happens.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Attributes: ZennoLix.Sign.UI.Utility.Device
        /// </summary>
        ObservableCollection<Device> _devices = new ObservableCollection<Device>();
        /// <summary>
        /// Filled in step with _supportModelDescriptions, so index i of both lists describes the
        /// same model. The names are matched in isSupportModels and the descriptions are shown
        /// through SupportModelNames.
        /// </summary>
        List<string> _supportModelNames = new List<string>();
        /// <summary>
        /// Stays empty when there is no current playlist or its filter is off. SupportModelNames
        /// then returns an empty string.
        /// </summary>
        List<string> _supportModelDescriptions = new List<string>();
        /// <summary>
        /// Starts true and changes only through the IsSupportAddPlayer setter.
        /// </summary>
        bool _is_support_add_player = true;

        /// <summary>
        /// These mirror the counts last passed to UpdateSelectionChange, except that _add_device
        /// decrements _selectCount directly when a selected device drops out.
        /// </summary>
        int _selectCount;
        int _totalCount;

        /// <summary>
        /// Stays empty if the constructor finds no devices, because UpdateSelectionChange(0, 0)
        /// sees no change from the zero defaults and never builds the "0 / 0" text.
        /// </summary>
        string _selectionTxt = String.Empty;

        public SelectPlayerDialogViewModel()
        {
            // PlaylistID stays Guid.Empty unless the current playlist is on the cloud.
            PlaylistID = Guid.Empty;

            var currentPlaylist = ManagerService.EditInfoManager.CurrentPlaylist;
            if (null != currentPlaylist)
            {
                // PlaylistInfo is disposable and is used here only to read IsOnCloud.
                using (var info = new PlaylistInfo(currentPlaylist))
                {
                    if (info.IsOnCloud)
                    {
                        PlaylistID = currentPlaylist.ID;
                    }
                }

                // The support lists are filled only when the playlist has an active function
                // filter. Otherwise every model counts as supported.
                if (!currentPlaylist.FuncFilter.IsNoFilter)
                {
                    foreach (FuncFilterModelEntity Entity in currentPlaylist.FuncFilter.SupportModelNames)
                    {
                        _supportModelNames.Add(Entity.ModelName);
                        _supportModelDescriptions.Add(Entity.ModelDescription);
                    }
                }
            }

            // The array comes back already ordered, so adding in sequence keeps that order in the
            // bound collection.
            foreach (Device device in this._do_get_devices())
            {
                this._devices.Add(device);
            }

            // Nothing is selected yet, so the text starts as "0 / n" for n listed devices when n
            // is greater than 0.
            this.UpdateSelectionChange(0, _devices.Count);

            // The subscription is made after the initial fill. Events that arrive afterwards are
            // merged into the list by _add_device.
            ManagerService.PlayerManager.PlayerStatusChanged += PlayerManager_PlayerStatusChanged;
        }

        public ObservableCollection<Device> Devices
        {
            get { return _devices; }
        }

        public string SelectionText
        {
            get { return _selectionTxt; }
            set
            {
                _selectionTxt = value;
                OnPropertyChanged("SelectionText");
                // IsSelectItem is derived from _selectCount, which UpdateSelectionChange sets
                // before this setter runs, so the OK binding reads the new count.
                OnPropertyChanged("IsSelectItem");
            }
        }

        public bool IsSelectItem
        {
            get { return _selectCount > 0; }
        }

        public string SupportModelNames
        {
            get {
                string sModelNames = String.Empty;

                if (_supportModelDescriptions.Count > 0)
                {
                    // Descriptions are joined in filter order. Example: "Model A" and "Model B"
                    // give "Model A, Model B".
                    sModelNames = String.Join(", ", _supportModelDescriptions.Select((string n) => n));
                }                
                
                return sModelNames; 
            }
        }

        public bool IsSupportAddPlayer
        {
            get { return _is_support_add_player; }
            set
            {
                // PropertyChanged is raised only for a real change, so setting the same value
                // twice notifies once.
                if (_is_support_add_player != value)
                {
                    _is_support_add_player = value;
                    OnPropertyChanged("IsSupportAddPlayer");
                }
            }
        }

        public bool IsGoogleDriveEnable
        {
            // Read live from the service on every get. No change notification is raised for it
            // here.
            get{ return SAGoogleServiceManager.GetInstance().ServiceStatus.IsEnabled; }
        }

        /// <summary>
        /// Set in the constructor. It holds the current playlist's ID only when that playlist is on
        /// the cloud.
        /// </summary>
        public Guid PlaylistID { get; set; }

        public void UpdateSelectionChange(int selectCount, int totalCount)
        {
            // Both counts are compared before the text is rebuilt, so a change in either one
            // refreshes SelectionText.
            bool changed = false;
            if (_selectCount != selectCount)
            {
                _selectCount = selectCount;
                changed = true;
            }
            if (_totalCount != totalCount)
            {
                _totalCount = totalCount;
                changed = true;
            }

            // The text is rebuilt only when a count changed. Example: 2 of 7 selected gives "2 /
            // 7".
            if (changed)
            {
                SelectionText = string.Format("{0} / {1}", _selectCount, _totalCount);
            }
        }

        /// <summary>
        /// Unsubscribing first stops the player manager from holding this view model. Every listed
        /// device is then disposed and the list is emptied.
        /// </summary>
        public void Dispose()
        {
            ManagerService.PlayerManager.PlayerStatusChanged -= PlayerManager_PlayerStatusChanged;
            _clear_devices();
        }

        private void PlayerManager_PlayerStatusChanged(object sender, PlayerStatusChangeEventArgs args)
        {
            // Status events are queued onto the UI dispatcher, so the bound _devices collection is
            // changed only on the UI thread.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    _add_device(args.Status);
                }));
        }

        private void _add_device(PlayerStatus2 status)
        {
            // With no current playlist, every status event is ignored, including updates to
            // devices that are already listed.
            if (null == ManagerService.EditInfoManager.CurrentPlaylist)
            {
                return;
            }

            // This group lookup decides both whether the player is excluded and which label a new
            // entry gets.
            var groupId = ManagerService.PlayerGroupManager.GetGroupID(status.ID);

            // Players that already belong to the current playlist are never offered.
            if (groupId == ManagerService.EditInfoManager.CurrentPlaylist.ID)
            {
                return;
            }

            // Devices are matched to the status by Uuid against status.ID.
            var device = _devices.FirstOrDefault(x => x.Uuid.Equals(status.ID));
            if (null != device)
            {
                // A known device is updated in place. It is removed only when the update leaves it
                // offline.
                device.UpdateDeviceStatus(status);

                if (device.IsOffline == true)
                {
                    // The selected count is kept by hand here. A selected device that goes offline
                    // would otherwise still count toward the "n / m" text and keep OK enabled.
                    if (device.IsSelected)
                    {
                        --_selectCount;
                    }
                    _devices.Remove(device);
                    this.UpdateSelectionChange(_selectCount, _devices.Count);
                }
            }
            else
            {
                // This branch handles a player not yet in the list. Support is checked against the
                // playlist's model filter, and unsupported players are listed but cannot be
                // selected.
                bool isSupported = isSupportModels(status.Model);
                Device d = null;
                // Guid.Empty means the player is in no group, so it gets the unused label instead
                // of a playlist name.
                if (groupId == Guid.Empty)
                {
                    d = new Device(status)
                    {
                        ShowPlaylistName = true,
                        IsEditable = false,
                        ShowWorkingStatus = false,
                        AllowSelect = isSupported,
                        PlaylistNameText = LangManager.GetInstance().Text("Header.PlayerUnused", true)
                    };
                }
                else
                {
                    // The label has the form "<Playlist header> : <name>". A playlist with an
                    // empty name uses the empty-name text instead.
                    var playlist = ManagerService.PlaylistManager.GetPlaylist(groupId);
                    d = new Device(status)
                    {
                        ShowPlaylistName = true,
                        IsEditable = false,
                        ShowWorkingStatus = false,
                        AllowSelect = isSupported,
                        PlaylistNameText = String.Format("{0} : {1}", LangManager.GetInstance().Text("Header.Playlist", true),
                                                    (String.IsNullOrEmpty(playlist.Name)) ? ManagerService.LangManager.Text("Header.EmptyPlaylistName", true)
                                                                                           : playlist.Name)
                    };
                }

                // Offline newcomers are not listed, but the total is still refreshed.
                if (false == d.IsOffline)
                {
                    // The comparer swaps x and y, so true AllowSelect ranks before false and new
                    // selectable devices join the selectable group.
                    CommonAPIs.AddSorted(_devices, d, FunctionalComparer<Device>.Create((x, y) => y.AllowSelect.CompareTo(x.AllowSelect)));
                }
                // Runs whether or not the device was added, so the "n / m" text always matches the
                // collection size.
                this.UpdateSelectionChange(_selectCount, _devices.Count);
            }
        }

        private void _clear_devices()
        {
            // The collection is locked while its devices are disposed and the collection is
            // cleared.
            lock (_devices)
            {
                foreach (var device in _devices)
                {
                    device.Dispose();
                }
                _devices.Clear();
            }
        }

        /// <summary>
        /// The name match ignores case. An empty support list means the playlist has no filter, so
        /// every model counts as supported.
        /// </summary>
        private bool isSupportModels(string model)
        {
            if (_supportModelNames.Count > 0)
            {
                // FirstOrDefault returns null when no name matches, and that null is what marks
                // the model as unsupported.
                var res = _supportModelNames.FirstOrDefault(x => x.Equals(model, StringComparison.OrdinalIgnoreCase));
                if (null == res)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the initial list from every known player. Unused players are sorted by name, and
        /// players in other playlists are sorted by their label. Players judged missing, and
        /// players already in the current playlist, are skipped.
        /// </summary>
        private Device[] _do_get_devices()
        {
            List<Device> onlineDevices = new List<Device>();
            List<Device> remainDevices = new List<Device>();

            // A new strategy with the same fixed category priority order is built for each player,
            // and that player's status is assigned to it before its OnlineStatus is read.
            foreach (PlayerStatus2 status in ManagerService.PlayerManager.Players)
            {
                CustomPriorityStrategy dss = new CustomPriorityStrategy(new List<PlayerCategory> { PlayerCategory.Wifi,
                                                                                                   PlayerCategory.Cloud,
                                                                                                   PlayerCategory.File,
                                                                                                   PlayerCategory.BrightSignCloud,
                                                                                                   PlayerCategory.BrightSignLan});
                dss.Status = status;
                // Offline status, as this category strategy judges it, drops the player from the
                // initial list.
                if (dss.OnlineStatus == OnlineState.Missing)
                {
                    continue;
                }

                bool isSupported = isSupportModels(status.Model);

                var groupId = ManagerService.PlayerGroupManager.GetGroupID(status.ID);

                var currentPlaylist = ManagerService.EditInfoManager.CurrentPlaylist;
                // Players already in the current playlist's group are left out, the same rule
                // _add_device applies to later events.
                if (null != currentPlaylist && groupId == currentPlaylist.ID)
                {
                    continue;
                }

                // An empty group ID puts the player with the unused players. Any other ID puts it
                // with the players already assigned to another playlist.
                if (groupId == Guid.Empty)
                {
                    onlineDevices.Add(new Device(status)
                    {
                        ShowPlaylistName = true,
                        IsEditable = false,
                        ShowWorkingStatus = false,
                        AllowSelect = isSupported,
                        PlaylistNameText = LangManager.GetInstance().Text("Header.PlayerUnused", true)
                    });
                }
                else
                {
                    var playlist = ManagerService.PlaylistManager.GetPlaylist(groupId);
                    remainDevices.Add(
                        new Device(status)
                        {
                            ShowPlaylistName = true,
                            IsEditable = false,
                            ShowWorkingStatus = false,
                            AllowSelect = isSupported,
                            PlaylistNameText = String.Format("{0} : {1}", LangManager.GetInstance().Text("Header.Playlist", true),
                                                             (String.IsNullOrEmpty(playlist.Name)) ? ManagerService.LangManager.Text("Header.EmptyPlaylistName", true)
                                                                                                    : playlist.Name)
                        }
                    );
                }
            }

            // OrderBy is stable, so the last sort moves selectable devices ahead and keeps the
            // earlier order inside each half. Example: unused A and C (C not selectable) plus
            // assigned B (selectable) give A, C, B after Concat, then A, B, C.
            return onlineDevices.OrderBy(a => a.Name)
                .Concat(remainDevices.OrderBy(a => a.PlaylistNameText))
                .OrderBy(x => !x.AllowSelect)
                .ToArray();
        }
    }
}
