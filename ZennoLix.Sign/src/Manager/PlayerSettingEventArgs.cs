/*
 * Carries a player's id, nickname, firmware version and property entity to the handlers of a
 * settings event, with all values fixed at construction.
 */
using System;

namespace ZennoLix.Sign.Manager
{
	public class PlayerSettingEventArgs : EventArgs
	{
		public Guid PlayerID { get; private set; }
		public string FirmwareVersion { get; private set; }
		public string NickName { get; private set; }
		public Player.IPlayerProperties PlayerProperty { get; private set; }

		/// <summary>
		/// nickName comes before firmwareVersion in the parameter list, which is the reverse of the
		/// property order.
		/// </summary>
		public PlayerSettingEventArgs(Guid playerID, string nickName, string firmwareVersion, Player.IPlayerProperties property)
		{
			PlayerID = playerID;
			FirmwareVersion = firmwareVersion;
			NickName = nickName;
            PlayerProperty = property;
		}
	}
}
