/*
 * Exposes one WPF ICommand per CommandType so views can bind to them. Every property goes through
 * _getCommand, which creates a RelayCommand the first time a type is asked for and caches it, so
 * repeated bindings to one property share a single instance. Both executing and the can-execute
 * check are forwarded to MainWindow.Instance, together with the command type and the binding's
 * parameter.
 */
using System.Collections.Generic;
using System.Windows.Input;
using SignExpress.Utility;

namespace SignExpress {
	public static class Commands {

		#region property

		public static ICommand ChangeLang {
			get { return _getCommand(CommandType.ChangeLang); }
		}
		public static ICommand Discard {
			// The public name Discard maps to the CommandType member Discrad, so both names must
			// stay in step when either is renamed.
			get { return _getCommand(CommandType.Discrad); }
		}
		public static ICommand Export {
			get { return _getCommand(CommandType.Export); }
		}
		public static ICommand GoToPage {
			get { return _getCommand(CommandType.GoToPage); }
		}
		public static ICommand GoToPrevPage {
			get { return _getCommand(CommandType.GoToPrevPage); }
		}
		public static ICommand GoToNextPage {
			get { return _getCommand(CommandType.GoToNextPage); }
		}
		public static ICommand SetConfig {
			get { return _getCommand(CommandType.SetConfig); }
		}
		public static ICommand ShowHideProgressBar {
			get { return _getCommand(CommandType.ShowHideProgressBar); }
		}
		public static ICommand RetryExport {
			get { return _getCommand(CommandType.RetryExport); }
		}
		public static ICommand ViewPlayerStatus {
			get { return _getCommand(CommandType.ViewPlayerStatus); }
		}
		public static ICommand Syncronize {
			get { return _getCommand(CommandType.Syncronize); }
		}
		public static ICommand UploadToGoogleServer {
			get { return _getCommand(CommandType.UploadToGoogleServer); }
		}
		public static ICommand CancelSyncronize {
			get { return _getCommand(CommandType.CancelSyncronize); }
		}
		public static ICommand UploadToCloudServer {
			get { return _getCommand(CommandType.UploadToCloudServer); }
		}
		public static ICommand DeletePlaylist {
			get { return _getCommand(CommandType.DeletePlaylist); }
		}
		public static ICommand DuplicatePlaylist {
			get { return _getCommand(CommandType.DuplicatePlaylist); }
		}
		public static ICommand ConfigCloudServer {
			get { return _getCommand(CommandType.ConfigCloudServer); }
		}

		#endregion

		#region private

		/// <summary>
		/// Filled lazily and keyed by command type; an entry is added once and never removed or
		/// replaced.
		/// </summary>
		private static Dictionary<CommandType, RelayCommand> _commands = new Dictionary<CommandType,RelayCommand>();
		private static RelayCommand _getCommand(CommandType type) {
			if (!_commands.ContainsKey(type)) {
				// The lambdas read MainWindow.Instance each time they run, not when the command is
				// built, so the main window only has to exist once WPF evaluates CanExecute or
				// invokes the command. Each lambda captures its own type value.
				_commands[type] = new RelayCommand(
					param => MainWindow.Instance.ExcuteCommand(type, param),
					param => MainWindow.Instance.CanExcute(type, param)
					);
			}
			// Every later call for the same type returns this cached object, which keeps command
			// identity stable for bindings.
			return _commands[type];
		}
		#endregion
	}
}
