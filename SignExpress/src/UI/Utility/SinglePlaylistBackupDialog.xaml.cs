/*
 * Backs up the playlist from EditInfoManager.CurrentPlaylist into a given folder under a name the
 * user types. A PlaylistBackupInfo wraps the playlist and is the DataContext, and its
 * SaveFileName, BackupStatus, ErrorMessage and IsValid carry state between the checks here and the
 * bindings. Backup and Retry both run _do_backup, which validates the name, asks before replacing
 * an existing .pls file, then runs BackupAsync with the buttons disabled and re-enables them on
 * the UI thread when the task ends. Dispose nulls the backup info, so the dialog must not be used
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Backup;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;
using System.IO;
using System.Threading.Tasks;
using System;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Interaction logic for SinglePlaylistBackupDialog.xaml
    /// </summary>
    public partial class SinglePlaylistBackupDialog : Window,IDisposable
    {
        string _backupFolder = string.Empty;
        PlaylistBackupInfo _backupInfo;

        public SinglePlaylistBackupDialog(string backupFolder)
        {
            InitializeComponent();
            _backupFolder = backupFolder;
            // The as cast gives null when the current playlist is not an IPlaylist, and that null
            // is what reaches the PlaylistBackupInfo constructor.
            _backupInfo = new PlaylistBackupInfo(ManagerService.EditInfoManager.CurrentPlaylist as IPlaylist);
            this.DataContext = _backupInfo;
        }

        public void Dispose()
        {
            _backupInfo.Dispose();
            _backupInfo = null;
            GC.Collect();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Placement is done in Loaded because ActualWidth and ActualHeight are zero until the
            // window has been laid out.
            this.Left = UIHelper.DecideDlgLeft(this.ActualWidth);
            this.Top = UIHelper.DecideDlgTop(this.ActualHeight);
        }

        #region Window_SizeChanged
        /// <summary>
        /// Fires when Window size changed
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only Top is recomputed on resize; Left keeps the value set at load.
            this.Top = UIHelper.DecideDlgTop(this.ActualHeight);
        }
        #endregion

        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void btnRetryBackup_Click(object sender, RoutedEventArgs e)
        {
            _do_backup();
        }

        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            _do_backup();
        }

        private void _do_backup()
        {
            // Resets state so a retry starts clean. The Retry button is visible only while
            // BackupStatus is Fail.
            _backupInfo.IsValid = true;
            _backupInfo.BackupStatus = BackupStatus.None;
            _backupInfo.ErrorMessage = null;

            // Set by either name check. When true, the method returns before touching the file
            // system and leaves the Fail status and message for the bindings.
            bool IsInvalidFilename = false;
			if (string.IsNullOrEmpty(_backupInfo.SaveFileName))
			{
				_backupInfo.BackupStatus = BackupStatus.Fail;
				_backupInfo.ErrorMessage = ManagerService.LangManager.Text("Text.Global.Warning.FileNameNoEmpty");
				_backupInfo.IsValid = false;
				IsInvalidFilename = true;
			}
			else
			{
				// Every offending character is collected, repeats included, so the message lists
				// them all. For example, "a?b*" reports "?*".
				List<char> invalid_label_chars = new List<char>();
				char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
				foreach (char c in _backupInfo.SaveFileName.ToCharArray())
				{
					if (invalidFileNameChars.Contains(c))
						invalid_label_chars.Add(c);
				}

				if (invalid_label_chars.Count > 0)
                {
                    IsInvalidFilename = true;
					_backupInfo.BackupStatus = BackupStatus.Fail;
					_backupInfo.ErrorMessage = "File name has invalid character(s): " + string.Join("", invalid_label_chars.ToArray());
                    _backupInfo.IsValid = false;                    
                }                    
            }

            if (IsInvalidFilename)
                return;

            // Check duplicate file name
            if (File.Exists(Path.Combine(_backupFolder, _backupInfo.SaveFileName + ".pls")))
            {
                WarningDialog dlg = new WarningDialog(
                    ManagerService.LangManager.Text("Text.Global.Warning.ReplaceDuplicateFile")
                    , ManagerService.LangManager.Text("Text.Global.Continue"));
                dlg.Owner = this;
                if (dlg.ShowDialog() == false)
                    return;
            }

            tbWarning.Text = null;

            // Disabling both buttons stops a second backup from starting, and stops Cancel from
            // closing, while BackupAsync runs.
            btnBackup.IsEnabled = false;
            btnCancel.IsEnabled = false;

            // FromCurrentSynchronizationContext runs the continuation on the UI thread, which is
            // required before touching the buttons.
            _backupInfo.BackupAsync(_backupFolder)
                .ContinueWith(prevTask =>
                {
                    btnBackup.IsEnabled = true;
                    btnCancel.IsEnabled = true;

                    // Backup is hidden only when the task ended without a fault and returned true.
                    // Otherwise it stays visible for another attempt.
                    if (prevTask.IsFaulted == false && prevTask.IsCompleted == true && prevTask.Result == true)
                    {
                        btnBackup.Visibility = Visibility.Collapsed;
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes with DialogResult true, not false.
            this.DialogResult = true;
        }
    }
}
