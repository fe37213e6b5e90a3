/*
 * Backs the playlog download dialog: a date range, a save folder, a progress text and three
 * commands. Download takes the first authorized cloud server, writes playlog.zip into the chosen
 * folder, and reports progress through a Progress callback. When the task ends, the error is shown
 * or Explorer opens on the file, and IsDownloading is cleared. While IsDownloading is true, Cancel
 * stops the download; otherwise Cancel closes the window.
 */
using ZennoLix.Panda.Controls;
using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;

using SignExpress.Utility;

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace SignExpress.UI.Utility
{
    public class DownloadPlaylogDialogViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #region [ private (member) variable ]

        private DateTime _startDate;
        private DateTime _endDate;

        private string _saveDir;
        private string _progressString;
        private bool _isDownloading;

        /// <summary>
        /// Replaced on each download, so Cancel always signals the download started last.
        /// </summary>
        private CancellationTokenSource _cancelDownloading;

        #endregion

        #region [ (.ctor)         ]

        public DownloadPlaylogDialogViewModel()
        {
            CommandSelectDir = new RelayCommand(_excute_select_dir, _can_excute_select_dir);
            CommandDownload = new RelayCommand(_excute_download, _can_excute_download);
            CommandCancel = new RelayCommand(_excute_cancel, _can_excute_cancel);

            // The range starts on the first of the current month and ends today, so if today is
            // the 17th the range is the 1st through the 17th.
            DateTime countLogTime = DateTime.Now;
            StartDate = new DateTime(countLogTime.Year, countLogTime.Month, 1);
            EndDate = new DateTime(countLogTime.Year, countLogTime.Month, countLogTime.Day);
            IsDownloading = false;

            // The default folder is the user's personal documents folder.
            SaveDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        #endregion

        #region [ command method. ]

        private bool _can_excute_select_dir(object obj)
        {
            return !IsDownloading;
        }

        /// <summary>
        /// Requires an authorized cloud server, no running download, a non-empty folder and a start
        /// date no later than the end date.
        /// </summary>
        private bool _can_excute_download(object obj)
        {
            var status = ZennoLix.Weblib.CloudServerManager.GetInstance().AllCloudServerStatus.FirstOrDefault(status_ => status_.AuthorityStatus == AuthorityStatus.Authorized);
            if (status == null)
                return false;

            return
                !IsDownloading &&
                !String.IsNullOrEmpty(SaveDir) &&
                status.AuthorityStatus == AuthorityStatus.Authorized &&
                StartDate <= EndDate;
        }

        /// <summary>
        /// Always enabled, since the same command either cancels a download or closes the window.
        /// </summary>
        private bool _can_excute_cancel(object obj)
        {
            return true;
        }

        private void _excute_select_dir(object obj)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog()
            {
                ShowNewFolderButton = true,
                SelectedPath = SaveDir
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SaveDir = dlg.SelectedPath;
            }
        }

        private void _excute_download(object obj)
        {
            // The file name is fixed, so every download into the same folder targets the same zip.
            string fileName = Path.Combine(SaveDir, "playlog.zip");
            FileInfo fi = new FileInfo(fileName);
            if (fi.Exists)
            {
                // An existing file is deleted only after the user answers Yes; any other answer
                // ends the download before it starts.
                if (System.Windows.MessageBoxResult.Yes != ZennoLix.Panda.Controls.MessageBox.Show(string.Format("{0} is exist! Continue to overwrite this file?", fileName), "", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Warning))
                {
                    return;
                }
                fi.Delete();
            }

            ProgressString = string.Empty;

            // Progress created here posts each report to the context it was created on, so
            // ProgressString changes on the UI thread.
            Progress<string> progress = new Progress<string>((str) =>
            {
                ProgressString = str;
            });

            // Cancels any earlier token source before making a new one.
            if (_cancelDownloading != null)
            {
                _cancelDownloading.Cancel();
            }
            _cancelDownloading = new CancellationTokenSource();

            IsDownloading = true;

            // Uses the first server whose status is Authorized, the same choice the can-execute
            // check makes.
            var status = ZennoLix.Weblib.CloudServerManager.GetInstance().AllCloudServerStatus.FirstOrDefault(status_ => status_.AuthorityStatus == AuthorityStatus.Authorized);
            ZennoLix.Weblib.CloudServerManager.GetInstance()
                .DownloadPlaylog(status.Uuid, StartDate, EndDate, fileName, progress, _cancelDownloading.Token)
                .ContinueWith((prevTask) =>
                {
                    // The continuation runs however the task ends, including on cancel or fault.
                    // A failed download shows its error instead, reported through the same
                    // progress so that it lands after any count still queued. Otherwise Explorer
                    // opens only if the zip exists. "/select," highlights the file, and the quotes
                    // keep paths with spaces intact.
                    if (prevTask.IsFaulted)
                    {
                        ((IProgress<string>)progress).Report(prevTask.Exception.GetBaseException().Message);
                    }
                    else if (new FileInfo(fileName).Exists)
                    {
                        string arg = @"/select, " + @"""" + fileName + @"""";
                        Process.Start(@"explorer.exe", arg);
                    }
                    IsDownloading = false; //end
                });
        }

        /// <summary>
        /// While a download runs this only cancels its token, and the continuation clears
        /// IsDownloading. Otherwise the window passed as the parameter closes with DialogResult
        /// false.
        /// </summary>
        private void _excute_cancel(object obj)
        {
            if (IsDownloading)
            {
                // cancel download process.
                _cancelDownloading.Cancel();
            }
            else
            {
                Window wnd = obj as Window;
                if (wnd != null)
                {
                    wnd.DialogResult = false;
                    wnd.Close();
                }
            }
        }

        #endregion

        #region [ public section  ]

        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    OnPropertyChanged("StartDate");
                }
            }
        }
        public DateTime EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                if (_endDate != value)
                {
                    _endDate = value;
                    OnPropertyChanged("EndDate");
                }
            }
        }
        public string SaveDir
        {
            get
            {
                return _saveDir;
            }
            set
            {
                if (_saveDir != value)
                {
                    _saveDir = value;
                    OnPropertyChanged("SaveDir");
                }
            }
        }
        /// <summary>
        /// The setter is private, so only the download flow changes it; the commands' can-execute
        /// checks read it.
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return _isDownloading;
            }
            private set
            {
                if (_isDownloading != value)
                {
                    _isDownloading = value;
                    OnPropertyChanged("IsDownloading");
                }
            }
        }

        public ICommand CommandSelectDir
        {
            get;
            private set;
        }
        public ICommand CommandDownload
        {
            get;
            private set;
        }
        public ICommand CommandCancel
        {
            get;
            private set;
        }
        public string ProgressString
        {
            get
            {
                return _progressString;
            }
            set
            {
                if (_progressString != value)
                {
                    _progressString = value;
                    OnPropertyChanged("ProgressString");
                }
            }
        }



        #endregion
    }


}
