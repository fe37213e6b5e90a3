/*
 * Drives a dialog that lists the configured AWS S3 cloud servers and lets the user select, add,
 * modify or remove them. Init fills AWSServers on the UI thread and then subscribes to the cloud
 * server manager's status, config and removal events, whose handlers update the same collection
 * through the dispatcher. The four commands read the IsSelected flags on the listed entries, open
 * setting or warning dialogs, and pass the user's choice to the manager. Dispose must run once the
 * dialog is finished, so that the manager's events no longer reach this instance.
 */
using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;
using ZennoLix.Weblib.CloudServer.AWS;
using SignExpress.UI.Utility.Adapter;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SignExpress.Utility;

namespace SignExpress.UI.Utility
{
    internal class ConfigureCloudServerDialogViewModel : System.IDisposable
    {
        #region IDisposable Support

        /// <summary>
        /// Makes disposal happen once; a second Dispose call finds it true and does nothing.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Only the disposing path unsubscribes, because while subscribed the manager's events hold
        /// this instance through the handler delegates and would keep updating a closed dialog's
        /// list.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    ManagerService.CloudServerManager.CloudServerStatusChanged -= CloudServerManager_CloudServerStatusChanged;
                    ManagerService.CloudServerManager.CloudServerConfigChanged -= CloudServerManager_CloudServerConfigChanged;
                    ManagerService.CloudServerManager.CloudServerRemoved -= CloudServerManager_CloudServerRemoved;
                }
                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        /// <summary>
        /// Holds only AWS S3 servers. Every change to it is made on the dispatcher thread, in Init
        /// or in the event handlers, so controls bound to it never see a change from another
        /// thread.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<AWSServerInfo> _awsServers = new System.Collections.ObjectModel.ObservableCollection<AWSServerInfo>();

        /// <summary>
        /// Each command passes its command parameter straight to a private execute or can-execute
        /// method, so the parameter the view binds, a bool or the owner Window, decides whether the
        /// command is enabled.
        /// </summary>
        public ConfigureCloudServerDialogViewModel()
        {
            SelectAllAWSServerCommand = new RelayCommand(p => _execute_select_all_server_command(p), p => _can_execute_select_all_server_command(p));
            AddAWSServerCommand = new RelayCommand(p => _execute_add_server_command(p), p => _can_execute_add_server_command(p));
            ModifyAWSServerCommand = new RelayCommand(p => _execute_modify_server_command(p), p => _can_execute_modify_server_command(p));
            RemoveAWSServerCommand = new RelayCommand(p => _execute_remove_server_command(p), p => _can_execute_remove_server_command(p));
        }

        public System.Collections.ObjectModel.ObservableCollection<AWSServerInfo> AWSServers{ get { return _awsServers; } }

        public ICommand SelectAllAWSServerCommand { get; private set; }
        public ICommand AddAWSServerCommand { get; private set; }
        public ICommand ModifyAWSServerCommand { get; private set; }
        public ICommand RemoveAWSServerCommand { get; private set; }

