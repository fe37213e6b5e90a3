using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace SignExpress.UI.Toolbar
{
    /// <summary>
    /// Toolbar of the main page. The page carries its own actions, so this toolbar only shows
    /// Information; MainWindow creates it hidden.
    /// </summary>
    public partial class Toolbar_System : UserControl, IToolbar, INotifyPropertyChanged
    {
        private string _information = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public Toolbar_System()
        {
            InitializeComponent();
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

        public void CultureChanged()
        {
            OnPropertyChanged("Information");
        }
    }
}
