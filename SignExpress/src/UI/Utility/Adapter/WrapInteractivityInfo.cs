using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Utility.ValueConverter;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// View-model over one trigger (interactivity) of a slide. A wrapper made from a slide alone
    /// holds a new trigger that is not in the slide yet; EditInfoManager takes Content when it is
    /// added or updated.
    /// </summary>
    public class WrapInteractivityInfo : INotifyPropertyChanged, IDisposable, IDynamicImage
    {
        private readonly SlideInfo _slide;
        private readonly InteractivityInfo _content;

        /// <summary>
        /// A new trigger for the slide, with a fresh id and default settings.
        /// </summary>
        public WrapInteractivityInfo(SlideInfo slide)
            : this(slide, new InteractivityInfo(Guid.NewGuid()))
        {
        }

        public WrapInteractivityInfo(SlideInfo slide, InteractivityInfo info)
        {
            _slide = slide;
            _content = info;
        }

        #region Properties
        public InteractivityInfo Content
        {
            get { return _content; }
        }

        public SlideInfo SlideInfo
        {
            get { return _slide; }
        }

        public Guid UUID
        {
            get { return _content == null ? Guid.Empty : _content.UUID; }
        }

        public string Name
        {
            get { return _content.Name; }
            set
            {
                if (_set(_content.Name, value, v => _content.Name = v))
                {
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// The name, or the localized placeholder for a trigger without one.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return string.IsNullOrEmpty(_content.Name)
                    ? ManagerService.LangManager.Text("Header.EmptyEventName", true)
                    : _content.Name;
            }
        }

        public InteractivityMode Mode
        {
            get { return _content.Mode; }
            set { _set(_content.Mode, value, v => _content.Mode = v); }
        }

        /// <summary>
        /// The 1-based button number of a button trigger.
        /// </summary>
        public int InteractivityIndex
        {
            get { return _content.InteractivityIndex; }
            set { _set(_content.InteractivityIndex, value, v => _content.InteractivityIndex = v); }
        }

        public bool Interruptable
        {
            get { return _content.Interruptable; }
            set { _set(_content.Interruptable, value, v => _content.Interruptable = v); }
        }

        public PlaybackBehavior Behavior
        {
            get { return _content.Behavior; }
            set { _set(_content.Behavior, value, v => _content.Behavior = v); }
        }

        public ButtonEffect ButtonEffect
        {
            get { return _content.ButtonEffect; }
            set { _set(_content.ButtonEffect, value, v => _content.ButtonEffect = v); }
        }

        public double ButtonEffectBlinkInterval
        {
            get { return _content.ButtonEffectBlinkInterval; }
            set { _set(_content.ButtonEffectBlinkInterval, value, v => _content.ButtonEffectBlinkInterval = v); }
        }

        public bool ButtonEffectApplyToAll
        {
            get { return _content.ButtonEffectApplyToAll; }
            set { _set(_content.ButtonEffectApplyToAll, value, v => _content.ButtonEffectApplyToAll = v); }
        }

        public Image Thumbnail
        {
            get { return _content == null ? null : _content.Thumbnail; }
        }
        #endregion

        #region Methods
        public BitmapSource CreateImage(int width)
        {
            using (Bitmap img = this.Thumbnail as Bitmap)
            {
                return img == null ? null : CommonAPIs.BitmapToBitmapSource(img, width);
            }
        }

        /// <summary>
        /// Takes every setting of another trigger (its id stays this one's).
        /// </summary>
        public void UpdateSetting(WrapInteractivityInfo other)
        {
            if (other == null || other.Content == null)
            {
                return;
            }
            this.Name = other.Name;
            this.Mode = other.Mode;
            this.InteractivityIndex = other.InteractivityIndex;
            this.Interruptable = other.Interruptable;
            this.Behavior = other.Behavior;
            this.ButtonEffect = other.ButtonEffect;
            this.ButtonEffectBlinkInterval = other.ButtonEffectBlinkInterval;
            this.ButtonEffectApplyToAll = other.ButtonEffectApplyToAll;
        }

        /// <summary>
        /// A copy over a clone of the trigger, for editing without touching this one.
        /// </summary>
        public WrapInteractivityInfo Clone()
        {
            return new WrapInteractivityInfo(_slide, _content.Clone());
        }

        /// <summary>
        /// Makes bound texts re-read after a language switch.
        /// </summary>
        public void CultureChange()
        {
            OnPropertyChanged("DisplayName");
            OnPropertyChanged("Mode");
        }

        public void Dispose()
        {
            PropertyChanged = null;
        }

        /// <summary>
        /// Stores a changed value in the trigger and tells the bindings; false when it was the same.
        /// </summary>
        private bool _set<T>(T current, T value, Action<T> store, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(current, value))
            {
                return false;
            }
            store(value);
            OnPropertyChanged(name);
            return true;
        }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
