/*
 * A WPF user control whose button opens a context menu underneath it; picking a menu item raises
 * one of four parameterless events. The item is identified by comparing its header text with four
 * configurable label properties, so the labels also act as the keys for dispatch. Four boolean
 * flags, all true by default, are exposed beside the labels for binding.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// AddSpecialItemButton.xaml 的交互逻辑
    /// </summary>
    public partial class AddSpecialItemButton : UserControl
    {
        /// <summary>
        /// Each event passes only this control as sender and carries no other data; all four are
        /// raised solely from MenuItem_Click.
        /// </summary>
        public event SelectWidgetEventHandler SelectWidgetEvent;
        public event AddVideoinEventHandler AddVideoinEvent;
        public event AddIPTVEventHandler AddIPTVEvent;
        public event AddWebMediaEventHandler AddWebMediaEvent;
        public delegate void SelectWidgetEventHandler(object sender);
        public delegate void AddVideoinEventHandler(object sender);
        public delegate void AddIPTVEventHandler(object sender);
        public delegate void AddWebMediaEventHandler(object sender);

        public AddSpecialItemButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The IsSupport flags default to true; no method in this class reads them, so they matter
        /// only to whatever binds to them.
        /// </summary>
        public static readonly DependencyProperty IsSupportWidgetProperty =
            DependencyProperty.Register("IsSupportWidget",
                typeof(bool), typeof(AddSpecialItemButton), new PropertyMetadata(true));
        public bool IsSupportWidget
        {
            get => (bool)GetValue(IsSupportWidgetProperty);
            set => SetValue(IsSupportWidgetProperty, value);
        }

        public static readonly DependencyProperty IsSupportVideoinProperty =
            DependencyProperty.Register("IsSupportVideoin",
                typeof(bool), typeof(AddSpecialItemButton), new PropertyMetadata(true));
        public bool IsSupportVideoin
        {
            get => (bool)GetValue(IsSupportVideoinProperty);
            set => SetValue(IsSupportVideoinProperty, value);
        }

        public static readonly DependencyProperty IsSupportIPTVProperty =
            DependencyProperty.Register("IsSupportIPTV",
                typeof(bool), typeof(AddSpecialItemButton), new PropertyMetadata(true));
        public bool IsSupportIPTV
        {
            get => (bool)GetValue(IsSupportIPTVProperty);
            set => SetValue(IsSupportIPTVProperty, value);
        }

        public static readonly DependencyProperty IsSupportWebMediaProperty =
            DependencyProperty.Register("IsSupportWebMedia",
                typeof(bool), typeof(AddSpecialItemButton), new PropertyMetadata(true));
        public bool IsSupportWebMedia
        {
            get => (bool)GetValue(IsSupportWebMediaProperty);
            set => SetValue(IsSupportWebMediaProperty, value);
        }


        /// <summary>
        /// Each menuText value is both a label and the string MenuItem_Click matches headers
        /// against, so renaming a label changes which header raises its event.
        /// </summary>
        public static readonly DependencyProperty menuTextWidgetProperty =
            DependencyProperty.Register("menuTextWidget", typeof(string),
                typeof(AddSpecialItemButton), new PropertyMetadata("Widget"));
        public string menuTextWidget
        {
            get => (string)GetValue(menuTextWidgetProperty);
            set => SetValue(menuTextWidgetProperty, value);
        }

        public static readonly DependencyProperty menuTextVideoinProperty =
            DependencyProperty.Register("menuTextVideoin", typeof(string),
                typeof(AddSpecialItemButton), new PropertyMetadata("A/V input"));
        public string menuTextVideoin
        {
            get => (string)GetValue(menuTextVideoinProperty);
            set => SetValue(menuTextVideoinProperty, value);
        }

        public static readonly DependencyProperty menuTextIPTVProperty =
            DependencyProperty.Register("menuTextIPTV", typeof(string),
                typeof(AddSpecialItemButton), new PropertyMetadata("IPTV"));
        public string menuTextIPTV
        {
            get => (string)GetValue(menuTextIPTVProperty);
            set => SetValue(menuTextIPTVProperty, value);
        }

        public static readonly DependencyProperty menuTextWebMediaProperty =
            DependencyProperty.Register("menuTextWebMedia", typeof(string),
                typeof(AddSpecialItemButton), new PropertyMetadata("WebMedia"));
        public string menuTextWebMedia
        {
            get => (string)GetValue(menuTextWebMediaProperty);
            set => SetValue(menuTextWebMediaProperty, value);
        }


        private void btnAddSpecial_Click(object sender, RoutedEventArgs e)
        {
            // A ContextMenu is not part of the control's visual tree and does not inherit its
            // DataContext; setting it to this lets bindings inside the menu reach the properties
            // above.
            btnAddSpecial.ContextMenu.DataContext = this;
            btnAddSpecial.ContextMenu.PlacementTarget = btnAddSpecial;
            btnAddSpecial.ContextMenu.Placement = PlacementMode.Bottom;
            // Opening the menu from code makes a normal left click show it, not only a right
            // click.
            btnAddSpecial.ContextMenu.IsOpen = true;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // e.Source is the element that raised the routed click, so one handler can serve every
            // item; clicks from anything other than a MenuItem are ignored.
            if (!(e.Source is MenuItem source)) return;

            // The match is an exact, case-sensitive comparison: a header of "IPTV" equals the
            // default menuTextIPTV and raises AddIPTVEvent, while "iptv" raises nothing. If two
            // labels are equal, only the first branch in this order fires.
            var name = source.Header.ToString();
            if (name == this.menuTextVideoin)
            {
                // With no subscriber, the null-conditional call does nothing and the click is
                // silently dropped.
                this.AddVideoinEvent?.Invoke(this);
            }
            else if (name == this.menuTextWidget)
            {
                this.SelectWidgetEvent?.Invoke(this);
            }
            else if (name == this.menuTextIPTV)
            {
                this.AddIPTVEvent?.Invoke(this);
            }
            else if (name == this.menuTextWebMedia)
            {
                this.AddWebMediaEvent?.Invoke(this);
            }
        }
    }
}
