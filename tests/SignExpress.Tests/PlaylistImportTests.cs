/*
 * Checks restoring playlist backups through PlaylistLoader. The first test makes a playlist with
 * the shared PlaylistManager and backs it up into a .pls file. It then loads that file back into
 * the same playlist folder, rescans, and expects a second "Lobby" with a new ID and folder. The
 * second test loads a zip that holds no playlist into an empty folder of its own and expects a
 * failure with a message and no new folder. Both tests work under a subfolder of the fixture's
 * data folder and delete that subfolder at the end.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Backup;
using ZennoLix.Sign.Model;
using SignExpress.UI.Utility;

namespace SignExpress.Tests
{
    /// <summary>
    /// A playlist backed up by the backup job is restored into the playlist folder and
    /// listed by the playlist manager.
    /// </summary>
    [Collection("app")]
    public class PlaylistImportTests
    {
        private readonly AppFixture _fx;

        public PlaylistImportTests(AppFixture fx)
        {
            _fx = fx;
        }

        [Fact]
        public void BackupIsRestoredBesideTheOriginalAndListed()
        {
            string dir = Path.Combine(_fx.DataDir, "import");
            try
            {
                string playlistDir = Settings.GetInstance().PlaylistDir;
                var manager = PlaylistManager.GetInstance();
                // The manager is a process-wide singleton, so it may already list playlists made
                // by earlier tests in the collection; the count taken next lets the later check
                // look only at the change.
                manager.Startup(playlistDir, null);
                var id = manager.CreatePlaylist("Lobby", PlaylistFuncFilter.NoFuncFilter, TemplateSpecialType.None);
                int listed = manager.AllPlaylist.Count();

                string backupDir = Path.Combine(dir, "backup");
                Directory.CreateDirectory(backupDir);
                // What PlaylistBackupInfo.BackupAsync runs (that class is a WPF image source too).
                Assert.True(((Playlist)manager.GetPlaylist(id)).Backup("Lobby", backupDir));

                var info = new PlaylistLoadInfo(Path.Combine(backupDir, "Lobby.pls"));
                Assert.True(PlaylistLoader.Load(info, playlistDir));
                // The listing checks below come only after this rescan of the playlist folder.
                PlaylistLoader.Rescan(playlistDir);

                // The original still exists, so the restored copy gets a folder and id of its own.
                Assert.Equal(BackupStatus.Success, info.LoadStatus);
                Assert.True(File.Exists(Path.Combine(info.TargetFolder, "config.xml")));
                // Exactly one more playlist than before: for example, 3 listed before gives 4 now,
                // so the restore added a copy and did not replace the original.
                Assert.Equal(listed + 1, manager.AllPlaylist.Count());
                Assert.Contains(manager.AllPlaylist, p => p.Name == "Lobby" && p.ID != id && p.RootDirectory == info.TargetFolder);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void FileThatIsNoPlaylistBackupFailsAndLeavesNoFolder()
        {
            string dir = Path.Combine(_fx.DataDir, "import-bad");
            try
            {
                // A separate empty playlist folder, so that Assert.Empty on its subfolders shows
                // the failed load made none.
                string playlistDir = Path.Combine(dir, "playlist");
                Directory.CreateDirectory(playlistDir);
                string other = Path.Combine(dir, "other.pls");
                using (var zip = ZipFile.Open(other, ZipArchiveMode.Create))
                {
                    // A valid zip whose only entry is readme.txt, so the archive opens but holds
                    // nothing of a playlist.
                    zip.CreateEntry("readme.txt");
                }

                var info = new PlaylistLoadInfo(other);
                Assert.False(PlaylistLoader.Load(info, playlistDir));
                Assert.Equal(BackupStatus.Fail, info.LoadStatus);
                Assert.False(string.IsNullOrEmpty(info.ErrorMessage));
                Assert.Empty(Directory.GetDirectories(playlistDir));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
