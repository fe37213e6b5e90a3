/*
 * Two small enums: a header-or-button choice and a three-way message-box result.
 */
using System.Windows;

namespace ZennoLix.Panda.Controls
{
	public enum HeaderOrButton
	{
		Header,
		Button
	}

	public enum MessageBoxResult
	{
		Ok,
		Cancel,
		OkDontAsk
	}
}
