/*
 * Rename dialog whose code only reports the user's choice: OK sets DialogResult to true, Cancel
 * sets it to false, and each then closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Interaction logic for PlayerRenameDialog.xaml
    /// </summary>
    public partial class PlayerRenameDialog : Window
    {
        public PlayerRenameDialog()
        {
            InitializeComponent();
        }

        void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            // ShowDialog hands this value back to the caller.
            this.DialogResult = true;
            this.Close();
        }

        void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
