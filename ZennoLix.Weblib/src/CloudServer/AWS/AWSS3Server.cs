/*
 * Runs one cloud server on an S3 bucket. Validate reads the credential, resolves the IAM user ID,
 * keeps or derives the bucket name, builds the client, and prepares the bucket with default files
 * and server info. The content, player and playlog operations then read and write objects under
 * keys built by the _root_key family of helpers. Every instance method that talks to S3 needs
 * Validate to have set _client first. Player state is read back from the tags SetContentToPlayer
 * writes and from heartbeat, prefetch and info objects this class never writes. Static helpers
 * find a stored configuration from a credential alone and derive a default bucket name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Amazon;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Newtonsoft.Json;
using SignApp.Web.Logger;

namespace ZennoLix.Weblib.CloudServer.AWS
{
    /// <summary>
    /// A cloud server kept in one S3 bucket. Everything of one IAM user lives below
    /// home/&lt;user id&gt;/ (see ServerHelper for the layout); players fetch through the bucket's
    /// website and write their heartbeat, prefetch and info objects through the S3 API.
    /// </summary>
    public class AWSS3Server : CloudServerBase
    {
        static readonly string s_ContentJsonFilename = ServerHelper.ContentJsonFilename;
        static readonly string s_PlaylogDirName = "playlog";

        /// <summary>
        /// Guards changes to _config and the replacement or disposal of _client.
        /// </summary>
        private readonly object _lock = new object();
        private AWSS3ServerConfig _config;
        private AmazonS3Client _client;

        public AWSS3Server(AWSS3ServerConfig config)
        {
            if (config == null) { throw new ArgumentNullException("config"); }
            // The caller's object is cloned so later changes on either side do not reach the
            // other; CurrentConfiguration hands out clones for the same reason.
            _config = config.Clone() as AWSS3ServerConfig;
        }

        public override ICloudServerProperty CurrentConfiguration
        {
            get { lock (_lock) { return _config.Clone() as AWSS3ServerConfig; } }
        }

        #region Validation

        internal override AuthorityStatus Validate(out string errorMessage)
        {
            errorMessage = null;
            try
            {
                // Each check that fails before any network request returns Forbidden, so a missing
                // or unreadable file is reported the same way as a refused credential.
                if (string.IsNullOrEmpty(_config.CredentialFilepath) || !File.Exists(_config.CredentialFilepath))
                {
                    errorMessage = "No credential file.";
                    return AuthorityStatus.Forbidden;
                }
                var credential = AWSCredentialsFactory.GenerateCredential(_config.CredentialFilepath);
                if (credential == null || string.IsNullOrEmpty(credential.AccessKeyID) || string.IsNullOrEmpty(credential.SecretAccessKey))
                {
                    errorMessage = "The credential file could not be read.";
                    return AuthorityStatus.Forbidden;
                }
                // An empty user ID means the credential could not be mapped to an IAM user. That
                // ID is also the root of every object key built below, so nothing can go on
                // without it.
                var userId = AWSCredentialsFactory.GetCredentialUserID(credential);
                if (string.IsNullOrEmpty(userId))
                {
                    errorMessage = "The credential was refused.";
                    return AuthorityStatus.Forbidden;
                }

                lock (_lock)
                {
                    _config.CredentialUserID = userId;
                    if (string.IsNullOrEmpty(_config.BucketName))
                    {
                        // A bucket name set earlier is kept; only an empty one is derived from the
                        // product code and user ID, so the same inputs always give the same name.
                        _config.BucketName = DefaultBucketName(CloudServerManager.GetInstance().ProductCode, userId);
                    }
                    // A repeated Validate disposes the old client and builds a new one from the
                    // current credential and region.
                    if (_client != null) { _client.Dispose(); }
                    _client = CreateClient(credential, _config.BucketRegion);
                }

                // Order matters here: the bucket must exist before the default files and the
                // server info object are written into it, and all three steps use the client just
                // built.
                _prepare_bucket();
                _upload_default_files();
                _put_server_info();
                return AuthorityStatus.Authorized;
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.Forbidden || ex.StatusCode == HttpStatusCode.Unauthorized)
            {
                errorMessage = ex.Message;
                return AuthorityStatus.Forbidden;
            }
            catch (Exception ex)
            {
                // Not a refusal: the server could not be reached or answered oddly.
                SignStaticLogger.LogError("Validate S3 server " + _config.Uuid + " exception: " + ex.ToString());
                errorMessage = ex.Message;
                return AuthorityStatus.Unknown;
            }
        }

        internal override bool UpdateConfiguration(ICloudServerProperty property)
        {
            var config = property as AWSS3ServerConfig;
            // Only a configuration of this same server, matched by Uuid, is accepted. Bucket,
            // region and credential are never taken from it; only the four fields below are
            // copied.
            if (config == null || config.Uuid != _config.Uuid) { return false; }
            lock (_lock)
            {
                _config.Name = config.Name;
                _config.PlayerCheckFrequency = config.PlayerCheckFrequency;
                _config.EnablePlaylog = config.EnablePlaylog;
                _config.BindingAccount = config.BindingAccount;
            }
            try
            {
                // The refresh interval lives in the default scripts, so they are written again.
                _upload_default_files();
                _put_server_info();
                return true;
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogError("Update S3 server configuration exception: " + ex.ToString());
                return false;
            }
        }

        private void _prepare_bucket()
        {
            try
            {
                // A one-key listing serves as a probe. Success means the bucket exists, so nothing
                // is changed. A 404 falls through to creation, and any other error, such as 403,
                // propagates to Validate.
                _client.ListObjectsV2(new ListObjectsV2Request() { BucketName = _config.BucketName, MaxKeys = 1 });
                return;
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
            }

            SignStaticLogger.LogInfo("Create bucket " + _config.BucketName);
            // The bucket is created in the configured region rather than the client's. Policy,
            // CORS and website settings are only applied here, so a bucket that already exists
            // keeps whatever settings it has.
            _client.PutBucket(new PutBucketRequest()
            {
                BucketName = _config.BucketName,
                BucketRegionName = _config.BucketRegionSystemName,
                UseClientRegion = false,
            });
            _client.PutBucketPolicy(new PutBucketPolicyRequest()
            {
                BucketName = _config.BucketName,
                Policy = ServerHelper.BucketPolicy(_config, CloudServerManager.GetInstance().ProductCode),
            });
            _client.PutCORSConfiguration(new PutCORSConfigurationRequest()
            {
                BucketName = _config.BucketName,
                Configuration = new CORSConfiguration() { Rules = ServerHelper.BucketCORSRules(_config) },
            });
            _client.PutBucketWebsite(new PutBucketWebsiteRequest()
            {
                BucketName = _config.BucketName,
                WebsiteConfiguration = new WebsiteConfiguration() { IndexDocumentSuffix = ServerHelper.IndexDocumentFilename },
            });
        }

        private void _upload_default_files()
        {
            List<Tuple<string, FileInfo, S3CannedACL>> files;
            // Failing to build the default files raises an exception, which Validate turns into
            // Unknown and UpdateConfiguration into false.
            if (!ServerHelper.GetDefaultFiles(_config, out files))
            {
                throw new InvalidOperationException("The default files could not be made.");
            }
            foreach (var file in files)
            {
                _put_file(file.Item1, file.Item2.FullName, file.Item3);
            }
            // The widget file is optional: it is uploaded public-read at the user's root only when
            // it exists locally.
            var widget = ServerHelper.GetWidgetFilePath();
            if (File.Exists(widget))
            {
                _put_file(_root_key(Path.GetFileName(widget)), widget, S3CannedACL.PublicRead);
            }
        }

        private void _put_server_info()
        {
            // The anonymous object's property names equal the config member names, so
            // FindServerConfig can deserialize this object straight into AWSS3ServerConfig. It
            // then overwrites the bucket name and user ID with the values from where the object
            // was found.
            var info = JsonConvert.SerializeObject(new
            {
                _config.Uuid,
                _config.Name,
                _config.BucketName,
                _config.BucketRegionSystemName,
                _config.PlayerCheckFrequency,
                _config.EnablePlaylog,
                _config.BindingAccount,
            });
            _client.PutObject(new PutObjectRequest()
            {
                BucketName = _config.BucketName,
                Key = _root_key(ServerHelper.ServerInfoFilesname),
                ContentBody = info,
                ContentType = "application/json",
            });
        }

        #endregion

        #region Content

        internal override bool Upload(UploadToCloudServerParams parameters)
        {
            if (parameters == null || parameters.UploadContents == null) { return false; }
            try
            {
                var entity = parameters.UploadContents;
                // Log uploads go to a private folder per machine under the log directory, keyed by
                // each file's target name. Each AllFiles key is the local path that is sent.
                if (parameters is S3UploadLogParams)
                {
                    foreach (var file in entity.AllFiles)
                    {
                        _put_file(_root_key(ServerHelper.LogDirName, Environment.MachineName, file.Value.TargetName), file.Key, S3CannedACL.Private);
                    }
                    return true;
                }

                var contentParams = parameters as S3UploadContentParams;
                // Content uploads need a content ID, because it names the folder that holds the
                // content info object.
                if (contentParams == null || string.IsNullOrEmpty(contentParams.ContentID)) { return false; }

                foreach (var file in entity.ScriptFiles)
                {
                    // Scripts and media are public-read so the bucket website can serve them to
                    // players.
                    _put_file(_content_key(entity.RootFolderPath, file.Value.TargetName), file.Key, S3CannedACL.PublicRead);
                }
                foreach (var file in entity.MediaFiles)
                {
                    _put_file(_content_key(entity.MediaFolderPath, file.Value.TargetName), file.Key, S3CannedACL.PublicRead);
                }

                var raw = parameters as S3UploadRawContentParams;
                // Info comes from the raw parameters if they carry it, else from the content info
                // already in the bucket, else from a fresh object. The ID, the modify time and a
                // new UpdateKey GUID are set on every upload, even when no file changed.
                var info = (raw != null && raw.Info != null) ? raw.Info : (_read_content_info(contentParams.ContentID) ?? new CloudContentInfo());
                info.ContentZennoLixId = contentParams.ContentID;
                info.ModifyTimeUtc = DateTime.UtcNow;
                info.UpdateKey = Guid.NewGuid();
                // Picks one script among the uploaded names that start with the content SMIL name,
                // in ordinal descending order. With suffixes _1 and _2 the _2 name wins, but _9
                // beats _10 because '9' sorts after '1'. With no match info.Script keeps its old
                // value.
                var script = entity.ScriptFiles.Values
                    .Select(v => v.TargetName)
                    .Where(n => n.StartsWith(ServerHelper.ContentSmilFilename, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(n => n, StringComparer.Ordinal)
                    .FirstOrDefault();
                if (script != null)
                {
                    info.Script = script;
                }
                // On pairs, FirstOrDefault returns a default pair whose Value is null when no
                // thumbnail was uploaded, so the check below tests Value.
                var thumbnail = entity.AllFiles.FirstOrDefault(kvp => string.Equals(kvp.Value.TargetName, ServerHelper.ThumbnailFilename, StringComparison.OrdinalIgnoreCase));
                if (thumbnail.Value != null)
                {
                    // The thumbnail's folder follows its group: the root folder when its local
                    // path is among the script files, the media folder otherwise.
                    var folder = entity.ScriptFiles.ContainsKey(thumbnail.Key) ? entity.RootFolderPath : entity.MediaFolderPath;
                    info.ThumbnailUrl = _website_url(_content_key(folder, thumbnail.Value.TargetName));
                }
                // The content info object is written last. If any file upload before it throws,
                // the old info object stays in place.
                _client.PutObject(new PutObjectRequest()
                {
                    BucketName = _config.BucketName,
                    Key = _content_key(contentParams.ContentID, s_ContentJsonFilename),
                    ContentBody = JsonConvert.SerializeObject(info),
                    ContentType = "application/json",
                });
                return true;
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogError("Upload to S3 server " + _config.Uuid + " exception: " + ex.ToString());
                return false;
            }
        }

        public override bool Remove(RemoveFromCloudServiceParams parameters)
        {
            var p = parameters as S3RemoveParams;
            if (p == null) { return false; }
            try
            {
                if (!string.IsNullOrEmpty(p.ContentID))
                {
                    // The trailing slash keeps the prefix from matching sibling IDs, so removing
                    // content ab leaves objects under abc/ alone.
                    _delete_prefix(_content_key(p.ContentID) + "/");
                }
                foreach (var playerId in p.PlayerIDs)
                {
                    // Each player loses its folder, plus the tagging and redirection objects,
                    // which are kept under separate keys.
                    _delete_prefix(_player_key(playerId) + "/");
                    _delete_keys(new[]
                    {
                        ServerHelper.GetPlayerTaggingPath(playerId, _config.CredentialUserID),
                        _redirection_key(playerId),
                    });
                }
                return true;
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogError("Remove from S3 server " + _config.Uuid + " exception: " + ex.ToString());
                return false;
            }
        }

        public override string GetContentLatestScript(string contentId)
        {
            if (string.IsNullOrEmpty(contentId)) { return string.Empty; }
            var prefix = _content_key(contentId) + "/";
            // Only direct children of the content folder whose names start with the content SMIL
            // name count. The newest upload wins, and equal times fall back to ordinal name order.
            // The result is contentId/name, such as c1/<name>, or empty when no script exists.
            var latest = _list(prefix)
                .Select(o => new { Object = o, Name = o.Key.Substring(prefix.Length) })
                .Where(x => x.Name.IndexOf('/') < 0 && x.Name.StartsWith(ServerHelper.ContentSmilFilename, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(x => x.Object.LastModified)
                .ThenByDescending(x => x.Name, StringComparer.Ordinal)
                .FirstOrDefault();
            return latest == null ? string.Empty : contentId + "/" + latest.Name;
        }

        internal override IEnumerable<CloudContentInfo> GetContents()
        {
            var prefix = _content_key(string.Empty);
            // With Delimiter set to /, the listing returns each content folder once as a common
            // prefix instead of every object inside it.
            var response = _client.ListObjectsV2(new ListObjectsV2Request()
            {
                BucketName = _config.BucketName,
                Prefix = prefix,
                Delimiter = "/",
            });
            var result = new List<CloudContentInfo>();
            foreach (var folder in response.CommonPrefixes)
            {
                var contentId = folder.Substring(prefix.Length).TrimEnd('/');
                // The placeholder folder used for players without content is not a content item.
                if (contentId == ServerHelper.NoContentDirName) { continue; }
                // Folders without a readable content info object are left out of the result.
                var info = _read_content_info(contentId);
                if (info != null)
                {
                    result.Add(info);
                }
            }
            return result;
        }

        internal override bool DownloadFile(string contentId, string fileName, string targetFile, CancellationToken cancelToken, out string errorMessage)
        {
            errorMessage = null;
            try
            {
                _download(_content_key(contentId, fileName), targetFile, cancelToken);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }
        }

        internal override bool DownloadContent(string contentId, string targetDir, CancellationToken cancelToken)
        {
            try
            {
                var prefix = _content_key(contentId) + "/";
                foreach (var obj in _list(prefix))
                {
                    cancelToken.ThrowIfCancellationRequested();
                    var relative = obj.Key.Substring(prefix.Length);
                    // Key segments are split on / and rejoined with the local separator, so a key
                    // ending in contentId/sub/a.mp4 lands at targetDir, contentId, sub, a.mp4.
                    var target = Path.Combine(new[] { targetDir, contentId }.Concat(relative.Split('/')).ToArray());
                    // Files the target already holds with the same bytes are kept.
                    if (File.Exists(target) && string.Equals(ServerHelper.GetMD5(target), obj.ETag, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    _download(obj.Key, target, cancelToken);
                }
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogError("Download content " + contentId + " exception: " + ex.ToString());
                return false;
            }
        }

        internal override bool GetFileMetaData(Uri url, out Dictionary<string, string> metadata)
        {
            metadata = null;
            var key = _key_of_url(url);
            // An address outside this bucket has no key and gives false without sending a request.
            if (key == null) { return false; }
            try
            {
                var response = _client.GetObjectMetadata(new GetObjectMetadataRequest() { BucketName = _config.BucketName, Key = key });
                // ETag is returned without its quotes under md5, and the time is returned as
                // round-trip ISO 8601 UTC text.
                metadata = new Dictionary<string, string>()
                {
                    { "fileSize", response.ContentLength.ToString() },
                    { "md5", response.ETag != null ? response.ETag.Trim('"') : string.Empty },
                    { "lastModified", response.LastModified.ToUniversalTime().ToString("o") },
                };
                return true;
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogError("Get metadata of " + url + " exception: " + ex.Message);
                return false;
            }
        }

        internal override string MediaFilesPath
        {
            get { return ServerHelper.WebsiteBaseUri(_config) + "/" + ServerHelper.ContentDirName + "/"; }
        }

        #endregion

        #region Players

        public override string SetContentToPlayer(string contentId, Guid playerId)
        {
            if (playerId == Guid.Empty) { return string.Empty; }
            try
            {
                string planId, planFilename;
                // With no content ID, the player is assigned the placeholder folder with the
                // default SMIL name.
                if (string.IsNullOrEmpty(contentId))
                {
                    planId = ServerHelper.NoContentDirName;
                    planFilename = ServerHelper.ContentSmilFilename;
                }
                else
                {
                    var latest = GetContentLatestScript(contentId);
                    // A content without any script cannot be assigned, so nothing is written and
                    // the empty result signals failure.
                    if (string.IsNullOrEmpty(latest)) { return string.Empty; }
                    planId = contentId;
                    // Strips the contentId/ prefix that GetContentLatestScript added, so c1/s.smil
                    // gives s.smil.
                    planFilename = latest.Substring(contentId.Length + 1);
                }

                // The player SMIL points at the chosen plan and file. It is public-read so the
                // player can fetch it through the website.
                var playerSmil = ServerHelper.CreateEmptyPlayerSmil(_config, planId, planFilename);
                _client.PutObject(new PutObjectRequest()
                {
                    BucketName = _config.BucketName,
                    Key = _player_key(playerId, ServerHelper.PlayerSmilFilename),
                    ContentBody = playerSmil.OuterXml,
                    ContentType = "application/smil+xml",
                    CannedACL = S3CannedACL.PublicRead,
                });

                Tuple<string, FileInfo, S3CannedACL> redirection;
                if (!ServerHelper.GetPlayerRedirectionFile(_config, playerId, out redirection)) { return string.Empty; }
                _put_file(redirection.Item1, redirection.Item2.FullName, redirection.Item3);

                // The tagging object carries the assignment as tags: plan/file, and the change
                // time as server-time ticks. GetPlayerInfo reads both back.
                _client.PutObject(new PutObjectRequest()
                {
                    BucketName = _config.BucketName,
                    Key = ServerHelper.GetPlayerTaggingPath(playerId, _config.CredentialUserID),
                    ContentBody = string.Empty,
                    TagSet = new List<Tag>()
                    {
                        new Tag() { Key = ServerHelper.PlayerTag_ContentKey, Value = planId + "/" + planFilename },
                        new Tag() { Key = ServerHelper.PlayerTag_ContentChangedTime, Value = _server_now().Ticks.ToString() },
                    },
                });

                // On success the website's index address is returned.
                return ServerHelper.WebsiteHost(_config) + "/" + ServerHelper.IndexDocumentFilename;
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogError("Set content " + contentId + " to player " + playerId + " exception: " + ex.ToString());
                return string.Empty;
            }
        }

        public override IEnumerable<CloudPlayerInfo> GetPlayerInfo()
        {
            // Server time is read once, so every player in the result shares the same reference
            // time.
            var serverTime = _server_now();
            var prefix = _root_key(ServerHelper.PlayerDirName) + "/";
            var objects = _list(prefix).ToList();
            var result = new List<CloudPlayerInfo>();
            // Objects are grouped by the first key segment after the player folder. A group whose
            // name is not a GUID, such as a stray file at that level, is skipped.
            foreach (var group in objects.GroupBy(o => o.Key.Substring(prefix.Length).Split('/')[0]))
            {
                Guid playerId;
                if (!Guid.TryParse(group.Key, out playerId)) { continue; }
                var info = new CloudPlayerInfo()
                {
                    PlayerID = playerId,
                    ServerID = _config.Uuid,
                    ServerTime = serverTime,
                    AssignedContentID = string.Empty,
                    ContentAssigned = string.Empty,
                    ContentCurrent = string.Empty,
                };

                // A missing tagging object gives empty tags and leaves the assigned fields empty.
                // The placeholder plan maps to an empty AssignedContentID, while ContentAssigned
                // keeps the full plan/file text.
                var assigned = _tags(ServerHelper.GetPlayerTaggingPath(playerId, _config.CredentialUserID));
                string value;
                if (assigned.TryGetValue(ServerHelper.PlayerTag_ContentKey, out value))
                {
                    info.ContentAssigned = value;
                    var planId = value.Split('/')[0];
                    info.AssignedContentID = planId == ServerHelper.NoContentDirName ? string.Empty : planId;
                }
                long ticks;
                if (assigned.TryGetValue(ServerHelper.PlayerTag_ContentChangedTime, out value) && long.TryParse(value, out ticks))
                {
                    // The ticks were written from server UTC time in SetContentToPlayer, so they
                    // are read back as UTC.
                    info.ContentAssignedTime = new DateTime(ticks, DateTimeKind.Utc);
                }

                // The heartbeat time is the object's LastModified, not its content.
                var heartbeat = group.FirstOrDefault(o => o.Key == _player_key(playerId, ServerHelper.PlayerHeartbeatFilename));
                if (heartbeat != null)
                {
                    info.Heartbeat = heartbeat.LastModified.ToUniversalTime();
                }

                // Prefetch tags are fetched only when the object appears in the listing, which
                // saves one request per player. Both tags must be present to fill ContentCurrent.
                if (group.Any(o => o.Key == _player_key(playerId, ServerHelper.PlayerPrefetchFilename)))
                {
                    var prefetch = _tags(_player_key(playerId, ServerHelper.PlayerPrefetchFilename));
                    string planId, planFilename;
                    if (prefetch.TryGetValue(ServerHelper.PlayerPrefetchTagKeyContentId, out planId) &&
                        prefetch.TryGetValue(ServerHelper.PlayerPrefetchTagKeyContentFilename, out planFilename))
                    {
                        info.ContentCurrent = planId + "/" + planFilename;
                    }
                }

                var playerInfo = group.FirstOrDefault(o => o.Key == _player_key(playerId, ServerHelper.PlayerInfoFilename));
                if (playerInfo != null)
                {
                    var tags = _tags(playerInfo.Key);
                    tags.TryGetValue(ServerHelper.PlayerInfoTagKeyPlayerName, out value); info.Name = value;
                    tags.TryGetValue(ServerHelper.PlayerInfoTagKeyModelName, out value); info.ModelName = value;
                    tags.TryGetValue(ServerHelper.PlayerInfoTagKeyModelDescription, out value); info.ModelDescription = value;
                    long ms;
                    // The info timestamp tag holds Unix milliseconds, so 1000 means one second
                    // after the epoch. Without a valid tag, the object's LastModified is used
                    // instead.
                    info.BaseInfoUpdateTime = tags.TryGetValue(ServerHelper.PlayerInfoTagKeyTimestamp, out value) && long.TryParse(value, out ms)
                        ? DateTimeOffset.FromUnixTimeMilliseconds(ms).UtcDateTime
                        : playerInfo.LastModified.ToUniversalTime();
                }
                result.Add(info);
            }
            return result;
        }

        internal override void DownloadPlaylog(DateTime start, DateTime end, string zipFile, IProgress<string> progress, CancellationToken cancelToken)
        {
            var prefix = _root_key(ServerHelper.PlayerDirName) + "/";
            // The range covers whole local days. A start at 15:00 on one day and an end at 09:00
            // two days later keep logs modified from midnight of the first day up to, but not
            // including, midnight after the third.
            var from = start.Date;
            var to = end.Date.AddDays(1);
            var logs = _list(prefix)
                .Where(o => o.Key.Contains("/" + s_PlaylogDirName + "/"))
                .Where(o => { var t = o.LastModified.ToLocalTime(); return t >= from && t < to; })
                .ToList();
            var tempDir = Path.Combine(Path.GetTempPath(), "playlog-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempDir);
            try
            {
                int count = 0;
                foreach (var log in logs)
                {
                    cancelToken.ThrowIfCancellationRequested();
                    var relative = log.Key.Substring(prefix.Length).Replace("/" + s_PlaylogDirName + "/", "/");
                    _download(log.Key, Path.Combine(new[] { tempDir }.Concat(relative.Split('/')).ToArray()), cancelToken);
                    ++count;
                    if (progress != null) { progress.Report(string.Format("{0} / {1}", count, logs.Count)); }
                }
                // CreateFromDirectory throws when zipFile already exists. Errors and cancellation
                // propagate to the caller, and the temporary folder is removed either way.
                ZipFile.CreateFromDirectory(tempDir, zipFile);
            }
            finally
            {
                try { Directory.Delete(tempDir, true); } catch { }
            }
        }

        #endregion

        #region Account lookup

        /// <summary>
        /// Looks through the buckets the credential can list for this user's serverInfo.json and
        /// returns the configuration stored there.
        /// </summary>
        internal static bool FindServerConfig(IAWSCredential credential, out AWSS3ServerConfig config)
        {
            config = null;
            var userId = AWSCredentialsFactory.GetCredentialUserID(credential);
            if (string.IsNullOrEmpty(userId)) { return false; }
            var key = string.Join("/", ServerHelper.ObjectKeyRoot(userId), ServerHelper.ServerInfoFilesname);
            // A us-east-1 client lists the buckets; each bucket is then read through a client for
            // its own region.
            using (var client = CreateClient(credential, RegionEndpoint.USEast1))
            {
                foreach (var bucket in client.ListBuckets(new ListBucketsRequest()).Buckets)
                {
                    try
                    {
                        var location = client.GetBucketLocation(new GetBucketLocationRequest() { BucketName = bucket.BucketName }).Location;
                        // S3 reports an empty location for us-east-1, which is mapped back to that
                        // region here.
                        var region = string.IsNullOrEmpty(location.Value) ? RegionEndpoint.USEast1 : RegionEndpoint.GetBySystemName(location.Value);
                        using (var regional = CreateClient(credential, region))
                        using (var response = regional.GetObject(new GetObjectRequest() { BucketName = bucket.BucketName, Key = key }))
                        using (var reader = new StreamReader(response.ResponseStream))
                        {
                            var found = JsonConvert.DeserializeObject<AWSS3ServerConfig>(reader.ReadToEnd());
                            // A continue inside the using blocks still disposes the client, the
                            // response and the reader.
                            if (found == null) { continue; }
                            found.BucketName = bucket.BucketName;
                            found.CredentialUserID = userId;
                            config = found;
                            return true;
                        }
                    }
                    catch (AmazonS3Exception)
                    {
                        // Not this user's bucket.
                    }
                }
            }
            return false;
        }

        internal static AmazonS3Client CreateClient(IAWSCredential credential, RegionEndpoint region)
        {
            return new AmazonS3Client(new BasicAWSCredentials(credential.AccessKeyID, credential.SecretAccessKey), AWSEndpointSettings.CreateS3Config(region));
        }

        /// <summary>
        /// Bucket names are global, lower case, 3 to 63 letters, digits and dashes; the product
        /// code and the IAM user ID make one that is the user's own.
        /// </summary>
        internal static string DefaultBucketName(string productCode, string userId)
        {
            // A product code Sign and an ID AB_c1 give sign-ab-c1: each disallowed character
            // becomes a dash, and leading and trailing dashes are trimmed.
            var name = Regex.Replace((productCode + "-" + userId).ToLowerInvariant(), "[^a-z0-9-]", "-").Trim('-');
            if (name.Length < 3) { name = "signage-" + name; }
            // A name cut to 63 characters is trimmed again, so it never ends with a dash.
            return name.Length > 63 ? name.Substring(0, 63).TrimEnd('-') : name;
        }

        #endregion

        #region S3 helpers

        private string _root_key(params string[] parts)
        {
            // Joins the parts under the user's root with /, so parts a and b give root/a/b. With
            // no parts the result is the root itself.
            return string.Join("/", new[] { ServerHelper.ObjectKeyRoot(_config.CredentialUserID) }.Concat(parts));
        }

        private string _content_key(params string[] parts)
        {
            // _content_key(string.Empty) ends in a slash, which GetContents relies on for its
            // listing prefix.
            return _root_key(new[] { ServerHelper.ContentDirName }.Concat(parts).ToArray());
        }

        private string _player_key(Guid playerId, params string[] parts)
        {
            // The lower-case GUID text must match object keys exactly, because GetPlayerInfo
            // compares listed keys with these strings.
            return _root_key(new[] { ServerHelper.PlayerDirName, playerId.ToString().ToLower() }.Concat(parts).ToArray());
        }

        private static string _redirection_key(Guid playerId)
        {
            // Unlike the other keys, this one is not placed under the user's root.
            return string.Join("/", "redirection", playerId.ToString(), ServerHelper.IndexDocumentFilename);
        }

        private string _website_url(string key)
        {
            return ServerHelper.WebsiteHost(_config) + "/" + key;
        }

        /// <summary>
        /// Key of an address on this bucket's website or API endpoint; null for any other address.
        /// </summary>
        private string _key_of_url(Uri url)
        {
            if (url == null) { return null; }
            // Unescaping first lets an address containing %20 match a key with a space. Matching
            // ignores case, so <website host>/root/a.mp4 gives root/a.mp4.
            var text = Uri.UnescapeDataString(url.AbsoluteUri);
            foreach (var baseUrl in new[] { ServerHelper.WebsiteHost(_config) + "/", ServerHelper.ApiEndpoint(_config.BucketRegion) + "/" + _config.BucketName + "/" })
            {
                if (text.StartsWith(baseUrl, StringComparison.OrdinalIgnoreCase))
                {
                    return text.Substring(baseUrl.Length);
                }
            }
            return null;
        }

        private DateTime _server_now()
        {
            // Uses the SDK's clock-skew correction for this client's endpoint; any failure falls
            // back to the local UTC time.
            try { return CorrectClockSkew.GetCorrectedUtcNowForEndpoint(_client.Config.DetermineServiceURL()); }
            catch { return DateTime.UtcNow; }
        }

        private IEnumerable<S3Object> _list(string prefix)
        {
            // The listing is lazy: each page is requested only when enumeration reaches it,
            // following the continuation token until IsTruncated is false or null.
            var request = new ListObjectsV2Request() { BucketName = _config.BucketName, Prefix = prefix };
            ListObjectsV2Response response;
            do
            {
                response = _client.ListObjectsV2(request);
                foreach (var obj in response.S3Objects)
                {
                    yield return obj;
                }
                request.ContinuationToken = response.NextContinuationToken;
            } while (response.IsTruncated == true);
        }

        private Dictionary<string, string> _tags(string key)
        {
            try
            {
                var response = _client.GetObjectTagging(new GetObjectTaggingRequest() { BucketName = _config.BucketName, Key = key });
                // Duplicate tag keys keep their first value. A missing object gives an empty
                // dictionary, and other errors propagate.
                return response.Tagging.GroupBy(t => t.Key).ToDictionary(g => g.Key, g => g.First().Value);
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return new Dictionary<string, string>();
            }
        }

        /// <summary>
        /// Sends the file unless the bucket holds the same bytes under the key already.
        /// </summary>
        private void _put_file(string key, string filePath, S3CannedACL acl)
        {
            try
            {
                // A HEAD request compares the stored ETag with the local MD5 text, ignoring case.
                // A 404 leads to an upload, and any other error propagates.
                var existing = _client.GetObjectMetadata(new GetObjectMetadataRequest() { BucketName = _config.BucketName, Key = key });
                if (string.Equals(existing.ETag, ServerHelper.GetMD5(filePath), StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
            }
            // The ACL is applied only when the object is written; a skipped, unchanged object
            // keeps its existing ACL.
            _client.PutObject(new PutObjectRequest()
            {
                BucketName = _config.BucketName,
                Key = key,
                FilePath = filePath,
                CannedACL = acl,
            });
        }

        private void _download(string key, string targetFile, CancellationToken cancelToken)
        {
            cancelToken.ThrowIfCancellationRequested();
            var dir = Path.GetDirectoryName(targetFile);
            // Missing folders are created, and File.Create overwrites any existing file.
            if (!string.IsNullOrEmpty(dir)) { Directory.CreateDirectory(dir); }
            using (var response = _client.GetObject(new GetObjectRequest() { BucketName = _config.BucketName, Key = key }))
            using (var output = File.Create(targetFile))
            {
                response.ResponseStream.CopyTo(output);
            }
        }

        private CloudContentInfo _read_content_info(string contentId)
        {
            try
            {
                using (var response = _client.GetObject(new GetObjectRequest() { BucketName = _config.BucketName, Key = _content_key(contentId, s_ContentJsonFilename) }))
                using (var reader = new StreamReader(response.ResponseStream, Encoding.UTF8))
                {
                    var info = JsonConvert.DeserializeObject<CloudContentInfo>(reader.ReadToEnd());
                    if (info != null)
                    {
                        // ServerID and the content ID come from this server and from the folder
                        // name, not from the stored JSON.
                        info.ServerID = _config.Uuid;
                        info.ContentZennoLixId = contentId;
                    }
                    return info;
                }
            }
            catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        private void _delete_prefix(string prefix)
        {
            // The listing is read completely before the first delete request is sent.
            _delete_keys(_list(prefix).Select(o => o.Key).ToList());
        }

        private void _delete_keys(IList<string> keys)
        {
            // One request takes at most 1000 keys.
            for (int i = 0; i < keys.Count; i += 1000)
            {
                // 2500 keys make three requests of 1000, 1000 and 500 keys; an empty list makes
                // none.
                _client.DeleteObjects(new DeleteObjectsRequest()
                {
                    BucketName = _config.BucketName,
                    Objects = keys.Skip(i).Take(1000).Select(k => new KeyVersion() { Key = k }).ToList(),
                });
            }
        }

        #endregion

        public override void Dispose()
        {
            lock (_lock)
            {
                // After Dispose _client is null, so instance methods that talk to S3 need Validate
                // to run again.
                if (_client != null)
                {
                    _client.Dispose();
                    _client = null;
                }
            }
        }
    }
}
