/*
 * Backs the main page of a sign-management UI with two observable collections: players not
 * assigned to any playlist, and playlist wrappers that each hold their assigned players. Manager
 * events for group changes, playlist changes and player status arrive off the UI thread. They are
 * queued onto the WPF dispatcher before they touch either collection. Refresh reloads the playlist
 * wrappers on a background task in newest-modified-first order, then rebuilds each wrapper's
 * device list from the player manager. Dropping players onto a playlist first checks the model
 * filter, the assigned-player limit and cloud ownership. It then assigns them and pushes content
 * on a worker task while a progress bar is shown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using ZennoLix.Panda.Controls;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Sign.Utility;
using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;
using SignExpress.UI.Utility.Adapter;
using DataFormats = System.Windows.DataFormats;
using DragEventArgs = System.Windows.DragEventArgs;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MessageBox = ZennoLix.Panda.Controls.MessageBox;
using MessageBoxResult = System.Windows.MessageBoxResult;
using PlaylistInfo = SignExpress.UI.Utility.Adapter.PlaylistInfo;

namespace SignExpress.UI.Page
{
    /// <summary>
    /// Serves as the drag-and-drop target for the page. It raises PropertyChanged by hand only for
    /// the computed count text, because the two collections notify their own changes as
    /// ObservableCollection instances.
    /// </summary>
    public class Page_MainViewModel : IDropTarget, INotifyPropertyChanged
    {
        #region Declaration
        /// <summary>
        /// Cancellation source of the playlist reload that is running now. Each reload replaces it,
        /// so a newer Refresh stops the older reload loop at its next playlist.
        /// </summary>
        private CancellationTokenSource _cancelSrcUpdatePlaylists = null;
        #endregion

        #region INotifyPropertyChanged Consturction
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name. It is needed for NotAssociatedDeviceCount,
        /// whose text is computed from the collection and has no setter that could raise it.
        /// </summary>
        protected void OnPropertyChanged(String name)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
        #region Event
        public event EventHandler NotAssociatedDevicesChanged;
        /// <summary>
        /// Raised with Add or Remove right after a wrapper is inserted into or removed from
        /// Playlists; the arguments carry only the mode, not which playlist changed.
        /// </summary>
        public event EventHandler<MainPagePlaylistChangeEventArgs> PlaylistChanged;
        /// <summary>
        /// Raised from the continuation of a drop's worker task, after assignment and the upload or
        /// sync commands have run, with the target playlist. It is raised directly from that
        /// continuation, not through the dispatcher.
        /// </summary>
        public event EventHandler<DropDeviceToPlaylistEventArgs> DropDeviceToPlaylist;
        /// <summary>
        /// Carries the text of a rejected drop or a failed edit check (model filter,
        /// assigned-player limit, login or cloud ownership); the view decides how to show it.
        /// </summary>
        public event EventHandler<ViewModelErrorMessageEventArgs> ShowErrorMessage;
        #endregion

        #region IDropTarget Implementation
        /// <summary>
        /// DragEnter and DragLeave do nothing; all drag feedback is set in DragOver.
        /// </summary>
        public void DragEnter(IDropInfo dropInfo)
        {
        }

        public void DragLeave(IDropInfo dropInfo)
        {
        }

        /// <summary>
        /// Sets a copy effect and a highlight only when every dragged player is acceptable;
        /// otherwise Effects is left untouched.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (_can_accept_drop_data(dropInfo))
            {
                dropInfo.Effects = DragDropEffects.Copy;
                dropInfo.DropTargetAdorner = GongSolutions.Wpf.DragDrop.DropTargetAdorners.Highlight;
            }
        }

        /// <summary>
        /// Resolves the target playlist, runs the checks synchronously on the caller's thread, then
        /// does the assignment and content push on a worker task. The progress bar is shown on
        /// return and hidden again by the task's continuation.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            // The target is either a playlist header, or a player row whose playlist is looked up.
            // Dropping onto an unassigned player row leaves this null, and the drop is ignored.
            PlaylistInfo targetPlaylist = null;

            if (dropInfo.TargetItem is PlaylistInfo)
            {
                targetPlaylist = (PlaylistInfo)dropInfo.TargetItem;
            }
            else if (dropInfo.TargetItem is Device)
            {
                var targetDevice = dropInfo.TargetItem as Device;
                if (null != targetDevice)
                {
                    // Guid.Empty from GetGroupID means the player belongs to no playlist.
                    var result = ManagerService.PlayerGroupManager.GetGroupID(targetDevice.Uuid);
                    if (Guid.Empty != result)
                    {
                        // SingleOrDefault throws if two wrappers share a GUID.
                        // _insert_ui_playlistinfo prevents that by removing any older entry with
                        // the same GUID before it inserts.
                        targetPlaylist = Playlists.SingleOrDefault(p => p.GUID == result);
                    }
                }
            }

            if (null == targetPlaylist) { return; }
            // _is_playlist_editable raises ShowErrorMessage itself for cloud playlists, so a false
            // result has already told the user why.
            if (false == _is_playlist_editable(targetPlaylist)) { return; }

            // The data is a single Device for one dragged row or a List<Device> for a
            // multi-selection, the same two shapes _can_accept_drop_data accepts.
            var players = new List<Device>();
            if (dropInfo.Data is Device)
            {
                players.Add((Device)dropInfo.Data);
            }
            else
            {
                players = (List<Device>)dropInfo.Data;
            }

            // When the playlist restricts models, each player whose Model matches no
            // SupportModelNames entry (ignoring case) is collected as a label. For example, with
            // only "ABC-1" allowed, a player with Model "abc-1" passes, while a player named
            // "Lobby" with Model "XYZ" and description "Wall unit" is listed as "Lobby (Wall
            // unit)".
            if(false == targetPlaylist.Playlist.FuncFilter.IsNoFilter)
            {
                var unsupported_players = players
                    .Where(d => targetPlaylist.Playlist.FuncFilter.SupportModelNames.FirstOrDefault(x => x.ModelName.Equals(d.Model, StringComparison.OrdinalIgnoreCase)) is null)
                    .Select(d => {
                        // The label uses the description, falls back to the model, and falls back
                        // to the bare name when both are empty.
                        var desc = String.IsNullOrEmpty(d.ModelDescription) ? d.Model : d.ModelDescription;
                        return (String.IsNullOrEmpty(desc)) ? d.Name : String.Format("{0} ({1})", d.Name, desc);
                    })
                    .ToList();
                // A single unsupported player rejects the whole drop; no player is assigned.
                if(0 < unsupported_players.Count)
                {
                    var content = "Following player(s) are not supported by the target playlist: \r\n\r\n" +
                                  String.Join(", ", unsupported_players) +
                                  "\r\n\r\n\r\nPlease select the player(s) again.";
                    ShowErrorMessage?.Invoke(this, new ViewModelErrorMessageEventArgs(content));

                    return;
                }
            }

            // Players that already belong to any playlist count as zero, so moving them between
            // playlists does not raise the total.
            var assigned_players = ManagerService.PlayerGroupManager.GetAllAssignedPlayersID();

            //// calculate the new player count
            var new_player_count = players.Sum(d => assigned_players.Contains(d.Uuid) ? 0 : 1);

            // For example, with 8 players assigned and a limit of 10, dropping three players of
            // which one is already assigned gives 8 + 2 = 10 and is allowed; a fourth new player
            // would make 11 and the drop is rejected.
            if (assigned_players.Count + new_player_count > ManagerService.Settings.MaxAssignedPlayerCount)
            {
                var content = "You already have " + assigned_players.Count + " players which have been " +
                              "assigned to playlists. \r\nCurrent version does not allow more than " +
                              ManagerService.Settings.MaxAssignedPlayerCount + " players " +
                              "to be assigned to the playlists at the same time.";
                ShowErrorMessage?.Invoke(this, new ViewModelErrorMessageEventArgs(content));

                return;
            }
            // Everything in this task runs off the UI thread. The only UI step inside is the
            // confirmation box, sent through Dispatcher.Invoke, so the worker blocks until the
            // user answers.
            var task = Task.Factory.StartNew(() =>
            {
                // playersID is a lazy LINQ query over players. It is re-evaluated each time the
                // code below or a command enumerates it.
                var playersID = players.Select(p => p.Uuid);
                // A return here ends the task normally, so the continuation still hides the
                // progress bar and raises DropDeviceToPlaylist even though nothing was assigned.
                if (false == ManagerService.AuthenticationServiceManager.CheckExportability(
                        targetPlaylist.GUID,
                        playersID))
                {
                    return;
                }

                // The first dragged player that belongs to a playlist decides the source playlist.
                // The other players are not checked, so for a mixed selection the warning reflects
                // only that first player's playlist.
                Guid sourcePlaylistId = Guid.Empty;
                bool setSourceServerToNoContent = false;
                foreach (var player in playersID)
                {
                    sourcePlaylistId = ManagerService.PlayerGroupManager.GetGroupID(player);
                    if(Guid.Empty != sourcePlaylistId)
                    {
                        break;
                    }
                }

                if (Guid.Empty != sourcePlaylistId)
                {
                    // The wrapper is built only to read its cloud properties and is disposed at
                    // the end of the block.
                    using (var sourcePlaylist = new PlaylistInfo(ManagerService.PlaylistManager.GetPlaylist(sourcePlaylistId)))
                    {
                        // A warning is shown only when players leave a cloud playlist, either for
                        // a LAN playlist or for a cloud playlist on another server. A move within
                        // one cloud server, or a move out of a LAN playlist, goes ahead with no
                        // prompt.
                        if (sourcePlaylist.IsOnCloud)
                        {
                            var message = String.Empty;
                            if (targetPlaylist.IsOnCloud)
                            {
                                if(targetPlaylist.CloudServerID != sourcePlaylist.CloudServerID)
                                {
                                    message = String.Format(
                                        ManagerService.LangManager.Text("Text.Warning.RemovePlayerFromCloudPlaylistToDiffServerCloudPlaylist", true));
                                }
                            }
                            else
                            {
                                message = String.Format(
                                    ManagerService.LangManager.Text("Text.Warning.RemovePlayerFromCloudPlaylistToLanPlaylist", true));
                            }

                            if (false == String.IsNullOrEmpty(message))
                            {
                                var result = Application.Current.Dispatcher.Invoke(() =>
                                {
                                    // Yes continues; No ends the task before any player is
                                    // assigned.
                                    return MessageBox.Show(message, MessageBoxButton.YesNo, MessageBoxImage.None) == MessageBoxResult.Yes;
                                });
                                if (false == result)
                                {
                                    return;
                                }
                                // Marks that, once the target push has been started, the source
                                // cloud server should give these players empty content.
                                setSourceServerToNoContent = true;
                            }
                        }
                    }
                }

                // Only the manager is updated here. Moving Device rows between the page's
                // collections is left to PlayerGroupManager_PlayerGroupChanged.
                foreach (var guid in playersID)
                {
                    ManagerService.PlaylistManager.AddPlayer(targetPlaylist.GUID, guid);
                }

                // Cloud playlists upload to their own cloud server. LAN playlists upload through
                // the Google service when it is enabled, and otherwise sync directly to the
                // players. Each command runs only if CanExecute allows it; if not, the players
                // stay assigned with no push.
                if (targetPlaylist.IsOnCloud)
                {
                    var param = new SyncronizeCloudCommandParams(targetPlaylist.CloudServerID, targetPlaylist.GUID, playersID);
                    if (Commands.UploadToCloudServer.CanExecute(param))
                    {
                        Commands.UploadToCloudServer.Execute(param);
                    }
                }
                else
                {
                    var param = new SyncronizeCommandParams(targetPlaylist.GUID, playersID);
                    if (ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled)
                    {
                        if (Commands.UploadToGoogleServer.CanExecute(param))
                        {
                            Commands.UploadToGoogleServer.Execute(param);
                        }
                    }
                    else
                    {
                        if (Commands.Syncronize.CanExecute(param))
                        {
                            Commands.Syncronize.Execute(param);
                        }
                    }
                }

                // Clearing content on the source server runs as a separate task that nothing waits
                // on, so the continuation does not wait for it. The source playlist is fetched
                // again because the earlier wrapper has already been disposed.
                Task.Factory.StartNew(() =>
                {
                    if(setSourceServerToNoContent)
                    {
                        using (var sourcePlaylist = new PlaylistInfo(
                                ManagerService.PlaylistManager.GetPlaylist(sourcePlaylistId)))
                        {
                            ManagerService.PlayerManager.SetCloudContentToPlayer(
                                sourcePlaylist.CloudServerID, String.Empty, playersID, false);
                        }
                    }
                });
            });

            // This continuation runs whether the task finished, returned early or faulted. It
            // hides the progress bar on the dispatcher, then raises DropDeviceToPlaylist and
            // expands the target's device list from the continuation's thread.
            task.ContinueWith((prevTask) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Commands.ShowHideProgressBar.Execute(false);
                });

                if (DropDeviceToPlaylist != null)
                {
                    DropDeviceToPlaylist(this, new DropDeviceToPlaylistEventArgs { Playlist = targetPlaylist });
                }
                targetPlaylist.ShowDeviceList = true;
            });
            // The bar is shown from the caller's thread; the hide is dispatched from the
            // continuation above.
            Commands.ShowHideProgressBar.Execute(true);
        }

        /// <summary>
        /// A null dropInfo or DragInfo, or data that is neither a Device nor a List&lt;Device&gt;,
        /// is rejected. A list is accepted only if every player passes _can_accept_drop_player, so
        /// an empty list is accepted.
        /// </summary>
        public static bool _can_accept_drop_data(IDropInfo dropInfo)
        {
            if (null == dropInfo || null == dropInfo.DragInfo) { return false; }
            if(dropInfo.Data is Device)
            {
                var player = dropInfo.Data as Device;
                return _can_accept_drop_player(dropInfo, player);
            }
            else if(dropInfo.Data is List<Device>)
            {
                var players = dropInfo.Data as List<Device>;
                foreach(var player in players)
                {
                    if (false == _can_accept_drop_player(dropInfo, player))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Players in the target collection are matched by Uuid, and items there that are not
        /// Devices are skipped. Dropping onto a player row in another playlist passes this check,
        /// and Drop later resolves that row to its playlist.
        /// </summary>
        public static bool _can_accept_drop_player(IDropInfo dropInfo, Device player)
        {
            //// 被拖曳的裝置，不接受被拖曳
            foreach (var i in dropInfo.TargetCollection)
            {
                if ((i is Device) && player.Uuid == ((Device)i).Uuid)
                {
                    return false;
                }
            }
            //// 被拖曳的裝置，不允許拖曳到現有的播放清單
            if(dropInfo.TargetItem is PlaylistInfo)
            {
                var playlist = ((dropInfo.TargetItem as PlaylistInfo));
                var currentGroupID = ManagerService.PlayerGroupManager.GetGroupID(player.Uuid);
                if (playlist.GUID == currentGroupID)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region ViewModel Constructor
        /// <summary>
        /// Players with no playlist, kept in Name order by AddSorted. It is bound to the UI, which
        /// is why every handler changes it only through the dispatcher.
        /// </summary>
        private ObservableCollection<Device> _notAssociatedDevices = new ObservableCollection<Device>();

        public ObservableCollection<Device> NotAssociatedDevices
        {
            get { return _notAssociatedDevices; }
        }

        /// <summary>
        /// The count in parentheses, e.g. "(3)" for three players. The UI sees a new value only
        /// when OnPropertyChanged is raised by hand after the collection changes.
        /// </summary>
        public string NotAssociatedDeviceCount
        {
            get
            {
                return "(" + _notAssociatedDevices.Count.ToString() + ")";
            }
        }

        /// <summary>
        /// One wrapper per playlist GUID, newest modified first; each wrapper owns the Devices list
        /// of its assigned players.
        /// </summary>
        private ObservableCollection<PlaylistInfo> _playlistInfo = new ObservableCollection<PlaylistInfo>();

        public ObservableCollection<PlaylistInfo> Playlists
        {
            get { return _playlistInfo; }
        }

        /// <summary>
        /// Subscribes the three handlers that keep the collections current. The collections stay
        /// empty until Refresh runs or events arrive.
        /// </summary>
        public Page_MainViewModel()
        {
            ManagerService.PlayerGroupManager.PlayerGroupChanged += PlayerGroupManager_PlayerGroupChanged;
            ManagerService.PlaylistManager.StatusChanged += PlaylistManager_StatusChanged;
            ManagerService.PlayerManager.PlayerStatusChanged += PlayerManager_PlayerStatusChanged;
        }
        /// <summary>
        /// Detaches the same three handlers from the manager events.
        /// </summary>
        ~Page_MainViewModel()
        {
            ManagerService.PlayerGroupManager.PlayerGroupChanged -= PlayerGroupManager_PlayerGroupChanged;
            ManagerService.PlaylistManager.StatusChanged -= PlaylistManager_StatusChanged;
            ManagerService.PlayerManager.PlayerStatusChanged -= PlayerManager_PlayerStatusChanged;
        }
        #endregion

        #region Handler.PlayerGroup
        /// <summary>
        /// Handles one player changing playlist: an empty From with a set To is an assignment, a
        /// set From with an empty To is an unassignment, and both set is a move. When both are
        /// empty, no branch matches. BeginInvoke queues the work, so the raising thread does not
        /// wait.
        /// </summary>
        private void PlayerGroupManager_PlayerGroupChanged(object sender, PlayerGroupChangeEventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                //// 因為此 event 是由 UI Thread 以外的 thread 所觸發，為了線程安全，應避免使用全域變數
                if (Guid.Empty == args.From && Guid.Empty != args.To)
                {
                    //// insert Device into playlist...
                    var playlist = Playlists.FirstOrDefault(x => x.GUID == args.To);
                    if (null != playlist)
                    {
                        var device = NotAssociatedDevices.FirstOrDefault(d => d.Uuid == args.PlayerID);
                        if (null != device)
                        {
                            // Assigned rows are removable unless they are the category tested
                            // here, and they show working status.
                            device.IsRemovable = !(device.Category == PlayerCategory.AdeaBox);
                            device.ShowWorkingStatus = true;
                            // Cloud playlists give the row a strategy built from their server ID
                            // and cloud playlist ID; LAN playlists use the local strategy.
                            if (playlist.IsOnCloud)
                            {
                                device.StatusStrategy = new AssociatedToCloudPlaylistStrategy(
                                    new CloudContentInfo(playlist.CloudServerID, playlist.PlaylistZennoLixID));
                            }
                            else
                            {
                                device.StatusStrategy = new AssociatedToLocalPlaylistStrategy();
                            }
                            playlist.AddDevice(device);
                            // If the player was not in the unassigned list, nothing is added here.
                            // A later status event or the next Refresh supplies its row in the
                            // playlist.
                            NotAssociatedDevices.Remove(device);
                            OnPropertyChanged("NotAssociatedDeviceCount");
                        }
                    }
                }
                else if (Guid.Empty != args.From && Guid.Empty == args.To)
                {
                    //// remove Device from playlist...
                    var playlist = Playlists.FirstOrDefault(x => x.GUID == args.From);
                    if (null != playlist)
                    {
                        var device = playlist.Devices.FirstOrDefault(d => d.Uuid == args.PlayerID);
                        // RemoveDevice's result gates the rest, so a device the wrapper did not
                        // actually remove keeps its current state.
                        if (null != device && playlist.RemoveDevice(device.Uuid))
                        {
                            device.ShowWorkingStatus = false;
                            // Once a player is unassigned, removability follows a different rule:
                            // only the category tested here stays removable.
                            device.IsRemovable = device.Category == PlayerCategory.ZennoLixCare;

                            // The Uuid check keeps a single row per player; the device is then
                            // re-added in Name order.
                            if (null == NotAssociatedDevices.FirstOrDefault(i => i.Uuid == args.PlayerID))
                            {
                                device.StatusStrategy = new NotAssociatedToPlaylistStrategy();
                                NotAssociatedDevices.AddSorted(device,
                                    FunctionalComparer<Device>.Create((x, y) => x.Name.CompareTo(y.Name)));
                                OnPropertyChanged("NotAssociatedDeviceCount");
                            }
                        }
                    }

                }
                else if (Guid.Empty != args.From && Guid.Empty != args.To)
                {
                    //// move Device from playlist to other playlist
                    var from = Playlists.FirstOrDefault(x => x.GUID == args.From);
                    var to = Playlists.FirstOrDefault(x => x.GUID == args.To);
                    // Both playlists must already be on screen. If either is missing, the move is
                    // skipped and the row stays where it is.
                    if (null != from && null != to)
                    {
                        var device = from.Devices.FirstOrDefault(d => d.Uuid == args.PlayerID);
                        if (null != device)
                        {
                            // The unassigned list does not change in a move, so the count text is
                            // not raised here.
                            if (from.RemoveDevice(device.Uuid))
                            {
                                device.IsRemovable = !(device.Category == PlayerCategory.AdeaBox);
                                device.ShowWorkingStatus = true;
                                if (to.IsOnCloud)
                                {
                                    device.StatusStrategy = new AssociatedToCloudPlaylistStrategy(
                                        new CloudContentInfo(to.CloudServerID, to.PlaylistZennoLixID));
                                }
                                else
                                {
                                    device.StatusStrategy = new AssociatedToLocalPlaylistStrategy();
                                }
                                to.AddDevice(device);
                            }
                        }
                    }
                }
            }));
        }
        #endregion
        #region Handler.PlayerManager
        /// <summary>
        /// Applies one player status event. The player's current group decides whether its row
        /// lives in the unassigned list or in a playlist's Devices.
        /// </summary>
        private void PlayerManager_PlayerStatusChanged(object sender, PlayerStatusChangeEventArgs args)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var guid = ManagerService.PlayerGroupManager.GetGroupID(args.Status.ID);
                if (Guid.Empty == guid)
                {
                    // This strategy is created only to read OnlineStatus for the status and is
                    // never attached to a Device.
                    var status_checker = new NotAssociatedToPlaylistStrategy();
                    status_checker.Status = args.Status;
                    if (status_checker.OnlineStatus == OnlineState.Missing)
                    {
                        // A Missing player of the Cloud category is dropped from the unassigned
                        // list and handling ends, whatever the Mode. Missing players of other
                        // categories carry on to the mode handling.
                        if (args.Status.Category == PlayerCategory.Cloud)
                        {
                            //// Cloud Player不會出現offline狀態, 所以當狀態進入此狀態時要從畫面上移除這台 Cloud Player
                            var player = NotAssociatedDevices.FirstOrDefault(i => i.Uuid.Equals(args.Status.ID));
                            if (null != player)
                            {
                                NotAssociatedDevices.Remove(player);
                            }
                            return;
                        }
                    }
                    
                    // Add creates the row only when it is absent and leaves an existing row
                    // unchanged. Update also refreshes flags and status on a row that exists, and
                    // creates the row when it is absent.
                    if (args.Mode == PlayerChangeMode.Add)
                    {
                        var player = NotAssociatedDevices.FirstOrDefault(i => i.Uuid.Equals(args.Status.ID));
                        if (null == player)
                        {
                            player = new Device(args.Status)
                            {
                                IsRemovable = PlayerCategory.ZennoLixCare == args.Status.Category,
                                IsConfigurable = _is_support_configure_device(args.Status),
                                IsEditable = _is_support_configure_device(args.Status),
                                StatusStrategy = new NotAssociatedToPlaylistStrategy()
                            };
                            // Names are ordered with String.CompareTo, which compares using the
                            // current culture.
                            NotAssociatedDevices.AddSorted(player,
                                FunctionalComparer<Device>.Create((x, y) => x.Name.CompareTo(y.Name)));
                        }
                    }
                    else if (args.Mode == PlayerChangeMode.Update)
                    {
                        var player = NotAssociatedDevices.FirstOrDefault(i => i.Uuid.Equals(args.Status.ID));
                        if (null != player)
                        {
                            player.IsRemovable = PlayerCategory.ZennoLixCare == args.Status.Category;
                            player.IsConfigurable = _is_support_configure_device(args.Status);
                            player.IsEditable = _is_support_configure_device(args.Status);
                            player.UpdateDeviceStatus(args.Status);
                        }
                        else
                        {
                            player = new Device(args.Status)
                            {
                                IsRemovable = PlayerCategory.ZennoLixCare == args.Status.Category,
                                IsConfigurable = _is_support_configure_device(args.Status),
                                IsEditable = _is_support_configure_device(args.Status),
                                StatusStrategy = new NotAssociatedToPlaylistStrategy()
                            };
                            NotAssociatedDevices.AddSorted(player,
                                FunctionalComparer<Device>.Create((x, y) => x.Name.CompareTo(y.Name)));
                        }
                    }
                    else if (args.Mode == PlayerChangeMode.Remove)
                    {
                        var player = NotAssociatedDevices.FirstOrDefault(i => i.Uuid.Equals(args.Status.ID));
                        if (null != player)
                        {
                            NotAssociatedDevices.Remove(player);
                        }
                    }
                    // The count text is raised for every mode in this branch, even when nothing
                    // changed.
                    OnPropertyChanged("NotAssociatedDeviceCount");
                }
                else
                {
                    // If the player's playlist is not on screen yet, the event is dropped; the
                    // next Refresh rebuilds that playlist's rows from PlayerManager.Players.
                    var playlist = Playlists.FirstOrDefault(x => x.GUID == guid);
                    if (null != playlist)
                    {
                        var player = playlist.Devices.FirstOrDefault(y => y.Uuid == args.Status.ID);
                        if (null == player)
                        {
                            // Mode is not consulted for grouped players: every event either
                            // creates the row or updates the existing one.
                            player = new Device(args.Status)
                            {
                                ShowWorkingStatus = true,
                                IsRemovable = !(args.Status.Category == PlayerCategory.AdeaBox),
                                IsConfigurable = _is_support_configure_device(args.Status),
                                IsEditable = _is_support_configure_device(args.Status)
                            };
                            if (playlist.IsOnCloud)
                            {
                                player.StatusStrategy = new AssociatedToCloudPlaylistStrategy(
                                    new CloudContentInfo(playlist.CloudServerID, playlist.PlaylistZennoLixID));
                            }
                            else
                            {
                                player.StatusStrategy = new AssociatedToLocalPlaylistStrategy();
                            }
                            playlist.AddDevice(player);
                        }
                        else
                        {
                            // An existing row keeps its StatusStrategy here; only Refresh
                            // reassigns it.
                            player.ShowWorkingStatus = true;
                            player.IsSupportRetry = true;
                            player.IsRemovable = !(args.Status.Category == PlayerCategory.AdeaBox);
                            player.IsConfigurable = _is_support_configure_device(args.Status);
                            player.IsEditable = _is_support_configure_device(args.Status);

                            player.UpdateDeviceStatus(args.Status);
                        }
                    }
                }
            }));
        }

        #endregion

        #region Public Method
        /// <summary>
        /// Starts the background playlist reload and separately queues a pass over all players on
        /// the dispatcher. The two are not ordered. Grouped players whose wrapper is not in
        /// Playlists yet are skipped by the pass, and the reload's continuation rebuilds every
        /// wrapper's Devices anyway. Call this on a thread with a synchronization context, because
        /// the reload's continuation is scheduled on it.
        /// </summary>
        public void Refresh()
        {
            _init_ui_playlistinfo();

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var status in ManagerService.PlayerManager.Players)
                {
                    var guid = ManagerService.PlayerGroupManager.GetGroupID(status.ID);
                    if (Guid.Empty == guid)
                    {
                        var status_checker = new NotAssociatedToPlaylistStrategy();
                        status_checker.Status = status;
                        if (status_checker.OnlineStatus == OnlineState.Missing)
                        {
                            if (status.Category == PlayerCategory.Cloud)
                            {
                                //// 判定為 offline 的 Cloud Player 直接略過，不加入 device list 中。
                                continue;
                            }
                        }
                        // An existing unassigned row keeps its IsRemovable and strategy; only
                        // configurability and status are refreshed.
                        var player = NotAssociatedDevices.FirstOrDefault(x => x.Uuid == status.ID);
                        if (null == player)
                        {
                            player = new Device(status)
                            {
                                IsRemovable = PlayerCategory.ZennoLixCare == status.Category,
                                IsConfigurable = _is_support_configure_device(status),
                                IsEditable = _is_support_configure_device(status),
                                StatusStrategy = new NotAssociatedToPlaylistStrategy()
                            };
                            NotAssociatedDevices.AddSorted(player,
                                FunctionalComparer<Device>.Create((x, y) => x.Name.CompareTo(y.Name)));
                        }
                        else
                        {
                            player.IsConfigurable = _is_support_configure_device(status);
                            player.IsEditable = _is_support_configure_device(status);
                            player.UpdateDeviceStatus(status);
                        }
                    }
                    else
                    {
                        var playlist = Playlists.FirstOrDefault(x => x.GUID == guid);
                        if (null != playlist)
                        {
                            var player = playlist.Devices.FirstOrDefault(y => y.Uuid == status.ID);
                            if (null == player)
                            {
                                player = new Device(status)
                                {
                                    IsRemovable = !(status.Category == PlayerCategory.AdeaBox),
                                    IsConfigurable = _is_support_configure_device(status),
                                    IsEditable = _is_support_configure_device(status),
                                    ShowWorkingStatus = true
                                };
                                if (playlist.IsOnCloud)
                                {
                                    player.StatusStrategy = new AssociatedToCloudPlaylistStrategy(
                                        new CloudContentInfo(playlist.CloudServerID, playlist.PlaylistZennoLixID));
                                }
                                else
                                {
                                    player.StatusStrategy = new AssociatedToLocalPlaylistStrategy();
                                }
                                playlist.AddDevice(player);
                            }
                            else
                            {
                                player.IsRemovable = !(status.Category == PlayerCategory.AdeaBox);
                                player.ShowWorkingStatus = true;
                                player.IsSupportRetry = true;
                                player.IsConfigurable = _is_support_configure_device(status);
                                player.IsEditable = _is_support_configure_device(status);

                                player.UpdateDeviceStatus(status);

                                // Unlike the status handler, Refresh also resets the strategy of
                                // existing rows, so it matches the playlist's current IsOnCloud,
                                // CloudServerID and cloud playlist ID.
                                if (playlist.IsOnCloud)
                                {
                                    player.StatusStrategy = new AssociatedToCloudPlaylistStrategy(
                                        new CloudContentInfo(playlist.CloudServerID, playlist.PlaylistZennoLixID));
                                }
                                else
                                {
                                    player.StatusStrategy = new AssociatedToLocalPlaylistStrategy();
                                }
                            }
                        }
                    }
                }
            }));            
        }


        /// <summary>
        /// Exposes the settings' feature set for binding.
        /// </summary>
        public FeatureItem SupportFeature
        {
            get
            {
                return ManagerService.Settings.SupportFeature;
            }
        }

        /// <summary>
        /// Public wrapper for the edit check; for a cloud playlist, a false result has already
        /// raised ShowErrorMessage.
        /// </summary>
        public bool IsPlaylistEditable(PlaylistInfo targetPlaylist)
        {
            return _is_playlist_editable(targetPlaylist);
        }

        #endregion
        #region Private Method
        /// <summary>
        /// Cancels any earlier reload and sorts the playlists newest first. A worker then walks
        /// them so that position i ends up holding the i-th newest, inserting missing wrappers and
        /// moving existing ones, each through Dispatcher.Invoke. Wrappers whose GUID is not in the
        /// snapshot are removed at the end. A continuation on the caller's synchronization context
        /// then rebuilds every wrapper's Devices.
        /// </summary>
        private void _init_ui_playlistinfo()
        {
            _cancel_prev_load_playlist_behavior();
            _cancelSrcUpdatePlaylists = new CancellationTokenSource();

            // The sort is deferred and runs each time the task enumerates allPlaylist, once for
            // the ID set and once for the loop.
            var allPlaylist = ManagerService.PlaylistManager.AllPlaylist.OrderByDescending(a => a.ModifyTimeUtc);
            
            Task.Factory.StartNew(o =>
            {
                var ct = (CancellationToken)o;

                var ids = new HashSet<Guid>(allPlaylist.Select(p => p.ID));
                // For example, with the UI order [B, A] and the snapshot [A, C, B]: A moves from 1
                // to 0, giving [A, B]; C is inserted at 1, giving [A, C, B]; B is moved from 2 to
                // 2, where it already is.
                var index = 0;
                //// insert or move
                foreach (var currentPlaylist in allPlaylist)
                {
                    // Cancellation is checked once per playlist, and a cancel skips the remove
                    // step. Returning early still completes the task, so the continuation rebuilds
                    // Devices for whatever is in Playlists.
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }

                    var existUIPlaylist = Playlists.FirstOrDefault(info => info.Playlist.ID == currentPlaylist.ID);
                    if (null == existUIPlaylist)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            _insert_ui_playlistinfo(currentPlaylist, index);
                        }));
                    }
                    else
                    {
                        // Collapses the existing wrapper's device list before it is moved.
                        existUIPlaylist.ShowDeviceList = false;
                        // The old index is read on the worker before the Invoke and passed in as
                        // an argument, together with the target index.
                        Application.Current.Dispatcher.Invoke(new Action<int, int>((oldIndex, newIndex) =>
                        {
                            Playlists.Move(oldIndex, newIndex);
                        }), 
                        Playlists.IndexOf(existUIPlaylist), index);
                    }

                    index += 1;
                }

                //// remove 
                Application.Current.Dispatcher.Invoke(new Action<HashSet<Guid>>((set) =>
                {
                    foreach (var guid in Playlists.Where(info => false == set.Contains(info.GUID)).Select(p => p.GUID).ToArray())
                    {
                        _remove_ui_playlistinfo(guid);
                    }
                }), ids);
                
            }, _cancelSrcUpdatePlaylists.Token)
            .ContinueWith((prevtask) =>
            {
                foreach (var info in Playlists)
                {
                    // Each wrapper gets a fresh list built from PlayerManager.Players, which
                    // replaces any rows that events had placed there.
                    info.Devices = _create_devices_by_playlistInfo(info);
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }


        /// <summary>
        /// Cancels and disposes the previous source. The earlier task keeps its copy of the token
        /// and sees the cancel at its next loop step.
        /// </summary>
        private void _cancel_prev_load_playlist_behavior()
        {
            if (null != _cancelSrcUpdatePlaylists)
            {
                _cancelSrcUpdatePlaylists.Cancel();
                _cancelSrcUpdatePlaylists.Dispose();
                _cancelSrcUpdatePlaylists = null;
            }
        }

        /// <summary>
        /// Inserts a wrapper at index while keeping one entry per GUID; a negative index or a null
        /// playlist does nothing. index must be at most Count once any older entry has been
        /// removed.
        /// </summary>
        private void _insert_ui_playlistinfo(IPlaylist playlist, int index)
        {
            if (index < 0 || null == playlist)
            {
                return;
            }

            // remove the older version for playlist
            var oldPlaylist = Playlists.SingleOrDefault(i => i.GUID.Equals(playlist.ID));
            if (null != oldPlaylist)
            {
                var oldIndex = Playlists.IndexOf(oldPlaylist);
                _remove_ui_playlistinfo(oldPlaylist.GUID);
                // Adjusts only when the old entry sat before index. For example, with the old entry at 1 and
                // index 4, removal shifts later items down by one, so 3 is the same slot.
                if (oldIndex < index)
                {
                    index -= 1;
                }
            }
            
            var playlistInfo = new PlaylistInfo(playlist);
            // Rename tracking is hooked here and unhooked in _remove_ui_playlistinfo.
            playlistInfo.DataChanged += PlaylistInfo_DataChanged;
            Playlists.Insert(index, playlistInfo);

            // remove devices associated 
            foreach (var device in NotAssociatedDevices.Where(d => playlist.PlayerID.Contains(d.Uuid))
                .OrderByDescending(d => NotAssociatedDevices.IndexOf(d))
                .ToArray())
            {
                // Players the playlist lists leave the unassigned list, highest index first, from
                // a snapshot taken by ToArray. They are not added to the new wrapper; its Devices
                // are filled by Refresh's continuation or by status events.
                NotAssociatedDevices.Remove(device);
            }

            
            if (PlaylistChanged != null)
            {
                // The count text is not raised after these removals; only the Add event is raised.
                PlaylistChanged(this, new MainPagePlaylistChangeEventArgs(PlaylistChangedMode.Add));
            }
        }

        /// <summary>
        /// Removes the wrapper for the GUID, unhooks its rename handling, raises PlaylistChanged
        /// with Remove, and disposes it through the using block; an unknown GUID does nothing. The
        /// wrapper's devices are not moved back to the unassigned list here.
        /// </summary>
        private void _remove_ui_playlistinfo(Guid removedPlaylistID)
        {
            using (var info = Playlists.SingleOrDefault(x => x.GUID == removedPlaylistID))
            {
                if (null != info) //remove devices associated
                {
                    info.DataChanged -= PlaylistInfo_DataChanged;
                    Playlists.Remove(info);
                    if (PlaylistChanged != null)
                    {
                        PlaylistChanged(this, new MainPagePlaylistChangeEventArgs(PlaylistChangedMode.Remove));
                    }
                }
            }
        }

        /// <summary>
        /// Builds fresh rows for every known player whose group is this playlist, with
        /// assigned-style flags and a strategy matching the playlist's cloud or LAN location; it
        /// returns an empty list when the playlist has none.
        /// </summary>
        private List<Device> _create_devices_by_playlistInfo(PlaylistInfo info)
        {
            var devices = new List<Device>();
            foreach (var p in ManagerService.PlayerManager.Players.Where(x => ManagerService.PlayerGroupManager.GetGroupID(x.ID) == info.GUID))
            {
                var player = new Device(p)
                {
                    IsRemovable = !(p.Category == PlayerCategory.AdeaBox),
                    IsSupportRetry = true,
                    IsConfigurable = _is_support_configure_device(p),
                    IsEditable = _is_support_configure_device(p),
                    ShowWorkingStatus = true
                };
                if(info.IsOnCloud)
                {
                    player.StatusStrategy = new AssociatedToCloudPlaylistStrategy(
                        new CloudContentInfo(info.CloudServerID, info.PlaylistZennoLixID));
                }
                else
                {
                    player.StatusStrategy = new AssociatedToLocalPlaylistStrategy();
                }
                devices.Add(player);
            }
            return devices;
        }
        #endregion

        #region Handler.PlaylistInfo


        private void PlaylistInfo_DataChanged(object sender, DataChangedEventArgs e)
        {
            var info = (PlaylistInfo)sender;
            // Only a change whose data name is "Name" is written back, passing the wrapper's
            // current name to RenamePlaylist; other changes are ignored.
            if (null != info && "Name" == e.Information.dataName)
            {
                ManagerService.PlaylistManager.RenamePlaylist(info.GUID, info.Name);
            }
        }
        #endregion

        #region Handler.Manager

        /// <summary>
        /// An empty ID and modes other than Add and Remove are ignored. The new playlist is read
        /// on the event's thread, and only the UI change is queued.
        /// </summary>
        private void PlaylistManager_StatusChanged(object sender, PlaylistChangedEventArgs e)
        {
            if (Guid.Empty == e.PlaylistID) { return; }

            switch (e.Mode)
            {
                case PlaylistChangedMode.Add:
                    var newPlaylist = ManagerService.PlaylistManager.GetPlaylist(e.PlaylistID);
                    if (null != newPlaylist)
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The index is computed when the dispatcher runs this, against
                            // Playlists as it is at that moment.
                            _insert_ui_playlistinfo(newPlaylist, _get_insert_index(newPlaylist));
                        }));
                    }
                    break;
                case PlaylistChangedMode.Remove:
                    // Removal is queued with the GUID as the argument, so no lookup happens on the
                    // event's thread.
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action<Guid>(_remove_ui_playlistinfo), e.PlaylistID);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Returns the index of the first wrapper whose UpdatedTime is older than the new
        /// playlist's modify time converted to local time, or Count when none is older. For
        /// example, with 10:00, 9:00 and 8:00 and a playlist modified at 9:30, it returns 1. Equal
        /// times go after the existing entry because the comparison is strict.
        /// </summary>
        private int _get_insert_index(IPlaylist newPlaylist)
        {
            foreach (var playlist in Playlists)
            {
                if (newPlaylist.ModifyTimeUtc.ToLocalTime() > playlist.UpdatedTime)
                {
                    return Playlists.IndexOf(playlist);
                }
            }
            return Playlists.Count;           
        }

        #endregion


        #region Private Methods
        /// <summary>
        /// A player counts as configurable when its LAN status exists and is not Missing, or its
        /// virtual-device status exists and is Online. For example, a LAN status that is not
        /// Missing gives true even when the virtual device is offline, while no LAN status and an
        /// offline virtual device give false.
        /// </summary>
        private bool _is_support_configure_device(PlayerStatus2 status)
        {
            bool isLanPlayer = null != status.LanStatus && OnlineState.Missing != status.LanStatus.OnlineState;
            bool isVirtualDevice = null != status.VirtualDeviceStatus && VirtualDeviceOnlineStatus.Online == status.VirtualDeviceStatus.OnlineStatus;
            return isLanPlayer || isVirtualDevice;
        }

        /// <summary>
        /// LAN playlists are always editable. A cloud playlist is editable only when the logged-in
        /// account maps to a cloud server whose Uuid equals the playlist's CloudServerID; otherwise
        /// ShowErrorMessage is raised with the reason and false is returned.
        /// </summary>
        private bool _is_playlist_editable(PlaylistInfo targetPlaylist)
        {
            if (targetPlaylist.IsOnCloud)
            {
                ICloudServerProperty property;
                ManagerService.CloudServerManager.GetCloudServerPropertyByLoginAccount(ManagerService.ZennoLixCareAuthenticationService.AccountLoginStatus, out property);
                // A null property means no cloud server was found for the current login, which is
                // reported as not logged in.
                if (null == property)
                {
                    ShowErrorMessage?.Invoke(this, 
                        new ViewModelErrorMessageEventArgs("To edit this playlist, please login your account."));
                    return false;
                }

                if(property.Uuid == targetPlaylist.CloudServerID)
                {
                    return true;
                }

                ShowErrorMessage?.Invoke(this, 
                    new ViewModelErrorMessageEventArgs("This playlist is not in the cloud storage of your account."));
                return false;
            }

            return true;
        }
        #endregion
    }
}
