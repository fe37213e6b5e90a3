using System;
using System.IO;
using StandIns;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Weblib;
using ZennoLix.Weblib.ZennoLixCare;

namespace signlib.Tests.Players
{
    [CollectionDefinition("cloud licence gate", DisableParallelization = true)]
    public class CloudLicenceGateCollection { }

    [Collection("cloud licence gate")]
    public class CloudLicenceGateTests
    {
        [Fact]
        public void CloudContentIsNotAssigned_WhenTheCareServiceGrantsNoLicence()
        {
            // The care service sits on a closed loopback port and nobody signs in, as at a start
            // without an account.
            string closed = "http://127.0.0.1:" + LoopbackHttpHost.FreePort() + "/";
            ZennoLixCareConstants.UpdateServerBaseUrl(closed);
            ZennoLix.Weblib.ZennoLixCare.v1.ZennoLixCareConstantsV1.UpdateServerBaseUrl(closed);
            string dataDir = Path.Combine(Path.GetTempPath(), "signlib-licence-" + Guid.NewGuid().ToString("N"));
            SAGoogleServiceManager.SettingsPath = Path.Combine(dataDir, "WebService.json");
            ZennoLixCareAuthenticationService.Instance.Start(dataDir, "product");

            var player = Guid.NewGuid();
            PlayerHasNoCloudUpdatePermissionArgs denied = null;
            // The handler lets the export go on for any player that has a licence.
            EventHandler<PlayerHasNoCloudUpdatePermissionArgs> handler = (s, e) => denied = e;
            var manager = PlayerManager.GetInstance();
            manager.PlayerHasNoCloudUpdatePermissionEvent += handler;
            try
            {
                Assert.False(manager.SetCloudContentToPlayer(Guid.NewGuid(), "playlist-cache", new[] { player }));
                Assert.NotNull(denied);
                Assert.Equal(new[] { player }, denied.NoPermissionPlayerIDs);
                Assert.Equal(DeviceFunction.None, AuthenticationServiceManager.Instance.GetDeviceFunction(player));
            }
            finally
            {
                manager.PlayerHasNoCloudUpdatePermissionEvent -= handler;
                ZennoLixCareAuthenticationService.Instance.Close();
            }
        }
    }
}
