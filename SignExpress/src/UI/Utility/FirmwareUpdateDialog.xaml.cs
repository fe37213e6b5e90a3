/*
 * Hosts the firmware update wizard in a window whose data context is a single
 * FirmwareUpdateViewModel. Callers read the chosen package path and the selected player IDs
 * through pass-through properties after the dialog closes. They should call Dispose to release the
 * view model's device list.
 */
using System;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace SignExpress.UI.Utility
{
    public partial class FirmwareUpdateDialog : Window
    {
        private FirmwareUpdateViewModel _viewModel;

        public FirmwareUpdateDialog()
        {
            InitializeComponent();

            _viewModel = new FirmwareUpdateViewModel();
            DataContext = _viewModel;
        }

        /// <summary>
        /// SelectPlayerIDs builds a fresh snapshot on each read, so PlayersID returns the devices
        /// selected at the moment of the call.
        /// </summary>
        public string UpdateFirmwareFile { get { return _viewModel.UpdateFirmwareFile; } }
        public ReadOnlyCollection<System.Guid> PlayersID { get { return _viewModel.SelectPlayerIDs; } }

        public void Dispose()
        {
            _viewModel.Dispose();
        }

        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            Left = ZennoLix.Sign.Utility.UIHelper.DecideDlgLeft(ActualWidth);
            Top = ZennoLix.Sign.Utility.UIHelper.DecideDlgTop(ActualHeight);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only Top is recomputed on resize, so the dialog keeps its horizontal position as the
            // pages change its height.
            Top = ZennoLix.Sign.Utility.UIHelper.DecideDlgTop(ActualHeight);
        }

        private void _listboxDevices_SelectionChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.UpdatePlayerSelectionChange();
        }
    }
}
