/*
 * WPF volume control wrapping the slider m_Slider. It shows the numeric text only while the mouse
 * is over the slider, and it picks one of four icons by value range. Clicking the icon toggles
 * mute and remembers the volume in use before muting. Every slider change, including one made by
 * the mute toggle, raises the bubbling ValueChanged event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// VolumeSlider.xaml 的互動邏輯
    /// </summary>
    public partial class VolumeSlider : UserControl
    {
        /// <summary>
        /// Stays null until the first mute by click; unmuting restores this value, or Maximum when
        /// it is still null.
        /// </summary>
        private int? m_PreviousValue = null;

        #region "Routed Event"

        #region "ValueChanged"
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(VolumeSlider));

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }
        #endregion

        #endregion
        #region "public Member Function"

        public int Value
        {
            get
            {
                // Truncates the slider's double value, so 45.7 reads as 45.
                return (int)this.m_Slider.Value;
            }
            set
            {
                this.m_Slider.Value = value;
            }
        }

        #endregion
        #region "constructor"
        public VolumeSlider()
        {
            InitializeComponent();
            txtValue.Visibility = Visibility.Collapsed;
        }
        #endregion
        #region "private Member Functions"

        private void m_Slider_MouseEnter(object sender, MouseEventArgs e)
        {
            this.txtValue.Visibility = Visibility.Visible;
        }
        private void m_Slider_MouseLeave(object sender, MouseEventArgs e)
        {
            this.txtValue.Visibility = Visibility.Collapsed;
        }
        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A value of zero counts as muted even when the slider was dragged there. For example,
            // clicking at 40 stores 40 and sets 0, and a second click restores 40. Dragging to 0
            // before any click and then clicking jumps to Maximum.
            if (this.Value == 0)
            {
                if (this.m_PreviousValue == null)
                {
                    this.Value = (int)this.m_Slider.Maximum;
                }
                else
                {
                    this.Value = (int)this.m_PreviousValue;
                }
            }
            else
            {
                this.m_PreviousValue = this.Value;
                this.Value = 0;
            }
        }
        #endregion

        private void m_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Exactly one icon is visible for any value: mute at 0 or below, then below 33, then
            // below 66, and the last icon from 66 upward.
            this.imgMute.Visibility = (this.m_Slider.Value <= 0) ? Visibility.Visible : Visibility.Collapsed;
            this.imgVolume1.Visibility = (this.m_Slider.Value > 0 && this.m_Slider.Value < 33) ? Visibility.Visible : Visibility.Collapsed;
            this.imgVolume33.Visibility = (this.m_Slider.Value >= 33 && this.m_Slider.Value < 66) ? Visibility.Visible : Visibility.Collapsed;
            this.imgVolume66.Visibility = (this.m_Slider.Value >= 66) ? Visibility.Visible : Visibility.Collapsed;

            // Raised for both user and programmatic changes, so parent elements also see changes
            // made through the Value setter.
            this.RaiseEvent(new RoutedEventArgs(VolumeSlider.ValueChangedEvent, this));
        }
    }
}
