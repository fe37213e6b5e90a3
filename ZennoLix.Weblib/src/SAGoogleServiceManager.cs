/*
 * Runs the login to the signage web service and its web drive. SAGoogleServiceManager is a lazily
 * created singleton. On creation it reads its state from the JSON file at SettingsPath: the
 * enabled flag, account, network ID, drive ID and a generated network password. It writes that
 * state back after each change. Enable, or creation when the saved state was enabled, marks the
 * service enabled and runs UpdateLoginStatus on a worker task. Under a lock, that method registers
 * a network when either ID is empty and opens the returned authorization page when one is needed.
 * It then polls until the drive is authorized, takes the account from the drive list and sets the
 * service connected.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SignApp.Web.Logger;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// The signage web service with its web drive. Enabling it registers this computer as a
    /// network with a drive on first use, opens the drive's authorization page, and waits until
    /// the drive owner has authorized it; then the service is connected and
    /// SAWebLoginCompleted is raised. Network, drive and account are kept in SettingsPath.
    /// </summary>
    public class SAGoogleServiceManager : SAWebServiceManager
    {
        /// <summary>
        /// How long Enable waits for the drive to be authorized.
        /// </summary>
        internal static TimeSpan AuthorizationTimeout = TimeSpan.FromMinutes(10);
        /// <summary>
        /// This is the pause between authorization checks in _wait_authorized. Like
        /// AuthorizationTimeout it is internal, so the test assembly can set it.
        /// </summary>
        internal static TimeSpan AuthorizationPollInterval = TimeSpan.FromSeconds(3);

        /// <summary>
        /// File the service's state is kept in; "weblib.WebServiceSettingsPath" sets it.
        /// </summary>
        public static string SettingsPath { get; set; } = SAWebConstants.Setting("weblib.WebServiceSettingsPath",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZennoLix", "weblib", "WebService.json"));

        /// <summary>
        /// Shape of the settings file. The field names are the JSON keys that _load reads and _save
        /// writes.
        /// </summary>
        private class State
        {
            public bool Enabled;
            public string Account;
            public string NetworkID;
            public string DriveID;
            public string NetworkPassword;
        }

        private static SAGoogleServiceManager c_Instance;
        private static readonly object c_Lock = new object();

        public static SAGoogleServiceManager GetInstance()
        {
            lock (c_Lock)
            {
                if (c_Instance == null)
                {
                    c_Instance = new SAGoogleServiceManager();
                }
                return c_Instance;
            }
        }

        private readonly object _loginLock = new object();
        /// <summary>
        /// Password used to register the network. It is generated at the first registration and
        /// saved, so a registration after a restart reuses it.
        /// </summary>
        private string _networkPassword;

        private SAGoogleServiceManager()
        {
            // A missing or unreadable file yields null, which leaves every property untouched.
            var state = _load();
            if (state != null)
            {
                Account = state.Account ?? string.Empty;
                NetworkID = state.NetworkID ?? string.Empty;
                DriveID = state.DriveID ?? string.Empty;
                _networkPassword = state.NetworkPassword;
                if (state.Enabled)
                {
                    // Only the enabled flag is restored here. The login runs on a worker task, so
                    // creating the instance, which GetInstance does while holding c_Lock, does not
                    // wait on the network.
                    SetServiceEnabled(false);
                    Task.Factory.StartNew(UpdateLoginStatus);
                }
            }
        }

        public override bool Enable()
        {
            SetServiceEnabled(false);
            // Saving right after setting the flag records the service as enabled, so the next
            // start logs in again.
            _save();
            Task.Factory.StartNew(UpdateLoginStatus);
            // True only means the login has been started; its outcome shows in the status that
            // UpdateLoginStatus sets.
            return true;
        }

        public override bool Disable()
        {
            SetServiceDisable();
            _save();
            return true;
        }

        public override void Close()
        {
            base.Close();
            // Saving after the base close stores the state as the base close left it.
            _save();
        }

        internal override void UpdateLoginStatus()
        {
            // Runs from the constructor, from Enable or from any other caller are serialized. A
            // second caller waits for the lock and then repeats the whole sequence.
            lock (_loginLock)
            {
                // If Disable is called between scheduling and running, the run does nothing.
                if (!ServiceStatus.IsEnabled) { return; }
                if (!SAWebHelper.IsNetworkAvailable())
                {
                    SetNetworkErrorStatus();
                    return;
                }
                try
                {
                    if (string.IsNullOrEmpty(NetworkID) || string.IsNullOrEmpty(DriveID))
                    {
                        if (string.IsNullOrEmpty(_networkPassword))
                        {
                            // Format "N" gives 32 hex digits without dashes.
                            _networkPassword = Guid.NewGuid().ToString("N");
                        }
                        // The current user name is used only when no account is known yet; once
                        // saved, the account is reused.
                        var account = string.IsNullOrEmpty(Account) ? Environment.UserName : Account;
                        var result = RegisterNetworkAsync(Environment.MachineName, account, _networkPassword).Result;
                        if (result == null || result.IsFault)
                        {
                            SetServerErrorStatus(result != null ? result.Error : null);
                            return;
                        }
                        // The account and password are saved only after the registration has
                        // succeeded.
                        Account = account;
                        _save();
                        OnSAWebQueryCompleted(new SAWebQueryCompleteEventArgs(SAWebRequestType.GetUserInfo, result));
                        if (result.NeedAuthByUser)
                        {
                            _open_authorization_page(result.AuthUri);
                        }
                    }

                    // Polling happens on every run, also when the network and drive were already
                    // known, so each login confirms that the drive is authorized.
                    if (!_wait_authorized())
                    {
                        SetServiceDisconnect(WebServiceErrorType.AccessDenied, "The web drive is not authorized.");
                        return;
                    }

                    // The drive list is used only to pick up the account reported for DriveID. A
                    // fault or an empty reply keeps the current account and does not stop the
                    // login.
                    var drives = SAWebListDriveAdapter.CheckAccountAndDrive(NetworkID + "/drives");
                    if (!drives.IsFault && drives.ResponseData != null && drives.ResponseData.Data != null)
                    {
                        var drive = drives.ResponseData.Data.FirstOrDefault(d => d.DriveID == DriveID);
                        if (drive != null && !string.IsNullOrEmpty(drive.Account))
                        {
                            Account = drive.Account;
                        }
                    }
                    _save();
                    // OnLoginCompleted is called only when SetServiceConnected returns true.
                    if (SetServiceConnected())
                    {
                        OnLoginCompleted();
                    }
                }
                catch (Exception ex)
                {
                    SignStaticLogger.LogError("Web service login exception: " + ex.ToString());
                    // Any exception ends the run with a server error carrying its message. This
                    // includes a failed registration task surfacing through Result and a faulted
                    // authorization check.
                    SetServerErrorStatus(ex.Message);
                }
            }
        }

        /// <summary>
        /// Polls until the drive is authorized, the service is disabled, or the wait times out.
        /// </summary>
        private bool _wait_authorized()
        {
            var start = DateTime.Now;
            // With the defaults of 10 minutes and 3 seconds this makes about 200 checks at most
            // when each answers quickly. The loop stops early when Disable clears the enabled
            // flag.
            while (ServiceStatus.IsEnabled && DateTime.Now - start < AuthorizationTimeout)
            {
                var check = IsAccountAuthorizedAsync();
                // A single check may itself wait up to the whole timeout. A check that times out
                // or answers false counts as not authorized, and the loop sleeps and tries again.
                if (check.Wait(AuthorizationTimeout) && check.Result)
                {
                    return true;
                }
                Thread.Sleep(AuthorizationPollInterval);
            }
            return false;
        }

        private static void _open_authorization_page(string authUri)
        {
            if (string.IsNullOrEmpty(authUri)) { return; }
            try
            {
                // Process.Start with an address opens it with the system's default handler. A
                // failure is only logged, and polling still goes ahead.
                System.Diagnostics.Process.Start(authUri);
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogError("Open authorization page " + authUri + " failed: " + ex.Message);
            }
        }

        private static State _load()
        {
            try
            {
                // A missing file gives null, and so does an unreadable or malformed one through
                // the catch.
                return File.Exists(SettingsPath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(SettingsPath)) : null;
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogError("Load web service settings exception: " + ex.Message);
                return null;
            }
        }

        private void _save()
        {
            try
            {
                // Creates the folder on the first save and does nothing when it already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
                // The whole state is rewritten each time. A failed write is only logged, and the
                // in-memory values stay as they are.
                File.WriteAllText(SettingsPath, JsonConvert.SerializeObject(new State()
                {
                    Enabled = ServiceStatus.IsEnabled,
                    Account = Account,
                    NetworkID = NetworkID,
                    DriveID = DriveID,
                    NetworkPassword = _networkPassword,
                }));
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogError("Save web service settings exception: " + ex.Message);
            }
        }
    }
}
