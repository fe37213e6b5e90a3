/*
 * WPF control for choosing a duration from preset combo box items, from 10 minutes up to 12 hours,
 * or for typing a custom value. Timespan returns the preset mapped to the selected item. Otherwise
 * it returns the custom span stored by the last successful Validate call, so typed text takes
 * effect only after Validate runs. Validate accepts spans from 10 minutes to 23:59:59 and
 * otherwise resets the selection to the first preset. Item labels come from localized application
 * resources, with English words used as the fallback.
 */
using System.Windows.Controls;
using System.Windows;
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using System.Text;

namespace ZennoLix.Panda.Controls
{
    /// <summary>
    /// Interaction logic for TimeSpanSelector.xaml
    /// </summary>
    [ContentProperty("Timespan")]
    public partial class TimespanSelector : UserControl
    {
        /// <summary>
        /// Stays TimeSpan.Zero until Validate accepts some typed text, and keeps its value when a
        /// later Validate call rejects the text.
        /// </summary>
        private TimeSpan m_CustomSpan;
        /// <summary>
        /// Keyed by the ComboBoxItem instances created in the constructor, so only those exact
        /// items map to a preset.
        /// </summary>
        private Dictionary<Object, TimeSpan> m_SpanMap = new Dictionary<Object, TimeSpan>();
        public TimeSpan Timespan
        {
            get
            {
                // A selected preset always takes priority over a custom span.
                if (this.ComboBox.SelectedItem != null && this.m_SpanMap.ContainsKey(this.ComboBox.SelectedItem))
                {
                    return this.m_SpanMap[this.ComboBox.SelectedItem];
                }
                else
                {
                    return m_CustomSpan;
                }
            }
        }

        public TimespanSelector()
        {
            this.InitializeComponent();

            TimeSpan[] ary = new TimeSpan[]
            {
                new TimeSpan(0, 10, 0),
                new TimeSpan(0, 15, 0),
                new TimeSpan(0, 20, 0),
                new TimeSpan(0, 30, 0),
                new TimeSpan(1, 0, 0),
                new TimeSpan(2, 0, 0),
                new TimeSpan(6, 0, 0),
                new TimeSpan(12, 0, 0),
            };

            foreach (TimeSpan span in ary)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = _span_tostring_human(span);
                this.m_SpanMap.Add(item, span);
                this.ComboBox.Items.Add(item);
            }
        }

        public bool Validate()
        {
            if (this.ComboBox.SelectedItem != null && this.m_SpanMap.ContainsKey(this.ComboBox.SelectedItem))
            {
                return true;
            }

            string txt = this.ComboBox.Text;
            // Bare text is read as minutes: "15" becomes "0:15", which is 15 minutes, while "90"
            // becomes "0:90", which fails to parse because minutes must be under 60. "1:30" is
            // read as 1 hour 30 minutes.
            if (!txt.Contains(":"))
            {
                txt = "0:" + txt;
            }
            TimeSpan span;
            bool result = TimeSpan.TryParse(txt, out span);
            // Both a parse failure and an out-of-range span select the first item, so Timespan
            // then reads 10 minutes, and Validate returns false without touching m_CustomSpan.
            if (!result || span > new TimeSpan(23, 59, 59) || span < new TimeSpan(0, 10, 0))
            {
                this.ComboBox.SelectedItem = this.ComboBox.Items[0];
                return false;
            }
            this.m_CustomSpan = span;
            return true;
        }

        private string _span_tostring_human(TimeSpan span)
        {
            // A resource that is missing, or that is not a string, becomes null and then falls
            // back to the English word.
            string second = Application.Current.TryFindResource("Text.Second") as string;
            string seconds = Application.Current.TryFindResource("Text.Seconds") as string;
            string minute = Application.Current.TryFindResource("Text.Minute") as string;
            string minutes = Application.Current.TryFindResource("Text.Minutes") as string;
            string hour = Application.Current.TryFindResource("Text.Hour") as string;
            string hours = Application.Current.TryFindResource("Text.Hours") as string;
            if (second == null)
                second = "second";
            if (seconds == null)
                seconds = "seconds";
            if (minute == null)
                minute = "minute";
            if (minutes == null)
                minutes = "minutes";
            if (hour == null)
                hour = "hour";
            if (hours == null)
                hours = "hours";
            string secondSuffix = " " + second;
            string secondsSuffix = " " + seconds;
            string minuteSuffix = " " + minute;
            string minutesSuffix = " " + minutes;
            string hourSuffix = " " + hour;
            string hoursSuffix = " " + hours;
            StringBuilder stringBuilder = new StringBuilder();
            // Uses the Hours, Minutes and Seconds components, not the totals, so any whole days
            // are left out. For example, 1:30:00 gives "1 hour 30 minutes" and 12:00:00 gives "12
            // hours".
            if (span.Hours > 0)
            {
                stringBuilder.Append(span.Hours);
                stringBuilder.Append(span.Hours > 1 ? hoursSuffix : hourSuffix);
            }
            if (span.Minutes > 0)
            {
                if (stringBuilder.Length > 0)
                    stringBuilder.Append(" ");
                stringBuilder.Append(span.Minutes);
                stringBuilder.Append(span.Minutes > 1 ? minutesSuffix : minuteSuffix);
            }
            if (stringBuilder.Length > 0)
            {
                if (span.Seconds > 0)
                {
                    stringBuilder.Append(" ");
                    stringBuilder.Append(span.Seconds);
                    stringBuilder.Append(span.Seconds > 1 ? secondsSuffix : secondSuffix);
                }
            }
            else
            {
                // Seconds are written only when no hour or minute part was written, so a zero span
                // gives "0 second", because the plural form needs a count above 1.
                stringBuilder.Append(span.Seconds);
                stringBuilder.Append(span.Seconds > 1 ? secondsSuffix : secondSuffix);
            }
            return stringBuilder.ToString();
        }
    }
}
