/*
 * Keeps a process-wide catalog of task templates keyed by UUID. It fills the catalog from the
 * system template folder and the user template folder, then keeps it current by watching the user
 * folder for .tsk changes. Startup clears both maps and starts one background task that loads each
 * file and reports a percent through TemplateLoadProgressChanged. If that task ends without a
 * fault, it sets IsLoaded, raises TemplateLoadCompleted and only then creates the watcher. Watcher
 * events go to thread-pool tasks that update the catalog under one lock and raise TemplateChanged.
 * Close cancels a running load, waits for it, then disposes the watcher and empties both maps.
 */
using System;
using System.IO;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// Carries a template id inside a nested struct; the constructor can write Information.id
    /// directly because Information is a field, not a property.
    /// </summary>
    public class UpdateThumbnailEventArgs : System.EventArgs
    {
        public StructInformation Information;
        public UpdateThumbnailEventArgs(Guid id) { Information.id = id; }

        public struct StructInformation
        {
            public Guid id;
        }
    }

    
    public class TemplateLoadProgressUpdateEventArgs : System.EventArgs
    {
        public int TotalTemplateCount { get; set; }
        public int LoadedTemplateCount { get; set; }
        public Model.TaskFileInfo LoadItem { get; set; }
        /// <summary>
        /// Formats loaded over total, e.g. index 3 and total 8 give "3 / 8".
        /// </summary>
        public string Progress
        {
            get
            {
                return LoadedTemplateCount.ToString() + " / " + TotalTemplateCount.ToString();
            }
        }
        public TemplateLoadProgressUpdateEventArgs(int index, int total, Model.TaskFileInfo item)
        {
            TotalTemplateCount = total;
            LoadedTemplateCount = index;
            LoadItem = item;
        }
    }
    public class TemplateChangedEventArgs:System.EventArgs
    {
        public enum TemplateChangedType
        {
            Added,Modified,Deleted
        }
        public Guid TemplateID { get; internal set; }
        public TemplateChangedType ChangedType { get; internal set; }

    }

    public class TemplateProvider
    {
        /// <summary>
        /// The Lazy in c_Instance creates the instance on the first call and returns that same
        /// object afterwards.
        /// </summary>
        public static TemplateProvider GetInstance()
        {
            return TemplateProvider.c_Instance.Value;
        }

        /// <summary>
        /// Startup sets this false and the load continuation sets it true once the load task ends
        /// without a fault; Close reads it to decide whether it must cancel and wait.
        /// </summary>
        public bool IsLoaded { get; private set; }

        private System.Threading.CancellationTokenSource _cancelSrc = new System.Threading.CancellationTokenSource();
        private Task _loadTask;
        private System.IO.FileSystemWatcher _userTemplateWatcher;

        /// <summary>
        /// Every loaded template, system and user alike, keyed by UUID; entries whose UUID is
        /// Guid.Empty are never stored here.
        /// </summary>
        private ConcurrentDictionary<Guid, Model.TaskFileInfo> _listTemplates = new ConcurrentDictionary<Guid, Model.TaskFileInfo>();
        /// <summary>
        /// Holds only templates read from the user folder, mapping each UUID to its file; Templates
        /// uses it to rank user templates first, and the watcher uses it to find a deleted file's
        /// UUID by path.
        /// </summary>
        private ConcurrentDictionary<Guid, System.IO.FileInfo> _dicUserTemplateFileInfo = new ConcurrentDictionary<Guid, System.IO.FileInfo>();

        /// <summary>
        /// Serializes watcher-driven updates so two change tasks never edit the maps at once; the
        /// initial load does not take this lock.
        /// </summary>
        private object _lockObject = new object();
        public event TemplateLoadCompletedEventHandler TemplateLoadCompleted;
        public event TemplateLoadProgressChangeEventHandler TemplateLoadProgressChanged;
        public EventHandler<TemplateChangedEventArgs> TemplateChanged;

        public IEnumerable<Model.TaskFileInfo> Templates
        {
            get
            {
                // Sorts on every enumeration. Descending on a bool puts true first, so empty
                // layouts come first, then user templates, then the rest, each ordered by Name and
                // then ZoneCount. The query is lazy, so it reflects the maps at the moment it is
                // enumerated.
                return _listTemplates.Select(p => p.Value)
                                     .OrderByDescending(x => x.IsEmptyLayout)
                                     .ThenByDescending(x => _dicUserTemplateFileInfo.ContainsKey(x.UUID))
                                     .ThenBy(x => x.Name)
                                     .ThenBy(x => x.ZoneCount)
                                     .AsEnumerable();
            }
        }
        public bool GetTemplate(Guid id, out Model.TaskFileInfo tskInfo)
        {
            // Returns false with tskInfo null when the id is not in the catalog.
            return _listTemplates.TryGetValue(id, out tskInfo);
        }

        public void Startup()
        {
            // Resetting IsLoaded first lets _load_templates start a new load task even after an
            // earlier load finished.
            IsLoaded = false;
            _load_templates();
        }
        public void Close()
        {
            // A finished load needs no cancel. Otherwise the token is cancelled, but the loop
            // checks it only after each file, so the current file still loads before the wait
            // ends.
            if (IsLoaded == false)
            {
                _cancelSrc.Cancel();
                // IsLoaded is set only when the load finishes without a fault, so the wait also
                // ends once the load task is over, or when no load was started.
                SpinWait.SpinUntil(() => IsLoaded || _loadTask == null || _loadTask.IsCompleted);
            }
            if (this._userTemplateWatcher != null)
            {
                this._userTemplateWatcher.Dispose();
            }
            if (this._listTemplates.Count > 0)
            {
                this._listTemplates.Clear();
            }
            if (this._dicUserTemplateFileInfo.Count > 0)
            {
                this._dicUserTemplateFileInfo.Clear();
            }
            Model.TaskFileInfo.ReleaseCache();
        }
        void _userTemplateWatcher_OnChanged(object sender, FileSystemEventArgs e)
        {
            // Moves the work off the watcher's callback. Deleted events also arrive here and are
            // told apart by ChangeType.
            Task.Factory.StartNew(() =>
            {
                _invoke_user_template_changed(e.ChangeType, e.FullPath);
            });
        }
        void _userTemplateWatcher_OnRenamed(object sender, RenamedEventArgs e)
        {
            // The new path of a renamed file is handled like a created or changed file.
            Task.Factory.StartNew(() =>
            {
                _invoke_user_template_changed(e.ChangeType, e.FullPath);
            });
        }
        void _invoke_user_template_changed(WatcherChangeTypes changeType,string filepath)
        {
            // Change tasks can run in parallel; the lock makes each one finish its read, map
            // updates and event before the next starts.
            lock (_lockObject)
            {
                // An IOException anywhere in the handling is swallowed, so that change is lost
                // until the watcher reports the file again.
                try
                {
                    var f_info = new FileInfo(filepath);
                    switch (changeType)
                    {
                        case WatcherChangeTypes.Created:
                        case WatcherChangeTypes.Changed:
                        case WatcherChangeTypes.Renamed:
                            {
                                //skip dup
                                if (_dicUserTemplateFileInfo.Any(kvp => kvp.Value.FullName == f_info.FullName &&
                                                                        kvp.Value.LastWriteTimeUtc == f_info.LastWriteTimeUtc))
                                {
                                    // Path and last-write time both match a recorded user file, so
                                    // this event repeats one already handled; a save that moves
                                    // the write time passes through.
                                    return;
                                }

                                //skip while the file is still locked
                                if (CommonAPIs.IsFileLocked(f_info, false) == true)
                                {
                                    // Nothing retries here; the file is picked up only when the
                                    // watcher raises another event for it.
                                    return;
                                }
                                // Waits a second before reading. This happens inside the lock, so
                                // every queued change waits as well.
                                Thread.Sleep(1000);
                                
                                var str_loadmsg = string.Empty;
                                var newTempInfo = Model.TaskFileInfo.LoadSysTask(f_info.FullName, out str_loadmsg);
                                // Files that fail to load or carry an empty UUID are ignored and
                                // raise no event.
                                if (newTempInfo != null && newTempInfo.UUID != Guid.Empty)
                                {
                                    var newTemplate = true;
                                    // The update delegate runs only when the UUID already exists,
                                    // so newTemplate turning false marks the event Modified, while
                                    // a first-seen UUID gives Added. A copied or renamed file
                                    // reusing a known UUID replaces that entry.
                                    _listTemplates.AddOrUpdate(newTempInfo.UUID, newTempInfo, (key, oldvalue) =>
                                    {
                                        oldvalue = newTempInfo;
                                        newTemplate = false;
                                        return oldvalue;
                                    });
                                    // Records the file for this UUID so that later deletes by path
                                    // and the duplicate check can find it.
                                    _dicUserTemplateFileInfo.AddOrUpdate(newTempInfo.UUID, f_info, (key, oldvalue) => oldvalue = f_info);
                                    //Invoke event
                                    if (TemplateChanged != null)
                                    {
                                        TemplateChanged(this, new TemplateChangedEventArgs()
                                        {
                                            TemplateID = newTempInfo.UUID,
                                            ChangedType = newTemplate ? TemplateChangedEventArgs.TemplateChangedType.Added :
                                                                        TemplateChangedEventArgs.TemplateChangedType.Modified
                                        });
                                    }
                                }
                            }
                            break;
                        case WatcherChangeTypes.Deleted:
                            {
                                // Finds the UUID by matching the recorded path case-insensitively.
                                // With no match, FirstOrDefault yields Guid.Empty, both removals
                                // find nothing, and a Deleted event is still raised with
                                // Guid.Empty.
                                var id = _dicUserTemplateFileInfo.Where(kvp => kvp.Value.FullName.Equals(filepath, StringComparison.InvariantCultureIgnoreCase))
                                                                 .Select(kvp => kvp.Key)
                                                                 .FirstOrDefault();

                                Model.TaskFileInfo removeTemplate;
                                _listTemplates.TryRemove(id, out removeTemplate);


                                FileInfo removeFile;
                                _dicUserTemplateFileInfo.TryRemove(id, out removeFile);
                                //Invoke event
                                if (TemplateChanged != null)
                                {
                                    TemplateChanged(this, new TemplateChangedEventArgs()
                                    {
                                        TemplateID = id,
                                        ChangedType = TemplateChangedEventArgs.TemplateChangedType.Deleted
                                    });
                                } 
                            }
                            break;
                    }
                }
                catch (IOException) { }
            }
        }

        /// <summary>
        /// Clears both maps and starts the background load. When the system folder is missing it
        /// returns before that, leaving _loadTask null, IsLoaded false and no watcher.
        /// </summary>
        private void _load_templates()
        {
            //If the system template dir doesn't exist,treat it as run in dev machine,skip loading.
            if (Directory.Exists(Settings.GetInstance().SysTemplateDir) == false ) { return; }

            if (this._listTemplates.Count > 0) { this._listTemplates.Clear(); }
            if (this._dicUserTemplateFileInfo.Count > 0) { this._dicUserTemplateFileInfo.Clear(); }

            //內置或使用者範本資料夾
            if (IsLoaded == false)
            {
                // The token goes in both as task state, for the loop to poll, and as the StartNew
                // token, so a cancel before the task starts means the body never runs.
                _loadTask = Task.Factory.StartNew((o) =>
                {
                    var cancelToken = ((System.Threading.CancellationToken)o);
                    var sys_dir_info = new DirectoryInfo(Settings.GetInstance().SysTemplateDir);
                    // System files are listed before user files, and TryAdd keeps the first entry
                    // for a UUID, so a user file reusing a system UUID does not replace it in the
                    // catalog.
                    var task_file_infos = new List<FileInfo>(sys_dir_info.GetFiles());
                    //建立使用者範本資料夾。
                    if (Directory.Exists(Settings.GetInstance().UserTemplateDir) == false)
                    {
                        // A folder created here is empty, so only the else branch adds user files.
                        Directory.CreateDirectory(Settings.GetInstance().UserTemplateDir);
                    }
                    else
                    {
                        var user_dir_info = new DirectoryInfo(Settings.GetInstance().UserTemplateDir);
                        task_file_infos.AddRange(user_dir_info.GetFiles());
                    }


                    var loadedTemplateNumber = 0;
                    var templateNumber = task_file_infos.Count();
                    foreach (var file_info in task_file_infos)
                    {
                        var str_loadmsg = string.Empty;
                        var tskfileinfo = Model.TaskFileInfo.LoadSysTask(file_info.FullName, out str_loadmsg);
                        if (tskfileinfo != null && tskfileinfo.UUID != Guid.Empty)
                        {
                            this._listTemplates.TryAdd(tskfileinfo.UUID, tskfileinfo);
                            // A file counts as a user template when its full path contains the
                            // user folder path.
                            if (file_info.FullName.Contains(Settings.GetInstance().UserTemplateDir))
                            {
                                this._dicUserTemplateFileInfo.TryAdd(tskfileinfo.UUID, file_info);
                            }

                            loadedTemplateNumber++;
                        }

                        //Invoke event
                        TemplateProvider.TemplateLoadProgressChangeEventHandler handler = TemplateLoadProgressChanged;
                        // Reports an integer percent of files that loaded; e.g. 3 loaded out of 8
                        // gives 300 / 8 = 37. Files that fail are not counted, so the last report
                        // can stay below 100. With no files the loop never runs, so templateNumber
                        // is never zero here.
                        if (handler != null) { handler(this, loadedTemplateNumber * 100 / templateNumber); };
                        // Breaking out lets the task end normally rather than as faulted.
                        if (cancelToken.IsCancellationRequested) { break; }
                    }
                }, _cancelSrc.Token).ContinueWith(prevTask =>
                {
                    // IsCompleted is true for any finished task, so only a fault stops this. A
                    // cancelled run still sets IsLoaded, raises the event and starts the watcher.
                    if (prevTask.IsCompleted && !prevTask.IsFaulted)
                    {
                        IsLoaded = true;
                        if (TemplateLoadCompleted != null) { TemplateLoadCompleted(this, new EventArgs()); }

                        // The watcher exists only from this point on, so user-folder changes made
                        // during the load are not reported. It also sees only .tsk files, while
                        // the initial load read every file.
                        this._userTemplateWatcher = new FileSystemWatcher(Settings.GetInstance().UserTemplateDir, "*.tsk");
                        this._userTemplateWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName |
                                                                 NotifyFilters.LastWrite | NotifyFilters.LastAccess;
                        this._userTemplateWatcher.Changed += _userTemplateWatcher_OnChanged;
                        this._userTemplateWatcher.Created += _userTemplateWatcher_OnChanged;
                        this._userTemplateWatcher.Deleted += _userTemplateWatcher_OnChanged;
                        this._userTemplateWatcher.Renamed += _userTemplateWatcher_OnRenamed;
                        this._userTemplateWatcher.EnableRaisingEvents = true;
                    }
                });
            }
        }

        private class UserTemplateInfo
        {
            public Model.TaskFileInfo TaskFileInfo { get; private set; }
            public System.IO.FileInfo FileInfo { get; private set; }
            public UserTemplateInfo(System.IO.FileInfo fileinfo, Model.TaskFileInfo taskfileinfo)
            {
                this.FileInfo = fileinfo;
                this.TaskFileInfo = taskfileinfo;
            }
        }

        private static Lazy<TemplateProvider> c_Instance = new Lazy<TemplateProvider>(() => new TemplateProvider());
        public delegate void TemplateLoadCompletedEventHandler(object sender, System.EventArgs args);
        /// <summary>
        /// Progress is passed as a plain percent, not as TemplateLoadProgressUpdateEventArgs.
        /// </summary>
        public delegate void TemplateLoadProgressChangeEventHandler(object sender, int progress);
    }

}
