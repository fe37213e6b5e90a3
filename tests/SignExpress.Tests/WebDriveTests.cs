using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;
using ZennoLix.Sign.Exporter;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Weblib;

namespace SignExpress.Tests
{
    /// <summary>
    /// The web drive service turned on and off with its WAN players, and a playlist
    /// exported to the web drive, against the signage web service stand-in. Runs inside the started
    /// program (see ManagerServiceTests).
    /// </summary>
    public partial class ManagerServiceTests
    {
        private static bool _wait(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !condition(); i++) { Thread.Sleep(100); }
            return condition();
        }

        /// <summary>
        /// Tools → Google service: Enable, then the drive owner opens the authorization page the
        /// service hands out on first use (the program opens it in a browser).
        /// </summary>
        private static void _enable_web_drive()
        {
            var service = ManagerService.GoogleServiceManager;
            string page = null;
            SAWebServiceManager.SAWebQueryCompleteEventHandler registered = (s, e) => page = (e.Result as RegisterAccountResult)?.AuthUri;
            service.SAWebQueryCompleted += registered;
            try
            {
                service.Enable();
                Assert.True(_wait(() => page != null || service.ServiceStatus.IsConnect), "the drive was not registered");
                if (page != null)
                {
                    new WebClient().DownloadString(page);
                }
                Assert.True(_wait(() => service.ServiceStatus.IsConnect), "the service did not connect");
            }
            finally
            {
                service.SAWebQueryCompleted -= registered;
            }
        }

        private static PlayerStatus2 _player(Guid id)
        {
            return ManagerService.PlayerManager.Players.FirstOrDefault(p => p.ID == id);
        }

        [Fact]
        public void WebDriveServiceConnectsOnceAuthorized_ListsItsPlayers_RenamesAndUnpairsOne()
        {
            ManagerService.Configure();
            ManagerService.StartUp();
            var service = ManagerService.GoogleServiceManager;
            var changes = new ConcurrentQueue<WebServiceStatus>();
            SAWebServiceManager.SAServiceStatusChangedEventHandler changed = (s, e) => changes.Enqueue(e.Status);
            service.SAServiceStatusChanged += changed;
            try
            {
                _enable_web_drive();
                Assert.Contains(changes, c => c.IsEnabled && c.IsConnect);
                // The network and its drive were registered, and the drive's page opened.
                Assert.Contains(_fx.WebService.Requests, r => r == "GET /api/v1/networks/" + service.NetworkID + "/drives/" + service.DriveID + "/AUTH");

                // The players of the network are listed after the login.
                Guid hall = _fx.WanPlayer;
                Assert.True(_wait(() => _player(hall)?.Category == PlayerCategory.WAN && _player(hall).Name == "Hall"));

                // Renamed and unpaired through the PlayerManager calls Page_Main makes.
                ManagerService.PlayerManager.RenameWanPlayer(hall, "Foyer");
                Assert.True(_wait(() => _fx.WebService.Player(hall).Name == "Foyer" && _player(hall).Name == "Foyer"));
                ManagerService.PlayerManager.Unpair(hall);
                Assert.True(_wait(() => _fx.WebService.Player(hall) == null && _player(hall).Category == PlayerCategory.LAN));

                service.Disable();
                Assert.False(service.ServiceStatus.IsEnabled);
                Assert.False(changes.Last().IsEnabled);
            }
            finally
            {
                service.SAServiceStatusChanged -= changed;
            }
        }

        private static ExportJobStatus _export_to_wan(Playlist playlist, Guid player, ExportDataProvider data)
        {
            var job = new ExportToWanJob(playlist, new[] { player }, data);
            job.Do();
            job.Dispose();
            return job.JobStatus;
        }

