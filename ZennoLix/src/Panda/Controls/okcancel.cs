/*
 * A dialog button strip with OK, Cancel and an optional "don't show again" button; each button
 * re-raises its click as a bubbling routed event so that a parent window can handle it. Three
 * dependency properties configure the strip: which OK variant to show, whether Cancel is visible,
 * and whether OK is enabled. The Loaded handler applies these to the buttons and also loads the
 * captions from application resources, so values set before loading take effect only at that
 * point.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Chooses the OK caption and whether the don't-show-again button appears; only OkDontShow
    /// shows that button, and Save replaces the OK caption with the save text.
    /// </summary>
    public enum OkButton
    {
        Ok,
        Save,
        OkDontShow,
    }

    /// <summary>
    /// 3 buttons Don't show again, OK and Cancel.
    /// </summary>
    public partial class OkCancel : UserControl
    {
        public static readonly DependencyProperty OkButtonProperty = DependencyProperty.Register("OkButton", typeof(OkButton), typeof(OkCancel), new PropertyMetadata(OkButton.Ok));
        public OkButton OkButton
        {
            get { return (OkButton)GetValue(OkButtonProperty); }
            set { SetValue(OkButtonProperty, value); }
        }

        /// <summary>
        /// Despite its name this is a bool: true shows the Cancel button, and false collapses it so
        /// it takes no layout space.
        /// </summary>
        public static readonly DependencyProperty CancelButtonVisibilityProperty = DependencyProperty.Register("CancelButtonVisibility", typeof(bool), typeof(OkCancel), new PropertyMetadata(true));
        public bool CancelButtonVisibility
        {
            get { return (bool)GetValue(CancelButtonVisibilityProperty); }
            set { SetValue(CancelButtonVisibilityProperty, value); }
        }

        public static readonly DependencyProperty OkButtonEnabledProperty = DependencyProperty.Register("OkButtonEnabled", typeof(bool), typeof(OkCancel), new PropertyMetadata(true));
        public bool OkButtonEnabled
        {
            get { return (bool)GetValue(OkButtonEnabledProperty); }
            set
            {
                SetValue(OkButtonEnabledProperty, value);
                // Updates the button at once when set through this setter; values that reach the
                // property by another route, such as XAML, are copied to the button in the Loaded
                // handler.
                btnOk.IsEnabled = value;
            }
        }

        /// <summary>
        /// Bubbling, so a handler attached on any ancestor element receives the click.
        /// </summary>
        public static readonly RoutedEvent DontShowClickEvent = EventManager.RegisterRoutedEvent("DontShowClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OkCancel));
        public event RoutedEventHandler DontShowClick { add { AddHandler(DontShowClickEvent, value); } remove { RemoveHandler(DontShowClickEvent, value); } }

        public static readonly RoutedEvent OkClickEvent = EventManager.RegisterRoutedEvent("OkClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OkCancel));
        public event RoutedEventHandler OkClick { add{ AddHandler(OkClickEvent, value);} remove{ RemoveHandler(OkClickEvent, value);} }

        public static readonly RoutedEvent CancelClickEvent = EventManager.RegisterRoutedEvent("CancelClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OkCancel));
        public event RoutedEventHandler CancelClick { add { AddHandler(CancelClickEvent, value); } remove { RemoveHandler(CancelClickEvent, value); } }

        public OkCancel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The texts are chosen on load, once the OkButton set in XAML has been applied.
        /// </summary>
        private void _set_texts()
        {
            string dont_show = Application.Current.TryFindResource("Button.Ok.DoNotShowAgain") as string;
            // Starts empty, so an OkButton value outside the three listed cases leaves it non-null
            // and blanks the OK caption.
            string ok = string.Empty;
            switch (OkButton)
            {
                case OkButton.Ok:
                case OkButton.OkDontShow:
                    ok = Application.Current.TryFindResource("Button.Ok") as string;
                    break;

                case OkButton.Save:
                    ok = Application.Current.TryFindResource("Button.Save") as string;
                    break;
            }
            string cancel = Application.Current.TryFindResource("Button.Cancel") as string;

            // A missing resource, or one that is not a string, gives null, and the caption
            // declared in XAML is kept.
            if(dont_show != null)
                txtDontShow.Text = dont_show;
            if(ok != null)
                txtOk.Text = ok;
            if(cancel != null)
                txtCancel.Text = cancel;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(OkClickEvent));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelClickEvent));
        }

        private void btnDontShow_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(DontShowClickEvent));
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _set_texts();
            btnDontShow.Visibility = OkButton == OkButton.OkDontShow ? Visibility.Visible : Visibility.Collapsed;
            btnOk.IsEnabled = OkButtonEnabled;
            btnCancel.Visibility = CancelButtonVisibility ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
