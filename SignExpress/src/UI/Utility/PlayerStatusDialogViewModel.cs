/*
 * View model for the player status dialog, which runs in one of two modes chosen by constructor:
 * upgrading players from a file, or exporting a playlist to players. Both public constructors call
 * the private one first, and it creates the four commands and subscribes to PlayerManager status
 * events. Dispose has to be called to remove that subscription and dispose the devices. Devices is
 * filled by _add_player, sorted by name, and updated in place from status events. Retry, cancel
 * and password actions are allowed per device according to its state and the mode.
 */
namespace SignExpress.UI.Utility
{
  using ZennoLix.Sign.Manager;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using ZennoLix.Sign.UI.Utility;
  using ZennoLix.Weblib.CloudServer;
  using ZennoLix.Sign.Utility;
  using ZennoLix.Sign.Model;
  using SignExpress.UI.Utility.Adapter;
  using System.Windows.Threading;
  using SignExpress.Utility;

  public sealed class PlayerStatusDialogViewModel : IDisposable, INotifyPropertyChanged
  {
    public ObservableCollection<Device> Devices { get { return _devices; } }

    private PlayerActionMode Mode { get { return _mode; } }
      
    public bool AllowClose
    {
      private set
      {
        if (this._allowClose != value)
        {
          this._allowClose = value;
          this.OnPropertyChanged("AllowClose");
        }
      }

      get { return this._allowClose; }
    }

    public ICommand CloseCommand { private set; get; }
    public ICommand AddPlayerCommand { private set; get; }
    public ICommand SendRetryCommand { private set; get; }
    public ICommand CancelJobCommand { private set; get; }
      
    /// <summary>
    /// Called by AddPlayerCommand with the playlist ID; it returns more player IDs to add, or null
    /// to add none.
    /// </summary>
    public delegate IEnumerable<System.Guid> AddPlayerCallback(Guid playlistID);

    private ObservableCollection<Device> _devices = new ObservableCollection<Device>();

    private readonly PlayerActionMode _mode;
    private readonly string _upgradeFilePath;
    private readonly Guid _playlistID;
    private readonly AddPlayerCallback _addPlayerCallback;

    /// <summary>
    /// Starts as true so the dialog can close before any status arrives; only status updates in
    /// upgrade mode change it.
    /// </summary>
    private bool _allowClose = true;

    /// <summary>
    /// Sets defaults that the public constructors then override for their mode.
    /// </summary>
    private PlayerStatusDialogViewModel() {
      _mode = PlayerActionMode.None;
      _upgradeFilePath = string.Empty;
      _playlistID = Guid.Empty;
      _addPlayerCallback = null;

      CloseCommand = new RelayCommand(_excute_close);
      AddPlayerCommand = new RelayCommand(_execute_add_player, _can_excute_add_player);
      SendRetryCommand = new RelayCommand(_excute_send_retry, _can_excute_send_retry);
      CancelJobCommand = new RelayCommand(_excute_cancel_job, _can_excute_cancel_job);

      ManagerService.PlayerManager.PlayerStatusChanged += new PlayerManager.PlayerStatusChangeEventHandler(PlayerManager_PlayerStatusChanged);
    }

    /// <summary>
    /// Upgrade mode leaves _playlistID empty, so _add_player builds no playlist info and gives
    /// devices no cloud strategy.
    /// </summary>
    public PlayerStatusDialogViewModel(Guid[] players, string upgradeFilePath) : this() {
      _mode = PlayerActionMode.Upgrade;
      _upgradeFilePath = upgradeFilePath;

      _add_player(players);
    }

    /// <summary>
    /// Export mode keeps the playlist ID so _add_player can check whether the playlist is on the
    /// cloud.
    /// </summary>
    public PlayerStatusDialogViewModel(Guid[] players, Guid playlistID, AddPlayerCallback callback) : this() {
      _mode = PlayerActionMode.Export;
      _playlistID = playlistID;
      _addPlayerCallback = callback;

      _add_player(players);
    }

    private void PlayerManager_PlayerStatusChanged(object sender, PlayerStatusChangeEventArgs args)
    {
      // Only Update events are handled, and events for players not in Devices are ignored.
      if (args.Mode == ZennoLix.Weblib.PlayerChangeMode.Update)
      {
        Device device = Devices.FirstOrDefault(i => i.Uuid == args.PlayerID);
        if (device != null)
        {
          device.UpdateDeviceStatus(args.Status);
          device.ShowWorkingStatus = true;

          if (this.Mode == PlayerActionMode.Upgrade)
          {
            // For example, three devices with one still working give 1, so closing stays blocked
            // until the last one finishes; in export mode AllowClose is never changed here.
            int working_counter = this.Devices.Where(x => x.IsWorking).Count();

            if (working_counter == 0)
            {
              this.AllowClose = true;
            }
            else
            {
              this.AllowClose = false;
            }
          }
        }
      }
    }

    public void Dispose() {
      // A new delegate over the same method of this instance is equal to the one added in the
      // constructor, so this removes that subscription.
      ManagerService.PlayerManager.PlayerStatusChanged -= new PlayerManager.PlayerStatusChangeEventHandler(PlayerManager_PlayerStatusChanged);
      _clear_devices();
      GC.Collect();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string name)
    {
      var handler = this.PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(name));
    }

