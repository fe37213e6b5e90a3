/*
 * Holds the observable state of one playlist load: the source path, the target folder, a status
 * reusing BackupStatus and an error message, each raising a property-change notice when it
 * actually changes, except SrcPath, which raises none.
 */
using System;
using ZennoLix.Sign.Model;
using System.ComponentModel;

namespace ZennoLix.Sign.Manager.Backup
{
    public class PlaylistLoadInfo : INotifyPropertyChanged
    {
        private string _targetPath;
        private string _errorMsg;
        private BackupStatus _loadStatus;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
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

        public BackupStatus LoadStatus
        {
            get
            {
                return _loadStatus;
            }
            set
            {
                if (_loadStatus != value)
                {
                    _loadStatus = value;
                    OnPropertyChanged("LoadStatus");
                }
            }
        }

        /// <summary>
        /// The notice uses the name TargetFolder, which bindings must match, although the field is
        /// named _targetPath.
        /// </summary>
        public String TargetFolder
        {
            get
            {
                return _targetPath;
            }
            set
            {
                if (_targetPath != value)
                {
                    _targetPath = value;
                    OnPropertyChanged("TargetFolder");
                }
            }
        }

        public String SrcPath { get; set; }

        /// <summary>
        /// The empty strings go through the setters, but no handler can be attached yet, so no
        /// notice reaches anyone; the status is written to the field directly.
        /// </summary>
        public PlaylistLoadInfo(string srcPath)
        {
            ErrorMessage = String.Empty;
            TargetFolder = String.Empty;
            SrcPath = srcPath;
            _loadStatus = BackupStatus.None;
        }
    }
}
