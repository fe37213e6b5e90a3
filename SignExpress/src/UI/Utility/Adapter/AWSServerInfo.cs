/*
 * Wraps a cloud server's configuration and status for data binding, exposing an authentication
 * flag, the server id, its name, its host name and a selection flag. Replacing the stored config
 * or status raises PropertyChanged for the public properties derived from it, so bound views
 * refresh without reading the backing fields.
 */
using System;
using ZennoLix.Weblib.CloudServer;
using System.Windows;
using ZennoLix.Weblib.CloudServer.AWS;

namespace SignExpress.UI.Utility.Adapter
{
    class AWSServerInfo : System.ComponentModel.INotifyPropertyChanged
    {
        ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig _config;
        ZennoLix.Weblib.CloudServer.CloudServerStatus _serverStatus;
        private bool _isSelected = false;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given property name, and does nothing when no handler is
        /// attached.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// The getter is private, so outside code can only assign the status; assigning raises a
        /// change for IsAuthenticated, the only public property derived from it.
        /// </summary>
        public ZennoLix.Weblib.CloudServer.CloudServerStatus ServerStatus
        {
            private get
            {
                return _serverStatus;
            }
            set
            {
                _serverStatus = value;
                OnPropertyChanged("IsAuthenticated");
            }
        }
        public bool IsAuthenticated
        {
            get
            {
                // A null status counts as not authenticated; otherwise only
                // AuthorityStatus.Authorized returns true.
                if (_serverStatus == null)
                    return false;
                return (_serverStatus.AuthorityStatus == AuthorityStatus.Authorized);
            }
        }
        public System.Guid ServerID
        {
            get
            {
                // This reads through the Config getter, so Uuid comes from the Clone() result;
                // Guid.Empty is returned when no config is set.
                if (Config == null)
                    return System.Guid.Empty;
                return Config.Uuid;
            }
        }
        public ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig Config
        {
            get
            {
                if (_config == null)
                    return null;
                // Returns the Clone() result cast to the config type rather than the stored
                // reference, and the as-cast gives null if Clone returns another type.
                return _config.Clone() as AWSS3ServerConfig;
            }
            set
            {
                // Nickname and HostName read _config directly, so both are announced after it is
                // replaced; ServerID is not announced.
                _config = value;
                OnPropertyChanged("Nickname");
                OnPropertyChanged("HostName");
            }
        }
        public string Nickname
        {
            get
            {
                if (_config == null)
                    return string.Empty;
                return _config.Name;
            }
        }

        public string HostName
        {
            get
            {
                if (_config == null)
                    return string.Empty;
                return _config.HostName;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Assigning the current value raises nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
