using System;
using System.Collections.Generic;
using System.Threading;

namespace ZennoLix.Weblib.CloudServer
{
    /// <summary>
    /// One cloud server the program stores content on and assigns content to players through.
    /// CloudServerManager owns the instances and runs their jobs one at a time.
    /// </summary>
    public abstract class CloudServerBase : IDisposable
    {
        public abstract ICloudServerProperty CurrentConfiguration { get; }

        /// <summary>
        /// Checks the credential and prepares the server's storage; Authorized when it can be
        /// used, Forbidden when it was refused. errorMessage tells why on refusal.
        /// </summary>
        internal abstract AuthorityStatus Validate(out string errorMessage);

        /// <summary>
        /// Takes a new configuration of the same server (name, check frequency, playlog).
        /// </summary>
        internal abstract bool UpdateConfiguration(ICloudServerProperty property);

        internal abstract bool Upload(UploadToCloudServerParams parameters);

        public abstract bool Remove(RemoveFromCloudServiceParams parameters);

        /// <summary>
        /// Assigns the content (its latest script) to the player, or no content for an empty
        /// contentId. Returns the address the player boots from, empty on failure.
        /// </summary>
        public abstract string SetContentToPlayer(string contentId, Guid playerId);

        /// <summary>
        /// Every player known to the server; throws when the server cannot be read.
        /// </summary>
        public abstract IEnumerable<CloudPlayerInfo> GetPlayerInfo();

        /// <summary>
        /// The content's latest script as "contentId/scriptFilename", empty when the content has
        /// none.
        /// </summary>
        public abstract string GetContentLatestScript(string contentId);

        internal abstract IEnumerable<CloudContentInfo> GetContents();

        /// <summary>
        /// Stores the content's file fileName as targetFile.
        /// </summary>
        internal abstract bool DownloadFile(string contentId, string fileName, string targetFile, CancellationToken cancelToken, out string errorMessage);

        /// <summary>
        /// Stores every file of the content below targetDir, keeping the content's folder layout.
        /// </summary>
        internal abstract bool DownloadContent(string contentId, string targetDir, CancellationToken cancelToken);

        /// <summary>
        /// False when the address is not one of this server's files or the file cannot be read.
        /// The metadata has "fileSize", "md5" and "lastModified".
        /// </summary>
        internal abstract bool GetFileMetaData(Uri url, out Dictionary<string, string> metadata);

        /// <summary>
        /// Address prefix of the media files players fetch from this server.
        /// </summary>
        internal abstract string MediaFilesPath { get; }

        /// <summary>
        /// Collects the players' play logs of the days from start to end into zipFile.
        /// </summary>
        internal abstract void DownloadPlaylog(DateTime start, DateTime end, string zipFile, IProgress<string> progress, CancellationToken cancelToken);

        public virtual void Dispose()
        {
        }
    }
}
