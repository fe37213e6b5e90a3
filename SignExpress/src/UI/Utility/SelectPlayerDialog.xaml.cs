/*
 * A modal dialog for choosing players from a device list, with a box for adding a LAN player by
 * IP. PlayersID reports the Uuids of the selected devices. Adding a player runs asynchronously
 * through the player manager with a progress bar shown while it is pending; on completion, back on
 * the UI thread, it selects and scrolls to the new device. Confirming with OK warns when any
 * selected device already has a group and, if the user agrees, removes each from that playlist
 * before closing with DialogResult true. The DataContext must be a SelectPlayerDialogViewModel,
 * because several handlers cast to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using ZennoLix.Panda.Controls;
using ZennoLix.Sign.UI.Utility;
using ZennoLix.Sign.Utility;
using System.Threading.Tasks;
using ZennoLix.Sign.Manager;
using ZennoLix.Localization;
using System.Collections.ObjectModel;
using SignExpress.UI.Utility.Adapter;
using ZennoLix.Sign.UI.Controls;
using ZennoLix.Sign.Model.FunctionFilter;
using ZennoLix.Weblib;
using MessageBox = ZennoLix.Panda.Controls.MessageBox;
using MessageBoxResult = System.Windows.MessageBoxResult;
using CommonAPIs = ZennoLix.Sign.Utility.CommonAPIs;


namespace SignExpress.UI.Utility
{
    public partial class SelectPlayerDialog : Window
    {
        /// <summary>
        /// The fixed port passed with every manually typed IP when adding a LAN player.
        /// </summary>
        const int PLAYER_PORT = 8080;

        /// <summary>
        /// Attributes: ZennoLix.Sign.UI.Utility.Device
        /// </summary>
        public ReadOnlyCollection<Guid> PlayersID
        {
            get
            {
                // This is recomputed from the list box's current selection on every read, so it
                // reflects whatever is selected at that moment, for example right after ShowDialog
                // returns.
                return _listboxDevices.SelectedItems.Select(p => p.Uuid).ToList().AsReadOnly();
            }
        }

        public SelectPlayerDialog()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The position is computed from the rendered size, which is only known once the window
            // has loaded.
            Left = UIHelper.DecideDlgLeft(ActualWidth);
            Top = UIHelper.DecideDlgTop(ActualHeight);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the vertical position is recomputed on resize. The horizontal position set at
            // load is kept.
            Top = UIHelper.DecideDlgTop(ActualHeight);
        }

        private void _toolbarAddPlayer_BtnOKClick(object sender, RoutedEventArgs e)
        {
            string ip = _toolbarAddPlayer.Text;

            // An IP that is already in the view model's device list skips the add and just selects
            // the existing entry.
            if (false == ((SelectPlayerDialogViewModel)DataContext).Devices.Any(p => p.IP == ip))
            {
                Task<LANPlayerManualAddResult> task =
                    ManagerService.PlayerManager.AddLanPlayerAsync(ip, PLAYER_PORT, (warning) => { System.Windows.MessageBox.Show(warning); });

                // A null task means no add was started. In that case no progress bar is shown and
                // no continuation is attached.
                if (null != task)
                {
                    // The continuation runs on the synchronization context captured here, which is
                    // the UI thread, because it touches controls and shows message boxes.
                    task.ContinueWith(prevTask =>
                    {
                        // The progress bar shown below is hidden first, before any result is
                        // examined.
                        ICommand showHideProgressBar = Commands.ShowHideProgressBar;
                        if (showHideProgressBar.CanExecute(false))
                        {
                            showHideProgressBar.Execute(false);
                        }

                        if (prevTask.IsCompleted)
                        {
                            // A null result shows the localized failure text formatted with the
                            // IP. A non-faulted result selects the new device. Otherwise the
                            // result's Error text is shown.
                            if (null == prevTask.Result)
                            {
                                MessageBox.Show(string.Format(ManagerService.LangManager.Text("Text.Warning.PlayerAddFail", true), ip));
                            }
                            else if (false == prevTask.Result.IsFault)
                            {
                                _scroll_to_item(ip);
                                // The input box is replaced with what CommonAPIs.GetIPDomain
                                // returns for the IP.
                                _toolbarAddPlayer.Text = CommonAPIs.GetIPDomain(ip);
                            }
                            else
                            {
                                MessageBox.Show(prevTask.Result.Error);
                            }
                        }
                    }
                    , TaskScheduler.FromCurrentSynchronizationContext()
                    );

                    // The progress bar is shown after the continuation is attached. The
                    // continuation is posted to this same UI thread, so it runs only after this
                    // handler returns.
                    ICommand showHideProgressBarAdd = Commands.ShowHideProgressBar;
                    if (showHideProgressBarAdd.CanExecute(true))
                    {
                        showHideProgressBarAdd.Execute(true);
                    }
                }
            }
            else
            {
                _scroll_to_item(ip);
                _toolbarAddPlayer.Text = CommonAPIs.GetIPDomain(ip);
            }
        }

        /// <summary>
        /// Finds the first device whose IP matches exactly, marks it selected and scrolls it into
        /// view. It returns false and changes nothing when no device matches.
        /// </summary>
        private bool _scroll_to_item(string ip)
        {
            Device target = _listboxDevices.Devices.FirstOrDefault(p => p.IP == ip);
            if (null != target)
            {
                target.IsSelected = true;
                _listboxDevices.ScrollIntoView(target);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The selected and total counts are passed to the view model, for example 2 of 5, so it
        /// can update its own state.
        /// </summary>
        private void _listboxDevices_SelectionChanged(object sender, RoutedEventArgs e)
        {
            ((SelectPlayerDialogViewModel)DataContext).UpdateSelectionChange(_listboxDevices.SelectedItems.Count, _listboxDevices.Devices.Count);
        }

        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            // ToDictionary eagerly maps each selected Uuid to its group ID, so GetGroupID runs
            // once per device. The lazy Where then keeps only non-empty group IDs and is
            // re-evaluated by both Count and the loop below.
            var deviceToOldPlaylistIDs = _listboxDevices.SelectedItems.Select(p => p.Uuid).ToDictionary(x => x, x => ManagerService.PlayerGroupManager.GetGroupID(x)).Where(kvp => kvp.Value != Guid.Empty);

            if (deviceToOldPlaylistIDs.Count() > 0)
            {
                // If the user declines, the dialog stays open and nothing is removed.
                if (MessageBoxResult.Yes != MessageBox.Show(ManagerService.LangManager.Text("Text.Warning.AssignPlayerToPlaylist", true),
                        MessageBoxButton.YesNo, MessageBoxImage.None))
                {
                    return;
                }

            // Remove player from old playlist

                foreach (KeyValuePair<Guid, Guid> kvp in deviceToOldPlaylistIDs)
                {
                    // Key is the device Uuid and Value is its group ID, which is passed here as
                    // the playlist to remove the device from.
                    ManagerService.PlaylistManager.RemovePlayer(kvp.Value, kvp.Key);
                }
            }

            // DialogResult true tells the ShowDialog caller to read PlayersID.
            DialogResult = true;
            Close();
        }

        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void _listboxDevices_DeviceJobCancel(object sender, RoutedEventArgs e)
        {
            // A cancel is sent only when the source is a Device. The event is marked handled
            // either way, so it stops bubbling.
            Device device = e.OriginalSource as Device;
            if (null != device)
            {
                ManagerService.PlayerManager.LanJobCancel(device.Uuid);
            }

            e.Handled = true;
        }

        private void btnUpload_Click(object sender, RoutedEventArgs e)
        {
            // Accepts the dialog directly, without the old-playlist check that the OK path
            // performs.
            DialogResult = true;
            Close();
        }

        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held down, so it is called from a mouse-down
            // handler.
            DragMove();
        }

    }
}
