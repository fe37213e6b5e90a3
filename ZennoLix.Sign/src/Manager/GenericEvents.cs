using System;

namespace ZennoLix.Sign.Manager
{
	/// <summary>
	/// <see cref="IPlayerPropertyEntity"/> 狀態改變事件的引數。
	/// </summary>
	public abstract class BasePlayerStatusChangeEventArgs : EventArgs 
	{
		/// <summary>
		/// 播放器 id。
		/// </summary>
		public Guid PlayerID { get; private set; }

		/// <summary>
		/// 異動模式。
		/// </summary>
		public Weblib.PlayerChangeMode Mode { get; private set; }

		/// <summary>
		/// Base for player status events: carries only the player id and the change mode;
		/// subclasses add the status snapshot.
		/// </summary>
		public BasePlayerStatusChangeEventArgs(Guid playerID, Weblib.PlayerChangeMode mode)
		{
            PlayerID = playerID;
			Mode = mode;
		}
	}

	/// <summary>
	/// <see cref="IPlayerPropertyEntity"/> 狀態改變事件的引數。
	/// </summary>
	public class LANPlayerStatusChangeEventArgs : BasePlayerStatusChangeEventArgs
	{
		/// <summary>
		/// 狀態。
		/// </summary>
		public LANPlayerStatus Status { get; private set; }

		/// <summary>
		/// Status is the LAN player's state object as handed in; this class stores the reference as
		/// given.
		/// </summary>
		public LANPlayerStatusChangeEventArgs(Guid playerID, Weblib.PlayerChangeMode mode, LANPlayerStatus status) : base(playerID, mode)
		{
			Status = status;
		}
	}

	/// <summary>
	/// <see cref="IPlayerPropertyEntity"/> 狀態改變事件的引數。
	/// </summary>
	public class PlayerStatusChangeEventArgs : BasePlayerStatusChangeEventArgs
	{
		/// <summary>
		/// 狀態。
		/// </summary>
		public PlayerStatus2 Status { get; private set; }

		/// <summary>
		/// Same shape as the LAN variant, but carries a PlayerStatus2 instead of a LANPlayerStatus.
		/// </summary>
		public PlayerStatusChangeEventArgs(Guid playerID, Weblib.PlayerChangeMode mode, PlayerStatus2 status) : base(playerID, mode)
		{
			Status = status;
		}
	}
}
