/*
 * Code-behind for a draggable dialog that lists AWS servers through a
 * ConfigureCloudServerDialogViewModel. It creates that view model as DataContext, places the
 * window and calls Init once it has loaded, and disposes the view model on unload. Double-clicking
 * a server row selects only that row and opens it for editing.
 */
using SignExpress.UI.Utility;
using SignExpress.Utility;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SignExpress.UI.Utility.Adapter;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// ConfigureCloudServerDialog.xaml 的互動邏輯
    /// </summary>
    public partial class ConfigureCloudServerDialog : Window
    {
		private ConfigureCloudServerDialogViewModel _viewmodel;

		public ConfigureCloudServerDialog()
        {
			_viewmodel = new ConfigureCloudServerDialogViewModel();
			// The DataContext is set before InitializeComponent so that bindings resolve against
			// the view model when the XAML is loaded.
			this.DataContext = _viewmodel;
            InitializeComponent();
        }

        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

		private void _listAWSServer_MouseDoubleClick(object sender, RoutedEventArgs e)
		{
			var server = (sender as ListViewItem).DataContext as AWSServerInfo;
			if (server == null)
				return;

			// Clears every selection first, so the Modify command acts on exactly the row that was
			// double-clicked.
			_viewmodel.SelectAllAWSServerCommand.Execute(false);
			server.IsSelected = true;
			if (_viewmodel.ModifyAWSServerCommand.CanExecute(this))
			{
				_viewmodel.ModifyAWSServerCommand.Execute(this);
			}
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The size is known only after loading, so placement uses ActualWidth and ActualHeight
            // here.
            this.Left = ZennoLix.Sign.Utility.UIHelper.DecideDlgLeft(this.ActualWidth);
            this.Top = ZennoLix.Sign.Utility.UIHelper.DecideDlgTop(this.ActualHeight);
			_viewmodel.Init();
		}

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only the vertical position is recalculated when the size changes; Left stays where
            // it was set on load.
            this.Top = ZennoLix.Sign.Utility.UIHelper.DecideDlgTop(this.ActualHeight);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            var disposable = _viewmodel as System.IDisposable;
            if (disposable != null)
                disposable.Dispose();
            // After unload the field is null, so later handlers that use _viewmodel would fail.
            _viewmodel = null;
        }
	}
}
