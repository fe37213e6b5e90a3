/*
 * Base for play items: holds an LED colour string that raises PropertyChanged only on real
 * changes, and gives a shallow Clone and an empty Preprocess hook.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model.Playloops
{
    public abstract class Playitem : INotifyPropertyChanged
    {



        private string _ledColorText = "#FFFF0000";

        public Playitem()
        {
        }

        public virtual Playitem Clone()
        {
            // Shallow copy: reference fields and current PropertyChanged subscribers are shared
            // with the original.
            return (Playitem)MemberwiseClone();
        }

        public virtual void Preprocess() { }

        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name) {
            // The local copy keeps the null check and the call on the same delegate if another
            // thread unsubscribes in between.
            var h = PropertyChanged;
            if (h != null) {
                h(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        [XmlElement("ledcolortext")]
        public string LEDColorText
        {
            get => _ledColorText;
            set {
                // The string comparison is by value, so assigning equal text raises no event.
                if (_ledColorText != value) {
                    _ledColorText = value;
                    OnPropertyChanged(nameof(LEDColorText));
                }
            }
        }
    }
}
