/*
 * Edits one RS232 protocol at a time for a settings view. The protocol being edited is fetched by
 * name from the shared RS232Manager, and most properties read and write it directly. Switching,
 * saving or deleting a protocol swaps that object and raises notifications for every property that
 * depends on it. Command validity flags and the error message are cleared whenever the selection
 * changes, and set by CheckCmdValid. The enabled protocol name is kept apart from the selection,
 * so the view can show whether the protocol on screen is the enabled one.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZennoLix.Sign.RS232
{
    public class RS232ViewModel : INotifyPropertyChanged
    {
        #region constructor
        public RS232ViewModel(string protocolName)
        {
            _rs232Manager = RS232Manager.GetInstance();

            if (_rs232Manager != null)
            {
                // The name is stored as the last selection even when it is empty, and the
                // selection is then loaded through that stored value.
                _rs232Manager.LastSelectProtocolName = protocolName;
                if (!String.IsNullOrEmpty(protocolName))
                {
                    // A null or empty name leaves no enabled protocol, so IsEnabledProtocol
                    // reports false.
                    _enabledProtocolName = protocolName;
                }
                _selectProtocol = _rs232Manager.GetProtocol(_rs232Manager.LastSelectProtocolName);
                _resetCommandValidValues();
            }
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

        #region public functions
        /// <summary>
        /// The protocol being edited; the BaudRate, SendEOL, DataFormat and command setters change
        /// this object in place.
        /// </summary>
        private RS232Protocol _selectProtocol;
        private RS232Manager _rs232Manager;
        /// <summary>
        /// Set only by the constructor and cleared by DisableProtocol; compared against DisplayName
        /// ignoring case.
        /// </summary>
        private string _enabledProtocolName;

        public ReadOnlyCollection<string> ProtocolNameSet
        {
            get
            {
                return _rs232Manager.SavedProtocolNameSet;
            }
        }

        public string DisplayName
        {
            get { return _selectProtocol.DisplayName; }
            set
            {
                // A null value is ignored; otherwise the selection switches to the manager's
                // protocol of that name, validation state is cleared, and every dependent property
                // is announced.
                if (value != null)
                {
                    _selectProtocol = _rs232Manager.GetProtocol(value);
                    _resetCommandValidValues();
                    OnPropertyChanged("DisplayName");
                    OnPropertyChanged("BaudRate");
                    OnPropertyChanged("SendEOL");
                    OnPropertyChanged("DataFormat");
                    OnPropertyChanged("IsNewProtocol");
                    OnPropertyChanged("IsBuiltInProtocol");
                    OnPropertyChanged("IsEnabledProtocol");
                    OnPropertyChanged("IsBindOtherTarget");
                    OnPropertyChanged("BindTargetID");
                    OnPropertyChanged("WatermarkContent");
                    OnPropertyChanged("Cmd_DisplayOn");
                    OnPropertyChanged("Cmd_DisplayOff");
                    OnPropertyChanged("IsDisplayOnCmdValid");
                    OnPropertyChanged("IsDisplayOffCmdValid");
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }

        public string WatermarkContent
        {
            get
            {
                // The input hint is shown only for Binary format; every other format gets null.
                if (DataFormat != RS232_DataFormat.Binary)
                    return null;
                else
                    return "Format: xx-xx-xx-xx, Ex: 00-01-02-03";
            }
        }

        public string ErrorMessage { get; set; }

        public RS232_BaudRate BaudRate
        {
            get { return _selectProtocol.BaudRate; }
            set { _selectProtocol.BaudRate = value; }
        }

        public RS232_EOL SendEOL
        {
            get { return _selectProtocol.SendEOL; }
            set { _selectProtocol.SendEOL = value; }
        }

        public RS232_DataFormat DataFormat
        {
            get { return _selectProtocol.DataFormat; }
            set
            {
                // Assigning the same format does nothing; a real change empties both commands and
                // notifies their bindings.
                if (_selectProtocol.DataFormat != value)
                {
                    _selectProtocol.DataFormat = value;
                    _selectProtocol.Command_Display_On = string.Empty;
                    _selectProtocol.Command_Display_Off = string.Empty;
                    OnPropertyChanged("WatermarkContent");
                    OnPropertyChanged("DataFormat");
                    OnPropertyChanged("Cmd_DisplayOn");
                    OnPropertyChanged("Cmd_DisplayOff");
                }
            }
        }

        public string Cmd_DisplayOn
        {
            get { return _selectProtocol.Command_Display_On; }
            set { _selectProtocol.Command_Display_On = value; }
        }

        /// <summary>
        /// An auto-property, so changes are announced explicitly by CheckCmdValid and
        /// _resetCommandValidValues.
        /// </summary>
        public bool IsDisplayOnCmdValid { get; set; }

        public string Cmd_DisplayOff
        {
            get { return _selectProtocol.Command_Display_Off; }
            set { _selectProtocol.Command_Display_Off = value; }
        }

        public bool IsDisplayOffCmdValid { get; set; }

        public bool IsNewProtocol
        {
            get { return _rs232Manager.IsNewProtocol(_selectProtocol.DisplayName); }
        }

        public bool IsBuiltInProtocol
        {
            get { return _selectProtocol.IsBuiltIn; }
        }

        public bool IsEnabledProtocol
        {
            get
            {
                if (String.IsNullOrEmpty(_enabledProtocolName))
                    return false;

                // The comparison ignores case, so "Proto" and "PROTO" count as the same protocol.
                return this.DisplayName.Equals(_enabledProtocolName, StringComparison.InvariantCultureIgnoreCase);
            }
        }

        public bool IsBindOtherTarget
        {
            get
            {
                // True as soon as the protocol has at least one bound item.
                if (_selectProtocol.BindTargets.BindItems.Count() > 0)
                    return true;
                else
                    return false;
            }
        }

        public string BindTargetID
        {
            get
            {
                // Each bound item becomes "Type: Id", one per line; with no items the result is an
                // empty string.
                return string.Join("\n", _selectProtocol.BindTargets.BindItems.Select(n => n.Type.ToString() + ": " + n.Id.ToString()));

            }
        }

        public void SaveProtocol(Guid bindID, RS232BindType bindType)
        {
            SaveProtocol(this.DisplayName, bindID, bindType);
        }

        /// <summary>
        /// Renames the selected protocol, asks the manager to unbind bindID, attaches bindID to
        /// this protocol, and stores it under the new name. It then re-reads the protocol from the
        /// manager, so later edits go to the object the manager returns for that name.
        /// </summary>
        public void SaveProtocol(string protocolDisplayName, Guid bindID, RS232BindType bindType)
        {
            _selectProtocol.DisplayName = protocolDisplayName;
            _rs232Manager.UnbindTarget(bindID);
            _selectProtocol.BindTargets.AddTarget(bindID, bindType);
            _rs232Manager.SetProtocol(protocolDisplayName, _selectProtocol);
            _selectProtocol = RS232Manager.GetInstance().GetProtocol(protocolDisplayName);

            OnPropertyChanged("ProtocolNameSet");
            OnPropertyChanged("DisplayName");
            OnPropertyChanged("IsNewProtocol");
        }

        public void DeleteProtocol()
        {
            // The name is captured first, because once the default protocol is selected,
            // DisplayName returns the default's name instead.
            string deleteProtocolName = this.DisplayName;
            _selectProtocol = _rs232Manager.GetProtocol();//use default protocol
            _resetCommandValidValues();

            // All dependent properties are refreshed against the default protocol before the old
            // one is removed.
            OnPropertyChanged("DisplayName");
            OnPropertyChanged("BaudRate");
            OnPropertyChanged("SendEOL");
            OnPropertyChanged("DataFormat");
            OnPropertyChanged("Cmd_DisplayOn");
            OnPropertyChanged("Cmd_DisplayOff");
            OnPropertyChanged("IsNewProtocol");
            OnPropertyChanged("IsBuiltInProtocol");
            OnPropertyChanged("IsEnabledProtocol");
            OnPropertyChanged("IsBindOtherTarget");
            OnPropertyChanged("WatermarkContent");
            OnPropertyChanged("BindTargetID");
            OnPropertyChanged("IsDisplayOnCmdValid");
            OnPropertyChanged("IsDisplayOffCmdValid");
            OnPropertyChanged("ErrorMessage");

            DeleteProtocol(deleteProtocolName);
            // Announced after removal, so the list re-reads the manager's set without the deleted
            // name.
            OnPropertyChanged("ProtocolNameSet");
        }

        public void DeleteProtocol(string protocolDisplayName)
        {
            _rs232Manager.RemoveProtocol(protocolDisplayName);

            _resetCommandValidValues();
        }

        public void DisableProtocol(Guid bindTarget)
        {
            // IsEnabledProtocol becomes false from now on, but no change notification is raised
            // here.
            _enabledProtocolName = null;
            _rs232Manager.UnbindTarget(bindTarget);
        }

        public bool CheckCmdValid()
        {
            // Starts from all-valid with no message, so results from an earlier check do not carry
            // over.
            _resetCommandValidValues();

            bool isValid = true;
            //check empty
            if (String.IsNullOrEmpty(this.Cmd_DisplayOn))
            {
                IsDisplayOnCmdValid = false;
                OnPropertyChanged("IsDisplayOnCmdValid");
                isValid = false;
            }
            if (String.IsNullOrEmpty(this.Cmd_DisplayOff))
            {
                IsDisplayOffCmdValid = false;
                OnPropertyChanged("IsDisplayOffCmdValid");
                isValid = false;
            }

            // The empty check comes first; the binary format check runs only when both commands
            // are non-empty.
            if (!isValid)
            {
                ErrorMessage = "The command should not be empty!!";
                OnPropertyChanged("ErrorMessage");
            }
            else if (DataFormat == RS232_DataFormat.Binary)
            {
                if (!_checkBinaryCmdValid(this.Cmd_DisplayOn))
                {
                    IsDisplayOnCmdValid = false;
                    OnPropertyChanged("IsDisplayOnCmdValid");
                    isValid = false;
                }
                if (!_checkBinaryCmdValid(this.Cmd_DisplayOff))
                {
                    IsDisplayOffCmdValid = false;
                    OnPropertyChanged("IsDisplayOffCmdValid");
                    isValid = false;
                }

                if (!isValid)
                {
                    ErrorMessage = "The commmand format is wrong!!";
                    OnPropertyChanged("ErrorMessage");
                }
            }

            return isValid;
        }
        #endregion

        #region private functions
        private Boolean _checkBinaryCmdValid(string cmd)
        {
            // Every "\r\n" in the command is removed, not only a trailing one.
            cmd = cmd.Replace("\r\n", ""); // remove the return if it exists
            string[] opcodes = cmd.Split('-');
            int opcodeCount = opcodes.Count();

            // Only the length is compared: n two-character groups joined by n-1 dashes. For
            // example, "00-01-02-03" splits into 4 parts, and 4*2+3=11 matches its length of 11,
            // so it is valid. "0-01" splits into 2 parts, giving 2*2+1=5 against a length of 4, so
            // it is invalid.
            if (((opcodeCount * 2) + opcodeCount - 1) == cmd.Length)
                return true;

            return false;
        }

        private void _resetCommandValidValues()
        {
            // Both flags are set to true and the message is cleared, and all three are announced
            // so bound views drop any earlier error state.
            IsDisplayOnCmdValid = IsDisplayOffCmdValid = true;
            ErrorMessage = null;
            OnPropertyChanged("IsDisplayOnCmdValid");
            OnPropertyChanged("IsDisplayOffCmdValid");
            OnPropertyChanged("ErrorMessage");
        }
        #endregion
    }
}
