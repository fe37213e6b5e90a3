/*
 * Drives a dialog for signing in to the ZennoLixCare account service, showing how many
 * cloud-update licenses are activated, and adding or editing the one AWS S3 server tied to the
 * signed-in account. The constructor builds the commands, subscribes to cloud-server and login
 * events, and creates a one-minute license polling timer that starts disabled; Dispose must be
 * called to detach these handlers and stop the timer. Every login status change goes through
 * _update_ui_by_login_status, which sets the flags on a worker task, starts or stops polling, and
 * calls _update_server_info to load the server config and status in the background. Each
 * CanExecute predicate reads the shared busy flags (IsProcessingLogin, IsProcessingLogout,
 * IsProcessingServerInfo, IsModifyingServerInfo), and command state is requeried on the UI
 * dispatcher after each change.
 */
using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;
using ZennoLix.Weblib.CloudServer.AWS;
using ZennoLix.Weblib.ZennoLixCare;
using SignExpress.UI.Utility;
using SignExpress.UI.Utility.Adapter;
using SignExpress.Utility;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using System.Diagnostics;

namespace SignExpress.UI.Utility
{
	class CloudUpdateConfigurationDialogViewModel : INotifyPropertyChanged, IDisposable
	{
		#region INotifyPropertyChanged Implemented
		public event PropertyChangedEventHandler PropertyChanged;
		/// <summary>
		/// Properties are also set from worker tasks (see _update_ui_by_login_status and
		/// _update_server_info), so subscribers receive this event on whichever thread set the
		/// value.
		/// </summary>
		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}
		#endregion

		#region Implemeted of IDisposable
		/// <summary>
		/// unregister the all event handler.
		/// </summary>
		public void Dispose()
		{
			// Logout ZennoLixCare service event.
			ManagerService.CloudServerManager.CloudServerStatusChanged -= CloudServerManager_CloudServerStatusChanged;
			// Each handler added in the constructor keeps this instance referenced by the
			// ManagerService services until it is removed here.
			ManagerService.CloudServerManager.CloudServerConfigChanged -= CloudServerManager_CloudServerConfigChanged;
			ManagerService.ZennoLixCareAuthenticationService.LoginStatusChanged -= AuthenticationService_LoginStatusChanged;
			// Stopping first means no further ticks are scheduled once Elapsed is detached.
			_timer_update_license_status.Stop();
			_timer_update_license_status.Elapsed -= _timer_update_license_status_Elapsed;
		}
		#endregion

		#region Constructor
		public CloudUpdateConfigurationDialogViewModel()
		{
			// Command initialization.
			CommandLogin = new RelayCommand(_excute_command_login, _can_excute_command_login);
			CommandLogout = new RelayCommand(_excute_command_logout, _can_excute_command_logout);
			CommandClose = new RelayCommand(_excute_command_close, _can_excute_command_close);
			CommandAddAWSServer = new RelayCommand(_execute_command_add_server, _can_execute_command_add_server);
			CommandModifyAWSServer = new RelayCommand(_execute_command_modify_server, _can_execute_command_modify_server);
			CommandManageLicense = new RelayCommand(_execute_command_manage_license);
			CommandDownloadPlaylog = new RelayCommand(_excute_command_download_playlog, _can_excute_command_download_playlog);

			// Register the ZennoLixCare service event handler.
			ManagerService.CloudServerManager.CloudServerStatusChanged += CloudServerManager_CloudServerStatusChanged;
			ManagerService.CloudServerManager.CloudServerConfigChanged += CloudServerManager_CloudServerConfigChanged;
			ManagerService.ZennoLixCareAuthenticationService.LoginStatusChanged += AuthenticationService_LoginStatusChanged;
			// Created disabled and enabled only when the status becomes Login; AutoReset makes it
			// fire every LICENSE_UPDATE_TIME_MS rather than once.
			_timer_update_license_status = new System.Timers.Timer(LICENSE_UPDATE_TIME_MS);
			_timer_update_license_status.Elapsed += _timer_update_license_status_Elapsed;
			_timer_update_license_status.AutoReset = true;
			_timer_update_license_status.Enabled = false;

			// Update the login status.
			_update_ui_by_login_status(ManagerService.ZennoLixCareAuthenticationService.AccountLoginStatus);
		}

