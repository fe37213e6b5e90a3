/*
 * MessageBox wraps message boxes for the application and takes its titles from application
 * resources keyed by the icon type. The Show overloads funnel into one method that calls the WPF
 * system message box, owned by the currently active window when there is one. ShowDontAsk instead
 * builds this custom dialog with a "don't ask again" button and reports the choice through a
 * project-level MessageBoxResult. ShowRetry delegates to the Windows Forms message box. The custom
 * window strips the Win32 system-menu bit from its style once its handle exists.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace ZennoLix.Panda.Controls
{
    public partial class MessageBox : Window
    {
        /// <summary>
        /// The unqualified MessageBoxResult here has the values Ok, OkDontAsk and Cancel and is
        /// distinct from System.Windows.MessageBoxResult. A button handler sets this field before
        /// Close, and ShowDialog reads it after the modal loop ends.
        /// </summary>
        private MessageBoxResult m_Result;

        /// <summary>
        /// GWL_STYLE is the index GetWindowLong/SetWindowLong use for the window style bits;
        /// WS_SYSMENU is the bit for the title-bar system menu.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const uint WS_SYSMENU = 0x00080000;

        [DllImport("user32.dll")]
        private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);


        /// <summary>
        /// Every Show overload fills in defaults and forwards down the chain. For example,
        /// Show("x") becomes Show("x", OK, None), then Show("x", OK, None, None), then the
        /// five-argument form with an empty title.
        /// </summary>
        static public System.Windows.MessageBoxResult Show(string message)
        {
            return MessageBox.Show(message, MessageBoxButton.OK, MessageBoxImage.None);
        }

        static public System.Windows.MessageBoxResult Show(string message, string title)
        {
            return MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.None);
        }

        static public System.Windows.MessageBoxResult Show(string message, MessageBoxButton button)
        {
            return MessageBox.Show(message, button, MessageBoxImage.None);
        }

        static public System.Windows.MessageBoxResult Show(string message, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(message, button, image, System.Windows.MessageBoxResult.None);
        }

        /// <summary>
        /// Without an explicit title, the title is derived from the icon by _get_title.
        /// </summary>
        static public System.Windows.MessageBoxResult Show(string message, MessageBoxButton button, MessageBoxImage image, System.Windows.MessageBoxResult defaultResult)
        {
            return MessageBox.Show(message, _get_title(image), button, image, defaultResult);
        }

        static public System.Windows.MessageBoxResult Show(string message, string title, MessageBoxButton button, MessageBoxImage image)
        {
            return MessageBox.Show(message, title, button, image, System.Windows.MessageBoxResult.None);
        }

        /// <summary>
        /// If _get_owner finds an active window, the system box is shown owned by it and stays on
        /// top of that window; otherwise it is shown ownerless.
        /// </summary>
        static public System.Windows.MessageBoxResult Show(string message, string title, MessageBoxButton button, MessageBoxImage image, System.Windows.MessageBoxResult defaultResult)
        {
            Window owner = _get_owner();
            if (owner != null)
            {
                return System.Windows.MessageBox.Show(owner, message, title, button, image, defaultResult);
            }
            else
            {
                return System.Windows.MessageBox.Show(message, title, button, image, defaultResult);
            }
        }

        /// <summary>
        /// Asterisk is the default icon, so the dialog gets the information icon and the notice
        /// title.
        /// </summary>
        static public MessageBoxResult ShowDontAsk(string message)
        {
            return MessageBox.ShowDontAsk(message, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Builds the custom dialog rather than the system one. Owner, title, icon and text are all
        /// set before ShowDialog, because ShowDialog blocks until a button closes the window.
        /// </summary>
        static public MessageBoxResult ShowDontAsk(string message, MessageBoxImage image)
        {
            MessageBox box = new MessageBox();

            box.Owner = _get_owner();
            box.Title = _get_title(image);

            IntPtr img = _get_img(image);

            // With no icon handle the image is collapsed rather than hidden, so it reserves no
            // space beside the text.
            if (img == IntPtr.Zero)
                box.MessageIcon.Visibility = Visibility.Collapsed;
            else
                box.MessageIcon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(img, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            box.Message.Text = message;

            return box.ShowDialog();
        }

        /// <summary>
        /// Maps the icon to a localized title from application resources. Question and any other
        /// unlisted value fall through and yield an empty title.
        /// </summary>
        static private string _get_title(MessageBoxImage image)
        {
            string title = string.Empty;

            try
            {
                // Hand, Exclamation and Asterisk share values with Error/Stop, Warning and
                // Information in MessageBoxImage, so those aliases reach the same cases.
                switch (image)
                {
                    case MessageBoxImage.Asterisk:
                        // The "as string" cast turns a resource of another type into a null title
                        // instead of throwing.
                        title = Application.Current.FindResource("Header.Notice") as string;
                        break;
                    case MessageBoxImage.Hand:
                        title = Application.Current.FindResource("Header.Error") as string;
                        break;
                    case MessageBoxImage.Exclamation:
                        title = Application.Current.FindResource("Header.Warning") as string;
                        break;
                    case MessageBoxImage.None:
                        break;
                }
            }
            catch (ResourceReferenceKeyNotFoundException)
            {
                // Title resource not found.
                title = string.Empty;
            }

            return title;
        }

        /// <summary>
        /// Uses the Windows Forms message box, which offers a Retry/Cancel pair. Retry maps to Ok,
        /// and every other result, including closing the box, maps to Cancel.
        /// </summary>
        static public MessageBoxResult ShowRetry(string message, string title)
        {
            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(message, title, System.Windows.Forms.MessageBoxButtons.RetryCancel, System.Windows.Forms.MessageBoxIcon.Warning);
            if (result== System.Windows.Forms.DialogResult.Retry)
            {
                return MessageBoxResult.Ok;
            }
            return MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Picks the stock system icon handle for the image. Unlisted values return IntPtr.Zero,
        /// which ShowDontAsk treats as "no icon".
        /// </summary>
        static private IntPtr _get_img(MessageBoxImage image)
        {
            IntPtr img = IntPtr.Zero;

            switch (image)
            {
                case MessageBoxImage.Asterisk:
                    img = SystemIcons.Information.Handle;
                    break;
                case MessageBoxImage.Hand:
                    img = SystemIcons.Error.Handle;
                    break;
                case MessageBoxImage.Exclamation:
                    img = SystemIcons.Warning.Handle;
                    break;
                case MessageBoxImage.None:
                    break;
            }

            return img;
        }

        /// <summary>
        /// This hides Window.ShowDialog with "new", so the custom result is returned only when the
        /// call is made through a MessageBox reference. If the window closes without any of the
        /// three buttons, m_Result keeps its default value.
        /// </summary>
        public new MessageBoxResult ShowDialog()
        {
            base.ShowDialog();

            return m_Result;
        }

        /// <summary>
        /// The private constructor means instances are only created by ShowDontAsk.
        /// </summary>
        private MessageBox()
        {
            InitializeComponent();
        }

        private void _ok_click(object sender, RoutedEventArgs e)
        {
            m_Result = MessageBoxResult.Ok;
            // Setting DialogResult on a modal window ends ShowDialog. The result itself is carried
            // in m_Result, so the bool only distinguishes accepting from cancelling.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// OkDontAsk counts as an acceptance like Ok, so callers that only check for cancel treat
        /// both the same way.
        /// </summary>
        private void _dontshow_click(object sender, RoutedEventArgs e)
        {
            m_Result = MessageBoxResult.OkDontAsk;
            this.DialogResult = true;
            this.Close();
        }

        private void _cancel_click(object sender, RoutedEventArgs e)
        {
            m_Result = MessageBoxResult.Cancel;
            this.DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// Picks the application's active window as the owner. SingleOrDefault yields null when
        /// none is active, and callers then show the box without an owner.
        /// </summary>
        private static Window _get_owner()
        {
            return (from x in Application.Current.Windows.Cast<Window>()
                    where x.IsActive == true
                    select x).SingleOrDefault();
        }
        /// <summary>
        /// This is the earliest point at which the window has an HWND. Clearing WS_SYSMENU
        /// (0x00080000) with value &amp; ~WS_SYSMENU keeps every other style bit unchanged before
        /// base initialization continues.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            uint value = GetWindowLong(hwnd, GWL_STYLE);

            //Update the windo style to remove the minimize,maximize and system menu
            SetWindowLong(hwnd, GWL_STYLE, (value & ~(WS_SYSMENU)));
            base.OnSourceInitialized(e);
        }
    }
}
