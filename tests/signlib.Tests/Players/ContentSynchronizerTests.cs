/*
 * Tests the content synchronizer's USB export against a temporary data folder holding one playlist
 * and a cached translation of it. The fixture writes that translation through ExportDataProvider
 * and saves it before StartUp, so the cache file is on disk when the synchronizer starts. Each
 * test calls Synchronize with a fresh empty folder as the drive, then polls GetContentState until
 * the playlist reaches export_success, export_fail or cancel. Settings, the playlist manager and
 * the synchronizer are process-wide singletons, so the collection runs without parallelism and the
 * fixture restores the previous data folder when disposed.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;
using ZennoLix.Sign.Exporter;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;

namespace signlib.Tests.Players
{
    /// <summary>
    /// A data folder with one saved playlist whose translation the synchronizer finds in its
    /// cache file at start, so its USB exports go straight to copying.
    /// </summary>
    public sealed class SynchronizerFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the data folder as it
        /// was before the redirect below, and Dispose puts it back.
        /// </summary>
        private readonly string _previousDataDir = Settings.GetInstance().DataDir;
        public Guid PlaylistID { get; private set; }

        public SynchronizerFixture()
        {
            string dataDir = Path.Combine(Path.GetTempPath(), "signlib-sync-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataDir);
            // Must come before TmpPath is created and the playlist manager starts, since both read
            // their paths from Settings after this point.
            Settings.GetInstance().DataDir = dataDir;
            Directory.CreateDirectory(Settings.GetInstance().TmpPath);
            PlaylistManager.GetInstance().Startup(Settings.GetInstance().PlaylistDir, null);
            // Every test finds the playlist through this ID, both to fetch it for Synchronize and
            // to poll its export state.
            PlaylistID = PlaylistManager.GetInstance().CreatePlaylist("Lobby", PlaylistFuncFilter.NoFuncFilter, TemplateSpecialType.None);

            string source = Path.Combine(dataDir, "translated");
            Directory.CreateDirectory(source);
            File.WriteAllText(Path.Combine(source, "index.smil"), "<smil/>");
            File.WriteAllText(Path.Combine(source, "a.jpg"), "picture");
            var result = new TranslateResult();
            // The second argument is the file's name inside the translation; the first test
            // expects the picture to land at SMIL/media/a.jpg on the drive.
            result.AddScriptFile(Path.Combine(source, "index.smil"), "index.smil");
            result.AddMediaFile(Path.Combine(source, "a.jpg"), "a.jpg");
            // The cache goes in a ContentSynchronizer folder under the data folder, and Save runs
            // before StartUp so the file already exists when the synchronizer starts.
            var cache = new ExportDataProvider(new Uri(Path.Combine(dataDir, "ContentSynchronizer")));
            cache.Update(PlaylistManager.GetInstance().GetPlaylist(PlaylistID), result, ExportMode.USB);
            cache.Save();

            ContentSynchronizer.GetInstance().StartUp();
        }

        public void Dispose()
        {
            // Closed in the reverse order of start-up; the temporary data folder itself stays on
            // disk.
            ContentSynchronizer.GetInstance().Close();
            PlaylistManager.GetInstance().Close();
            Settings.GetInstance().DataDir = _previousDataDir;
        }
    }

    [CollectionDefinition("players synchronizer", DisableParallelization = true)]
    public class SynchronizerCollection : ICollectionFixture<SynchronizerFixture> { }

    [Collection("players synchronizer")]
    public class ContentSynchronizerTests
    {
        private readonly SynchronizerFixture _fx;

        public ContentSynchronizerTests(SynchronizerFixture fx)
        {
            _fx = fx;
        }

        /// <summary>
        /// Gives an empty folder with a unique name to serve as the root of the USB drive, so no
        /// test sees another's files.
        /// </summary>
        private static string NewDrive()
        {
            string dir = Path.Combine(Path.GetTempPath(), "usb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Waits up to 30 s and returns the last status read even if it is not final, so the
        /// caller's assertion reports it; if GetContentState never gave a state, reading Status
        /// throws.
        /// </summary>
        private ProcessingStatus WaitForEnd()
        {
            ProcessingState state = null;
            SpinWait.SpinUntil(() => ContentSynchronizer.GetInstance().GetContentState(_fx.PlaylistID, out state)
                && (state.Status == ProcessingStatus.export_success || state.Status == ProcessingStatus.export_fail || state.Status == ProcessingStatus.cancel), 30000);
            return state.Status;
        }

        [Fact]
        public void UsbExport_IsQueued_Run_AndReportedComplete()
        {
            string drive = NewDrive();
            var playlist = PlaylistManager.GetInstance().GetCompletePlaylist(_fx.PlaylistID);

            ContentSynchronizer.GetInstance().Synchronize(playlist, new Uri(drive), "secret");

            Assert.Equal(ProcessingStatus.export_success, WaitForEnd());
            // A successful export puts media under SMIL/media and writes config.xml at the drive
            // root.
            Assert.True(File.Exists(Path.Combine(drive, "SMIL", "media", "a.jpg")));
            Assert.True(File.Exists(Path.Combine(drive, "config.xml")));
        }

        [Fact]
        public void CancelDuringTheOverwritePrompt_EndsTheUsbExportAsCancelled()
        {
            string drive = NewDrive();
            // An existing SMIL folder makes the export raise ProcessWarning before overwriting,
            // which is the prompt this test holds open.
            Directory.CreateDirectory(Path.Combine(drive, "SMIL"));
            var prompted = new ManualResetEvent(false);
            var answer = new ManualResetEvent(false);
            WarningEventArgs warning = null;
            // The handler blocks the thread that raised the warning until the test sets answer, so
            // the cancel below arrives while the prompt is still pending; it then answers Cancel =
            // false.
            EventHandler<WarningEventArgs> handler = (s, e) =>
            {
                warning = e;
                prompted.Set();
                answer.WaitOne(30000);
                e.Cancel = false;
            };
            var sync = ContentSynchronizer.GetInstance();
            sync.ProcessWarning += handler;
            try
            {
                sync.Synchronize(PlaylistManager.GetInstance().GetCompletePlaylist(_fx.PlaylistID), new Uri(drive), null);
                Assert.True(prompted.WaitOne(30000));
                Assert.Equal(ProcessingStatus.Stop_Failed, warning.Status);

                // Cancelled while the handler is still blocked; the half-second pause lets the
                // request take effect before the prompt is answered.
                sync.CancelPlaylistExport(_fx.PlaylistID);
                Thread.Sleep(500);
                answer.Set();
                Assert.Equal(ProcessingStatus.cancel, WaitForEnd());
                // Although the handler answered Cancel = false, the cancel wins and index.smil is
                // never copied.
                Assert.False(File.Exists(Path.Combine(drive, "SMIL", "index.smil")));
            }
            finally
            {
                // Set again here so that a failed assertion does not leave the export blocked in
                // the handler for its full 30 s.
                answer.Set();
                sync.ProcessWarning -= handler;
            }
        }
    }
}
