/*
 * Window that shows per-device progress of a player action, with buttons on each device row that
 * pass the work to the PlayerStatusDialogViewModel set as DataContext. Each row handler gets its
 * Device from the DataContext of the clicked element. Retry and abort run only when the command's
 * CanExecute allows them for that device. After loading, the window places itself through
 * UIHelper, and it sets its top again whenever its size changes.
 */
namespace SignExpress.UI.Utility
{
  using ZennoLix.Sign.Manager;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using ZennoLix.Sign.UI.Utility;
  using ZennoLix.Sign.Utility;
  using ZennoLix.Sign.Model;
  using SignExpress.UI.Utility.Adapter;
  using System.Windows.Threading;

  public partial class PlayerStatusDialog : Window
  {
    public PlayerStatusDialog()
    {
      InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      Left = UIHelper.DecideDlgLeft(ActualWidth);
      Top = UIHelper.DecideDlgTop(ActualHeight);
    }

    private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      Top = UIHelper.DecideDlgTop(ActualHeight);
    }
      
    private PlayerStatusDialogViewModel ViewModel { get { return DataContext as PlayerStatusDialogViewModel; } }

    private void btn_Password_Click(object sender, RoutedEventArgs e)
    {
    	Device deviceItem = _get_device(sender);
    	// The password is read from the EnterTextToolbar that raised the event, so this handler
    	// only works when wired to that control.
    	ViewModel.SetPassword(deviceItem, (sender as ZennoLix.Sign.UI.Controls.EnterTextToolbar).Password);
    }

    private void btn_Retry_Click(object sender, RoutedEventArgs e)
    {
      Device deviceItem = _get_device(sender);

      // CanExecute is checked here because these buttons call the commands directly instead of
      // binding to them.
      if (ViewModel.SendRetryCommand.CanExecute(deviceItem))
      {
        ViewModel.SendRetryCommand.Execute(deviceItem);
      }
    }

    private void btn_Abort_Click(object sender, RoutedEventArgs e)
    {
      Device deviceItem = _get_device(sender);

      if (ViewModel.CancelJobCommand.CanExecute(deviceItem)) {
        ViewModel.CancelJobCommand.Execute(deviceItem);
      }
    }

    private static Device _get_device(object sender)
    {
      // Each row's DataContext is the Device it shows, so any element inside the row gives back
      // its device.
      return (sender as FrameworkElement).DataContext as Device;
    }

    private void border_MouseMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Starts a drag of the window while the left button is held down on the border.
      base.DragMove();
    }
  }
}
