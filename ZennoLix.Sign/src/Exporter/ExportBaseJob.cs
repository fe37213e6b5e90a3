/*
 * Provides the shared base for jobs that export one playlist to a set of players. It holds the
 * target player IDs and a lock-guarded job status, and every change of that status raises
 * JobStatusChanged. Before a subclass exports, CheckAndGetTranslateData asks the shared
 * ExportDataProvider for cached translation output. It re-translates when that output is missing,
 * older than the playlist's last change, or made for another export mode, and copies the result
 * into a new timestamped cache folder. Merge adds players to a job of the same mode that is still
 * queued, translating or exporting. Cancel removes players and moves the job to Cancelling, which
 * subclasses check inside Do.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Sign.Translator;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ZennoLix.Sign.Exporter
{
    /// <summary>
    /// Subclasses put the export itself in Do; the base Do and Dispose do nothing.
    /// </summary>
    public abstract class ExportBaseJob
    {
        #region constructor
        /// <summary>
        /// Stores the playlist, the mode and the cache provider used by every export; the two
        /// overloads below chain here and then add a location or a player list.
        /// </summary>
        public ExportBaseJob(IPlaylist source, ExportMode exportMode, ExportDataProvider dataProvider)
        {
            _source = source;
            _exportMode = exportMode;
            _dataProvider = dataProvider;
        }

        public ExportBaseJob(IPlaylist source, Uri location, ExportMode exportMode, ExportDataProvider dataProvider)
            :this(source, exportMode, dataProvider)
        {
            _exportLocation = location;
        }

        public ExportBaseJob(IPlaylist source, IEnumerable<Guid> exportPlayers, ExportMode exportMode, ExportDataProvider dataProvider)
            :this(source, exportMode, dataProvider)
        {
            // The IDs are copied into a list this job owns, so AddPlayer and RemovePlayer can
            // change it under _playerLocker without touching the caller's sequence.
            _exportPlayers = new List<Guid>(exportPlayers);
        }    
        #endregion

        #region data field
        /// <summary>
        /// Folder under the application data directory that holds one translation cache folder per
        /// playlist; _get_cache_path combines the two.
        /// </summary>
        public static readonly string DIR_CACHE_DATA_ROOT = "Sync";
        /// <summary>
        /// Guards every read and write of _exportPlayers.
        /// </summary>
        private object _playerLocker = new object();
        /// <summary>
        /// Guards _jobStatus; JobStatusChanged handlers run while this lock is held.
        /// </summary>
        private object _statusLocker = new object();

        private List<Guid> _exportPlayers;
        protected Uri _exportLocation;
        protected ExportDataProvider _dataProvider;
        protected IPlaylist _source;
        protected ExportMode _exportMode;
        protected object _result;
        private ExportJobStatus _jobStatus;
        #endregion

        #region Event
        public delegate void JobStatusChangeEventHandler(object sender, JobStatusChangeEventArgs args);
        public event JobStatusChangeEventHandler JobStatusChanged;
        /// <summary>
        /// Raises JobStatusChanged synchronously on the calling thread; with no subscribers nothing
        /// happens.
        /// </summary>
        public void OnJobStatusChange(ExportJobStatus jobStatus, ExportMode mode, string description, string progress, string error)
        {
            if (JobStatusChanged != null)
            {
                JobStatusChanged(this, new JobStatusChangeEventArgs(jobStatus, mode, description, progress, error));
            }
        }

        // warning event
        public delegate void WarningPromptEventHandler(object sender, WarningEventArgs args);
        public event WarningPromptEventHandler WarningPrompted;
        /// <summary>
        /// The result says only whether a handler was attached, not what it decided; callers read
        /// any decision, such as Cancel, from args after the call.
        /// </summary>
        public bool InvokeWarning(WarningEventArgs args)
        {
            if (WarningPrompted != null)
            {
                WarningPrompted(this, args);
                return true;
            }

            return false;
        }
        #endregion
        
        #region property
        public object Result
        {
            get
            {
                return _result;
            }
        }
        public ExportMode ExportMode
        {
            get
            {
                return _exportMode;
            }
        }
        public IPlaylist Source
        {
            get
            {
                return _source;
            }
        }

        public ExportJobStatus JobStatus
        {
            // Raises JobStatusChanged only when the value really changes, and does so inside the
            // lock, so concurrent setters deliver their events one at a time; setting the same
            // status twice raises nothing.
            set
            {
                lock (_statusLocker)
                {
                    if (_jobStatus != value)
                    {
                        _jobStatus = value;
                        OnJobStatusChange(_jobStatus, _exportMode, null, null, null);
                    }
                }
            }
            get
            {
                lock (_statusLocker)
                {
                    return _jobStatus;
                }
            }
        }

        public IEnumerable<Guid> ExportPlayers
        {
            get
            {
                // Returns a copy taken under the lock, so callers can enumerate it while other
                // threads add or remove players.
                lock (_playerLocker)
                {
                    return _exportPlayers.ToList();
                }
            }
        }
        #endregion

        #region public
        public virtual void Do()
        {
            
        }

        public virtual void Dispose()
        {
            
        }

        /// <summary>
        /// Folds another request into this job when the mode matches and the job is InQueue,
        /// Translating or Exporting. For any other status, such as Success, Fail or Cancelling, it
        /// returns false and the players are not added.
        /// </summary>
        public virtual bool Merge(ExportMode exportMode, IEnumerable<Guid> exportPlayers)
        {
            if (exportMode == _exportMode)
            {
                if (JobStatus == ExportJobStatus.InQueue 
                    || JobStatus == ExportJobStatus.Translating
                    || JobStatus == ExportJobStatus.Exporting)
                {
                    AddPlayer(exportPlayers);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Empties the player list and sets Cancelling; a running Do sees that status and stops
        /// instead of being interrupted.
        /// </summary>
        public virtual void Cancel()
        {
            RemoveAllPlayers();
        }

        /// <summary>
        /// Returns only the IDs that were actually in the job; if the list becomes empty the job
        /// moves to Cancelling.
        /// </summary>
        public virtual IEnumerable<Guid> Cancel(IEnumerable<Guid> playerIDs)
        {
            return RemovePlayer(playerIDs);
        }

        #endregion

        #region protected
        /// <summary>
        /// Returns the cached translation when it is at least as new as the playlist and was made
        /// for this export mode; otherwise it translates again and re-reads the provider. While the
        /// job is Cancelling no translation starts, and whatever the provider gave back, stale or
        /// null, is returned.
        /// </summary>
        protected TranslatedData CheckAndGetTranslateData(out string errorMessage)
        {
            errorMessage = string.Empty;
            bool isDoTranslte = false;
            TranslatedData transData = null;
            if (!_dataProvider.Get(_source.ID, out transData))
            {
                isDoTranslte = true;
            }
            else
            {
                //Check if modify time is newer than translate cache
                if (transData.TranslateTime < _source.ModifyTimeUtc.ToLocalTime()
                    || transData.LastExportMode != _exportMode)
                {
                    isDoTranslte = true;
                }
            }

            if (isDoTranslte)
            {
                if (JobStatus != ExportJobStatus.Cancelling)
                {
                    // Cleared first, so a failed translation returns null rather than the stale
                    // cached entry.
                    transData = null;
                    JobStatus = ExportJobStatus.Translating;
                    if (_translate())
                    {
                        // _translate has already stored the new entry through
                        // _dataProvider.Update, so this read picks up the copied file paths.
                        _dataProvider.Get(_source.ID, out transData);
                    }
                }
            }

            return transData;
        }

        protected virtual IEnumerable<Guid> AddPlayer(IEnumerable<Guid> playerIDs)
        {
            // Skips IDs already present, so duplicates in the input or across merges are added
            // once; only the newly added IDs are returned.
            List<Guid> IDs = new List<Guid>();
            lock (_playerLocker)
            {
                foreach (var id in playerIDs)
                {
                    if (!_exportPlayers.Contains(id))
                    {
                        _exportPlayers.Add(id);
                        IDs.Add(id);
                    }
                }
            }

            return IDs;
        }

        protected IEnumerable<Guid> RemoveAllPlayers()
        {
            List<Guid> players = null;
            lock (_playerLocker)
            {
                players = _exportPlayers.ToList();
                _exportPlayers.Clear();
            }
            
            // Set after the player lock is released, so JobStatusChanged handlers never run while
            // _playerLocker is held.
            JobStatus = ExportJobStatus.Cancelling;

            return players;
        }

        protected virtual IEnumerable<Guid> RemovePlayer(IEnumerable<Guid> playerIDs)
        {
            List<Guid> IDs = new List<Guid>();
            lock (_playerLocker)
            {
                foreach (var id in playerIDs)
                {
                    // The Contains check keeps IDs that were never in the job out of the returned
                    // list.
                    if (_exportPlayers.Contains(id) && _exportPlayers.Remove(id))
                    {
                        IDs.Add(id);
                    }
                }
            }

            // An empty list, whether emptied by this call or earlier, moves the job to Cancelling;
            // setting it again raises no further event.
            if (_exportPlayers.Count == 0)
            {
                JobStatus = ExportJobStatus.Cancelling;
            }

            return IDs;
        }

        /// <summary>
        /// Subclasses extend these parameters, as the cloud job does by adding its server settings.
        /// </summary>
        protected virtual TranslateParams _create_translate_parameters()
        {
            //不使用source 是為了不讓translator的code去影響目前編輯著的playlist
            //using playlist manager 拿出來獨立的playlist
            return new TranslateParams()
            {
                Playlist = PlaylistManager.GetInstance().GetCompletePlaylist(_source.ID),
                ExportMode = _exportMode,
                PlaylistZennolixName = _source.GetPlaylistCacheFolderName()
            };
        }
        
        #endregion

        #region private
        /// <summary>
        /// Translates the playlist and copies the output into a new timestamped subfolder of the
        /// playlist's cache folder. It records the result, then deletes every other subfolder.
        /// Returns false if translation or a file copy fails, or an exception is thrown.
        /// </summary>
        private bool _translate()
        {
            TranslateParams p = _create_translate_parameters();

            string explainTextU;
            TranslateResult trResult = new TranslateResult();
            if(PlaylistBaseTranslator.Translate(p, ref trResult, out explainTextU))
            {
                try
                {
                    // Local time as 14 digits, year down to second. It contains only digits, so
                    // the lower-cased folder-name comparison below matches it exactly.
                    string tmpPath = DateTime.Now.ToString("yyyyMMddHHmmss");
                    Uri cachePath = _get_cache_path(_source);
                    // Output goes to DataDir/Sync/<playlist cache folder name>/<timestamp>.
                    Uri exportDataPath = new Uri(System.IO.Path.Combine(cachePath.LocalPath, tmpPath));

                    List<TransFileInfo> pScriptFiles = null;
                    List<TransFileInfo> pContentFiles = null;

                    // When either copy fails, nothing is recorded and the old cache folders are
                    // kept. The method returns false in that case.
                    if (_copy_file(trResult.ScriptFiles, exportDataPath, out pScriptFiles)
                        && _copy_file(trResult.ContentFiles, exportDataPath, out pContentFiles))
                    {
                        // Built from the copied paths, not the translator's output paths, so later
                        // uploads read from the cache folder.
                        TranslateResult r = new TranslateResult()
                        {
                            ScriptFiles = pScriptFiles.ToArray(),
                            ContentFiles = pContentFiles.ToArray(),
                            ContentDir = trResult.ContentDir
                        };

                        // Recorded before old folders are pruned; Update also carries file IDs and
                        // ETags over from the previous entry for content files that have not
                        // changed.
                        _dataProvider.Update(_source, r, _exportMode);

                        // Deletes every sibling folder and keeps only the one just written; this
                        // runs only after the new entry is recorded.
                        var subDirList = Directory.GetDirectories(cachePath.LocalPath);
                        foreach(var dir in subDirList)
                        {
                            var dirInfo = new DirectoryInfo(dir);
                            if(dirInfo.Name.ToLower() != tmpPath)
                            {
                                DirectoryIO.Delete(dir);
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                catch(Exception ex)
                {
                    // The exception text goes only into the local explanation; the caller just
                    // sees false.
                    explainTextU = ex.ToString();
                    return false;
                }
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Throws ArgumentNullException for a null playlist. Otherwise the path depends only on the
        /// data directory and the playlist's cache folder name, so repeated calls return the same
        /// path.
        /// </summary>
        private Uri _get_cache_path(IPlaylist plst)
        {
            if(plst == null)
            {
                throw new ArgumentNullException();
            }

            return new Uri(System.IO.Path.Combine(Manager.Settings.GetInstance().DataDir, DIR_CACHE_DATA_ROOT, plst.GetPlaylistCacheFolderName()));
        }

        /// <summary>
        /// Copies each local translated file into destPath under its translated name and returns
        /// the new locations. Entries whose TransedValue is an absolute URI are left out of the
        /// output, and video files keep their source path without being copied. It stops with false
        /// at the first failed copy, leaving outputFiles partly filled.
        /// </summary>
        private bool _copy_file(
            IEnumerable<TransFileInfo> srcFile,
            Uri destPath,
            out List<TransFileInfo> outputFiles
        )
        {
            outputFiles = new List<TransFileInfo>();
            
            // Created on demand; the script and content copies both target this folder, so the
            // second call finds it already there.
            if (!Directory.Exists(destPath.LocalPath))
            {
                Directory.CreateDirectory(destPath.LocalPath);
            }

            foreach (TransFileInfo info in srcFile)
            {
                if (!Uri.IsWellFormedUriString(info.TransedValue, UriKind.Absolute))
                {
                    if (_is_video_file(info.SourceFile))
                    {
                        // Videos are listed at their original location and are not copied into the
                        // cache folder.
                        outputFiles.Add(new TransFileInfo(info.SourceFile, info.TransedValue));
                    }
                    else
                    {
                        var destFile = Path.Combine(destPath.LocalPath, info.TransedValue);
                        using (CopyFileExecutor cpExec = new CopyFileExecutor(this, info.SourceFile, destFile, true))
                        {
                            if (!cpExec.CopyFile())
                                return false;
                        }

                        // The output pairs the copied path with the unchanged translated name.
                        outputFiles.Add(new TransFileInfo(destFile, info.TransedValue));
                    }
                }
            }

            return true;
        }

        private bool _is_video_file(string file)
        {
            // Lower-cases and strips the leading dot, so "Clip.MP4" becomes "mp4" for the lookup
            // in the supported video extensions.
            var ext = Path.GetExtension(file).ToLower();
            if (ext.StartsWith(".")) ext = ext.Substring(1);
            return Model.Playloops.VideoPlayitem.SupportFileExtension.Contains(ext);
        }
        #endregion
    }     
}
