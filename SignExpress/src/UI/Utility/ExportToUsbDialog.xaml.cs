/*
 * Code-behind for the export-to-USB dialog: it binds to its own properties, lets the user pick a
 * destination folder, and exposes the typed password for the caller to read after OK.
 */
using System.Windows;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// ExportToUsbDialog.xaml 的互動邏輯
    /// </summary>
    public partial class ExportToUsbDialog : Window
    {
        public ExportToUsbDialog()
        {
            InitializeComponent();
            // Makes the window its own data context, so the XAML binds directly to SelectedPath.
            this.DataContext = this;
        }

        /// <summary>
        /// The folder browser opens on the current path, and the path changes only when the user
        /// confirms with OK.
        /// </summary>
        private void btn_SelectDesitnationPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog openFolderDialog = new System.Windows.Forms.FolderBrowserDialog();
            openFolderDialog.SelectedPath = SelectedPath;
            if (System.Windows.Forms.DialogResult.OK == openFolderDialog.ShowDialog())
            {
                SelectedPath = openFolderDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Setting DialogResult makes ShowDialog return true for OK and false for Cancel.
        /// </summary>
        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        #region [ public:property ]
        /// <summary>
        /// Starts as an empty string until the user picks a folder or a caller sets it.
        /// </summary>
        public static readonly DependencyProperty SelectedPathProperty =
            DependencyProperty.Register("SelectedPath", typeof(string), typeof(ExportToUsbDialog), new UIPropertyMetadata(""));
        public string SelectedPath
        {
            get { return (string)GetValue(SelectedPathProperty); }
            set { SetValue(SelectedPathProperty, value); }
        }
        /// <summary>
        /// Read straight from the PasswordBox, because its Password property cannot be data-bound.
        /// </summary>
        public string Password
        {
            get { return pb_Passwd.Password; }
        }
        #endregion
    }
}
