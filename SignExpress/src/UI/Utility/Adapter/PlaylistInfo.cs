/*
 * Binds one playlist to the UI: it wraps an IPlaylist, owns a ContentStatus for the playlist's
 * export state and a collection of Device items, and serves as its own thumbnail source. The
 * constructor chain subscribes to culture, cloud server and playlist manager events, and the
 * Playlist setter attaches thumbnail and content handlers to the playlist. Dispose removes all of
 * these by clearing Playlist and unsubscribing. Incoming events are filtered by playlist id or
 * cloud server id and turned into PropertyChanged notifications, and a Name change is also raised
 * as DataChanged.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using ZennoLix.Sign.Utility.ValueConverter;
using ZennoLix.Sign.Model;
using System.Windows.Media.Imaging;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Weblib.CloudServer;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// Adapter for UI binding
    /// </summary>
    public class PlaylistInfo : System.ComponentModel.INotifyPropertyChanged, IDisposable, IDynamicImage
    {
        public event DataChangedEventHandler DataChanged;

        /// <summary>
        /// In this class DataChanged is raised only from the Name setter, before its
        /// PropertyChanged notifications.
        /// </summary>
        protected void OnDataChanged(string name)
        {
            if (DataChanged != null)
                DataChanged(this, new DataChangedEventArgs(name));
        }

        ContentStatus _syncStatus;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public void Dispose()
        {
            // Each device is disposed before the list is cleared; setting Playlist to null then
            // detaches the playlist handlers and disposes the ContentStatus through SyncStatus.
            foreach (ZennoLix.Sign.UI.Utility.Device d in _devices)
            {
                d.Dispose();
            }
            _devices.Clear();
            Playlist = null;
            ManagerService.LangManager.CultureChanged -= this.LangManager_CultureChanged;
            ManagerService.CloudServerManager.CloudServerConfigChanged -= CloudServerManager_CloudServerConfigChanged;
            ManagerService.CloudServerManager.CloudServerStatusChanged -= CloudServerManager_CloudServerStatusChanged;

            ManagerService.PlaylistManager.StatusChanged -= PlaylistManager_StatusChanged;
        }

        public System.Windows.Media.Imaging.BitmapSource CreateImage(int width)
        {
            // Without a playlist an empty BitmapImage is returned; otherwise the image at
            // ThumbnailPath is loaded at the requested width.
            return Playlist == null ? new BitmapImage() :
                CommonAPIs.GetBitmapImage(Playlist.ThumbnailPath, width);
        }

        void LangManager_CultureChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("DisplayName");
        }

        /// <summary>
        /// The chained constructors run in this order: the parameterless one (subscriptions, GUID
        /// empty), then Name from playlist.Name, then Playlist, which sets GUID and SyncStatus.
        /// </summary>
        public PlaylistInfo(IPlaylist playlist)
            : this(playlist.Name)
        {
            Playlist = playlist;
        }

        void _playlist_ContentChanged(object sender, Guid id)
        {
            // Only IsSyncronizePlaybackEnable depends on playlist content here, and the id
            // argument is ignored.
            OnPropertyChanged("IsSyncronizePlaybackEnable");
        }

        /// <summary>
        /// Create an empty play list
        /// </summary>
        /// <param name="name"></param>
        public PlaylistInfo(string name)
            : this()
        {
            Name = name;
        }
        String _name = string.Empty;

        System.Collections.ObjectModel.ObservableCollection<Device> _devices = new ObservableCollection<Device>();

        /// <summary>
        /// Private, so it runs only through the other two constructors; Dispose removes the
        /// subscriptions made here.
        /// </summary>
        PlaylistInfo()
        {
            GUID = System.Guid.Empty;
            ManagerService.LangManager.CultureChanged += this.LangManager_CultureChanged;
            ManagerService.CloudServerManager.CloudServerConfigChanged += CloudServerManager_CloudServerConfigChanged;
            ManagerService.CloudServerManager.CloudServerStatusChanged += CloudServerManager_CloudServerStatusChanged;

            ManagerService.PlaylistManager.StatusChanged += PlaylistManager_StatusChanged;
        }

        void CloudServerManager_CloudServerConfigChanged(Guid serverID)
        {
            if (serverID == this.CloudServerID)
                OnPropertyChanged("CloudServerName");
        }
        void CloudServerManager_CloudServerStatusChanged(System.Guid serverID)
        {
            if (serverID == this.CloudServerID)
            {
                ZennoLix.Weblib.CloudServer.CloudServerStatus cloud_serverStatus = ManagerService.CloudServerManager.GetCloudServerStatus(serverID);
                // When the server this playlist exports to becomes Authorized, ThumbnailProvider
                // is announced again so bound images reload.
                if (cloud_serverStatus.AuthorityStatus == ZennoLix.Weblib.CloudServer.AuthorityStatus.Authorized)
                {
                    _playlist_ThumbnailChanged(this, this.GUID);
                }
            }
        }

        void PlaylistManager_StatusChanged(object sender, PlaylistChangedEventArgs e)
        {
            // The manager raises this event for every playlist, and events for other ids are
            // ignored.
            if (e.PlaylistID != GUID)
                return;
            if (e.Mode == PlaylistChangedMode.Update)
            {
                PlaylistChangedUpdateTypeArgs update;
                update = e.Content as PlaylistChangedUpdateTypeArgs;
                if (update != null)
                {
                    // The update runs in a task started with Task.Factory.StartNew rather than
                    // inline, so PropertyChanged and DataChanged may be raised on another thread
                    // than the one that raised StatusChanged.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        switch (update.UpdateType)
                        {
                            case PlaylistChangedUpdateTypeArgs.UpdateMode.Rename:
                                if (update.Content != null)
                                {
                                    // A Content that is not a string becomes null through the
                                    // as-cast, and the Name setter stores that null.
                                    Name = update.Content as string;
                                }
                                break;
                            case PlaylistChangedUpdateTypeArgs.UpdateMode.All:
                                // An empty property name tells WPF bindings that every property
                                // changed.
                                OnPropertyChanged(string.Empty);
                                break;
                            case PlaylistChangedUpdateTypeArgs.UpdateMode.ContentChanged:
                                if (update.Content != null)
                                {
                                    string ContentID = update.Content as string;
                                    // The content string itself is used as the property name to
                                    // raise.
                                    OnPropertyChanged(ContentID);
                                }

                                break;
                        }
                    });
                }
            }
        }

        IEnumerable<Device> SelectedDevices
        {
            get
            {
                return Devices.Where(d => d.IsSelected);
            }
        }

        void _playlist_ThumbnailChanged(object sender, System.Guid id)
        {
            OnPropertyChanged("ThumbnailProvider");
        }

        public bool Show
        {
            get
            {
                return Playlist.Show;
            }
        }

        public ContentStatus SyncStatus
        {
            get { return _syncStatus; }
            private set
            {
                // The previous ContentStatus is disposed before it is replaced, which releases its
                // manager subscriptions.
                if (_syncStatus != null)
                {
                    _syncStatus.Dispose();
                    _syncStatus = null;
                }

                _syncStatus = value;
                OnPropertyChanged("SyncStatus");
            }
        }

        public string SupportModelNames
        {
            get
            {
                string name = string.Empty;

                // Empty when the filter is off or lists no models; otherwise the distinct
                // ModelDescription values are joined by ", ", so models A, A, B give "A, B".
                if (!_playlist.FuncFilter.IsNoFilter && _playlist.FuncFilter.SupportModelNames.Count > 0)
                    name = string.Join(", ", _playlist.FuncFilter.SupportModelNames.Select(n => n.ModelDescription).Distinct());

                return name;
            }
        }

        public IEnumerable<Device> Devices
        {
            get
            {
                return _devices;
            }

            set
            {
                // create behavior is to match them with playlist
                if (value == null)
                    return;

                // clean up the earlier record
                foreach (Device d in _devices)
                {
                    // Devices being replaced are disposed, so this object takes ownership of every
                    // device assigned to it; a null assignment leaves the current list untouched.
                    d.Dispose();
                }
                _devices.Clear();

                foreach (Device d in value)
                {
                    _devices.Add(d);
                }

                OnPropertyChanged("Devices");
            }
        }

        /// <summary>
        /// The selection is kept as an id, and the getter looks it up in _devices, so it reads as
        /// null once that device leaves the collection.
        /// </summary>
        System.Guid _id_selectedDevice = System.Guid.Empty;  // support synchronize data structure

        /// <summary>
        /// Get/Set for UI ListView
        /// </summary>
        public ZennoLix.Sign.UI.Utility.Device SelectedDevice
        {
            get
            {
                return (System.Guid.Empty == _id_selectedDevice) ?
                    null : _devices.FirstOrDefault(d => d.Uuid == _id_selectedDevice);
            }

            set
            {
                bool change_selected = false;
                if (value != null)
                {
                    // The id is stored first, then the device is marked selected if it is not
                    // already.
                    _id_selectedDevice = value.Uuid; // value might be set to null later
                    if (!value.IsSelected)
                    {
                        value.IsSelected = true;
                        change_selected = true;
                    }
                }
                else
                {
                    // Clearing deselects only the selected device that matches the stored id; any
                    // other device with IsSelected set keeps it.
                    var last_selected = SelectedDevices.FirstOrDefault(d => d.Uuid == _id_selectedDevice);
                    if (last_selected != null)
                    {
                        last_selected.IsSelected = false;
                        change_selected = true;
                    }
                    _id_selectedDevice = System.Guid.Empty;
                }

                OnPropertyChanged("SelectedDevice");
                if (change_selected)
                {
                    // This is raised only when an IsSelected flag actually changed.
                    OnPropertyChanged("SelectedDevices");
                }
            }
        }
        bool _showDeviceList;
        public bool ShowDeviceList
        {
            get { return _showDeviceList; }
            set
            {
                if (_showDeviceList != value)
                {
                    _showDeviceList = value;
                    OnPropertyChanged("ShowDeviceList");
                }
            }
        }

        /// <summary>
        /// Play list ID
        /// </summary>
        public System.Guid GUID
        {
            get;
            private set;
        }

        /// <summary>
        /// Play list name
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Assigning the current name raises no events.
                if (_name != value)
                {
                    _name = value;
                    OnDataChanged("Name");
                    OnPropertyChanged("Name");
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        public string DisplayName
        {
            get
            {
                // A null or empty name falls back to a localized placeholder, which is why culture
                // changes raise DisplayName.
                return ((Name != null && Name.Length > 0)
                    ? Name
                   : ManagerService.LangManager.Text("Header.EmptyPlaylistName"));
            }
        }

        public DateTime UpdatedTime
        {
            // Gives DateTime.MinValue without a playlist; otherwise the UTC modify time is
            // converted to local time.
            get { return (Playlist == null) ? DateTime.MinValue : Playlist.ModifyTimeUtc.ToLocalTime(); }
        }

        public IDynamicImage ThumbnailProvider
        {
            // The object is its own image provider, and CreateImage serves the thumbnail.
            get { return this; }
        }

        public IPlaylist Playlist
        {
            get { return _playlist; }
            private set
            {
                // Handlers are removed from the outgoing playlist before the reference is
                // replaced, so events from it stop reaching this object.
                if (_playlist != null)
                {
                    _playlist.ThumbnailChanged -= this._playlist_ThumbnailChanged;
                    _playlist.ContentChanged -= this._playlist_ContentChanged;
                }

                _playlist = value;
                if (_playlist != null)
                {
                    // A new playlist supplies GUID, and a fresh ContentStatus is created for that
                    // id, which disposes the previous one.
                    GUID = _playlist.ID;
                    SyncStatus = new ContentStatus(GUID);
                    _playlist.ThumbnailChanged += this._playlist_ThumbnailChanged;
                    _playlist.ContentChanged += this._playlist_ContentChanged;
                }
                else
                {
                    GUID = System.Guid.Empty;
                    SyncStatus = null;
                }
            }
        }
        public string PlaylistZennoLixID
        {
            get
            {
                return Playlist != null ? Playlist.GetPlaylistCacheFolderName() : null;
            }
        }

        public bool IsSyncronizePlaybackEnable
        {
            get
            {
                return Playlist != null ? Playlist.IsSyncronizePlaybackEnable : false;
            }
        }

        public bool IsOnCloud
        {
            get
            {
                return Playlist != null ? Playlist.ExportSettings.Mode == PlaylistExportMode.CloudServer : false;
            }
        }

        public System.Guid CloudServerID
        {
            get
            {
                // ExportSettings.Parameters is unboxed to a Guid only in CloudServer mode; any
                // other mode, or no playlist, gives Guid.Empty.
                return (Playlist != null && Playlist.ExportSettings.Mode == PlaylistExportMode.CloudServer) ? (System.Guid)Playlist.ExportSettings.Parameters : System.Guid.Empty;
            }

        }
        public string CloudServerName
        {
            get
            {
                System.Guid cloud_id = this.CloudServerID;

                if (cloud_id != System.Guid.Empty)
                {
                    // Gives an empty string when there is no cloud id or the manager returns no
                    // property for it.
                    ICloudServerProperty cloud_server = ManagerService.CloudServerManager.GetCloudServerProperty(cloud_id);
                    if (cloud_server != null)
                        return cloud_server.Name;
                }

                return string.Empty;
            }
        }

        public System.Windows.Input.ICommand DeletePlaylistCommand
        {
            get
            {
                return Commands.DeletePlaylist;
            }
        }

        public System.Windows.Input.ICommand DuplicatePlaylistCommand
        {
            get
            {
                return Commands.DuplicatePlaylist;
            }
        }

        public void AddDevice(ZennoLix.Sign.UI.Utility.Device d)
        {
            // Devices are matched by Uuid. A match is refreshed with the player's current status
            // only when GetPlayerStatus succeeds, and the passed instance is then not stored; an
            // unmatched device is appended.
            Device found = _devices.FirstOrDefault(i => i.Uuid.Equals(d.Uuid));
            PlayerStatus2 status;
            if (found != null && ManagerService.PlayerManager.GetPlayerStatus(d.Uuid, out status))
                found.UpdateDeviceStatus(status);
            else if (found == null)
                _devices.Add(d);
        }
        public bool RemoveDevice(Guid deviceID)
        {
            Device found = _devices.FirstOrDefault(i => i.Uuid == deviceID);
            // Returns true when no device has the id; otherwise it returns the result of Remove.
            return (found == null) ? true : _devices.Remove(found);
        }

        /// <summary>
        /// Assigned only through the Playlist setter, which keeps the handler subscriptions paired.
        /// </summary>
        IPlaylist _playlist;
    }
}
