/*
 * Runs the cloud server jobs through CloudServerManager against a local moto server: adding a
 * server from a credentials CSV, exporting a playlist into its bucket, and downloading player
 * playlogs as a zip. The constructor points the static AWS endpoint settings at the moto URL with
 * path-style addressing. It then starts the manager on a data folder of its own with a random
 * product code. Dispose closes the manager, resets those settings and deletes the folder. Each
 * test first calls _add_server, which polls until the server is authorized, and then reads the
 * bucket back through a separate S3 client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.S3.Model;
using Newtonsoft.Json.Linq;
using Xunit;
using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;
using ZennoLix.Weblib.CloudServer.AWS;

namespace weblib.Tests.Cloud
{
    /// <summary>
    /// The cloud server jobs through CloudServerManager against a local moto_server (S3 + STS):
    /// server configuration, export and playlog download.
    /// </summary>
    public class CloudServerJobsTests : IClassFixture<MotoServer>, IDisposable
    {
        /// <summary>
        /// Shared across the class as an xUnit class fixture, while xUnit builds a new instance of
        /// this class, with a new folder and product code, for each test.
        /// </summary>
        private readonly MotoServer _moto;
        /// <summary>
        /// Start in the constructor and Close in Dispose must bracket each test's use of this
        /// manager.
        /// </summary>
        private readonly CloudServerManager _manager = CloudServerManager.GetInstance();
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));

        public CloudServerJobsTests(MotoServer moto)
        {
            _moto = moto;
            // The endpoint settings are static, so they are set before Start and reset in Dispose;
            // otherwise later tests would still reach the moto URL.
            AWSEndpointSettings.ServiceUrl = moto.Url;
            AWSEndpointSettings.ForcePathStyle = true;
            Directory.CreateDirectory(_dir);
            // A product code of its own gives each test a new bucket.
            _manager.Start(Path.Combine(_dir, "data"), "SignX-" + Guid.NewGuid().ToString("N").Substring(0, 8), null);
        }

        public void Dispose()
        {
            // Close runs before the folder is deleted because the manager was started on a data
            // folder inside it.
            _manager.Close();
            AWSEndpointSettings.ServiceUrl = string.Empty;
            AWSEndpointSettings.ForcePathStyle = false;
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ServerFromCredentialFileGetsItsBucketPreparedAndIsRemoved()
        {
            var server = _add_server();

            Assert.Contains(_manager.AllCloudServerProperty, p => p.Uuid == server.Uuid);
            // Every per-user key lives under home/<CredentialUserID>/ in the bucket.
            var home = "home/" + server.CredentialUserID + "/";
            using (var s3 = _moto.Client())
            {
                var keys = _keys(s3, server.BucketName);
                Assert.Contains("index.smil", keys);
                Assert.Contains("s3DefaultContent.wgt", keys);
                Assert.Contains(home + "playlists/noContent/index.smil", keys);
                Assert.Contains(home + "serverInfo.json", keys);
                // With ServiceUrl set, the root index.smil sends players to the moto URL, then the
                // bucket, then its redirection folder.
                Assert.Contains(_moto.Url + "/" + server.BucketName + "/redirection/", _text(s3, server.BucketName, "index.smil"));
                Assert.Contains("arn:aws:s3:::" + server.BucketName + "/*", s3.GetBucketPolicy(new GetBucketPolicyRequest() { BucketName = server.BucketName }).Policy);
                Assert.NotEmpty(s3.GetCORSConfiguration(new GetCORSConfigurationRequest() { BucketName = server.BucketName }).Configuration.Rules);
                Assert.Equal("index.smil", s3.GetBucketWebsite(new GetBucketWebsiteRequest() { BucketName = server.BucketName }).WebsiteConfiguration.IndexDocumentSuffix);
            }
            // The manager saves its servers to CloudServers.xml in the data folder given to Start,
            // so adding and removing a server both show up in this file.
            var saved = Path.Combine(_dir, "data", "CloudServers.xml");
            Assert.Contains(server.Uuid.ToString(), File.ReadAllText(saved));

            Assert.True(_manager.RemoveCloudServer(server.Uuid));

            Assert.DoesNotContain(_manager.AllCloudServerProperty, p => p.Uuid == server.Uuid);
            Assert.DoesNotContain(server.Uuid.ToString(), File.ReadAllText(saved));
        }

        [Fact]
        public void UploadPutsTheRenamedScriptAndTheMediaIntoTheBucket()
        {
            var server = _add_server();
            var contentId = Guid.NewGuid().ToString();
            var index = Path.Combine(_dir, "index.smil");
            var clip = Path.Combine(_dir, "clip.mp4");
            File.WriteAllText(index, "<smil><head/><body/></smil>");
            File.WriteAllBytes(clip, new byte[1234]);
            // Built as ExportToCloudJob builds it: index.smil goes up as index.smil-<ticks>.
            var script = "index.smil-" + DateTime.UtcNow.Ticks;
            // The clip later lands at <contentId>/media/clip.mp4 under the playlists folder, which
            // matches this second argument.
            var upload = new SAWebUploadFileEntity(contentId, contentId + "/media");
            upload.AddScriptFile(index, new SAWebUploadFileInfo(script));
            upload.AddMediaFile(clip, new SAWebUploadFileInfo("clip.mp4"));
            var playlist = new CloudContentInfo(server.Uuid, contentId) { ContentID = Guid.NewGuid(), Name = "Lobby" };

            // The upload finishes in the background and reports through CloudServerStatusChanged,
            // so the handler reacts only to this server's upload success or failure and ignores
            // other status changes.
            var finished = new ManualResetEventSlim();
            var result = JobStatus.unkown;
            CloudServerManager.CloudServerEventHandler onStatus = id =>
            {
                var status = _manager.GetCloudServerStatus(id);
                if (id == server.Uuid && (status.JobStatus == JobStatus.uploadSuccess || status.JobStatus == JobStatus.uploadFail))
                {
                    result = status.JobStatus;
                    finished.Set();
                }
            };
            // The handler is subscribed before Upload so a fast finish cannot be missed, and it is
            // removed in finally so it does not outlive the test.
            _manager.CloudServerStatusChanged += onStatus;
            try
            {
                Assert.True(_manager.Upload(server.Uuid, contentId, upload, playlist));
                // Upload returning true is checked separately from the job's outcome, which
                // arrives through the event within 60 s.
                Assert.True(finished.Wait(TimeSpan.FromSeconds(60)), "The upload did not finish.");
            }
            finally
            {
                _manager.CloudServerStatusChanged -= onStatus;
            }

            Assert.Equal(JobStatus.uploadSuccess, result);
            var content = "home/" + server.CredentialUserID + "/playlists/" + contentId + "/";
            using (var s3 = _moto.Client())
            {
                var keys = _keys(s3, server.BucketName);
                Assert.Contains(content + script, keys);
                Assert.Contains(content + "media/clip.mp4", keys);
                // content.json records the uploaded script name, the playlist's id and its name.
                var record = JObject.Parse(_text(s3, server.BucketName, content + "content.json"));
                Assert.Equal(script, (string)record["script"]);
                Assert.Equal(playlist.ContentID, (Guid)record["id"]);
                Assert.Equal("Lobby", (string)record["name"]);
                // Players are assigned only afterwards, by PlayerManager under its licence check.
                Assert.DoesNotContain(keys, k => k.StartsWith("redirection/") || k.Contains("/players/") || k.Contains("/tagging/"));
            }
            // Reading the bucket back gives that playlist, and no playlist without an id.
            Assert.Equal(new[] { playlist.ContentID }, _manager.GetCloudServerInfo(server.Uuid).Server.GetContents().Select(c => c.ContentID));
            // The export's 4 GiB check reads media sizes through the server's media path.
            Dictionary<string, string> metadata;
            // Appending contentId and /media/clip.mp4 to the server's media path gives the
            // object's URL, and its metadata reports the 1234-byte size as the string "1234".
            Assert.True(_manager.GetFileMetaData(new Uri(_manager.GetCloudServerMediaFilesPath(server.Uuid) + contentId + "/media/clip.mp4"), out metadata));
            Assert.Equal("1234", metadata["fileSize"]);
        }

        [Fact]
        public async Task PlaylogOfThePlayersIsDownloadedAsZip()
        {
            var server = _add_server();
            var player = Guid.NewGuid().ToString();
            using (var s3 = _moto.Client())
            {
                // Where a player writes its playlog.
                s3.PutObject(new PutObjectRequest()
                {
                    BucketName = server.BucketName,
                    Key = "home/" + server.CredentialUserID + "/players/" + player + "/playlog/play.log",
                    ContentBody = "clip.mp4 played",
                });
            }
            var zip = Path.Combine(_dir, "playlog.zip");

            // The range from yesterday to today includes the playlog written just before.
            await _manager.DownloadPlaylog(server.Uuid, DateTime.Today.AddDays(-1), DateTime.Today, zip, null, CancellationToken.None);

            var unpacked = Path.Combine(_dir, "playlog");
            ZipFile.ExtractToDirectory(zip, unpacked);
            Assert.Single(Directory.GetFiles(unpacked, "*", SearchOption.AllDirectories));
            // Inside the zip each player's files sit in a folder named by the player id, without
            // the home and playlog parts of the key.
            Assert.Equal("clip.mp4 played", File.ReadAllText(Path.Combine(unpacked, player, "play.log")));
        }

        /// <summary>
        /// Adds a server from an IAM credentials CSV (header row + value row) as the server
        /// dialog does, and waits until its check has authorized it.
        /// </summary>
        private AWSS3ServerConfig _add_server()
        {
            // The file is rewritten at the same path in the test folder on each call, with a
            // header row first and then the value row.
            var csv = Path.Combine(_dir, "credentials.csv");
            File.WriteAllLines(csv, new[]
            {
                "User name,Password,Access key ID,Secret access key,Console login link",
                "signer,pw,AKIASIGNER,signer-secret,http://127.0.0.1/console",
            });
            var config = new AWSS3ServerConfig() { Name = "moto", CredentialFilepath = csv };

            // A true result does not mean the server is authorized, which is why the loop below
            // polls.
            Assert.True(_manager.AddCloudServer(config));

            var deadline = DateTime.UtcNow.AddSeconds(60);
            CloudServerStatus status;
            // Polls every 100 ms and fails with the last authority status and error message once
            // 60 s have passed.
            while ((status = _manager.GetCloudServerStatus(config.Uuid)).AuthorityStatus != AuthorityStatus.Authorized)
            {
                Assert.True(DateTime.UtcNow < deadline, "Not authorized: " + status.AuthorityStatus + " " + status.ErrorMessage);
                Thread.Sleep(100);
            }
            // Returns the stored property, which the tests use for its Uuid, bucket name and
            // credential user id.
            return (AWSS3ServerConfig)_manager.GetCloudServerProperty(config.Uuid);
        }

        private static string[] _keys(Amazon.S3.AmazonS3Client s3, string bucket)
        {
            // A single ListObjectsV2 call returns at most 1000 keys, which is enough for the few
            // objects these tests create.
            return s3.ListObjectsV2(new ListObjectsV2Request() { BucketName = bucket }).S3Objects.Select(o => o.Key).ToArray();
        }

        private static string _text(Amazon.S3.AmazonS3Client s3, string bucket, string key)
        {
            // Disposing both the response and the reader releases the response stream.
            using (var response = s3.GetObject(new GetObjectRequest() { BucketName = bucket, Key = key }))
            using (var reader = new StreamReader(response.ResponseStream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
