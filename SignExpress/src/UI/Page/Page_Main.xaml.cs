/*
 * Code-behind of the main page: it creates Page_MainViewModel as its DataContext, handles the
 * buttons and list events, and answers the commands MainWindow passes down. MainWindow's command
 * arguments come in by ref; for the two playlist commands the page sets handled even when no
 * playlist is found, so MainWindow never acts on them itself. Navigation always goes through
 * Commands.GoToPage with a GoToPageCommandParams, while player actions call the ManagerService
 * managers directly. Error messages from the view model are shown through the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Player;
using ZennoLix.Sign.UI.Controls;
using ZennoLix.Sign.UI.Utility;
using SignExpress.UI.Utility;
using SignExpress.UI.Utility.Adapter;
using MessageBox = ZennoLix.Panda.Controls.MessageBox;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace SignExpress.UI.Page
{
    /// <summary>
    /// The main page: playlists with their export status and players, and the players not yet
    /// assigned. It is the view of Page_MainViewModel, and it answers the DeletePlaylist and
    /// DuplicatePlaylist commands, which MainWindow leaves to it.
    /// </summary>
    public partial class Page_Main : UserControl, IPage
    {
        private readonly Page_MainViewModel _viewModel;

        public Page_Main()
        {
            // The model is created and set as DataContext before InitializeComponent, so the
            // XAML's bindings find it as soon as they are created.
            _viewModel = new Page_MainViewModel();
            _viewModel.ShowErrorMessage += ViewModel_ShowErrorMessage;
            this.DataContext = _viewModel;
            InitializeComponent();
        }

        public string PlayersTitle
        {
            // The header texts are looked up in the language manager each time the property is
            // read.
            get { return ManagerService.LangManager.Text("Header.PlayerUnused", true); }
        }

        public string PlaylistsTitle
        {
            get { return ManagerService.LangManager.Text("Header.Playlist", true); }
        }

        #region IPage
        public void Refresh()
        {
            _viewModel.Refresh();
        }

        public bool ConfirmSwitch(enumPage nextPage)
        {
            // Leaving the main page is never refused.
            return true;
        }

        public void Execute(ref CommandExcuteArgs args, CommandType command)
        {
            switch (command)
            {
                case CommandType.DeletePlaylist:
                    {
                        // Handled is set before the lookup, so a parameter that names no playlist
                        // ends the command here and nothing else runs.
                        args.handled = true;
                        PlaylistInfo info = _find_playlist(args.parameter);
                        if (info == null)
                        {
                            break;
                        }
                        // The warning text is filled with a count of 1 because one playlist is
                        // deleted per command.
                        string message = string.Format(ManagerService.LangManager.Text("Text.Warning.DeleteItem", true), 1);
                        // Any answer other than Yes leaves the playlist in place.
                        if (MessageBoxResult.Yes != MessageBox.Show(message, info.DisplayName, MessageBoxButton.YesNo, MessageBoxImage.None))
                        {
                            break;
                        }
                        // A running export of the playlist is stopped before its files go away.
                        ManagerService.ContentSynchronizer.CancelPlaylistExport(info.GUID);
                        ManagerService.PlaylistManager.DeletePlaylist(info.GUID);
                        break;
                    }
                case CommandType.DuplicatePlaylist:
                    {
                        args.handled = true;
                        PlaylistInfo info = _find_playlist(args.parameter);
                        if (info == null)
                        {
                            break;
                        }
                        // The copy is named after the original plus a space and the localized
                        // suffix, e.g. "Lobby" becomes "Lobby " followed by the suffix text.
                        ManagerService.PlaylistManager.DuplicatePlaylist(info.GUID, info.DisplayName + " " + ManagerService.LangManager.Text("Header.AppendString.Duplicate", true));
                        break;
                    }
                default:
                    break;
            }
        }

        public void CanExecute(ref CommandExcuteArgs args, CommandType command)
        {
            switch (command)
            {
                case CommandType.DeletePlaylist:
                case CommandType.DuplicatePlaylist:
                    // Both commands are enabled exactly when the parameter resolves to a playlist;
                    // handled makes MainWindow use this result instead of its own.
                    args.handled = true;
                    args.result = _find_playlist(args.parameter) != null;
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// The parameter is the playlist's GUID or its PlaylistInfo.
        /// </summary>
        private PlaylistInfo _find_playlist(object parameter)
        {
            // A PlaylistInfo is returned as it is, without a check that the view model still lists
            // it; a Guid is looked up in _viewModel.Playlists and gives null when absent; any
            // other value, null included, gives null.
            if (parameter is PlaylistInfo)
            {
                return (PlaylistInfo)parameter;
            }
            if (parameter is Guid)
            {
                Guid id = (Guid)parameter;
                return _viewModel.Playlists.FirstOrDefault(p => p.GUID == id);
            }
            return null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires each time the control enters the visual tree, so coming back to this
            // page reloads the view model.
            _viewModel.Refresh();
        }

        private void ViewModel_ShowErrorMessage(object sender, ViewModelErrorMessageEventArgs e)
        {
            // The box is shown on the UI thread whatever thread raised the event; BeginInvoke
            // returns without waiting for the box to close.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBox.Show(e.Message);
            }));
        }

        #region Playlists
        private void btnNewPlaylist_Click(object sender, RoutedEventArgs e)
        {
            // The player model decides which templates and features the playlist offers.
            var dlg = new SelectModelDialog() { Owner = Application.Current.MainWindow };
            // ShowDialog returns a nullable bool, so both false and null end here.
            if (true != dlg.ShowDialog())
            {
                return;
            }
            // The new playlist starts with the localized empty-playlist name and the function
            // filter of the model chosen in the dialog.
            var param = new PlaylistCreationParameter(ManagerService.LangManager.Text("Header.EmptyPlaylistName", true), dlg.PlaylistFuncFilter);
            // A playlist edited before must not steer the selector's filter or the new playlist.
            ManagerService.EditInfoManager.SetCurrentPlaylistID(Guid.Empty);
            // Add mode and its parameter are set before navigation, so the template selector finds
            // them when it opens.
            ManagerService.EditInfoManager.SetAddMode(ZennoLix.Sign.Manager.Utility.EnumAddMode.AddPlaylist, param);
            _go_to_page(enumPage.PAGE_TEMPLATE_SELECT);
        }

        private void btnEditPlaylist_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is its row's PlaylistInfo; any other context becomes null,
            // which _edit_playlist ignores.
            _edit_playlist((sender as FrameworkElement).DataContext as PlaylistInfo);
        }

        private void PlaylistItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click inside the name box is for editing the name.
            if (e.OriginalSource is DependencyObject && _is_inside<TextBox>((DependencyObject)e.OriginalSource))
            {
                return;
            }
            _edit_playlist((sender as FrameworkElement).DataContext as PlaylistInfo);
        }

        /// <summary>
        /// Opens the playlist on the schedule page, where its presentations are listed.
        /// </summary>
        private void _edit_playlist(PlaylistInfo info)
        {
            // The view model decides which playlists may be opened; null or a refused playlist
            // leaves the page as it is.
            if (info == null || !_viewModel.IsPlaylistEditable(info))
            {
                return;
            }
            // If the edit manager does not accept the playlist as current, the page stays here.
            if (!ManagerService.EditInfoManager.SetCurrentPlaylistID(info.GUID))
            {
                return;
            }
            _go_to_page(enumPage.PAGE_SCHEDULE);
        }

        private static void _go_to_page(enumPage page)
        {
            // The command is asked first; if navigation is refused, nothing happens.
            var param = new GoToPageCommandParams() { page = page };
            ICommand cmd = Commands.GoToPage;
            if (cmd.CanExecute(param))
            {
                cmd.Execute(param);
            }
        }

        private static bool _is_inside<T>(DependencyObject element) where T : DependencyObject
        {
            // Walks up the visual tree from the clicked element: the first T found gives true,
            // reaching the enclosing ListBoxItem first gives false, so a TextBox outside the item
            // is not counted; e.g. a double click on a TextBlock in the row reaches the
            // ListBoxItem and the playlist opens.
            for (var d = element; d != null; d = System.Windows.Media.VisualTreeHelper.GetParent(d))
            {
                if (d is T)
                {
                    return true;
                }
                if (d is ListBoxItem)
                {
                    return false;
                }
            }
            return false;
        }
        #endregion

        #region Players
        private void btnRefreshPlayers_Click(object sender, RoutedEventArgs e)
        {
            // Asks the player manager to refresh its players; the list updates through the view
            // model's bindings.
            ManagerService.PlayerManager.RefreshPlayer();
        }

        private void btnAddPlayer_Click(object sender, RoutedEventArgs e)
        {
            // The select-player dialog adds a player by its IP address.
            using (var vm = new SelectPlayerDialogViewModel())
            {
                // The dialog's view model is disposed when the dialog closes, whatever its result.
                new SelectPlayerDialog() { Owner = Application.Current.MainWindow, DataContext = vm }.ShowDialog();
            }
        }

        private void btnCreateConfigFile_Click(object sender, RoutedEventArgs e)
        {
            // The dialog fills the folder and password; the file is written once it closes with OK.
            var vm = new CreateConfigFileModel();
            // The property entity is created with an empty Guid for the device type the model
            // holds at this point; the file is later written from vm.Property.
            vm.Property = PlayerPropertyUtility.CreateEntity(Guid.Empty, vm.DeviceType);
            if (true == new CreateConfigFileDialog() { Owner = Application.Current.MainWindow, DataContext = vm }.ShowDialog())
            {
                // Nothing is written unless the dialog returns true.
                PlayerPropertyUtility.CreateConfigFile(vm.CreatePath, vm.Password, vm.Property);
            }
        }

        private void DeviceList_RemoveClick(object sender, RoutedEventArgs e)
        {
            // ToList takes a copy of the selection, so removals that change SelectedItems do not
            // disturb the loop.
            foreach (var device in _lbNotAssociatedDevices.SelectedItems.ToList())
            {
                _remove_device(device);
            }
        }

        private void DeviceList_RenameClick(object sender, RoutedEventArgs e)
        {
            var device = _lbNotAssociatedDevices.SelectedItem;
            if (device == null)
            {
                return;
            }
            var dlg = new PlayerRenameDialog() { Owner = Application.Current.MainWindow };
            dlg.tb_Name.Text = device.Name;
            // Cancel, an empty name or the unchanged name all leave the player as it is.
            if (true != dlg.ShowDialog() || string.IsNullOrEmpty(dlg.tb_Name.Text) || dlg.tb_Name.Text == device.Name)
            {
                return;
            }
            _rename_device(device, dlg.tb_Name.Text);
        }

        private void DeviceList_ConfigClick(object sender, RoutedEventArgs e)
        {
            // Only the configurable players of the selection are passed; if none are,
            // _configure_devices opens nothing.
            _configure_devices(_lbNotAssociatedDevices.SelectedItems.Where(d => d.IsConfigurable).Select(d => d.Uuid).ToList());
        }

        private void btnPlaylistDeviceConfig_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is the Device of the playlist row it sits in.
            var device = (sender as FrameworkElement).DataContext as Device;
            if (device != null && device.IsConfigurable)
            {
                _configure_devices(new List<Guid>() { device.Uuid });
            }
        }

        private void btnPlaylistDeviceRemove_Click(object sender, RoutedEventArgs e)
        {
            var device = (sender as FrameworkElement).DataContext as Device;
            if (device != null && device.IsRemovable)
            {
                _remove_device(device);
            }
        }

        /// <summary>
        /// The player configuration page is opened with the players to configure.
        /// </summary>
        private static void _configure_devices(IEnumerable<Guid> ids)
        {
            // An empty list opens no page.
            if (!ids.Any())
            {
                return;
            }
            // The IDs travel as the navigation parameters of the player configuration page.
            var param = new GoToPageCommandParams() { page = enumPage.PAGE_PLAYER_CONFIG, parameters = ids };
            ICommand cmd = Commands.GoToPage;
            if (cmd.CanExecute(param))
            {
                cmd.Execute(param);
            }
        }

        /// <summary>
        /// An assigned player leaves its playlist; an unassigned cloud device is unpaired.
        /// </summary>
        private static void _remove_device(Device device)
        {
            if (device == null || !device.IsRemovable)
            {
                return;
            }
            // Guid.Empty means the player belongs to no playlist group.
            Guid groupID = ManagerService.PlayerGroupManager.GetGroupID(device.Uuid);
            if (groupID != Guid.Empty)
            {
                // The player is taken out of the playlist that owns its group.
                ManagerService.PlaylistManager.RemovePlayer(groupID, device.Uuid);
            }
            else if (device.Category == PlayerCategory.ZennoLixCare)
            {
                // An unassigned player of any other category is left as it is.
                ManagerService.PlayerManager.Unpair(device.Uuid);
            }
        }

        /// <summary>
        /// A web-drive player keeps its name in the service; other players get it written as
        /// their player-name setting.
        /// </summary>
        private static void _rename_device(Device device, string name)
        {
            if (device.Category == PlayerCategory.WAN)
            {
                // WAN players are renamed through the service.
                ManagerService.PlayerManager.RenameWanPlayer(device.Uuid, name);
            }
            else
            {
                // Other players get a configuration with just the player-name setting.
                ManagerService.PlayerManager.ConfigurPlayer(device.Uuid, new Dictionary<PropertyType, string>() { { PropertyType.PlayerName, name } });
            }
        }
        #endregion
    }
}
