/*
 * Publishes a translated playlist through the SAGoogleServiceManager upload service and then
 * points each selected player at it. Do builds an upload entity under a SignageDrive/<cache
 * folder>/<root> path and subscribes to upload status events only while the upload runs. It
 * configures the players once the upload reports success. One CancellationTokenSource is shared by
 * the upload, the per-player merges, the fault handler and the player-removal paths. Whether it
 * was cancelled decides between Cancel and the other end states.
 */
using ZennoLix.Adapi20.Console;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Weblib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZennoLix.Sign.Exporter
{
    public class ExportToWanJob : ExportBaseJob
    {
        #region Data Member

        /// <summary>
        /// Cancelled when an upload fault is reported or when the job runs out of players; Dispose
        /// releases it.
        /// </summary>
        private CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();

        #endregion

        #region Constructor & Destructor

        public ExportToWanJob(Playlist source, IEnumerable<Guid> playerIDs, ExportDataProvider dataProvider) : base(source, playerIDs, ExportMode.SERVER, dataProvider)
        {
        }

        #endregion

        #region Private Member - Event Handler

        private void ExportToWanJob_SAWebFileUploadStatusChanged(object sender, SAWebFileUploadStateChangeEventArgs args)
        {
            // A fault is reported as Fail through OnJobStatusChange and cancels the shared token
            // that the upload and merges were given.
            if (!args.IsFault)
            {
                if (JobStatus == ExportJobStatus.Exporting)
                {
                    if (args.UpdateType == SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdateUIStatus)
                    {
                        // Progress is reported as finished over total, so 3 of 10 files gives
                        // "3/10".
                        this.OnJobStatusChange(ExportJobStatus.Exporting, ExportMode.SERVER, args.Description, args.FinishCount.ToString() + "/" + args.TotalCount.ToString(), null);
                    }
                    else if (args.UpdateType == SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdateSmilInfo ||
                        args.UpdateType == SAWebFileUploadStateChangeEventArgs.SAWebFileUploadStateType.UpdateMediaInfo)
                    {
                        // The id and etag of each uploaded script or media file are stored for
                        // _source in the data provider.
                        _dataProvider.Update(_source, args.UploadFileName, args.UploadFileID, args.UploadFileEtag);
                    }
                }
            }
            else
            {
                this.OnJobStatusChange(ExportJobStatus.Fail, ExportMode.SERVER, null, null, args.Error);
                _cancelTokenSource.Cancel();
            }
        }

        #endregion

        #region Public Function Member

        public override void Do()
        {
            try
            {
                // With no players or an earlier Cancel, Do returns without changing the status.
                if (ExportPlayers.Count() == 0 ||
                    JobStatus == ExportJobStatus.Cancel)
                {
                    return;
                }
                string hint;
                TranslatedData translatedData = this.CheckAndGetTranslateData(out hint);
                if (translatedData == null)
                {
                    JobStatus = ExportJobStatus.Fail;
                    return;
                }
                TranslateResult transData = translatedData.Data;

                if (transData == null)
                {
                    JobStatus = ExportJobStatus.Fail;
                    return;
                }
                JobStatus = ExportJobStatus.Exporting;
                // For cache folder P and RootDir R, the root is SignageDrive/P/R and the content
                // dir is SignageDrive/P/R/<ContentDir>; the remote paths use forward slashes.
                string rootDir = "SignageDrive/" + _source.GetPlaylistCacheFolderName() + "/" + transData.RootDir;
                string fullContentDir = rootDir + "/" + transData.ContentDir;
                SAWebUploadFileEntity uploadInfo = new SAWebUploadFileEntity(rootDir, fullContentDir);
                foreach (TransFileInfo info in transData.ScriptFiles)
                {
                    // Each file carries its earlier FileID and ETag into the upload entity.
                    uploadInfo.AddScriptFile(info.SourceFile, new SAWebUploadFileInfo(info.TransedValue, info.FileID, info.ETag));
                }
                foreach (TransFileInfo info in transData.ContentFiles)
                {
                    uploadInfo.AddMediaFile(info.SourceFile, new SAWebUploadFileInfo(info.TransedValue, info.FileID, info.ETag));
                }
                try
                {
                    // Subscribed just before the upload and removed in the finally below, so
                    // status events reach this job only while it is uploading.
                    SAGoogleServiceManager.GetInstance().SAWebFileUploadStatusChanged += ExportToWanJob_SAWebFileUploadStatusChanged;
                    SAGoogleServiceManager service = SAGoogleServiceManager.GetInstance();
                    if (service.UploadFile(uploadInfo, _cancelTokenSource))
                    {
                        PlayerManager mgr = PlayerManager.GetInstance();
                        IReadOnlyList<PlayerStatus2> devices = mgr.Players;
                        foreach(Guid playerID in ExportPlayers)
                        {
                            PlayerCategory category;
                            if(!mgr.GetPlayerCategory(playerID, out category))
                            {
                                // A player with no known category is skipped, and the
                                // remaining players are still configured.
                                continue;
                            }
                            if (category == PlayerCategory.WAN)
                            {
                                // A WAN player with a channel index gets a merge of the upload
                                // under its name. Players without one, and players of other
                                // categories, are switched to WAN mode with the root's index.smil.
                                if (!string.IsNullOrEmpty(mgr.GetChannelIndex(playerID)))
                                {
                                    JsonAppModeSetting set = mgr.GetLANAppStart(playerID);
                                    if (set != null && set.uri.IndexOf("http://localhost") >= 0)
                                    {
                                        mgr.LanJobConfigureToWan(playerID);
                                    }
                                    // Merge errors are ignored, and SetWanJobComplete runs for the
                                    // player either way.
                                    try
                                    {
                                        PlayerStatus2 status = devices.FirstOrDefault(item => item.ID.Equals(playerID));
                                        if (status != null)
                                        {
                                            service.MergeFile(uploadInfo, playerID, status.Name, _cancelTokenSource);
                                        }
                                    }
                                    catch (Exception) { }
                                    finally
                                    {
                                        mgr.SetWanJobComplete(playerID);
                                    }
                                    continue;
                                }
                                mgr.SetToWanMode(playerID, rootDir + "/index.smil");
                                continue;
                            }

                            mgr.SetToWanMode(playerID, rootDir + "/index.smil");
                        }
                        // The token may have been cancelled by a fault event or by removing every
                        // player during the merges; in that case the job ends as Cancel.
                        JobStatus = (_cancelTokenSource.IsCancellationRequested) ? ExportJobStatus.Cancel : ExportJobStatus.Success;
                    }
                    else
                    {
                        // A failed upload undoes the WAN configuration for every current player.
                        PlayerManager.GetInstance().CancelToWan(ExportPlayers);
                        JobStatus = ExportJobStatus.Fail;
                    }
                }
                catch (AggregateException)
                {
                    // Exceptions without a cancel set JobStatus to Fail.
                    if (_cancelTokenSource.IsCancellationRequested)
                    {
                        JobStatus = ExportJobStatus.Cancel;
                    }
                    else
                    {
                        JobStatus = ExportJobStatus.Fail;
                    }
                }
                catch (Exception)
                {
                    // Other exceptions follow the same rule as AggregateException.
                    if (_cancelTokenSource.IsCancellationRequested)
                    {
                        JobStatus = ExportJobStatus.Cancel;
                    }
                    else
                    {
                        JobStatus = ExportJobStatus.Fail;
                    }
                }
                finally
                {
                    SAGoogleServiceManager.GetInstance().SAWebFileUploadStatusChanged -= ExportToWanJob_SAWebFileUploadStatusChanged;
                }
            }
            catch(Exception)
            {
                // Errors while preparing the upload entity end the job as Fail.
                JobStatus = ExportJobStatus.Fail;
            }
        }

        public override void Cancel()
        {
            // Players are removed and their WAN setup is undone; the running upload is cancelled
            // only when none remain.
            IEnumerable<Guid> removed = this.RemoveAllPlayers();
            PlayerManager.GetInstance().CancelToWan(removed);
            if (ExportPlayers.Count() == 0)
            {
                _cancelTokenSource.Cancel();
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_cancelTokenSource != null)
            {
                _cancelTokenSource.Dispose();
            }
        }

        protected override IEnumerable<Guid> AddPlayer(IEnumerable<Guid> playerIDs)
        {
            IEnumerable<Guid> added = base.AddPlayer(playerIDs);
            // New players are configured for WAN as soon as they join, whatever the job's state.
            PlayerManager.GetInstance().ConfigureToWan(added);
            return added;
        }

        protected override IEnumerable<Guid> RemovePlayer(IEnumerable<Guid> playerIDs)
        {
            IEnumerable<Guid> removed = base.RemovePlayer(playerIDs);
            PlayerManager.GetInstance().CancelToWan(removed);
            // Same rule as Cancel: the token is cancelled only once the last player is gone.
            if (ExportPlayers.Count() == 0)
            {
                _cancelTokenSource.Cancel();
            }
            return removed;
        }

        #endregion
    }
}
