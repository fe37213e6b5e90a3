using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SignApp.Web.Logger;
using ZennoLix.Weblib.ZennoLixCare;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Sign-in state of the device-care account.
    /// </summary>
    public class AccountStatus
    {
        public AccountStatus(string account, LoginStatus loginStatus, string loginErrorMessage)
        {
            Account = account ?? string.Empty;
            LoginStatus = loginStatus;
            LoginErrorMessage = loginErrorMessage ?? string.Empty;
        }

        public string Account { get; private set; }
        public LoginStatus LoginStatus { get; private set; }
        public string LoginErrorMessage { get; private set; }
    }

    /// <summary>
    /// The program's view of the device-care service: signs the account in and out through
    /// ZennoLixCareService, remembers the last account name, and answers what a device's
    /// licences allow. Licence answers come from the service only; no licence is assumed.
    /// </summary>
    public class ZennoLixCareAuthenticationService
    {
        static readonly string s_AccountFilename = "ZennoLixCareAccount.txt";

        private static readonly Lazy<ZennoLixCareAuthenticationService> c_Instance =
            new Lazy<ZennoLixCareAuthenticationService>(() => new ZennoLixCareAuthenticationService());

        public static ZennoLixCareAuthenticationService Instance { get { return c_Instance.Value; } }

        /// <summary>
        /// Raised on each change of the sign-in state, on the thread that changed it.
        /// </summary>
        public event EventHandler<AccountStatus> LoginStatusChanged;

        /// <summary>
        /// API version the service is used with; "weblib.Care.ApiVersion" sets it.
        /// </summary>
        public static ZennoLixCareAPIVersion APIVersion { get; set; } =
            (ZennoLixCareAPIVersion)Enum.Parse(typeof(ZennoLixCareAPIVersion), SAWebConstants.Setting("weblib.Care.ApiVersion", ZennoLixCareAPIVersion.v23July2019.ToString()));

        private string _account = string.Empty;
        private string _dataDir;

        private ZennoLixCareAuthenticationService()
        {
        }

        public void Start(string dataDir, string productCode)
        {
            _dataDir = dataDir;
            ZennoLixCareService.Instance.SwitchAPIVersion(APIVersion);
            ZennoLixCareService.Instance.LoginStatusChanged += _service_LoginStatusChanged;
            var path = _account_path;
            if (path != null && File.Exists(path))
            {
                _account = File.ReadAllText(path).Trim();
            }
        }

        public void Close()
        {
            ZennoLixCareService.Instance.LoginStatusChanged -= _service_LoginStatusChanged;
            var path = _account_path;
            if (path != null)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, _account);
                }
                catch (IOException ex)
                {
                    SignStaticLogger.LogError("Save device-care account exception: " + ex.Message);
                }
            }
        }

        public AccountStatus AccountLoginStatus
        {
            get
            {
                return new AccountStatus(_account, ZennoLixCareService.Instance.CurrentLoginStatus, ZennoLixCareService.Instance.CurrentLoginErrorMessage);
            }
        }

        /// <summary>
        /// Page where the account is managed and signed in on the web.
        /// </summary>
        public Uri LoginUrl
        {
            get { return ZennoLixCareService.Instance.GetUIBaseLocation(); }
        }

        /// <summary>
        /// Returns at once; LoginStatusChanged tells the outcome.
        /// </summary>
        public void Login(string account, string password)
        {
            _account = account ?? string.Empty;
            ZennoLixCareService.Instance.Login(account, password);
        }

        public void Logout()
        {
            ZennoLixCareService.Instance.Logout(_account);
        }

        /// <summary>
        /// What the device may do by its licences: each function needs a licence that has not
        /// expired and whose scope lists it. None when the service gives no licence.
        /// </summary>
        public DeviceFunction GetVirtualDeviceFunction(Guid playerID, string virtualDeviceID)
        {
            var device = new DeviceCharacteristicInfo()
            {
                PlayerID = playerID == Guid.Empty ? null : playerID.ToString(),
                VirtualDeviceID = virtualDeviceID,
                VirtualDevicePairedID = string.IsNullOrEmpty(virtualDeviceID) ? null : VirtualDeviceManager.GetInstance().GetPairedID(virtualDeviceID),
            };
            var task = ZennoLixCareService.Instance.GetDeviceLicenseAsync(device);
            task.Wait();
            var license = task.Result;
            if (license == null)
            {
                return DeviceFunction.None;
            }

            var function = DeviceFunction.None;
            if (_allows(license.CloudUpdateLicense, ZennoLixCare.License.LicenseConstants.DeviceFunction_UpdateCloudContent))
            {
                function |= DeviceFunction.UpdateCloudContent;
            }
            if (_allows(license.iCareLicense, ZennoLixCare.License.LicenseConstants.DeviceFunction_ChangeConfiguration))
            {
                function |= DeviceFunction.ChangeConfiguration;
            }
            if (_allows(license.iCareLicense, ZennoLixCare.License.LicenseConstants.DeviceFunction_GetScreenshot_Long) ||
                _allows(license.iCareLicense, ZennoLixCare.License.LicenseConstants.DeviceFunction_GetScreenshot_Normal))
            {
                function |= DeviceFunction.GetScreenshot;
            }
            return function;
        }

        /// <summary>
        /// The cloud-update licences the signed-in account owns.
        /// </summary>
        public Task<OwnerCloudUpdateLicenseInfo[]> GetAllCloudUpdateLicenseInfoAsync()
        {
            return ZennoLixCareService.Instance.GetCloudUpdateLicenseByAccountAsync();
        }

        private static bool _allows(ICombinedLicenseInfo license, string function)
        {
            return license != null && !license.isExpired && license.FunctionScope.Contains(function);
        }

        private string _account_path
        {
            get { return string.IsNullOrEmpty(_dataDir) ? null : Path.Combine(_dataDir, s_AccountFilename); }
        }

        private void _service_LoginStatusChanged(object sender, LoginStatus status)
        {
            SignStaticLogger.LogInfo("Device-care login status: " + status.ToString());
            LoginStatusChanged?.Invoke(this, new AccountStatus(_account, status, ZennoLixCareService.Instance.CurrentLoginErrorMessage));
        }
    }
}
