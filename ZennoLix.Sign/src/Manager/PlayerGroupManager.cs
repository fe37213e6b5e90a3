/*
 * Tracks which playlist, used here as a group, each player belongs to, with Guid.Empty meaning
 * none. On each move it raises PlayerGroupChanged with the old and new group. Startup subscribes
 * to PlaylistManager status changes and then builds the map from the shown playlists, and Close
 * only unsubscribes and keeps the map. The single instance comes from GetInstance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZennoLix.Sign.Manager
{
	/// <summary>
	/// 播放器所屬群組改變事件的引數。
	/// </summary>
	public class PlayerGroupChangeEventArgs : EventArgs 
	{
		/// <summary>
		/// 播放器 id。
		/// </summary>
		public Guid PlayerID { get; private set; }

		/// <summary>
		/// 播放器從哪個群組脫離。
		/// </summary>
		public Guid From { get; private set; }

		/// <summary>
		/// 播放器從進入群組。
		/// </summary>
		public Guid To { get; private set; }

		/// <summary>
		/// From or To is Guid.Empty when the player had no group before the move or has none after
		/// it.
		/// </summary>
		public PlayerGroupChangeEventArgs(Guid playerID, Guid from, Guid to)
		{
			PlayerID = playerID;
			From = from;
			To = to;
		}
	}

	/// <summary>
	/// 播放器群組管理者
	/// </summary>
	public class PlayerGroupManager
	{
		public static PlayerGroupManager GetInstance()
		{
			return c_Instance.Value;
		}

		/// <summary>
		/// Players leaving a group stay in the map with Guid.Empty, so the map never shrinks except
		/// through the rebuild in Startup. GetGroupID returns Guid.Empty both for those players and
		/// for unknown ones.
		/// </summary>
		ConcurrentDictionary<Guid, Guid> _dicPlayerToGroup = new ConcurrentDictionary<Guid, Guid>();

		PlayerGroupManager()
		{
		}

		public delegate void PlayerGroupChangeEventHandler(object sender, PlayerGroupChangeEventArgs args);

		/// <summary>
		/// 播放器所屬群組改變的事件。
		/// </summary>
		public event PlayerGroupChangeEventHandler PlayerGroupChanged;
		void OnPlayerGroupChange(Guid playerID, Guid from, Guid to) 
		{
			if (PlayerGroupChanged != null) {
				PlayerGroupChanged(this, new PlayerGroupChangeEventArgs(playerID, from, to));
			}
		}

		public void Startup() 
		{
			PlaylistManager.GetInstance().StatusChanged += PlaylistManager_StatusChanged;
			_init_dic_player_to_group();
		}

		public ReadOnlyCollection<Guid> GetAllAssignedPlayersID()
		{
			// ToArray takes a snapshot, so the query runs on a fixed copy while playlist events
			// may still be changing the dictionary.
			return _dicPlayerToGroup.ToArray().Where(kvp => kvp.Value != Guid.Empty).Select(kvp => kvp.Key).ToList().AsReadOnly();
		}

		public void Close()
		{
			PlaylistManager.GetInstance().StatusChanged -= PlaylistManager_StatusChanged;
		}

		void _init_dic_player_to_group() {
			try {
				// Clearing first makes a repeated Startup rebuild from scratch. TryAdd keeps the
				// first shown playlist for a player listed in several. Any exception ends the scan
				// silently and leaves the map partly filled.
				_dicPlayerToGroup.Clear();
                
                //PlaylistManager.AllPlaylist只拿要顯示的播放清單,故此功能無實際差異
				foreach (Model.IPlaylist playlist in PlaylistManager.GetInstance().AllPlaylist) {
					if (playlist.Show) {
						foreach (Guid id in playlist.PlayerID) {
							_dicPlayerToGroup.TryAdd(id, playlist.ID);
							//確保每個存在於playlist的播放器,都在PlayerManager中
							PlayerManager.GetInstance().AddLanPlayer(id);
                        }
                    }
				}
			} catch {
			}
		}

		private void PlaylistManager_StatusChanged(object sender, PlaylistChangedEventArgs e)
		{
			Guid groupID = e.PlaylistID;
			switch (e.Mode) {
				case PlaylistChangedMode.Add: 
					{
						_update_group_dic_by_playlist(e.PlaylistID);
						break;
					}

				case PlaylistChangedMode.Remove: 
					{
						// Every player of the removed playlist is set to Guid.Empty and reported
						// as leaving it.
						foreach (Guid playerID in _dicPlayerToGroup.Where(x => x.Value == groupID).Select(x => x.Key)) {
							_dicPlayerToGroup[playerID] = Guid.Empty;
							OnPlayerGroupChange(playerID, groupID, Guid.Empty);
						}
						break;
					}
		
				case PlaylistChangedMode.Update: 
					{
						if (e.Content == null) {
							break;
						}

                        if (!(e.Content is PlaylistChangedUpdateTypeArgs args))
						{
							break;
						}

						switch (args.UpdateType)
						{
							case PlaylistChangedUpdateTypeArgs.UpdateMode.PlayerAdd:
							{
								// The event names Guid.Empty as the source group even if the
								// player was in another group, unlike the cloud case below, which
								// looks the old group up.
								var playerID = (Guid) args.Content;
								_dicPlayerToGroup[playerID] = groupID;
								OnPlayerGroupChange(playerID, Guid.Empty, groupID);
                                break;
							}
							case PlaylistChangedUpdateTypeArgs.UpdateMode.PlayerRemove:
							{
								Guid playerID = (Guid)args.Content;
								// Cleared without checking that the player is still in this group.
								_dicPlayerToGroup[playerID] = Guid.Empty;
								OnPlayerGroupChange(playerID, groupID, Guid.Empty);
								break;
							}
							case PlaylistChangedUpdateTypeArgs.UpdateMode.CloudPlayerAdd:
							{
								var playerID = (Guid) args.Content;
                                if (!_dicPlayerToGroup.TryGetValue(playerID, out var from))
                                {
                                    from = Guid.Empty;
                                }
								_dicPlayerToGroup[playerID] = groupID;
								OnPlayerGroupChange(playerID, from, groupID);
								break;
							}
							case PlaylistChangedUpdateTypeArgs.UpdateMode.CloudPlayerRemove:
							{
								var playerID = (Guid) args.Content;
								// Cleared only when the player is still in this group, so a
								// removal from a playlist it has already left raises nothing.
								if (_dicPlayerToGroup.TryGetValue(playerID, out var from) && from == groupID) {
                                    _dicPlayerToGroup[playerID] = Guid.Empty;
									OnPlayerGroupChange(playerID, from, Guid.Empty);
								}
								break;
							}
                            case PlaylistChangedUpdateTypeArgs.UpdateMode.NewVersionOfCloudPlaylist: 
                            {
                                break;
                            }
							case PlaylistChangedUpdateTypeArgs.UpdateMode.PropertyChange: 
							{
								// Only a change of the Show property re-reads the playlist, and
								// other property changes leave the map as is.
								if ((string)args.Content == "Show")
								{
									_update_group_dic_by_playlist(groupID);
								}
								break;
							}
						}
						break;
					}
			}

		}
        
        //將播放清單的成員加到group dic
		private void _update_group_dic_by_playlist(Guid playlistID) {
			// Assigns every current member of the playlist to it and raises an event only for
			// players whose group actually changes. Members absent from the playlist keep their
			// entry, and an unknown playlist id changes nothing.
			Model.IPlaylist playlist = PlaylistManager.GetInstance().GetPlaylist(playlistID);
			if (playlist != null) {
				Guid groupID = playlist.ID;
					
				foreach (Guid playerID in playlist.PlayerID) {
					if (!_dicPlayerToGroup.TryGetValue(playerID, out var from)) {
						from = Guid.Empty;
					}
					_dicPlayerToGroup[playerID] = groupID;

					if (from != groupID) {
						OnPlayerGroupChange(playerID, from, groupID);
					}
				}
			}
		}

		public Guid GetGroupID(Guid playerID)
		{
			if (_dicPlayerToGroup.TryGetValue(playerID, out var groupID)) {
				return groupID;
			}

			return Guid.Empty;
		}
            
		/// <summary>
		/// Passing Guid.Empty lists the players the map knows that have no group.
		/// </summary>
		public ReadOnlyCollection<Guid> GetAssignedPlayersByID(Guid groupID)
		{
			return _dicPlayerToGroup.ToArray().Where(kvp => kvp.Value == groupID).Select(kvp => kvp.Key).ToList().AsReadOnly();
		}

		/// <summary>
		/// Lazy creates the instance on the first GetInstance call, and only once even across
		/// threads under its default thread-safety mode.
		/// </summary>
		static Lazy<PlayerGroupManager> c_Instance = new Lazy<PlayerGroupManager>(() =>
				{
					return new PlayerGroupManager();
				}
			);
	}
}
