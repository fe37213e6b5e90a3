using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Shell;
using GongSolutions.Wpf.DragDrop;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security;

namespace SignExpress {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp {
        /// <summary>
        /// Custom entry point. When InitializeAsFirstInstance returns false, Main returns without
        /// creating the App or any window.
        /// </summary>
        [STAThread]
        public static void Main() {
            if (SingleInstance<App>.InitializeAsFirstInstance("AdvancedJumpList")) {
                // Attached before the splash screen and the App exist, so failures during startup
                // also produce a crash report.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                var splash = new SplashScreen("AppData/images/SplashScreen.png");
                // With true, WPF closes the splash automatically once the application has finished
                // loading.
                splash.Show(true);
                var application = new App();
                // Loads App.xaml, including StartupUri. Run then blocks until the application
                // exits.
                application.Init();
                application.Run();

                // Reached only after Run returns.
                SingleInstance<App>.Cleanup();
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
            _show_exception((Exception)e.ExceptionObject, e.IsTerminating);
        }

        public void Init() {
            InitializeComponent();
        }

        /// <summary>
        /// Receives a later launch's arguments but ignores them. Every process with this process
        /// name, including this one, is brought to the front and restored if minimized.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args) {
            foreach (var process in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName)) {
                // 设置顶级窗体为焦点
                NativeMethods.SetForegroundWindow(process.MainWindowHandle);
                // 还原最小化的窗口
                NativeMethods.ShowWindow(process.MainWindowHandle, WindowShowStyle.Restore);
            }
            return true;
        }

