/*
 * Shows or hides the content presenter from ShowDetail. The constructor collapses it to match the
 * default false, and every later change of ShowDetail sets its visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// A side panel that folds away: the toggle on its edge shows or hides OpenPanelContent.
    /// </summary>
    public partial class ShowHidePanel : UserControl
    {
        /// <summary>
        /// Not two-way by default, so a binding that must receive the toggle's state needs
        /// Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty ShowDetailProperty = DependencyProperty.Register(
            "ShowDetail", typeof(bool), typeof(ShowHidePanel), new PropertyMetadata(false, _show_detail_changed));

        public bool ShowDetail
        {
            get { return (bool)GetValue(ShowDetailProperty); }
            set { SetValue(ShowDetailProperty, value); }
        }

        public static readonly DependencyProperty OpenPanelContentProperty = DependencyProperty.Register(
            "OpenPanelContent", typeof(FrameworkElement), typeof(ShowHidePanel), new PropertyMetadata(null));

        /// <summary>
        /// What the open panel shows.
        /// </summary>
        public FrameworkElement OpenPanelContent
        {
            get { return (FrameworkElement)GetValue(OpenPanelContentProperty); }
            set { SetValue(OpenPanelContentProperty, value); }
        }

        public ShowHidePanel()
        {
            InitializeComponent();
            // The callback fires only on a change, so the default false never reaches it; the
            // collapse here covers that start.
            presenterContent.Visibility = Visibility.Collapsed;
        }

        private static void _show_detail_changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (ShowHidePanel)d;
            panel.presenterContent.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