		/// <summary>
		/// Refreshes when no server is shown yet or when the event is for the shown server; events
		/// for other server IDs are ignored.
		/// </summary>
		private void CloudServerManager_CloudServerStatusChanged(Guid serverID)
		{
			if (_serverInfo == null || _serverInfo.ServerID == serverID)
			{ 
				var status = ManagerService.ZennoLixCareAuthenticationService.AccountLoginStatus;
				_update_server_info(status);
			}
		}

		/// <summary>
		/// Uses the same filter as the status handler, so a config change for an unrelated server
		/// does not reload the panel.
		/// </summary>
		private void CloudServerManager_CloudServerConfigChanged(Guid serverID)
		{
			if (_serverInfo == null || _serverInfo.ServerID == serverID)
			{
				var status = ManagerService.ZennoLixCareAuthenticationService.AccountLoginStatus;
				_update_server_info(status);
			}
		}

		private void AuthenticationService_LoginStatusChanged(object sender, AccountStatus e)
		{
			_update_ui_by_login_status(e);
		}

		/// <summary>
		/// Runs on a thread-pool task, so the setters and PropertyChanged below fire off the UI
		/// thread. An unknown status throws NotImplementedException inside the task, where it is
		/// captured by the task and not thrown to the caller.
		/// </summary>
		private void _update_ui_by_login_status(AccountStatus status)
		{
			Task.Factory.StartNew(()=> {
				// Account is overwritten from the service on every status change, including while
				// a login is in progress.
				this.Account = status.Account;
				switch (status.LoginStatus)
				{
					// Login shows the account panel, fetches the license count at once and then
					// every minute, and loads the server info.
					case LoginStatus.Login:
						this.IsShowAccountInfo = true;
						this.IsLoginFail = false;
						this.Password = null;    // clear password data

						_update_license_info_async();
						_timer_update_license_status.Enabled = true;

						_update_server_info(status);
						if (PasswordClearNotified != null)
						{
							PasswordClearNotified();
						}
						break;
					// Login_Fail and Logout both drop ServerInfo and stop polling; they differ
					// only in IsLoginFail.
					case LoginStatus.Login_Fail:
						this.IsShowAccountInfo = false;
						this.IsLoginFail = true;
						ServerInfo = null;
						this.Password = null;    // clear password data
						_timer_update_license_status.Enabled = false;
						if (PasswordClearNotified != null)
						{
							PasswordClearNotified();
						}
						break;
					case LoginStatus.Logout:
						this.IsShowAccountInfo = false;
						this.IsLoginFail = false;
						ServerInfo = null;
						this.Password = null;    // clear password data
						_timer_update_license_status.Enabled = false;
						if (PasswordClearNotified != null)
						{
							PasswordClearNotified();
						}
						break;
					case LoginStatus.ProcessingLogin:
						this.IsShowAccountInfo = false;
						this.IsLoginFail = false;
						_timer_update_license_status.Enabled = false;
						break;
					// IsShowAccountInfo is left as it is here, so the account panel stays visible
					// until the Logout status arrives.
					case LoginStatus.ProcessingLogout:
						this.IsLoginFail = false;
						_timer_update_license_status.Enabled = false;
						break;
					default:
						throw new NotImplementedException();
				}

				// These two properties have no backing field and read the service live, so they
				// must be announced by hand after every status change.
				OnPropertyChanged("IsProcessingLogin");
				OnPropertyChanged("IsProcessingLogout");
				_invoke_command_can_excute();
			});
		}

