/*
 * Checks how ServerHelper fills its templates for an S3 server config: the default files and their
 * ACLs, the check-frequency guard, the player redirection and player SMIL, and the bucket policy
 * and CORS rules. Dispose resets the static ServiceUrl to empty after each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Amazon.S3;
using Newtonsoft.Json.Linq;
using Xunit;
using ZennoLix.Weblib.CloudServer.AWS;

namespace weblib.Tests
{
    public class ServerHelperTemplateTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the test that sets PlayerCheckFrequency to
        /// 0 does not affect the others.
        /// </summary>
        private readonly AWSS3ServerConfig _config = new AWSS3ServerConfig()
        {
            BucketName = "signs-user1",
            BucketRegionSystemName = "eu-west-2",
            CredentialUserID = "AIDUSER1",
            PlayerCheckFrequency = 5,
        };

        public void Dispose()
        {
            AWSEndpointSettings.ServiceUrl = string.Empty;
        }

        [Fact]
        public void DefaultFilesAreFilledAndPlacedInTheBucket()
        {
            List<Tuple<string, FileInfo, S3CannedACL>> files;

            Assert.True(ServerHelper.GetDefaultFiles(_config, out files));

            Assert.Equal(new[] { "index.smil", "home/AIDUSER1/playlists/noContent/index.smil", "s3DefaultContent.wgt" }, files.Select(f => f.Item1));
            // Only the playlists file stays private, while the root index.smil and the default
            // widget are public-read.
            Assert.Equal(new[] { S3CannedACL.PublicRead, S3CannedACL.Private, S3CannedACL.PublicRead }, files.Select(f => f.Item3));
            var index = File.ReadAllText(files[0].Item2.FullName);
            // PlayerCheckFrequency 5 comes out as 300, that is 5 × 60 seconds.
            Assert.Contains("content=\"300\"", index);
            Assert.Contains("concat('http://signs-user1.s3-website.eu-west-2.amazonaws.com/redirection/', smil-playerId(), '/index.smil')", index);
            Assert.Contains("dur=\"30s\"", index);
            // Neither filled file may still contain an @ outside the smil-playerId() call.
            Assert.DoesNotContain("@", index.Replace("smil-playerId()", ""));
            Assert.DoesNotContain("@", File.ReadAllText(files[1].Item2.FullName));
        }

        [Fact]
        public void DefaultFilesNeedAPositiveCheckFrequency()
        {
            _config.PlayerCheckFrequency = 0;
            List<Tuple<string, FileInfo, S3CannedACL>> files;

            Assert.Throws<ArgumentException>(() => ServerHelper.GetDefaultFiles(_config, out files));
        }

        [Fact]
        public void PlayerScriptsPointAtThePlanAndThePlayersFolder()
        {
            var id = Guid.NewGuid();
            Tuple<string, FileInfo, S3CannedACL> redirection;

            Assert.True(ServerHelper.GetPlayerRedirectionFile(_config, id, out redirection));
            var player = ServerHelper.CreateEmptyPlayerSmil(_config, "PL01", "index.smil-42").OuterXml;

            Assert.Equal("redirection/" + id + "/index.smil", redirection.Item1);
            // The redirection script sends each player to its own player.smil in the credential
            // user's players folder.
            Assert.Contains("home/AIDUSER1/players/', smil-playerId(), '/player.smil')", File.ReadAllText(redirection.Item2.FullName));
            // The playlist script's website URL and the S3 base of the user's home folder are both
            // built from the bucket name and region.
            Assert.Contains("http://signs-user1.s3-website.eu-west-2.amazonaws.com/home/AIDUSER1/playlists/PL01/index.smil-42", player);
            Assert.Contains("https://s3.eu-west-2.amazonaws.com/signs-user1/home/AIDUSER1", player);
            Assert.DoesNotContain("@", player);
        }

        [Fact]
        public void BucketPolicyAndCorsRulesAreFilled()
        {
            var policy = JObject.Parse(ServerHelper.BucketPolicy(_config, "SIGNX"));
            var rules = ServerHelper.BucketCORSRules(_config);

            Assert.Contains("arn:aws:s3:::signs-user1/*", policy.ToString());
            Assert.DoesNotContain("@", policy.ToString());
            Assert.Contains("GET", rules.Single().AllowedMethods);
        }
    }
}
