using System.Linq;
using System.Threading;
using Xunit;
using ZennoLix.Sign.Manager;

namespace SignExpress.Tests
{
    /// <summary>
    /// The started program finds the players on the network through SSDP and its online
    /// monitor follows them. Runs inside the started program (see ManagerServiceTests).
    /// </summary>
    public partial class ManagerServiceTests
    {
        [Fact]
        public void StartUpFindsThePlayersThroughSsdp_AndTheMonitorNoticesOneThatStopsAnswering()
        {
            ManagerService.Configure();
            ManagerService.StartUp();
            var found = _fx.Discoverable.Select(p => p.Id).ToArray();
            PlayerStatus2 foyer = null, stage = null;
            System.Func<bool> online = () => ManagerService.PlayerManager.GetPlayerStatus(found[0], out foyer)
                && ManagerService.PlayerManager.GetPlayerStatus(found[1], out stage)
                && new[] { foyer, stage }.All(p => p.LanStatus.OnlineState == OnlineState.Online && p.FirmwareVersion == "1.0.0");
            // A description that a loaded machine fetches too late is found by the next search, as the Refresh button starts it.
            for (int i = 0; i < 3 && !SpinWait.SpinUntil(online, 30000); i++)
            {
                ManagerService.PlayerManager.RefreshPlayer();
            }
            Assert.True(online(), "the players were not found");
            Assert.Equal(new[] { "Foyer", "XMP-7300", "Stage", "XMP-7300" }, new[] { foyer.Name, foyer.Model, stage.Name, stage.Model });

            // The online monitor locates each online player again once a minute.
            _fx.Discoverable[1].Dispose();
            Assert.True(SpinWait.SpinUntil(() => stage.LanStatus.OnlineState != OnlineState.Online, 120000), "the monitor never noticed the player had gone");
            Assert.Equal(OnlineState.Online, foyer.LanStatus.OnlineState);
        }
    }
}
