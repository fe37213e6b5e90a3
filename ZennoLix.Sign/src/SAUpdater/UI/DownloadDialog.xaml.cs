/*
 * Runs an update-prompt window that binds to its own properties, so setting any text, progress or
 * visibility property raises PropertyChanged and refreshes the view. Create fills in the
 * found-update message, version, feature text and title. Localized button captions come from
 * MUIHandler each time they are read. Pressing the update button puts the window into a waiting
 * state with a progress bar and only a cancel button, then reports the choice through
 * UserActionUpdated. Skip, cancel and close each close the window first and then raise the same
 * event with their own action.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using SAUpdater.MUI;

namespace SAUpdater.UI
{
    /// <summary>
    ///     DownloadDialog.xaml 的互動邏輯
    /// </summary>
    public partial class DownloadDialog : Window, INotifyPropertyChanged
    {


        /// <summary>
        /// Raised by each settable property's setter with that property's name, so bindings in the
        /// XAML read the new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Carries which choice the user made; the dialog only reports it and leaves the response
        /// to subscribers.
        /// </summary>
        public delegate void UserActionHandler(object sender, UserActionUpdateEventArgs doUpdate);
        public event UserActionHandler UserActionUpdated;

        /// <summary>
        /// Backing fields start empty, zero or false, so bound text is blank and the progress bar
        /// is hidden until they are set.
        /// </summary>
        string _mainText = string.Empty;
        string _version = string.Empty;
        string _feature = string.Empty;
        string _productName = string.Empty;
        double _progress = 0;
        bool _showProgressbar = false;

        public DownloadDialog()
        {
            InitializeComponent();
            // Binding to the window itself lets XAML binding paths name these properties directly.
            DataContext = this;
        }

        public static DownloadDialog Create(string productName, string newVersionText, string newFeatureText)
        {
            // The title is the product name with " updater" appended, so product "Foo" gives the
            // title "Foo updater".
            return new DownloadDialog()
            {
                MainText = MUIHandler.GetMUIWording(Messages.UpdateFoundMessage),
                Version = newVersionText,
                Feature = newFeatureText,
                TitleText = productName + " updater",
            };
        }

        /// <summary>
        /// These caption properties have no backing field and raise no change notification, so
        /// bound text changes only when a binding reads them again.
        /// </summary>
        public string NewVersionText
        {
            get
            {
                return MUIHandler.GetMUIWording(Messages.NewVersion);
            }
        }

        public string CancelText
        {
            get
            {
                return MUIHandler.GetMUIWording(Messages.Cancel);
            }
        }

        public string DownloadText
        {
            get
            {
                return MUIHandler.GetMUIWording(Messages.Download);
            }
        }

        /// <summary>
        /// The title is stored in _productName, so the title and product name share one field.
        /// </summary>
        public string TitleText
        {
            get { return _productName; }
            set
            {
                _productName = value;
                OnPropertyChanged("TitleText");
            }
        }
        public string MainText
        {
            get { return _mainText; }
            set
            {
                _mainText = value;
                OnPropertyChanged("MainText");
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        public string Feature
        {
            get { return _feature; }
            set
            {
                _feature = value;
                OnPropertyChanged(nameof(Feature));
            }
        }

        /// <summary>
        /// No range check is applied here; the value reaches the bound view as given.
        /// </summary>
        public double Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }

        public bool ShowDownloadProgress
        {
            get { return _showProgressbar; }
            set
            {
                _showProgressbar = value;
                OnPropertyChanged(nameof(ShowDownloadProgress));
            }
        }

        /// <summary>
        /// The null check skips raising the event when nothing has subscribed yet.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        private void btnDoUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The UI switches to its waiting state before the event fires, so a subscriber that
            // starts setting Progress already has a visible bar.
            ShowDownloadProgress = true;
            MainText = MUIHandler.GetMUIWording(Messages.UpdateWaitMessage);
            btnDoUpdate.Visibility = Visibility.Collapsed;
            btnSkipUpdate.Visibility = Visibility.Collapsed;
            // Cancel becomes the only button left, and it leads to btnCancelUpdate_Click.
            btnCancelUpdate.Visibility = Visibility.Visible;

            if (UserActionUpdated != null)
            {
                UserActionUpdated(this, new UserActionUpdateEventArgs(UserActionUpdateEventArgs.UserAction.DoUpdate));
            }
        }

        private void btnSkipUpdate_Click(object sender, RoutedEventArgs e)
        {
            // The window is closed before subscribers hear of the choice, so their handlers see a
            // dialog that is already closed.
            Close();

            if (UserActionUpdated != null)
            {
                UserActionUpdated(this, new UserActionUpdateEventArgs(UserActionUpdateEventArgs.UserAction.SkipUpdate));
            }
        }

        private void btnCancelUpdate_Click(object sender, RoutedEventArgs e)
        {
            Close();

            if (UserActionUpdated != null)
            {
                UserActionUpdated(this, new UserActionUpdateEventArgs(UserActionUpdateEventArgs.UserAction.CancelUpdate));
            }
        }

        private void button_Close_Click(object sender, RoutedEventArgs e)
        {
            // The close button reports CancelUpdate, the same action as the cancel button, so
            // subscribers cannot tell the two apart.
            Close();

            if (UserActionUpdated != null)
            {
                UserActionUpdated(this, new UserActionUpdateEventArgs(UserActionUpdateEventArgs.UserAction.CancelUpdate));
            }
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the user move the window by pressing and dragging on the border element.
            DragMove();
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void window_Main_StateChanged(object sender, EventArgs e)
        {
            // Maximizing is undone at once, so the dialog stays at its normal size however the
            // maximize was requested.
            if (WindowState.Maximized == this.WindowState)
            {
                this.WindowState = WindowState.Normal;
            }
        }
    }
}
