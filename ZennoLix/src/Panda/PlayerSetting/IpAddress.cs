/*
 * How a player gets its IP address; Unknown is zero, the default.
 */
using System.Windows;

namespace ZennoLix.Panda.PlayerSetting
{
	public enum IpAddress
	{
		Unknown,
		DHCP,
		Static
	}
}
