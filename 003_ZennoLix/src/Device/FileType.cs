using ZennoLix.Net;

namespace ZennoLix.Device
{
	/// <summary>
	/// Kind of entry a device path refers to; File is zero and so the default. Descendant and
	/// MediaContent are File under the names the sign library uses.
	/// </summary>
	public enum FileType
	{
		File,
		Directory,
		Descendant = File,
		MediaContent = File
	}
}
