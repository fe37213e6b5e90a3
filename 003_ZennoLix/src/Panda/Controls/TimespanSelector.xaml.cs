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
        private TimeSpan m_CustomSpan;
        /// <summary>
        /// Keys are the ComboBoxItem instances, so only the preset items are found; typed text
        /// never matches.
        /// </summary>
        private Dictionary<Object, TimeSpan> m_SpanMap = new Dictionary<Object, TimeSpan>();
        /// <summary>
        /// Before a successful Validate of typed text, this returns a zero span.
        /// </summary>
        public TimeSpan Timespan
        {
            get
            {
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
            if (!txt.Contains(":"))
            {
                // Bare text is treated as minutes. Example: "45" becomes "0:45", which parses as
                // 45 minutes. "1:30" parses as 1h30m.
                txt = "0:" + txt;
            }
            TimeSpan span;
            bool result = TimeSpan.TryParse(txt, out span);
            // Accepts 10 minutes up to 23:59:59. Anything else resets to the first preset (10
            // minutes) and reports false.
            if (!result || span > new TimeSpan(23, 59, 59) || span < new TimeSpan(0, 10, 0))
            {
                // Items[0] must exist; the constructor always adds eight presets.
                this.ComboBox.SelectedItem = this.ComboBox.Items[0];
                return false;
            }
            this.m_CustomSpan = span;
            return true;
        }

        private string _span_tostring_human(TimeSpan span)
        {
            // Localized unit words come from application resources, with the English words as
            // fallback.
            string str1 = Application.Current.TryFindResource("Text.Second") as string;
            string str2 = Application.Current.TryFindResource("Text.Seconds") as string;
            string str3 = Application.Current.TryFindResource("Text.Minute") as string;
            string str4 = Application.Current.TryFindResource("Text.Minutes") as string;
            string str5 = Application.Current.TryFindResource("Text.Hour") as string;
            string str6 = Application.Current.TryFindResource("Text.Hours") as string;
            if (str1 == null)
                str1 = "second";
            if (str2 == null)
                str2 = "seconds";
            if (str3 == null)
                str3 = "minute";
            if (str4 == null)
                str4 = "minutes";
            if (str5 == null)
                str5 = "hour";
            if (str6 == null)
                str6 = "hours";
            string str7 = " " + str1;
            string str8 = " " + str2;
            string str9 = " " + str3;
            string str10 = " " + str4;
            string str11 = " " + str5;
            string str12 = " " + str6;
            StringBuilder stringBuilder = new StringBuilder();
            if (span.Hours > 0)
            {
                stringBuilder.Append(span.Hours);
                stringBuilder.Append(span.Hours > 1 ? str12 : str11);
            }
            if (span.Minutes > 0)
            {
                if (stringBuilder.Length > 0)
                    stringBuilder.Append(" ");
                stringBuilder.Append(span.Minutes);
                stringBuilder.Append(span.Minutes > 1 ? str10 : str9);
            }
            // Seconds are listed only after hours or minutes when nonzero. A span with no hours or
            // minutes always prints its seconds, so zero gives "0 second". Days are ignored.
            if (stringBuilder.Length > 0)
            {
                if (span.Seconds > 0)
                {
                    stringBuilder.Append(" ");
                    stringBuilder.Append(span.Seconds);
                    stringBuilder.Append(span.Seconds > 1 ? str8 : str7);
                }
            }
            else
            {
                stringBuilder.Append(span.Seconds);
                stringBuilder.Append(span.Seconds > 1 ? str8 : str7);
            }
            return stringBuilder.ToString();
        }
    }
}
