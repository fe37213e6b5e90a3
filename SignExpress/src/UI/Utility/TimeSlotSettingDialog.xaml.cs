/*
 * Edits one WrapTimeSlotInfo in a modal dialog. The caller passes the names of other time slots,
 * calls InitInfo with the slot and a mode before showing the dialog, and reads Info back when
 * DialogResult is true. The default slot only edits its optional screen-off period, kept in
 * ExtraInfo. Other slots edit name, display mode, hours and a weekly, monthly or specific-day
 * schedule. Control handlers raise OKIsEnable so the OK state is re-evaluated, and they keep
 * paired time and date pickers consistent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Interaction logic for TimeSlotSettingDialog.xaml
    /// </summary>
    public partial class TimeSlotSettingDialog : Window, INotifyPropertyChanged
    {
        public enum EditMode { Create, Modify };
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// Record the exist timslot names.
        /// If you are modify the name of a timeslot, the name field must be different with any else timeslots you entered
        /// When the user enter a new timeslot, the name field also must be different
        /// </summary>
        List<String> _existTimeslotNames;

        /// <summary>
        /// Derived from the mode set in InitInfo; InitInfo raises its change notice because the
        /// mode is not known at construction.
        /// </summary>
        public Boolean IsCreateMode
        {
            get
            {
                return _mode == EditMode.Create;
            }
        }



        public TimeSlotSettingDialog(List<String> existTimeslotNames = null)
        {
            InitializeComponent();

            this._existTimeslotNames = existTimeslotNames;
        }

        Adapter.WrapTimeSlotInfo _info = null;
        EditMode _mode = EditMode.Create;

        /// <summary>
        /// Must be called before the dialog is shown: the validation, _updateInfo and the radio
        /// handlers all read Info, which stays null until this runs.
        /// </summary>
        public void InitInfo(Adapter.WrapTimeSlotInfo info, EditMode mode)
        {
            _info = info;
            _mode = mode;

            OnPropertyChanged("IsCreateMode");
            OnPropertyChanged("OKIsEnable");

            // A slot without an ExtraInfo gets a fresh one with a new Guid and AllTimes off, so
            // the screen-off pickers below always have times to show. HasExtraInfo stays false
            // until _updateInfo turns it on.
            if (_info.ExtraInfo == null)
            {
                _info.HasExtraInfo = false;

                var ts = new ZennoLix.Sign.Manager.Utility.TimeSlotInfo(Guid.NewGuid());
                ts.AllTimes = false;

                _info.ExtraInfo = new Adapter.WrapTimeSlotInfo(ts);
            }

            // DataContext is set after ExtraInfo exists, so bindings into it resolve on the first
            // pass.
            this.DataContext = _info;

            timeBegin2.Value = _info.Content.BeginTime;
            timeEnd2.Value = _info.Content.EndTime;

            timeScreenOffBegin2.Value = _info.ExtraInfo.Content.BeginTime;
            timeScreenOffEnd2.Value = _info.ExtraInfo.Content.EndTime;


            // Loads the stored schedule into the day checkboxes, monthly text or date pickers,
            // which are not bound to the model.
            _updateUIScheduleTypeDetail();
        }



        public Adapter.WrapTimeSlotInfo Info { get { return _info; } }

        /// <summary>
        /// Weekly needs at least one ticked day. Monthly needs at least one parsed day, each from 1
        /// to 31, so "0,5" or "32" disables OK. Specific day needs both dates picked.
        /// </summary>
        public Boolean OKIsEnable
        {
            get
            {
                if (Info == null)
                    return false;

                // If none of the three schedule radio buttons is checked, no rule applies and OK
                // stays enabled.
                var result = true;

                if (radioBtnWeekly.IsChecked == true)
                {
                    var list = _getCheckedWDay();

                    result &= list.Count > 0;
                }
                else if (radioBtnMonthly.IsChecked == true)
                {
                    var list = _getEnteredMDay();

                    result &= list.Count > 0;

                    foreach (var i in list)
                        result &= i > 0 && i <= 31;
                }
                else if (radioBtnSpecificDay.IsChecked == true)
                {
                    result &= pickerDateBegin.SelectedDate != null && pickerDateEnd.SelectedDate != null;
                }

                return result;
            }
        }

        void _updateUIScheduleTypeDetail()
        {
            if (Info == null)
                return;

            // A default slot has no schedule of its own, so its schedule controls keep their XAML
            // defaults.
            if (Info.Content.IsDefault)
                return;

            // Only the controls for the stored schedule type are filled; the other types' controls
            // keep their defaults.
            switch (Info.Content.ScheduleType)
            {
                case ZennoLix.Sign.Model.TimeSlotMode.Weekly:
                    var list2 = Info.Content.WorkWDay;

                    ckSun.IsChecked = list2.Contains(DayOfWeek.Sunday);
                    ckMon.IsChecked = list2.Contains(DayOfWeek.Monday);
                    ckTue.IsChecked = list2.Contains(DayOfWeek.Tuesday);
                    ckWed.IsChecked = list2.Contains(DayOfWeek.Wednesday);
                    ckThu.IsChecked = list2.Contains(DayOfWeek.Thursday);
                    ckFri.IsChecked = list2.Contains(DayOfWeek.Friday);
                    ckSat.IsChecked = list2.Contains(DayOfWeek.Saturday);

                    break;

                case ZennoLix.Sign.Model.TimeSlotMode.Monthly:
                    var list1 = Info.Content.WorkMDay;

                    tbMonthlyDay.Text = ZennoLix.Sign.Utility.CommonAPIs.ConvertToRangeExpansion(list1);

                    break;

                case ZennoLix.Sign.Model.TimeSlotMode.SpecificDay:
                    pickerDateBegin.SelectedDate = Info.Content.BeginDate;
                    pickerDateEnd.SelectedDate = Info.Content.EndDate;

                    break;
            }
        }

        /// <summary>
        /// Copies control state into Info.Content after validation. It returns false only when no
        /// Info was set, and that value becomes the DialogResult.
        /// </summary>
        Boolean _updateInfo()
        {
            if (Info == null)
                return false;

            // For the default slot only the screen-off period is saved. Unticking the box removes
            // ExtraInfo altogether, and ticking it copies both times with seconds dropped.
            if (Info.Content.IsDefault)
            {
                if (ckboxScreenOff.IsChecked.Value)
                {
                    Info.HasExtraInfo = true;

                    var beginTime = new TimeSpan(
                        timeScreenOffBegin2.Value.Hours,
                        timeScreenOffBegin2.Value.Minutes,
                        0
                    );
                    var endTime = new TimeSpan(
                        timeScreenOffEnd2.Value.Hours,
                        timeScreenOffEnd2.Value.Minutes,
                        0
                    );

                    Info.ExtraInfo.Content.BeginTime = beginTime;
                    Info.ExtraInfo.Content.EndTime = endTime;
                }
                else
                {
                    Info.HasExtraInfo = false;
                    Info.ExtraInfo = null;
                }
            }
            else
            {
                Info.Content.Name = tbName.Text;
                Info.Content.IsScreenOff = radioBtnScreenOff.IsChecked.Value;
                Info.Content.AllTimes = ckAllTimes.IsChecked.Value;

                // With AllTimes on, the stored begin and end times are left as they were rather
                // than cleared.
                if (!Info.Content.AllTimes)
                {
                    // Seconds are discarded, so a picker value of 08:30:45 is stored as 08:30:00.
                    Info.Content.BeginTime = new TimeSpan(timeBegin2.Value.Hours, timeBegin2.Value.Minutes, 0);
                    Info.Content.EndTime = new TimeSpan(timeEnd2.Value.Hours, timeEnd2.Value.Minutes, 0);
                }


                if (radioBtnWeekly.IsChecked == true)
                {
                    Info.Content.ScheduleType = ZennoLix.Sign.Model.TimeSlotMode.Weekly;
                    Info.Content.WorkWDay = _getCheckedWDay();
                }
                else if (radioBtnMonthly.IsChecked == true)
                {
                    Info.Content.ScheduleType = ZennoLix.Sign.Model.TimeSlotMode.Monthly;
                    Info.Content.WorkMDay = _getEnteredMDay();
                }
                else if (radioBtnSpecificDay.IsChecked == true)
                {
                    Info.Content.ScheduleType = ZennoLix.Sign.Model.TimeSlotMode.SpecificDay;
                    // Relies on both dates being picked, which OKIsEnable requires for this
                    // schedule type.
                    Info.Content.BeginDate = pickerDateBegin.SelectedDate.Value;
                    Info.Content.EndDate = pickerDateEnd.SelectedDate.Value;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the ticked days in Sunday-to-Saturday order; the list is empty when none is
        /// ticked.
        /// </summary>
        List<DayOfWeek> _getCheckedWDay()
        {
            var list = new List<DayOfWeek>();

            if (ckSun.IsChecked == true)
                list.Add(DayOfWeek.Sunday);

            if (ckMon.IsChecked == true)
                list.Add(DayOfWeek.Monday);

            if (ckTue.IsChecked == true)
                list.Add(DayOfWeek.Tuesday);

            if (ckWed.IsChecked == true)
                list.Add(DayOfWeek.Wednesday);

            if (ckThu.IsChecked == true)
                list.Add(DayOfWeek.Thursday);

            if (ckFri.IsChecked == true)
                list.Add(DayOfWeek.Friday);

            if (ckSat.IsChecked == true)
                list.Add(DayOfWeek.Saturday);

            return list;
        }

        /// <summary>
        /// Parsing is left to ParseRangeExpansion; the result is not range-checked here, and
        /// OKIsEnable rejects entries outside 1 to 31.
        /// </summary>
        List<int> _getEnteredMDay()
        {
            var list = ZennoLix.Sign.Utility.CommonAPIs.ParseRangeExpansion(tbMonthlyDay.Text);

            return list;
        }

        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            var result = true;


            // Name rules apply only to presentation slots; a screen-off slot may have an empty or
            // repeated name. The check reads the wrapper's Name and IsScreenOff, before
            // _updateInfo writes tbName into Content.
            if (!_info.IsScreenOff)
            {
                if (String.IsNullOrEmpty(_info.Name))
                {
                    MessageBox.Show("Please enter the event name!!!");
                    result = false;
                }
                else if (_existTimeslotNames != null && _existTimeslotNames.Contains(_info.Name))
                {
                    MessageBox.Show("The event name \"" + _info.Name + "\" already exists. Please use another name!!!");
                    result = false;
                }
            }


            // A failed check leaves the dialog open so the user can correct the name.
            if (result)
            {
                DialogResult = _updateInfo();

                this.Close();
            }
        }


        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;

            this.Close();
        }

        private void pickerDateBegin_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            _adjustDate();
            OnPropertyChanged("OKIsEnable");
        }

        private void pickerDateEnd_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            _adjustDate();
            OnPropertyChanged("OKIsEnable");
        }

        /// <summary>
        /// Keeps a pair of time pickers from holding the same hour and minute. When they match, the
        /// end moves one hour later and wraps past midnight. For example, begin and end at 23:30
        /// give 24:30, whose Days is 1, so one day is taken off and the end becomes 00:30.
        /// </summary>
        void _adjustTime(ref ZennoLix.Sign.UI.Controls.TimePicker pickerBegin, ref ZennoLix.Sign.UI.Controls.TimePicker pickerEnd)
        {
            var timeBegin = pickerBegin.Value;
            var timeEnd = pickerEnd.Value;

            var begin = new TimeSpan(pickerBegin.Value.Hours, pickerBegin.Value.Minutes, 0);
            var end = new TimeSpan(pickerEnd.Value.Hours, pickerEnd.Value.Minutes, 0);

            if (begin.Equals(end))
            {
                end += new TimeSpan(1, 0, 0);

                if (end.Days > 0)
                    end -= new TimeSpan(1, 0, 0, 0);

                pickerEnd.Value = end;
            }
        }

        /// <summary>
        /// Does nothing until both dates are picked. A picked date equal to the DateTime minimum or
        /// maximum is replaced with today. An end before the begin is moved up to the begin, so
        /// begin on day 10 and end on day 5 leaves both on day 10. Assigning SelectedDate can raise
        /// SelectedDateChanged again; on that pass the dates are already in order.
        /// </summary>
        void _adjustDate()
        {
            if (pickerDateBegin.SelectedDate == null || pickerDateEnd.SelectedDate == null)
                return;

            DateTime dateBegin = pickerDateBegin.SelectedDate.Value;
            DateTime dateEnd = pickerDateEnd.SelectedDate.Value;


            if (dateBegin.Date == DateTime.MinValue.Date || dateBegin.Date == DateTime.MaxValue.Date)
            {
                dateBegin = DateTime.Today;

                pickerDateBegin.SelectedDate = dateBegin;
            }

            if (dateEnd.Date == DateTime.MinValue.Date || dateEnd.Date == DateTime.MaxValue.Date)
            {
                dateEnd = DateTime.Today;

                pickerDateEnd.SelectedDate = dateEnd;
            }


            if (dateBegin > dateEnd)
                pickerDateEnd.SelectedDate = dateBegin;
        }

        private void ckWeekDay_Click(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("OKIsEnable");
        }

        private void tbMonthlyDay_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnPropertyChanged("OKIsEnable");
        }

        private void radioBtnScheduleType_Click(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged("OKIsEnable");
        }

        /// <summary>
        /// The presentation and screen-off radio handlers both copy the screen-off state into Info,
        /// because OKCancel_OkClick reads it there to decide whether the name rules apply.
        /// </summary>
        private void radioBtnPresentation_Click(object sender, RoutedEventArgs e)
        {
            Info.IsScreenOff = radioBtnScreenOff.IsChecked.Value;
        }

        private void radioBtnScreenOff_Click(object sender, RoutedEventArgs e)
        {
            Info.IsScreenOff = radioBtnScreenOff.IsChecked.Value;
        }

        /// <summary>
        /// Begin and end handlers adjust the same pair, so whichever picker changes, the end is the
        /// one moved. The screen-off pair below is adjusted on its own.
        /// </summary>
        private void timeBegin2_ValueChange(object sender, RoutedEventArgs e)
        {
            _adjustTime(ref timeBegin2, ref timeEnd2);
        }

        private void timeEnd2_ValueChange(object sender, RoutedEventArgs e)
        {
            _adjustTime(ref timeBegin2, ref timeEnd2);
        }

        private void timeScreenOffEnd2_ValueChange(object sender, RoutedEventArgs e)
        {
            _adjustTime(ref timeScreenOffBegin2, ref timeScreenOffEnd2);
        }

        private void timeScreenOffBegin2_ValueChange(object sender, RoutedEventArgs e)
        {
            _adjustTime(ref timeScreenOffBegin2, ref timeScreenOffEnd2);
        }
    }
}
