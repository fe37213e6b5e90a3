/*
 * Code-behind for a window whose view model is created in the constructor and set as its
 * DataContext. The window copies each password change into the view model, runs the login command
 * when Enter is pressed, and empties the password box when the view model asks for it. It places
 * itself on load and on resize, removes its handler when unloaded, and disposes the view model
 * when closed.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZennoLix.Sign.Utility;

#endregion

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// Interaction logic for CloudUpdateConfigurationDialog.xaml
    /// </summary>
    public partial class CloudUpdateConfigurationDialog : Window
    {
        public CloudUpdateConfigurationDialog()
        {
            InitializeComponent();
            this.DataContext = new CloudUpdateConfigurationDialogViewModel();
            (this.DataContext as CloudUpdateConfigurationDialogViewModel).PasswordClearNotified += new CloudUpdateConfigurationDialogViewModel.PasswordClearNotifyEventHandler(CloudUpdateConfigurationDialog_PasswordClearNotified);
        }

        /// <summary>
        /// BeginInvoke queues the change on the UI dispatcher, so it works whatever thread raises
        /// the event.
        /// </summary>
        void CloudUpdateConfigurationDialog_PasswordClearNotified()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.pb_Passwd.Password = null;
            }));
        }

        private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which this handler's event guarantees.
            this.DragMove();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the size after layout, so the position matches the rendered window.
            this.Left = UIHelper.DecideDlgLeft(this.ActualWidth);
            this.Top = UIHelper.DecideDlgTop(this.ActualHeight);
        }
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only Top is recalculated on resize; Left keeps its value from load.
            this.Top = UIHelper.DecideDlgTop(this.ActualHeight);
        }
        /// <summary>
        /// A new delegate over the same method removes the earlier one, because delegate equality
        /// compares target and method.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as CloudUpdateConfigurationDialogViewModel).PasswordClearNotified -= new CloudUpdateConfigurationDialogViewModel.PasswordClearNotifyEventHandler(CloudUpdateConfigurationDialog_PasswordClearNotified);
        }
        private void pb_Passwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pb = sender as PasswordBox;
            var vm = this.DataContext as CloudUpdateConfigurationDialogViewModel;
            if ((vm == null) || (pb == null))
                return;
            // PasswordBox.Password cannot be bound, so every change is copied by hand.
            vm.Password = pb.Password;
        }
        private void pb_Passwd_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter logs in only when CanExecute allows it, with a null parameter in both calls.
            if (e.Key == Key.Return)
            {
                var vm = this.DataContext as CloudUpdateConfigurationDialogViewModel;
                if (vm != null)
                    if (vm.CommandLogin.CanExecute(null))
                        vm.CommandLogin.Execute(null);
            }
        }
        /// <summary>
        /// Owner makes the child dialog sit over this window while it is open modally.
        /// </summary>
        private void btnManageServers_Click(object sender, RoutedEventArgs e)
        {
            // Every configured server can be added, changed or removed there.
            new ConfigureCloudServerDialog() { Owner = this }.ShowDialog();
        }
        /// <summary>
        /// Disposes the view model once the window has closed; the Unloaded handler has already
        /// removed the password subscription.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            var vm = this.DataContext as CloudUpdateConfigurationDialogViewModel;
            if (vm != null)
                vm.Dispose();
            base.OnClosed(e);
        }
    }
}
