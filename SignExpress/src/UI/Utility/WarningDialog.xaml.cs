/*
 * Shows a modal warning with an OK button and an optional Cancel button, binding to its own
 * properties and reporting the choice through DialogResult. Captions fall back to the localized OK
 * and Cancel texts when none are given.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// WarningDialog.xaml 的互動邏輯
    /// </summary>
    public partial class WarningDialog : Window
    {
        public string WarningText { get; set; }
        public string OKText { get; set; }
        public string CancelText { get; set; }
        public bool ShowCancel { get; private set; }

        public WarningDialog(string warningText, string okText = null, string cancelText = null, bool showCancel = true) : base()
        {
            InitializeComponent();

            WarningText = warningText;
            #region Check the content.
            // Replaces the typed four-character sequence backslash, r, backslash, n with a real
            // line break, searching on from the point of the last replacement.
            Int32 index = WarningText.IndexOf(@"\r\n");
            while (index > 0)
            {
                WarningText = $"{WarningText.Substring(0, index)}\r\n{WarningText.Substring(index+4)}";
                index = WarningText.IndexOf(@"\r\n", index);
            }
            #endregion

            OKText = string.IsNullOrEmpty(okText) ? ManagerService.LangManager.Text(@"Button.OK", true) : okText;
            CancelText = string.IsNullOrEmpty(cancelText) ? ManagerService.LangManager.Text(@"Button.Cancel", true) : cancelText;
            ShowCancel = showCancel;

            // The dialog is its own DataContext, so bindings resolve against WarningText, OKText,
            // CancelText and ShowCancel.
            this.DataContext = this;
        }

        /// <summary>
        /// Setting DialogResult on a window opened with ShowDialog also closes it, so neither
        /// button handler calls Close.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
