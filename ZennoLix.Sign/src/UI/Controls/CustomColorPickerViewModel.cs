/*
 * Holds a color picker's selected color as ARGB text, along with its color category, and exposes
 * both to WPF bindings through INotifyPropertyChanged. Setting Color converts the brush to text
 * with BrushConverter. Only when that text differs from the stored text does the setter raise
 * ColorChanged with the old and new text, then PropertyChanged. Reading Color parses the stored
 * text back into a new brush each time.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace ZennoLix.Sign.UI.Controls {
    public class CustomColorPickerViewModel : INotifyPropertyChanged {

        public delegate void CustomColorChangeHandler(object sender, CustomColorChangeEventArgs args);
        public event CustomColorChangeHandler ColorChanged;
        /// <summary>
        /// Called before PropertyChanged is raised, after the new text is already stored, so
        /// ColorChanged handlers that read Color see the new value.
        /// </summary>
        protected void OnCustomColorValueChanged(string oldColor, string newColor) {
            if (ColorChanged != null) {
                ColorChanged(this, new CustomColorChangeEventArgs() { OldColorText = oldColor, NewColorText = newColor });
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        // Color
        string _colorText="#FFFF0000";
        public Brush Color {
            get { return new BrushConverter().ConvertFromString(_colorText) as SolidColorBrush; }
            set {
                string txt = new BrushConverter().ConvertToString(value);
                if (_colorText != txt) {
                    string oldColor = _colorText;
                    _colorText = txt;
                    OnCustomColorValueChanged(oldColor, txt);
                    OnPropertyChanged("Color");
                }
            }
        }

        // ColorCategory
        string _colorCategory = "all";
        public string ColorCategory {
            get { return _colorCategory; }
            set {
                if (_colorCategory != value) {
                    _colorCategory = value;
                    OnPropertyChanged("ColorCategory");
                    OnPropertyChanged("SupportAdvanceColor");
                }
            }
        }
        /// <summary>
        /// Derived from ColorCategory, which is why that setter also raises this name; " all " or
        /// "ALL" give true, "basic" gives false.
        /// </summary>
        public bool SupportAdvanceColor {
            get {
                return string.Equals(_colorCategory.Trim(), "all", StringComparison.InvariantCultureIgnoreCase);
            }
        }
    }
}
