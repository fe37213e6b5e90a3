/*
 * Code-behind for the playlog download window; it only loads its XAML.
 */
using System.Windows;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// DownloadPlaylogDialog.xaml 的互動邏輯
    /// </summary>
    public partial class DownloadPlaylogDialog : Window
    {
        public DownloadPlaylogDialog()
        {
            InitializeComponent();
        }
    }
}
