/*
 * Exports a playlist to a cloud server and then assigns it to the selected players, running the
 * whole sequence up to three times, one second apart. Each attempt makes sure a current
 * translation exists and uploads the script and media files. It then waits for the server
 * manager's status event to report success or failure and checks the total media size against a 4
 * GiB limit. Finally it asks the player manager to point the players at the uploaded content.
 * Cancellation is checked at the start of each attempt and while waiting on the upload; the job
 * ends as Success, Cancel or Fail.
 */
using ZennoLix.Sign.Synchronizer;
using SignApp.Web.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

using ZennoLix.Sign.Translator;
using ZennoLix.Sign.Utility;

using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Weblib;
using ZennoLix.Weblib.CloudServer;

namespace ZennoLix.Sign.Exporter
{

    public class ExportToCloudJob : ExportBaseJob
    {
        /// <summary>
        /// Counts attempts, including the first one.
        /// </summary>
        private const int MAX_RETRY_TIMES = 3;
        /// <summary>
        /// 2^32 bytes (4 GiB), compared with the total from _get_content_total_size.
        /// </summary>
        private const long MAX_CONTENT_FILE_SIZE = 4294967296L; // Byte

        private readonly ICloudServerProperty _server;

        public ExportToCloudJob(ICloudServerProperty serverProps, IPlaylist source, IEnumerable<Guid> exportPlayers, ExportDataProvider dataProvider)
            : base(source, exportPlayers, ExportMode.CloudServer, dataProvider)
        {
            _server = serverProps;            
        }

        /// <summary>
        /// An exception inside an attempt is swallowed and counts as a failed attempt; running out
        /// of attempts or exceeding the size limit ends the job as Fail.
        /// </summary>
        public override void Do()
        {
            int retry_cnt = 0;
            var playlistCacheFolderName = Source.GetPlaylistCacheFolderName();
            while (retry_cnt < MAX_RETRY_TIMES)
            {
                retry_cnt++;
                // Checked on every pass, so a cancel that cut short the upload wait is turned into
                // the Cancel status here.
                if (ExportPlayers.Count() == 0
                    || JobStatus == ExportJobStatus.Cancelling)
                {
                    JobStatus = ExportJobStatus.Cancel;
                    return;
                }

                try
                {
                    string error;
                    var transData = CheckAndGetTranslateData(out error);
                    if (_upload_translated_content(playlistCacheFolderName, transData.Data))
                    {
                        // Content over the limit raises a non-cancelable warning and leaves the
                        // loop at once, so the job ends as Fail without more attempts.
                        if (_get_content_total_size(transData.Data) > MAX_CONTENT_FILE_SIZE)
                        {
                            var args = new ExportWarningEventArgs("Could not export a cloud playlist which size is more than 4GB to player.", false);
                            InvokeWarning(args);
                            break;
                        }
                        // Success only when the player manager accepts; a false result leads to
                        // another attempt.
                        if (PlayerManager.GetInstance().SetCloudContentToPlayer(ServerID,
                            playlistCacheFolderName,
                            ExportPlayers, true))
                        {
                            JobStatus = ExportJobStatus.Success;
                            return;
                        }
                    }
                }
                catch
                {
                }
                Thread.Sleep(1000);
            }
            JobStatus = ExportJobStatus.Fail;
        }

        /// <summary>
        /// Adds up the sizes of the media listed under /smil/head/state/data in the translated
        /// script. A relative URL such as "&lt;media dir&gt;/&lt;name&gt;" is matched to the
        /// content file with that translated name, and that file's recorded size is used. A URL
        /// under the server's media path is sized from the server's fileSize metadata, and other
        /// absolute URLs add nothing. A failed metadata lookup is logged and thrown, which fails
        /// the attempt.
        /// </summary>
        private long _get_content_total_size(TranslateResult transResult)
        {
            long total_size_b = 0;

            var scriptPath = transResult.ScriptFiles.First(info => Path.GetFileName(info.TransedValue) == PlaylistTranslatorConstant.SCRIPT_FILENAME).SourceFile;
            var script = new XmlDocument();
            script.Load(scriptPath);

            var datas = script.SelectSingleNode("/smil/head/state/data");
            var cloudMediaFilesUrl = ZennoLix.Weblib.CloudServerManager.GetInstance()
                .GetCloudServerMediaFilesPath(ServerID);
            foreach (XmlElement data in datas.ChildNodes)
            {
                var mediaUrl = data.InnerText;
                if (Uri.IsWellFormedUriString(mediaUrl, UriKind.Relative))
                {
                    var fileInfo = transResult.ContentFiles.First(f => string.Format("{0}/{1}", PlaylistTranslatorConstant.MEDIA_DIR_NAME, f.TransedValue) == mediaUrl);

                    total_size_b += fileInfo.SourceFileSize;
                }
                else if (mediaUrl.StartsWith(cloudMediaFilesUrl))
                {
                    Dictionary<string, string> metaData;
                    if (CloudServerManager.GetInstance()
                        .GetFileMetaData(new Uri(mediaUrl), out metaData))
                    {
                        total_size_b += long.Parse(metaData["fileSize"]);
                    }
                    else
                    {
                        string msg = string.Format("get fileSize fail. {0}", mediaUrl);
                        SignStaticLogger.LogError(msg);
                        throw new Exception(msg);
                    }
                }
            }

            return total_size_b;
        }

