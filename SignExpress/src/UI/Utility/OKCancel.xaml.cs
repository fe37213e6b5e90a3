/*
 * A reusable OK/Cancel button pair that turns clicks on its two inner buttons into its own
 * bubbling routed events, OkClick and CancelClick, so a hosting window can handle them from markup
 * without reaching into the control. OKIsEnabled is a dependency property that defaults to true.
 */
using System.Windows;
using System.Windows.Controls;

namespace SignExpress.UI.Utility
{
    public partial class OKCancel : UserControl
    {
        public OKCancel()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty OKIsEnabledProperty =
            DependencyProperty.Register(
                "OKIsEnabled",
                typeof(bool),
                typeof(OKCancel),
                new PropertyMetadata(true));


        /// <summary>
        /// CLR wrapper over OKIsEnabledProperty. Bindings and styles go through the dependency
        /// property and not through this setter.
        /// </summary>
        public bool OKIsEnabled
        {
            get { return (bool)GetValue(OKIsEnabledProperty); }
            set { SetValue(OKIsEnabledProperty, value); }
        }


        // Provide CLR accessors for the event

        public event RoutedEventHandler OkClick
        {
            // Handlers are stored by the routed event system, so they also see OkClick bubbling up
            // from this control.
            add { AddHandler(OkClickEvent, value); }
            remove { RemoveHandler(OkClickEvent, value); }
        }

        public event RoutedEventHandler CancelClick
        {
            add { AddHandler(CancelClickEvent, value); }
            remove { RemoveHandler(CancelClickEvent, value); }
        }


        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // A fresh OkClickEvent is raised from this control, so ancestors can listen for
            // OkClick specifically rather than for any button Click bubbling up.
            RaiseEvent(new RoutedEventArgs(OkClickEvent));
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // The Cancel counterpart of the OK handler, raising CancelClickEvent from this
            // control.
            RaiseEvent(new RoutedEventArgs(CancelClickEvent));
        }


        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent OkClickEvent = EventManager.RegisterRoutedEvent
            ("OkClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OKCancel));

        public static readonly RoutedEvent CancelClickEvent = EventManager.RegisterRoutedEvent
            ("CancelClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(OKCancel));
    }
}
