/*
 * Shows Value as two combo boxes whose selected index is the hour and the minute, and turns a
 * user's pick back into Value. Every change of Value, bound or picked, passes through
 * _value_changed, which reselects both boxes under _syncing and then raises ValueChange. While
 * _syncing is set the selection handler does nothing, so reselecting does not feed back into
 * Value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// Picks a time of day as hour and minute. Value holds it; each change of Value, by the user
    /// or in code, raises ValueChange with the old and new time.
    /// </summary>
    public partial class TimePicker : UserControl
    {
        private bool _syncing;

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(TimeSpan), typeof(TimePicker),
            new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, _value_changed));

        public TimeSpan Value
        {
            get { return (TimeSpan)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly RoutedEvent ValueChangeEvent = EventManager.RegisterRoutedEvent(
            "ValueChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimePicker));

        /// <summary>
        /// The event args are TimePickerValueChangeEventArgs.
        /// </summary>
        public event RoutedEventHandler ValueChange
        {
            add { AddHandler(ValueChangeEvent, value); }
            remove { RemoveHandler(ValueChangeEvent, value); }
        }

        public TimePicker()
        {
            InitializeComponent();
            // Enum.GetValues lists members by value, so the item at index n must stand for hour or
            // minute n.
            cbHour.ItemsSource = Enum.GetValues(typeof(HourValues)).Cast<Enum>().Select(_description).ToList();
            cbMinute.ItemsSource = Enum.GetValues(typeof(MinuteValues)).Cast<Enum>().Select(_description).ToList();
            _show(Value);
        }

        private static string _description(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var description = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return description.Description;
        }

        private void _show(TimeSpan time)
        {
            _syncing = true;
            // A Value of 14:05:30 selects index 14 and index 5; the seconds are not shown.
            cbHour.SelectedIndex = time.Hours;
            cbMinute.SelectedIndex = time.Minutes;
            _syncing = false;
        }

        private static void _value_changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (TimePicker)d;
            picker._show((TimeSpan)e.NewValue);
            // Raised after the boxes already show the new time.
            picker.RaiseEvent(new TimePickerValueChangeEventArgs(ValueChangeEvent, picker)
            {
                OldTime = (TimeSpan)e.OldValue,
                NewTime = (TimeSpan)e.NewValue
            });
        }

        private void _selection_changed(object sender, SelectionChangedEventArgs e)
        {
            // A box with nothing selected (index -1) gives no time, so Value stays as it was.
            if (_syncing || cbHour.SelectedIndex < 0 || cbMinute.SelectedIndex < 0)
                return;

            // Seconds are kept, so only the hour and minute the user changed move.
            Value = new TimeSpan(cbHour.SelectedIndex, cbMinute.SelectedIndex, Value.Seconds);
            // Keeps the inner combo boxes' SelectionChanged from bubbling past the picker; parents
            // hear ValueChange instead.
            e.Handled = true;
        }
    }
}
