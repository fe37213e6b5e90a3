using System.Windows;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Asks for the address of web media and the account to fetch it with. The DataContext is an
    /// AddMediaURLViewModel, which the caller reads after a true DialogResult.
    /// </summary>
    public partial class AddMediaURLDialog : Window
    {
        public AddMediaURLDialog()
        {
            InitializeComponent();
        }

        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            var vm = this.DataContext as AddMediaURLViewModel;
            if (vm == null || !vm.IsValid)
            {
                return;
            }
            // PasswordBox.Password cannot be bound, so it is copied in on OK.
            vm.Password = pbPassword.Password;
            this.DialogResult = true;
            this.Close();
        }

        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
