using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace SignExpress.UI.Toolbar
{
    /// <summary>
    /// What the toolbars share: the Information text they show and the change notice for their
    /// bound texts.
    /// </summary>
    public class ToolbarBase : UserControl, INotifyPropertyChanged
    {
        private string _information = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public String Information
        {
            get { return _information; }
            set
            {
                _information = value ?? string.Empty;
                OnPropertyChanged("Information");
            }
        }
    }
}
