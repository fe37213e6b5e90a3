/*
 * A WPF dialog that lists a set of playlists, lets the user pick which ones to back up as ".pls"
 * files in a chosen folder, and shows the status of each one. When the window loads, a
 * BackgroundWorker wraps each source playlist in a PlaylistBackupInfo, newest first, and adds it
 * to the bound Playlists collection one by one with progress updates. The Backup button checks the
 * selected names, asks before replacing existing files, then runs PlaylistBackupInfo.BackupAsync
 * for each pending item on a worker task. Per-item Retry, Overwrite and Skip buttons in the list
 * act on one item at a time. The dialog is its own DataContext, so the properties here raise
 * PropertyChanged for the XAML bindings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZennoLix.Sign.Model;
using Forms = System.Windows.Forms;
using ZennoLix.Sign.Manager.Backup;
using ZennoLix.Sign.Utility;
using ZennoLix.Weblib;
using System.Threading;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Interaction logic for MultiPlaylistBackupDialog.xaml
    /// </summary>
    public partial class MultiPlaylistBackupDialog : Window, INotifyPropertyChanged, IDisposable
    {
        #region Definition
        string _warningMsg = string.Empty;
        string _backupFolder = string.Empty;
        /// <summary>
        /// Fills the list off the UI thread; its ProgressChanged events come back on the thread
        /// that called RunWorkerAsync, which is the UI thread because Window_Loaded starts it.
        /// </summary>
        BackgroundWorker _bkWorker = new BackgroundWorker();
        ObservableCollection<PlaylistBackupInfo> _playlistInfos = new ObservableCollection<PlaylistBackupInfo>();
        int _loadingProgress;
        /// <summary>
        /// Source playlists passed in by the caller; they are read when the window loads, not in
        /// the constructor.
        /// </summary>
        IPlaylist[] _currentPlaylistSrcs;
        #endregion

        #region Constructor
        public MultiPlaylistBackupDialog(IPlaylist[] currentPlaylists, string lastSaveFolder = null)
        {
            this.InitializeComponent();

            // With no previous folder, the user's Personal (Documents) folder is used. This
            // assignment goes straight to the field, so unlike the BackupFolder setter it neither
            // checks that the folder exists nor writes the settings.
            _backupFolder = (string.IsNullOrEmpty(lastSaveFolder) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : lastSaveFolder);

            _currentPlaylistSrcs = currentPlaylists;

            // Progress reporting must be on before RunWorkerAsync, because DoWork delivers each
            // new item through ReportProgress.
            _bkWorker.WorkerReportsProgress = true;
            _bkWorker.DoWork += _bkWorker_DoWork;
            _bkWorker.ProgressChanged += _bkWorker_ProgressChanged;

            // Bindings in the XAML resolve against the properties of this window.
            this.DataContext = this;
        }
        #endregion


        #region Property
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        public ObservableCollection<PlaylistBackupInfo> Playlists { get { return _playlistInfos; } }
        /// <summary>
        /// The setter ignores a value equal to the current one or naming a folder that does not
        /// exist, so a bad path leaves the old folder and the stored setting as they were.
        /// </summary>
        public string BackupFolder
        {
            get
            {
                return _backupFolder;
            }
            set
            {
                if ((_backupFolder != value) && Directory.Exists(value))
                {
                    _backupFolder = value;

                    // Save back to ManagerService.Settings
                    ManagerService.Settings.LastBackupLocation = value;

                    OnPropertyChanged("BackupFolder");
                }
            }
        }

        /// <summary>
        /// Counted fresh on each read; the XAML only re-reads it when info_PlaylistItemSelected
        /// raises a change for it.
        /// </summary>
        public int SelectCount
        {
            get
            {
                return _playlistInfos.Where(i => i.IsSelect).Count();
            }
        }
        /// <summary>
        /// True until the last item has been reported at 100 percent; LoadingProgress raises a
        /// change for this property as well as its own.
        /// </summary>
        public bool IsLoading { get { return _loadingProgress < 100; } }
        public int LoadingProgress
        {
            get
            {
                return _loadingProgress;
            }
            set
            {
                if (_loadingProgress != value)
                {
                    _loadingProgress = value;
                    OnPropertyChanged("LoadingProgress");
                    OnPropertyChanged("IsLoading");
                }
            }
        }
        public string WarningMessage
        {
            get
            {
                return _warningMsg;
            }
            set
            {
                if (_warningMsg != value)
                {
                    _warningMsg = value;
                    OnPropertyChanged("WarningMessage");
                }
            }
        }
        /// <summary>
        /// Counts as logged in only when the care service has an account status whose LoginStatus
        /// is Login; a null status means not logged in.
        /// </summary>
        public bool IsCloudLogin
        {
            get
            {
                AccountStatus status = ManagerService.ZennoLixCareAuthenticationService.AccountLoginStatus;
                if (status == null)
                {
                    return false;
                }

                return status.LoginStatus == LoginStatus.Login;
            }
        }
        #endregion

        #region Playlist Backup Helper
        /// <summary>
        /// Runs on the UI thread, so adding to the bound ObservableCollection is done here rather
        /// than in DoWork.
        /// </summary>
        void _bkWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _playlistInfos.Add(e.UserState as PlaylistBackupInfo);
            LoadingProgress = e.ProgressPercentage;
        }
        /// <summary>
        /// Wraps the playlists newest first by ModifyTimeUtc and passes each wrapper to
        /// ProgressChanged with its percentage. With 4 playlists the percentages are 25, 50, 75 and
        /// 100, the last one ending IsLoading. The 300 ms pause between items sets the pace at
        /// which rows appear.
        /// </summary>
        void _bkWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // with backgroundworker to avoid UI freezing
            LoadingProgress = 0;
            BackgroundWorker worker = sender as BackgroundWorker;
            var orderedSrc = _currentPlaylistSrcs.OrderByDescending(a => a.ModifyTimeUtc);
            int indx = 1;
            foreach (var playlist in orderedSrc)
            {
                PlaylistBackupInfo info = new PlaylistBackupInfo(playlist);
                // Hooked so that any change in an item's selection refreshes SelectCount.
                info.PlaylistItemSelected += info_PlaylistItemSelected;
                // Use thread sleep to make playlist loading easy to watch
                worker.ReportProgress((100 * indx) / orderedSrc.Count(), info);
                indx++;
                Thread.Sleep(300);
            }
        }
        void info_PlaylistItemSelected(object sender, EventArgs e)
        {
            OnPropertyChanged("SelectCount");
        }
        /// <summary>
        /// Detaches and disposes every wrapper, then empties the list and sets it to null, so
        /// Playlists returns null after this call. The worker handlers are removed and a full
        /// garbage collection is forced.
        /// </summary>
        public void Dispose()
        {
            foreach (PlaylistBackupInfo info in _playlistInfos)
            {
                info.PlaylistItemSelected -= info_PlaylistItemSelected;
                info.Dispose();
            }

            _playlistInfos.Clear();
            _playlistInfos = null;

            _bkWorker.DoWork -= _bkWorker_DoWork;
            _bkWorker.ProgressChanged -= _bkWorker_ProgressChanged;

            GC.Collect();
        }

        /// <summary>
        /// Turns off Backup and Cancel while items are saved, runs the saves on a pool thread, and
        /// turns them on again in a continuation on the UI thread's context. The continuation runs
        /// whether the saves succeed or fail.
        /// </summary>
        private void _backup(IEnumerable<PlaylistBackupInfo> playlistsToBackup)
        {
            btnBackup.IsEnabled = false;
            btnCancel.IsEnabled = false;
            Task.Factory
            .StartNew(() =>
            {
                List<Task> bkTasks = new List<Task>();
                // Items already marked Success or Skip are left out, so pressing Backup again only
                // saves the ones still pending or failed.
                foreach (PlaylistBackupInfo info in playlistsToBackup.Where(i => i.BackupStatus != BackupStatus.Success && i.BackupStatus != BackupStatus.Skip))
                {
                    bkTasks.Add(info.BackupAsync(this.BackupFolder));

                    // keep at most 2 backups running at the same time
                    if ((bkTasks.Count() % 2) == 0)
                    {
                        // Each time the list reaches an even count it waits for any task to finish
                        // and removes that one. With tasks A and B running, it waits for one of
                        // them before C is added, so no more than two run at once.
                        int idx = Task.WaitAny(bkTasks.ToArray());
                        bkTasks.RemoveAt(idx);
                    }
                }

                // Waits for the tasks still in the list before the continuation turns the buttons
                // back on.
                Task.WaitAll(bkTasks.ToArray());
            })
            .ContinueWith((Task prevTask) =>
            {
                btnBackup.IsEnabled = true;
                btnCancel.IsEnabled = true;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        #endregion

        #region UI Event Handling
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Placement uses ActualWidth and ActualHeight, which are known only once the window
            // has loaded.
            this.Left = UIHelper.DecideDlgLeft(this.ActualWidth);
            this.Top = UIHelper.DecideDlgTop(this.ActualHeight);

            // Loading starts only when there is at least one source playlist.
            if (_currentPlaylistSrcs.Count() > 0)
            {
                _bkWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Only Top is recomputed, so the dialog keeps its place across the screen as its height
        /// changes.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.Top = UIHelper.DecideDlgTop(this.ActualHeight);
        }

        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btnSelectBackupFolder_Click(object sender, RoutedEventArgs e)
        {
            Forms.FolderBrowserDialog dlg = new Forms.FolderBrowserDialog();
            if (Forms.DialogResult.OK == dlg.ShowDialog())
            {
                this.BackupFolder = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// Checks the selected items in stages and stops at the first stage that finds a problem:
        /// empty or invalid names, then duplicate names, then a read error while checking for
        /// existing files. It asks before overwriting files and finally hands the items to _backup.
        /// </summary>
        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            // A deferred query: each foreach below runs it again against the current IsSelect
            // values.
            IEnumerable<PlaylistBackupInfo> playlistsToBackup = this.Playlists.Where(i => i.IsSelect);

            #region Check the project validation
            // Clears the results of any earlier attempt so the checks below start over for every
            // selected item.
            WarningMessage = null;
            foreach (PlaylistBackupInfo info in playlistsToBackup)
            {
                info.IsValid = true;
                info.BackupStatus = BackupStatus.None;
                info.ErrorMessage = null;
            }


            // 1. All projects should have save file name
            bool nameEmpty = false;
            foreach (PlaylistBackupInfo info in playlistsToBackup)
            {
                if (string.IsNullOrEmpty(info.SaveFileName))
                {
                    info.BackupStatus = BackupStatus.Fail;
                    info.ErrorMessage = ManagerService.LangManager.Text("Text.Global.Warning.FileNameNoEmpty", true);
                    info.IsValid = false;
                    nameEmpty = true;
                }
                else
                {
                    // name has invalid character
                    List<char> invalidChars = new List<char>();
                    char[] invalidFilenameChars = Path.GetInvalidFileNameChars();
                    foreach (char c in info.SaveFileName.ToCharArray())
                    {
                        if (invalidFilenameChars.Contains(c))
                        {
                            invalidChars.Add(c);
                        }
                    }
                    if (invalidChars.Count > 0)
                    {
                        nameEmpty = true;
                        info.BackupStatus = BackupStatus.Fail;
                        // For example, a name of "a/b" gives the message ending in "/".
                        info.ErrorMessage = @"File name has invalid character(s): " + string.Join("", invalidChars.ToArray());
                        info.IsValid = false;
                    }
                }

            }
            if (nameEmpty) return;


            // 2. Playlists to save shouldn't be duplicate
            Dictionary<string, int> saveInfos = new Dictionary<string, int>();
            bool dupTemplate = false;
            foreach (PlaylistBackupInfo info in playlistsToBackup)
            {
                string name = info.SaveFileName.ToLowerInvariant();
                if (saveInfos.ContainsKey(name))
                {
                    saveInfos[name]++;
                }
                else
                {
                    saveInfos.Add(name, 1);
                }
            }
            foreach (KeyValuePair<string, int> pair in saveInfos)
            {
                if (pair.Value > 1)
                {
                    dupTemplate = true;
                    foreach (PlaylistBackupInfo info in playlistsToBackup.Where(i => i.SaveFileName.Equals(pair.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        info.BackupStatus = BackupStatus.Fail;
                        info.ErrorMessage = ManagerService.LangManager.Text("Text.Playlist.SaveNameNoDuplicate", true);
                        info.IsValid = false;
                    }
                }
            }
            if (dupTemplate)
            {
                WarningMessage = ManagerService.LangManager.Text("Text.Playlist.SaveNameNoDuplicate", true);
                return;
            }

            #endregion

            bool replace = false;
            foreach (PlaylistBackupInfo info in playlistsToBackup)
            {
                // However, project name might be duplicate with other projects saved in previous sessions
                try
                {
                    if (File.Exists(Path.Combine(BackupFolder, info.SaveFileName + ".pls")))
                    {
                        replace = true;
                    }
                }
                catch (Exception ex)
                {
                    info.BackupStatus = BackupStatus.Fail;
                    info.ErrorMessage = ex.Message;
                    info.IsValid = false;
                    return;
                }
            }

            // Overwrite duplicate playlist files, request user decision before backup
            if (replace)
            {
                WarningDialog dlg = new WarningDialog(
                         ManagerService.LangManager.Text("Text.Global.Warning.ReplaceDuplicateFile", true),
                         ManagerService.LangManager.Text("Text.Global.Continue", true), null, true);
                dlg.Owner = this;
                // Closing or declining the warning (ShowDialog returns false) cancels the whole
                // backup.
                if (dlg.ShowDialog() == false)
                {
                    return;
                }
            }

            
            // fire
            this._backup(playlistsToBackup);
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog when it was opened with ShowDialog.
            this.DialogResult = true;
        }
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (PlaylistBackupInfo info in this.Playlists)
            {
                info.IsSelect = true;
            }
        }

        private void btnCancelAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (PlaylistBackupInfo info in this.Playlists)
            {
                info.IsSelect = false;
            }
        }
        #endregion

        #region SaveStatus_PlaylistItems
        /// <summary>
        /// Retries one row. It checks only that the name is not empty, asks before replacing an
        /// existing file, then backs up that item alone with the main buttons turned off until it
        /// ends.
        /// </summary>
        private void btnRetryBackup_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button sits in a row template; the row's ListBoxItem holds the
            // PlaylistBackupInfo as its DataContext.
            ListBoxItem listItem = (sender as Button).FindVisualParent<ListBoxItem>();
            if (listItem != null)
            {
                PlaylistBackupInfo info = listItem.DataContext as PlaylistBackupInfo;
                if (info != null)
                {
                    if (string.IsNullOrEmpty(info.SaveFileName))
                    {
                        info.BackupStatus = BackupStatus.Fail;
                        info.ErrorMessage = ManagerService.LangManager.Text("Text.Global.Warning.FileNameNoEmpty", true);
                        return;
                    }

                    // if file already exist, ask whether it should be overwite
                    if (File.Exists(Path.Combine(BackupFolder, info.SaveFileName + ".pls")))
                    {
                        WarningDialog dlg = new WarningDialog(
                         ManagerService.LangManager.Text("Text.Global.Warning.ReplaceDuplicateFile", true),
                         ManagerService.LangManager.Text("Text.Global.Continue", true), null, true);
                        dlg.Owner = this;
                        if (dlg.ShowDialog() == false)
                        {
                            return;
                        }
                    }

                    btnBackup.IsEnabled = false;
                    btnCancel.IsEnabled = false;
                    info
                    .BackupAsync(this.BackupFolder)
                    .ContinueWith((Task<bool> prevTask) =>
                    {
                        btnBackup.IsEnabled = true;
                        btnCancel.IsEnabled = true;
                        return;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }
        /// <summary>
        /// Works in two clicks when the file exists. The first click on an item not yet in
        /// Overwrite state marks it Overwrite with a message and returns. The next click skips the
        /// existence check and saves over the file.
        /// </summary>
        private void btnOverwrite_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem listItem = (sender as Button).FindVisualParent<ListBoxItem>();
            if (listItem != null)
            {
                PlaylistBackupInfo info = listItem.DataContext as PlaylistBackupInfo;
                if (info != null)
                {
                    if (string.IsNullOrEmpty(info.SaveFileName))
                    {
                        info.BackupStatus = BackupStatus.Fail;
                        info.ErrorMessage = ManagerService.LangManager.Text("Text.Global.Warning.FileNameNoEmpty", true);
                        return;
                    }

                    // Once an item is in Overwrite state the user has already seen the message, so
                    // the save goes ahead without asking again.
                    if (info.BackupStatus != BackupStatus.Overwrite)
                    {
                        // if file already exist, ask whether it should be overwite
                        string fullName = Path.Combine(BackupFolder, info.SaveFileName + ".pls");
                        if (File.Exists(fullName))
                        {
                            info.BackupStatus = BackupStatus.Overwrite;
                            info.ErrorMessage = "File: " + fullName + " already exist";
                            return;
                        }
                    }

                    btnBackup.IsEnabled = false;
                    btnCancel.IsEnabled = false;
                    info
                    .BackupAsync(this.BackupFolder)
                    .ContinueWith((Task<bool> prevTask) =>
                    {
                        btnBackup.IsEnabled = true;
                        btnCancel.IsEnabled = true;
                        return;
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
        }

        /// <summary>
        /// Marks the row Skip, which makes _backup leave it out on later Backup runs.
        /// </summary>
        private void btnSkip_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem listItem = (sender as Button).FindVisualParent<ListBoxItem>();
            if (listItem != null)
            {
                PlaylistBackupInfo info = listItem.DataContext as PlaylistBackupInfo;
                if (info != null)
                {
                    info.BackupStatus = BackupStatus.Skip;
                }
            }
        }
        #endregion
    }
}
