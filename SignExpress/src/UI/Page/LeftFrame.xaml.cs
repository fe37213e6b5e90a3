/*
 * Event data carrying one playlist change mode, fixed by the constructor and read-only to
 * handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ZennoLix.Sign.Manager;

namespace SignExpress.UI.Page
{
	public class MainPagePlaylistChangeEventArgs : EventArgs
	{
		/// <summary>
		/// Only the constructor sets this value.
		/// </summary>
		public PlaylistChangedMode ChangeMode { get; private set; }

		public MainPagePlaylistChangeEventArgs(PlaylistChangedMode changeMode)
		{
			ChangeMode = changeMode;
		}
	}
}
