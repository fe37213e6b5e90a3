using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Xunit;
using StandIns;
using SignExpress.UI.Utility;

namespace SignExpress.Tests
{
    /// <summary>
    /// Help → Firmware update: the package's compatibility_list decides which of the players the
    /// program found are offered. Runs inside the started program (see ManagerServiceTests).
    /// </summary>
    [TestCaseOrderer("SignExpress.Tests.ShutDownLastOrderer", "SignExpress.Tests")]
    public partial class ManagerServiceTests
    {
        private string _package(string name, string compatibilityList)
        {
            string path = Path.Combine(_fx.DataDir, name);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("meta/compatibility_list").Open()))
            {
                writer.Write(compatibilityList);
            }
            return path;
        }

        /// <summary>
        /// What the dialog's OK does once a file is chosen. Mono's Dispatcher cannot post across
        /// threads, so the OK handler runs on the model's own thread, where ReportProgress runs inline.
        /// </summary>
        private static string[] _offered_players(string package)
        {
            var model = new FirmwareUpdateViewModel();
            // The file chooser (a WPF dialog) is the only writer of the chosen file.
            typeof(FirmwareUpdateViewModel).GetProperty("UpdateFirmwareFile").GetSetMethod(true).Invoke(model, new object[] { package });
            typeof(FirmwareUpdateViewModel).GetMethod("HandleOKActionAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(model, new object[] { null });
            Assert.Equal(FirmwareUpdateViewModel.FirmwareUIPage.Page_SelectPlayer, model.UIPage);
            return model.Devices.Select(d => d.Name).ToArray();
        }

        [Fact]
        public void FirmwarePackageOffersTheOnlinePlayersOfItsBoardsAndSeries()
        {
            ManagerService.Configure();
            ManagerService.StartUp();
            using (var c44 = new SignagePlayer(name: "Hall"))
            using (var c71 = new SignagePlayer() { FirmwareVersion = "2.1.0" })
            {
                foreach (var player in new[] { c44, c71 })
                {
                    // The add probe gives a player 2 s to answer; a cold or loaded machine may miss that once.
                    var added = ManagerService.PlayerManager.AddLanPlayerAsync("127.0.0.1", player.Port, null).Result;
                    for (int i = 0; i < 2 && added.IsFault; i++) added = ManagerService.PlayerManager.AddLanPlayerAsync("127.0.0.1", player.Port, null).Result;
                    Assert.False(added.IsFault, added.Error);
                }
                Assert.True(System.Threading.SpinWait.SpinUntil(() => ManagerService.PlayerManager.Players.Count(p => p.PCB == "PCB-8550") == 2, 30000));

                // No firmware level: a C44 package, which skips the player on a 2.x firmware.
                Assert.Equal(new[] { "Hall" }, _offered_players(_package("a.pkg", "version=3\nPCB=[\"XMP-6400-B\",\"PCB-8550-B\"]\n")));
                Assert.Equal(new[] { "Hall", "Lobby" }, _offered_players(_package("b.pkg", "pcb=[\"PCB-8550-B\"]\nfirmwareLevel=2\n")).OrderBy(n => n));
                Assert.Empty(_offered_players(_package("c.pkg", "PCB=[\"PCB-8550-C\"]\nfirmwareLevel=2\n")));
            }
        }
    }

    /// <summary>The start/shut-down test runs last: the program does not start again after it.</summary>
    public class ShutDownLastOrderer : Xunit.Sdk.ITestCaseOrderer
    {
        public System.Collections.Generic.IEnumerable<T> OrderTestCases<T>(System.Collections.Generic.IEnumerable<T> testCases) where T : Xunit.Abstractions.ITestCase
        {
            return testCases.OrderBy(t => t.TestMethod.Method.Name.Contains("ShutDown"));
        }
    }
}
