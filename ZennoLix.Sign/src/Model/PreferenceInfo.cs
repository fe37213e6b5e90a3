/*
 * Models one editable setting as a bindable object holding its name, stored value, default, type,
 * edit flags, texts, option map and condition pairs. Each setter raises PropertyChanged only when
 * the value actually differs. Options maps stored values to display labels, and DisplayValue
 * translates through it in both directions. ReadOnly gates writes to Value and EnableEdit. Clone
 * copies every field into a new instance, ordering its assignments so the read-only guard does not
 * drop the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace ZennoLix.Sign.Model {
    /// <summary>
    /// Return Value is assigned when an user makes selection and
    /// the value is converted to string before return. 
    /// The keys and values of Options is about conversation between its value and string. 
    /// (e.g. <keu, value> = <True,1>, <False, 0>.) 
    /// Therefor, DisplayValue is only way to make sense for users when Options is not empty. 
    /// A tooltip is for assisting users to know purpose.
    /// A note is important information about settings. 
    /// Such as there is description of extra condition or unqiueness valus for settings.
    /// </summary>
    public class PreferenceInfo : ICloneable, INotifyPropertyChanged {
        private string _name;
        private string _value;
        private string _note;
        private string _filename;
        /// <summary>
        /// Edits start enabled, but the EnableEdit getter still reports false while ReadOnly is
        /// set.
        /// </summary>
        private bool _enable_to_edit = true;
        private PreferenceType _enumPreferenceType;
        /// <summary>
        /// Keys are stored values and values are their display labels. There is no setter, so
        /// callers fill the dictionary in place, and no change notification is raised for that.
        /// </summary>
        private Dictionary<string, string> _options = new Dictionary<string, string>();
        private string _default;
        private bool _readonly;
        private bool _mandatory;
        private string _tooltip = string.Empty;
        private bool _preview_bgcolor;
        /// <summary>
        /// Replaced as a whole by the Condition setter rather than changed entry by entry.
        /// </summary>
        private Dictionary<string, string> _condition = new Dictionary<string, string>();

        public string Name {
            get {
                return _name;
            }

            internal set {
                if (_name != value) {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Value {
            get {
                return _value;
            }
            // A read-only instance ignores every write, and null is never stored, so Value keeps
            // its previous content. On a real change, DisplayValue is announced too because it is
            // derived from Value.
            set {
                if (this.ReadOnly == true) {
                    return;
                }
                if (_value != value && value != null) {
                    _value = value;
                    OnPropertyChanged("Value");
                    OnPropertyChanged("DisplayValue");
                }
            }
        }

        public string Default {
            get {
                return _default;
            }
            internal set {
                if (_default != value) {
                    _default = value;
                    OnPropertyChanged("Default");
                }
            }
        }
        public PreferenceType PreferenceType {
            get {
                return _enumPreferenceType;
            }
            internal set {
                if (_enumPreferenceType != value) {
                    _enumPreferenceType = value;
                    OnPropertyChanged("PreferenceType");
                }
            }
        }

        public Dictionary<string, string> Options {
            get {
                return _options;
            }
        }

        public string DisplayValue {
            get {
                // Example: with Options {"1":"On"} and Value "1", the result is "On". A Value that
                // is not among the keys, or null, is returned unchanged.
                if (this.Value != null && _options.ContainsKey(this.Value)) {
                    return _options[this.Value];
                }
                return Value;
            }
            set {
                string ret = value;
                try {
                    // Single throws InvalidOperationException when no label matches or when two
                    // options share the label. In both cases the text is kept as the raw value, so
                    // "On" becomes "1" and "Other" stays "Other". The write then goes through
                    // Value, so the ReadOnly and null rules apply.
                    ret = _options.Single(x => x.Value == value).Key;
                } catch (InvalidOperationException) { }
                this.Value = ret;
            }
        }

        public bool ReadOnly {
            get {
                return _readonly;
            }
            internal set {
                if (_readonly != value) {
                    _readonly = value;
                    OnPropertyChanged("ReadOnly");
                }
            }
        }

        public bool Mandatory {
            get {
                return _mandatory;
            }
            internal set {
                if (_mandatory != value) {
                    _mandatory = value;
                    OnPropertyChanged("Mandatory");
                }
            }
        }

        public string Tooltip {
            get {
                return _tooltip;
            }
            internal set {
                if (_tooltip != value) {
                    _tooltip = value;
                    OnPropertyChanged("Tooltip");
                }
            }
        }

        public string Note {
            get {
                return _note;
            }
            internal set {
                if (_note != value) {
                    _note = value;
                    OnPropertyChanged("Note");
                }
            }
        }

        public bool IsPreviewBgColor {
            get {
                return _preview_bgcolor;
            }
            internal set {
                if (_preview_bgcolor != value) {
                    _preview_bgcolor = value;
                    OnPropertyChanged("IsPreviewBackgroundColor");
                }
            }
        }

        /// <summary>
        /// ReadOnly overrides the stored flag in both directions: reads give false and writes are
        /// dropped, so a flag set while read-only is lost.
        /// </summary>
        public bool EnableEdit {
            get {
                if (this.ReadOnly == true) {
                    return false;
                }
                return _enable_to_edit;
            }
            internal set {
                if (this.ReadOnly == true) {
                    return;
                }
                if (_enable_to_edit != value) {
                    _enable_to_edit = value;
                    OnPropertyChanged("EnableEdit");
                }
            }
        }

        public string Filename {
            get {
                return _filename;
            }
            internal set {
                if (_filename != value) {
                    _filename = value;
                    OnPropertyChanged("Filename");
                }
            }
        }

        public IEnumerable<KeyValuePair<string, string>> Condition {
            get {
                // Returns a snapshot array, so callers enumerating it are not affected by a later
                // replacement of the dictionary.
                return _condition.ToArray();
            }
            internal set {
                // needUpdate stays true only when the incoming pairs equal the current ones. Any
                // difference turns it false, which here means the dictionary must be replaced.
                bool needUpdate = true;

                // A null value counts as a difference only if there are existing conditions to
                // clear.
                if (value == null) {
                    if (_condition.Count != 0) {
                        needUpdate = false;
                    }
                } else {
                    // Equal counts plus every incoming key present with the same value means the
                    // two sets match.
                    if (_condition.Count == value.Count()) {
                        foreach(var item in value) {
                            string v;

                            if (_condition.TryGetValue(item.Key, out v)) {
                                needUpdate = (v == item.Value);
                            } else {
                                needUpdate = false;
                            }
                            if (needUpdate == false) {
                                break;
                            }
                        }
                    } else {
                        needUpdate = false;
                    }
                }

                if (needUpdate == false) {
                    if (value != null) {
                        // ToDictionary throws if the incoming sequence repeats a key.
                        _condition = value.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                    } else {
                        _condition.Clear();
                    }
                    OnPropertyChanged("Condition");
                }
            }
        }

        public object Clone() {
            // Value is assigned before ReadOnly, so a read-only source still passes its value to
            // the clone, whose ReadOnly is false at that moment. EnableEdit comes after ReadOnly
            // and is dropped for read-only sources, which read as not editable anyway.
            var clone = new PreferenceInfo {
                Name = this.Name,
                Value = this.Value,
                Default = this.Default,
                PreferenceType = this.PreferenceType,
                ReadOnly = this.ReadOnly,
                Mandatory = this.Mandatory,
                Tooltip = this.Tooltip,
                IsPreviewBgColor = this.IsPreviewBgColor,
                Note = this.Note,
                Filename = this.Filename,
                Condition = this.Condition.ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                EnableEdit = this.EnableEdit,
            };

            // Options are copied into the clone's own dictionary, so adding or removing options on
            // one instance does not reach the other.
            foreach (var option in this.Options) {
                clone.Options.Add(option.Key, option.Value);
            }

            return clone;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            // Copying the delegate to a local keeps the null check and the call on the same
            // subscriber list, even if a handler is removed in between.
            var handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
