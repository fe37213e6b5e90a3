/*
 * Code-behind for a user control that loads its XAML and exposes a ShowTypeImage dependency
 * property for its markup and its parent to bind.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// CtrlInteractivityPresentationSetting.xaml 的互動邏輯
    /// </summary>
    public partial class CtrlInteractivityPresentationSetting : UserControl
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is raised only when at least one handler is attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }


        public CtrlInteractivityPresentationSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered as a dependency property so bindings and styles can set it; it is true until
        /// something sets it.
        /// </summary>
        public static readonly DependencyProperty ShowTypeImageProperty =
            DependencyProperty.Register("ShowTypeImage", typeof(bool), typeof(CtrlInteractivityPresentationSetting), new PropertyMetadata(true));
        /// <summary>
        /// The wrapper reads and writes through the property system, so it and any binding see the
        /// same value.
        /// </summary>
        public bool ShowTypeImage
        {
            get { return (bool)GetValue(ShowTypeImageProperty); }
            set { SetValue(ShowTypeImageProperty, value); }
        }
    }
}