    public bool SetPassword(Device device, string password)
    {
    	bool apiResult = false;

      if (device != null)
      {
        // The upgrade file path is sent only in upgrade mode; export sends null.
        apiResult = ManagerService.PlayerManager.SetLanPlayerPassword(device.Uuid, password, _mode, _mode == PlayerActionMode.Upgrade ? _upgradeFilePath : null);

        // The retry is attempted whether or not the password call succeeded, but only if the
        // device shows an error and is no longer asking for a password.
        if (SendRetryCommand.CanExecute(device))
        {
          SendRetryCommand.Execute(device);
        }
        
        if (apiResult) {
          device.Password = string.Empty;
        }
      }

      return apiResult;
    }
      
    private void _add_player(IEnumerable<Guid> playerIDs)
    {
      PlaylistInfo playlistInfo = null;

      try {
        // Playlist info is built only in export mode, to find out whether new devices need the
        // cloud strategy.
        if (_playlistID != Guid.Empty && Mode == PlayerActionMode.Export) {
          IPlaylist playlist = ManagerService.PlaylistManager.GetPlaylist(_playlistID);
          if (playlist != null) {
            playlistInfo = new PlaylistInfo(playlist);
          }
        }

        foreach (Guid playerID in playerIDs)
        {
          PlayerStatus2 status;
          // Players whose status cannot be read are skipped and not added.
          if (ManagerService.PlayerManager.GetPlayerStatus(playerID, out status))
          {
            // A device already in the list is refreshed, not added again, so passing the same ID
            // twice still gives one row.
            Device device = Devices.FirstOrDefault(i => i.Uuid == status.ID);
            if (device != null)
            {
              device.UpdateDeviceStatus(status);
              device.ShowWorkingStatus = true;
            }
            else
            {
              device = new Device(status) { ShowWorkingStatus = true };

              if ((playlistInfo != null) && playlistInfo.IsOnCloud) {
                // Only newly added devices get this category priority and the playlist's cloud
                // IDs; devices already in the list keep their strategy.
                device.StatusStrategy = new CustomPriorityStrategy(new List<PlayerCategory>() { PlayerCategory.PcPlayer, PlayerCategory.Android, PlayerCategory.Windows }) {
                  CloudContent = new CloudContentInfo(playlistInfo.CloudServerID, playlistInfo.PlaylistZennoLixID)
                };
              }

              // Inserted in name order so the list stays sorted as players are added later.
              Devices.AddSorted(device, FunctionalComparer<Device>.Create((x, y) => x.Name.CompareTo(y.Name)));
            }
          }
        }
      }
      catch {
        // An exception stops the loop, but devices added before it stay in the list, and finally
        // still disposes the playlist info.
        return;
      }
      finally {
        if (playlistInfo != null) {
          playlistInfo.Dispose();
        }
      }
    }

    private void _clear_devices()
    {
      // Each device is disposed before the collection is emptied.
      foreach (Device device in Devices)
      {
        device.Dispose();
      }
      Devices.Clear();
    }

    /// <summary>
    /// The command parameter must be the Window to close.
    /// </summary>
    private void _excute_close(object obj)
    {
      (obj as Window).Close();
    }

    private bool _can_excute_add_player(object obj)
    {
      // Adding players is offered only in export mode, the only mode that stores a callback.
      return Mode == PlayerActionMode.Export;
    }

    private void _execute_add_player(object obj)
    {
      IEnumerable<Guid> ids = _addPlayerCallback(_playlistID);
      if (ids != null) {
        _add_player(ids);
      }
    }

    private bool _can_excute_send_retry(object obj)
    {
      if (obj is Device)
      {
        var item = obj as Device;
        // Retry is offered only for a device in error that is not waiting for a password.
        return !item.IsShowEnterPassword && item.IsErrorOccured;
      }

      return false;
    }

    private void _excute_send_retry(object obj)
    {
      var item = obj as Device;
      // Both modes send their retry through the shared RetryExport command, with the mode passed
      // in the argument.
      Commands.RetryExport.Execute(new RetryArgument() { Mode = Mode, PlayerId = item.Uuid });
    }

    private bool _can_excute_cancel_job(object obj)
    {
    	if (obj is Device) {
      	Device item = obj as Device;
      	// A device with no progress bar has no running job, so there is nothing to cancel.
      	if (!item.ShowProgressBar) { return false; }

      	switch (Mode) {
        	case PlayerActionMode.Export:
          	// Export jobs can be cancelled only when the playlist is not on the cloud; a missing
          	// playlist falls through to false.
          	IPlaylist playlist = (_playlistID != Guid.Empty) ? ManagerService.PlaylistManager.GetPlaylist(_playlistID) : null;
          	if (playlist != null) {
          		using (PlaylistInfo plst = new PlaylistInfo(playlist)) {
          			return (!plst.IsOnCloud);
          		}
          	}
          	break;

        	case PlayerActionMode.Upgrade:
          	// Upgrade jobs can be cancelled only on Windows players.
          	return (item.Category == PlayerCategory.Windows);
      	}
    	}
    	
    	return false;
    }

    private void _excute_cancel_job(object obj)
    {
      var item = obj as Device;

      // The cancel is sent only if the device still reports that it is working.
      if (item.IsWorking)
      {
        ManagerService.PlayerManager.LanJobCancel(item.Uuid);
      }
    }
  }

}