        [Fact]
        public void WanExportUploadsTheSmilFolder_CopiesUnchangedFiles_AndSetsThePlayersChannel()
        {
            ManagerService.Configure();
            ManagerService.StartUp();
            _enable_web_drive();
            var web = _fx.WebService;
            // A playlist's player the service does not know yet (PlayerGroupManager adds such players by id).
            var player = Guid.NewGuid();
            Assert.True(ManagerService.PlayerManager.AddLanPlayer(player));

            string dir = Path.Combine(_fx.DataDir, "translated-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string smil = "<smil><head><layout></layout><state><data></data></state></head><body><par><seq><prefetch src=\"media/a.jpg\"/></seq></par></body></smil>";
            File.WriteAllText(Path.Combine(dir, "index.smil"), smil);
            File.WriteAllText(Path.Combine(dir, "a.jpg"), "picture");
            var result = new TranslateResult();
            result.AddScriptFile(Path.Combine(dir, "index.smil"), "index.smil");
            result.AddMediaFile(Path.Combine(dir, "a.jpg"), "a.jpg");
            var playlist = new Playlist(Guid.NewGuid(), "Lobby", dir, null);
            var data = new ExportDataProvider(null);
            data.Update(playlist, result, ExportMode.SERVER);
            string root = "SignageDrive/" + playlist.GetPlaylistCacheFolderName() + "/SMIL";

            // The folder is uploaded and the player paired with its index as channel.
            Assert.Equal(ExportJobStatus.Success, _export_to_wan(playlist, player, data));
            Assert.Equal(smil, web.ReadFile(root + "/index.smil"));
            Assert.Equal("picture", web.ReadFile(root + "/media/a.jpg"));
            Assert.True(_wait(() => ManagerService.PlayerManager.GetChannelIndex(player).EndsWith(root + "/index.smil")));
            int uploads = web.Requests.Count(r => r.StartsWith("POST /upload/"));

            // Again: the unchanged files are copied into a sibling folder that takes the old one's
            // place; the WAN player is paired to its merged SMIL there, whose swap page moves it to
            // its prepared channel, the new index.smil.
            Assert.Equal(ExportJobStatus.Success, _export_to_wan(playlist, player, data));
            Assert.Equal(uploads + 1, web.Requests.Count(r => r.StartsWith("POST /upload/")));
            Assert.Equal(2, web.Requests.Count(r => r.EndsWith("/copy")));
            Assert.Contains(web.Requests, r => r.EndsWith(root + "?op=DELETE"));
            Assert.Contains(web.Requests, r => r.Contains(root) && r.EndsWith("?op=RENAME"));
            Assert.Equal(smil, web.ReadFile(root + "/index.smil"));
            Assert.Contains("__prefetchComplete", web.ReadFile(root + "/index_" + player + ".smil"));
            Assert.EndsWith(root + "/index.smil", web.Player(player).Channel);

            // A third time after another change: the swap replaces the folder of the merged SMIL,
            // and the player's channel still names a file, which carries the new media.
            Assert.True(_wait(() => ManagerService.PlayerManager.GetChannelIndex(player) == web.Player(player).Channel));
            File.WriteAllText(Path.Combine(dir, "index.smil"), smil.Replace("a.jpg", "b.jpg"));
            File.WriteAllText(Path.Combine(dir, "b.jpg"), "new picture");
            result = new TranslateResult();
            result.AddScriptFile(Path.Combine(dir, "index.smil"), "index.smil");
            result.AddMediaFile(Path.Combine(dir, "b.jpg"), "b.jpg");
            data.Update(playlist, result, ExportMode.SERVER);
            Assert.Equal(ExportJobStatus.Success, _export_to_wan(playlist, player, data));
            string channel = web.Player(player).Channel;
            Assert.Contains("media/b.jpg", web.ReadFile(channel.Substring(channel.IndexOf("/root/") + "/root/".Length)));
            Assert.Equal("new picture", web.ReadFile(root + "/media/b.jpg"));

            // A player the program no longer knows is skipped, and the job still ends.
            var job = new ExportToWanJob(playlist, new[] { Guid.NewGuid(), player }, data);
            job.Do();
            job.Dispose();
            Assert.Equal(ExportJobStatus.Success, job.JobStatus);
            // The merged SMIL is written to the temporary folder first.
            File.Delete(Path.Combine(Path.GetTempPath(), "index_" + player + ".smil"));
        }
    }
}
