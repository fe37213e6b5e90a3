using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace SignExpress.UI.Toolbar
{
    /// <summary>
    /// Toolbar of the template selector: back to the page it was entered from, on to the editor
    /// with the chosen template. Information shows what is being added.
    /// </summary>
    public partial class Toolbar_PrevNext : UserControl, IToolbar, INotifyPropertyChanged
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

        public Toolbar_PrevNext()
        {
            InitializeComponent();
        }

        public string PrevText
        {
            get { return ManagerService.LangManager.Text("Button.Back", true); }
        }

        public string NextText
        {
            get { return ManagerService.LangManager.Text("Button.Next", true); }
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
            OnPropertyChanged("PrevText");
            OnPropertyChanged("NextText");
        }
    }
}