        /// <summary>
        /// The list is filled synchronously with Invoke before the handlers are attached, so the
        /// initial snapshot is complete before any event can add to it or change it.
        /// </summary>
        public void Init()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                _awsServers.Clear();
                foreach (ICloudServerProperty csp in ManagerService.CloudServerManager.AllCloudServerProperty)
                {
                    // Servers of any other config type are skipped, so the dialog shows AWS S3
                    // entries only.
                    if (csp is ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig)
                    {
                        var key = csp.Uuid;
                        CloudServerStatus status = ManagerService.CloudServerManager.GetCloudServerStatus(key);
                        AWSServerInfo info = new AWSServerInfo() { Config = csp as ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig, ServerStatus = status };
                        _awsServers.Add(info);
                    }
                }
            });

            ManagerService.CloudServerManager.CloudServerStatusChanged += CloudServerManager_CloudServerStatusChanged;
            ManagerService.CloudServerManager.CloudServerConfigChanged += CloudServerManager_CloudServerConfigChanged;
            ManagerService.CloudServerManager.CloudServerRemoved += CloudServerManager_CloudServerRemoved;
        }

        /// <summary>
        /// Applies a status change on the UI thread. If the server is already listed only its
        /// status is replaced; otherwise it is added when its config is AWS S3, so a status event
        /// can also introduce a server.
        /// </summary>
        private void CloudServerManager_CloudServerStatusChanged(System.Guid serverID)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action<System.Guid>(serverId =>
            {
                CloudServerStatus status = ManagerService.CloudServerManager.GetCloudServerStatus(serverID);
                AWSServerInfo info = _awsServers.Where(s => s.ServerID == serverID).FirstOrDefault();
                if (info != null)
                {
                    info.ServerStatus = status;
                    return;
                }

                var csp = ManagerService.CloudServerManager.GetCloudServerProperty(serverID);
                if (csp is ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig)
                {
                    info = new AWSServerInfo() { Config = csp as ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig, ServerStatus = status };
                    _awsServers.Add(info);
                }
                return;

            }), serverID);
        }

        /// <summary>
        /// Configs that are not AWS S3 are ignored. A listed server gets the new config object, and
        /// an unlisted one is added together with its current status.
        /// </summary>
        private void CloudServerManager_CloudServerConfigChanged(System.Guid serverID)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action<System.Guid>(serverId =>
            {
                var csp = ManagerService.CloudServerManager.GetCloudServerProperty(serverID);
                if (!(csp is ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig))
                    return;

                AWSServerInfo info = _awsServers.Where(s => s.ServerID == serverID).FirstOrDefault();
                if (info != null)
                {
                    info.Config = csp as ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig;
                    return;
                }

                CloudServerStatus status = ManagerService.CloudServerManager.GetCloudServerStatus(serverID);
                info = new AWSServerInfo() { Config = csp as ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig, ServerStatus = status };
                _awsServers.Add(info);
                return;

            }), serverID);
        }

        /// <summary>
        /// Drops the matching entry; an ID that is not listed is ignored.
        /// </summary>
        private void CloudServerManager_CloudServerRemoved(System.Guid serverID)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action<System.Guid>(serverId =>
            {
                AWSServerInfo info = _awsServers.Where(s => s.ServerID == serverID).FirstOrDefault();
                if (info != null)
                {
                    _awsServers.Remove(info);
                }
                return;

            }), serverID);
        }

        /// <summary>
        /// Enabled only when the parameter is a bool and at least one server is listed.
        /// </summary>
        private bool _can_execute_select_all_server_command(object p)
        {
            return p is bool && AWSServers.Count > 0;
        }

        /// <summary>
        /// The bool is copied onto every entry: true checks all servers and false clears all of
        /// them.
        /// </summary>
        private void _execute_select_all_server_command(object p)
        {
            bool select = (bool)p;
            foreach (var s in AWSServers)
            {
                s.IsSelected = select;
            }
        }

        private bool _can_execute_add_server_command(object commandParams)
        {
            return commandParams is Window;
        }

        /// <summary>
        /// Opens the setting dialog in Add mode on a new, empty config owned by the given window.
        /// Only a true dialog result hands the config to the manager; false or null adds nothing.
        /// </summary>
        private void _execute_add_server_command(object commandParams)
        {
            Window owner = commandParams as Window;

            AWSServerSettingDialogViewModel vm = new AWSServerSettingDialogViewModel(new AWSS3ServerConfig(), AWSServerSettingDialogViewModel.SettingMode.Add);

            AWSServerSettingDialog dialog = new AWSServerSettingDialog();
            dialog.DataContext = vm;
            dialog.Owner = owner;
            var result = dialog.ShowDialog();
            if (result == true)
            {
                ManagerService.CloudServerManager.AddCloudServer(vm.Config);
            }
        }

        /// <summary>
        /// Enabled only when exactly one server is selected, because the dialog edits a single
        /// config.
        /// </summary>
        private bool _can_execute_modify_server_command(object p)
        {
            return p is Window && AWSServers.Where(s => s.IsSelected).Count() == 1;
        }

        private void _execute_modify_server_command(object p)
        {
            Window owner = p as Window;
            var serverInfo = AWSServers.Where(s => s.IsSelected).FirstOrDefault();
            if (serverInfo == null)
                return;

            AWSServerSettingDialogViewModel vm = new AWSServerSettingDialogViewModel(serverInfo.Config, AWSServerSettingDialogViewModel.SettingMode.Modify);

            AWSServerSettingDialog dialog = new AWSServerSettingDialog();
            dialog.DataContext = vm;
            dialog.Owner = owner;
            var result = dialog.ShowDialog();
            if (result == true)
            {
                // The manager receives the dialog view model's config only after the user
                // confirms.
                ManagerService.CloudServerManager.ModifyCloudServerAsync(vm.Config);
            }
        }

        /// <summary>
        /// The parameter is ignored; any selected server enables the command.
        /// </summary>
        private bool _can_execute_remove_server_command(object p)
        {
            return AWSServers.Where(s => s.IsSelected).Count() > 0;
        }

        private void _execute_remove_server_command(object p)
        {
            // This query is deferred, so each Count, Any and foreach below reads the current
            // IsSelected flags again.
            var selectedServers = AWSServers.Where(s => s.IsSelected);
            if (selectedServers.Count() == 0)
                return;

            string format = ManagerService.LangManager.Text("Text.Warning.DeleteItem", true);
            // The selected count is put into the localized confirmation text, for example 3
            // selected servers gives "3" for placeholder {0}.
            var msg = System.String.Format(format, selectedServers.Count().ToString());
            WarningDialog dialog = new WarningDialog(msg, null, null, true);
            var remove = dialog.ShowDialog();
            if (remove != true)
                return;

            //check if there is any local playlist using these servers
            System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.HashSet<System.Guid>> serverPlaylistMap = new System.Collections.Generic.Dictionary<System.Guid, System.Collections.Generic.HashSet<System.Guid>>();
            // Maps each selected server ID to the GUIDs of cloud playlists that use it; each
            // PlaylistInfo is disposed after it is checked.
            foreach (var playlist in ManagerService.PlaylistManager.AllPlaylist)
            {
                using (var playlistInfo = new SignExpress.UI.Utility.Adapter.PlaylistInfo(playlist))
                {
                    if (playlistInfo.IsOnCloud &&
                        selectedServers.Any(s => s.ServerID == playlistInfo.CloudServerID))
                    {
                        if (!serverPlaylistMap.ContainsKey(playlistInfo.CloudServerID))
                            serverPlaylistMap.Add(playlistInfo.CloudServerID, new System.Collections.Generic.HashSet<System.Guid>());
                        serverPlaylistMap[playlistInfo.CloudServerID].Add(playlistInfo.GUID);
                    }
                }
            }


            // A server with any playlist in the map gets a warning and stays; the rest are
            // removed. For example, if servers A and B are selected and one playlist is on A, A is
            // kept with a warning and B is removed.
            foreach (var serverInfo in selectedServers)
            {
                System.Collections.Generic.HashSet<System.Guid> playlists;
                if (serverPlaylistMap.TryGetValue(serverInfo.ServerID, out playlists) && playlists.Count > 0)
                {
                    // The warning names the server by its nickname, or by its host name when the
                    // nickname is empty.
                    WarningDialog warningDlg = new WarningDialog(string.Format(ManagerService.LangManager.Text("Text.ConfigureCloudServer.AWS.Remove.Warning", true), string.IsNullOrEmpty(serverInfo.Nickname) ? serverInfo.HostName : serverInfo.Nickname), null, null, false);
                    warningDlg.ShowDialog();
                }
                else
                {
                    ManagerService.CloudServerManager.RemoveCloudServer(serverInfo.ServerID);
                }
            }
        }
    }
}
