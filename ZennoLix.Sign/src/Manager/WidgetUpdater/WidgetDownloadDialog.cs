/*
 * Shows a window listing widgets whose server version is newer than the highest installed branch,
 * lets the user tick which to download, and shows download progress. The caller sets ServerLink
 * and UpdateEntity and then calls CheckFileComplete, which builds the list through _init; _init
 * first waits on a five-second timer until WidgetProvider is ready. The Download button raises
 * UserActionUpdated with the ticked items. The caller then reports back through
 * DownloadProgressUpdate and DownloadComplete, and DownloadComplete removes each finished item
 * from the shared _updateInfos collection. Each item's ItemSelected event calls back into the
 * dialog so the bindings computed from the selection are refreshed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Shapes;
using ZennoLix.Sign.Utility.ValueConverter;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Manager.WidgetUpdater
{
	public partial class WidgetDownloadDialog : Window, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        #region Event & Delegate
        /// <summary>
        /// Signature of UserActionUpdated; the arguments carry the action kind, the ticked items
        /// (null on cancel) and the keep-latest choice.
        /// </summary>
        public delegate void UserActionHandler(object sender, WidgetUpdateDialogUserActionEventArgs doUpdate);
		public event UserActionHandler UserActionUpdated;
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// AllowDownload, SelectUpdateInfos and AllLatest have no setters, so their bindings
		/// refresh only when this is raised with their exact names.
		/// </summary>
		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null) {
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
			}
		}
        #endregion Event & Delegate


        public static WidgetDownloadDialog Create(string productName, string productVersion)
        {
            return new WidgetDownloadDialog(productName, productVersion);
        }


		/// <summary>
		/// Starts true so AllLatest stays false until CheckFileComplete clears it.
		/// </summary>
		private bool _isCheckingFile = true;
		private ObservableCollection<WidgetUpdateInfo> _updateInfos = new ObservableCollection<WidgetUpdateInfo>();
		private WidgetUpdateInfo _currentUpdateInfo;
		private WidgetUpdateInfo _progressUpdateInfo;
		private string _errorMessage = string.Empty;
		/// <summary>
		/// Holds the raw value; the Progress getter rounds it down.
		/// </summary>
		private double _progress = 0.0f;
		private bool _showProgress = false;
		private bool _checkAll = false;

		private string _productVersion = string.Empty;
		private WidgetUpdateXmlEntity _updateEntity = null;
		private System.Uri _serverUri = null;
		/// <summary>
		/// Non-null only while _init is waiting for WidgetProvider to become ready.
		/// </summary>
		private System.Windows.Forms.Timer _loadingTimer = null;
		public WidgetDownloadDialog(string productName, string productVersion)
		{
			this.InitializeComponent();
			this.TitleText = productName + " Widget Update";

            // The field already holds true, so the setter's equality check raises no change here.
            this.IsCheckingFile = true;
			this.DataContext = this;
		}

		/// <summary>
		/// Attached by _init to each listed item; fires whenever an item's Selected actually
		/// changes.
		/// </summary>
		void updateInfo_ItemSelected(object sender, EventArgs e)
		{
            if (sender is WidgetUpdateInfo) {
				this.OnPropertyChanged("AllowDownload");
                this.OnPropertyChanged("SelectUpdateInfos");
            }
		}

		#region IDisposable Members

		/// <summary>
		/// Detaches the handler before disposing each item, so items no longer call back into this
		/// window; the collection itself is then dropped, so call this only once the dialog is
		/// finished.
		/// </summary>
		public void Dispose()
		{
			foreach (var item in this._updateInfos)
			{
				item.ItemSelected -= new EventHandler(updateInfo_ItemSelected);
				item.Dispose();
			}
			this._updateInfos.Clear();
			this._updateInfos = null;

			// Stopping the timer keeps a pending tick from running _init after disposal.
			if (this._loadingTimer != null)
			{
				this._loadingTimer.Stop();
				this._loadingTimer.Dispose();
				this._loadingTimer = null;
			}

			GC.Collect();
		}

		#endregion

		/// <summary>
		/// Base address for icon URIs in _init; set it before CheckFileComplete.
		/// </summary>
		public Uri ServerLink
		{
			set
			{
                this._serverUri = value;
			}
		}

		/// <summary>
		/// Server module list read by _init; if it is still null, CheckFileComplete stops without
		/// building the list.
		/// </summary>
		public WidgetUpdateXmlEntity UpdateEntity
		{
			set
            {
                this._updateEntity = value;
			}
		}

		public string ErrorMessage
		{
			get	{ return this._errorMessage; }
			set
			{
                this._errorMessage = value;
                this.OnPropertyChanged("ErrorMessage");
			}
		}


		/// <summary>
		/// An error flag or any non-empty message counts as failure and shows the message instead
		/// of building the list. For example, (false, "timeout") sets ErrorMessage to "timeout" and
		/// returns, while (false, null) goes on to _init.
		/// </summary>
		public void CheckFileComplete(bool hasError, string errorMessage = null)
		{
			this.IsCheckingFile = false;
            if (hasError == true || string.IsNullOrEmpty(errorMessage) == false) {
                this.ErrorMessage = errorMessage;
                return;
            }
            if (this._updateEntity == null)
                return;

			this._init();
		}

		/// <summary>
		/// Removing the item takes it out of the selection and download-enablement results. Pass
		/// hasNext true to keep the progress panel visible while further items are still
		/// downloading.
		/// </summary>
		public void DownloadComplete(WidgetUpdateInfo updateInfo, bool hasNext = false)
		{
			updateInfo.IsComplete = true;
			this._updateInfos.Remove(updateInfo);
			this.OnPropertyChanged("SelectUpdateInfos");
			this.OnPropertyChanged("AllowDownload");
			if (!hasNext)
				this.ShowDownloadProgress = false;
		}

		/// <summary>
		/// ProgressUpdateInfo tells the view which item the current percentage belongs to.
		/// </summary>
		public void DownloadProgressUpdate(WidgetUpdateInfo updateInfo, double progress)
		{
			this.Progress = progress;
			this.ProgressUpdateInfo = updateInfo;
		}

		public ObservableCollection<WidgetUpdateInfo> UpdateInfos
		{
			get { return this._updateInfos; }
		}

        public ObservableCollection<WidgetUpdateInfo> SelectUpdateInfos
        {
            // Builds a fresh snapshot on every read, so ticking an item does not change it;
            // updateInfo_ItemSelected raises the name to force a re-read.
            get { return new ObservableCollection<WidgetUpdateInfo>(this._updateInfos.Where((updateInfo) => { return updateInfo.Selected; })); }
        }


        public string TitleText
        {
            get;
            set;
        }

		public bool IsCheckingFile
		{
			get { return this._isCheckingFile; }
            set
            {
                if (this._isCheckingFile != value) {
                    this._isCheckingFile = value;
                    this.OnPropertyChanged("IsCheckingFile");
                }
            }
		}

		/// <summary>
		/// Pushes the value to every item, and each item then fires ItemSelected. Ticking items one
		/// by one does not change this flag.
		/// </summary>
		public bool IsDownloadAll
		{
			get { return this._checkAll; }
			set
			{
				if (this._checkAll != value)
				{
					this._checkAll = value;
					foreach (var info in this._updateInfos)
					{
						info.Selected = this._checkAll;
					}
					this.OnPropertyChanged("IsDownloadAll");
				}
			}
		}

		public WidgetUpdateInfo CurrentUpdateInfo
		{
			get { return this._currentUpdateInfo; }
			set
			{
				this._currentUpdateInfo = value;
				this.OnPropertyChanged("CurrentUpdateInfo");
			}
		}

		public WidgetUpdateInfo ProgressUpdateInfo
		{
			get { return this._progressUpdateInfo; }
			set
			{
				this._progressUpdateInfo = value;
				this.OnPropertyChanged("ProgressUpdateInfo");
			}
		}

		public double Progress
		{
			// Rounds down for display, so 42.7 shows as 42.
			get { return (Math.Floor(this._progress)); }
			set
			{
				this._progress = value;
				this.OnPropertyChanged("Progress");
			}
		}

		public bool ShowDownloadProgress
		{
			get { return this._showProgress; }
			set
			{
				this._showProgress = value;
				this.OnPropertyChanged("ShowDownloadProgress");
			}
		}

		public bool AllowDownload
		{
            // True when at least one item is ticked and no download is running.
            get { return this._updateInfos.Where((updateInfo) => { return updateInfo.Selected; }).Count() > 0 && !this.ShowDownloadProgress; }
		}

		public bool AllLatest
		{
			// True only after a successful check that left no outdated widgets; _init raises it
			// when it finishes.
			get { return this.UpdateInfos.Count == 0 && !this.IsCheckingFile && string.IsNullOrEmpty(this.ErrorMessage); }
		}

		private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		private void btnDownload_Click(object sender, RoutedEventArgs e)
		{
            bool isKeepLastest = false;
            // Yes passes keep-latest true, No goes on with false, and Cancel aborts before
            // anything changes.
            switch (System.Windows.MessageBox.Show("Keep only the lastest version for each widget?", this.TitleText, MessageBoxButton.YesNoCancel)) {
				case MessageBoxResult.Yes:
					isKeepLastest = true;
					break;
				case MessageBoxResult.Cancel:
					return;
			}

			// Progress is shown and reset before the handler starts sending DownloadProgressUpdate
			// calls.
			this.ShowDownloadProgress = true;
            this.Progress = 0;

			if (this.UserActionUpdated != null)
			{
                // ToList passes a snapshot, so later ticking does not alter the list the handler
                // received.
                this.UserActionUpdated(this, new WidgetUpdateDialogUserActionEventArgs(WidgetUpdateDialogUserActionEventArgs.UserAction.DoUpdate, this._updateInfos.Where((updateInfo) => { return updateInfo.Selected; }).ToList(), isKeepLastest));
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			if (this.UserActionUpdated != null) {
                // Cancel passes no items; the window is not closed here, so closing is left to the
                // handler.
                this.UserActionUpdated(this, new WidgetUpdateDialogUserActionEventArgs(WidgetUpdateDialogUserActionEventArgs.UserAction.CancelUpdate, null, false));
            }
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			this.Left = UIHelper.DecideDlgLeft(ActualWidth);
			this.Top = UIHelper.DecideDlgTop(ActualHeight);
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Only the vertical position is recomputed, so the horizontal position set on load is
			// kept.
			this.Top = UIHelper.DecideDlgTop(ActualHeight);
		}

		private void _loadingTimer_Tick(object sender, EventArgs e)
		{
			// Polled every five seconds; the timer is torn down before _init so that _init, now
			// seeing the provider ready, does not start another.
			if (!WidgetProvider.GetInstance().IsReady)
				return;

			this._loadingTimer.Stop();
			this._loadingTimer.Dispose();
			this._loadingTimer = null;

			this._init();
		}

        /// <summary>
        /// Widgets not installed locally get "none" as their current version and are always listed.
        /// Installed ones are skipped when their highest local branch is at least the server
        /// version.
        /// </summary>
        private void _init()
        {
            if (!WidgetProvider.GetInstance().IsReady) {
                this._loadingTimer = new System.Windows.Forms.Timer();
                this._loadingTimer.Interval = 5000;
                this._loadingTimer.Tick += new EventHandler(this._loadingTimer_Tick);
                this._loadingTimer.Start();
                return;
            }


            var localWidgetEntity = WidgetProvider.GetInstance().LocalWidgetInfo;
            for (int i = 0; i < this._updateEntity.Widgets.Length; i++) {
                WidgetUpdateXmlModule updateModule = this._updateEntity.Widgets[i];
                LocalWidgetModule localModule = localWidgetEntity.Widgets.FirstOrDefault((x) => { return x.Id == updateModule.Id; });
                String currentVersion = "none";
                if (localModule != null) {
                    // An installed module is expected to have at least one branch, because
                    // Aggregate throws on an empty sequence.
                    currentVersion = localModule.Branches.Select(l => l.Version).Aggregate((a, b) => _compareVersion(a, b) >= 0 ? a : b);
                    if (_compareVersion(currentVersion, updateModule.Version) >= 0)
                        continue;
                }

                UriBuilder builder = new UriBuilder(this._serverUri);
                // The icon address is the module's Icon path joined under the server link's path.
                builder.Path = System.IO.Path.Combine(builder.Path, updateModule.Icon);
                WidgetUpdateInfo updateInfo = new WidgetUpdateInfo(updateModule.Id, updateModule.Name, updateModule.Location, updateModule.Version, currentVersion, updateModule.RequiredAppVersion, builder.Uri, updateModule.Feature);
                updateInfo.ItemSelected += new EventHandler(updateInfo_ItemSelected);
                this._updateInfos.Add(updateInfo);
            }

            this.OnPropertyChanged("AllLatest");
        }

        /// <summary>
        /// Compares numerically when both strings parse as System.Version, so "1.9" is less than
        /// "1.10". Otherwise, as with "1.0-beta", it falls back to a culture-sensitive string
        /// comparison, which would put "1.9" after "1.10".
        /// </summary>
        private static int _compareVersion(string a, string b)
        {
            Version va, vb;
            if (Version.TryParse(a, out va) && Version.TryParse(b, out vb))
                return va.CompareTo(vb);
            return String.Compare(a, b);
        }

    }
}
