using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZennoLix.Weblib;
using ZennoLix.Weblib.ZennoLixCare;

namespace SignExpress.Tests
{
    /// <summary>
    /// The virtual devices of the signed-in device-care account as the started program lists
    /// them (PlayerManager follows the device monitor once ManagerService has started it).
    /// </summary>
    public partial class ManagerServiceTests
    {
        [Fact]
        public void CareDevicesAreListedUnderTheirPlayers_ConfiguredAndRebooted_ButGetNoScreenshotWithoutLicence()
        {
            ManagerService.Configure();
            ManagerService.StartUp();
            var care = _fx.DeviceCare;
            var devices = VirtualDeviceManager.GetInstance();
            var auth = ManagerService.ZennoLixCareAuthenticationService;
            // Two devices made on the service that no player has taken yet.
            string cafe = care.AddDevice("Cafe"), bar = care.AddDevice("Bar");
            auth.Login(AppFixture.CareAccount, AppFixture.CarePassword);
            try
            {
                Assert.True(_wait(() => devices.AllVirtualDeviceID.Contains(cafe) && devices.AllVirtualDeviceID.Contains(bar)), "devices not listed");

                // A player takes the cafe device on the service; the program pairs another to a new device.
                Guid guest = Guid.NewGuid(), player = Guid.NewGuid();
                care.Pair(cafe, guest);
                Assert.True(devices.PairVirtualDeviceAsync(player, "Lobby").Result);
                Assert.True(_wait(() => _player(player)?.VirtualDeviceStatus?.OnlineStatus == VirtualDeviceOnlineStatus.Online), "paired player not listed online");
                Assert.Equal(cafe, _player(guest)?.VirtualDeviceStatus?.VirtualDeviceID);
                Assert.Null(_player(Guid.Empty));
                Assert.Contains(bar, devices.AllVirtualDeviceID);

                string id = _player(player).VirtualDeviceStatus.VirtualDeviceID;
                Assert.Equal("Lobby", _player(player).VirtualDeviceStatus.PlayerName);
                Assert.True(devices.ModifyConfigBasicSetting(id, new Dictionary<ConfigBasicSetting, string> { { ConfigBasicSetting.PlayerName, "Hall" } }));
                Assert.True(devices.RefreshCurrentSettings(id));
                Assert.True(_wait(() => _player(player).VirtualDeviceStatus.PlayerName == "Hall"), "new name not in the current settings");

                Assert.True(devices.RebootDevice(id));
                Assert.Null(devices.GetDeviceScreenshot(id, true));
                Assert.Equal(new[] { "config.basic", "config.currentSettings.refresh", "reboot" }, care.Tasks(id));
            }
            finally
            {
                auth.Logout();
            }
        }
    }
}
