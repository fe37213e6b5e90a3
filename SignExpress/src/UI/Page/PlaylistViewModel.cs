/*
 * EventArgs subclasses: one holds a settable playlist, the other an error message fixed at
 * construction.
 */
using System;

namespace SignExpress.UI.Page {
    public class DropDeviceToPlaylistEventArgs : EventArgs {
        /// <summary>
        /// playlist where the device is dropped
        /// </summary>
        private Utility.Adapter.PlaylistInfo _playlist;

        /// <summary>
        /// Plain read/write access to the field, with no null check.
        /// </summary>
        public Utility.Adapter.PlaylistInfo Playlist {
            get => _playlist;
            set => _playlist = value;
        }
    }

    public class ViewModelErrorMessageEventArgs : EventArgs {
        private readonly string _message;

        public string Message => _message;

        /// <summary>
        /// Message is stored as given, null included, and can't change afterwards.
        /// </summary>
        public ViewModelErrorMessageEventArgs(string message) {
            _message = message;
        }
    }
}
