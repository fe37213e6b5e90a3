using System;
using System.IO;
using System.Linq;
using System.Net;
using StandIns;
using Xunit;
using ZennoLix.Net;
using ZennoLix.Sign.Manager;
using ZennoLix.Weblib;

namespace SignExpress.Tests
{
    /// <summary>
    /// One data folder for the whole collection: the managers are process-wide singletons that
    /// keep the folders they were first given, so the tests of the collection share it and run
    /// one after another. Player discovery is kept on this machine.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public string DataDir { get; private set; }
        public SignageWebService WebService { get; private set; }
        /// <summary>A player the signage web service knows: it joins the network the program registers.</summary>
        public Guid WanPlayer { get; } = Guid.NewGuid();

        /// <summary>Two players on this machine that answer the program's discovery.</summary>
        public SignagePlayer[] Discoverable { get; } = { new SignagePlayer(model: "XMP-7300", name: "Foyer"), new SignagePlayer(model: "XMP-7300", name: "Stage") };

        public const string CareAccount = "owner@example.test", CarePassword = "secret";
        /// <summary>The device-care service with one account.</summary>
        public DeviceCareService DeviceCare { get; } = new DeviceCareService(0, CareAccount, CarePassword,
            "User name,Password,Access key ID,Secret access key,Console login link\nbob,,AKIAEXAMPLE,key,\n");

        public AppFixture()
        {
            // The started program's managers block pool threads on HTTP calls; Mono's pool grows
            // slowly, and the player probes give a player 2 s to answer.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            // Player discovery searches the two stand-in players on loopback instead of the network.
            UpnpDiscoverManager.DiscoverTargets = Discoverable.Select(p => new IPEndPoint(IPAddress.Loopback, p.SsdpPort)).ToArray();
            UpnpDiscoverManager.DropLocalLocations = false;

            DataDir = Path.Combine(Path.GetTempPath(), "signexpress-app-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Settings.GetInstance().DataDir = DataDir;
            // The update server and the web drive's state file stay on this machine too.
            Settings.GetInstance().UpdateServerURL = "http://127.0.0.1:9/update";
            Settings.GetInstance().WidgetUpdateServerURL = "http://127.0.0.1:9/widget/";
            SAGoogleServiceManager.SettingsPath = Path.Combine(DataDir, "WebService.json");
            // One stand-in serves the signage web service and its web drive.
            WebService = new SignageWebService();
            WebService.AddPlayer(WanPlayer, "Hall");
            SAWebConstants.SignageAddress = SAWebConstants.GoogleApiAddress = "127.0.0.1";
            SAWebConstants.SignagePort = SAWebConstants.GoogleApiPort = (ushort)WebService.Port;
            ZennoLix.Weblib.ZennoLixCare.ZennoLixCareConstants.UpdateServerBaseUrl(DeviceCare.BaseUri);
            ZennoLix.Weblib.ZennoLixCare.v1.ZennoLixCareConstantsV1.UpdateServerBaseUrl(DeviceCare.BaseUri);
        }

        public void Dispose()
        {
            WebService.Dispose();
            DeviceCare.Dispose();
            foreach (var player in Discoverable) player.Dispose();
            try { Directory.Delete(DataDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    [CollectionDefinition("app", DisableParallelization = true)]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
