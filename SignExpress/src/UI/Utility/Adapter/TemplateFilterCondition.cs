/*
 * Holds the template filter a template picker applies: four groups of bit flags (resolution,
 * orientation, zone count, design type) chosen through boolean properties, plus visibility flags
 * for the resolution options. Every flag setter acts only on a real change, then raises
 * PropertyChanged for binding and, for filter flags, FilterConditionChanged so listeners can
 * re-run the filter. SetAcceptLayout seeds the condition from a target screen size, ResetCondition
 * clears it, and IsFilterOut tests one TaskFileInfo against all four groups. Within a group the
 * selected flags are ORed; across groups a task must pass every group, and a group with no flags
 * set passes everything.
 */
using System;
using System.ComponentModel;

using ZennoLix.Sign.Model;

namespace SignExpress.UI.Utility.Adapter
{
    /// <summary>
    /// Template filter condition class for TemplateInfo filter controlling.
    /// Change of condition may trigger FilterConditionChanged event.
    /// </summary>
    public class TemplateFilterCondition : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised once for each changed filter flag or SpecificOrientation change, so a call that
        /// changes several flags raises it several times.
        /// </summary>
        public delegate void FilterConditionChangedEventHandler(object sender, EventArgs arg);
        public event FilterConditionChangedEventHandler FilterConditionChanged;
        /// <summary>
        /// Invokes every attached handler synchronously with empty event arguments; nothing happens
        /// when no handler is attached.
        /// </summary>
        private void OnFilterConditionChanged()
        {
            if (FilterConditionChanged != null)
                FilterConditionChanged(this, new EventArgs());
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The name passed must match the public property exactly for bindings to refresh.
        /// </summary>
        private void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #region flags definition
        /// <summary>
        /// Each member above None is a single bit, so a field of this type can hold any combination
        /// of selected resolutions; None (zero) means nothing is selected and the group filters
        /// nothing.
        /// </summary>
        [Flags]
        private enum Resolution
        {
            None = 0 << 0,
            SD = 1 << 0,
            HD = 1 << 1,
            FullHD = 1 << 2,
            UltraHD_4K = 1 << 3,
            LegacySD = 1 << 4,
            Other = 1 << 5
        }
        [Flags]
        private enum Orientation
        {
            None = 0 << 0,
            Landscape = 1 << 0,
            Portrait = 1 << 1,
        }
        /// <summary>
        /// Design types are also single bits, so a template can match on more than one of them in
        /// _filter_design_type.
        /// </summary>
        [Flags]
        private enum DesignType
        {
            None = 0,
            Education = 1,
            Hospitality = 2,
            Retail = 4,
            QSR = 8,
        }
        /// <summary>
        /// The value for n zones is bit n-1, e.g. Count_3 = 4; only counts 1 to 5 can be selected.
        /// </summary>
        [Flags]
        private enum ZoneCount
        {
            None = 0,
            Count_1 = 1,
            Count_2 = 2,
            Count_3 = 4,
            Count_4 = 8,
            Count_5 = 16,
        }

        #endregion

        /// <summary>
        /// The four selection fields start at None, so a fresh condition lets every non-null task
        /// through.
        /// </summary>
        private Resolution  _resolution  = Resolution.None;
        private Orientation _orientation = Orientation.None;
        private ZoneCount   _zonecount   = ZoneCount.None;
        private DesignType  _designtype  = DesignType.None;

        /// <summary>
        /// Back SpecificOrientation and SpecificResolution; only SetAcceptLayout and ResetCondition
        /// change them.
        /// </summary>
        private bool _is_specific_orientation = false;
        private bool _is_specific_resolution  = false;

        /// <summary>
        /// Whether each resolution option is offered to the user. Inside this class they are only
        /// ever turned on, by SetAcceptLayout and SetResolutionOptionVisibility; ResetCondition
        /// leaves them as they are.
        /// </summary>
        private bool _showOptionSD             = false;
        private bool _showOptionLegacySD       = false;
        private bool _showOptionHD             = false;
        private bool _showOptionFullHD         = false;
        private bool _showOptionUltraHD        = false;
        private bool _showOptionOtherResolution = false;

        private bool _isInitFinished = false;
        /// <summary>
        /// Unlike the other properties, raises PropertyChanged on every set, even when the value is
        /// unchanged, and never raises FilterConditionChanged.
        /// </summary>
        public bool InitFinished
        {
            get { return _isInitFinished; }
            set
            {
                _isInitFinished = value;
                OnPropertyChanged("InitFinished");
            }
        }

        /// <summary>
        /// Visibility flags raise PropertyChanged only; changing them does not alter which tasks
        /// pass the filter.
        /// </summary>
        public bool ShowOptionSD
        {
            get { return _showOptionSD; }
            set
            {
                if (_showOptionSD != value)
                {
                    _showOptionSD = value;
                    OnPropertyChanged("ShowOptionSD");
                }
            }
        }
        public bool ShowOptionLegacySD
        {
            get { return _showOptionLegacySD; }
            set
            {
                if (_showOptionLegacySD != value)
                {
                    _showOptionLegacySD = value;
                    OnPropertyChanged("ShowOptionLegacySD");
                }
            }
        }
        public bool ShowOptionHD
        {
            get { return _showOptionHD; }
            set
            {
                if (_showOptionHD != value)
                {
                    _showOptionHD = value;
                    OnPropertyChanged("ShowOptionHD");
                }
            }
        }
        public bool ShowOptionFullHD
        {
            get { return _showOptionFullHD; }
            set
            {
                if (_showOptionFullHD != value)
                {
                    _showOptionFullHD = value;
                    OnPropertyChanged("ShowOptionFullHD");
                }
            }
        }
        public bool ShowOptionUltraHD
        {
            get { return _showOptionUltraHD; }
            set
            {
                if (_showOptionUltraHD != value)
                {
                    _showOptionUltraHD = value;
                    OnPropertyChanged("ShowOptionUltraHD");
                }
            }
        }
        public bool ShowOptionOtherResolution
        {
            get { return _showOptionOtherResolution; }
            set
            {
                if (_showOptionOtherResolution != value)
                {
                    _showOptionOtherResolution = value;
                    OnPropertyChanged("ShowOptionOtherResolution");
                }
            }
        }

        /// <summary>
        /// Each resolution property reads its bit from _resolution; the setter compares first, so
        /// the XOR clear in _set_resolution_flag only runs when the bit is actually set.
        /// </summary>
        public bool IsOtherResolution
        {
            get { return _is_resolution_flag_on(Resolution.Other); }
            set
            {
                if (this.IsOtherResolution != value)
                {
                    _set_resolution_flag(Resolution.Other, value);
                    OnPropertyChanged("IsOtherResolution");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsSD
        {
            get { return _is_resolution_flag_on(Resolution.SD); }
            set
            {
                if (this.IsSD != value)
                {
                    _set_resolution_flag(Resolution.SD, value);
                    OnPropertyChanged("IsSD");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsLegacySD
        {
            get { return _is_resolution_flag_on(Resolution.LegacySD); }
            set
            {
                if (this.IsLegacySD != value)
                {
                    _set_resolution_flag(Resolution.LegacySD, value);
                    OnPropertyChanged("IsLegacySD");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsHD
        {
            get { return _is_resolution_flag_on(Resolution.HD); }
            set
            {
                if (this.IsHD != value)
                {
                    _set_resolution_flag(Resolution.HD, value);
                    OnPropertyChanged("IsHD");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsFullHD
        {
            get { return _is_resolution_flag_on(Resolution.FullHD); }
            set
            {
                if (this.IsFullHD != value)
                {
                    _set_resolution_flag(Resolution.FullHD, value);
                    OnPropertyChanged("IsFullHD");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsUltraHD
        {
            get { return _is_resolution_flag_on(Resolution.UltraHD_4K); }
            set
            {
                if (this.IsUltraHD != value)
                {
                    _set_resolution_flag(Resolution.UltraHD_4K, value);
                    OnPropertyChanged("IsUltraHD");
                    OnFilterConditionChanged();
                }
            }
        }

        /// <summary>
        /// SetAcceptLayout turns on exactly one of the two orientation flags, or neither; with both
        /// on through these setters, either orientation passes.
        /// </summary>
        public bool IsLandscape
        {
            get { return _is_orientation_flag_on(Orientation.Landscape); }
            set
            {
                if (this.IsLandscape != value)
                {
                    _set_orientation_flag(Orientation.Landscape, value);
                    OnPropertyChanged("IsLandscape");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsPortrait
        {
            get { return _is_orientation_flag_on(Orientation.Portrait); }
            set
            {
                if (this.IsPortrait != value)
                {
                    _set_orientation_flag(Orientation.Portrait, value);
                    OnPropertyChanged("IsPortrait");
                    OnFilterConditionChanged();
                }
            }
        }

        /// <summary>
        /// Each zone count flag matches tasks with exactly that many zones, and only empty-layout
        /// tasks are checked against these flags.
        /// </summary>
        public bool IsZoneCount1
        {
            get { return _is_zone_count_on(ZoneCount.Count_1); }
            set
            {
                if (this.IsZoneCount1 != value)
                {
                    _set_zone_count_flag(ZoneCount.Count_1, value);
                    OnPropertyChanged("IsZoneCount1");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsZoneCount2
        {
            get { return _is_zone_count_on(ZoneCount.Count_2); }
            set
            {
                if (this.IsZoneCount2 != value)
                {
                    _set_zone_count_flag(ZoneCount.Count_2, value);
                    OnPropertyChanged("IsZoneCount2");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsZoneCount3
        {
            get { return _is_zone_count_on(ZoneCount.Count_3); }
            set
            {
                if (this.IsZoneCount3 != value)
                {
                    _set_zone_count_flag(ZoneCount.Count_3, value);
                    OnPropertyChanged("IsZoneCount3");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsZoneCount4
        {
            get { return _is_zone_count_on(ZoneCount.Count_4); }
            set
            {
                if (this.IsZoneCount4 != value)
                {
                    _set_zone_count_flag(ZoneCount.Count_4, value);
                    OnPropertyChanged("IsZoneCount4");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsZoneCount5
        {
            get { return _is_zone_count_on(ZoneCount.Count_5); }
            set
            {
                if (this.IsZoneCount5 != value)
                {
                    _set_zone_count_flag(ZoneCount.Count_5, value);
                    OnPropertyChanged("IsZoneCount5");
                    OnFilterConditionChanged();
                }
            }
        }

        /// <summary>
        /// Each design type flag matches tasks that have that design type, and only tasks that are
        /// not empty layouts are checked against these flags.
        /// </summary>
        public bool IsEducation
        {
            get { return _is_design_type_on(DesignType.Education); }
            set
            {
                if (this.IsEducation != value)
                {
                    _set_design_type_flag(DesignType.Education, value);
                    OnPropertyChanged("IsEducation");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsHospitality
        {
            get { return _is_design_type_on(DesignType.Hospitality); }
            set
            {
                if (this.IsHospitality != value)
                {
                    _set_design_type_flag(DesignType.Hospitality, value);
                    OnPropertyChanged("IsHospitality");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsRetail
        {
            get { return _is_design_type_on(DesignType.Retail); }
            set
            {
                if (this.IsRetail != value)
                {
                    _set_design_type_flag(DesignType.Retail, value);
                    OnPropertyChanged("IsRetail");
                    OnFilterConditionChanged();
                }
            }
        }

        public bool IsQSR
        {
            get { return _is_design_type_on(DesignType.QSR); }
            set
            {
                if (this.IsQSR != value)
                {
                    _set_design_type_flag(DesignType.QSR, value);
                    OnPropertyChanged("IsQSR");
                    OnFilterConditionChanged();
                }
            }
        }

        /// <summary>
        /// Clears every selection through the public setters, so only flags that were on raise
        /// events; on an already empty condition nothing fires. Visibility flags and InitFinished
        /// are untouched.
        /// </summary>
        public void ResetCondition()
        {
            IsSD          = false;
            IsLegacySD    = false;
            IsHD          = false;
            IsFullHD      = false;
            IsUltraHD     = false;
            IsOtherResolution = false;

            IsLandscape   = false;
            IsPortrait    = false;

            IsZoneCount1  = false;
            IsZoneCount2  = false;
            IsZoneCount3  = false;
            IsZoneCount4  = false;
            IsZoneCount5  = false;

            IsEducation   = false;
            IsHospitality = false;
            IsRetail      = false;
            IsQSR         = false;

            // Cleared after the orientation flags, so handlers of SpecificOrientation's events
            // already see both orientation flags off.
            this.SpecificOrientation = false;
            this.SpecificResolution  = false;
        }

        /// <summary>
        /// True when no filter group has a selection and SpecificOrientation is off;
        /// SpecificResolution and the visibility flags are not considered.
        /// </summary>
        public bool IsNoCondition
        {
            get { return this._resolution  == Resolution.None
                      && this._orientation == Orientation.None
                      && this._zonecount   == ZoneCount.None
                      && this._designtype  == DesignType.None
                      && this.SpecificOrientation != true; }
        }

        /// <summary>
        /// True when SetAcceptLayout fixed a single orientation; the private setter keeps all
        /// changes inside this class.
        /// </summary>
        public bool SpecificOrientation
        {
            get
            {
                return _is_specific_orientation;
            }
            private set
            {
                if (_is_specific_orientation != value)
                {
                    _is_specific_orientation = value;
                    OnPropertyChanged("SpecificOrientation");
                    OnFilterConditionChanged();
                }
            }
        }

        /// <summary>
        /// Set by SetAcceptLayout unless alwaysShowResolutionOptions is passed; unlike
        /// SpecificOrientation it raises no FilterConditionChanged and plays no part in
        /// IsNoCondition.
        /// </summary>
        public bool SpecificResolution
        {
            get
            {
                return _is_specific_resolution;
            }
            private set
            {
                if (_is_specific_resolution != value)
                {
                    _is_specific_resolution = value;
                    OnPropertyChanged("SpecificResolution");
                }
            }
        }

        /// <summary>
        /// Seeds the filter from a target screen layout: picks its orientation, turns on the
        /// matching resolution flag and makes that option visible. Existing resolution flags are
        /// not cleared, so calling it for two layouts selects both resolutions.
        /// </summary>
        public void SetAcceptLayout(System.Drawing.Size layout, TemplateSpecialType specialType = TemplateSpecialType.None, bool allowAllOrientation = false, bool alwaysShowResolutionOptions = false)
        {
            // With allowAllOrientation both orientation flags are cleared, so orientation stops
            // filtering and SpecificOrientation ends up false.
            if (allowAllOrientation == true)
            {
                this.IsLandscape = this.IsPortrait = false;
            }
            else
            {
                // A square layout counts as landscape here. Example: 1080 x 1920 gives IsLandscape
                // false and IsPortrait true; 1920 x 1080 gives the reverse.
                this.IsLandscape = layout.Width >= layout.Height;
                this.IsPortrait  = this.IsLandscape == false;
            }
           
            // The type depends on both the size and the special type; any value outside the six
            // cases below leaves the resolution flags unchanged.
            var layout_type = ResolutionTypeConverter.GetResolutionType(layout, specialType);
            switch (layout_type)
            {
                case ResolutionType.SD:
                    this.IsSD = true;
                    this.ShowOptionSD = true;
                    break;
                case ResolutionType.LegacySD:
                    this.IsLegacySD = true;
                    this.ShowOptionLegacySD = true;
                    break;
                case ResolutionType.HD:
                    this.IsHD = true;
                    this.ShowOptionHD = true;
                    break;
                case ResolutionType.FullHD:
                    this.IsFullHD = true;
                    this.ShowOptionFullHD = true;
                    break;
                case ResolutionType.UltraHD_4k:
                    this.IsUltraHD = true;
                    this.ShowOptionUltraHD = true;
                    break;
                case ResolutionType.Other:
                    this.IsOtherResolution = true;
                    this.ShowOptionOtherResolution = true;
                    break;

            }

            // True only when exactly one orientation flag is on, which after the branch above
            // means allowAllOrientation was false.
            this.SpecificOrientation = this.IsLandscape != this.IsPortrait;

            // SpecificResolution is only ever set true here; it returns to false only through
            // ResetCondition.
            if (alwaysShowResolutionOptions == false)
                this.SpecificResolution = true;
        }

        /// <summary>
        /// Returns true when the task should be hidden. A null task is always hidden; otherwise the
        /// task must pass all four groups, and the first group that rejects it ends the check.
        /// </summary>
        public bool IsFilterOut(TaskFileInfo task)
        {
            if (task == null) return true;

            if (this._filter_resolution(task))  return true;
            if (this._filter_orientation(task)) return true;
            if (this._filter_zone_count(task))  return true;
            if (this._filter_design_type(task)) return true;

            return false;
        }

        /// <summary>
        /// Makes the option for the task's resolution type visible and returns whether every
        /// resolution option is now visible, so a caller can tell when all options are shown. A
        /// LegacySD restriction shows only the LegacySD option and returns true at once.
        /// </summary>
        public bool SetResolutionOptionVisibility(TaskFileInfo taskInfo, TemplateSpecialType restrictedSpecialType = TemplateSpecialType.None)
        {
            // Evaluated before the restriction check, so taskInfo must be non-null even on the
            // LegacySD path.
            ResolutionType layout_type = ResolutionTypeConverter.GetResolutionType(taskInfo.Resolution, taskInfo.TemplateSpecialType);

            if (restrictedSpecialType == TemplateSpecialType.LegacySD)
            {
                this.ShowOptionLegacySD = true;
                return true;
            }

            switch (layout_type)
            {
                case ResolutionType.SD:
                    this.ShowOptionSD = true;
                    break;

                case ResolutionType.LegacySD:
                    this.ShowOptionLegacySD = true;
                    break;

                case ResolutionType.HD:
                    this.ShowOptionHD = true;
                    break;

                case ResolutionType.FullHD:
                    this.ShowOptionFullHD = true;
                    break;

                case ResolutionType.UltraHD_4k:
                    this.ShowOptionUltraHD = true;
                    break;

                case ResolutionType.Other:
                    this.ShowOptionOtherResolution = true;
                    break;
            }

            // Non-short-circuit & over bools: the result is true only when all six visibility
            // flags are on; with HD not yet shown, for example, this returns false.
            if (!(this._showOptionSD &
                  this._showOptionHD &
                  this._showOptionFullHD &
                  this._showOptionUltraHD &
                  this._showOptionLegacySD &
                  this._showOptionOtherResolution))
                return false;

            return true;
        }

        /// <summary>
        /// Returns true when the task's resolution type matches none of the selected resolution
        /// flags; with no flag selected every task passes.
        /// </summary>
        private bool _filter_resolution(TaskFileInfo task)
        {
            if (this._resolution == Resolution.None)
                return false;

            ResolutionType layout_type = ResolutionTypeConverter.GetResolutionType(task.Resolution, task.TemplateSpecialType);

            if (this.IsSD && layout_type == ResolutionType.SD)
                return false;

            if (this.IsLegacySD && layout_type == ResolutionType.LegacySD)
                return false;

            if (this.IsHD && layout_type == ResolutionType.HD)
                return false;

            if (this.IsFullHD && layout_type == ResolutionType.FullHD)
                return false;

            if (this.IsUltraHD && layout_type == ResolutionType.UltraHD_4k)
                return false;

            if (this.IsOtherResolution && layout_type == ResolutionType.Other)
                return false;

            return true;
        }

        /// <summary>
        /// Returns true to reject on zone count. A task that is not an empty layout is rejected
        /// here only when no design type is selected; otherwise it is left to _filter_design_type.
        /// Example: with only zone 2 selected a designed template is rejected, while with zone 2
        /// and Retail a Retail template and a 2-zone empty layout both pass.
        /// </summary>
        private bool _filter_zone_count(TaskFileInfo task)
        {
            if (this._zonecount == ZoneCount.None)
                return false;

            if (task.IsEmptyLayout == false)
                return this._designtype == DesignType.None;

            // Once a zone count is selected, an empty layout whose count is outside 1 to 5 never
            // matches and is rejected.
            if (this.IsZoneCount1 && task.ZoneCount == 1) return false;
            if (this.IsZoneCount2 && task.ZoneCount == 2) return false;
            if (this.IsZoneCount3 && task.ZoneCount == 3) return false;
            if (this.IsZoneCount4 && task.ZoneCount == 4) return false;
            if (this.IsZoneCount5 && task.ZoneCount == 5) return false;

            return true;
        }

        /// <summary>
        /// Mirrors _filter_zone_count: an empty-layout task is rejected here only when no zone
        /// count is selected, so selecting both groups shows layouts chosen by zone count alongside
        /// templates chosen by design type.
        /// </summary>
        private bool _filter_design_type(TaskFileInfo task)
        {
            if (this._designtype == DesignType.None)
                return false;

            if (task.IsEmptyLayout == true)
                return this._zonecount == ZoneCount.None;

            // A task with several design types passes when any one of them is selected.
            if (this.IsEducation && task.HasDesignType(TaskFileInfo.DesignType.Education))
                return false;

            if (this.IsHospitality && task.HasDesignType(TaskFileInfo.DesignType.Hospitality))
                return false;

            if (this.IsRetail && task.HasDesignType(TaskFileInfo.DesignType.Retail))
                return false;

            if (this.IsQSR && task.HasDesignType(TaskFileInfo.DesignType.QSR))
                return false;

            return true;
        }

        /// <summary>
        /// Uses strict comparisons, so a square task matches neither orientation and is rejected
        /// whenever an orientation flag is on, even though SetAcceptLayout treats a square layout
        /// as landscape.
        /// </summary>
        private bool _filter_orientation(TaskFileInfo task)
        {
            if (this._orientation == Orientation.None)
                return false;

            System.Drawing.Size layout = task.Resolution;

            if (this.IsLandscape && layout.Width > layout.Height)
                return false;

            if (this.IsPortrait && layout.Width < layout.Height)
                return false;

            return true;
        }

        /// <summary>
        /// Checks that every bit of testFlag is set; for the single-bit flags used here that is a
        /// plain bit test, and passing None would always give true.
        /// </summary>
        private bool _is_resolution_flag_on(Resolution testFlag)
        {
            return (this._resolution & testFlag) == testFlag;
        }

        /// <summary>
        /// Selecting ORs the bit in; clearing XORs it, which toggles, so it clears only when the
        /// bit is set. The property setters ensure this by calling only on a real change.
        /// </summary>
        private void _set_resolution_flag(Resolution flag, bool select)
        {
            if (select)
                this._resolution |= flag;
            else
                this._resolution ^= flag;
        }

        private bool _is_orientation_flag_on(Orientation testFlag)
        {
            return (this._orientation & testFlag) == testFlag;
        }

        /// <summary>
        /// Same OR/XOR rule as _set_resolution_flag: callers must clear only a bit that is on.
        /// </summary>
        private void _set_orientation_flag(Orientation flag, bool select)
        {
            if (select)
                this._orientation |= flag;
            else
                this._orientation ^= flag;
        }

        private bool _is_zone_count_on(ZoneCount testFlag)
        {
            return (this._zonecount & testFlag) == testFlag;
        }

        /// <summary>
        /// Same OR/XOR rule as _set_resolution_flag: callers must clear only a bit that is on.
        /// </summary>
        private void _set_zone_count_flag(ZoneCount flag, bool select)
        {
            if (select)
                this._zonecount |= flag;
            else
                this._zonecount ^= flag;
        }

        private bool _is_design_type_on(DesignType testFlag)
        {
            return (this._designtype & testFlag) == testFlag;
        }

        /// <summary>
        /// Same OR/XOR rule as _set_resolution_flag: callers must clear only a bit that is on.
        /// </summary>
        private void _set_design_type_flag(DesignType flag, bool select)
        {
            if (select)
                this._designtype |= flag;
            else
                this._designtype ^= flag;
        }
    }
}
