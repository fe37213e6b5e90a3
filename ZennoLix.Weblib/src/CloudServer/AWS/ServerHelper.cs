/*
 * Builds the files, object keys and URLs that set up an S3 bucket as a website for players, mostly
 * by filling placeholders in templates embedded in the assembly. GetDefaultFiles and
 * GetPlayerRedirectionFile write filled templates to temp files and return (object key, local
 * file, ACL) tuples for the caller to upload. CreateEmptyPlayerSmil, BucketPolicy and
 * BucketCORSRules return filled templates in memory instead. Every URL built here comes from
 * WebsiteHost or ApiEndpoint, which use the configured service URL when AWSEndpointSettings is
 * overridden and otherwise look up the bucket region in s_dirEndpointInfo, throwing for regions
 * missing from it. User-specific keys start with ObjectKeyRoot's home/<user>.
 */
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace ZennoLix.Weblib.CloudServer.AWS
{
    public class ServerHelper
    {
        #region Public - Static Fields

        /// <summary>
        /// Root object key of the redirection document, and also the name of the embedded template
        /// it is rendered from; ContentSmilFilename has the same value.
        /// </summary>
        public static readonly string IndexDocumentFilename = "index.smil";
        public static readonly string PlayerSmilFilename = "player.smil";
        public static readonly string ContentSmilFilename = "index.smil";
        public static readonly string ContentDirName = "playlists";
        public static readonly string MediaFilesDirName = "mediaFiles";
        public static readonly string ServerInfoFilesname = "serverInfo.json";
        public static readonly string LogDirName = "PCLog";
        public static readonly string NoContentDirName = "noContent";
        public static readonly string PlayerDirName = "players";
        public static readonly string PlayerHeartbeatFilename = "heartbeat";
        public static readonly string PlayerTagKeyHeartbeat = "timestamp";
        public static readonly string PlayerPrefetchFilename = "prefetchCompletePlan";
        public static readonly string PlayerPrefetchTagKeyContentId = "planId";
        public static readonly string PlayerPrefetchTagKeyContentFilename = "planFilename";
        public static readonly string PlayerInfoFilename = "playerInfo";
        public static readonly string PlayerInfoTagKeyTimestamp = "timestamp";
        public static readonly string PlayerInfoTagKeyPlayerName = "name";
        public static readonly string PlayerInfoTagKeyModelName = "model";
        public static readonly string PlayerInfoTagKeyModelDescription = "modelDescription";
        public static readonly string PlayerTag_ContentChangedTime = "content_changed_time";
        public static readonly string PlayerTag_ContentKey = "content_key";
        internal static readonly string ContentJsonFilename = "content.json";
        internal static readonly string ThumbnailFilename = "thumbnail.jpg";

        /// <summary>
        /// Prefix of embedded resource names: a template is found as this prefix, a dot and its
        /// file name, e.g. the no-content template under ...Resource.noContent.smil.
        /// </summary>
        static readonly string s_ManifestResourceRoot = "ZennoLix.Weblib.CloudServer.AWS.Resource";
        /// <summary>
        /// Split on dots into folder names under the assembly's folder, giving
        /// CloudServer/AWS/Resource for the widget and default content files read from disk.
        /// </summary>
        static readonly string s_ContentResourceRoot = "CloudServer.AWS.Resource";
        static readonly string s_TimeoutPlayerLoader = "30s";
        static readonly string s_TagDirName = "tagging";
        static readonly string s_HeartbeatWidget = "s3widget.wgt";
        static readonly string s_NoContentSmilFilename = "noContent.smil";
        static readonly string s_DefaultContentFilename = "s3DefaultContent.wgt";
        static readonly string s_RedirectionDirName = "redirection";
        /// <summary>
        /// Written unquoted into the concat expressions, so it stays a function call in the SMIL
        /// text rather than a quoted string.
        /// </summary>
        static readonly string s_smil_syntex_playerid = "smil-playerId()";

        #endregion

        #region Public - Static Properties

        /// <summary>
        /// Filters the SDK's full region list down to regions that have an entry in
        /// s_dirEndpointInfo, keeping the SDK's order; ToArray makes a new snapshot on each read,
        /// so at most the 13 table regions come back.
        /// </summary>
        public static IEnumerable<RegionEndpoint> SupportRegions
        {
            get { return (from r in RegionEndpoint.EnumerableAllRegions where s_dirEndpointInfo.ContainsKey(r) select r).ToArray(); }
        }

        #endregion


        #region Public - Static Methods

        /// <summary>
        /// Produces the bucket-wide uploads in order: the root index.smil redirection (public
        /// read), the user's no-content playlist (private) and the default content widget (public
        /// read). A null config or a frequency of zero or less throws before the try; any later
        /// failure returns false, and result is empty then, so the caller never gets a partial
        /// list.
        /// </summary>
        public static bool GetDefaultFiles(AWSS3ServerConfig config, out List<Tuple<string/*!< fileKey */, FileInfo/*!< targetFileInfo */, S3CannedACL/*!< targetObjectACL */>> result)
        {
            result = new List<Tuple<string, FileInfo, S3CannedACL>>();
            if (config == null)
            {
                throw new ArgumentNullException();
            }
            if (config.PlayerCheckFrequency <= 0)
            {
                throw new ArgumentException();
            }
            try
            {
                var assembly = Assembly.GetExecutingAssembly();

                string bucketkey = ServerHelper.IndexDocumentFilename;
                // Temp file named after the bucket, e.g. bucket media gives media-index.smil in
                // the temp folder; it is overwritten on each call.
                string localPath = System.IO.Path.Combine(Path.GetTempPath(), string.Format("{0}-{1}", config.BucketName,ServerHelper.IndexDocumentFilename));
                // Builds concat('<website host>/redirection/', smil-playerId(), '/index.smil'),
                // which ends up at @redirect_smil@ and matches the key shape
                // GetPlayerRedirectionFile uses.
                var redirectSmil = string.Format("concat('{0}/{1}/', {2}, '/{3}')",
                                                    WebsiteHost(config),
                                                    s_RedirectionDirName,
                                                    s_smil_syntex_playerid,
                                                    ServerHelper.IndexDocumentFilename);
                if (!_create_local_redirection_smil_file(assembly, config, localPath, redirectSmil)) return false;
                result.Add(new Tuple<string, FileInfo, S3CannedACL>(bucketkey, new FileInfo(localPath), S3CannedACL.PublicRead));

                // Key shape home/<user>/playlists/noContent/index.smil.
                string bucketkeyNoContent = string.Join("/", ObjectKeyRoot(config.CredentialUserID), ContentDirName, NoContentDirName, ContentSmilFilename);
                string localPathNoContent = Path.Combine(Path.GetTempPath(), string.Format("{0}-{1}", config.BucketName, s_NoContentSmilFilename));

                string resourcePath = string.Format("{0}.{1}", s_ManifestResourceRoot, s_NoContentSmilFilename);
                // A missing resource gives a null stream; StreamReader then throws and the catch
                // turns that into false.
                using (var stream = assembly.GetManifestResourceStream(resourcePath))
                using (var reader = new StreamReader(stream))
                {
                    // A frequency of 5 becomes the text 300; this text is written as is, without
                    // the XmlDocument round trip the redirection file gets.
                    var plistXml = reader.ReadToEnd()
                                        .Replace("@s3-website-endpoint@", ServerHelper.WebsiteHost(config))
                                        .Replace("@refresh-interval@", (config.PlayerCheckFrequency * 60).ToString());
                    File.WriteAllText(localPathNoContent, plistXml);
                }
                result.Add(new Tuple<string, FileInfo, S3CannedACL>(bucketkeyNoContent, new FileInfo(localPathNoContent), S3CannedACL.Private));

                // The default widget comes from disk, not from embedded resources: <assembly
                // folder>/CloudServer/AWS/Resource/s3DefaultContent.wgt, the folder
                // GetWidgetFilePath also uses; a missing file throws into the catch and returns
                // false.
                bucketkey = s_DefaultContentFilename;
                var sb = new List<string>();
                sb.Add(Path.GetDirectoryName(assembly.Location));
                sb.AddRange(s_ContentResourceRoot.Split(new char[] { '.' }));
                sb.Add(s_DefaultContentFilename);
                localPath = System.IO.Path.Combine(sb.ToArray());
                if (!File.Exists(localPath)) throw new FileNotFoundException(localPath);
                result.Add(new Tuple<string, FileInfo, S3CannedACL>(bucketkey, new FileInfo(localPath), S3CannedACL.PublicRead));

                return true;
            }
            catch
            {
                result.Clear();
                return false;
            }
        }

        /// <summary>
        /// Builds the per-player redirection document at key
        /// redirection/&lt;playerId&gt;/index.smil and returns it with a public read ACL. A null
        /// config, a non-positive frequency or an empty Guid throws; any failure after that sets
        /// result to null and returns false.
        /// </summary>
        public static bool GetPlayerRedirectionFile(AWSS3ServerConfig config, System.Guid playerId, out Tuple<string, FileInfo, S3CannedACL> result)
        {
            if (config == null)
            {
                throw new ArgumentNullException();
            }
            if (config.PlayerCheckFrequency <= 0)
            {
                throw new ArgumentException();
            }
            if (playerId == Guid.Empty)
            {
                throw new ArgumentNullException();
            }
            try
            {
                string bucketkey = string.Join("/", s_RedirectionDirName, playerId, ServerHelper.IndexDocumentFilename);
                // The temp name holds bucket and user but not the player, e.g.
                // media-u1-index.smil, so calls for different players on one config write the same
                // file; each result must be uploaded before the next call.
                string localPath = System.IO.Path.Combine(Path.GetTempPath(), string.Format("{0}-{1}-{2}", config.BucketName, config.CredentialUserID, ServerHelper.IndexDocumentFilename));
                // Points on to the player's own file: concat('<website
                // host>/home/<user>/players/', smil-playerId(), '/player.smil').
                var redirectSmil = string.Format("concat('{0}/{1}/{2}/', {3}, '/{4}')",
                                                                WebsiteHost(config),
                                                                ObjectKeyRoot(config.CredentialUserID),
                                                                ServerHelper.PlayerDirName,
                                                                s_smil_syntex_playerid,
                                                                ServerHelper.PlayerSmilFilename);
                // This throw lands in the catch below, so the caller sees false, not an exception.
                if (!_create_local_redirection_smil_file(Assembly.GetExecutingAssembly(), config, localPath, redirectSmil)) throw new Exception("get redirection smil fail");
                result = new Tuple<string, FileInfo, S3CannedACL>(bucketkey, new FileInfo(localPath), S3CannedACL.PublicRead);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Fills the four placeholders of the embedded index.smil template and parses the text with
        /// XmlDocument, so only well-formed XML is saved to savePath, replacing any file there.
        /// Every exception, from a missing resource to a parse or write error, becomes false.
        /// </summary>
        private static bool _create_local_redirection_smil_file(Assembly assembly, AWSS3ServerConfig config, string savePath, string redirectSmilValue)
        {
            try
            {
                string resourcePath = string.Format("{0}.{1}", s_ManifestResourceRoot, IndexDocumentFilename);
                using (var stream = assembly.GetManifestResourceStream(resourcePath))
                using (var reader = new StreamReader(stream))
                {
                    var plistXml = reader.ReadToEnd()
                                        .Replace("@refresh-interval@", (config.PlayerCheckFrequency * 60).ToString())
                                        .Replace("@s3-website-endpoint@", WebsiteHost(config))
                                        .Replace("@loader-timeout@", s_TimeoutPlayerLoader)
                                        .Replace("@redirect_smil@", redirectSmilValue);
                    var xml = new XmlDocument();
                    xml.LoadXml(plistXml);
                    xml.Save(savePath);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the player.smil template in memory with refresh interval, base URI, API
        /// endpoint, plan id and plan filename filled in. There is no catch: a missing resource, an
        /// unsupported region or malformed text throws to the caller. Values go in as raw text
        /// before parsing, so &amp; or &lt; in contentId or contentFilename makes LoadXml throw,
        /// while a null value removes its placeholder, as string.Replace does with a null
        /// replacement.
        /// </summary>
        public static XmlDocument CreateEmptyPlayerSmil(AWSS3ServerConfig config, string contentId, string contentFilename)
        {
            var assembly = Assembly.GetExecutingAssembly();
            string resourcePath = string.Format("{0}.{1}", s_ManifestResourceRoot, "player.smil");
            using (var stream = assembly.GetManifestResourceStream(resourcePath))
            using (var reader = new StreamReader(stream))
            {
                var plistXml = reader.ReadToEnd()
                                    .Replace("@refresh-interval@", (config.PlayerCheckFrequency * 60).ToString())
                                    .Replace("@s3-website-baseurl@", ServerHelper.WebsiteBaseUri(config))
                                    .Replace("@s3-api-endpoint@", ServerHelper.ApiEndpoint(config))
                                    .Replace("@planId@", contentId)
                                    .Replace("@planFilename@", contentFilename);
                var xml = new XmlDocument();
                xml.LoadXml(plistXml);
                return xml;
            }
        }
        
        /// <summary>
        /// Only builds &lt;assembly folder&gt;/CloudServer/AWS/Resource/s3widget.wgt; unlike the
        /// default content path in GetDefaultFiles, it does not check that the file exists.
        /// </summary>
        public static string GetWidgetFilePath()
        {
            var sb = new List<string>();
            sb.Add(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            sb.AddRange(s_ContentResourceRoot.Split(new char[] { '.' }));
            sb.Add(s_HeartbeatWidget);
            return Path.Combine(sb.ToArray());
        }

        public static string BucketPolicy(AWSS3ServerConfig config, string productCode)
        {
            var assembly = Assembly.GetExecutingAssembly();
            assembly.GetManifestResourceNames();
            string resourcePath = string.Format("{0}.{1}", s_ManifestResourceRoot, "bucketpolicy.json");
            using (var stream = assembly.GetManifestResourceStream(resourcePath))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd().Replace("@software-id@", productCode).Replace("@bucket-name@", config.BucketName);
        }

        /// <summary>
        /// Reads bucketCORSRules.json from embedded resources; JSON that fails to deserialize
        /// yields an empty list, while valid JSON with no CORSRules member yields null.
        /// </summary>
        public static List<CORSRule> BucketCORSRules(AWSS3ServerConfig config)
        {
            var assembly = Assembly.GetExecutingAssembly();
            assembly.GetManifestResourceNames();
            string resourcePath = string.Format("{0}.{1}", s_ManifestResourceRoot, "bucketCORSRules.json");
            using (var stream = assembly.GetManifestResourceStream(resourcePath))
            using (var reader = new StreamReader(stream))
            {
                try
                {
                    return JsonConvert.DeserializeObject<JSonCORSRules>(reader.ReadToEnd()).CORSRules;
                }
                catch (JsonException)
                {
                }
            }
            return new List<CORSRule>();
        }

        public static string WebsiteHost(AWSS3ServerConfig config)
        {
            // A set service URL serves the bucket's website path-style below that URL.
            if (AWSEndpointSettings.IsOverridden) return string.Format("{0}/{1}", AWSEndpointSettings.ServiceUrl.TrimEnd('/'), config.BucketName);
            RegionEndpointInfo endpointInfo;
            if (!s_dirEndpointInfo.TryGetValue(config.BucketRegion, out endpointInfo)) throw new NotImplementedException("S3WebsiteHost: unsupport region!");
            return string.Format("http://{0}.{1}", config.BucketName, endpointInfo.WebsiteEndpoint);
        }

        public static string WebsiteBaseUri(AWSS3ServerConfig config)
        {
            return string.Join("/", WebsiteHost(config), ObjectKeyRoot(config.CredentialUserID));
        }

        public static string ApiEndpoint(AWSS3ServerConfig config)
        {
            if (AWSEndpointSettings.IsOverridden) return string.Format("{0}/{1}/{2}", AWSEndpointSettings.ServiceUrl.TrimEnd('/'), config.BucketName, ObjectKeyRoot(config.CredentialUserID));
            RegionEndpointInfo endpointInfo;
            if (!s_dirEndpointInfo.TryGetValue(config.BucketRegion, out endpointInfo)) throw new NotImplementedException("S3ApiEndpoint: unsupport region!");
            return string.Format("https://{0}/{1}/{2}", endpointInfo.APIEndpoint, config.BucketName, ObjectKeyRoot(config.CredentialUserID));
        }

        /// <summary>
        /// Region-only variant with no bucket or key path; under the override the region is ignored
        /// and only the trimmed service URL is returned.
        /// </summary>
        public static string ApiEndpoint(RegionEndpoint region)
        {
            if (AWSEndpointSettings.IsOverridden) return AWSEndpointSettings.ServiceUrl.TrimEnd('/');
            RegionEndpointInfo endpointInfo;
            if (!s_dirEndpointInfo.TryGetValue(region, out endpointInfo)) throw new NotImplementedException("S3ApiEndpoint: unsupport region!");
            return string.Format("https://{0}", endpointInfo.APIEndpoint);
        }

        /// <summary>
        /// User u1 gives home/u1; an empty id gives home/ with nothing after the slash.
        /// </summary>
        public static string ObjectKeyRoot(string userid)
        {
            return string.Format("home/{0}", userid);
        }

        /// <summary>
        /// Wraps the checksum text from CommonAPIs.GetMD5 in literal double quotes, e.g. abc
        /// becomes "abc".
        /// </summary>
        public static string GetMD5(string filepath)
        {
            return string.Format("\"{0}\"", CommonAPIs.GetMD5(filepath));
        }

        /// <summary>
        /// User u1 gives home/u1/tagging/players/&lt;guid&gt;; the Guid is forced to lower case, so
        /// the key stays the same for a given player.
        /// </summary>
        public static string GetPlayerTaggingPath(Guid playerId, string userid)
        {
            return string.Join("/", ObjectKeyRoot(userid), s_TagDirName, PlayerDirName, playerId.ToString().ToLower());
        }

        #endregion

        #region Types declaration

        /// <summary>
        /// Holds a region's website and API hosts verbatim because their forms differ: some website
        /// hosts put a dash before the region and some a dot, and USEast1's API host carries no
        /// region.
        /// </summary>
        private struct RegionEndpointInfo
        {
            public readonly string WebsiteEndpoint;
            public readonly string APIEndpoint;
            public RegionEndpointInfo(string websiteEndpoint, string apiEndpoint)
            {
                WebsiteEndpoint = websiteEndpoint;
                APIEndpoint = apiEndpoint;
            }
        }

        /// <summary>
        /// Shape for Json.NET to fill from the CORS template; the public field takes the document's
        /// CORSRules member.
        /// </summary>
        private class JSonCORSRules
        {
            public List<CORSRule> CORSRules;
        }

        #endregion

        #region Private - Static Fields

        /// <summary>
        /// Region table behind SupportRegions, WebsiteHost and both ApiEndpoint overloads whenever
        /// the endpoint override is off; ReadOnlyDictionary blocks changes after type
        /// initialization, so supporting a new region means adding an entry here.
        /// </summary>
        static readonly ReadOnlyDictionary<RegionEndpoint, RegionEndpointInfo> s_dirEndpointInfo = new ReadOnlyDictionary<RegionEndpoint, RegionEndpointInfo>(
            new Dictionary<RegionEndpoint, RegionEndpointInfo>()
            {
                {RegionEndpoint.APNortheast1, new RegionEndpointInfo("s3-website-ap-northeast-1.amazonaws.com", "s3.ap-northeast-1.amazonaws.com")},
                {RegionEndpoint.APSouth1, new RegionEndpointInfo("s3-website.ap-south-1.amazonaws.com","s3.ap-south-1.amazonaws.com")},
                {RegionEndpoint.APSoutheast1, new RegionEndpointInfo("s3-website-ap-southeast-1.amazonaws.com","s3.ap-southeast-1.amazonaws.com")},
                {RegionEndpoint.APSoutheast2, new RegionEndpointInfo("s3-website-ap-southeast-2.amazonaws.com","s3.ap-southeast-2.amazonaws.com")},
                {RegionEndpoint.CACentral1, new RegionEndpointInfo("s3-website.ca-central-1.amazonaws.com","s3.ca-central-1.amazonaws.com")},
                {RegionEndpoint.EUCentral1, new RegionEndpointInfo("s3-website.eu-central-1.amazonaws.com","s3.eu-central-1.amazonaws.com")},
                {RegionEndpoint.EUWest2, new RegionEndpointInfo("s3-website.eu-west-2.amazonaws.com","s3.eu-west-2.amazonaws.com")},
                {RegionEndpoint.EUWest3, new RegionEndpointInfo("s3-website.eu-west-3.amazonaws.com","s3.eu-west-3.amazonaws.com")},
                {RegionEndpoint.SAEast1, new RegionEndpointInfo("s3-website-sa-east-1.amazonaws.com","s3.sa-east-1.amazonaws.com")},
                {RegionEndpoint.USEast1, new RegionEndpointInfo("s3-website-us-east-1.amazonaws.com","s3.amazonaws.com")},
                {RegionEndpoint.USEast2, new RegionEndpointInfo("s3-website.us-east-2.amazonaws.com","s3.us-east-2.amazonaws.com")},
                {RegionEndpoint.USWest1, new RegionEndpointInfo("s3-website-us-west-1.amazonaws.com","s3.us-west-1.amazonaws.com")},
                {RegionEndpoint.USWest2, new RegionEndpointInfo("s3-website-us-west-2.amazonaws.com","s3.us-west-2.amazonaws.com")}
        });

        #endregion
    }
}
