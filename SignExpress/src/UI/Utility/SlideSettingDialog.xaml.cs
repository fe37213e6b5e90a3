/*
 * Edits a slide's duration. Thumbnail and Duration are copied from the given WrapSlideInfo into a
 * SlideSettingDialogModel used as the DataContext, and only Duration is written back, on OK.
 */
using System.Windows;
using Microsoft.Win32;
using SignExpress.UI.Utility.Adapter;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Interaction logic for SlideSettingDialog.xaml
    /// </summary>
    public partial class SlideSettingDialog : Window
    {
        private WrapSlideInfo _originalSlideInfo;

        public SlideSettingDialog(WrapSlideInfo info)
        {
            _originalSlideInfo = info;
            // Working on a copy means Cancel leaves the original WrapSlideInfo untouched.
            this.DataContext = new SlideSettingDialogModel()
            {
                Thumbnail = info.Thumbnail,
                Duration = info.Duration
            };
            InitializeComponent();
        }
        
        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = _updateInfo();
            this.Close();
        }

        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private bool _updateInfo()
        {
            SlideSettingDialogModel m = this.DataContext as SlideSettingDialogModel;
            // If the DataContext is no longer this model, OK closes with DialogResult false, like
            // a cancel.
            if (m == null)
                return false;
            _originalSlideInfo.Duration = m.Duration;
            return true;
        }
    }
}
