/*
 * Holds the name typed into a protocol-naming prompt and reports whether it is empty or already in
 * use. The duplicate test is handed off to a callback given to the constructor. Setting the name
 * raises change notifications for the two derived flags, so bound views re-read them.
 */
using System;
using System.ComponentModel;

namespace ZennoLix.Sign.RS232
{
    public class RS232ProtocolNameQueryViewModel : INotifyPropertyChanged
    {
        #region constructor
        /// <summary>
        /// Called with the current name, which may be the initial empty string; returning true
        /// marks that name as taken.
        /// </summary>
        public delegate bool CheckNameDuplicateCallback(string name);

        public RS232ProtocolNameQueryViewModel(CheckNameDuplicateCallback callback)
        {
            _checkNameDuplicateCallback = callback;
        }
        #endregion

        #region INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region public members
        public string ProtocolName
        {
            get
            {
                return _protocolName;
            }
            set
            {
                _protocolName = value;
                // Only the derived flags are announced here, because their values depend on the
                // new name.
                this.OnPropertyChanged("IsNameEmpty");
                this.OnPropertyChanged("IsNameDuplicate");
            }
        }

        public bool IsNameEmpty
        {
            get
            {
                if (String.IsNullOrEmpty(_protocolName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsNameDuplicate
        {
            get
            {
                // The callback runs on every read and nothing is cached, so each read reflects
                // whatever the callback checks at that moment.
                if (_checkNameDuplicateCallback(_protocolName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        #region private members

        /// <summary>
        /// Starts empty, so IsNameEmpty is true until a name is assigned.
        /// </summary>
        private string _protocolName = String.Empty;
        private CheckNameDuplicateCallback _checkNameDuplicateCallback;
        #endregion
    }
}
