using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace SignExpress.Utility
{
    /// <summary>
    /// Switches the view of the common file dialogs the window opens. The owner window passes its
    /// messages to WndProc; while a file dialog is open the owner receives WM_ENTERIDLE with the
    /// dialog's handle, and the dialog's shell view is then sent the view command once.
    /// </summary>
    public class FileDialogExtender
    {
        public enum DialogViewTypes
        {
            Details = 0x702c,
            Large_Icons = 0x704f,
        }

        private const int WM_ENTERIDLE = 0x0121;
        private const int WM_COMMAND = 0x0111;
        private const int MSGF_DIALOGBOX = 0;
        private const string ShellViewClassName = "SHELLDLL_DefView";

        private IntPtr _lastDialogHandle = IntPtr.Zero;

        public bool Enabled { get; set; }

        public DialogViewTypes DialogViewType { get; set; } = DialogViewTypes.Details;

        /// <summary>
        /// Leaves handled as it is; the message is only watched, never consumed.
        /// </summary>
        public void WndProc(ref Message m, ref bool handled)
        {
            if (!Enabled || m.Msg != WM_ENTERIDLE || m.WParam.ToInt64() != MSGF_DIALOGBOX)
            {
                return;
            }
            IntPtr dialogHandle = m.LParam;
            // The view is set once per dialog, so the user can still change it afterwards.
            if (dialogHandle == IntPtr.Zero || dialogHandle == _lastDialogHandle)
            {
                return;
            }
            IntPtr shellView = _find_child(dialogHandle, ShellViewClassName);
            if (shellView == IntPtr.Zero)
            {
                // The shell view is created a moment after the dialog; a later idle message retries.
                return;
            }
            SendMessage(shellView, WM_COMMAND, (IntPtr)(int)DialogViewType, IntPtr.Zero);
            _lastDialogHandle = dialogHandle;
        }

        private static IntPtr _find_child(IntPtr parent, string className)
        {
            IntPtr found = IntPtr.Zero;
            EnumChildWindows(parent, (hwnd, lparam) =>
            {
                var sb = new StringBuilder(64);
                GetClassName(hwnd, sb, sb.Capacity);
                if (sb.ToString() == className)
                {
                    found = hwnd;
                    return false;
                }
                return true;
            }, IntPtr.Zero);
            return found;
        }

        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
