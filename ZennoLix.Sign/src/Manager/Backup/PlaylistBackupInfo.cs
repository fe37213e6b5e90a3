/*
 * Wraps one playlist as a bindable row for a backup list, exposing its name, modify time,
 * thumbnail and backup state through property-change notices. The constructor subscribes to the
 * playlist's backup progress event, and the handler copies each update into ProgressMessage,
 * BackupStatus and either BackupPath or ErrorMessage. BackupAsync resets that state and runs the
 * playlist's own backup on a pool thread, so the InProgress change is raised off the calling
 * thread. Dispose detaches the handler and drops the playlist reference.
 */
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Utility.ValueConverter;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ZennoLix.Sign.Manager.Backup
{
    public class PlaylistBackupInfo : INotifyPropertyChanged, IDynamicImage, IDisposable
    {
        private string _saveFileName;
        private string _backupPath;
        private string _progressMsg;
        private string _errorMsg;
        private BackupStatus _backupStatus;
        private IPlaylist _playlist;
        private bool _isSelect;
        private bool _isValid = true;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        public event EventHandler PlaylistItemSelected;
        private void OnPlaylistItemSelected()
        {
            if (PlaylistItemSelected != null)
                PlaylistItemSelected(this, new EventArgs());
        }

        /// <summary>
        /// Validity starts false when the playlist has no name, since that name becomes the default
        /// save file name; the subscription made here lasts until Dispose removes it.
        /// </summary>
        public PlaylistBackupInfo(IPlaylist p)
        {
            _playlist = p;
            _isSelect = false;
            _backupStatus = BackupStatus.None;
            _progressMsg = String.Empty;
            _backupPath = String.Empty;
            _saveFileName = p.Name;
            _isValid = !String.IsNullOrEmpty(_saveFileName);

            _playlist.BackupProgressUpdated += _playlist_BackupProgressUpdated;
        }

        /// <summary>
        /// The event's Message means different things by status: on Success it is stored as the
        /// backup path, on Fail as the error, and in every case it also becomes the progress text.
        /// Status is set before the branch, so the branch reads the new value.
        /// </summary>
        private void _playlist_BackupProgressUpdated(object sender, PlaylistBackupEventArgs args)
        {
            ProgressMessage = args.Message;
            BackupStatus = args.BackupStatus;
            if (this.BackupStatus == BackupStatus.Success)
            {
                this.BackupPath = args.Message;
            }
            else if (this.BackupStatus == BackupStatus.Fail)
            {
                this.ErrorMessage = args.Message;
            }
        }

        ~PlaylistBackupInfo()
        {
            _playlist = null;
            return;
        }

        public IDynamicImage ThumbnailProvider
        {
            get { return this; }
        }

        /// <summary>
        /// Local file URIs are loaded directly; anything else is looked up in the resource pool's
        /// cloud cache, and null is returned when no cached file exists.
        /// </summary>
        public Image Thumbnail
        {
            get
            {
                var path = _playlist.ThumbnailPath;
                if (path.IsFile)
                    return Image.FromFile(path.LocalPath);

                var file = ResourcePool.GetInstance().GetCloudServerUrlCacheFile(path);
                if (file != null)
                    return Image.FromFile(file.LocalFilePath);

                return null;
            }
        }

        /// <summary>
        /// The bitmap is disposed once converted. Wider-than-tall thumbnails pass 160 to the
        /// conversion and the rest pass 80, so a 200x100 image gets 160 and a 100x100 one gets 80;
        /// a null or non-Bitmap thumbnail yields null.
        /// </summary>
        public BitmapSource CreateImage(int width)
        {
            using (Bitmap b = Thumbnail as Bitmap)
            {
                if (b == null)
                    return null;

                if (b.Width > b.Height)
                    return CommonAPIs.BitmapToBitmapSource(b, 160);
                else
                    return CommonAPIs.BitmapToBitmapSource(b, 80);
            }
        }

        public String DisplayName
        {
            get
            {
                // An empty or null playlist name falls back to the localized empty-name header
                // text.
                return !String.IsNullOrEmpty(_playlist.Name) ? _playlist.Name : Localization.LangManager.GetInstance().Text("Header.EmptyPlaylistName", true);
            }
        }

        public DateTime UpdatedTime
        {
            get
            {
                // The time is kept in UTC and shown in local time; MinValue is returned once the
                // playlist reference is cleared, as after Dispose.
                return _playlist == null ? DateTime.MinValue : (_playlist.ModifyTimeUtc.ToLocalTime());
            }
        }

        public bool IsSelect
        {
            get { return _isSelect; }
            set
            {
                // Both the property notice and PlaylistItemSelected fire only on a real change, in
                // that order, so setting the same value twice raises nothing.
                if (_isSelect != value)
                {
                    _isSelect = value;
                    OnPropertyChanged("IsSelect");
                    OnPlaylistItemSelected();
                }
            }
        }

        public bool IsValid
        {
            get
            {
                return _isValid;
            }
            set
            {
                if (_isValid != value)
                {
                    _isValid = value;
                    OnPropertyChanged("IsValid");
                }
            }
        }

        public BackupStatus BackupStatus
        {
            get
            {
                return _backupStatus;
            }
            set
            {
                if (_backupStatus != value)
                {
                    _backupStatus = value;
                    OnPropertyChanged("BackupStatus");
                }
            }
        }

        public String ProgressMessage
        {
            get
            {
                return _progressMsg;
            }
            set
            {
                if (_progressMsg != value)
                {
                    _progressMsg = value;
                    OnPropertyChanged("ProgressMessage");
                }
            }
        }

        public String ErrorMessage
        {
            get
            {
                return _errorMsg;
            }
            set
            {
                if (_errorMsg != value)
                {
                    _errorMsg = value;
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        public String SaveFileName
        {
            get
            {
                return _saveFileName;
            }
            set
            {
                if (_saveFileName != value)
                {
                    _saveFileName = value;
                    OnPropertyChanged("SaveFileName");
                }
            }
        }

        public String BackupPath
        {
            get
            {
                return _backupPath;
            }
            set
            {
                if (_backupPath != value)
                {
                    _backupPath = value;
                    OnPropertyChanged("BackupPath");
                }
            }
        }

        public Task<bool> BackupAsync(String backupDestinationFolder)
        {
            // Clearing to None first means the later InProgress change always raises a notice,
            // even when an earlier run left the row at InProgress.
            ErrorMessage = null;
            ProgressMessage = null;
            BackupStatus = BackupStatus.None;

            // the task will run on the thread pool of mactch the number of core 
            return Task.Factory.StartNew<bool>(() =>
            {
                this.BackupStatus = BackupStatus.InProgress;
                // Waits one or two whole seconds before starting, since Next(1, 3) returns 1 or 2;
                // the Guid hash seeds each Random separately.
                Thread.Sleep(new System.Random(Guid.NewGuid().GetHashCode()).Next(1, 3) * 1000);
                // A missing root directory short-circuits to false without calling Backup;
                // otherwise the result is whatever Backup returns.
                return Directory.Exists(_playlist.RootDirectory) && _playlist.Backup(_saveFileName, backupDestinationFolder);
            });
        }

        public void Dispose()
        {
            // Unhooking the event stops the playlist from calling back into this row once it is
            // discarded.
            _playlist.BackupProgressUpdated -= _playlist_BackupProgressUpdated;
            _playlist = null;
        }
    }
}
