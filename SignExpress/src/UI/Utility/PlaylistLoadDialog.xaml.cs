/*
 * Holds one PlaylistLoadInfo per chosen backup file. Once the window has loaded, it restores the
 * backups in order on a background task through PlaylistLoader, and has the playlist folder
 * rescanned only if at least one restore succeeded. IsLoading stays true for the whole run and
 * blocks closing. It is cleared on the UI thread before the current page is refreshed. The close
 * button's dialog result tells the caller whether anything was restored.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ZennoLix.Sign.Manager.Backup;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Restores the chosen playlist backups one after another into the playlist folder and shows
    /// each one's outcome. When all are done the playlist manager lists the new playlists and the
    /// main page is refreshed.
    /// </summary>
    public partial class PlaylistLoadDialog : Window, INotifyPropertyChanged
    {
        private readonly ObservableCollection<PlaylistLoadInfo> _items = new ObservableCollection<PlaylistLoadInfo>();
        private readonly string _playlistDir;
        private bool _isLoading = false;

        public PlaylistLoadDialog(string[] files, string playlistDir)
        {
            _playlistDir = playlistDir;
            // A null file list gives an empty dialog: the load then restores nothing, skips the
            // rescan and only refreshes the page.
            foreach (var file in files ?? new string[0])
            {
                _items.Add(new PlaylistLoadInfo(file));
            }
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public ObservableCollection<PlaylistLoadInfo> Items
        {
            get { return _items; }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            private set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IsLoading = true;
            // The task works on a separate list, so it never enumerates the bound collection;
            // outcomes are written onto the shared PlaylistLoadInfo objects.
            var items = _items.ToList();
            Task.Factory.StartNew(() =>
            {
                foreach (var info in items)
                {
                    PlaylistLoader.Load(info, _playlistDir);
                }
                if (items.Any(i => i.LoadStatus == ZennoLix.Sign.Model.BackupStatus.Success))
                {
                    PlaylistLoader.Rescan(_playlistDir);
                }
            }).ContinueWith(prev =>
            {
                // This continuation runs on the UI context captured when the load started, whether
                // or not the task threw, so IsLoading is always cleared and the window can close.
                IsLoading = false;
                if (MainWindow.Instance != null && MainWindow.Instance.CurrentPageViewModel != null)
                {
                    MainWindow.Instance.CurrentPageViewModel.Refresh();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The window stays until the running restore is done.
            e.Cancel = IsLoading;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; the result is true only if some backup was
            // restored.
            this.DialogResult = _items.Any(i => i.LoadStatus == ZennoLix.Sign.Model.BackupStatus.Success);
        }
    }
}
