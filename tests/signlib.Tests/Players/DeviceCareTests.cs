/*
 * Tests account sign-in and the cloud-licence check against a local device-care service built with
 * one account, one password and one credential text. The fixture sends both the current and the v1
 * server base URLs to that service's BaseUri, keeps the sign-in service's data and settings file
 * in a fresh temporary folder, and starts the authentication singleton once for the collection.
 * Sign-in, sign-out and login failure are observed by polling AccountLoginStatus or the
 * LoginStatusChanged event for up to 60 s, not by the calls' return values.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using StandIns;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Weblib;
using ZennoLix.Weblib.ZennoLixCare;

namespace signlib.Tests.Players
{
    /// <summary>
    /// The device-care service stand-in with one account, and the sign-in service started on it as
    /// ManagerService starts it, once for the collection.
    /// </summary>
    public sealed class DeviceCareFixture : IDisposable
    {
        /// <summary>
        /// The service is built from these values and the test compares the signed-in account and
        /// CredentialString with them, so they have to stay in step.
        /// </summary>
        public const string Account = "owner@example.test", Password = "secret";
        /// <summary>
        /// A header row and one data row; the test expects this exact text back after sign-in, line
        /// breaks included.
        /// </summary>
        public const string Credential = "User name,Password,Access key ID,Secret access key,Console login link\nbob,,AKIAEXAMPLE,key,\n";
        public DeviceCareService Service { get; } = new DeviceCareService(0, Account, Password, Credential);
        private readonly string _dataDir = Path.Combine(Path.GetTempPath(), "signlib-care-" + Guid.NewGuid().ToString("N"));

        public DeviceCareFixture()
        {
            // Both base URLs are set before Start, so the requests made after it go to the local
            // service.
            ZennoLixCareConstants.UpdateServerBaseUrl(Service.BaseUri);
            ZennoLix.Weblib.ZennoLixCare.v1.ZennoLixCareConstantsV1.UpdateServerBaseUrl(Service.BaseUri);
            // Keeps the settings file inside the fixture's temporary folder, which Dispose
            // deletes.
            SAGoogleServiceManager.SettingsPath = Path.Combine(_dataDir, "WebService.json");
            ZennoLixCareAuthenticationService.Instance.Start(_dataDir, "product");
        }

        /// <summary>
        /// Returns false on a 60 s timeout instead of throwing, leaving the assertion and its
        /// message to the caller.
        /// </summary>
        public static bool WaitFor(Func<bool> condition) => SpinWait.SpinUntil(condition, 60000);

        public void SignIn()
        {
            ZennoLixCareAuthenticationService.Instance.Login(Account, Password);
            Assert.True(WaitFor(() => ZennoLixCareAuthenticationService.Instance.AccountLoginStatus.LoginStatus == LoginStatus.Login), "not signed in");
        }

        public bool SignOut()
        {
            ZennoLixCareAuthenticationService.Instance.Logout();
            // Returns whether the logout was seen, and the caller asserts on it.
            return WaitFor(() => ZennoLixCareAuthenticationService.Instance.AccountLoginStatus.LoginStatus == LoginStatus.Logout);
        }

        public void Dispose()
        {
            // The sign-in service is closed before the server it talks to is disposed.
            ZennoLixCareAuthenticationService.Instance.Close();
            Service.Dispose();
            try { Directory.Delete(_dataDir, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("device care", DisableParallelization = true)]
    public class DeviceCareCollection : ICollectionFixture<DeviceCareFixture> { }

    [Collection("device care")]
    public class DeviceCareTests
    {
        private readonly DeviceCareFixture _fx;

        public DeviceCareTests(DeviceCareFixture fx)
        {
            _fx = fx;
        }

        /// <summary>
        /// Sign-in and the licences of the account; the service grants none.
        /// </summary>
        [Fact]
        public void SignInRefusesAWrongPassword_ReadsTheCredential_AndCloudContentIsNotAssignedWithoutLicence()
        {
            var auth = ZennoLixCareAuthenticationService.Instance;
            // Statuses come in through the event, possibly on other threads, so a concurrent queue
            // collects them and the wait scans it.
            var seen = new ConcurrentQueue<LoginStatus>();
            EventHandler<AccountStatus> onStatus = (s, e) => seen.Enqueue(e.LoginStatus);
            var player = Guid.NewGuid();
            PlayerHasNoCloudUpdatePermissionArgs denied = null;
            // The handler lets the export go on for any player that has a licence.
            EventHandler<PlayerHasNoCloudUpdatePermissionArgs> onDenied = (s, e) => denied = e;
            var manager = PlayerManager.GetInstance();
            auth.LoginStatusChanged += onStatus;
            manager.PlayerHasNoCloudUpdatePermissionEvent += onDenied;
            try
            {
                // A refused login is seen only as Login_Fail passing through the event, since the
                // test then signs in properly.
                auth.Login(DeviceCareFixture.Account, "wrong");
                Assert.True(DeviceCareFixture.WaitFor(() => seen.Contains(LoginStatus.Login_Fail)), "wrong password not refused");
                _fx.SignIn();
                Assert.Equal(DeviceCareFixture.Account, auth.AccountLoginStatus.Account);
                Assert.Equal(DeviceCareFixture.Credential, ZennoLixCareService.Instance.CredentialString);

                // The service grants no licences, so the list is empty and every player below
                // lacks one.
                Assert.Empty(auth.GetAllCloudUpdateLicenseInfoAsync().Result);
                // With no licence the call returns false and raises the event, and that event
                // names exactly the one player asked for.
                Assert.False(manager.SetCloudContentToPlayer(Guid.NewGuid(), "playlist-cache", new[] { player }));
                Assert.Equal(new[] { player }, denied.NoPermissionPlayerIDs);
                Assert.Equal(DeviceFunction.None, AuthenticationServiceManager.Instance.GetDeviceFunction(player));

                // Signs out so the singleton is logged out again before the fixture closes it.
                Assert.True(_fx.SignOut(), "not signed out");
            }
            finally
            {
                // Removed in finally, because the singletons outlive the test and would keep these
                // handlers otherwise.
                manager.PlayerHasNoCloudUpdatePermissionEvent -= onDenied;
                auth.LoginStatusChanged -= onStatus;
            }
        }
    }
}
