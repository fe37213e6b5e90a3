/*
 * Code-behind for a duration input that offers a choice between a full duration and a specific
 * number typed into a text box. FullDurationEnabled reshapes the layout grid and can force the
 * specific choice. Duration reads the number back, with int.MaxValue standing for the full choice
 * or unparseable text. VerifyKey filters keystrokes so only digits, editing keys and the key after
 * Ctrl pass, and it raises EnterKeyPressed on Enter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// DurationBox.xaml 的互動邏輯
    /// </summary>
    public partial class DurationBox : UserControl
    {
        /// <summary>
        /// XAML and bindings write through SetValue and skip this setter, so
        /// FullDurationEnabledChanged calls the setter back. The inner SetValue then stores an
        /// equal value and does not fire the callback again. The default true raises no callback,
        /// so the grid starts as XAML declares it.
        /// </summary>
        public bool FullDurationEnabled
        {
            get { return (bool)GetValue(FullDurationEnabledProperty); }
            set
            {
                SetValue(FullDurationEnabledProperty, value);
                if (value)
                {
                    Grid.RowDefinitions[0].Height = new GridLength(20);
                    Grid.ColumnDefinitions[0].Width = new GridLength(15);
                }
                else
                {
                    // Collapses the first row and column to zero size, and checks the specific
                    // option so IsFull cannot remain true while the full choice is disabled.
                    Grid.RowDefinitions[0].Height = new GridLength(0);
                    Grid.ColumnDefinitions[0].Width = new GridLength(0);
                    rdoSpecificDuration.IsChecked = true;
                }
            }
        }
        public static readonly DependencyProperty FullDurationEnabledProperty =
            DependencyProperty.Register("FullDurationEnabled", typeof(bool), typeof(DurationBox), new PropertyMetadata(true, FullDurationEnabledChanged));

        private static void FullDurationEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DurationBox)d).FullDurationEnabled = (bool)e.NewValue;
        }

        public string FullDurationText
        {
            get { return (string)GetValue(FullDurationTextProperty); }
            set { SetValue(FullDurationTextProperty, value); }
        }
        public static readonly DependencyProperty FullDurationTextProperty =
            DependencyProperty.Register("FullDurationText", typeof(string), typeof(DurationBox), new PropertyMetadata("Full duration", FullDurationTextChanged));

        private static void FullDurationTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DurationBox)d).txbFullDurationDescription.Text = (string)e.NewValue;
        }

        public event RoutedEventHandler EnterKeyPressed
        {
            add { AddHandler(EnterKeyPressedEvent, value); }
            remove { RemoveHandler(EnterKeyPressedEvent, value); }
        }
        public static readonly RoutedEvent EnterKeyPressedEvent = EventManager.RegisterRoutedEvent(
            "EnterKeyPressed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DurationBox));

        public bool IsFull
        {
            get
            {
                return rdoFullDuration.IsChecked == true;
            }
            set
            {
                if (value) rdoFullDuration.IsChecked = true;
                else rdoSpecificDuration.IsChecked = true;
            }
        }
        public int Duration
        {
            get
            {
                int duration;
                // Returns int.MaxValue when the full option is selected or when the text fails to
                // parse with the current culture, such as empty text, "abc", or "99999999999"
                // (which overflows). "90" with the specific option checked yields 90.
                return (rdoSpecificDuration.IsChecked == true && int.TryParse(txtDuration.Text, out duration)) ? duration : int.MaxValue;
            }
            set
            {
                // Writes the text only; which radio button is checked stays as it was.
                txtDuration.Text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public DurationBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set when a Ctrl key event arrives. The next call then lets its key through unfiltered
        /// once and clears the flag, whether or not Ctrl is still held, so combinations such as
        /// Ctrl+V pass the filter.
        /// </summary>
        private bool m_IsCtrl = false;
        private void VerifyKey(object sender, KeyEventArgs e)
        {
            if (m_IsCtrl)
            {
                e.Handled = false;
                m_IsCtrl = false;
                return;
            }

            // Enter
            if (e.Key == Key.Return)
            {
                this.RaiseEvent(new RoutedEventArgs(EnterKeyPressedEvent));
                e.Handled = true;
            }
            // Ctrl
            else if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                m_IsCtrl = true;
                e.Handled = false;
            }
            // Digits and editing keys
            else if ((Key.D0 <= e.Key && e.Key <= Key.D9)
              || (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9)
              || e.Key == Key.Left
              || e.Key == Key.Right
              || e.Key == Key.Back
              || e.Key == Key.Home
              || e.Key == Key.End
              || e.Key == Key.Insert
              || e.Key == Key.Delete)
            {
                e.Handled = false;
            }
            else
            {
                // Every key not listed above, letters and punctuation included, is marked handled
                // and so is blocked.
                e.Handled = true;
            }
        }
    }
}
