/*
 * A slider for an integer overscan amount that is replaced by a checkbox while the value is zero.
 * Checking the box jumps to the slider's maximum, and clicking the image resets the value to zero.
 * In both cases the value change moves the slider, whose ValueChanged handler refreshes the layout
 * and raises the control's own bubbling ValueChanged event.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for OverscanSlider.xaml
    /// </summary>
    public partial class OverscanSlider : UserControl
    {
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<int>), typeof(OverscanSlider));
        public event RoutedPropertyChangedEventHandler<int> ValueChanged { add { AddHandler(ValueChangedEvent, value); } remove { RemoveHandler(ValueChangedEvent, value); } }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(OverscanSlider), new PropertyMetadata(0, new PropertyChangedCallback(_on_value_property_changed)));
        private static void _on_value_property_changed(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            OverscanSlider dial = obj as OverscanSlider;
            if (dial == null)
                return;

            // Only moves the slider; the switch between panel and checkbox happens when the
            // slider's handler calls _refresh.
            dial.Slider.Value = (int)args.NewValue;
        }
        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); _refresh(); }
        }

        public OverscanSlider()
        {
            InitializeComponent();
            _refresh();
        }

        private void chkOverscan_Checked(object sender, RoutedEventArgs e)
        {
            Value = (int)Slider.Maximum;
        }

        private void _refresh()
        {
            // Zero hides the slider panel and shows an unchecked checkbox; Hidden keeps the layout
            // space, so the control does not resize.
            if (Value == 0)
            {
                chkOverscan.IsChecked = false;
                pnlSlider.Visibility = Visibility.Hidden;
                chkOverscan.Visibility = Visibility.Visible;
            }
            else
            {
                chkOverscan.Visibility = Visibility.Hidden;
                pnlSlider.Visibility = Visibility.Visible;
            }
            
        }

        private void Image_MouseUp(object sender, RoutedEventArgs e)
        {
            Value = 0;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (e.OldValue == e.NewValue)
                return;

            // The double is truncated, so a position of 3.7 stores 3; the property callback then
            // moves the slider to 3, which re-enters this handler once with 3.7 changing to 3.
            Value = (int)(e.NewValue);
            _refresh();
            RaiseEvent(new RoutedPropertyChangedEventArgs<int>((int)e.OldValue, (int)e.NewValue, ValueChangedEvent));
        }
    }
}
