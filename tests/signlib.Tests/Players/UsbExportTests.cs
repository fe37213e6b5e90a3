/*
 * Tests ExportToUsbJob writing to a temporary folder used as the drive root. TranslatedJob writes
 * one script and one media file, adds them to a TranslateResult and records that result for the
 * playlist in an ExportDataProvider in USB mode before building the job, so Do only copies. The
 * tests check the copied layout and config.xml, the overwrite question raised through
 * WarningPrompted, and that Cancel with player ids leaves the job alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZennoLix.Sign.Exporter;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;

namespace signlib.Tests.Players
{
    public class UsbExportTests
    {
        /// <summary>
        /// Each call returns a new uniquely named folder, so tests never share files.
        /// </summary>
        private static string NewDir(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A USB job whose playlist already has a current translation in the cache, so Do goes
        /// straight to copying.
        /// </summary>
        private static ExportToUsbJob TranslatedJob(string drive, string password, out string source)
        {
            // Makes sure the configured temporary folder exists before the job is built.
            Directory.CreateDirectory(Settings.GetInstance().TmpPath);
            source = NewDir("translated");
            string script = Path.Combine(source, "index.smil");
            string media = Path.Combine(source, "a.jpg");
            File.WriteAllText(script, "<smil/>");
            File.WriteAllText(media, "picture");
            var result = new TranslateResult();
            // The second argument is the name under the export: the script lands in SMIL and the
            // media file in SMIL/media, as the first test asserts.
            result.AddScriptFile(script, "index.smil");
            result.AddMediaFile(media, "a.jpg");

            var playlist = new Playlist(Guid.NewGuid(), "Lobby", NewDir("playlist"), null);
            var data = new ExportDataProvider(null);
            data.Update(playlist, result, ExportMode.USB);
            // The drive folder is passed as a Uri; the password may be null, as the later tests
            // pass it.
            return new ExportToUsbJob(playlist, new Uri(drive), password, data);
        }

        [Fact]
        public void Do_CopiesScriptAndMedia_AndWritesThePasswordConfig_AtTheDriveRoot()
        {
            string drive = NewDir("usb");
            var job = TranslatedJob(drive, "secret", out _);

            job.Do();

            Assert.Equal(ExportJobStatus.Success, job.JobStatus);
            Assert.Equal("<smil/>", File.ReadAllText(Path.Combine(drive, "SMIL", "index.smil")));
            Assert.Equal("picture", File.ReadAllText(Path.Combine(drive, "SMIL", "media", "a.jpg")));
            // config.xml sits at the drive root and holds the password in its security element
            // under this namespace.
            XNamespace ns = "http://schemas.adfotain.org/config-1.0";
            var config = XDocument.Load(Path.Combine(drive, "config.xml")).Root;
            Assert.Equal("secret", config.Element(ns + "security").Element(ns + "password").Value);
        }

        [Fact]
        public void ExistingExport_AsksBeforeOverwriting_AndStopsWhenRefused()
        {
            string drive = NewDir("usb");
            // A SMIL folder that already holds a file marks an earlier export on the drive.
            Directory.CreateDirectory(Path.Combine(drive, "SMIL"));
            File.WriteAllText(Path.Combine(drive, "SMIL", "stale.txt"), "x");
            var job = TranslatedJob(drive, null, out _);
            WarningEventArgs asked = null;
            // The handler only records the arguments and leaves Cancel as it is, which stops the
            // export.
            job.WarningPrompted += (s, e) => { asked = e; };

            job.Do();

            // The overwrite question reaches the UI as a warning it shows; left unanswered it
            // cancels the export.
            Assert.NotNull(asked);
            Assert.Equal(ProcessingStatus.Stop_Failed, asked.Status);
            Assert.Equal(ExportJobStatus.Fail, job.JobStatus);
            // The old file is still there, so nothing was overwritten.
            Assert.True(File.Exists(Path.Combine(drive, "SMIL", "stale.txt")));

            // A fresh job is built because the first one has already finished with Fail.
            job = TranslatedJob(drive, null, out _);
            // Setting Cancel to false answers yes, and the old SMIL content is replaced, removing
            // the stale file.
            job.WarningPrompted += (s, e) => { e.Cancel = false; };
            job.Do();
            Assert.Equal(ExportJobStatus.Success, job.JobStatus);
            Assert.False(File.Exists(Path.Combine(drive, "SMIL", "stale.txt")));
        }

        [Fact]
        public void CancellingPlayers_LeavesAUsbJobRunning()
        {
            var job = TranslatedJob(NewDir("usb"), null, out _);

            // Do is never called, so the job is still InQueue, and cancelling an unrelated player
            // id returns nothing and keeps that status.
            Assert.Empty(job.Cancel(new[] { Guid.NewGuid() }));
            Assert.Equal(ExportJobStatus.InQueue, job.JobStatus);
        }
    }
}