        /// <summary>
        /// Configure and StartUp run before base.OnStartup, so the services are ready before
        /// StartupUri creates MainWindow.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e) {
            ManagerService.Configure();
            ManagerService.StartUp();
            _update_language_resources();
            ManagerService.LangManager.CultureChanged += (sender, args) => _update_language_resources();
            base.OnStartup(e);
        }

        /// <summary>
        /// Texts the XAML names as dynamic resources; they follow the current language.
        /// </summary>
        private static readonly string[] c_LanguageResourceKeys = new string[] {
            "Header.EventTrigger", "Header.Presentation", "Header.Schedule.Title",
            "Header.Menu.Copy", "Header.Menu.Delete", "Header.Menu.Duplicate", "Header.Menu.Option", "Header.Menu.Paste",
        };

        private void _update_language_resources() {
            foreach (var key in c_LanguageResourceKeys) {
                this.Resources[key] = ManagerService.LangManager.Text(key, true);
            }
        }

        protected override void OnExit(ExitEventArgs e) {
            try {
                ManagerService.ShutDown();
            } catch (Exception ex) {
                // A null terminating flag marks the report as ApplicationThreadException instead
                // of an AppDomain-level failure.
                _show_exception(ex, null);
            }
        }

        private static class NativeMethods {
            [DllImport("user32.dll")]
            internal static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            internal static extern bool ShowWindow(IntPtr hWnd, WindowShowStyle nCmdShow);
        }

        /// <summary>
        /// Show states passed to ShowWindow. Only Restore is used here.
        /// </summary>
        internal enum WindowShowStyle : uint {
            /// <summary>Hides the window and activates another window.</summary>
            /// <remarks>See SW_HIDE</remarks>
            Hide = 0,
            /// <summary>Activates and displays a window. If the window is minimized
            /// or maximized, the system restores it to its original size and
            /// position. An application should specify this flag when displaying
            /// the window for the first time.</summary>
            /// <remarks>See SW_SHOWNORMAL</remarks>
            ShowNormal = 1,
            /// <summary>Activates the window and displays it as a minimized window.</summary>
            /// <remarks>See SW_SHOWMINIMIZED</remarks>
            ShowMinimized = 2,
            /// <summary>Activates the window and displays it as a maximized window.</summary>
            /// <remarks>See SW_SHOWMAXIMIZED</remarks>
            ShowMaximized = 3,
            /// <summary>Maximizes the specified window.</summary>
            /// <remarks>See SW_MAXIMIZE</remarks>
            Maximize = 3,
            /// <summary>Displays a window in its most recent size and position.
            /// This value is similar to <see cref="ShowNormal"/>, except
            /// the window is not activated.</summary>
            /// <remarks>See SW_SHOWNOACTIVATE</remarks>
            ShowNormalNoActivate = 4,
            /// <summary>Activates the window and displays it in its current size and position.</summary>
            /// <remarks>See SW_SHOW</remarks>
            Show = 5,
            /// <summary>Minimizes the specified window and activates the next top-level
            /// window in the Z order.</summary>
            /// <remarks>See SW_MINIMIZE</remarks>
            Minimize = 6,
            /// <summary>Displays the window as a minimized window. This value is
            /// similar to <see cref="ShowMinimized"/>, except the
            /// window is not activated.</summary>
            /// <remarks>See SW_SHOWMINNOACTIVE</remarks>
            ShowMinNoActivate = 7,
            /// <summary>Displays the window in its current size and position. This
            /// value is similar to <see cref="Show"/>, except the
            /// window is not activated.</summary>
            /// <remarks>See SW_SHOWNA</remarks>
            ShowNoActivate = 8,
            /// <summary>Activates and displays the window. If the window is minimized
            /// or maximized, the system restores it to its original size and
            /// position. An application should specify this flag when restoring
            /// a minimized window.</summary>
            /// <remarks>See SW_RESTORE</remarks>
            Restore = 9,
            /// <summary>Sets the show state based on the SW_* value specified in the
            /// STARTUPINFO structure passed to the CreateProcess function by the
            /// program that started the application.</summary>
            /// <remarks>See SW_SHOWDEFAULT</remarks>
            ShowDefault = 10,
            /// <summary>Windows 2000/XP: Minimizes a window, even if the thread
            /// that owns the window is hung. This flag should only be used when
            /// minimizing windows from a different thread.</summary>
            /// <remarks>See SW_FORCEMINIMIZE</remarks>
            ForceMinimized = 11
        }

        /// <summary>
        /// Writes a crash report under DataDir\report, shows its path, and ends the process with
        /// exit code -1.
        /// </summary>
        private static void _show_exception(Exception eobj, bool? terminating) {
            // A failure whose stack passes through Window.WmClose ends the process at once with
            // code 1, with no report or message.
            if (eobj != null && eobj.StackTrace.Contains("System.Windows.Window.WmClose()")) {
                Environment.Exit(1);
            }

            string filepath = Path.Combine(ManagerService.Settings.DataDir, "report");

            if (!Directory.Exists(filepath)) {
                Directory.CreateDirectory(filepath);
            }

            // Names have one-second resolution, in the form ErrorReport-yyyyMMdd-HHmmss.txt. The
            // writer opens with append set to false, so a second report in the same second
            // replaces the first.
            var path = Path.Combine(filepath, "ErrorReport-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".txt");


            using (TextWriter tw = new StreamWriter(path, false, Encoding.UTF8)) {
                tw.WriteLine(ManagerService.Settings.Version + "(" + ManagerService.Settings.ProductName + ")");
                tw.WriteLine(Environment.OSVersion.VersionString);
                // Each subkey name under NDP is written as an installed .NET entry. Without read
                // permission, a fixed line is written instead.
                try {
                    RegistryKey ndpKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");
                    foreach (var name in ndpKey.GetSubKeyNames()) {
                        tw.WriteLine(".NET " + name);
                    }
                } catch (SecurityException) {
                    tw.WriteLine(".NET unknown version");
                }
                if (terminating != null) {
                    tw.WriteLine("Exception is " + (terminating == true ? "" : "not") + " Terminating.");
                } else {
                    tw.WriteLine("ApplicationThreadException");
                }

                if (eobj == null) {
                    tw.WriteLine("== No exception object ==");
                } else {
                    tw.WriteLine("== Exception.Message ==");
                    tw.WriteLine(eobj.Message);
                    tw.WriteLine("== Exception.StackTrace ==");
                    tw.WriteLine(eobj.StackTrace);
                    tw.WriteLine("== Exception.InnerException ==");
                    tw.WriteLine(eobj.InnerException);
                    tw.WriteLine("-- Exception.End --");
                }
            }

            var sMessage = string.Format("{0} will be terminated.\r\n\r\nPlease see problem details at:\r\n\r\n {1}",
                ManagerService.Settings.ProductName, path);
            var sCaption = string.Format("{0} has some problem.", ManagerService.Settings.ProductName);

            // The message appears only after the file is closed, so the report is complete while
            // the box is open. The exit follows once OK is pressed.
            MessageBox.Show(sMessage, sCaption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            Environment.Exit(-1);
        }
    }
}
