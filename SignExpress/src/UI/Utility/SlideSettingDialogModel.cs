/*
 * Bindable settings for the slide dialog, raising PropertyChanged for Thumbnail, Duration and
 * Duration2 on every set. It owns its thumbnail Image: assigning a new one disposes the previous
 * one, and the finalizer disposes whatever is left.
 */
using System.ComponentModel;
using System.Drawing;

namespace SignExpress.UI.Utility
{
    public class SlideSettingDialogModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        private Image _thumbnail;
        public Image Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                // The previous image is disposed before the new one is stored, so any Image handed
                // in belongs to this model from then on.
                if (_thumbnail != null)
                {
                    _thumbnail.Dispose();
                }
                _thumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }

        private int _duration;
        public int Duration
        {
            get { return _duration; }
            set
            {
                // The setters notify even when the value is unchanged.
                _duration = value;
                OnPropertyChanged("Duration");
            }
        }

        private int _duration2;
        public int Duration2
        {
            get { return _duration2; }
            set
            {
                _duration2 = value;
                OnPropertyChanged("Duration2");
            }
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread at an unspecified time, so the last thumbnail
        /// is released only when this model is collected.
        /// </summary>
        ~SlideSettingDialogModel()
        {
            if (_thumbnail != null)
            {
                _thumbnail.Dispose();
                _thumbnail = null;
            }
        }
    }
}
