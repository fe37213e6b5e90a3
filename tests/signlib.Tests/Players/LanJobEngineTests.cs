/*
 * Tests the LAN player manager's job engine end to end against SignagePlayer, a local HTTP player
 * that keeps uploaded files in its Files dictionary, records requests, and can delay or fail
 * chosen endpoints. The fixture raises the thread-pool minimum, sends discovery probes to
 * loopback, registers the XMP-8550 profile, narrows the model filter, and then starts the manager.
 * Each test adds a player by address and waits for its status to show the expected online state.
 * It then queues a job and polls PlayerStatus until that job is Completed, Failed or Canceled. The
 * manager singleton is shared by the collection, and each player is disposed when its test ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using StandIns;
using Xunit;
using ZennoLix.Device;
using ZennoLix.Net;
using ZennoLix.Panda;
using ZennoLix.Sign.Exporter;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;

namespace signlib.Tests.Players
{
    /// <summary>
    /// Starts the process-wide LAN player manager once, with discovery probes kept on loopback and
    /// the stand-in player's model registered as an Adapi 2.0 type.
    /// </summary>
    public sealed class LanEngineFixture : IDisposable
    {
        public LanEngineFixture()
        {
            // The engine and the add-by-address probes block pool threads on HTTP calls with
            // short timeouts; Mono's pool grows slowly when other tests keep it busy.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
            // Discovery probes go only to loopback, so start-up never reaches other machines.
            UpnpDiscoverManager.DiscoverTargets = new[] { new IPEndPoint(IPAddress.Loopback, 9) };
            var mgr = LANPlayerManager.GetInstance();
            // Links the model string XMP-8550 to DeviceType.XMP8550; this and the filter are set
            // before Startup, so they hold from the manager's first probe.
            mgr.AddPlayerProfile(DeviceType.XMP8550, SignagePlayer.Family, 4, new List<string> { "XMP-8550" },
                DeviceVersion.Parse("0.0"), DeviceVersion.Parse("0.0"));
            mgr.SetModelFilter(DeviceType.Unknown | DeviceType.XMP8550);
            mgr.Startup();
        }

        public void Dispose()
        {
            LANPlayerManager.GetInstance().Close();
        }
    }

    [CollectionDefinition("LAN player manager")]
    public class LanEngineCollection : ICollectionFixture<LanEngineFixture> { }

    [Collection("LAN player manager")]
    public class LanJobEngineTests
    {
        private static LANPlayerManager Mgr => LANPlayerManager.GetInstance();

        /// <summary>
        /// Returns null when the manager does not yet list the player; AddAndLocate guards with ?.,
        /// while the other helpers expect the player to be listed.
        /// </summary>
        private static LANPlayerStatus Status(Guid id) => Mgr.PlayerStatus.FirstOrDefault(s => s.Uuid == id);

        private static void AddAndLocate(SignagePlayer player, OnlineState expected = OnlineState.Online)
        {
            // The add probe gives a player 2 s to answer; a loaded CI machine may miss that once.
            var result = Mgr.AddPlayerAsync("127.0.0.1", player.Port, null).Result;
            // Up to two more attempts, three in all, before the fault is asserted with its error
            // text.
            for (int i = 0; i < 2 && result.IsFault; i++) result = Mgr.AddPlayerAsync("127.0.0.1", player.Port, null).Result;
            Assert.False(result.IsFault, result.Error);
            // Online by default; the wrong-password test waits for InvalidPassword instead.
            Assert.True(WaitFor(() => Status(player.Id)?.OnlineState == expected), "player never became " + expected);
        }

        /// <summary>Polls until the condition holds or the time runs out.</summary>
        private static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            // Checks every 100 ms until the deadline.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; System.Threading.Thread.Sleep(100))
            {
                if (condition()) return true;
            }
            // One last check after the deadline, so a condition that comes true in the final sleep
            // still counts.
            return condition();
        }

        private static string TempFile(string name, string text)
        {
            // Each file gets its own folder, so several tests can write index.smil and the file
            // keeps its plain name.
            string dir = Path.Combine(Path.GetTempPath(), "players-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Waits up to 60 s and returns the state last seen even if it is not final, so the
        /// caller's Assert.Equal shows what the job reached.
        /// </summary>
        private static JobState WaitJobEnd(Guid id)
        {
            WaitFor(() => Status(id).JobState == JobState.Completed
                || Status(id).JobState == JobState.Failed || Status(id).JobState == JobState.Canceled, 60);
            return Status(id).JobState;
        }

        [Fact]
        public void AddByAddress_LocatesThePlayer_AndReadsItsSettingsAndSystemInfo()
        {
            using (var player = new SignagePlayer())
            {
                AddAndLocate(player);
                Assert.True(WaitFor(() => Status(player.Id).FirmwareVersion == "1.0.0" && Status(player.Id).PCB == "PCB-8550"));
                Assert.Equal("Lobby", Status(player.Id).Name);
                Assert.Equal(DeviceApi.Adapi20, Status(player.Id).Api);
            }
        }

        [Fact]
        public void Export_UploadsTheContent_PlaysIndex_AndRemovesOtherFiles()
        {
            using (var player = new SignagePlayer())
            {
                // Stored before the player is added and absent from the export list, so a full
                // export must delete it.
                player.Files["/media/old.jpg"] = new SignagePlayer.StoredFile() { Data = new byte[] { 1 }, Size = 1 };
                AddAndLocate(player);
                string media = TempFile("a.jpg", "picture");
                string index = TempFile("index.smil", "<smil/>");
                // Keys are local paths and values are the target folder and name on the player;
                // index.smil goes to the root, media under /media.
                var files = new Dictionary<string, DeviceFile>
                {
                    { media, new DeviceFile("/media", "a.jpg", FileType.File) },
                    { index, new DeviceFile("/", "index.smil", FileType.File) },
                    { TempFile("c.jpg", "c"), new DeviceFile("/media", "c.jpg", FileType.File) },
                };

                Assert.True(Mgr.NewJobExport(player.Id, files));
                // A second job of the same kind for the same player is refused while one is queued.
                Assert.False(Mgr.NewJobExport(player.Id, files));
                // After completion the player holds the new files and no longer holds old.jpg, and
                // it starts index.smil from its root.
                Assert.Equal(JobState.Completed, WaitJobEnd(player.Id));
                Assert.Equal("picture", System.Text.Encoding.UTF8.GetString(player.Files["/media/a.jpg"].Data));
                Assert.True(player.Files.ContainsKey("/index.smil"));
                Assert.False(player.Files.ContainsKey("/media/old.jpg"));
                Assert.Equal("http://localhost/index.smil", player.StartUri);

                // Exported again after an edit: the changed files are uploaded and kept, the dropped one deleted.
                File.WriteAllText(media, "new picture");
                File.WriteAllText(index, "<smil></smil>");
                // Drops c.jpg, the only key that is neither media nor index, so the second export
                // must delete it from the player.
                files.Remove(files.Keys.Single(k => k != media && k != index));
                // Polled instead of asserted once, so the new export is queued as soon as the
                // manager accepts it after the first job.
                Assert.True(WaitFor(() => Mgr.NewJobExport(player.Id, files)));
                Assert.Equal(JobState.Completed, WaitJobEnd(player.Id));
                Assert.Equal("new picture", System.Text.Encoding.UTF8.GetString(player.Files["/media/a.jpg"].Data));
                Assert.Equal("<smil></smil>", System.Text.Encoding.UTF8.GetString(player.Files["/index.smil"].Data));
                // The dropped file is removed and the two rewritten files carry their new
                // contents.
                Assert.False(player.Files.ContainsKey("/media/c.jpg"));
            }
        }

        [Fact]
        public void LanExportJob_FollowsThePlayersJobThroughThePlayerManager_ToSuccess()
        {
            using (var player = new SignagePlayer())
            {
                AddAndLocate(player);
                var result = new TranslateResult();
                result.AddScriptFile(TempFile("index.smil", "<smil/>"), "index.smil");
                result.AddMediaFile(TempFile("b.jpg", "picture"), "b.jpg");
                // The playlist folder is the folder of an empty config.xml written for it.
                var playlist = new Playlist(Guid.NewGuid(), "Lobby", Path.GetDirectoryName(TempFile("config.xml", "")), null);
                var data = new ExportDataProvider(null);
                data.Update(playlist, result, ExportMode.Player);
                var job = new ExportToLanJob(playlist, new[] { player.Id }, data);

                // Do blocks until the player's job ends, so it runs on a task and the test bounds
                // it to 60 s.
                Assert.True(System.Threading.Tasks.Task.Run(() => job.Do()).Wait(60000), "the export job never saw the player's job end");
                Assert.Equal(ExportJobStatus.Success, job.JobStatus);
                // Result maps each player ID to the final state of that player's job.
                Assert.Equal(JobState.Completed, ((IDictionary<Guid, JobState>)job.Result)[player.Id]);
                Assert.True(player.Files.ContainsKey("/media/b.jpg") && player.Files.ContainsKey("/index.smil"));
                job.Dispose();
            }
        }

        [Fact]
        public void Export_ResumesAnUnfinishedUpload_AndRetriesTheJobAfterAFailedTask()
        {
            using (var player = new SignagePlayer())
            {
                // Local file is 10 bytes; the player already holds the first 5 of them, records a
                // size of 10 and carries the local file's modified time, so it looks like an
                // unfinished upload of the same file.
                string media = TempFile("clip.mp4", "0123456789");
                player.Files["/media/clip.mp4"] = new SignagePlayer.StoredFile()
                {
                    Data = System.Text.Encoding.UTF8.GetBytes("01234"),
                    Size = 10,
                    Modified = File.GetLastWriteTimeUtc(media).ToString("yyyy-MM-ddTHH:mm:ssZ"),
                };
                // The first start call fails once, so the job has to retry, and the log then shows
                // (Retry 1).
                player.FailNext["/api/v2/app/start"] = 1;
                AddAndLocate(player);

                Assert.True(Mgr.NewJobExport(player.Id, new Dictionary<string, DeviceFile> { { media, new DeviceFile("/media", "clip.mp4", FileType.File) } }));
                Assert.Equal(JobState.Completed, WaitJobEnd(player.Id));
                // Whole contents arrive, and LastOffset 5 shows the upload went on from byte 5,
                // after 01234, instead of starting again.
                Assert.Equal("0123456789", System.Text.Encoding.UTF8.GetString(player.Files["/media/clip.mp4"].Data));
                Assert.Equal(5, player.Files["/media/clip.mp4"].LastOffset);
                Assert.Contains("(Retry 1)", Status(player.Id).Log);
            }
        }

        [Fact]
        public void Configure_ChangesTheSettingOnThePlayer_AndKeepsTheFirmwareVersion()
        {
            using (var player = new SignagePlayer())
            {
                AddAndLocate(player);
                // The firmware version is read before the change, so the check at the end compares
                // with a value seen beforehand.
                WaitFor(() => Status(player.Id).FirmwareVersion == "1.0.0");

                // The setting uses the device's own key name for the player name.
                Assert.True(Mgr.NewJobConfigure(player.Id, new Dictionary<string, string> { { "info.playerName", "Hall" } }));
                Assert.Equal(JobState.Completed, WaitJobEnd(player.Id));
                Assert.Equal("Hall", player.Settings["info.playerName"]);
                Assert.True(WaitFor(() => Status(player.Id).Name == "Hall"));
                // The settings read after the change must not put the model number in place of
                // the firmware version.
                Assert.Equal("1.0.0", Status(player.Id).FirmwareVersion);
            }
        }

        [Fact]
        public void WrongPassword_BlocksJobs_UntilTheRightPasswordIsSet()
        {
            using (var player = new SignagePlayer())
            {
                // The player asks for a password that the manager does not have, so locating ends
                // in InvalidPassword and the manager refuses new jobs.
                player.Settings["security.users.admin.password"] = "secret";
                AddAndLocate(player, OnlineState.InvalidPassword);
                Assert.False(Mgr.NewJobConfigure(player.Id, new Dictionary<string, string> { { "info.playerName", "Hall" } }));

                // Accepted once the failed locate job has finished its retries.
                Assert.True(WaitFor(() => Mgr.SetPlayerPassword(player.Id, "secret", PlayerActionMode.None)));
                Assert.True(WaitFor(() => Status(player.Id).OnlineState == OnlineState.Online));
                // The accepted password is kept in the player's status.
                Assert.Equal("secret", Status(player.Id).Password);
            }
        }

        [Fact]
        public void CancelJob_StopsARunningJob()
        {
            using (var player = new SignagePlayer())
            {
                AddAndLocate(player);
                // Every call to the settings endpoint waits 2 s, which keeps the configure job
                // Executing long enough to cancel it.
                player.Delay["/api/v2/settings"] = 2000;
                Assert.True(Mgr.NewJobConfigure(player.Id, new Dictionary<string, string> { { "info.playerName", "Hall" } }));
                Assert.True(WaitFor(() => Status(player.Id).JobState == JobState.Executing));

                Mgr.CancelJob(player.Id);
                // Cancelling a running job ends it as Canceled, not Failed.
                Assert.Equal(JobState.Canceled, WaitJobEnd(player.Id));
            }
        }

        [Fact]
        public void Upgrade_UploadsThePackage_WaitsForTheRestart_AndRemovesThePackage()
        {
            using (var player = new SignagePlayer())
            {
                AddAndLocate(player);
                string package = TempFile("fw.pkg", "");
                // The package is a zip whose meta/compatibility_list names a PCB and the target
                // firmware version 2.0.0.
                using (var zip = ZipFile.Open(package, ZipArchiveMode.Update))
                using (var writer = new StreamWriter(zip.CreateEntry("meta/compatibility_list").Open()))
                {
                    writer.Write("PCB=[\"PCB-8550-B\"]\nfirmwareVersion=2.0.0\n");
                }

                Assert.True(Mgr.NewJobUpgrade(player.Id, package));
                Assert.Equal(JobState.Completed, WaitJobEnd(player.Id));
                // The player reports the version from the package after the upgrade.
                Assert.Equal("2.0.0", player.FirmwareVersion);
                // The package is uploaded as /__update.pkg and removed once the job completes.
                Assert.False(player.Files.ContainsKey("/__update.pkg"));
                Assert.Contains(player.Requests, r => r == "POST /api/v2/system/upgrade");
            }
        }

        [Fact]
        public void Screenshot_IsSavedInTheScreenshotFolder()
        {
            using (var player = new SignagePlayer())
            {
                AddAndLocate(player);
                Assert.True(Mgr.NewJobTakeDeviceScreenshot(player.Id));
                Assert.Equal(JobState.Completed, WaitJobEnd(player.Id));
                // The screenshot path comes from the status and is polled, as the file may appear
                // after the job shows Completed.
                Assert.True(WaitFor(() => File.Exists(Status(player.Id).ScreenshotFilepath)));
            }
        }
    }
}
