/*
 * Wraps a SlideInfo for the UI and keeps an ObservableCollection of WrapInteractivityInfo that
 * mirrors the slide's Interactivity list. Any change to the source collection clears and rebuilds
 * the whole mirror, so the wrappers are new objects after every change. The selection is held as a
 * GUID checked against the mirror, Duration and IsExpanded raise PropertyChanged, and
 * CultureChange forwards to every interactivity wrapper. Dispose detaches the wrapper from the
 * source collection.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;
using System.Collections.ObjectModel;
using ZennoLix.Sign.Utility.ValueConverter;
using System.Drawing;
using System.Windows.Media.Imaging;

namespace SignExpress.UI.Utility.Adapter
{
    public class WrapSlideInfo : INotifyPropertyChanged, System.IDisposable, IDynamicImage
    {
        #region Private Member
        private SlideInfo _content;
        private bool _isExpanded;
        private System.Collections.ObjectModel.ObservableCollection<WrapInteractivityInfo> _Interactivity = new System.Collections.ObjectModel.ObservableCollection<WrapInteractivityInfo>();
        private System.Guid _selectedid = System.Guid.Empty;
        #endregion // Private Member

        #region Constructor
        public WrapSlideInfo(SlideInfo info)
        {
            this._content = info;
            // Through this handler the slide's collection keeps a reference to the wrapper until
            // Dispose removes it.
            this._content.Interactivity.CollectionChanged += Interactivity_CollectionChanged;
            this._clear_interactivity();
            this._init_interactivity();
        }
        #endregion // Constructor

        #region Implement IDisposable
        public void Dispose()
        {
            this._content.Interactivity.CollectionChanged -= this.Interactivity_CollectionChanged;
            this._clear_interactivity();
        }
        #endregion // Implement IDisposable

        #region Implement
        public BitmapSource CreateImage(int width)
        {
            // The using block disposes the Bitmap obtained from Thumbnail once the conversion to a
            // BitmapSource of the requested width returns. A thumbnail that is not a Bitmap
            // arrives as null.
            using (Bitmap img = this.Thumbnail as Bitmap)
            {
               return CommonAPIs.BitmapToBitmapSource(img, width);
            }
        }
        #endregion // Implement

        #region Private Method
        /// <summary>
        /// The kind of change (add, remove, reset) is ignored and everything is rebuilt, so each
        /// change costs one Clear plus one Add per item, each raising its own notification on the
        /// mirror.
        /// </summary>
        private void Interactivity_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this._clear_interactivity();
            this._init_interactivity();
        }
        private void _init_interactivity()
        {
            foreach (InteractivityInfo info in this._content.Interactivity)
            {
                // Each wrapper receives the slide as well as its own interactivity entry.
                this._Interactivity.Add(new WrapInteractivityInfo(this.Content, info));
            }
        }
        private void _clear_interactivity()
        {
            this._Interactivity.Clear();
        }
        #endregion  // Private Method

        #region Public Property
        public SlideInfo Content
        {
            get { return this._content; }
        }
        public System.Drawing.Image Thumbnail
        {
            get
            {
                if (this.Content == null)
                    return null;
                
                return this.Content.Thumbnail;
            }
        }
        public int Duration
        {
            get { return this._content.Duration; }
            set
            {
                if (this._content.Duration != value)
                {
                    this._content.Duration = value;
                    this.OnPropertyChanged("Duration");
                }
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<WrapInteractivityInfo> Interactivity
        {
            get { return this._Interactivity; }
        }
        public WrapInteractivityInfo SelectedInteractivity
        {
            get
            {
                // Looked up by ID on each read, so it resolves against whatever wrappers the
                // mirror holds right now. Returns null when the stored ID has no match.
                return this.Interactivity.FirstOrDefault(a => a.UUID == this.SelectedInteractivityID);
            }
            set
            {
                this.SelectedInteractivityID = (value != null) ? value.UUID : System.Guid.Empty;
            }
        }
        public System.Guid SelectedInteractivityID
        {
            private get { return this._selectedid; }
            set
            {
                // Only an ID present in the current mirror is kept; any other value falls back to
                // Guid.Empty. The event is raised for SelectedInteractivity, the bindable side of
                // the pair, on every set.
                this._selectedid = (this.Interactivity.FirstOrDefault(a => a.UUID == value) != null) ? value : System.Guid.Empty;
                this.OnPropertyChanged("SelectedInteractivity");
            }
        }
        public bool IsExpanded
        {
            get { return this._isExpanded; }
            set
            {
                // Raises the event on every set, even when the value is unchanged, unlike
                // Duration.
                this._isExpanded = value;
                this.OnPropertyChanged("IsExpanded");
            }
        }
        #endregion // Public Property

        #region Implement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion // Implement INotifyPropertyChanged

        public virtual void CultureChange()
        {
            foreach(var info in this.Interactivity)
            {
                info.CultureChange();
            }
        }
    }
}
