using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Translator;
using SignExpress.UI.Utility.Adapter;
using MessageBox = ZennoLix.Panda.Controls.MessageBox;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Settings of one trigger of a slide: name, what starts it (a numbered button or the
    /// audience sensor), how its content plays, and the button light. The dialog edits a copy;
    /// OK writes the copy back into the trigger it was opened with.
    /// </summary>
    public partial class InteractivitySettingDialog : Window, INotifyPropertyChanged
    {
        private readonly WrapInteractivityInfo _original;
        private readonly WrapInteractivityInfo _info;
        private readonly List<int> _indexesInUse;

        public InteractivitySettingDialog(WrapInteractivityInfo info)
        {
            _original = info;
            _info = info.Clone();

            // Buttons taken by the slide's other triggers; this trigger's own stays free.
            _indexesInUse = new List<int>();
            if (info.SlideInfo != null)
            {
                bool isInSlide = info.SlideInfo.Interactivity.Any(a => a.UUID == info.UUID);
                _indexesInUse.AddRange(ManagerService.EditInfoManager.InteractivityIndexInUse(info.SlideInfo));
                if (isInSlide)
                {
                    _indexesInUse.Remove(info.InteractivityIndex);
                }
            }
            if (IsButtonMode && !FreeIndexes.Contains(_info.InteractivityIndex) && FreeIndexes.Any())
            {
                _info.InteractivityIndex = FreeIndexes.First();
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

        public WrapInteractivityInfo Info
        {
            get { return _info; }
        }

        public IEnumerable<InteractivityMode> Modes
        {
            get { return Enum.GetValues(typeof(InteractivityMode)).Cast<InteractivityMode>().Distinct(); }
        }

        public IEnumerable<PlaybackBehavior> Behaviors
        {
            get { return Enum.GetValues(typeof(PlaybackBehavior)).Cast<PlaybackBehavior>().Distinct(); }
        }

        public IEnumerable<ButtonEffect> ButtonEffects
        {
            get { return Enum.GetValues(typeof(ButtonEffect)).Cast<ButtonEffect>().Distinct(); }
        }

        public InteractivityMode Mode
        {
            get { return _info.Mode; }
            set
            {
                _info.Mode = value;
                if (IsButtonMode && !FreeIndexes.Contains(_info.InteractivityIndex) && FreeIndexes.Any())
                {
                    _info.InteractivityIndex = FreeIndexes.First();
                }
                OnPropertyChanged("Mode");
                OnPropertyChanged("IsButtonMode");
            }
        }

        /// <summary>
        /// Every trigger other than the audience sensor is started by a numbered button.
        /// </summary>
        public bool IsButtonMode
        {
            get { return _info.Mode != InteractivityMode.AUDIENCE; }
        }

        /// <summary>
        /// Button numbers 1..GPIO_MAX_COUNT the slide's other triggers do not use.
        /// </summary>
        public IEnumerable<int> FreeIndexes
        {
            get
            {
                return Enumerable.Range(1, PlaylistTranslatorConstant.GPIO_MAX_COUNT)
                    .Where(i => !_indexesInUse.Contains(i))
                    .ToList();
            }
        }

        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            if (IsButtonMode && !FreeIndexes.Contains(_info.InteractivityIndex))
            {
                MessageBox.Show("Please select a button for the trigger.");
                return;
            }
            _original.UpdateSetting(_info);
            this.DialogResult = true;
            this.Close();
        }

        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
