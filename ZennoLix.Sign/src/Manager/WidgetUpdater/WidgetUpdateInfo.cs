/*
 * Holds one row of the download dialog: fixed widget data from the constructor plus the Selected
 * and IsComplete flags the view changes. A change to Selected raises PropertyChanged for bindings
 * and then ItemSelected for the owning dialog. The item also serves its own icon through
 * IDynamicImage.
 */
using ZennoLix.Sign.Utility.ValueConverter;
using System;

namespace ZennoLix.Sign.Manager.WidgetUpdater
{
	public class WidgetUpdateInfo : System.ComponentModel.INotifyPropertyChanged, IDynamicImage, IDisposable
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Raised only when Selected actually changes, after the Selected property notification.
		/// </summary>
		public event EventHandler ItemSelected;
		private void OnItemSelected()
		{
			if(ItemSelected!=null)
				ItemSelected(this, new EventArgs());
		}


		private string _currentVersion = string.Empty;


        /// <summary>
        /// currentVersion is the installed version, or "none" when the widget is not installed
        /// locally.
        /// </summary>
        public WidgetUpdateInfo(string id, string widgetName, string location, string updateVersion, string currentVersion, string requiredAppVersion, Uri iconPath, string feature = null)
		{
            this.Id = id;
			this.Name = widgetName;
            this.Location = location;
            this.Version = updateVersion;
            this.CurrentVersion = currentVersion;
			this.RequiredAppVersion = requiredAppVersion;
            this.IconPath = iconPath;
            this.Feature = feature;
		}

        public string Id { get; private set; }
		public string Name { get; private set; }
        public string Location { get; private set; }
		public Uri IconPath { get; private set; }
        public string Version { get; private set; }
		public string RequiredAppVersion { get; private set; }

        public string Feature { get; private set; }

		private bool _isComplete = false;
		/// <summary>
		/// Set by the dialog when a download finishes, just before it removes the item from its
		/// list.
		/// </summary>
		public bool IsComplete
		{
			get { return _isComplete; }
			set
			{
				if (_isComplete != value)
				{
					this._isComplete = value;
					this.OnPropertyChanged("IsComplete");
				}
			}
		}

		public string CurrentVersion
		{
            get;
            private set;
		}

		private bool _isSelect = false;
		public bool Selected
		{
			get { return _isSelect; }
			set
			{
				if (_isSelect != value)
				{
					this._isSelect = value;
					this.OnPropertyChanged("Selected");
					this.OnItemSelected();
				}
			}
		}

		/// <summary>
		/// Returns the item itself, so a binding can reach CreateImage through this property.
		/// </summary>
		public IDynamicImage ThumbnailProvider
		{
			get { return this; }
		}

        public string ThumbnailPath
        {
            get { return this.IconPath.OriginalString; }
        }

		private System.Windows.Media.Imaging.BitmapImage _icon = null;
        /// <summary>
        /// Builds the bitmap once and caches it; width is ignored and the image is always decoded
        /// at 80 by 80. IconPath must be absolute, or constructing the Uri throws.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource CreateImage(int width)
		{
			if (this._icon == null)
			{
				this._icon = new System.Windows.Media.Imaging.BitmapImage();
				this._icon.BeginInit();
                this._icon.UriSource = new Uri(this.ThumbnailPath, UriKind.Absolute);
                this._icon.DecodePixelHeight = 80;
                this._icon.DecodePixelWidth = 80;
				this._icon.EndInit();
			}
			return this._icon;
		}

		/// <summary>
		/// Only drops the cached bitmap; ItemSelected handlers are removed by the owning dialog.
		/// </summary>
		public void Dispose()
		{
			this._icon = null;
		}
    }
}
