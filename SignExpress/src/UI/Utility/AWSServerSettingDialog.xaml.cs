using System.Windows;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// The window of AWSServerSettingDialogViewModel (its DataContext): first the credential file,
    /// then the server's name, region, polling interval and playlog. The view model's OK and
    /// Cancel commands close the window with the dialog result.
    /// </summary>
    public partial class AWSServerSettingDialog : Window
    {
        public AWSServerSettingDialog()
        {
            InitializeComponent();
        }
    }
}
