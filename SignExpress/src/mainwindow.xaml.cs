/*
 * Hosts the application's main WPF window: it shows the current page and its matching toolbar,
 * routes every application command, and reacts to events raised by the manager services. The pages
 * are built once and looked up by page enum; when the view manager's page changes,
 * ViewManager_CurrentPageChanged swaps CurrentPageViewModel, whose setter chooses the toolbar and
 * retitles the window. CanExcute and ExcuteCommand always offer a command to the current page
 * first and fall back to the window's own handling only when the page leaves it unhandled.
 * Exporting runs on a BackgroundWorker whose completion sends the prepared playlist to USB, LAN
 * players, the Google service or a cloud server. Events from synchronizer, player and
 * authentication managers are marshalled onto the dispatcher, and two of them block their raising
 * thread until the user's answer has been written back into the event arguments.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Weblib.CloudServer;
using ZennoLix.Sign.Manager.WidgetUpdater;
using ZennoLix.Panda.Controls;
using System.Diagnostics;
using ZennoLix.Sign.Utility;
using ZennoLix.Utility;
using SignExpress.UI.Utility;
using System.Windows.Input;
using System.Windows.Interop;
using System.Globalization;
using System.ComponentModel;
using SignExpress.UI.Toolbar;
using System.Windows.Threading;
using SignExpress.UI.Page;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using SignExpress.UI.Utility.Adapter;
using MessageBox = ZennoLix.Panda.Controls.MessageBox;
using MessageBoxResult = System.Windows.MessageBoxResult;
namespace SignExpress
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the constructor, so Instance returns null until a MainWindow has been built and
        /// afterwards refers to the most recently built one.
        /// </summary>
        static MainWindow g_Instance;
        public static MainWindow Instance
        {
            get { return g_Instance;}
        }

        IPage _currentPageViewModel;
        IToolbar _currentToolbar;

        /// <summary>
        /// The localized "Menu.Update" text is a format string whose first slot receives the
        /// product name. LangManager_CultureChanged raises PropertyChanged for this name so a bound
        /// menu header is rebuilt in the new language.
        /// </summary>
        public String SoftwareUpdateName
        {
            get { return String.Format(ManagerService.LangManager.Text("Menu.Update", true), ManagerService.Settings.ProductName); }
        }

        /// <summary>
        /// Written by _updater_UpdateInfoChanged after each update check; the setter always raises
        /// PropertyChanged, even when the value is unchanged, so bindings refresh on every report.
        /// </summary>
        bool _isNewVersionDetect = false;
        public bool IsNewVersionDetect
        {
            get { return _isNewVersionDetect; }
            set
            {
                _isNewVersionDetect = value;
                OnPropertyChanged("IsNewVersionDetect");
            }
        }
        /// <summary>
        /// Starts from a default update description so bindings have an object to read before the
        /// first update check has reported anything.
        /// </summary>
        SAUpdater.FileFormat.UpdateXml _softwareUpdateInfo = SAUpdater.FileFormat.UpdateXml.createDefaultUpdateInfo();
        public SAUpdater.FileFormat.UpdateXml SoftwareUpdateInfo
        {
            get { return _softwareUpdateInfo; }
            set
            {
                _softwareUpdateInfo = value;
                OnPropertyChanged("SoftwareUpdateInfo");
            }
        }

        /// <summary>
        /// Each page instance is created once with the window and reused on every visit, so a page
        /// keeps its state between visits. Navigation always indexes this dictionary with the view
        /// manager's page, so an enum value without an entry here would throw KeyNotFoundException.
        /// ViewManager_CurrentPageChanged also searches the values by reference to learn which page
        /// is being left, which works because each instance appears once.
        /// </summary>
        readonly Dictionary<enumPage, IPage> _dicPages = new Dictionary<enumPage, IPage>
        {
            {enumPage.PAGE_MAIN                 , new Page_Main()},
            {enumPage.PAGE_PRESENTATION_EDITOR  , new Page_TemplateEditor()},
            {enumPage.PAGE_TEMPLATE_SELECT      , new Page_TemplateSelector()},
            {enumPage.PAGE_SCHEDULE             , new Page_Schedule()},
            {enumPage.PAGE_PLAYER_CONFIG        , new Page_PlayerConfig()},
        };

        public IPage CurrentPageViewModel
        {
            get { return _currentPageViewModel; }
            private set
            {
                // Reference comparison: assigning the page that is already current does nothing,
                // so no toolbar change, no PropertyChanged and no title update happen in that
                // case.
                if (_currentPageViewModel != value)
                {
                    _currentPageViewModel = value;

                    // The toolbar choice reads the view manager's page rather than the value just
                    // assigned, so the two must agree; the constructor and
                    // ViewManager_CurrentPageChanged both assign exactly
                    // _dicPages[ViewManager.CurrentPage].
                    switch (ManagerService.ViewManager.CurrentPage)
                    {
                        case enumPage.PAGE_MAIN:
                            {
                                CurrentToolbar = Toolbars.FirstOrDefault(tb => tb is Toolbar_System);
                                break;
                            }
                        case enumPage.PAGE_PLAYER_CONFIG:
                            {
                                // The player configuration page shows no toolbar. The object
                                // stored in _paramGoToPageTemp by the GoToPage command is handed
                                // to the page's view model as the preselected player ids; a value
                                // that is not an IEnumerable<Guid> becomes null through the "as"
                                // cast.
                                CurrentToolbar = null;
                                UserControl pageControl = _currentPageViewModel as UserControl;
                                if (pageControl != null)
                                {
                                    PlayerConfigViewModel playerConfigViewModel = pageControl.DataContext as PlayerConfigViewModel;
                                    if (playerConfigViewModel != null)
                                    {
                                        playerConfigViewModel.SelectedPlayerID = _paramGoToPageTemp as IEnumerable<Guid>;
                                    }
                                    // Cleared after use so a later visit to the player
                                    // configuration page, reached without parameters, does not
                                    // preselect the players from an earlier visit.
                                    _paramGoToPageTemp = null;
                                }
                            }
                            break;
                        case enumPage.PAGE_PRESENTATION_EDITOR:
                        case enumPage.PAGE_SCHEDULE:
                            {
                                CurrentToolbar = Toolbars.FirstOrDefault(tb => tb is Toolbar_Editor);
                                break;
                            }
                        // Reached only by the template selector, the one dictionary page not named
                        // above. Its previous/next toolbar shows a caption that depends on what is
                        // being added: for a new playlist the function filter title is run through
                        // the language manager, for a new slide the current playlist's filter
                        // title is shown as it is.
                        default:
                            {
                                CurrentToolbar = Toolbars.FirstOrDefault(tb => tb is Toolbar_PrevNext);
                                switch (ManagerService.EditInfoManager.AddMode)
                                {
                                    case EnumAddMode.AddPlaylist:
                                        {
                                            PlaylistCreationParameter param = ManagerService.EditInfoManager.AddParam as PlaylistCreationParameter;
                                            if (param != null)
                                            {
                                                // CurrentToolbar is not null here because _toolbars
                                                // always holds a Toolbar_PrevNext instance.
                                                CurrentToolbar.Information = ManagerService.LangManager.Text(param.FuncFilter.FuncFilterTitle, true);
                                            }
                                        }
                                        break;
                                    case EnumAddMode.AddSlide:
                                        Playlist plist = ManagerService.EditInfoManager.CurrentPlaylist;
                                        if (plist != null)
                                        {
                                            CurrentToolbar.Information = plist.FuncFilter.FuncFilterTitle;
                                        }
                                        else
                                        {
                                            // With no playlist open the caption falls back to the
                                            // title of the "no function filter" value.
                                            CurrentToolbar.Information = PlaylistFuncFilter.NoFuncFilter.FuncFilterTitle;
                                        }
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            }
                    }
                    // Raised only after CurrentToolbar has been chosen, so a binding reacting to
                    // the new page already sees the matching toolbar; the title is then recomputed
                    // for the new page.
                    OnPropertyChanged("CurrentPageViewModel");
                    _updateTitle();
                }
            }
        }

        /// <summary>
        /// The setter skips notification when the same toolbar instance is assigned again, which
        /// happens when moving between the editor and the schedule page since both use
        /// Toolbar_Editor.
        /// </summary>
        public IToolbar CurrentToolbar
        {
            get { return _currentToolbar; }
            private set
            {
                if (_currentToolbar != value)
                {
                    _currentToolbar = value;
                    OnPropertyChanged("CurrentToolbar");
                }
            }
        }

        /// <summary>
        /// Exactly one instance of each toolbar kind exists; the page setter finds them by type
        /// with FirstOrDefault. The system toolbar starts hidden, so showing it depends on code
        /// outside this window class.
        /// </summary>
        readonly List<IToolbar> _toolbars = new List<IToolbar> {
            new Toolbar_System(){Visibility = System.Windows.Visibility.Hidden},
            new Toolbar_PrevNext(),
            new Toolbar_Editor()
        };
        IEnumerable<IToolbar> Toolbars
        {
            get { return _toolbars; }
        }

        /// <summary>
        /// A single worker serves all exports. CanExcute refuses Export while it is busy, which
        /// keeps RunWorkerAsync from being called on a running worker, where it would throw
        /// InvalidOperationException.
        /// </summary>
        BackgroundWorker bgw_export = new BackgroundWorker();

        Utility.FileDialogExtender _extender = new Utility.FileDialogExtender();

        /// <summary>
        /// Maps a player id to the firmware file last sent to it so a retry in Upgrade mode can
        /// resend the same file; entries are only added or overwritten in this class.
        /// </summary>
        Dictionary<Guid, Uri> _firmwareUpgradeFile = new Dictionary<Guid, Uri>();

        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so its handler can touch settings and
        /// start the updater without marshalling.
        /// </summary>
        System.Windows.Forms.Timer _autoUpdateCheckTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Holds the error text of the latest failed cloud login, written by
        /// _update_iadeacare_service_control and shown when the failure icon is clicked.
        /// </summary>
        String _cloudLoginErrorMessage = string.Empty;

        public FeatureItem SupportFeature
        {
            get { return ManagerService.Settings.SupportFeature; }
        }

        public ICommand CommandConfigCloudServer
        {
            get { return Commands.ConfigCloudServer; }
        }

        /// <summary>
        /// Order matters: the static instance is published first, the page is chosen before
        /// InitializeComponent because the page setter touches no named XAML element, and
        /// DataContext is set last so bindings resolve once all properties hold their first values.
        /// </summary>
        public MainWindow()
        {
            g_Instance = this;

            // 5000 ms delays the first update check five seconds after construction, giving the
            // window time to load before the updater may show UI.
            _autoUpdateCheckTimer.Interval = 5000;
            _autoUpdateCheckTimer.Tick += (a, c) =>
            {
                // Stopping and disposing inside the first tick makes the check run once per
                // window, not every five seconds.
                _autoUpdateCheckTimer.Stop();
                _autoUpdateCheckTimer.Dispose();
                // The flag is read before it is cleared. On the first start the check reports even
                // when no update exists; later starts only ask for update info.
                bool firstStartUp = ManagerService.Settings.FirstStartUp;
                ManagerService.Settings.FirstStartUp = false;
                _software_update_check(firstStartUp ? true : false, firstStartUp ? false : true);
            };
            _autoUpdateCheckTimer.Start();

            // The view manager's page at startup decides the first page; the setter also picks the
            // toolbar and sets the window title.
            CurrentPageViewModel = _dicPages[ManagerService.ViewManager.CurrentPage];

            InitializeComponent();
            init_Bgw_export();
            DataContext = this;
        }

        /// <summary>
        /// The window handle exists only from this point, so this is the earliest place to enable
        /// the file dialog extender and hook the message loop.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            _extender.Enabled = true;
            _extender.DialogViewType = SignExpress.Utility.FileDialogExtender.DialogViewTypes.Large_Icons;

            (PresentationSource.FromVisual(this) as HwndSource).AddHook(new HwndSourceHook(WndProc));
        }

        /// <summary>
        /// Repackages the WPF hook arguments as a Windows Forms message for the extender. It always
        /// returns zero; whether WPF processes the message further depends only on the handled flag
        /// the extender sets.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            System.Windows.Forms.Message wmsg = System.Windows.Forms.Message.Create(hwnd, msg, wParam, lParam);
            _extender.WndProc(ref wmsg, ref handled);
            return IntPtr.Zero;
        }

        /// <summary>
        /// At most one progress dialog is tracked at a time; CanExcute for ShowHideProgressBar
        /// consults this field to decide whether a hide request has anything to close.
        /// </summary>
        ZennoLix.Sign.UI.Controls.ProgressDialog m_ProgressBarDialog = null;
        /// <summary>
        /// A bool parameter means show or hide; any other parameter is cast to string, so a
        /// non-empty message shows the dialog with that text and an empty or null one hides it. For
        /// example "Login cloud service by x. Please wait..." shows it, false closes it. Any type
        /// other than bool or string throws InvalidCastException.
        /// </summary>
        private void _show_hide_ProgressBarDialog(object parameter, int downCountSeconds = 0)
        {
            bool show = false;
            string message = string.Empty;
            if (parameter is bool)
            {
                show = (bool)parameter;
            }
            else
            {
                message = (string)parameter;
                show = !string.IsNullOrEmpty(message);
            }
            if (show)
            {
                // start progress bar
                if (null != m_ProgressBarDialog)
                {
                    m_ProgressBarDialog.Close();
                }
                m_ProgressBarDialog = ZennoLix.Sign.UI.Controls.ProgressDialog.Create(this, string.Empty, message, downCountSeconds);
                m_ProgressBarDialog.IsProgressBarIndeterminate = true;
                m_ProgressBarDialog.CancalButtonVisibility = false;
                // ShowDialog blocks this call in a nested message loop until the dialog closes;
                // the matching hide call arrives as another dispatched operation that runs inside
                // that loop and closes it.
                m_ProgressBarDialog.ShowDialog();
            }
            else
            {
                // stop
                if (null != m_ProgressBarDialog)
                {
                    // The field still refers to the closed dialog afterwards, so CanExcute keeps
                    // accepting hide requests after this.
                    m_ProgressBarDialog.Close();
                }
            }
        }

        /// <summary>
        /// Subscribes to the manager events first, so status changes during the rest of loading are
        /// not missed, and then fills the account panels and menus with their current state.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ManagerService.ContentSynchronizer.ProcessWarning += new EventHandler<WarningEventArgs>(ContentSynchronizer_ProcessWarning);
            ManagerService.LangManager.CultureChanged += new EventHandler(LangManager_CultureChanged);
            ManagerService.PlaylistManager.StatusChanged += new EventHandler<PlaylistChangedEventArgs>(PlaylistManager_StatusChanged);
            ManagerService.ViewManager.IsWaitingModalControlChanged += new EventHandler(ViewManager_IsWaitingModalControlChanged);
            ManagerService.ViewManager.CurrentPageChanged += new EventHandler(ViewManager_CurrentPageChanged);
            ManagerService.GoogleServiceManager.SAServiceStatusChanged += new ZennoLix.Weblib.SAWebServiceManager.SAServiceStatusChangedEventHandler(GoogleDriveManager_LoginStatusChanged);
            ManagerService.ZennoLixCareAuthenticationService.LoginStatusChanged += new EventHandler<ZennoLix.Weblib.AccountStatus>(ZennoLixCareAuthenticationService_LoginStatusChanged);
            ManagerService.PlayerManager.PlayerHasNoCloudUpdatePermissionEvent += new EventHandler<PlayerHasNoCloudUpdatePermissionArgs>(PlayerManager_PlayerHasNoCloudUpdatePermissionEvent);
            ManagerService.AuthenticationServiceManager.ExportabilityWarningEvent += new EventHandler<AuthenticationServiceManager.ExportabilityWarningParams>(AuthenticationServiceManager_ExportabilityWarningEvent);
            _update_iadeacare_service_control();
            _update_google_service_control();
            _initMenuItem();

            // Shows a waiting bar only when cloud support is on, an account is remembered, its
            // login is still in progress and at least one cloud server is configured; otherwise
            // loading finishes without one.
            if (SupportFeature.CloudServer == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support)
            {
                // Check if on cloud content loading is required
                var acsts = ManagerService.ZennoLixCareAuthenticationService.AccountLoginStatus;
                if (!string.IsNullOrEmpty(acsts.Account) && acsts.LoginStatus == ZennoLix.Weblib.LoginStatus.ProcessingLogin
                    && ZennoLix.Weblib.CloudServerManager.GetInstance().AllCloudServerInfo.Count() > 0)
                {
                    // The flag lets RemoveCloudContentLoadingbar run its work once, whichever of
                    // content loaded or login failure arrives first.
                    _mLaunchCloudContentLoadingbar = true;
                    ZennoLix.Weblib.Manager.CloudContentManager.GetInstance().CloudContentLoaded += MainWindow_CloudContentLoaded;

                    // This message is built from literal English text plus the account name and is
                    // not localized.
                    string message = "Login cloud service by " + acsts.Account + ". Please wait...";
                    if (Commands.ShowHideProgressBar.CanExecute(message))
                    {
                        // Dispatched rather than executed here because showing the progress dialog
                        // is modal and would otherwise block Window_Loaded until the bar was
                        // closed.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                            Commands.ShowHideProgressBar.Execute(message);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// RemoveCloudContentLoadingbar dispatches the hide itself, so this handler may run on
        /// whatever thread raises the event.
        /// </summary>
        private void MainWindow_CloudContentLoaded(object sender, ZennoLix.Weblib.Manager.CloudContentLoadedEventArgs e)
        {
            RemoveCloudContentLoadingbar();
        }

        private bool _mLaunchCloudContentLoadingbar = false;
        /// <summary>
        /// Unsubscribes from CloudContentLoaded and closes the waiting bar only when Window_Loaded
        /// started it; later calls find the flag cleared and do nothing. It is called both when
        /// cloud content has loaded and when the login fails.
        /// </summary>
        private void RemoveCloudContentLoadingbar()
        {
            if (_mLaunchCloudContentLoadingbar)
            {
                _mLaunchCloudContentLoadingbar = false;
                ZennoLix.Weblib.Manager.CloudContentManager.GetInstance().CloudContentLoaded -= MainWindow_CloudContentLoaded;
                // CanExecute(false) is true only once a progress dialog has been created, so
                // nothing is dispatched if the bar never appeared.
                if (Commands.ShowHideProgressBar.CanExecute(false))
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        Commands.ShowHideProgressBar.Execute(false);
                    }));
                }
            }
        }

        /// <summary>
        /// Returns without a dialog when there is nothing to warn about: no arguments, an
        /// exportable playlist, an empty playlist id or no affected players. The rest runs on the
        /// dispatcher so the manager's thread is not held up.
        /// </summary>
        private void AuthenticationServiceManager_ExportabilityWarningEvent(object sender, AuthenticationServiceManager.ExportabilityWarningParams param)
        {
            if (null == param || param.Exportability == AuthenticationServiceManager.Exportability.Enable || param.PlaylistID == Guid.Empty || param.PlayerIDs.Count() == 0)
            {
                return;
            }
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                string message = string.Empty;
                Boolean loginRequired = false;
                // Turns each non-exportable reason into warning text. Three reasons also set
                // loginRequired so the browser opens the login page after the dialog: both "no
                // license" cases and cloud content in the LAN without the care account.
                // Unrecognized values leave the message empty and end without a dialog.
                switch (param.Exportability)
                {
                    case AuthenticationServiceManager.Exportability.Unable_LocalContent_not_in_LAN_in_ZennoLixCare:
                        message = ManagerService.LangManager.Text("Text.Warning.Export.LocalContent.NotinLANinZennoLixCare", true);
                        break;
                    case AuthenticationServiceManager.Exportability.Unable_LocalContent_not_in_LAN_not_in_ZennoLixCare:
                        message = ManagerService.LangManager.Text("Text.Warning.Export.LocalContent.NotinLANnotinZennoLixCare", true);
                        break;
                    case AuthenticationServiceManager.Exportability.Unable_CloudContent_in_LAN_ZennoLixCare_account_logout:
                        // This reason uses literal English text instead of a localized key.
                        message = "This playlist is a cloud playlist, and could be removed when you are logged-in.";
                        break;
                    case AuthenticationServiceManager.Exportability.Unable_CloudContent_in_LAN_in_ZennoLixCare_offline:
                        message = ManagerService.LangManager.Text("Text.Warning.Export.CloudContent.inLANinZennoLixCareOffline", true);
                        break;
                    case AuthenticationServiceManager.Exportability.Unable_CloudContent_in_LAN_in_ZennoLixCare_no_license:
                        message = ManagerService.LangManager.Text("Text.Warning.Export.CloudContent.NoLicense", true);
                        loginRequired = true;
                        break;
                    case AuthenticationServiceManager.Exportability.Unable_CloudContent_in_LAN_not_in_ZennoLixCare:
                        message = ManagerService.LangManager.Text("Text.Warning.Export.CloudContent.inLANNotinZennoLixCare", true);
                        loginRequired = true;
                        break;
                    case AuthenticationServiceManager.Exportability.Unable_CloudContent_in_LAN_not_current_ZennoLixCare_account:
                        message = ManagerService.LangManager.Text("Text.Warning.Export.CloudContent.inLANNotCurrentZennoLixCareAccount", true);
                        break;
                    case AuthenticationServiceManager.Exportability.Unable_CloudContent_not_in_LAN_in_ZennoLixCare_offline:
                        message = ManagerService.LangManager.Text("Text.Warning.Export.CloudContent.NotinLANinZennoLixCareOffline", true);
                        break;
                    case AuthenticationServiceManager.Exportability.Unable_CloudContent_not_in_LAN_in_ZennoLixCare_no_license:
                        message = ManagerService.LangManager.Text("Text.Warning.Export.CloudContent.NotinLANinZennoLixCareNoLicense", true);
                        loginRequired = true;
                        break;
                    case AuthenticationServiceManager.Exportability.Unable_CloudContent_not_in_LAN_not_in_ZennoLixCare:
                        message = ManagerService.LangManager.Text("Text.Warning.Export.CloudContent.NotinLANNotinZennoLixCare", true);
                        break;
                    default:
                        break;
                }
                if (String.IsNullOrEmpty(message))
                {
                    return;
                }
                // The text becomes: the localized failure header, a blank line, the reason, then
                // one line per affected player added by the loop below.
                message = (ManagerService.LangManager.Text("Text.Warning.Export.Fail", true) + Environment.NewLine + Environment.NewLine + message + Environment.NewLine);

                ZennoLix.Sign.Manager.PlayerStatus2 ps;
                string displayName;
                // Players known to the player manager are listed by name; unknown ids are listed
                // as their GUID text.
                foreach (var guid in param.PlayerIDs)
                {
                    if (ManagerService.PlayerManager.GetPlayerStatus(guid, out ps))
                    {
                        displayName = ps.Name;
                    }
                    else
                    {
                        displayName = guid.ToString();
                    }
                    message = String.Format("{0}{1}{2}", message, Environment.NewLine, displayName);
                }

                // A true result cancels the export for exactly the listed players; closing the
                // dialog any other way leaves the export running.
                bool? dlgResult = new WarningDialog(message, null, null, false) { Owner = this, Title = ManagerService.LangManager.Text("Button.Export", true) }.ShowDialog();

                if (dlgResult == true)
                {
                    ManagerService.ContentSynchronizer.CancelPlayerExport(param.PlayerIDs);
                }

                // Opens the login page in the default browser after the dialog closes, regardless
                // of how the user answered it.
                if (loginRequired)
                {
                    System.Diagnostics.Process.Start(ManagerService.ZennoLixCareAuthenticationService.LoginUrl.AbsoluteUri);
                }

            }));
        }

        /// <summary>
        /// Runs on the dispatcher because it touches UI elements. A failed login also removes the
        /// cloud waiting bar, since the content it waits for will not arrive; every status then
        /// refreshes the account icon panel.
        /// </summary>
        private void ZennoLixCareAuthenticationService_LoginStatusChanged(object sender, ZennoLix.Weblib.AccountStatus e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (e.LoginStatus == ZennoLix.Weblib.LoginStatus.Login_Fail)
                {
                    RemoveCloudContentLoadingbar();
                }
                _update_iadeacare_service_control();
            }), System.Windows.Threading.DispatcherPriority.Normal, null);
        }

        /// <summary>
        /// Blocks the manager's thread until the dispatched dialog has finished, so args.Cancel
        /// holds the user's choice by the time the manager continues and reads it.
        /// </summary>
        private void PlayerManager_PlayerHasNoCloudUpdatePermissionEvent(object sender, PlayerHasNoCloudUpdatePermissionArgs args)
        {
            var operation = this.Dispatcher.BeginInvoke(new Action<PlayerHasNoCloudUpdatePermissionArgs>(_show_no_cloud_update_permission_player), args);
            while (operation.Wait() != DispatcherOperationStatus.Completed) ;
        }

        /// <summary>
        /// Select is lazy, so the names are looked up when string.Join runs. Known players are
        /// named through a Device wrapper that is disposed right after its name is read; unknown
        /// ids fall back to their GUID text.
        /// </summary>
        private void _show_no_cloud_update_permission_player(PlayerHasNoCloudUpdatePermissionArgs args)
        {
            IEnumerable<String> ilstNoPermissionPlayers = args.NoPermissionPlayerIDs.Select(id => {
                ZennoLix.Sign.Manager.PlayerStatus2 p;
                if (ManagerService.PlayerManager.GetPlayerStatus(id, out p))
                {
                    using (var dev = new ZennoLix.Sign.UI.Utility.Device(p))
                    {
                        return dev.Name;
                    }
                }
                else
                {
                    return id.ToString();
                }
            });
            string message = string.Format(ManagerService.LangManager.Text("Text.Warning.ShowNoCloudUpdatePermissionPlayer", true), string.Join("\u002C" + Environment.NewLine, ilstNoPermissionPlayers));
            bool showBtnConfirm = false;
            // The confirm button and the question appear only when some players can still be
            // updated. For example, 5 targeted players of which 2 lack permission shows the
            // question; 2 targeted of which 2 lack permission shows only the warning.
            if (args.TryToDoCloudUpdatePlayerIDs.Count() > args.NoPermissionPlayerIDs.Count())
            {
                showBtnConfirm = true;
                message += Environment.NewLine + Environment.NewLine + ManagerService.LangManager.Text("Text.Warning.ConfirmIfContinueToExportOtherPlayer", true);
            }

            bool? dlgResult =  new WarningDialog(message, null, null, showBtnConfirm) { Owner = this, Title = ManagerService.LangManager.Text("Button.Export", true) }.ShowDialog();
            
            // Declining cancels the export for every targeted player; confirming cancels it only
            // for those without permission. With the example above, declining stops all 5,
            // confirming stops the 2 and lets the other 3 continue.
            if (dlgResult != true)
            {
                args.Cancel = true;
                ManagerService.ContentSynchronizer.CancelPlayerExport(args.TryToDoCloudUpdatePlayerIDs);
            }
            else
            {
                args.Cancel = false;
                ManagerService.ContentSynchronizer.CancelPlayerExport(args.NoPermissionPlayerIDs);
            }
        }

        /// <summary>
        /// The Google service can report status changes off the UI thread, so the panel refresh is
        /// dispatched.
        /// </summary>
        private void GoogleDriveManager_LoginStatusChanged(object sender, ZennoLix.Weblib.SAServiceStatusChangedEventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                _update_google_service_control();
            }), System.Windows.Threading.DispatcherPriority.Normal, null);
        }

        /// <summary>
        /// Same waiting pattern as the permission handler: the raising thread stays blocked until
        /// the message box has recorded the user's answer in e.Cancel.
        /// </summary>
        private void ContentSynchronizer_ProcessWarning(object sender, WarningEventArgs e)
        {
            var operation = this.Dispatcher.BeginInvoke(new Func<WarningEventArgs, bool>(_show_synchronizer_warning_message), e);
            while (operation.Wait() != DispatcherOperationStatus.Completed) ;
        }

        /// <summary>
        /// Only Stop_Failed shows anything. A retryable failure offers retry/cancel and cancels on
        /// Cancel; a cancelable one asks OK/Cancel and cancels on anything but OK; any other
        /// failure just informs and leaves e.Cancel as it was. It always returns true, which serves
        /// only as the Func result.
        /// </summary>
        private bool _show_synchronizer_warning_message(WarningEventArgs e)
        {
            if(e.Status == ZennoLix.Sign.Synchronizer.ProcessingStatus.Stop_Failed)
            {
                string caption = ManagerService.LangManager.Text("Button.Export", true);
                if (e.Retry)
                {
                    e.Cancel = (ZennoLix.Panda.Controls.MessageBoxResult.Cancel == MessageBox.ShowRetry(e.Message, caption));
                }
                else if (e.IsCancelable)
                {
                    e.Cancel = (MessageBoxResult.OK != MessageBox.Show(e.Message, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question));
                }
                else
                {
                    MessageBox.Show(e.Message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            return true;
        }

        /// <summary>
        /// Records where GoToPrevPage should return. Only entering the template selector remembers
        /// the page being left; any other page change resets it to the main page. For example
        /// editor then template selector sets it to the editor, while main then player config sets
        /// it to main.
        /// </summary>
        private void ViewManager_CurrentPageChanged(object sender, EventArgs e)
        {
            _prevPage = enumPage.PAGE_MAIN;
            if (enumPage.PAGE_TEMPLATE_SELECT == ManagerService.ViewManager.CurrentPage)
            {
                // CurrentPageViewModel still refers to the page being left here because it is
                // reassigned only after this search.
                foreach (var kvpPageTypePair in _dicPages)
                {
                    if (kvpPageTypePair.Value == this.CurrentPageViewModel)
                    {
                        _prevPage = kvpPageTypePair.Key;
                        break;
                    }
                }
            }
            CurrentPageViewModel = _dicPages[ManagerService.ViewManager.CurrentPage];
        }

        /// <summary>
        /// Removal with a fresh delegate works because delegates compare equal when target and
        /// method match.
        /// </summary>
        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            ManagerService.ContentSynchronizer.ProcessWarning -= new EventHandler<WarningEventArgs>(ContentSynchronizer_ProcessWarning);
            ManagerService.LangManager.CultureChanged -= new EventHandler(LangManager_CultureChanged);
            ManagerService.PlaylistManager.StatusChanged -= new EventHandler<PlaylistChangedEventArgs>(PlaylistManager_StatusChanged);
            ManagerService.ViewManager.IsWaitingModalControlChanged -= new EventHandler(ViewManager_IsWaitingModalControlChanged);
            ManagerService.GoogleServiceManager.SAServiceStatusChanged -= new ZennoLix.Weblib.SAWebServiceManager.SAServiceStatusChangedEventHandler(GoogleDriveManager_LoginStatusChanged);
            ManagerService.ZennoLixCareAuthenticationService.LoginStatusChanged -= new EventHandler<ZennoLix.Weblib.AccountStatus>(ZennoLixCareAuthenticationService_LoginStatusChanged);
            ManagerService.AuthenticationServiceManager.ExportabilityWarningEvent -= new EventHandler<AuthenticationServiceManager.ExportabilityWarningParams>(AuthenticationServiceManager_ExportabilityWarningEvent);
        }

        /// <summary>
        /// Two dispatcher operations coordinate a reload of the edited cloud playlist: the
        /// confirmation operation shows the notice, the reload operation switches to the new
        /// version. Each has its own lock because the events and the task continuation that touch
        /// them can run on different threads.
        /// </summary>
        object _lock_object_confirm_reload_cloud_playlist = new object();
        object _lock_object_reload_cloud_playlist = new object();
        DispatcherOperation _operation_confirm_reload_cloud_playlist = null;
        DispatcherOperation _operation_reload_cloud_playlist = null;

        /// <summary>
        /// Cloud playlist changes that come from a local edit, the local repository or a new cloud
        /// version are saved straight away. A new version of the playlist being edited instead goes
        /// through a notice and a reload.
        /// </summary>
        private void PlaylistManager_StatusChanged(object sender, PlaylistChangedEventArgs e)
        {

            switch (e.Mode)
            {
                case PlaylistChangedMode.CloudPlaylistChangedContent:
                    {
                        PlaylistChangedUpdateTypeArgs args = e.Content as PlaylistChangedUpdateTypeArgs;
                        if (null == args)
                        {
                            break;
                        }
                        switch (args.UpdateType)
                        {
                            case PlaylistChangedUpdateTypeArgs.UpdateMode.LocalEdit:
                            case PlaylistChangedUpdateTypeArgs.UpdateMode.LoadFromLocalRepository:
                            case PlaylistChangedUpdateTypeArgs.UpdateMode.NewVersionOfCloudPlaylist:
                                ManagerService.PlaylistManager.SavePlaylist(e.PlaylistID);
                                break;
                            case PlaylistChangedUpdateTypeArgs.UpdateMode.NewVersionOfMarkedVerParam:
                                {
                                    // A null current playlist throws here and is turned into
                                    // Guid.Empty, so with no playlist open the change is ignored
                                    // unless its id is empty as well.
                                    Guid idOfEdittingPlylst;
                                    try { idOfEdittingPlylst = ManagerService.EditInfoManager.CurrentPlaylist.ID; }
                                    catch { idOfEdittingPlylst = Guid.Empty; }
                                    if (idOfEdittingPlylst != e.PlaylistID)
                                    {
                                        break;
                                    }
                                
                                    // While a notice is still pending, further events return at
                                    // once, so a burst of version changes produces a single notice
                                    // and reload.
                                    lock (_lock_object_confirm_reload_cloud_playlist)
                                    {
                                        if (null != _operation_confirm_reload_cloud_playlist && _operation_confirm_reload_cloud_playlist.Status != DispatcherOperationStatus.Completed)
                                        {
                                            return;
                                        }
                                    }

                                    bool isShowConfirmMessageToUser = true;
                                    // If a reload is still queued, it is aborted and replaced; the
                                    // user already saw a notice for it, so the replacement runs
                                    // without showing another.
                                    lock (_lock_object_reload_cloud_playlist)
                                    {
                                        if (null != _operation_reload_cloud_playlist && _operation_reload_cloud_playlist.Status != DispatcherOperationStatus.Completed)
                                        {
                                            isShowConfirmMessageToUser = false;
                                            _operation_reload_cloud_playlist.Abort();
                                        }
                                    }

                                    lock (_lock_object_confirm_reload_cloud_playlist)
                                    {
                                        // The notice is queued on the dispatcher; when
                                        // isShowConfirmMessageToUser is false the operation
                                        // completes at once and goes straight on to the reload.
                                        _operation_confirm_reload_cloud_playlist = Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            if (isShowConfirmMessageToUser)
                                            {
                                                MessageBox.Show(ManagerService.LangManager.Text("Text.Warning.CloudPlaylistChanged", true));
                                            }
                                        }));
                                        // After the notice, a task posts the progress dialog
                                        // without waiting, then its continuation queues the
                                        // reload. Both go through the same dispatcher, so the
                                        // progress dialog is already showing when the reload runs
                                        // inside its modal loop, switches to the playlist,
                                        // refreshes the page and closes the dialog.
                                        _operation_confirm_reload_cloud_playlist.Completed += (objOperationConfirm, argsOperationConfirm) =>
                                        {
                                            Task.Factory.StartNew(() =>
                                            {
                                                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                                {
                                                    _show_hide_ProgressBarDialog(true, 0);
                                                }));
                                            }).ContinueWith(
                                                (prevTask) =>
                                                {
                                                    lock (_lock_object_reload_cloud_playlist)
                                                    {
                                                        _operation_reload_cloud_playlist = Application.Current.Dispatcher.BeginInvoke(
                                                            new Action(
                                                                () =>
                                                                {
                                                                    ManagerService.EditInfoManager.SetCurrentPlaylistID(e.PlaylistID);
                                                                    CurrentPageViewModel.Refresh();
                                                                    _show_hide_ProgressBarDialog(false, 0);
                                                                }
                                                            )
                                                        );
                                                    }
                                                    // Clearing the pending notice only after the reload
                                                    // has been queued lets the next version change show
                                                    // a new notice instead of being swallowed.
                                                    lock (_lock_object_confirm_reload_cloud_playlist)
                                                    {
                                                        _operation_confirm_reload_cloud_playlist = null;
                                                    }
                                                }
                                            );
                                        };
                                    }
                                    break;
                                }
                            default:
                                break;
                        }
                        break;
                    }
                case PlaylistChangedMode.Update:
                    // Player assignment (reported as an update) affects the CanExecute answers of
                    // several commands, so WPF is asked to query them again.
                    CommandManager.InvalidateRequerySuggested();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Reapplies the new language to every piece of text this window builds in code: the update
        /// menu name, both rebuilt menus, the title and each toolbar.
        /// </summary>
        private void LangManager_CultureChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("SoftwareUpdateName");
            _update_language_menuitem();
            _update_google_service_menuitem();
            _updateTitle();
            foreach (IToolbar toolBar in this.Toolbars)
            {
                toolBar.CultureChanged();
            }
        }

        /// <summary>
        /// When the modal wait ends, every control disabled earlier is re-enabled through
        /// reflection and the list is cleared. When it starts, the modal control and its chain of
        /// visual ancestors are collected so that everything else in the window can be disabled.
        /// </summary>
        private void ViewManager_IsWaitingModalControlChanged(object sender, EventArgs e)
        {
            if (!ManagerService.ViewManager.IsWaitingModalControl)
            {
                foreach (var control in _controls_disabled)
                {
                    System.Reflection.PropertyInfo info = control.GetType().GetProperty("IsEnabled");
                    if (info != null)
                    {
                        info.SetValue(control, true, null);
                    }
                }
                _controls_disabled.Clear();
                return;
            }
            DependencyObject parent = ManagerService.ViewManager.ModalControl as DependencyObject;
            List<DependencyObject> exceptParent = new List<DependencyObject>();
            exceptParent.Add(parent);
            DependencyObject grandparent;
            // Walks upward from the modal control. For a control inside a Grid inside a Border
            // inside this window the list becomes [control, Grid, Border, window]; the walk also
            // stops if it runs out of parents, which adds null as the last entry.
            for (DependencyObject child = parent;
                child != null;
                child = grandparent)
            {
                grandparent = VisualTreeHelper.GetParent(child);
                exceptParent.Add(grandparent);
                if (grandparent == this || grandparent == null)
                {
                    break;
                }
            }
            _disable_child_controls(this, ref exceptParent);
        }

        System.Collections.Generic.List<DependencyObject> _controls_disabled = new List<DependencyObject>();
        /// <summary>
        /// Descends from the window. A node on the ancestor path is removed from the list and its
        /// children are searched further; once the modal control itself is removed and the list is
        /// empty, its own children are left alone. Any other node that has an IsEnabled property is
        /// disabled and recorded, and its children are skipped because disabling the node already
        /// disables them in WPF. Nodes without the property are searched through.
        /// </summary>
        private void _disable_child_controls(DependencyObject d, ref List<DependencyObject> exceptelements)
        {
            if (exceptelements.Contains(d))
            {
                exceptelements.Remove(d);
                if (exceptelements.Count == 0)
                {
                    return;
                }
            }
            else
            {
                // Reflection finds IsEnabled on any element type that declares it, so element
                // types sharing no common base class are handled alike.
                System.Reflection.PropertyInfo info = d.GetType().GetProperty("IsEnabled");
                if (info != null)
                {
                    info.SetValue(d, false, null);
                    _controls_disabled.Add(d);
                    return;
                }
            }
            for (int nChildIdx = 0; nChildIdx < VisualTreeHelper.GetChildrenCount(d); nChildIdx++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(d, nChildIdx);
                _disable_child_controls(child, ref exceptelements);
            }
        }

        /// <summary>
        /// Win32 calls used to read and write the window's style bits.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, uint dwNewLong);

        /// <summary>
        /// GWL_STYLE selects the window style value and WS_SYSMENU is the style bit that shows the
        /// title bar's system menu and its buttons.
        /// </summary>
        const int GWL_STYLE = -16;
        const uint WS_SYSMENU = 0x80000;

        /// <summary>
        /// Sets or clears only the system menu bit and writes the style back, leaving every other
        /// style bit as it was.
        /// </summary>
        private void _set_system_menu_enable(bool enable)
        {
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            uint style = GetWindowLong(hwnd, GWL_STYLE);

            if (enable)
            {
                style |= WS_SYSMENU;
            }
            else
            {
                style &= ~WS_SYSMENU;
            }

            SetWindowLong(hwnd, GWL_STYLE, style);
        }

        /// <summary>
        /// While a modal control is waiting, keyboard focus arriving anywhere in the window makes
        /// the modal control reset its UI capture so input stays with it.
        /// </summary>
        private void Window_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (ManagerService.ViewManager.IsWaitingModalControl)
            {
                ManagerService.ViewManager.ModalControl.ResetUICapture();
            }
        }

        private void _initMenuItem()
        {
            _update_language_menuitem();
            _update_google_service_menuitem();
        }

        /// <summary>
        /// Rebuilds the language menu: the current culture is inserted at the top and checked, a
        /// separator follows, and the other cultures come below it. With English, German and French
        /// available and German current, the menu reads German (checked), separator, English,
        /// French. With one culture or none the menu is hidden instead.
        /// </summary>
        private void _update_language_menuitem()
        {
            if (ManagerService.LangManager.AvailableCultures.Count > 1)
            {
                mnuLang.Items.Clear();

                Separator sp = new Separator();
                mnuLang.Items.Add(sp);

                foreach (CultureInfo culture in ManagerService.LangManager.AvailableCultures)
                {
                    MenuItem item = new MenuItem();
                    item.Header = culture.NativeName;
                    item.CommandParameter = culture;
                    item.Command = Commands.ChangeLang;
                    if (culture.Equals(ManagerService.LangManager.Culture))
                    {
                        item.IsChecked = true;
                        mnuLang.Items.Insert(0, item);
                    }
                    else
                    {
                        mnuLang.Items.Add(item);
                    }
                }
            }
            else
            {
                mnuLang.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        #region _export bgw

        /// <summary>
        /// Attaches the worker's handlers once from the constructor; wiring them again would run
        /// each export step twice.
        /// </summary>
        private void init_Bgw_export()
        {
            bgw_export.DoWork += new DoWorkEventHandler(bgw_export_DoWork);
            bgw_export.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_export_RunWorkerCompleted);
        }

        /// <summary>
        /// Runs on a worker thread. A missing or wrongly typed argument throws, which reaches
        /// RunWorkerCompleted as e.Error. Any export of the edited playlist still running is
        /// cancelled first; a list of missing files becomes the result; otherwise the export data
        /// is generated and, on success, the playlist is saved and paired with its content
        /// snapshot. If generation fails, Result stays null.
        /// </summary>
        private void bgw_export_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = null;
            ExportCommandParams paramss = e.Argument as ExportCommandParams;
            if (null == paramss)
            {
                throw new ArgumentNullException();
            }
            
            ManagerService.ContentSynchronizer.CancelPlaylistExport(ManagerService.EditInfoManager.CurrentPlaylist.ID);
            IEnumerable<string> lstFileMissed = ManagerService.EditInfoManager.CheckCurrentPlaylist();
            if(lstFileMissed.Count() > 0)
            {
                e.Result = lstFileMissed;
                return;
            }

            if (ManagerService.TemplateManager.GenerateExportData())
            {
                ManagerService.PlaylistManager.SavePlaylist(ManagerService.EditInfoManager.CurrentPlaylist.ID);
                e.Result = new Tuple<ExportCommandParams, Playlist>(paramss, ManagerService.EditInfoManager.CurrentPlaylist.ContentSnapshoot);
            }
        }

        /// <summary>
        /// Runs on the UI thread once the worker ends, and first closes the progress dialog that
        /// ExcuteCommand opened, in every outcome. Errors, missing files, a null result and a null
        /// snapshot each end with a message and no export.
        /// </summary>
        private void bgw_export_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _show_hide_ProgressBarDialog(false, 0);

            if (null != e.Error)
            {
                MessageBox.Show(ManagerService.LangManager.Text("Text.Warning.Export.Fail", true));
                return;
            }

            // A list of missing files is shown one path per line between blank lines, inside the
            // localized missing-file text.
            if (e.Result is IEnumerable<string>)
            {
                IEnumerable<string> lstFilesMissed = e.Result as IEnumerable<string>;
                string strFileMissed = string.Join(Environment.NewLine, lstFilesMissed);
                MessageBox.Show(String.Format(ManagerService.LangManager.Text("Text.Warning.Export.FileMissed", true), Environment.NewLine + strFileMissed + Environment.NewLine),
                                ManagerService.LangManager.Text("Text.Warning.Export.Fail", true));
                return;
            }

            Tuple<ExportCommandParams, Playlist> args = e.Result as Tuple<ExportCommandParams, Playlist>;
            if (null == args)
            {
                MessageBox.Show(ManagerService.LangManager.Text("Text.Warning.Export.Fail", true));
                return;
            }
            ExportCommandParams param = args.Item1;
            Playlist playlist = args.Item2;
            if (null == playlist)
            {
                MessageBox.Show(ManagerService.LangManager.Text("Text.Warning.Export.Fail", true));
                return;
            }
            // USB exports ask for a target folder and password; Player and CloudServer exports
            // share the player selection and then branch on the Google service.
            switch (param.mode)
            {
                case ExportMode.USB:
                    {
                        Uri targetroot;
                        string password;
                        if (_show_export_usb_dialog(out targetroot, out password))
                        {
                            ManagerService.ContentSynchronizer.Synchronize(playlist, targetroot, password);
                        }
                    }
                    break;
                case ExportMode.Player:
                case ExportMode.CloudServer:
                    // A playlist with no assigned players asks for some first; declining the
                    // selection ends the export with no status dialog.
                    if (0 >= playlist.PlayerID.Count())
                    {
                        List<Guid> dst_player;
                        if (!_show_export_select_player_dialog(playlist.ID, out dst_player))
                        {
                            return;
                        }
                        foreach (Guid player in dst_player)
                        {
                            playlist.AddPlayer(player);
                        }
                    }
                    // When the Google service is enabled it takes over delivery for both modes,
                    // including cloud server exports. If it is enabled but not connected the
                    // export stops silently, without the status dialog.
                    if (ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled)
                    {
                        if (!ManagerService.GoogleServiceManager.ServiceStatus.IsConnect)
                        {
                            return;
                        }
                        SyncronizeCommandParams parameter = new SyncronizeCommandParams(playlist.ID, playlist.PlayerID);
                        if (Commands.UploadToGoogleServer.CanExecute(parameter))
                        {
                            Commands.UploadToGoogleServer.Execute(parameter);
                        }
                    }
                    else
                    {
                        switch (param.mode)
                        {
                            case ExportMode.CloudServer:
                                // For cloud exports param.parameters holds the target server id as
                                // a Guid, the same value CanExcute already checked.
                                SyncronizeCloudCommandParams cloudParam = new SyncronizeCloudCommandParams((Guid)param.parameters, playlist.ID, playlist.PlayerID);
                                if (Commands.UploadToCloudServer.CanExecute(cloudParam))
                                {
                                    Commands.UploadToCloudServer.Execute(cloudParam);
                                }
                                break;
                            default:
                                ManagerService.ContentSynchronizer.Synchronize(playlist, playlist.PlayerID, null);
                                break;
                        }
                    }
                    // Shown after both the Google and the direct paths so the user can follow each
                    // player's progress.
                    _show_export_player_status_dialog(playlist);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The view model is disposed once the modal dialog closes, since ShowDialog returns only
        /// then.
        /// </summary>
        private void _show_upgrade_player_status_dialog(Guid[] players, string filepath)
        {
            using (PlayerStatusDialogViewModel vm = new PlayerStatusDialogViewModel(players, filepath))
            {
                new PlayerStatusDialog()
                {
                    Owner = this,
                    DataContext = vm
                }.ShowDialog();
            }
        }

        /// <summary>
        /// Passing AddPlayerHandlerEvent lets the status dialog add players and start their export
        /// from inside the dialog.
        /// </summary>
        private void _show_export_player_status_dialog(IPlaylist playlist)
        {
            using (PlayerStatusDialogViewModel vm = new PlayerStatusDialogViewModel(playlist.PlayerID, playlist.ID, new PlayerStatusDialogViewModel.AddPlayerCallback(AddPlayerHandlerEvent)))
            {
                new PlayerStatusDialog()
                {
                    Owner = this,
                    DataContext = vm
                }.ShowDialog();
            }
        }

        /// <summary>
        /// The dialog is preselected with a USB path found by CommonAPIs. Both out values are set
        /// before the dialog opens so every return leaves them defined; on confirmation the chosen
        /// path must be absolute for the Uri constructor.
        /// </summary>
        private bool _show_export_usb_dialog(out Uri rootpath, out string password)
        {
            rootpath = null;
            password = string.Empty;
            ExportToUsbDialog dlg = new ExportToUsbDialog()
            {
                SelectedPath = CommonAPIs.FindUSBPath(),
                Owner = this
            };
            if (false == dlg.ShowDialog())
            {
                return false;
            }
            rootpath = new Uri(dlg.SelectedPath);
            password = dlg.Password;
            return true;
        }
        #endregion

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            // The about box shows the product name and version on two lines.
            MessageBox.Show(ManagerService.Settings.ProductName + Environment.NewLine + ManagerService.Settings.Version);
        }

        /// <summary>
        /// Navigating to the current page does nothing. The import menu is collapsed first and
        /// shown again only when the main page is the target.
        /// </summary>
        private void _excute_go_to_page(enumPage pagegoto)
        {
            if (ManagerService.ViewManager.CurrentPage == pagegoto)
            {
                return;
            }
            _menuPlaylistImport.Visibility = System.Windows.Visibility.Collapsed;

            switch (pagegoto)
            {
                case enumPage.PAGE_MAIN:
                    // Going back to the main page asks about unsaved edits, reloading the playlist
                    // if they are dropped; cancelling keeps the user on the current page. The
                    // playlist's cached memory is then released.
                    if (!_confirmUnsavedData(true))
                    {
                        return;
                    }

                    if (null != ManagerService.EditInfoManager.CurrentPlaylist)
                    {
                        ManagerService.EditInfoManager.CurrentPlaylist.ReleaseMemoryCachedData();
                    }
                    _menuPlaylistImport.Visibility = System.Windows.Visibility.Visible;
                    break;
                case enumPage.PAGE_TEMPLATE_SELECT:
                    break;
                default:
                    //page is page_editor

                    if (ManagerService.ViewManager.CurrentPage == enumPage.PAGE_TEMPLATE_SELECT)
                    {
                        // The cast holds because the view manager's page is the template selector,
                        // and CurrentPageViewModel is kept in step with it.
                        Page_TemplateSelector pageSelector = this.CurrentPageViewModel as Page_TemplateSelector;
                        TaskFileInfo selectedTemplate;
                        if (ManagerService.TemplateProvider.GetTemplate(pageSelector.SelectedTaskID, out selectedTemplate))
                        {
                            bool modifyPlaylist = false;
                            // A pending add request is carried out once and then reset to None so
                            // later navigation does not repeat it. Only a new playlist sets
                            // modifyPlaylist; an unknown mode throws NotImplementedException.
                            if (ManagerService.EditInfoManager.AddMode != EnumAddMode.None)
                            {
                                switch (ManagerService.EditInfoManager.AddMode)
                                {
                                    case EnumAddMode.AddPlaylist:
                                        {
                                            PlaylistCreationParameter param = ManagerService.EditInfoManager.AddParam as PlaylistCreationParameter;
                                            if (param != null)
                                            {
                                                Guid newplaylistGUID = ManagerService.PlaylistManager.CreatePlaylist(param.Name, param.FuncFilter, selectedTemplate.TemplateSpecialType);
                                                ManagerService.EditInfoManager.SetCurrentPlaylistID(newplaylistGUID);
                                                modifyPlaylist = true;
                                            }
                                        }
                                        break;
                                    case EnumAddMode.AddSlide:
                                        {
                                            SlideInfo slide = ManagerService.EditInfoManager.AddParam as SlideInfo;
                                            ManagerService.EditInfoManager.AddSlide(slide);
                                            ManagerService.EditInfoManager.CurrentSlide = slide;
                                        }
                                        break;
                                    case EnumAddMode.AddInteractivity:
                                        {
                                            InteractivityInfo activity = ManagerService.EditInfoManager.AddParam as InteractivityInfo;
                                            ManagerService.EditInfoManager.AddInteractivity(activity);
                                            ManagerService.EditInfoManager.CurrentInteractivity = activity;
                                        }
                                        break;
                                    default:
                                        throw new NotImplementedException();
                                }
                                ManagerService.EditInfoManager.SetAddMode(EnumAddMode.None, null);
                            }

                            // The template is copied into a new temporary folder named from a
                            // time-based id, so the presentation edits its own copy and the
                            // template stays unchanged. For example the copy lands in TmpPath plus
                            // that id's text.
                            Guid subresgid = Guid.NewGuid();
                            Id tmpid = Id.NewFromTime();
                            string tmpsubrespath = Path.Combine(ManagerService.Settings.TmpPath, tmpid.ToString());
                            DirectoryIO.Copy(selectedTemplate.UnzipPath, tmpsubrespath, true);
                                            
                            Presentation presitem = new Presentation(new Uri(tmpsubrespath), subresgid, selectedTemplate.IsEmptyLayout, selectedTemplate.TemplateSpecialType);
                            ManagerService.EditInfoManager.AddPresentation(presitem);
                                            
                            // Only a freshly created playlist is saved here, so its presentation
                            // exists on disk from the start.
                            if (modifyPlaylist)
                            {
                                ManagerService.PlaylistManager.SavePlaylist(ManagerService.EditInfoManager.CurrentPlaylist.ID);
                            }
                        }
                    }
                    break;
            }
            // Set only after the playlist and presentation are ready;
            // ViewManager_CurrentPageChanged reads this value to swap the page, so the new page
            // sees the prepared data.
            ManagerService.ViewManager.CurrentPage = pagegoto;

            // With RS232 supported, its menu is visible only on the editor and schedule pages and
            // only when the playlist's function filter allows it; an enabled protocol changes the
            // header to an English "modify" text, which mnuTools_SubmenuOpened replaces with
            // localized text whenever the menu opens.
            if (this.SupportFeature.RS232 == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support)
            {
                menuEnableRS232.Visibility = (pagegoto == enumPage.PAGE_PRESENTATION_EDITOR || pagegoto == enumPage.PAGE_SCHEDULE) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                if (null != ManagerService.EditInfoManager.CurrentPlaylist)
                {
                    if (false == ManagerService.EditInfoManager.CurrentPlaylist.FuncFilter.Support_RS232)
                    {
                        menuEnableRS232.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    if(ManagerService.EditInfoManager.CurrentPlaylist.IsRS232Enable == true)
                    {
                        menuEnableRS232.Header = "Modify serial protocol";
                    }
                }
            }
            // The device configuration menu is hidden on the template selector and elsewhere
            // follows the feature flag.
            menuDeviceConfig.Visibility = pagegoto == enumPage.PAGE_TEMPLATE_SELECT ? System.Windows.Visibility.Collapsed : (ManagerService.Settings.SupportFeature.DeviceConfigure == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        /// <param name="autoSave">auto save when playlist was changed but not saved</param>
        private bool _confirmUnsavedData(bool reloadplst, bool autoSave = false)
        {
            // Returns true when the caller may go on and false when the user cancels. No open
            // playlist means nothing to lose.
            Playlist changedPlaylist = ManagerService.EditInfoManager.CurrentPlaylist;
            if (null == changedPlaylist)
            {
                return true;
            }
            // Refreshes the recorded modification times and returns the URLs of files that
            // changed. An unedited playlist with changed files drops cached thumbnails of remote
            // files only and is saved so the new times persist.
            var modifiedFileURLs = changedPlaylist.UpdateFileModifyTime();
            if(changedPlaylist.IsContentChanged == false)
            {
                if(modifiedFileURLs.Count() >0)
                {
                    foreach (Uri remoteFileURL in modifiedFileURLs.Where(url => !url.IsFile))
                    {
                        //clean remote media thumbnail file only
                        ManagerService.ResourcePool.RemoveCache(remoteFileURL);
                    }
                    ManagerService.PlaylistManager.SavePlaylist(changedPlaylist.ID);
                }
                return true;
            }

            //playlist has been changed
            if (autoSave)
            {
                ManagerService.TemplateManager.SaveCache();
                ManagerService.PlaylistManager.SavePlaylist(changedPlaylist.ID);
                return true;
            }
            string message;
            // PlaylistInfo is disposed once the display name has been read into the message.
            using (PlaylistInfo info = new PlaylistInfo(changedPlaylist))
            {
                message = string.Format(ManagerService.LangManager.Text("Text.Warning.Playlist.Save", true), info.DisplayName);
            }
            
            MessageBoxResult mbr = MessageBox.Show(message, MessageBoxButton.YesNoCancel);
            switch (mbr)
            {
                // Yes saves. No drops cached thumbnails of changed remote files and, when
                // reloadplst is set, reloads the playlist from storage so the edits disappear.
                // Cancel or closing the box returns false.
                case MessageBoxResult.Yes:
                    ManagerService.TemplateManager.SaveCache();
                    ManagerService.PlaylistManager.SavePlaylist(changedPlaylist.ID);
                    return true;
                case MessageBoxResult.No:
                    //delete unsaved thumbnail file
                    foreach(Uri file in modifiedFileURLs.Where(url=>!url.IsFile))
                    {
                        ManagerService.ResourcePool.RemoveCache(file);
                    }
                    
                    if (reloadplst)
                    {
                        ManagerService.PlaylistManager.ReloadPlaylist(ManagerService.EditInfoManager.CurrentPlaylist.ID);
                    }
                    return true;
                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// The current page answers first through the shared args; when it marks the command
        /// handled its result is final. Only unhandled commands reach the defaults below, and
        /// unknown ones are refused.
        /// </summary>
        public bool CanExcute(CommandType command, object parameter)
        {
            CommandExcuteArgs args = new CommandExcuteArgs(parameter);

            if (null != CurrentPageViewModel) {
                CurrentPageViewModel.CanExecute(ref args, command);
                if( args.handled)
                {
                    return args.result;
                }
            }

            switch (command)
            {
                case CommandType.ChangeLang:
                    return parameter is CultureInfo && ManagerService.LangManager.AvailableCultures.Contains(parameter as CultureInfo);
                case CommandType.Export:
                {
                    // Refused while an export is running because the single worker cannot be
                    // restarted until it finishes.
                    if(bgw_export.IsBusy)
                    {
                    return false;
                    }
                    ExportCommandParams param = parameter as ExportCommandParams;
                    if (null == param)
                    {
                        return false;
                    }

                    // A cloud export also needs a known server that is authorized and has no job
                    // pending, uploading or removing; for example an authorized server that is
                    // uploading refuses a second export until the upload ends.
                    if(ExportMode.CloudServer == param.mode)
                    {
                        Guid serverid = (Guid)param.parameters;
                        CloudServerStatus status = ManagerService.CloudServerManager.GetCloudServerStatus(serverid);
                        if (null == status || status.AuthorityStatus != AuthorityStatus.Authorized || (status.JobStatus == JobStatus.pending || status.JobStatus == JobStatus.uploading || status.JobStatus == JobStatus.removing))
                        {
                            return false;
                        }
                    }

                    return true;
                }
                case CommandType.GoToPage:
                    {
                        // Accepts a bare page value or GoToPageCommandParams and refuses
                        // navigation to the page already shown.
                        bool canExecute = (parameter is enumPage || parameter is GoToPageCommandParams);
                        if (canExecute)
                        {
                            GoToPageCommandParams param;
                            if (!(parameter is GoToPageCommandParams))
                            {
                                param = new GoToPageCommandParams() { page = ((enumPage)parameter) };
                            }
                            else
                            {
                                param = (GoToPageCommandParams)parameter;
                            }
                            if (param.page == ManagerService.ViewManager.CurrentPage)
                            {
                                canExecute = false;
                            }
                        }
                        return canExecute;
                    }
                case CommandType.GoToPrevPage:
                    return true;
                case CommandType.GoToNextPage:
                    return true;
                case CommandType.Discrad:
                {
                    // Discarding is offered only for a playlist with unsaved edits.
                    Playlist activeplaylist = ManagerService.EditInfoManager.CurrentPlaylist;
                    if (null == activeplaylist)
                    {
                        return false;
                    }
                    return activeplaylist.IsContentChanged;
                }
                case CommandType.SetConfig:
                    // Only a page that answers SetConfig itself (the player configuration page)
                    // enables it.
                    return false;
                // A hide request, false or an empty message, needs an existing dialog; a show
                // request is always allowed. A parameter that is neither bool nor string throws
                // InvalidCastException here.
                case CommandType.ShowHideProgressBar:
                    if (parameter is bool)
                    {
                        if (false == (bool)parameter && null == m_ProgressBarDialog)
                        {
                            return false;
                        }
                        return true;
                    }
                    else if (string.IsNullOrEmpty((string)parameter) && null == m_ProgressBarDialog)
                    {
                        return false;
                    }
                    return true;
                case CommandType.RetryExport:
                    return true;
                case CommandType.ViewPlayerStatus:
                    // The parameter is cast to Guid, so any other non-null type throws; an empty
                    // id or one without assigned players is refused.
                    if (null == parameter)
                    {
                        return false;
                    }
                    else
                    {
                        Guid guid = (Guid)parameter;
                        return (guid != Guid.Empty && ManagerService.PlayerGroupManager.GetAssignedPlayersByID(guid).Count > 0);
                    }
                case CommandType.Syncronize:
                {
                    // Synchronizing needs a known playlist and at least one target player.
                    SyncronizeCommandParams param = parameter as SyncronizeCommandParams;
                    if (null == param)
                    {
                        return false;
                    }
                    if (null == ManagerService.PlaylistManager.GetPlaylist(param.Content))
                    {
                        return false;
                    }
                    return (param.Players.Count() > 0);
                }
                case CommandType.CancelSyncronize:
                    return (parameter is Guid && (Guid)parameter != Guid.Empty);
                case CommandType.UploadToGoogleServer:
                {
                    // Unlike Syncronize, uploading to the Google service accepts an empty player
                    // list as long as the playlist exists.
                    SyncronizeCommandParams param = parameter as SyncronizeCommandParams;
                    if (null == param)
                    {
                        return false;
                    }
                    return (null != ManagerService.PlaylistManager.GetPlaylist(param.Content));
                }
                case CommandType.UploadToCloudServer:
                    {
                        // Both the playlist and the target server's properties must resolve.
                        SyncronizeCloudCommandParams param = parameter as SyncronizeCloudCommandParams;
                        if (null == param)
                        {
                            return false;
                        }
                        IPlaylist playlist = ManagerService.PlaylistManager.GetPlaylist(param.Content);
                        ICloudServerProperty cloudProperty = ManagerService.CloudServerManager.GetCloudServerProperty(param.ServerID);
                        return (null != playlist && null != cloudProperty);
                    }
                case CommandType.ConfigCloudServer:
                {
                    // Cloud server configuration is available only from the main page.
                    return this.CurrentPageViewModel is Page_Main;
                }
                default:
                    return false;
            }
        }

        /// <summary>
        /// Focus is cleared synchronously first, so an edit box bound with the default LostFocus
        /// trigger can push its value before the command reads data. The page then gets the first
        /// chance to handle the command; unlike CanExcute, no null check guards
        /// CurrentPageViewModel here.
        /// </summary>
        public void ExcuteCommand(CommandType command, object parameter)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Keyboard.ClearFocus();
            }));
            CommandExcuteArgs arges = new CommandExcuteArgs(parameter);
            CurrentPageViewModel.Execute(ref arges, command);
            if (arges.handled)
            {
                return;
            }
            switch (command)
            {
                case CommandType.ChangeLang:
                {
                    // The culture change is also stored as the last user language so the choice is
                    // reused later.
                    ManagerService.LangManager.Culture = (CultureInfo)parameter;
                    ManagerService.Settings.LastUserLanguage = ManagerService.LangManager.Culture.Name;
                    break;
                }
                case CommandType.Export:
                {
                    ExportCommandParams param = parameter as ExportCommandParams;
                    if (null == param || ExportMode.Unknown == param.mode)
                    {
                        break;
                    }
                    // The first cloud export of a playlist not already in cloud mode asks for
                    // confirmation and stops on refusal; afterwards the playlist records cloud
                    // mode and the server id. Other modes only remember the last export mode used.
                    if (ExportMode.CloudServer == param.mode)
                    {
                        //Check export to cloud hint message
                        if (ManagerService.EditInfoManager.CurrentPlaylist.ExportSettings.Mode != PlaylistExportMode.CloudServer)
                        {
                            var result = new WarningDialog(ManagerService.LangManager.Text("Text.Notice.ExportPlaylistToCloud.Message", true), ManagerService.LangManager.Text("Text.Confirmed", true))
                            {
                                Owner = this,
                                Title = ManagerService.LangManager.Text("Text.Notice.ExportPlaylistToCloud.Title", true)
                            }.ShowDialog();

                            if(result != true)
                            {
                                break;
                            }
                        }
                        ManagerService.EditInfoManager.CurrentPlaylist.ExportSettings = new ExportSettings()
                        {
                            Mode = PlaylistExportMode.CloudServer,
                            Parameters = param.parameters
                        };
                    }
                    else if (param.mode != ManagerService.Settings.LastExportMode)
                    {
                        ManagerService.Settings.LastExportMode = param.mode;
                    }
                    
                    // The worker is started before the progress dialog because showing the dialog
                    // blocks here until RunWorkerCompleted closes it.
                    bgw_export.RunWorkerAsync(param);
                    _show_hide_ProgressBarDialog(true,0);
                    break;
                }
                case CommandType.GoToPage:
                    {
                        GoToPageCommandParams param;
                        if (!(parameter is GoToPageCommandParams))
                        {
                            param = new GoToPageCommandParams() { page = ((enumPage)parameter) };
                        }
                        else
                        {
                            param = (GoToPageCommandParams)parameter;
                        }

                        // The page being left may veto the switch, for example to keep the user on
                        // it.
                        if (!CurrentPageViewModel.ConfirmSwitch(param.page))
                        {
                            break;
                        }

                        // Stored before navigating so the page setter can hand it to the player
                        // configuration page.
                        _paramGoToPageTemp = param.parameters;
                        _excute_go_to_page(param.page);
                    }
                    break;

                // Going back from the template selector drops the pending add request; the target
                // is _prevPage, which is the main page unless the selector was entered from
                // another page.
                case CommandType.GoToPrevPage:
                {
                    if (enumPage.PAGE_TEMPLATE_SELECT == ManagerService.ViewManager.CurrentPage)
                    {
                        ManagerService.EditInfoManager.SetAddMode(EnumAddMode.None, null);
                    }

                    _excute_go_to_page(_prevPage);
                    break;
                }
                case CommandType.GoToNextPage:
                {
                    // Going forward opens the editor, or the schedule page when the template
                    // selector was entered from the schedule.
                    enumPage pageGoto = enumPage.PAGE_PRESENTATION_EDITOR;
                    if(_prevPage == enumPage.PAGE_SCHEDULE)
                    {
                        pageGoto = enumPage.PAGE_SCHEDULE;
                    }

                    if (!CurrentPageViewModel.ConfirmSwitch(pageGoto))
                    {
                        break;
                    }

                    _excute_go_to_page(pageGoto);
                    break;
                }
                case CommandType.Discrad:
                {
                    // The confirmation runs through Dispatcher.Invoke so the message box opens on
                    // the UI thread and its answer comes back synchronously. Discarding reloads
                    // the playlist, moves the schedule page back to the editor and refreshes
                    // whichever page is current.
                    if (!this.Dispatcher.Invoke(new Func<bool>(() =>
                    {
                        return (MessageBoxResult.Yes == MessageBox.Show(ManagerService.LangManager.Text("Text.Warning.Discard", true), MessageBoxButton.YesNo, MessageBoxImage.None));
                    })))
                    {
                        break;
                    }
                    ManagerService.EditInfoManager.ReloadCurrentPlaylist();
                    if (enumPage.PAGE_SCHEDULE == ManagerService.ViewManager.CurrentPage)
                    {
                        ManagerService.ViewManager.CurrentPage = enumPage.PAGE_PRESENTATION_EDITOR;
                    }
                    CurrentPageViewModel.Refresh();
                    break;
                }
                case CommandType.ShowHideProgressBar:
                    _show_hide_ProgressBarDialog(parameter);
                    break;
                case CommandType.RetryExport:
                {
                    // A playlist id retries all failed exports of that playlist, once
                    // exportability to its assigned players has been checked; a playlist with no
                    // players skips the check.
                    if (parameter is Guid)
                    {
                        Guid playlistID = (Guid)parameter;

                        IPlaylist selectedPlaylist = ManagerService.PlaylistManager.GetPlaylist(playlistID);
                        if (selectedPlaylist != null && selectedPlaylist.PlayerID.Count() > 0 &&
                            !ManagerService.AuthenticationServiceManager.CheckExportability(playlistID, selectedPlaylist.PlayerID))
                        {
                            return;
                        }
                        ManagerService.ContentSynchronizer.RetryFailExport(playlistID, _cache_file_invalid);
                    }
                    else if(parameter is RetryArgument)
                    {
                        RetryArgument retryArg = (RetryArgument)parameter;
                        switch(retryArg.Mode)
                        {
                            // A single player's retry checks exportability against its group and
                            // skips the check for ungrouped players.
                            case PlayerActionMode.Export:
                                {
                                    Guid groupID = ManagerService.PlayerGroupManager.GetGroupID(retryArg.PlayerId);
                                    if (groupID != Guid.Empty &&
                                        !ManagerService.AuthenticationServiceManager.CheckExportability(groupID, new Guid[] { retryArg.PlayerId }))
                                    {
                                        return;
                                    }
                                    ManagerService.ContentSynchronizer.RetryExport(retryArg.PlayerId, _cache_file_invalid);
                                }
                                break;
                            // A firmware retry resends the file remembered for that player; a
                            // player that never received one is ignored.
                            case PlayerActionMode.Upgrade:
                            {
                                Uri file;
                                if (!_firmwareUpgradeFile.TryGetValue(retryArg.PlayerId, out file))
                                {
                                    return;
                                }
                                ManagerService.PlayerManager.LanJobUpgrade(retryArg.PlayerId, file.LocalPath);
                            }
                            break;
                            default:
                                break;
                        }
                    }
                    break;

                }
                case CommandType.ViewPlayerStatus:
                {
                    if (null == parameter)
                    {
                        break;
                    }
                    // The parameter is used as a playlist id here.
                    Guid playlistID = (Guid)parameter;
                    if (playlistID != Guid.Empty)
                    {
                        _show_export_player_status_dialog(ManagerService.PlaylistManager.GetPlaylist(playlistID));
                    }
                    break;
                }
                case CommandType.Syncronize:
                {
                    // Relies on CanExcute having checked that the parameters and playlist exist.
                    SyncronizeCommandParams param = parameter as SyncronizeCommandParams;
                    IPlaylist playlist = ManagerService.PlaylistManager.GetPlaylist(param.Content);
                        ManagerService.ContentSynchronizer.Synchronize(playlist, param.Players, _cache_file_invalid);
                    
                    break;
                }
                case CommandType.CancelSyncronize:
                    ManagerService.ContentSynchronizer.CancelPlaylistExport((Guid)parameter);
                    break;

                case CommandType.UploadToGoogleServer:
                {
                    SyncronizeCommandParams param = parameter as SyncronizeCommandParams;
                    IPlaylist playlist = ManagerService.PlaylistManager.GetPlaylist(param.Content);

                    ManagerService.ContentSynchronizer.SynchronizeToGoogleServer(playlist, param.Players, _cache_file_invalid);
                    break;
                }
                case CommandType.UploadToCloudServer:
                    {
                        SyncronizeCloudCommandParams param = parameter as SyncronizeCloudCommandParams;

                        ICloudServerProperty server = ManagerService.CloudServerManager.GetCloudServerProperty(param.ServerID);
                        IPlaylist playlist = ManagerService.PlaylistManager.GetPlaylist(param.Content);
                        // The exportability check can stop the upload; CheckExportability may
                        // already have told the user why.
                        if (!ManagerService.AuthenticationServiceManager.CheckExportability(param.Content, param.Players))
                        {
                            return;
                        }
                        ManagerService.ContentSynchronizer.SynchronizeToCloudServer(server, playlist, param.Players);
                        break;
                    }
                case CommandType.ConfigCloudServer:
                {
                    // Dispatched so the command returns before the modal configuration dialog
                    // opens.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        new CloudUpdateConfigurationDialog()
                        {
                            Owner = this
                        }.ShowDialog();
                    }));
                    break;
                }
                // SetConfig does nothing at window level; it is acted on only by a page that
                // handles it.
                case CommandType.SetConfig:
                    break;
                default:
                    // Every command type not listed throws, so adding a command requires a case
                    // here or handling by the pages.
                    throw new InvalidEnumArgumentException();
            }
        }

        /// <summary>
        /// Handed to the synchronizer as its cache-invalid callback; Invoke lets it be called from
        /// any thread and waits until the error box is closed.
        /// </summary>
        private void _cache_file_invalid()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                MessageBox.Show(ManagerService.LangManager.Text("Text.Warning.Syncronize.CacheInvalid", true), MessageBoxButton.OK, MessageBoxImage.Error);
            }));
        }

        /// <summary>
        /// The main and player configuration pages show only the product name; every other page
        /// adds the playlist name, such as "Product - Lobby". With no playlist open the name comes
        /// from AddParam read as a string, and a non-string AddParam becomes null there.
        /// </summary>
        private void _updateTitle()
        {
            if (enumPage.PAGE_MAIN != ManagerService.ViewManager.CurrentPage && ManagerService.ViewManager.CurrentPage != enumPage.PAGE_PLAYER_CONFIG)
            {
                PlaylistInfo plsinfo = null;
                try
                {
                    Playlist plst = ManagerService.EditInfoManager.CurrentPlaylist;
                    if (null != plst)
                    {
                        plsinfo = new PlaylistInfo(plst);
                    }
                    else
                    {
                        plsinfo = new PlaylistInfo(ManagerService.EditInfoManager.AddParam as string);
                    }

                    this.Title = string.Format("{0} - {1}", ManagerService.Settings.ProductName, plsinfo.DisplayName);
                }
                finally
                {
                    if (plsinfo != null)
                    {
                        plsinfo.Dispose();
                    }
                    plsinfo = null;
                }
            }
            else
            {
                this.Title = ManagerService.Settings.ProductName;
            }
        }

        /// <summary>
        /// Returns false when the playlist is unknown, the dialog is cancelled, the assignment
        /// limit would be passed or the export is not allowed. On success every chosen player is
        /// assigned to the playlist, but only those the player manager currently lists are
        /// returned.
        /// </summary>
        private bool _show_export_select_player_dialog(Guid playlistGuid, out List<Guid> output_players)
        {
            output_players = new List<Guid>();
            IPlaylist selectedPlaylist = ManagerService.PlaylistManager.GetPlaylist(playlistGuid);
            if (null == selectedPlaylist)
            {
                return false;
            }
            using (SelectPlayerDialogViewModel dataContext = new SelectPlayerDialogViewModel())
            {
                SelectPlayerDialog dlg = new SelectPlayerDialog() { Owner = this, DataContext = dataContext };
                if (true != dlg.ShowDialog())
                {
                    return false;
                }
                ReadOnlyCollection<Guid> lstAssignedPlayers = ManagerService.PlayerGroupManager.GetAllAssignedPlayersID();
                // Only players not yet assigned to any playlist count against the limit. With 8
                // assigned, a limit of 10 and 3 new picks, 8 + 3 = 11 exceeds 10 and nothing is
                // assigned; picks already assigned elsewhere add nothing.
                int nNewPlayerCount = dlg.PlayersID.Where(id => !lstAssignedPlayers.Contains(id)).Count();
                if (lstAssignedPlayers.Count + nNewPlayerCount > ManagerService.Settings.MaxAssignedPlayerCount)
                {
                    System.Windows.MessageBox.Show("You already have " + lstAssignedPlayers.Count.ToString() + " players which have been assigned to playlists. \r\nCurrent version does not allow more than " + ManagerService.Settings.MaxAssignedPlayerCount.ToString() + " players to be assigned to playlists at the same time.");
                
                    return false;
                }
                if(!ManagerService.AuthenticationServiceManager.CheckExportability(playlistGuid ,dlg.PlayersID))
                {
                    return false;
                }

                ICollection<PlayerStatus2> lstPlayerStatus = ManagerService.PlayerManager.Players;
                foreach (Guid playerid in dlg.PlayersID)
                {
                    ManagerService.PlaylistManager.AddPlayer(playlistGuid, playerid);
                    if (null != lstPlayerStatus.FirstOrDefault(x => x.ID == playerid))
                    {
                        output_players.Add(playerid);
                    }
                }
            }
            return true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The editor leaves edit mode first so pending edits reach the playlist before the
            // unsaved check looks at them.
            if (this.CurrentPageViewModel is Page_TemplateEditor)
            {
                (this.CurrentPageViewModel as Page_TemplateEditor).Close_edit_mode();
            }
            Keyboard.ClearFocus();
            
            // The unsaved check runs with reloadplst false since the window is closing.
            // Short-circuit evaluation means the synchronization prompt appears only after the
            // unsaved check passes; either refusal keeps the window open. Cleanup happens only
            // when closing goes ahead.
            if (!_confirmUnsavedData(false) || !_confirm_stop_syncronize())
            {
                e.Cancel = true;
            }
            else
            {
                _RemoveUnallocatedPlayer();
                _remove_unused_cloud_server();
            }
        }

        /// <summary>
        /// Only the first playlist still being synchronized triggers the prompt, and its answer
        /// decides for all of them; no other playlist is checked after that.
        /// </summary>
        private bool _confirm_stop_syncronize()
        {
            foreach (Guid playlistid in ManagerService.PlaylistManager.AllPlaylist.Select(p => p.ID))
            {
                using (ContentStatus unload = new ContentStatus(playlistid))
                {
                    if (unload.IsProcessing)
                    {
                        if (MessageBoxResult.Cancel == MessageBox.Show(ManagerService.LangManager.Text("Text.Warning.ConfirmStopSyncronize", true), MessageBoxButton.OKCancel, MessageBoxImage.Exclamation))
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes LAN players that belong to no group, as well as grouped non-cloud players that
        /// have a LAN status. Any exception ends the loop silently so closing is never blocked.
        /// </summary>
        private void _RemoveUnallocatedPlayer()
        {
            try
            {
                foreach (PlayerStatus2 deviceStatus in ManagerService.PlayerManager.Players)
                {
                    if (Guid.Empty == ManagerService.PlayerGroupManager.GetGroupID(deviceStatus.ID))
                    {
                        ManagerService.PlayerManager.RemoveLanPlayer(deviceStatus.ID);
                    }
                    else
                    {
                        if (deviceStatus.Category != PlayerCategory.Cloud && deviceStatus.LanStatus != null)
                        {
                            ManagerService.PlayerManager.RemoveLanPlayer(deviceStatus.ID); 
                        }
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Runs only while logged in and with more than one cloud server. S3 configurations bound
        /// to a different account, compared case-insensitively, are collected first and removed
        /// afterwards so the collection is not changed while it is enumerated.
        /// </summary>
        private void _remove_unused_cloud_server()
        {
            var acsts = ManagerService.ZennoLixCareAuthenticationService.AccountLoginStatus;
            if (acsts.LoginStatus != ZennoLix.Weblib.LoginStatus.Login)
            {
                return;
            }

            var cloudproperties = ManagerService.CloudServerManager.AllCloudServerProperty;
            if (cloudproperties.Count() <= 1)
            {
                return;
            }

            List<Guid> itemsTodel = new List<Guid>();
            foreach(var item in cloudproperties)
            {
                if (item is ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig &&
                    !((ZennoLix.Weblib.CloudServer.AWS.AWSS3ServerConfig)item).BindingAccount.Equals(acsts.Account, StringComparison.InvariantCultureIgnoreCase))
                {
                    itemsTodel.Add(item.Uuid);
                }
            }
            foreach (var id in itemsTodel)
            {
                ManagerService.CloudServerManager.RemoveCloudServer(id);
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raises PropertyChanged with the given property name; without subscribers nothing
        /// happens.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region widget update

        /// <summary>
        /// Created on first use and then kept, so later clicks reuse the same updater and its
        /// settings.
        /// </summary>
        WidgetUpdateWrapper _widgetUpdater;

        private void mnuWidgetUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (null == _widgetUpdater)
            {
                _widgetUpdater = WidgetUpdateWrapper.GetInstance(Path.Combine(ManagerService.Settings.DataDir, "widget_update_tmp"), ManagerService.WidgetProvider);
                _widgetUpdater.DeployLevel = ManagerService.Settings.DeployLevel;
                _widgetUpdater.UpdateXmlName = "widget_latest.xml";
                _widgetUpdater.ProductName = ManagerService.Settings.ProductName;
                _widgetUpdater.ProductCode = ManagerService.Settings.ProductCode;
                _widgetUpdater.ProductVersion = ManagerService.Settings.Version;
                _widgetUpdater.UpdateServerLocation = ManagerService.Settings.WidgetUpdateServerURL;
            }
            else
            {
                // Detaching before attaching keeps repeated clicks from subscribing the same
                // handler twice.
                _widgetUpdater.InstallerDownloadCompleted -= _widgetUpdater_InstallerDownloadCompleted;
            }
            _widgetUpdater.InstallerDownloadCompleted += new WidgetUpdateWrapper.InstallerDownloadCompletedHandler(_widgetUpdater_InstallerDownloadCompleted);

            // Exceptions from starting the widget update are swallowed, so a failed start ends
            // silently.
            try
            {
                _widgetUpdater.StartUpdate(this);
                return;
            }
            catch (System.Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Only detaches itself, so each download completion is seen once.
        /// </summary>
        private void _widgetUpdater_InstallerDownloadCompleted(object sender, SAUpdater.InstallerDownloadCompleteEventArgs args)
        {
            _widgetUpdater.InstallerDownloadCompleted -= _widgetUpdater_InstallerDownloadCompleted;
        }
        #endregion

        #region software update

        SAUpdater.InstallerUpdateWrapper _updater;
        private void menuUpdate_Click(object sender, RoutedEventArgs e)
        {
            _software_update_check();
        }

        /// <summary>
        /// The updater is configured once; each call resets its two flags and subscribes fresh
        /// handlers. The menu uses the defaults, a full update that reports "no update"; the
        /// startup timer passes its own flag pair. Exceptions from StartUpdate are swallowed.
        /// </summary>
        private void _software_update_check(bool notifyWhenNoUpdateAvailable = true, bool checkUpdateInfoOnly = false)
        {
            if (null == _updater)
            {
                _updater = new SAUpdater.InstallerUpdateWrapper(Path.Combine(ManagerService.Settings.DataDir, "update"));
                _updater.DeployLevel = ManagerService.Settings.DeployLevel;
                _updater.UpgradeCode = ManagerService.Settings.UpgradeCode;
                _updater.UpdateXmlName= ManagerService.Settings.UpdateXmlName;
                _updater.ProductName = ManagerService.Settings.ProductName;
                _updater.ProductCode = ManagerService.Settings.ProductCode;
                _updater.UpdateServerLocation = ManagerService.Settings.UpdateServerURL;
            }
            else
            {
                // The earlier handlers are removed first so a second check does not deliver each
                // event twice.
                _updater.InstallerDownloadCompleted -= new SAUpdater.InstallerUpdateWrapper.InstallerDownloadCompletedHandler(_updater_InstallerDownloadCompleted);
                _updater.UpdateInfoChanged -= new SAUpdater.InstallerUpdateWrapper.SoftwareUpdateInfoChangedHandler(_updater_UpdateInfoChanged);
            }
            _updater.NotifyWhenNoUpdateAvailable = notifyWhenNoUpdateAvailable;
            _updater.OnlyCheckUpdateInfo = checkUpdateInfoOnly;
            _updater.InstallerDownloadCompleted += new SAUpdater.InstallerUpdateWrapper.InstallerDownloadCompletedHandler(_updater_InstallerDownloadCompleted);
            _updater.UpdateInfoChanged += new SAUpdater.InstallerUpdateWrapper.SoftwareUpdateInfoChangedHandler(_updater_UpdateInfoChanged);
            try
            {
                _updater.StartUpdate(this, null);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Copies the updater's report into the two bindable properties, each raising its own
        /// change notice.
        /// </summary>
        private void _updater_UpdateInfoChanged(object sender, SAUpdater.SoftwareUpdateInfoChangedEventArgs args)
        {
            SoftwareUpdateInfo = args.UpdateInfo;
            IsNewVersionDetect = args.IsNewVersionDetect;
        }

        /// <summary>
        /// After a successful download the unsaved check runs without reloading; cancelling it
        /// keeps the application open and the installer unlaunched. Otherwise the downloaded
        /// installer is started and the window closes, which also runs Window_Closing.
        /// </summary>
        private void _updater_InstallerDownloadCompleted(object sender, SAUpdater.InstallerDownloadCompleteEventArgs args)
        {
            _updater.InstallerDownloadCompleted -= _updater_InstallerDownloadCompleted;
            if (!args.IsFault && !args.IsCancel)
            {
                if (!_confirmUnsavedData(false))
                {
                    return;
                }

                Process.Start(args.DownloadFilePath);
                Close();
            }
        }
        #endregion

        #region firmware update
        /// <summary>
        /// Each selected player is recorded with the chosen firmware file, which RetryExport reuses
        /// in Upgrade mode, and given its own LAN upgrade job; the status dialog then follows all
        /// of them.
        /// </summary>
        private void menuFirmwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            FirmwareUpdateDialog dlg = new FirmwareUpdateDialog()
            {
                Owner = this
            };
            if (false == dlg.ShowDialog())
            {
                return;
            }
            Guid[] players = dlg.PlayersID.ToArray();
            foreach (Guid deviceid in players)
            {
                _firmwareUpgradeFile[deviceid] = new Uri(dlg.UpdateFirmwareFile);
                ManagerService.PlayerManager.LanJobUpgrade(deviceid, dlg.UpdateFirmwareFile);
            }
            _show_upgrade_player_status_dialog(players, dlg.UpdateFirmwareFile);
        }
        #endregion

        /// <summary>
        /// The chosen players are assigned to the playlist being edited and delivered the same way
        /// as that playlist: by cloud upload when it lives on a cloud server, through the Google
        /// service when enabled, otherwise by LAN synchronization. Returns the chosen ids, or null
        /// when the selection failed.
        /// </summary>
        private IEnumerable<Guid> AddPlayerHandlerEvent(Guid playlistID)
        {
            using (PlaylistInfo ct = new PlaylistInfo(ManagerService.EditInfoManager.CurrentPlaylist))
            {
                List<Guid> playersGuid;
                if (_show_export_select_player_dialog(ct.GUID, out playersGuid))
                {
                    if (ct.IsOnCloud)
                    {
                        SyncronizeCloudCommandParams parameter = new SyncronizeCloudCommandParams(ct.CloudServerID, ct.GUID, playersGuid);
                        if (Commands.UploadToCloudServer.CanExecute(parameter))
                        {
                            Commands.UploadToCloudServer.Execute(parameter);
                        }
                    }
                    else
                    {
                        SyncronizeCommandParams parameter = new SyncronizeCommandParams(ct.GUID, playersGuid);
                        if (ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled)
                        {
                            if (Commands.UploadToGoogleServer.CanExecute(parameter))
                            {
                                Commands.UploadToGoogleServer.Execute(parameter);
                            }
                        }
                        else if (Commands.Syncronize.CanExecute(parameter))
                        {
                            Commands.Syncronize.Execute(parameter);
                        }
                    }
                    return playersGuid;
                }
            }
            return null;
        }

        /// <summary>
        /// When enabled, a click disables the Google service at once and confirms it; when
        /// disabled, enabling waits for the user to accept the notice.
        /// </summary>
        private void mnuGoogleService_Click(object sender, RoutedEventArgs e)
        {
            if(ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled)
            {
                ManagerService.GoogleServiceManager.Disable();
                MessageBox.Show(ManagerService.LangManager.Text("Text.Global.DisablePass", true));
                return;
            }

            bool? dialogResult = new WarningDialog(ManagerService.LangManager.Text("Text.GoogleService.Assertion", true), ManagerService.LangManager.Text("Text.Global.Continue", true)) { Owner = this }.ShowDialog();
            if (dialogResult == true)
            {
                ManagerService.GoogleServiceManager.Enable();
            }
        }

        /// <summary>
        /// Opens the RS232 dialog bound to the current playlist with its selected protocol name;
        /// without a playlist the click does nothing.
        /// </summary>
        private void menuEnableRS232_Click(object sender, RoutedEventArgs e)
        {
            Playlist plst = ManagerService.EditInfoManager.CurrentPlaylist;
            if (null == plst)
            {
                return;
            }

            ZennoLix.Sign.RS232.RS232Dialog dlg = 
                new ZennoLix.Sign.RS232.RS232Dialog(plst.SelectedRS232ProtcolName, plst.ID, ZennoLix.Sign.RS232.RS232BindType.Playlist, plst.Name);
            dlg.Owner = System.Windows.Application.Current.MainWindow;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Holds GoToPage's extra parameter only until the next page is shown.
        /// </summary>
        Object _paramGoToPageTemp;
        /// <summary>
        /// Page that GoToPrevPage returns to; kept by ViewManager_CurrentPageChanged.
        /// </summary>
        enumPage _prevPage;
        /// <summary>
        /// In the editor the edit mode is closed, a playlist with only changed file times is saved,
        /// and one with edits has its template cache saved; after a folder is chosen the playlist
        /// is saved again and backed up alone. Elsewhere all playlists except cloud proxies are
        /// offered for backup and a confirmed folder is remembered.
        /// </summary>
        private void menuPlaylistBackup_Click(object sender, RoutedEventArgs e)
        {
            if (this.CurrentPageViewModel is Page_TemplateEditor)
            {
                (this.CurrentPageViewModel as Page_TemplateEditor).Close_edit_mode();
                Playlist plst = ManagerService.EditInfoManager.CurrentPlaylist;
                if (null != plst)
                {
                    if (!plst.IsContentChanged)
                    {
                        if (plst.UpdateFileModifyTime().Count() > 0)
                        {
                            ManagerService.PlaylistManager.SavePlaylist(plst.ID);
                        }
                    }
                    else
                    {
                        ManagerService.TemplateManager.SaveCache();
                    }
                    System.Windows.Forms.FolderBrowserDialog backup_folder_dlg = new System.Windows.Forms.FolderBrowserDialog();
                    if (System.Windows.Forms.DialogResult.OK == backup_folder_dlg.ShowDialog())
                    {
                        ManagerService.PlaylistManager.SavePlaylist(plst.ID);
                        SinglePlaylistBackupDialog dlg = new SinglePlaylistBackupDialog(backup_folder_dlg.SelectedPath);
                        dlg.Owner = System.Windows.Application.Current.MainWindow;
                        dlg.ShowDialog();
                    }
                }
            }
            else
            {
                MultiPlaylistBackupDialog dlg = new MultiPlaylistBackupDialog(ManagerService.PlaylistManager.AllPlaylist.Where(p => !(p is CloudPlaylistProxy)).ToArray(), ManagerService.Settings.LastBackupLocation);
                dlg.Owner = System.Windows.Application.Current.MainWindow;
                var rtn = dlg.ShowDialog();
                if (false == rtn)
                {
                    return;
                }
                ManagerService.Settings.LastBackupLocation = dlg.BackupFolder;
                dlg.Dispose();
                dlg = null;
            }
        }

        /// <summary>
        /// Several .pls files may be chosen; the load dialog imports them into the playlist folder
        /// and its result is not used.
        /// </summary>
        private void menuPlaylistImport_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg_open = new Microsoft.Win32.OpenFileDialog();
            dlg_open.Filter = "Playlist backup (*.pls)|*.pls";
            dlg_open.Multiselect = true;
            if (true == dlg_open.ShowDialog())
            {
                PlaylistLoadDialog dlg = new PlaylistLoadDialog(dlg_open.FileNames, ManagerService.Settings.PlaylistDir)
                {
                    Owner = this
                };
                var _ = dlg.ShowDialog();
            }
        }
        
        /// <summary>
        /// Refreshes the RS232 menu header whenever the Tools menu opens. A playlist marked RS232
        /// enabled whose protocol name is empty or no longer exists is reset to disabled with no
        /// protocol, so the header offers enabling again.
        /// </summary>
        private void mnuTools_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            Playlist plst = ManagerService.EditInfoManager.CurrentPlaylist;
            if (null == plst)
            {
                return;
            }

            if(plst.IsRS232Enable)
            {
                if(!string.IsNullOrEmpty(plst.SelectedRS232ProtcolName) && ZennoLix.Sign.RS232.RS232Manager.GetInstance().CheckProtocolExist(plst.SelectedRS232ProtcolName))
                {
                    menuEnableRS232.Header = ManagerService.LangManager.Text("Text.RS232.Header.Modify", true);
                }
                else
                {
                    menuEnableRS232.Header = ManagerService.LangManager.Text("Text.RS232.Header.Enable", true);
                    plst.IsRS232Enable = false;
                    plst.SelectedRS232ProtcolName = null;
                }
            }
            else
            {
                menuEnableRS232.Header = ManagerService.LangManager.Text("Text.RS232.Header.Enable", true);
            }
        }

        /// <summary>
        /// Hides the account panel when cloud support is unavailable or no account status exists;
        /// otherwise binds the panel to the status.
        /// </summary>
        private void _update_iadeacare_service_control()
        {
            if(SupportFeature.CloudServer == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.NotAvailable)
            {
                pnlZennoLixCareIcon.Visibility = System.Windows.Visibility.Hidden;
                return;
            }
            ZennoLix.Weblib.AccountStatus account = ManagerService.ZennoLixCareAuthenticationService.AccountLoginStatus;
            if (account == null)
            {
                pnlZennoLixCareIcon.Visibility = System.Windows.Visibility.Hidden;
                return;
            }
            pnlZennoLixCareIcon.DataContext = account;
            // Signed out with no account ever used collapses the panel; signed out with a known
            // account and every other status show it. A Login_Fail status keeps its error text for
            // the icon's click.
            pnlZennoLixCareIcon.Visibility = (account.LoginStatus == ZennoLix.Weblib.LoginStatus.Logout && string.IsNullOrEmpty(account.Account)) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
            if (account.LoginStatus == ZennoLix.Weblib.LoginStatus.Login_Fail)
            {
                _cloudLoginErrorMessage = account.LoginErrorMessage;
            }
        }

        /// <summary>
        /// The Google panel and account name appear only while the service is enabled; the menu
        /// header is refreshed with them.
        /// </summary>
        private void _update_google_service_control()
        {
            pnlGoogleDriveIcon.Visibility = ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            txAccount.Text = ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled ? ManagerService.GoogleServiceManager.Account : "";
            _update_google_service_menuitem();
        }

        /// <summary>
        /// The header toggles between disable and enable text, the latter marked as beta; the item
        /// stays enabled in both states.
        /// </summary>
        private void _update_google_service_menuitem()
        {
            if (ManagerService.GoogleServiceManager.ServiceStatus.IsEnabled)
            {
                mnuGoogleService.Header = ManagerService.LangManager.Text("Menu.GoogleService.Disable", true);
                mnuGoogleService.IsEnabled = true;
            }
            else
            {
                mnuGoogleService.Header = ManagerService.LangManager.Text("Menu.GoogleService.Enable", true) + " (Beta)";
                mnuGoogleService.IsEnabled = true;
            }
        }

        /// <summary>
        /// Uses the GoToPage command rather than navigating directly, so the page's own CanExecute
        /// and ConfirmSwitch rules apply.
        /// </summary>
        private void menuDeviceConfig_Click(object sender, RoutedEventArgs e)
        {
            GoToPageCommandParams param = new GoToPageCommandParams()
            {
                page = enumPage.PAGE_PLAYER_CONFIG
            };
            ICommand cmd = Commands.GoToPage;
            if (cmd.CanExecute(param))
            {
                cmd.Execute(param);
            }
        }

        /// <summary>
        /// Starts the template creator only when its executable exists, passing the user template
        /// folder as one quoted dirSave argument.
        /// </summary>
        private void menuTemplateCreator_Click(object sender, RoutedEventArgs e)
        {
            if (System.IO.File.Exists(ZennoLix.Sign.Manager.Settings.GetInstance().TemplateCreatorExePath))
            {
                string argument = string.Format("\"dirSave={0}\"", ManagerService.Settings.UserTemplateDir);
                CommonAPIs.OpenByWindowsProgram(new Uri(ZennoLix.Sign.Manager.Settings.GetInstance().TemplateCreatorExePath), argument);
            }
        }

        /// <summary>
        /// Shows the latest stored login error with a fixed English prompt to log in again.
        /// </summary>
        private void LoginFailImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.MessageBox.Show(_cloudLoginErrorMessage + "\r\nPlease login again.", "Cloud Login", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }
    }
}
