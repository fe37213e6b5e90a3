/*
 * WPF user control for editing a time of day in two text boxes, hours and minutes, with a slider
 * that appears on hover only when SliderVisibility is true. Time is a DateTime offset from tick
 * zero, so it carries a duration since midnight, and 24:00 is stored as the start of the second
 * day. The Time getter reads the text boxes, and the setter writes both the boxes and the slider.
 * Slider changes assign Time in turn, so an edit on either side flows through both. Input is
 * limited to digits, and Validate raises a bubbling routed event for parent elements to handle.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for TimeSelector.xaml
    /// </summary>
    [ContentProperty("Time")]
    public partial class TimeSelector : UserControl
    {
        #region Static Member Variables

        /// <summary>
        /// Midnight of 1 January 0001, the zero point that every time in this control is measured
        /// from.
        /// </summary>
        private static readonly DateTime g_Time0 = new DateTime(0);

        #endregion

        #region Static Dependency Property Definition

        /// <summary>
        /// Defaults to false, in which case time_MouseEnter never shows the slider.
        /// </summary>
        public static readonly DependencyProperty SliderVisibilityProperty =
            DependencyProperty.Register("SliderVisibility", typeof(bool), typeof(TimeSelector), new PropertyMetadata(false));

        #endregion

        #region Routed Event Definition
        
        /// <summary>
        /// Bubbles up the element tree from this control when Validate is called.
        /// </summary>
        public static readonly RoutedEvent ValidateCallback = EventManager.RegisterRoutedEvent(
            "ValidateCallback", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimeSelector));

        public event RoutedEventHandler ValidateCallbackHandler
        {
            add { AddHandler(ValidateCallback, value); }
            remove { RemoveHandler(ValidateCallback, value); }
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {

        }

        #endregion

        public bool SliderVisibility
        {
            get
            {
                return (bool)GetValue(TimeSelector.SliderVisibilityProperty);
            }
            set
            {
                SetValue(TimeSelector.SliderVisibilityProperty, value);
            }
        }

        public DateTime Time
        {
            get
            {
                int hh = 0;
                int mm = 0;
                int ss = 0;

                // Unparsable or empty text leaves zero, so "" reads as 00. An hour above 24 reads
                // as 24, and hours or minutes past the day carry into day 2, as the setter expects.
                int.TryParse(this.hhtext.Text, out hh);
                int.TryParse(this.mmtext.Text, out mm);

                // Seconds are never read from the UI, so the result always has zero seconds.
                return g_Time0.AddHours(Math.Min(hh, 24)).AddMinutes(mm).AddSeconds(ss);
            }
            set
            {
                // Only values from 24:00 up to, but not including, 48:00 take this branch, and
                // they display the whole-hour count. For example, 25:30 shows "25" and "00", and
                // the slider is set to Maximum.
                TimeSpan span = value - g_Time0;
                if (span < new TimeSpan(2, 0, 0, 0) && span.TotalHours >= 24)
                {
                    this.hhtext.Text = Math.Floor(span.TotalHours).ToString("00");
                    this.mmtext.Text = "00";
                    this.slider.Value = this.slider.Maximum;
                    return;
                }
                // Here the day part is dropped and the slider tracks minutes since g_Time0. With
                // Maximum 100, 06:30 gives floor(390 * 100 / 1440) = 27.
                this.hhtext.Text = value.Hour.ToString("00");
                this.mmtext.Text = value.Minute.ToString("00");
                // Changing slider.Value raises slider_ValueChanged, which assigns Time again from
                // the slider's position, so the boxes can end up showing the slider-derived time.
                this.slider.Value = Math.Floor(span.TotalMinutes * this.slider.Maximum / 1440);
            }
        }

        public TimeSelector()
        {
            this.InitializeComponent();
        }

        public void Validate()
        {
            RaiseEvent(new RoutedEventArgs(ValidateCallback, this));
        }

        #region Event Handler

        private void time_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!this.SliderVisibility)
                return;
            this.slider.Visibility = System.Windows.Visibility.Visible;
        }

        private void slider_MouseLeave(object sender, MouseEventArgs e)
        {
            this.slider.Visibility = System.Windows.Visibility.Hidden;
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Scales the slider position to minutes of the day. With Maximum 100, a value of 50
            // gives 720 minutes, which is 12:00, and Maximum itself gives 1440 minutes, which is
            // the 24:00 case.
            this.Time = g_Time0 + new TimeSpan(0, (int)(this.slider.Value * 1440 / this.slider.Maximum), 0);
        }

        private void PreviewTextInputHandler(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !this._is_text_allowed(sender, e.Text);
        }

        private void PastingHandler(object sender, DataObjectPastingEventArgs e)
        {
            // A paste is accepted only when it carries string data made entirely of digits; every
            // other format is cancelled.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));
                if (!this._is_text_allowed(sender, text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        private bool _is_text_allowed(object sender, string text)
        {
            // An empty string passes, because TrueForAll is true for no characters, and
            // char.IsDigit accepts any Unicode decimal digit.
            return Array.TrueForAll(text.ToCharArray(), c => char.IsDigit(c));
        }

        #endregion

        private void PreviewKeyDownHandler(object sender, KeyEventArgs e)
        {
            // Space is stopped at key level as well as by the digit filter on text input.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

    }
}
