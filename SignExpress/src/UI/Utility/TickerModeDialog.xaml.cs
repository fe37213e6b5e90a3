/*
 * Asks whether a ticker is text or widget. Checking a radio button writes TickerMode, and OK or
 * Cancel sets DialogResult. The caller reads TickerMode after ShowDialog; if no radio button was
 * checked, it holds the enum's default value.
 */
using System.Windows;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Interaction logic for TickerModeDialog.xaml
    /// </summary>
    public partial class TickerModeDialog : Window
    {
        TickerMode _mode;

        public TickerModeDialog()
        {
            InitializeComponent();
        }

        private void rbText_Checked(object sender, RoutedEventArgs e)
        {
            // The last button checked decides the value, since unchecking fires no handler here.
            TickerMode = TickerMode.Text;
        }

        private void rbWidget_Checked(object sender, RoutedEventArgs e)
        {
            TickerMode = TickerMode.Widget;
        }

        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;            
            this.Close();
        }

        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        public TickerMode TickerMode
        {
            get { return _mode; }
            set { _mode = value; }
        }
    }
}
