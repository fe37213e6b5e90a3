/*
 * Kind of device entry: File, the zero default, or Directory.
 */
using ZennoLix.Net;

namespace ZennoLix.Device
{
	public enum FileType
	{
		File,
		Directory
	}
}
