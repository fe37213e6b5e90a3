/*
 * Exercises the shared Updater instance against a StaticHttpServer. UpdateXml builds an update
 * manifest for one product and version. CheckUpdateAvailableAsync fetches it from the base URI,
 * folder and deploy level and compares it with the installed version. DownloadAsync takes only a
 * target folder and a file name, so it relies on the location found by the preceding check, and it
 * reports through the UpdateCompleted event, which the test waits on with a ManualResetEvent.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SAUpdater;
using Xunit;

namespace signlib.Tests.Players
{
    public class UpdaterTests
    {
        /// <summary>
        /// Product id written into the manifest and passed to the check; a check with any other
        /// Guid reports no update.
        /// </summary>
        private static readonly Guid UpgradeCode = new Guid("40C2E126-F367-4525-8530-C3F27DA9057A");

        /// <summary>
        /// Manifest with one module named main, its installer file update.msi, the given version
        /// and a required version of 1.0.0.0.
        /// </summary>
        private static byte[] UpdateXml(Guid product, string version) => Encoding.UTF8.GetBytes(
            "<?xml version=\"1.0\"?><updates xmlns=\"http://schemas.britedex.org/ame-update-1-0\">" +
            "<product id=\"" + product + "\"><productName>Sign</productName><manufacturer>M</manufacturer>" +
            "<update><module name=\"main\"><file>update.msi</file><version>" + version + "</version>" +
            "<requiredVersion>1.0.0.0</requiredVersion></module></update></product></updates>");

        [Fact]
        public void NewerVersionOnTheServer_IsReported_AndItsInstallerDownloaded()
        {
            using (var server = new StaticHttpServer())
            {
                server.Bodies["/PC1/update.xml"] = UpdateXml(UpgradeCode, "2.0.0.0");
                server.Bodies["/PC1/update.msi"] = Encoding.UTF8.GetBytes("installer");
                var updater = Updater.GetInstance();

                UpdateCheckResult result = updater.CheckUpdateAvailableAsync(server.BaseUri, "PC1", "update.xml", UpgradeCode, new Version(1, 5), false, 0).Result;
                Assert.True(result.IsUpdateAvailable, result.Reason);
                Assert.Equal("2.0.0.0", result.NewVersion);

                // A unique folder under the temp path keeps runs from finding an earlier download.
                string folder = Path.Combine(Path.GetTempPath(), "upd-" + Guid.NewGuid().ToString("N"));
                UpdateCompleteEventArgs done = null;
                var signal = new ManualResetEvent(false);
                Updater.UpdateCompleteEventHandler handler = (s, e) => { done = e; signal.Set(); };
                updater.UpdateCompleted += handler;
                try
                {
                    updater.DownloadAsync(folder, "update.msi");
                    // The wait is bounded at 20 seconds, so a download that never completes fails
                    // the test instead of hanging it.
                    Assert.True(signal.WaitOne(20000));
                    Assert.False(done.IsCancel);
                    Assert.Equal("installer", File.ReadAllText(done.DownloadFilePath));

                    // A download that fails is reported with no file and a reason.
                    server.Bodies.TryRemove("/PC1/update.msi", out _);
                    // Resetting the event makes the next wait see only the second completion; done
                    // is overwritten by it.
                    signal.Reset();
                    updater.DownloadAsync(folder, "update.msi");
                    Assert.True(signal.WaitOne(20000));
                }
                finally
                {
                    // Detached in finally because the shared instance would otherwise keep the
                    // handler and its captured locals for later tests.
                    updater.UpdateCompleted -= handler;
                }
                // These checks read the second completion: with the installer removed the server
                // answers 404.
                Assert.False(done.IsCancel);
                Assert.Null(done.DownloadFilePath);
                Assert.False(string.IsNullOrEmpty(done.Reason));
            }
        }

        [Fact]
        public void NoUpdate_ForTheSameVersion_AnotherProduct_OrAMissingInstaller()
        {
            using (var server = new StaticHttpServer())
            {
                // With deploy level 3 the manifest is read from the /PC1/3 folder.
                server.Bodies["/PC1/3/update.xml"] = UpdateXml(UpgradeCode, "2.0.0.0");
                var updater = Updater.GetInstance();

                // The deploy level picks the folder; the installer is missing there.
                Assert.False(updater.CheckUpdateAvailableAsync(server.BaseUri, "PC1", "update.xml", UpgradeCode, new Version(1, 0), false, 3).Result.IsUpdateAvailable);
                // The check also requests the installer from the same folder, and while it is
                // missing there the newer manifest still gives no update.
                Assert.Contains("/PC1/3/update.msi", server.Requests);

                server.Bodies["/PC1/3/update.msi"] = new byte[] { 1 };
                Assert.False(updater.CheckUpdateAvailableAsync(server.BaseUri, "PC1", "update.xml", UpgradeCode, new Version(2, 0, 0, 0), false, 3).Result.IsUpdateAvailable);
                // A different product id does not match the manifest's product.
                Assert.False(updater.CheckUpdateAvailableAsync(server.BaseUri, "PC1", "update.xml", Guid.NewGuid(), new Version(1, 0), false, 3).Result.IsUpdateAvailable);
                // With the installer present and 1.0 installed, the same manifest now reports an
                // update.
                Assert.True(updater.CheckUpdateAvailableAsync(server.BaseUri, "PC1", "update.xml", UpgradeCode, new Version(1, 0), false, 3).Result.IsUpdateAvailable);
            }
        }
    }
}