        /// <summary>
        /// Adds the cloud server settings to the base parameters so the translator receives them.
        /// </summary>
        protected override TranslateParams _create_translate_parameters()
        {
            var p = base._create_translate_parameters();
            p.ExportParams = _server;
            return p;
        }

        /// <summary>
        /// Uploads the files, then blocks until this server reports the upload succeeded or failed
        /// through the status event, or until the job is cancelled. True only for a success.
        /// </summary>
        private bool _upload_translated_content(string contentId, TranslateResult transResult)
        {
            // Merge still accepts new players while the job is in this state.
            JobStatus = ExportJobStatus.Exporting;
            

            var playlistId = contentId;
            // Remote folder is "<playlist cache folder name>/<ContentDir>".
            var driveDir = string.Format("{0}/{1}", playlistId, transResult.ContentDir);

            // create upload data within script & media files.
            SAWebUploadFileEntity uploadData = new SAWebUploadFileEntity(playlistId, driveDir);
            foreach (var file in transResult.ScriptFiles)
            {
                if (string.Compare(file.TransedValue, "index.smil", true) == 0)
                {
                    // server can't support index.smil renew
                    var t = this.Source.ModifyTimeUtc;
                    // The name becomes "index.smil-" followed by the playlist's modification time
                    // in ticks, so every modification uploads under a new name.
                    var ext = string.Format("{0}-{1}", file.TransedValue, t.Ticks.ToString());

                    uploadData.AddScriptFile(file.SourceFile, new SAWebUploadFileInfo(ext));
                }
                else
                {
                    uploadData.AddScriptFile(file.SourceFile, new SAWebUploadFileInfo(file.TransedValue));
                }
            }
            foreach (var file in transResult.ContentFiles)
            {
                uploadData.AddMediaFile(file.SourceFile, new SAWebUploadFileInfo(file.TransedValue));
            }

            try
            {
                // Reset before subscribing, so a completion left over from an earlier attempt is
                // not taken for this upload.
                this.UploadNewContentComplete = false;
                this.UploadNewContentSucceeded = false;
                // Subscribed before Upload is called, so a status change raised during the call is
                // not missed.
                ZennoLix.Weblib.CloudServerManager.GetInstance().CloudServerStatusChanged += this.ExportToCloudJob_CloudServerStatusChanged;
                if (ZennoLix.Weblib.CloudServerManager.GetInstance().Upload(ServerID, contentId, uploadData,
                    new CloudContentInfo(ServerID, contentId) { ContentID = Source.ID, Name = Source.Name, PlayerID = Source.PlayerID }))
                {
                    // Polls every 100 ms until the handler sets the completion flag, or returns
                    // false once the job is Cancelling or Cancel.
                    while (!this.UploadNewContentComplete)
                    {
                        if (JobStatus == ExportJobStatus.Cancelling || JobStatus == ExportJobStatus.Cancel)
                        {
                            return false;
                        }

                        Thread.Sleep(100);
                    }

                    return this.UploadNewContentSucceeded;
                }
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Unsubscribed on every exit path, so a finished job no longer receives server
                // status events.
                ZennoLix.Weblib.CloudServerManager.GetInstance().CloudServerStatusChanged -= this.ExportToCloudJob_CloudServerStatusChanged;
            }
        }

        /// <summary>
        /// Ignores events for other servers and statuses other than uploadSuccess and uploadFail.
        /// It sets the success flag before the completion flag that the wait loop reads.
        /// </summary>
        private void ExportToCloudJob_CloudServerStatusChanged(Guid serverID)
        {
            if(this.ServerID == serverID)
            {
                var status = ZennoLix.Weblib.CloudServerManager.GetInstance().GetCloudServerStatus(this.ServerID);
                if (status.JobStatus == ZennoLix.Weblib.CloudServer.JobStatus.uploadSuccess
                    || status.JobStatus == ZennoLix.Weblib.CloudServer.JobStatus.uploadFail)
                {
                    this.UploadNewContentSucceeded = status.JobStatus == ZennoLix.Weblib.CloudServer.JobStatus.uploadSuccess;
                    this.UploadNewContentComplete = true;
                }
            }
        }

        private Guid ServerID
        {
            get
            {
                return this._server.Uuid;
            }
        }

        private bool UploadNewContentComplete { get; set; }

        private bool UploadNewContentSucceeded { get; set; }
    }
}
