/*
 * Wraps a cloud device-management service behind one shared instance that speaks either of two API
 * versions, chosen by APIVersion. Almost every public method switches on that version and calls
 * the matching request adapters, reading the tokens that Login keeps in one dictionary keyed by
 * token type. Login and Logout do their network work on background tasks and report the outcome
 * through CurrentLoginStatus and the LoginStatusChanged event. Most device operations (pairing,
 * listing, settings, heartbeat, tasks, licenses) need the tokens a successful Login has stored, so
 * Login must finish first. Any version value not named in a switch falls through to the V1 branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ZennoLix.Weblib.ZennoLixCare.v1;

namespace ZennoLix.Weblib.ZennoLixCare
{
    public class ZennoLixCareService
    {
        /// <summary>
        /// Starts on V1 and puts an empty record under each of the four token types. Every later
        /// read of _dicToken uses its indexer with one of these four keys, so seeding them here
        /// keeps those reads from throwing KeyNotFoundException before the first login.
        /// </summary>
        private ZennoLixCareService()
        {
            this.APIVersion = ZennoLixCareAPIVersion.V1;

            this._dicToken[ZennoLixCareTokenType.Super] = new TokenRecord();
            this._dicToken[ZennoLixCareTokenType.Application] = new TokenRecord();
            this._dicToken[ZennoLixCareTokenType.Account] = new TokenRecord();
            this._dicToken[ZennoLixCareTokenType.User] = new TokenRecord();
        }

        /// <summary>
        /// Holds the one shared instance. It is created on the first read of Instance and is never
        /// replaced after that.
        /// </summary>
        private static ZennoLixCareService _instatnce = null;
        private static object _lockobj = new object();
        public static ZennoLixCareService Instance
        {
            get
            {
                // The lock makes the null check and the creation one step, so two threads reading
                // Instance for the first time at once still get the same object, and the protocol
                // change below runs only once.
                lock (_lockobj)
                {
                    if (_instatnce == null)
                    {
                        _instatnce = new ZennoLixCareService();

                        // ORs TLS 1.2 into the process-wide ServicePointManager protocol flags and
                        // keeps the protocols that were already enabled. It runs at first
                        // creation, before the instance is handed to any caller, so requests made
                        // through the service can use TLS 1.2.
                        System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
                    }
                    return _instatnce;
                }
            }
        }

        /// <summary>
        /// Handlers receive the service as sender and the new status. They are called only when the
        /// status actually changes.
        /// </summary>
        public delegate void LoginStatusChangedEventHandler(object sender, LoginStatus stauts);
        public event LoginStatusChangedEventHandler LoginStatusChanged;


        /// <summary>
        /// The signed-in account. A successful Login sets it, and a failed v23July2019 login or any
        /// Logout clears it to null. GetCloudUpdateLicenseByAccountAsync reads its accountID and
        /// returns an empty result while it is null.
        /// </summary>
        private ZennoLixCareAccount _currentLoginAccount;

        /// <summary>
        /// The token store shared by every operation. Login and Logout write to it from background
        /// tasks, and the device methods read it. V1 methods read mostly the User and Application
        /// entries; v23July2019 methods read the Account and Application entries.
        /// </summary>
        private Dictionary<ZennoLixCareTokenType, TokenRecord> _dicToken = new Dictionary<ZennoLixCareTokenType, TokenRecord>();

        private string _loginDesc = string.Empty;
        public string CurrentLoginDescription { 
            get { return _loginDesc; } 
            private set {
                if (_loginDesc != value) 
                {
                    _loginDesc = value;
                }
            } 
        }

        /// <summary>
        /// Cleared at the start of every Login that gets past the empty-input check. On a V1
        /// failure it gets a short fixed message. On a v23July2019 failure it gets the full
        /// exception text, stack trace included.
        /// </summary>
        private string _loginErrorMessage = string.Empty;
        public string CurrentLoginErrorMessage { 
            get { return _loginErrorMessage; } 
            set {
                if (_loginErrorMessage != value) {
                    _loginErrorMessage = value;
                }
            } 
        }

        /// <summary>
        /// Holds the login state. Login moves it to ProcessingLogin and later to Login or
        /// Login_Fail, and Logout moves it to ProcessingLogout and then Logout.
        /// </summary>
        private LoginStatus _loginstatus;
        public LoginStatus CurrentLoginStatus
        {
            get { return _loginstatus; }
            private set {
                if (_loginstatus != value)
                {
                    _loginstatus = value;
                    // Assigning the status it already has raises nothing. For example, a second
                    // Login call with an empty password while the status is already Login_Fail
                    // updates the error message but fires no event. When no handler is subscribed,
                    // nothing is raised either. Because Login and Logout set the status from
                    // tasks, handlers may run on a background thread.
                    if (LoginStatusChanged != null)
                    {
                        LoginStatusChanged(this, _loginstatus);
                    }
                }
            }
        }

        /// <summary>
        /// The cloud credential text. In V1 it is the Base64-decoded security data read as UTF-8.
        /// In v23July2019 it is the security data string exactly as returned. Each Login empties it
        /// before starting, and it stays empty until a login succeeds.
        /// </summary>
        public string CredentialString { get; private set; }

        /// <summary>
        /// Chooses which branch every switch in this class takes. Only SwitchAPIVersion changes it
        /// after construction.
        /// </summary>
        public ZennoLixCareAPIVersion APIVersion { get; private set; }

        /// <summary>
        /// Returns almost at once. Only the empty-input check runs on the caller's thread; the
        /// token requests run on a task, and the final result is visible only through
        /// CurrentLoginStatus, LoginStatusChanged and CurrentLoginErrorMessage.
        /// </summary>
        public void Login(string account, string password)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("Login ZennoLixCare with: " + account);

            // Null or empty input fails on the spot, with no request sent, and it clears no stored
            // tokens. Status and message are set before returning.
            if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(password))
            {
                this.CurrentLoginStatus = LoginStatus.Login_Fail;
                this.CurrentLoginErrorMessage = "Account or password are incorrect";

                return;
            }

            this.CurrentLoginErrorMessage = string.Empty;
            switch (this.APIVersion)
            {
                // Putting default on the V1 label sends any unlisted APIVersion value through the
                // V1 login flow.
                default:
                case ZennoLixCareAPIVersion.V1:
                    this.CurrentLoginStatus = LoginStatus.ProcessingLogin;
                    // Emptied so that, while the login is still processing, no credential left
                    // over from an earlier session can be read.
                    this.CredentialString = string.Empty;
                    // The steps are strictly ordered: application token, then user token, then
                    // security data. Each step stores its result before the next one starts. A
                    // failure returns false but leaves the tokens already stored in place; for
                    // example, if the user-token request fails, the new application token stays in
                    // _dicToken.
                    Task.Factory.StartNew<bool>(() => {
                        var createAppTokenResultV1 = CreateApplicationTokenV1Adapter.Send();
                        if (ZennoLixCareAPIV1Helper.IsRequestFail(createAppTokenResultV1, false))
                        {
                            ZennoLixCareAPIV1Helper.LogRequestError("Create application token fail: ", createAppTokenResultV1);
                            this.CurrentLoginErrorMessage = "Get token fail";

                            return false;
                        }

                        // A request that reports success but carries an empty token still fails
                        // the login.
                        if (string.IsNullOrEmpty(createAppTokenResultV1.ResponseData.Data.token))
                        {
                            this.CurrentLoginErrorMessage = "Get token fail";

                            return false;
                        }

                        // Stored here, before the user-token request, so this token is already
                        // recorded even if a later step fails.
                        this._dicToken[ZennoLixCareTokenType.Application].updateToken(createAppTokenResultV1.ResponseData.Data.token);

                        var createUserTokenV1Result = CreateUserTokenV1Adapter.Send(account, password);
                        if (ZennoLixCareAPIV1Helper.IsRequestFail(createUserTokenV1Result, false))
                        {
                            ZennoLixCareAPIV1Helper.LogRequestError("Get user token for account " + account + " fail: ", createUserTokenV1Result);
                            this.CurrentLoginErrorMessage = "Get token fail";

                            return false;
                        }

                        if (string.IsNullOrEmpty(createUserTokenV1Result.ResponseData.Data.token))
                        {
                            this.CurrentLoginErrorMessage = "Get token fail";
                            return false;
                        }


                        // V1 returns a single user token, and it is stored under both Account and
                        // User. V1 methods later read User, while the v23July2019 methods read
                        // Account, so both entries are filled.
                        this._dicToken[ZennoLixCareTokenType.Account].updateToken(createUserTokenV1Result.ResponseData.Data.token);
                        this._dicToken[ZennoLixCareTokenType.User].updateToken(createUserTokenV1Result.ResponseData.Data.token);

                        // Asks for the IAM security data with the user token just obtained. On
                        // success the data is a Base64 string, which the block below decodes.
                        var createSecurityDataV1Result = CreateSecurityDataV1Adapter.Send(ZennoLixCareConstantsV1.SECURITY_ID_FOR_IAM_CREDENTIAL, createUserTokenV1Result.ResponseData.Data.token, false, "");
                        if (ZennoLixCareAPIV1Helper.IsRequestFail(createSecurityDataV1Result, false))
                        {
                            ZennoLixCareAPIV1Helper.LogRequestError("Get IAM security data for " + account + " fail: ", createSecurityDataV1Result);
                            this.CurrentLoginErrorMessage = "Get cloud credential fail";
                            return false;
                        }

                        try
                        {
                            var base64_credential = createSecurityDataV1Result.ResponseData.Data;
                            // Base64 text must have a length that is a multiple of 4, so missing
                            // '=' padding is added. For example, length 22 gives mod4 = 2, two '='
                            // are appended and the length becomes 24. A remainder of 1 gets three
                            // '=', FromBase64String then throws, and the catch below turns that
                            // into a failed login.
                            var mod4 = base64_credential.Length % 4;
                            if (mod4 > 0)
                            {
                                base64_credential += new string('=', 4 - mod4);
                            }

                            var data = Convert.FromBase64String(base64_credential);
                            // The decoded bytes are read as UTF-8 text and become
                            // CredentialString.
                            this.CredentialString = Encoding.GetEncoding("utf-8").GetString(data);

                            // Builds the account from the IDs in the user-token response. The
                            // login string is used as both the name and the email, and the account
                            // is marked enabled.
                            this._currentLoginAccount = new ZennoLixCareAccount()
                            {
                                applicationID = createUserTokenV1Result.ResponseData.Data.applicationID,
                                accountID = createUserTokenV1Result.ResponseData.Data.accountID,
                                userID = createUserTokenV1Result.ResponseData.Data.userID,
                                accountName = account,
                                accountEmail = account,
                                isAccountEnabled = true
                            };
                        }
                        catch (Exception ex)
                        {
                            // Any exception in the decode or the account build ends the login as a
                            // failure. The raw exception goes to the log, and callers see a fixed
                            // message.
                            SignApp.Web.Logger.SignStaticLogger.LogError("Parse security data exception: " + ex.ToString());
                            this.CurrentLoginErrorMessage = "Parse cloud data fail";
                            return false;
                        }

                        return true;
                    }).ContinueWith((prevTask) =>
                    {
                        // Runs after the task finishes. On success the tokens are pushed to
                        // VirtualDeviceManager before the status becomes Login, so
                        // LoginStatusChanged handlers find the device manager already holding
                        // them. On failure nothing is pushed.
                        if (prevTask.Result)
                        {
                            SignApp.Web.Logger.SignStaticLogger.LogInfo("Login ZennoLixCare success: " + account);

                            // Sends a snapshot of all four entries as pairs of token type and
                            // token string. The Super entry is included even though this flow
                            // never sets it.
                            VirtualDeviceManager.GetInstance().UpdateToken(
                                this._dicToken.Select(t => new KeyValuePair<ZennoLixCareTokenType, string>(t.Key, t.Value.Token)).AsEnumerable());
                            this.CurrentLoginStatus = LoginStatus.Login;
                        }
                        else
                        {
                            SignApp.Web.Logger.SignStaticLogger.LogInfo("Login ZennoLixCare failed: " + account);
                            this.CurrentLoginStatus = LoginStatus.Login_Fail;
                        }
                    });
                    break;
                case ZennoLixCareAPIVersion.v23July2019:
                    this.CurrentLoginStatus = LoginStatus.ProcessingLogin;
                    this.CredentialString = string.Empty;
                    // The v23July2019 flow. Every failure is raised as an exception, so the single
                    // catch below handles logging, clearing state and setting the message.
                    Task.Factory.StartNew<bool>(() =>
                    {
                        var success = true;
                        try
                        {
                            // SingleSignOn.Login returns a task, and Wait blocks this background
                            // task until it ends. A null result counts as a failed login.
                            var resultTask = SingleSignOn.Login(account, password);
                            resultTask.Wait();
                            if (resultTask.Result == null)
                            {
                                throw new Exception("Get token fail");
                            }

                            var result = resultTask.Result;
                            // Unlike V1, this API returns three separate tokens, one for each
                            // entry.
                            this._dicToken[ZennoLixCareTokenType.Application].updateToken(result.applicationToken);
                            this._dicToken[ZennoLixCareTokenType.Account].updateToken(result.accountToken);
                            this._dicToken[ZennoLixCareTokenType.User].updateToken(result.userToken);

                            // Uses the application token to fetch the account record. A fault,
                            // missing response data or a non-zero Error code fails the login. The
                            // error is logged with the server's message and code when a response
                            // exists.
                            var getAccountInfoResult = GetAccountInformationAdapter.GetAccountInformation(resultTask.Result.accountID,
                                this._dicToken[ZennoLixCareTokenType.Application].Token);
                            if (getAccountInfoResult.IsFault || getAccountInfoResult.ResponseData == null || getAccountInfoResult.ResponseData.Error != 0)
                            {
                                SignApp.Web.Logger.SignStaticLogger.LogError("API: Get account info failed: " +
                                    (getAccountInfoResult.ResponseData != null ? getAccountInfoResult.ResponseData.ErrorMessage + "(" + getAccountInfoResult.ResponseData.Error.ToString() + ")" : ""));
                                throw new Exception("Get account data fail");
                            }

                            this._currentLoginAccount = getAccountInfoResult.ResponseData.Data;

                            // The credential is polled only when an account token exists. With an
                            // empty account token the loop is skipped, the emptiness check below
                            // fails, and the login fails.
                            if (!string.IsNullOrEmpty(this._dicToken[ZennoLixCareTokenType.Account].Token))
                            {
                                // Each pass sleeps 100 ms and then asks once for the credential.
                                // Passes continue until a non-empty value arrives or three minutes
                                // have gone by since this point. The do-while always makes at
                                // least one attempt, and the time check happens only after an
                                // attempt, so the last attempt can end a little after the limit.
                                var now = DateTime.Now;
                                do
                                {
                                    System.Threading.Thread.Sleep(100);
                                    this.CredentialString = this._get_iam_credential();
                                } while (string.IsNullOrEmpty(this.CredentialString) &&
                                         DateTime.Now - now <= TIMESPAN_GET_CREDENTIAL_FROM_IADEACARE);
                            }

                            // Either the polling timed out or it never ran. In both cases the
                            // login cannot complete without a credential.
                            if (string.IsNullOrEmpty(this.CredentialString))
                            {
                                SignApp.Web.Logger.SignStaticLogger.LogError("Could not get credentail");
                                throw new Exception("Get CredentialString fail");
                            }
                        }
                        catch (Exception ex)
                        {
                            SignApp.Web.Logger.SignStaticLogger.LogError("Login ZennoLixCare exception: " + ex.ToString());
                            this.CurrentLoginErrorMessage = ex.ToString();
                            success = false;

                            // Clears the Application, Account and User tokens, the account and the
                            // credential, so a failed login leaves none of its partial progress
                            // behind. The Super token is not touched.
                            this._dicToken[ZennoLixCareTokenType.Application].updateToken(string.Empty);
                            this._dicToken[ZennoLixCareTokenType.Account].updateToken(string.Empty);
                            this._dicToken[ZennoLixCareTokenType.User].updateToken(string.Empty);
                            this._currentLoginAccount = null;
                            this.CredentialString = string.Empty;
                        }

                        // Unlike V1, this push happens on both success and failure, and it runs
                        // inside the task before the continuation. After a failure it hands the
                        // device manager the emptied tokens.
                        VirtualDeviceManager.GetInstance().UpdateToken(
                            this._dicToken.Select(t => new KeyValuePair<ZennoLixCareTokenType, string>(t.Key, t.Value.Token)).AsEnumerable());

                        return success;
                    }).ContinueWith((prevTask) =>
                    {
                        // Only maps the task result to the final status and writes the log line.
                        // Tokens were already pushed inside the task.
                        if (prevTask.Result)
                        {
                            SignApp.Web.Logger.SignStaticLogger.LogInfo("Login ZennoLixCare success: " + account);
                            this.CurrentLoginStatus = LoginStatus.Login;
                        }
                        else
                        {
                            SignApp.Web.Logger.SignStaticLogger.LogInfo("Login ZennoLixCare failed: " + account);
                            this.CurrentLoginStatus = LoginStatus.Login_Fail;
                        }
                    });
                    break;
            }
        }

        /// <summary>
        /// The account argument is used only in the log line. The status becomes ProcessingLogout
        /// at once, and the clearing runs on a task, so the method returns before tokens are gone.
        /// </summary>
        public void Logout(string account)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("Logout ZennoLixCare with: " + account);
            this.CurrentLoginStatus = LoginStatus.ProcessingLogout;
            Task.Factory.StartNew(()=> {
                // Clears three token types and the account but keeps the Super token, so
                // GetSuperToken can still reuse it after logout.
                this._dicToken[ZennoLixCareTokenType.Application].updateToken(string.Empty);
                this._dicToken[ZennoLixCareTokenType.Account].updateToken(string.Empty);
                this._dicToken[ZennoLixCareTokenType.User].updateToken(string.Empty);
                this._currentLoginAccount = null;

                VirtualDeviceManager.GetInstance().UpdateToken(
                    this._dicToken.Select(t => new KeyValuePair<ZennoLixCareTokenType, string>(t.Key, t.Value.Token)).AsEnumerable());


                // The status becomes Logout before CredentialString is emptied. A
                // LoginStatusChanged handler that reads CredentialString during this event still
                // sees the old credential.
                this.CurrentLoginStatus = LoginStatus.Logout;
                this.CredentialString = string.Empty;
            });
        }

        /// <summary>
        /// Changes only the selected version. Tokens, account and login status stay as they are, so
        /// tokens from the previous version remain in _dicToken after a switch.
        /// </summary>
        public void SwitchAPIVersion(ZennoLixCareAPIVersion targetAPIVersion)
        {
            if (this.APIVersion != targetAPIVersion)
            {
                SignApp.Web.Logger.SignStaticLogger.LogInfo("Switch ZennoLixCare api version to " + targetAPIVersion.ToString());
                this.APIVersion = targetAPIVersion;
            }
        }

        /// <summary>
        /// Updates the server address only in the constants class of the current version. To change
        /// another version's address, call SwitchAPIVersion first.
        /// </summary>
        public void ChangeAPIServerBaseUrl(string url)
        {
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    ZennoLixCareConstantsV1.UpdateServerBaseUrl(url);
                    break;
                case ZennoLixCareAPIVersion.v23July2019:
                    ZennoLixCareConstants.UpdateServerBaseUrl(url);
                    break;
            }
        }

        /// <summary>
        /// Like ChangeAPIServerBaseUrl, this affects only the constants of the current version.
        /// </summary>
        public void ChangeUIBaseLocation(string url)
        {
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    ZennoLixCareConstantsV1.UpdateUILocation(url);
                    break;
                case ZennoLixCareAPIVersion.v23July2019:
                    ZennoLixCareConstants.UpdateUILocation(url);
                    break;
            }
        }

        /// <summary>
        /// Returns the UI address held by the current version's constants.
        /// </summary>
        public Uri GetUIBaseLocation()
        {
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    return ZennoLixCareConstantsV1.IADEACARE_UI;
                case ZennoLixCareAPIVersion.v23July2019:
                    return ZennoLixCareConstants.IADEACARE_UI;
            }
        }

        /// <summary>
        /// Makes a blocking call. In V1 it returns the stored super token when checkAndRefreshToken
        /// on that record returns true; otherwise it requests a new one with the given credentials
        /// and stores it. A failed request or an empty token returns null. In v23July2019 it always
        /// returns null.
        /// </summary>
        public string GetSuperToken(string superUserName, string superUserPwd)
        {
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    if (this._dicToken[ZennoLixCareTokenType.Super].checkAndRefreshToken())
                    {
                        return this._dicToken[ZennoLixCareTokenType.Super].Token;
                    }

                    var createSuperTokenV1Result = CreateSuperTokenV1Adapter.Send(superUserName, superUserPwd);

                    if (ZennoLixCareAPIV1Helper.IsRequestFail(createSuperTokenV1Result, false))
                    {
                        ZennoLixCareAPIV1Helper.LogRequestError("Create super token fail: ", createSuperTokenV1Result);
                        return null;
                    }

                    if (string.IsNullOrEmpty(createSuperTokenV1Result.ResponseData.Data.token))
                    {
                        return null;
                    }

                    this._dicToken[ZennoLixCareTokenType.Super].updateToken(createSuperTokenV1Result.ResponseData.Data.token);
                    return this._dicToken[ZennoLixCareTokenType.Super].Token;
                case ZennoLixCareAPIVersion.v23July2019:
                    return null;
            }
        }

        /// <summary>
        /// Runs the blocking GetSuperToken on a task, so a result of null comes back as a completed
        /// task rather than a fault.
        /// </summary>
        public Task<string> GetSuperTokenAsync(string superUserName, string superUserPwd)
        {
            return Task.Factory.StartNew<string>(() => {
                return this.GetSuperToken(superUserName, superUserPwd);
            });
        }

        /// <summary>
        /// In V1 it reuses the stored token after checkAndRefreshToken returns true, or else
        /// requests a new one and returns null on failure or on an empty token. In v23July2019 any
        /// non-empty stored token is returned as is. Otherwise a new one is requested, and its
        /// value is stored without an emptiness check.
        /// </summary>
        public string GetApplicationToken()
        {
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    if (this._dicToken[ZennoLixCareTokenType.Application].checkAndRefreshToken())
                    {
                        return this._dicToken[ZennoLixCareTokenType.Application].Token;
                    }

                    var createApplicationTokenV1Result = CreateApplicationTokenV1Adapter.Send();

                    if (ZennoLixCareAPIV1Helper.IsRequestFail(createApplicationTokenV1Result, false))
                    {
                        ZennoLixCareAPIV1Helper.LogRequestError("Create application token fail: ", createApplicationTokenV1Result);
                        return null;
                    }

                    if (string.IsNullOrEmpty(createApplicationTokenV1Result.ResponseData.Data.token))
                    {
                        return null;
                    }

                    this._dicToken[ZennoLixCareTokenType.Application].updateToken(createApplicationTokenV1Result.ResponseData.Data.token);
                    return this._dicToken[ZennoLixCareTokenType.Application].Token;
                case ZennoLixCareAPIVersion.v23July2019:
                    if (!string.IsNullOrEmpty(this._dicToken[ZennoLixCareTokenType.Application].Token))
                    {
                        return this._dicToken[ZennoLixCareTokenType.Application].Token;
                    }

                    var result = CreateApplicationTokenAdapter.GetApplicationToken();
                    if (result.IsFault)
                    {
                        return null;
                    }

                    this._dicToken[ZennoLixCareTokenType.Application].updateToken(result.ResponseData.Data.applicationToken);
                    return this._dicToken[ZennoLixCareTokenType.Application].Token;
            }
        }

        /// <summary>
        /// Runs the blocking GetApplicationToken on a task.
        /// </summary>
        public Task<string> GetApplicationTokenAsync()
        {
            return Task.Factory.StartNew<string>(() =>
            {
                return this.GetApplicationToken();
            });
        }

        /// <summary>
        /// Writes the log line on the caller's thread and then returns a task that resolves to
        /// whether pairing finished. Both versions follow the same three steps: create a virtual
        /// device named playerName, get a pairing code for playerID, then bind the code to that
        /// device.
        /// </summary>
        public Task<bool> PairDeviceAsync(Guid playerID, string playerName)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("Pair player " + playerID.ToString() + ", name = " + playerName);

            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    return Task.Factory.StartNew<bool>(() => {

                        // Both the User and the Application records must pass checkAndRefreshToken
                        // before any request is sent; otherwise the task returns false.
                        if (!this._dicToken[ZennoLixCareTokenType.User].checkAndRefreshToken())
                        {
                            return false;
                        }

                        if (!this._dicToken[ZennoLixCareTokenType.Application].checkAndRefreshToken())
                        {
                            return false;
                        }

                        // The virtual device is created with the user token and the pairing code
                        // comes from the application token. If the code request or the pairing
                        // fails, the device created here is not removed by this method.
                        var createVirtualDeviceResult = CreateVirtualDeviceV1Adapter.Send(playerName, this._dicToken[ZennoLixCareTokenType.User].Token);
                        if (ZennoLixCareAPIV1Helper.IsRequestFail(createVirtualDeviceResult, false))
                        {
                            ZennoLixCareAPIV1Helper.LogRequestError("Create virtual device with name = " + playerName + " fail: ", createVirtualDeviceResult);
                            return false;
                        }

                        var getPairingCodeResult = GetPairingCodeV1Adapter.Send(playerID.ToString(), this._dicToken[ZennoLixCareTokenType.Application].Token, false);
                        if (ZennoLixCareAPIV1Helper.IsRequestFail(getPairingCodeResult, false))
                        {
                            ZennoLixCareAPIV1Helper.LogRequestError("Create pairing code for player " + playerID.ToString() + " fail: ", getPairingCodeResult);
                            return false;
                        }

                        var pairDeviceResult = PairDeviceV1Adapter.Send(createVirtualDeviceResult.ResponseData.Data.virtualDeviceID,
                                                        getPairingCodeResult.ResponseData.Data.pairingCode,
                                                        this._dicToken[ZennoLixCareTokenType.User].Token);

                        if (ZennoLixCareAPIV1Helper.IsRequestFail(pairDeviceResult, false))
                        {
                            ZennoLixCareAPIV1Helper.LogRequestError("Pair pairing code " + getPairingCodeResult.ResponseData.Data.pairingCode
                                + " to virtual device vID = " + createVirtualDeviceResult.ResponseData.Data.virtualDeviceID + " fail: ", pairDeviceResult);
                            return false;
                        }

                        return true;
                    });
                case ZennoLixCareAPIVersion.v23July2019:
                    return Task.Factory.StartNew<bool>(() => {
                        // This version needs non-empty Account and Application tokens. It checks
                        // only that they are non-empty, with no refresh, so pairing before a
                        // v23July2019 login returns false at once.
                        if (string.IsNullOrEmpty(this._dicToken[ZennoLixCareTokenType.Account].Token) ||
                            string.IsNullOrEmpty(this._dicToken[ZennoLixCareTokenType.Application].Token))
                        {
                            return false;
                        }

                        var createVirtualDeviceResult = CreateVirtualDeviceAdapter.CreateVirtualDevice(playerName, this._dicToken[ZennoLixCareTokenType.Account].Token);
                        if (createVirtualDeviceResult.IsFault || createVirtualDeviceResult.ResponseData == null || createVirtualDeviceResult.ResponseData.Error != 0)
                        {
                            SignApp.Web.Logger.SignStaticLogger.LogInfo("Create virtual device fail: " +
                                (createVirtualDeviceResult.ResponseData != null ? createVirtualDeviceResult.ResponseData.ErrorMessage : "unknown error"));
                            return false;
                        }

                        // The pairing code comes from the application token, while device creation
                        // and registration use the account token.
                        var createPairingCodeResult = CreatePairingCodeAdapter.CreatePairingCode(playerID.ToString(), playerName, this._dicToken[ZennoLixCareTokenType.Application].Token);
                        if (createPairingCodeResult.IsFault || createPairingCodeResult.ResponseData == null || createPairingCodeResult.ResponseData.Error != 0)
                        {
                            SignApp.Web.Logger.SignStaticLogger.LogInfo("Create pairing code fail: " +
                                (createPairingCodeResult.ResponseData != null ? createPairingCodeResult.ResponseData.ErrorMessage : "unknown error"));
                            return false;
                        }

                        var registerDeviceResult = RegisterDeviceByPairingCodeAdapter.RegisterDevice(createVirtualDeviceResult.ResponseData.Data.virtualDeviceID, 
                                                                                                    createPairingCodeResult.ResponseData.Data.pairingCode, 
                                                                                                    this._dicToken[ZennoLixCareTokenType.Account].Token);
                        if (registerDeviceResult.IsFault || registerDeviceResult.ResponseData == null || registerDeviceResult.ResponseData.Error != 0)
                        {
                            SignApp.Web.Logger.SignStaticLogger.LogInfo("Pair player fail: " +
                                (registerDeviceResult.ResponseData != null ? registerDeviceResult.ResponseData.ErrorMessage : "unknown error"));
                            return false;
                        }

                        // Passing every error check is not enough. The result is the server's
                        // isPairFinished flag, so a request that succeeded can still yield false.
                        return registerDeviceResult.ResponseData.Data.isPairFinished;
                    });
            }
        }

        /// <summary>
        /// In V1 it returns null when the user token fails checkAndRefreshToken. If a page request
        /// fails partway, it returns the devices gathered so far and leaves serverTime empty. In
        /// v23July2019 any failure returns null. serverTime is set only from the header of a
        /// response that finished the listing.
        /// </summary>
        public List<VirtualDevice> ListVirtualDevices(out string serverTime)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("List virtual devices");

            serverTime = string.Empty;
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    if (!this._dicToken[ZennoLixCareTokenType.User].checkAndRefreshToken())
                    {
                        return null;
                    }

                    List<string> returnFields = new List<string>(new string[] { "status" });

                    bool isDataNotyet = true;
                    uint startNum = 0;

                    var result = new List<VirtualDevice>();
                    // The V1 listing is paged. For example, with total 45 and limit 20: skip 0
                    // gives 20 < 45, so startNum becomes 20; skip 20 gives 40 < 45, so startNum
                    // becomes 40; skip 40 gives 60 ≥ 45, so the loop ends and the server time
                    // header of that last page is read.
                    while (isDataNotyet)
                    {
                        var listVirtualDeviceV1Result = ListVirtualDevicesV1Adapter.Send(returnFields, this._dicToken[ZennoLixCareTokenType.User].Token, startNum, false, false, "");

                        if (ZennoLixCareAPIV1Helper.IsRequestFail(listVirtualDeviceV1Result, false))
                        {
                            ZennoLixCareAPIV1Helper.LogRequestError("List virtual device fail: ", listVirtualDeviceV1Result);
                            // A failed page ends the loop with break instead of returning null, so
                            // callers cannot tell a partial list from a full one.
                            break;
                        }

                        // Each item is copied into a VirtualDevice. isPaired is true whenever the
                        // paired ID is not null, even if it is an empty string.
                        listVirtualDeviceV1Result.ResponseData.Data.itemList.ForEach((vDev) =>
                        {
                            result.Add(new VirtualDevice()
                            {
                                ID = vDev.virtualDeviceID,
                                Name = vDev.virtualDeviceName,
                                PairedID = vDev.virtualDevicePairedID,
                                isPaired = vDev.virtualDevicePairedID != null,
                                Data = new virtualDeviceData()
                                {
                                    ID = vDev.virtualDeviceID,
                                    Name = vDev.virtualDeviceName
                                },
                                Detail = vDev.virtualDeviceDetail
                            });
                        });

                        isDataNotyet = ((listVirtualDeviceV1Result.ResponseData.Data.skip + listVirtualDeviceV1Result.ResponseData.Data.limit) < listVirtualDeviceV1Result.ResponseData.Data.total);
                        if (isDataNotyet)
                        {
                            // Advances by the page limit the server reported, not by the number of
                            // items received.
                            startNum = startNum + listVirtualDeviceV1Result.ResponseData.Data.limit;
                        }
                        else
                        {
                            IEnumerable<string> headerValues;
                            if (listVirtualDeviceV1Result.ResponseHeader.TryGetValues("iCare-Server-Timestamp-Milliseconds", out headerValues))
                            {
                                serverTime = headerValues.FirstOrDefault();
                            }
                        }
                    }
                    return result;
                case ZennoLixCareAPIVersion.v23July2019:
                    // The names of the device properties that v23July2019 asks the server to
                    // include for each listed device. They are passed to the adapter as a list.
                    string[] fields = new string[]
                    {
                        "app.start",
                        "debug.adb.enabled",
                        "debug.adb.tcp.enabled",
                        "debug.adb.tcp.port",
                        "hardware.audioOut.0.masterSoundLevel",
                        "hardware.hdmi.audio.samplingrate",
                        "hardware.videoOut.0.format",
                        "hardware.videoOut.0.hdcp.enabled",
                        "hardware.videoOut.0.rotation",
                        "info.firmware",
                        "info.foregroudActivity",
                        "info.iCareVersion",
                        "info.model",
                        "info.modelDescription",
                        "info.PCBName",
                        "info.PCBRevision",
                        "info.playerId",
                        "info.playerName",
                        "info.warrantyName",
                        "info.warrantyOverrideEndDate",
                        "net.ethernet.connected",
                        "net.ethernet.dhcp.enabled",
                        "net.ethernet.dns1",
                        "net.ethernet.dns2",
                        "net.ethernet.enabled",
                        "net.ethernet.gateway",
                        "net.ethernet.ip",
                        "net.ethernet.mac",
                        "net.ethernet.netmask",
                        "net.wifi.authentication",
                        "net.wifi.connected",
                        "net.wifi.dhcp.enabled",
                        "net.wifi.dns1",
                        "net.wifi.dns2",
                        "net.wifi.enabled",
                        "net.wifi.gateway",
                        "net.wifi.ip",
                        "net.wifi.mac",
                        "net.wifi.netmask",
                        "net.wifi.SSID",
                        "schedule.reboot.days",
                        "schedule.reboot.enabled",
                        "schedule.reboot.time",
                        "time.localTime",
                        "time.timeZone",
                        "hardware.videoOut.0.format",
                        "hardware.videoOut.0.rotation"
                    };

                    List<string> _fields = new List<string>(fields);

                    // Lists every device in one adapter call, with the account token. Failure is a
                    // fault, missing data or a non-zero Error code.
                    var listVirtualDevceResult = ListVirtualDevicesAdapter.ListAllVirtualDevices(this._dicToken[ZennoLixCareTokenType.Account].Token, _fields);
                    if (listVirtualDevceResult.IsFault || listVirtualDevceResult.ResponseData == null || listVirtualDevceResult.ResponseData.Error != 0)
                    {
                        return null;
                    }

                    IEnumerable<string> x_server_time_values;
                    if (listVirtualDevceResult.ResponseHeader.TryGetValues("iCare-Server-Timestamp-Milliseconds", out x_server_time_values))
                    {
                        serverTime = x_server_time_values.FirstOrDefault();
                    }

                    return listVirtualDevceResult.ResponseData.Data;
            }
        }

        /// <summary>
        /// Both outputs are reset first, so on a false return currentSettings is null and the raw
        /// data is empty. V1 uses the user token after checkAndRefreshToken. v23July2019 uses the
        /// stored application token without checking it, and a response with an Error code still
        /// counts as success here.
        /// </summary>
        public bool GetCurrentSettings(string virtualDeviceID, string virtualDevicePairedID, out DeviceCurrentSettings currentSettings, out string currentSettingsRawData)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("Get current settings for vID = " + virtualDeviceID);
            currentSettings = null;
            currentSettingsRawData = string.Empty;

            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    if (!this._dicToken[ZennoLixCareTokenType.User].checkAndRefreshToken())
                    {
                        return false;
                    }

                    var getCurrentSettingsV1Result = GetCurrentSettingsV1Adapter.Send(virtualDeviceID, virtualDevicePairedID, this._dicToken[ZennoLixCareTokenType.User].Token);
                    if (ZennoLixCareAPIV1Helper.IsRequestFail(getCurrentSettingsV1Result, false))
                    {
                        ZennoLixCareAPIV1Helper.LogRequestError("Get current setting for vID " + virtualDeviceID + " fail: ", getCurrentSettingsV1Result);
                        return false;
                    }
                    currentSettings = getCurrentSettingsV1Result.ResponseData.Data;
                    currentSettingsRawData = getCurrentSettingsV1Result.ResponseRawData;
                    return true;
                case ZennoLixCareAPIVersion.v23July2019:
                    var result = GetCurrentSettingsAdapter.GetCurrentSettings(virtualDeviceID, virtualDevicePairedID, this._dicToken[ZennoLixCareTokenType.Application].Token);
                    if (result.IsFault || result.ResponseData == null)
                    {
                        return false;
                    }
                    currentSettings = result.ResponseData;
                    currentSettingsRawData = result.ResponseRawData;
                    return true;
            }
        }

        /// <summary>
        /// The two versions signal failure differently. V1 returns an empty HeartbeatData, while
        /// v23July2019 returns null, so callers must handle both.
        /// </summary>
        public HeartbeatData GetHeartbeat(string virtualDeviceID, string virtualDevicePairedID)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("Get heartbeat for vID = " + virtualDeviceID);
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    if (!this._dicToken[ZennoLixCareTokenType.User].checkAndRefreshToken())
                    {
                        return new HeartbeatData();
                    }

                    var getHeartbeatV1Result = GetHeartbeatV1Adapter.Send(virtualDeviceID, virtualDevicePairedID, this._dicToken[ZennoLixCareTokenType.User].Token);
                    // The heartbeat reply carries no data, only the time headers.
                    if (ZennoLixCareAPIV1Helper.IsRequestFail(getHeartbeatV1Result, true))
                    {
                        ZennoLixCareAPIV1Helper.LogRequestError("Get heartbeat for vID " + virtualDeviceID + " fail: ", getHeartbeatV1Result);
                        return new HeartbeatData();
                    }

                    // Only the two timestamp headers are read. A missing header leaves its field
                    // as an empty string.
                    var responseHeader = getHeartbeatV1Result.ResponseHeader;
                    string serverTime = string.Empty;
                    string updateTime = string.Empty;
                    IEnumerable<string> headerValues;
                    if (responseHeader.TryGetValues("iCare-Server-Timestamp-Milliseconds", out headerValues))
                    {
                        serverTime = headerValues.FirstOrDefault();
                    }
                    if (responseHeader.TryGetValues("iCare-Server-File-Milliseconds", out headerValues))
                    {
                        updateTime = headerValues.FirstOrDefault();
                    }

                    return new HeartbeatData()
                    {
                        Servertime = serverTime,
                        UpdateTime = updateTime
                    };
                case ZennoLixCareAPIVersion.v23July2019:
                    var result = GetHeartbeatAdapter.GetDeviceHeartbeat(virtualDeviceID, virtualDevicePairedID, this._dicToken[ZennoLixCareTokenType.Application].Token);

                    var response_header = result.ResponseHeader;
                    if (result.IsFault || response_header == null)
                    {
                        return null;
                    }

                    // The v23July2019 result is built the same way from the same two headers, but
                    // a missing header leaves its property at the object's default.
                    var heartbeat = new HeartbeatData();
                    IEnumerable<string> headers;
                    if (response_header.TryGetValues("iCare-Server-Timestamp-Milliseconds", out headers))
                    {
                        heartbeat.Servertime = headers.FirstOrDefault();
                    }
                    if (response_header.TryGetValues("iCare-Server-File-Milliseconds", out headers))
                    {
                        heartbeat.UpdateTime = headers.FirstOrDefault();
                    }

                    return heartbeat;
            }
        }

        /// <summary>
        /// Sends no request. It builds the screenshot address from the current version's API server
        /// and base path, in the form
        /// {base}virtualDevices/{virtualDeviceID}/{virtualDevicePairedID}/screenshot.
        /// </summary>
        public Uri GetDeviceScreenshotUrl(string virtualDeviceID, string virtualDevicePairedID, bool withDummy = false)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("Get screenshot url for vID = " + virtualDeviceID);
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    Uri uri = new Uri(ZennoLixCareConstantsV1.IADEACARE_API_SERVER,
                    string.Format("{0}virtualDevices/{1}/{2}/screenshot",
                        ZennoLixCareConstantsV1.BASE_URL,
                        virtualDeviceID,
                        virtualDevicePairedID));
                    var builder = new UriBuilder(uri);
                    // With withDummy set, a dummy parameter carrying the current tick count is
                    // added so that each call gives a different URL.
                    if (withDummy)
                    {
                        string dummyArg = string.Format("dummy={0}", DateTime.Now.Ticks.ToString());
                        // UriBuilder.Query returns the query with its leading '?', and assigning
                        // Query adds one again. The '?' is therefore stripped before appending:
                        // "?a=1" becomes "a=1&dummy=<ticks>". A lone "?" has length 1 and counts
                        // as no query.
                        if (builder.Query != null && builder.Query.Length > 1)
                        {
                            builder.Query = builder.Query.Substring(1) + "&" + dummyArg;
                        }
                        else
                        {
                            builder.Query = dummyArg;
                        }
                    }
                    return builder.Uri;
                case ZennoLixCareAPIVersion.v23July2019:
                    Uri uri2 = new Uri(ZennoLixCareConstants.IADEACARE_API_SERVER,
                    string.Format("{0}virtualDevices/{1}/{2}/screenshot",
                        ZennoLixCareConstants.S3_BASE_PATH,
                        virtualDeviceID,
                        virtualDevicePairedID));
                    // Same construction as the V1 branch, built on the v23July2019 constants.
                    var builder2 = new UriBuilder(uri2);
                    if (withDummy)
                    {
                        string dummyArg = string.Format("dummy={0}", DateTime.Now.Ticks.ToString());
                        if (builder2.Query != null && builder2.Query.Length > 1)
                        {
                            builder2.Query = builder2.Query.Substring(1) + "&" + dummyArg;
                        }
                        else
                        {
                            builder2.Query = dummyArg;
                        }
                    }
                    return builder2.Uri;
            }
        }

        /// <summary>
        /// Queues a reboot task for the device. The return value reports only whether the request
        /// was accepted, not whether the device rebooted. V1 checks the user token first.
        /// v23July2019 sends the application token and only the device ID, and treats any non-fault
        /// response as success.
        /// </summary>
        public bool RebootDevice(string virtualDeviceID, string virtualDevicePairedID)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("Set reboot task for vID = " + virtualDeviceID);
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    if (!this._dicToken[ZennoLixCareTokenType.User].checkAndRefreshToken())
                    {
                        return false;
                    }

                    var setTaskTickV1Result = SetTicketV1Adapter.Send(virtualDeviceID, virtualDevicePairedID, this._dicToken[ZennoLixCareTokenType.User].Token,
                                                                     TaskActionID.Reboot, null, null, 0u, 0u, 0u);

                    if (ZennoLixCareAPIV1Helper.IsRequestFail(setTaskTickV1Result, false))
                    {
                        ZennoLixCareAPIV1Helper.LogRequestError("Set reboot task for vID = " + virtualDeviceID + " fail: ", setTaskTickV1Result);
                        return false;
                    }

                    return true;
                case ZennoLixCareAPIVersion.v23July2019:
                    var result = SetVirtualDeviceTaskAdapter.SetVirtualDeviceTask(this._dicToken[ZennoLixCareTokenType.Application].Token,
                                                                                  virtualDeviceID, TaskActionID.Reboot);
                    return !result.IsFault;
            }
        }

        /// <summary>
        /// Turns each enum key into its device setting name through ConfigBasicSettingString and
        /// sends the list as the "modified" array of a basic-config task. A key missing from that
        /// map makes the indexer throw KeyNotFoundException during ToArray, and an empty dictionary
        /// sends an empty array.
        /// </summary>
        public bool ModifyConfigBasicSetting(string virtualDeviceID, string virtualDevicePairedID, IDictionary<ConfigBasicSetting, string> settings)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("Set basic config task for vID = " + virtualDeviceID);
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    if (!this._dicToken[ZennoLixCareTokenType.User].checkAndRefreshToken())
                    {
                        return false;
                    }

                    var basicImageParams = new Dictionary<string, dynamic>();
                    // ToArray runs the projection here, so any lookup failure happens before a
                    // request is sent.
                    basicImageParams["modified"] = settings.Select(kvp =>
                    {
                        var ele = new BasicConfig();
                        ele.name = ConfigBasicSettingString[kvp.Key];
                        ele.value = kvp.Value;

                        return ele;
                    }).ToArray();
                    

                    var setTaskTickV1Result = SetTicketV1Adapter.Send(virtualDeviceID, virtualDevicePairedID, this._dicToken[ZennoLixCareTokenType.User].Token,
                                                                     TaskActionID.Config_Basic, basicImageParams, null, 0u, 0u, 0u);

                    if (ZennoLixCareAPIV1Helper.IsRequestFail(setTaskTickV1Result, false))
                    {
                        ZennoLixCareAPIV1Helper.LogRequestError("Set basic config task for vID = " + virtualDeviceID + " fail: ", setTaskTickV1Result);
                        return false;
                    }

                    return true;
                case ZennoLixCareAPIVersion.v23July2019:
                    // The same "modified" payload as V1, sent through the v23July2019 task adapter
                    // with the application token. Only IsFault decides the result.
                    var basicImageParams2 = new Dictionary<string, dynamic>();
                    basicImageParams2["modified"] = settings.Select(kvp =>
                    {
                        var ele = new BasicConfig();
                        ele.name = ConfigBasicSettingString[kvp.Key];
                        ele.value = kvp.Value;

                        return ele;
                    }).ToArray();

                    var result = SetVirtualDeviceTaskAdapter.SetVirtualDeviceTask(this._dicToken[ZennoLixCareTokenType.Application].Token,
                                                                                  virtualDeviceID, TaskActionID.Config_Basic,
                                                                                  imageparams: basicImageParams2);

                    return !result.IsFault;
            }
        }

        /// <summary>
        /// Same pattern as ModifyConfigBasicSetting, but the names come from
        /// ConfigNetworkSettingString and the task action is Config_Network.
        /// </summary>
        public bool ModifyConfigNetworkSetting(string virtualDeviceID, string virtualDevicePairedID, IDictionary<ConfigNetworkSetting, string> settings)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("Set net config task for vID = " + virtualDeviceID);
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    if ( !this._dicToken[ZennoLixCareTokenType.User].checkAndRefreshToken())
                    {
                        return false;
                    }

                    var basicImageParams = new Dictionary<string, dynamic>();
                    basicImageParams["modified"] = settings.Select(kvp =>{
                        var ele = new BasicConfig();
                        ele.name = ConfigNetworkSettingString[kvp.Key];
                        ele.value = kvp.Value;

                        return ele;
                    }).ToArray();

                    var setTaskTickV1Result = SetTicketV1Adapter.Send(virtualDeviceID, virtualDevicePairedID, this._dicToken[ZennoLixCareTokenType.User].Token,
                                                                     TaskActionID.Config_Network, basicImageParams, null, 0u, 0u, 0u);

                    if (ZennoLixCareAPIV1Helper.IsRequestFail(setTaskTickV1Result, false))
                    {
                        ZennoLixCareAPIV1Helper.LogRequestError("Set net config task for vID = " + virtualDeviceID + " fail: ", setTaskTickV1Result);
                        return false;
                    }

                    return true;
                case ZennoLixCareAPIVersion.v23July2019:
                    var basicImageParams2 = new Dictionary<string, dynamic>();
                    basicImageParams2["modified"] = settings.Select(kvp => {
                        var ele = new BasicConfig();
                        ele.name = ConfigNetworkSettingString[kvp.Key];
                        ele.value = kvp.Value;

                        return ele;
                    }).ToArray();

                    var setTaskTickResult = SetVirtualDeviceTaskAdapter.SetVirtualDeviceTask(this._dicToken[ZennoLixCareTokenType.Application].Token,
                                                                                            virtualDeviceID, TaskActionID.Config_Network,
                                                                                            imageparams: basicImageParams2);

                    return !setTaskTickResult.IsFault;
            }
        }

        /// <summary>
        /// A two-step change. First a basic-config task sets bootFromServer to "True" (the text
        /// that bool.ToString gives) and sets the server URL. Only if that succeeds is an
        /// app-switch task sent with mode "start". When the second step fails, the first change has
        /// already been queued.
        /// </summary>
        public bool SetContentUrl(string virtualDeviceID, string virtualDevicePairedID, string contentUrl)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("Set content url task to " + contentUrl + " for vID = " + virtualDeviceID);
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    Dictionary<ConfigBasicSetting, string> dicOfsetting = new Dictionary<ConfigBasicSetting, string>();
                    dicOfsetting[ConfigBasicSetting.Content_bootFromServer] = (true).ToString();
                    dicOfsetting[ConfigBasicSetting.Content_ServerUrl] = contentUrl;

                    if (!this.ModifyConfigBasicSetting(virtualDeviceID, virtualDevicePairedID, dicOfsetting))
                    {
                        return false;
                    }

                    var imageparams = new Dictionary<string, dynamic>();
                    imageparams["mode"] = "start";

                    // The V1 switch request reuses the user token that ModifyConfigBasicSetting
                    // just checked, without checking it again.
                    var setTaskTickV1Result = SetTicketV1Adapter.Send(virtualDeviceID, virtualDevicePairedID, this._dicToken[ZennoLixCareTokenType.User].Token,
                                                                     TaskActionID.System_App_Switch, imageparams, null, 0u, 0u, 0u);

                    if (ZennoLixCareAPIV1Helper.IsRequestFail(setTaskTickV1Result, false))
                    {
                        ZennoLixCareAPIV1Helper.LogRequestError("Switch app for vID = " + virtualDeviceID + " fail: ", setTaskTickV1Result);
                        return false;
                    }

                    return true;
                case ZennoLixCareAPIVersion.v23July2019:
                    var dicOfsetting2 = new Dictionary<ConfigBasicSetting, string>();
                    dicOfsetting2[ConfigBasicSetting.Content_bootFromServer] = (true).ToString();
                    dicOfsetting2[ConfigBasicSetting.Content_ServerUrl] = contentUrl;
                    if (!this.ModifyConfigBasicSetting(virtualDeviceID, virtualDevicePairedID, dicOfsetting2))
                    {
                        return false;
                    }

                    var imageparams2 = new Dictionary<string, dynamic>();
                    imageparams2["mode"] = "start";

                    var setTaskTickV1Result2 = SetVirtualDeviceTaskAdapter.SetVirtualDeviceTask(this._dicToken[ZennoLixCareTokenType.Application].Token,
                                                                                              virtualDeviceID, TaskActionID.System_App_Switch,
                                                                                              imageparams: imageparams2);

                    return !setTaskTickV1Result2.IsFault;
            }
        }

        /// <summary>
        /// Queues a task asking the device to refresh its current settings. Success means only that
        /// the task was accepted; GetCurrentSettings must be called later to read the result.
        /// </summary>
        public bool RefreshCurrentSettings(string virtualDeviceID, string virtualDevicePairedID)
        {
            SignApp.Web.Logger.SignStaticLogger.LogInfo("Set refresh current setting task for vID = " + virtualDeviceID);
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    if (!this._dicToken[ZennoLixCareTokenType.User].checkAndRefreshToken())
                    {
                        return false;
                    }

                    SAWebServiceAdapter<DBNull, SetTicketV1Adapter.SetTicketV1Response>.SAWSResponse setTaskTickV1Result =
                        SetTicketV1Adapter.Send(virtualDeviceID, virtualDevicePairedID, this._dicToken[ZennoLixCareTokenType.User].Token,
                                                TaskActionID.Config_CurrentSettings_Refresh, null, null, 0u, 0u, 0u);

                    if (ZennoLixCareAPIV1Helper.IsRequestFail(setTaskTickV1Result, false))
                    {
                        ZennoLixCareAPIV1Helper.LogRequestError("Set refresh current setting task for vID = " + virtualDeviceID + " fail: ", setTaskTickV1Result);
                        return false;
                    }

                    return true;
                case ZennoLixCareAPIVersion.v23July2019:
                    var result = SetVirtualDeviceTaskAdapter.SetVirtualDeviceTask(this._dicToken[ZennoLixCareTokenType.Application].Token,
                                                                        virtualDeviceID, TaskActionID.Config_CurrentSettings_Refresh);

                    return !result.IsFault;
            }
        }

        /// <summary>
        /// Returns a task resolving to the license of one device. V1 queries by assignee with only
        /// the device's virtual ID and hands the first entry to
        /// DeviceLicenseInfo.CreateLicenseInfo, which gets null when the list is empty. Token or
        /// request failure yields null.
        /// </summary>
        public Task<DeviceLicenseInfo> GetDeviceLicenseAsync(DeviceCharacteristicInfo device)
        {
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    return Task.Factory.StartNew<DeviceLicenseInfo>(() => {
                        if (!this._dicToken[ZennoLixCareTokenType.User].checkAndRefreshToken())
                        {
                            return null;
                        }

                        var getLicenseV1Result = GetLicenseByAssigneeV1Adapter.Send(new List<LicenseAssigneeInfoV1>() { new LicenseAssigneeInfoV1() { virtualDeviceID = device.VirtualDeviceID } },
                                                                                        this._dicToken[ZennoLixCareTokenType.User].Token);
                        if (ZennoLixCareAPIV1Helper.IsRequestFail(getLicenseV1Result, false))
                        {
                            ZennoLixCareAPIV1Helper.LogRequestError("Query license for vID = " + device.VirtualDeviceID + " fail: ", getLicenseV1Result);
                            return null;
                        }

                        return DeviceLicenseInfo.CreateLicenseInfo(getLicenseV1Result.ResponseData.Data.FirstOrDefault());
                    });
                case ZennoLixCareAPIVersion.v23July2019:
                    return Task.Factory.StartNew<DeviceLicenseInfo>(() =>
                    {
                        // In this version an empty application token, a fault or any exception all
                        // yield null. The catch discards exceptions without logging, so callers
                        // only ever see null.
                        try
                        {
                            SignApp.Web.Logger.SignStaticLogger.LogInfo("Get license for " + device.Name + ", vID = " + device.VirtualDeviceID + ", pID = " + device.PlayerID);
                            var applicationToken = this._dicToken[ZennoLixCareTokenType.Application].Token;

                            if (!string.IsNullOrEmpty(applicationToken))
                            {

                                var result = GetAssigneeLicensesAdapter.GetLicenses(applicationToken, device);

                                if (!result.IsFault)
                                {
                                    return DeviceLicenseInfo.CreateLicenseInfo(result.ResponseData.Data.FirstOrDefault());
                                }

                                return null;
                            }
                        }
                        catch
                        {

                        }

                        return null;
                    });
            }
        }

        /// <summary>
        /// Returns a task that resolves to the license array of the signed-in account. Every
        /// failure path yields an empty array, never null, so callers can iterate the result
        /// directly.
        /// </summary>
        public Task<OwnerCloudUpdateLicenseInfo[]> GetCloudUpdateLicenseByAccountAsync()
        {
            switch (this.APIVersion)
            {
                default:
                case ZennoLixCareAPIVersion.V1:
                    return Task.Factory.StartNew<OwnerCloudUpdateLicenseInfo[]>(() => {
                        // Needs an account with a non-empty accountID, which only a successful
                        // Login leaves behind.
                        if (this._currentLoginAccount == null || string.IsNullOrEmpty(this._currentLoginAccount.accountID))
                        {
                            return new List<OwnerCloudUpdateLicenseInfo>().ToArray();
                        }

                        if (!this._dicToken[ZennoLixCareTokenType.User].checkAndRefreshToken())
                        {
                            return new List<OwnerCloudUpdateLicenseInfo>().ToArray();
                        }

                        var getLicenseV1Result = GetLicenseByOwnerV1Adapter.Send(new List<LicenseOwnerInfoV1>() { new LicenseOwnerInfoV1() { accountID = this._currentLoginAccount.accountID } },
                                                                                        this._dicToken[ZennoLixCareTokenType.User].Token);
                        if (ZennoLixCareAPIV1Helper.IsRequestFail(getLicenseV1Result, false))
                        {
                            ZennoLixCareAPIV1Helper.LogRequestError("Query license for account = " + this._currentLoginAccount.accountID + " fail: ", getLicenseV1Result);
                            return new List<OwnerCloudUpdateLicenseInfo>().ToArray();
                        }

                        return OwnerCloudUpdateLicenseInfo.CreateLicenseInfo(getLicenseV1Result.ResponseData.Data.FirstOrDefault());
                    });
                case ZennoLixCareAPIVersion.v23July2019:
                    return Task.Factory.StartNew<OwnerCloudUpdateLicenseInfo[]>(() =>
                    {
                        try
                        {
                            var applicationToken = this._dicToken[ZennoLixCareTokenType.Application].Token;

                            // Needs the signed-in account and a non-empty application token. The
                            // query is built from a DeviceCharacteristicInfo that carries only the
                            // account ID.
                            if (this._currentLoginAccount != null && !string.IsNullOrEmpty(this._currentLoginAccount.accountID) && !string.IsNullOrEmpty(applicationToken))
                            {
                                var tmpDevice = new DeviceCharacteristicInfo()
                                {
                                    AccountID = this._currentLoginAccount.accountID
                                };
                                var result = GetOwnerLicensesAdapter.GetLicenses(applicationToken, tmpDevice, false);

                                if (!result.IsFault)
                                {
                                    return OwnerCloudUpdateLicenseInfo.CreateLicenseInfo(result.ResponseData.Data.FirstOrDefault());
                                }
                            }
                        }
                        catch
                        {

                        }

                        return new List<OwnerCloudUpdateLicenseInfo>().ToArray();
                    });
            }
        }

        /// <summary>
        /// Maps basic-setting enum values to the device property names sent in config tasks. Both
        /// ModifyConfigBasicSetting and the two content keys of SetContentUrl depend on it, so an
        /// enum value missing here makes those calls throw.
        /// </summary>
        private static readonly Dictionary<ConfigBasicSetting, string> ConfigBasicSettingString = new Dictionary<ConfigBasicSetting, string>()
        {
            {ConfigBasicSetting.PlayerName,                 "info.playerName"},
            {ConfigBasicSetting.TimeZone,                   "time.timeZone"},
            {ConfigBasicSetting.Screen_Resolution,          "hardware.videoOut.0.format"},
            {ConfigBasicSetting.Screen_Orientation,         "hardware.videoOut.0.rotation"},
            {ConfigBasicSetting.ScheduleReboot_Enable,      "schedule.reboot.enabled"},
            {ConfigBasicSetting.ScheduleReboot_Time,        "schedule.reboot.time"},
            {ConfigBasicSetting.Content_bootFromServer,     "content.bootFromServer"},
            {ConfigBasicSetting.Content_ServerUrl,          "content.serverUrl"}
        };

        /// <summary>
        /// Maps network-setting enum values to the device property names used by
        /// ModifyConfigNetworkSetting. Every key that method may receive must appear here.
        /// </summary>
        private static readonly Dictionary<ConfigNetworkSetting, string> ConfigNetworkSettingString = new Dictionary<ConfigNetworkSetting, string>()
        {
            {ConfigNetworkSetting.Ethernet_DHCP_Enable,     "net.ethernet.dhcp.enabled"},
            {ConfigNetworkSetting.Ethernet_DNS1,            "net.ethernet.dns1"},
            {ConfigNetworkSetting.Ethernet_DNS2,            "net.ethernet.dns2"},
            {ConfigNetworkSetting.Ethernet_Enable,          "net.ethernet.enabled"},
            {ConfigNetworkSetting.Ethernet_Gateway,         "net.ethernet.gateway"},
            {ConfigNetworkSetting.Ethernet_IP,              "net.ethernet.ip"},
            {ConfigNetworkSetting.Ethernet_Netmask,         "net.ethernet.netmask"},

            {ConfigNetworkSetting.Wifi_DHCP_Enable,         "net.wifi.dhcp.enabled"},
            {ConfigNetworkSetting.Wifi_DNS1,                "net.wifi.dns1"},
            {ConfigNetworkSetting.Wifi_DNS2,                "net.wifi.dns2"},
            {ConfigNetworkSetting.Wifi_Enable,              "net.wifi.enabled"},
            {ConfigNetworkSetting.Wifi_Gateway,             "net.wifi.gateway"},
            {ConfigNetworkSetting.Wifi_IP,                  "net.wifi.ip"},
            {ConfigNetworkSetting.Wifi_Netmask,             "net.wifi.netmask"},
            {ConfigNetworkSetting.Wifi_SSID,                "net.wifi.SSID"},
            {ConfigNetworkSetting.Wifi_Authentication,      "net.wifi.authentication"},
            {ConfigNetworkSetting.Wifi_Password,      "net.wifi.password"}
        };

        #region Private

        /// <summary>
        /// Three minutes (0 h, 3 min, 0 s), the upper bound on how long the v23July2019 login keeps
        /// polling for the credential.
        /// </summary>
        private static readonly TimeSpan TIMESPAN_GET_CREDENTIAL_FROM_IADEACARE = new TimeSpan(0, 3, 0);

        /// <summary>
        /// Makes one attempt to read the IAM security data with the account token. A fault or any
        /// exception (for example missing response data) gives null, so the polling loop in Login
        /// simply tries again until its time limit.
        /// </summary>
        private string _get_iam_credential()
        {
            try
            {
                SignApp.Web.Logger.SignStaticLogger.LogInfo("Try to get IAM credential");
                SAWebServiceAdapter<DBNull, GetSecurityDataAdapter.GetSecurityDataResponse>.SAWSResponse result
                    = GetSecurityDataAdapter.GetSecurityData(ZennoLixCareConstants.SECURITY_ID_FOR_IAM_CREDENTIAL,
                                                             this._dicToken[ZennoLixCareTokenType.Account].Token);

                if (!result.IsFault)
                {
                    return result.ResponseData.Data.securityData;
                }

                return null;
            }
            catch (Exception ex)
            {
                SignApp.Web.Logger.SignStaticLogger.LogError("Get IAM credential exception: " + ex.ToString());
            }

            return null;
        }

        #endregion
    }
}
