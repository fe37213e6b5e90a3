/*
 * Provides a modal dialog that collects a destination folder, a device type and a password. Its
 * view model's OK and Cancel commands set the window's DialogResult and close it. The window
 * places itself through UIHelper on load and on resize, lets the user drag it, and offers a folder
 * browser that starts at the current path. The password sits in a PasswordBox rather than a
 * binding, so the Closing handler copies it into the view model, and only when the dialog ends
 * with OK.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Apex.MVVM;
using ZennoLix.Panda;
using ZennoLix.Panda.Controls;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Player;
using ZennoLix.Sign.Utility;

namespace SignExpress.UI.Utility
{
    /// <summary>
    /// CreateConfigFileDialog.xaml 的互動邏輯
    /// </summary>
    public partial class CreateConfigFileDialog : Window
    {
        public CreateConfigFileDialog()
        {
            InitializeComponent();
        }

        private void btn_SelectDesitnationPath_Click( object sender , RoutedEventArgs e )
        {
            var d = new System.Windows.Forms.FolderBrowserDialog();
            // Starting the browser at the current text keeps the user's folder when they reopen
            // it. Cancelling the browser leaves the text box untouched.
            d.SelectedPath = this._tbCreatepath.Text;

            if ( System.Windows.Forms.DialogResult.OK == d.ShowDialog() )
                _tbCreatepath.Text = d.SelectedPath;
        }

        private void border_MouseMove_MouseLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            this.DragMove();
        }

        private void window_Loaded( object sender , RoutedEventArgs e )
        {
            this.Left = UIHelper.DecideDlgLeft( this.ActualWidth );
            this.Top = UIHelper.DecideDlgTop( this.ActualHeight );
        }

        private void Window_SizeChanged( object sender , SizeChangedEventArgs e )
        {
            // Only Top is recomputed on resize; Left keeps the value set at load or by dragging.
            this.Top = UIHelper.DecideDlgTop( this.ActualHeight );

        }

        private void window_Main_Closing( object sender , System.ComponentModel.CancelEventArgs e )
        {
            // Closing runs after the OK command has set DialogResult to true, so the password is
            // captured at that point. Cancel, or closing the window any other way, skips this and
            // leaves Password as it was.
            if ( DialogResult == true ) {
                var viewmodel = this.DataContext as CreateConfigFileModel;
                if ( null != viewmodel )
                    viewmodel.Password = this.pb_Passwd.Password;
            }
        }
    }

    public class CreateConfigFileModel : System.ComponentModel.INotifyPropertyChanged
    {
        private string _createPath;
        private string _password;
        private IPlayerProperties _property;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged( string name )
        {
            if ( PropertyChanged != null ) {
                PropertyChanged( this , new System.ComponentModel.PropertyChangedEventArgs( name ) );
            }
        }

        private string _message;
        private DeviceType _devicetype = DeviceType.AndroidAuto;
        public CreateConfigFileModel()
        {

            // Both commands expect the window as their parameter and ignore anything else. The
            // window work goes through ReportProgress because Apex's AsynchronousCommand runs its
            // body off the UI thread, and ReportProgress hands the callback back to it.
            _cancelCmd = new AsynchronousCommand( ( o ) =>
            {
                _cancelCmd.ReportProgress( () =>
                {
                    var wnd = o as Window;
                    if ( null != wnd ) {
                        wnd.DialogResult = false;
                        wnd.Close();
                    }
                } );
            } );

            _okCmd = new AsynchronousCommand( ( o ) =>
                 {
                     _okCmd.ReportProgress( () =>
                       {
                           var wnd = o as Window;
                           if ( null != wnd ) {
                               wnd.DialogResult = true;
                               wnd.Close();
                           }
                       } );
                 } );
        }

        private AsynchronousCommand _cancelCmd;
        public Command CancelCommand
        {
            get { return _cancelCmd; }
        }

        private AsynchronousCommand _okCmd;
        public Command OKCommand
        {
            get { return _okCmd; }
        }

        public string CreatePath { get { return _createPath; } set { if ( value != _createPath ) { _createPath = value; OnPropertyChanged( "CreatePath" ); } } }
        public DeviceType DeviceType
        {
            get
            {
                return _devicetype;
            }
            set
            {
                // Normalizes any value to one of two types: a type whose API is Exp becomes
                // DeviceType.Exp, and every other value becomes AndroidAuto. The event is raised
                // even when the stored value does not change.
                switch ( DeviceTypeUtility.ApiOfType( value ) ) {
                    case DeviceApi.Exp:
                        _devicetype = DeviceType.Exp;
                        break;
                    default:
                        _devicetype = DeviceType.AndroidAuto;
                        break;
                }

                OnPropertyChanged( "DeviceType" );
            }

        }

        public string Password { get { return _password; } set { if ( _password != value ) { _password = value; OnPropertyChanged( "Password" ); } } }

        /// <summary>
        /// Unlike the other properties, this one raises no change notification.
        /// </summary>
        public IPlayerProperties Property { get { return _property; } set { _property = value; } }

        public string Message
        {
            get { return _message; }
            set
            {
                // Literal backslash-r-backslash-n sequences are converted to Environment.NewLine
                // before the comparison, so setting the same text again raises nothing. Null and
                // empty strings are stored as given.
                var value2 = value;
                if ( !string.IsNullOrEmpty( value2 ) ) {
                    value2 = value2.Replace( "\\r\\n" , Environment.NewLine );
                }

                if ( _message != value2 ) {
                    _message = value2;
                    OnPropertyChanged( "Message" );
                }
            }
        }
    }
}
