/*
 * Asks for an RS232 protocol name through a view model that receives the duplicate-check callback;
 * the entered name is read back from ProtocolName.
 */
using System.Windows;

namespace ZennoLix.Sign.RS232
{
    /// <summary>
    /// RS232ProtocolNameQueryDialog.xaml 的互動邏輯
    /// </summary>
    public partial class RS232ProtocolNameQueryDialog : Window
    {
        public string ProtocolName
        {
            get { return _viewModel.ProtocolName; }
        }

        public RS232ProtocolNameQueryDialog(RS232ProtocolNameQueryViewModel.CheckNameDuplicateCallback checkNameDuplicateCallback)
        {
            _viewModel = new RS232ProtocolNameQueryViewModel(checkNameDuplicateCallback);
            DataContext = _viewModel;

            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window; the result is true only for a non-empty
            // name.
            this.DialogResult = _viewModel.ProtocolName.Length > 0;
        }

        private RS232ProtocolNameQueryViewModel _viewModel;
    }
}