		private void _timer_update_license_status_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			_update_license_info_async();
		}

		/// <summary>
		/// Counts activated entries against all entries; for example, three licenses with two
		/// activated gives "2 / 3". Called once at login and then from the timer's thread on each
		/// tick.
		/// </summary>
		private async void _update_license_info_async()
		{
			var all_lic_info = await ManagerService.ZennoLixCareAuthenticationService.GetAllCloudUpdateLicenseInfoAsync();
			this.LicenseStatusString = string.Format("{0} / {1}", all_lic_info.Where(info => info.isCurrentActivated).Count(), all_lic_info.Count());
		}

		private void _update_server_info(AccountStatus status)
		{
			// Set before the background lookup so Add, Modify, Login, Logout and Close are all
			// disabled until the continuation clears IsProcessingServerInfo.
			_enableAddServer = false;
			IsProcessingServerInfo = true;
			Task.Factory.StartNew(()=> {
				try
				{
					ICloudServerProperty serverConfig = null;
					// Only an AWSS3ServerConfig is accepted; no config or a config of any other
					// type falls through to the else branch, which enables Add.
					if (ManagerService.CloudServerManager.GetCloudServerPropertyByLoginAccount(status, out serverConfig) &&
						serverConfig is AWSS3ServerConfig)
					{
						AWSS3ServerConfig awsConfig = serverConfig as AWSS3ServerConfig;
						var serverStatus = ManagerService.CloudServerManager.GetCloudServerStatus(awsConfig.Uuid);

						// An existing AWSServerInfo is updated in place, so the ServerInfo setter
						// does not fire; the explicit OnPropertyChanged("ServerInfo") in the
						// continuation covers this case.
						if (_serverInfo == null)
						{
							ServerInfo = new AWSServerInfo() { Config = awsConfig, ServerStatus = serverStatus };
						}
						else
						{
							_serverInfo.Config = awsConfig;
							_serverInfo.ServerStatus = serverStatus;
						}
					}
					else
					{
						ServerInfo = null;
						_enableAddServer = true;
					}
				}
				catch
				{
					// Any exception clears ServerInfo but leaves _enableAddServer false, so Add
					// also stays disabled after a failed lookup.
					ServerInfo = null;
				}
			})
			.ContinueWith((Task prevTask)=> {
				// The continuation runs whether the lookup finished or threw, so the busy flag is
				// always cleared.
				IsProcessingServerInfo = false;
				this.OnPropertyChanged("ServerInfo");
				_invoke_command_can_excute();
			});
		}
		#endregion

		#region Command implementations
		// Close command implementation.
		private bool _can_excute_command_close(object obj)
		{
			// Needs the Window as the command parameter, and no login, logout or server lookup in
			// progress.
			return (obj is Window && !IsProcessingLogin && !IsProcessingLogout && !IsProcessingServerInfo);
		}
		private void _excute_command_close(object p)
		{
			var wnd = p as Window;
			if (wnd != null)
			{
				wnd.DialogResult = true;
				wnd.Close();
			}
		}
		// Logout command implementation.
		private bool _can_excute_command_logout(object obj)
		{
			return (IsShowAccountInfo && !IsProcessingServerInfo && !IsModifyingServerInfo && !IsProcessingLogout);
		}
		private void _excute_command_logout(object obj)
		{
			ManagerService.ZennoLixCareAuthenticationService.Logout();
			// Refreshes from the status that is current right after Logout returns, without
			// waiting for the LoginStatusChanged event.
			_update_ui_by_login_status(ManagerService.ZennoLixCareAuthenticationService.AccountLoginStatus);
		}
		// Login command implementation.
		private bool _can_excute_command_login(object obj)
		{
			return (!string.IsNullOrEmpty(Account) && !string.IsNullOrEmpty(Password) && !IsProcessingLogin && !IsProcessingServerInfo && !IsModifyingServerInfo);
		}
		private void _excute_command_login(object obj)
		{
			// Clears any earlier failure flag before the new credentials are sent to the
			// authentication service.
			IsLoginFail = false;
			ManagerService.ZennoLixCareAuthenticationService.Login(Account, Password);
		}
		// Add AWS server command implementation.
		private bool _can_execute_command_add_server(object obj)
		{
			// Allowed only when no server is shown and the last lookup found no AWS S3 config for
			// the account.
			return (_serverInfo == null && _enableAddServer && !IsProcessingServerInfo && !IsModifyingServerInfo);
		}
		private void _execute_command_add_server(object obj)
		{
			var window = obj as Window;
			// Add mode starts from an empty config and opens at the Others step.
			var vm = new AWSServerSettingDialogViewModel(new AWSS3ServerConfig(), AWSServerSettingDialogViewModel.SettingMode.Add)
			{ SettingStep = AWSServerSettingDialogViewModel.Step.Others };
			var result = new AWSServerSettingDialog() { DataContext = vm, Owner = window }.ShowDialog();
			if (result == true)
			{
				// Nothing in this method clears this flag again; only the continuation in
				// _update_server_info sets it back to false.
				IsProcessingServerInfo = true;
				Task.Factory.StartNew(()=> {
					ManagerService.CloudServerManager.AddCloudServer(vm.Config);
				});
			}
		}
		// Modify AWS server command implementation.
		private bool _can_execute_command_modify_server(object obj)
		{
			// Editing needs a loaded server that reports IsAuthenticated, with no lookup or edit
			// already running.
			return (_serverInfo != null && _serverInfo.IsAuthenticated && !IsProcessingServerInfo && !IsModifyingServerInfo);
		}
		private void _execute_command_modify_server(object obj)
		{
			var window = obj as Window;
			var vm = new AWSServerSettingDialogViewModel(_serverInfo.Config, AWSServerSettingDialogViewModel.SettingMode.Modify)
			{ SettingStep = AWSServerSettingDialogViewModel.Step.Others };
			var result = new AWSServerSettingDialog() { DataContext = vm, Owner = window }.ShowDialog();
			if (result == true)
			{
				IsModifyingServerInfo = true;
				ManagerService.CloudServerManager.ModifyCloudServerAsync(vm.Config)
				.ContinueWith((Task<bool> prevTask)=>
				{
					// The continuation may run off the UI thread, so the message box is shown
					// through the dispatcher. A faulted task and a false result are both reported
					// as failure.
					if (prevTask.IsFaulted || prevTask.Result == false)
					{
						Application.Current.Dispatcher.Invoke(()=> {
							MessageBox.Show("Modify server fail!");
						});
					}

					// Cleared on success and on failure alike, then command state is requeried so
					// the buttons become enabled again.
					IsModifyingServerInfo = false;
					_invoke_command_can_excute();
				});
			}
		}
		// Manage license command implementation.
		private void _execute_command_manage_license(object obj)
		{
			// Passes the service's login URI to Process.Start to open it outside the application.
			Process.Start(ManagerService.ZennoLixCareAuthenticationService.LoginUrl.AbsoluteUri);
		}
		// Downlaod playlog command implementation.
		private bool _can_excute_command_download_playlog(object obj)
		{
			// Download is hidden when the Playlog feature flag is _invalid; otherwise it follows
			// the same rules as Modify.
			if (ManagerService.Settings.SupportFeature.Playlog == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag._invalid)
			{
				return false;
			}

			return _can_execute_command_modify_server(obj);
		}
		private void _excute_command_download_playlog(object obj)
		{
			var window = obj as Window;
			var dlg = new DownloadPlaylogDialog() { Owner = window };
			dlg.ShowDialog();
		}

		/// <summary>
		/// Callers run on worker tasks, so the requery is sent to the dispatcher; Invoke blocks the
		/// caller until the UI thread has run it.
		/// </summary>
		private void _invoke_command_can_excute()
		{
			Application.Current.Dispatcher.Invoke(()=> {
				CommandManager.InvalidateRequerySuggested();
			});
		}
		#endregion

		#region Command bindings
		// Login command
		public ICommand CommandLogin { get; private set; }
		// Logout command
		public ICommand CommandLogout { get; private set; }
		// Close command
		public ICommand CommandClose { get; private set; }
		// Add AWS server command
		public ICommand CommandAddAWSServer { get; private set; }
		// Modify AWS server command
		public ICommand CommandModifyAWSServer { get; private set; }
		// Manage license command
		public ICommand CommandManageLicense { get; private set; }
		// Download playlog command
		public ICommand CommandDownloadPlaylog { get; private set; }
		#endregion


		/// <summary>
		/// Chooses the localized account-info title or login title from IsShowAccountInfo.
		/// </summary>
		public string DialogTitle
		{
			get
			{
				if (this.IsShowAccountInfo)
				{
					return ManagerService.LangManager.Text("Text.CloudUpdateConfig.AccountInfo.Title", true);
				}
				else
				{
					return ManagerService.LangManager.Text("Text.CloudUpdateConfig.Login.Title", true);
				}
			}
		}

		// Account information properties.
		public bool IsShowAccountInfo
		{
			get { return _isShowAccountInfo; }
			private set
			{
				if (_isShowAccountInfo != value)
				{
					_isShowAccountInfo = value;
					OnPropertyChanged("IsShowAccountInfo");
				}
			}
		}
		private bool _isShowAccountInfo = false;
		public bool IsLoginFail
		{
			get { return _isLoginFail; }
			private set
			{
				if (_isLoginFail != value)
				{
					_isLoginFail = value;
					OnPropertyChanged("IsLoginFail");
				}
			}
		}
		private bool _isLoginFail = false;
		public string Account
		{
			get { return _account; }
			set
			{
				if (_account != value)
				{
					_account = value;
					OnPropertyChanged("Account");
				}
			}
		}
		private string _account;
		/// <summary>
		/// The getter is private, so a binding can write the password but outside code cannot read
		/// it back; it is reset to null after Login, Login_Fail and Logout.
		/// </summary>
		public string Password
		{
			private get { return _password; }
			set
			{
				if (_password != value)
				{
					_password = value;
					OnPropertyChanged("Password");
				}
			}
		}
		private string _password;

		/// <summary>
		/// Read live from the authentication service on every access, with no cached value.
		/// </summary>
		public bool IsProcessingLogin
		{
			get { return (ManagerService.ZennoLixCareAuthenticationService.AccountLoginStatus.LoginStatus == LoginStatus.ProcessingLogin); }
		}
		public bool IsProcessingLogout
		{
			get { return (ManagerService.ZennoLixCareAuthenticationService.AccountLoginStatus.LoginStatus == LoginStatus.ProcessingLogout); }
		}

		// AWS Server Information
		public bool IsProcessingServerInfo
		{
			get { return _is_processing_server_info; }
			private set
			{
				if(_is_processing_server_info != value)
				{
					_is_processing_server_info = value;
					OnPropertyChanged("IsProcessingServerInfo");
				}
			}
		}
		/// <summary>
		/// Written only by _update_server_info and raises no change event, so commands see a new
		/// value only after a requery.
		/// </summary>
		private bool _enableAddServer = false;
		private bool _is_processing_server_info = false;

		public bool IsModifyingServerInfo
		{
			get { return _is_modifying_server_info; }
			private set
			{
				if(_is_modifying_server_info != value)
				{
					_is_modifying_server_info = value;
					OnPropertyChanged("IsModifyingServerInfo");
				}
			}
		}
		private bool _is_modifying_server_info = false;

		/// <summary>
		/// Compared by reference, so assigning the same instance raises no notification.
		/// </summary>
		public AWSServerInfo ServerInfo
		{
			get { return _serverInfo; }
			set
			{
				if (_serverInfo != value)
				{
					_serverInfo = value;
					OnPropertyChanged("ServerInfo");
				}
			}
		}
		private AWSServerInfo _serverInfo = null;

		public string LicenseStatusString
		{
			get { return _license_status; }
			private set
			{
				if(_license_status != value)
				{
					_license_status = value;
					OnPropertyChanged("LicenseStatusString");
				}
			}
		}
		private System.Timers.Timer _timer_update_license_status;
		/// <summary>
		/// 60 * 1000 = 60 000 ms, one license refresh per minute while logged in.
		/// </summary>
		private const int LICENSE_UPDATE_TIME_MS = 60 * 1000;
		private string _license_status;

		/// <summary>
		/// Raised with no arguments after the Login, Login_Fail and Logout states, on the worker
		/// task.
		/// </summary>
		public delegate void PasswordClearNotifyEventHandler();
		public event PasswordClearNotifyEventHandler PasswordClearNotified;
	}
}
