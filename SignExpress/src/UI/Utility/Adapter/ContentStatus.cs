/*
 * Tracks the export state of one content item, identified by a Guid, and turns it into bindable
 * flags, text and commands. The state is read from the content synchronizer on construction and
 * again on every StatusChanged event whose SourceID matches; each successful read raises
 * PropertyChanged for all dependent property names. A culture change raises only Status, so the
 * localized text is rebuilt. The constructor subscribes to two shared manager events and Dispose
 * removes them, so every instance needs Dispose to stop receiving those events.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ZennoLix.Sign.Synchronizer;
using System.Windows;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility.Adapter
{
    public class ContentStatus : System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name when a handler is attached.
        /// </summary>
        void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Content status
        /// </summary>
        ProcessingState _state;

        System.Guid _id = System.Guid.Empty;

        public ContentStatus(System.Guid id)
        {
            // Assigning through the property reads the initial state before the event handlers are
            // attached.
            ContentID = id;
            ManagerService.ContentSynchronizer.StatusChanged += ContentSynchronizer_StatusChanged;
            ManagerService.LangManager.CultureChanged += LangManager_CultureChanged;
        }

        public void Dispose()
        {
            // Detaches the handlers added in the constructor; _state keeps the last value read, so
            // getters still answer from it.
            ManagerService.ContentSynchronizer.StatusChanged -= ContentSynchronizer_StatusChanged;
            ManagerService.LangManager.CultureChanged -= LangManager_CultureChanged;
        }

        void ContentSynchronizer_StatusChanged(object sender, SynchronizerStatusChangedEventArgs e)
        {
            // The synchronizer broadcasts for all items, and events for other ids are ignored.
            if (e.SourceID == ContentID)
            {
                _update_state();
            }
        }

        void LangManager_CultureChanged(object sender, EventArgs e)
        {
            // Status is the only property built from localized text, so it is the only one raised
            // again.
            OnPropertyChanged("Status");
        }

        /// <summary>
        /// Content id. A NULL id indicates that view should be in collapse mode.
        /// </summary>
        public System.Guid ContentID
        {
            get { return _id; }
            private set
            {
                // The setter is private, so the id is fixed at construction; _state is refreshed
                // for the new id before ContentID is announced.
                _id = value;
                _update_state();
                OnPropertyChanged("ContentID");
            }
        }

        /// <summary>
        /// Show export status or not
        /// </summary>
        public bool IsShowExportStatus
        {
            get
            {
                // An empty ContentID hides the status even when a state was loaded for it.
                if (_state == null || ContentID == System.Guid.Empty)
                    return false;
                return (_state.Status != ProcessingStatus.Unknown);
            }
        }

        /// <summary>
        /// Is idled or not.
        /// </summary>
        public bool IsProcessing
        {
            get
            {
                if (_state != null)
                {
                    // Idle statuses are normal, export_success, export_fail, cancel and Unknown;
                    // any other status, such as pending, playlist_translate, playlist_upload,
                    // export_processing or canceling, counts as processing.
                    switch (_state.Status)
                    {
                        case ProcessingStatus.normal:
                        case ProcessingStatus.export_success:
                        case ProcessingStatus.export_fail:
                        case ProcessingStatus.cancel:
                        case ProcessingStatus.Unknown:
                            return false;
                        default:
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Show cancheled button
        /// </summary>
        public bool IsShowCancelButton
        {
            get
            {
                if (_state != null)
                {
                    // This differs from IsProcessing only for canceling: the button hides as soon
                    // as canceling starts, while IsProcessing stays true.
                    switch (_state.Status)
                    {
                        case ProcessingStatus.normal:
                        case ProcessingStatus.export_success:
                        case ProcessingStatus.export_fail:
                        case ProcessingStatus.cancel:
                        case ProcessingStatus.canceling:
                        case ProcessingStatus.Unknown:
                            return false;
                        default:
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Show player status button
        /// </summary>
        public bool IsShowPlayerButton
        {
            get
            {
                if (_state != null)
                {
                    // Both conditions must hold: mode Player or SERVER, and status
                    // export_processing, playlist_upload or export_fail; a Player-mode item in
                    // pending therefore shows no button.
                    return (_state.Mode == ExportMode.Player || _state.Mode == ExportMode.SERVER)
                        && (_state.Status == ProcessingStatus.export_processing
                            || _state.Status == ProcessingStatus.playlist_upload
                            || _state.Status == ProcessingStatus.export_fail);
                }
                return false;
            }
        }

        /// <summary>
        /// Show retry export button
        /// </summary>
        public bool IsShowRetryExport
        {
            get
            {
                if (_state != null)
                {

                    // Retry needs a failed or cancelled export, at least one assigned player and
                    // Player or SERVER mode; Players is queried only after the status check
                    // passes.
                    if (_state.Status == ProcessingStatus.export_fail || _state.Status == ProcessingStatus.cancel)
                    {
                        if (Players.Count() > 0)
                        {
                            if (_state.Mode == ExportMode.Player || _state.Mode == ExportMode.SERVER)
                            {
                                return true;
                            }
                        }
                    }

                }
                return false;
            }
        }

        /// <summary>
        /// Show text
        /// </summary>
        public string Status
        {
            get
            {
                if (_state == null)
                    return string.Empty;

                // cancel, export_fail and normal fill the localized template with the process
                // time; export_success adds the last-exported line after a CRLF; statuses without
                // a case, such as Unknown, give the literal "Unknown".
                switch (_state.Status)
                {
                    case ProcessingStatus.cancel:
                        return string.Format(ManagerService.LangManager.Text("Text.Playlist.Export.Status.Cancel"), _convert_time_to_string(_state.ProcessTime));
                    case ProcessingStatus.canceling:
                        return ManagerService.LangManager.Text("Header.Player.JobState.Cancelling");
                    case ProcessingStatus.pending:
                        return ManagerService.LangManager.Text("Header.Player.JobState.Pending");
                    case ProcessingStatus.playlist_translate:
                        return ManagerService.LangManager.Text("Text.Playlist.Export.Status.Processing");
                    case ProcessingStatus.playlist_upload:
                        return "Uploading to Google drive";
                    case ProcessingStatus.export_processing:
                        return ManagerService.LangManager.Text("Text.Playlist.Export.Status.Exporting");
                    case ProcessingStatus.export_success:
                        return ManagerService.LangManager.Text("Text.Playlist.Export.Status.Export.Success") + "\r\n" + string.Format(ManagerService.LangManager.Text("Text.Playlist.LastExportedTime"), _convert_time_to_string(_state.ProcessTime));
                    case ProcessingStatus.export_fail:
                        return string.Format(ManagerService.LangManager.Text("Text.Playlist.Export.Status.Export.Fail"), _convert_time_to_string(_state.ProcessTime));
                    case ProcessingStatus.normal:
                        return string.Format(ManagerService.LangManager.Text("Text.Playlist.LastExportedTime"), _convert_time_to_string(_state.ProcessTime));
                    default:
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// Show progress UI control
        /// </summary>
        public bool ShowProgress
        {
            get
            {
                // Description is null after a successful export, so progress is hidden then even
                // while the service is enabled and connected.
                return ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled &&
                       ManagerService.GoogleServiceManager.ServiceStatus.IsConnect &&
                       !string.IsNullOrEmpty(Description);
            }
        }
        /// <summary>
        /// Progress value used for progress bar.
        /// </summary>
        public string Progress
        {
            get
            {
                // Gives "0/0" when no state is loaded; otherwise the state's Progress string is
                // passed through unchanged.
                return _state != null ? _state.Progress : "0/0";
            }
        }

        /// <summary>
        /// Progress description
        /// </summary>
        public string Description
        {
            get
            {
                // Returns null after a successful export, and this also turns ShowProgress off.
                if (_state == null || _state.Status == ProcessingStatus.export_success)
                    return null;

                return _state.Description;
            }
        }

        /// <summary>
        /// Error message
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return _state != null ? _state.ErrorMessage : null;
            }
        }

        public System.Windows.Input.ICommand ViewPlayerStatusCommand
        {
            get
            {
                return Commands.ViewPlayerStatus;
            }
        }

        public System.Windows.Input.ICommand CancelSyncronizeCommand
        {
            get
            {
                return Commands.CancelSyncronize;
            }
        }
        public System.Windows.Input.ICommand RetryExportCommand
        {
            get
            {
                return Commands.RetryExport;
            }
        }

        public IEnumerable<Guid> Players
        {
            get
            {
                // Asked from the player group manager on every read and not cached;
                // IsShowRetryExport counts this list.
                return ManagerService.PlayerGroupManager.GetAssignedPlayersByID(ContentID);
            }
        }

        void _update_state()
        {
            ProcessingState state;
            // When GetContentState returns false, _state keeps its previous value and no
            // notifications are raised.
            if (ManagerService.ContentSynchronizer.GetContentState(_id, out state))
            {
                this._state = state;
                OnPropertyChanged("IsShowExportStatus");
                OnPropertyChanged("IsShowPlayerButton");
                OnPropertyChanged("ShowProgress");
                OnPropertyChanged("Description");
                OnPropertyChanged("Progress");
                OnPropertyChanged("ErrorMessage");
                OnPropertyChanged("IsShowRetryExport");
                OnPropertyChanged("Status");
                OnPropertyChanged("IsProcessing");
                OnPropertyChanged("IsShowCancelButton");
                OnPropertyChanged("IsAllowDrag");
                OnPropertyChanged("Players");
            }
        }

        static string _convert_time_to_string(DateTime datetime)
        {
            // "G" formats with the current culture's short date and long time pattern.
            return datetime.ToString("G");
        }
    }
}
