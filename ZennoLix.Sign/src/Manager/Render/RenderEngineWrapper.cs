/*
 * Keeps Awesomium web views keyed by Guid and does all work on them from one background thread.
 * Callers register an id with Init and push work with DoTask. The thread started by Startup
 * creates each view lazily, pumps WebCore and runs one queued task per view per pass, in queue
 * order. When the awesomium_process working sets pass a limit, Init saves the HTML of the view
 * initialised longest ago to a file, keeps a memento and disposes that view; the next DoTask for
 * that id recreates it, and a reload task writes the saved HTML back. Load and screenshot events
 * go out through the shared NotifyQueue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Awesomium.Core;
using Awesomium.Windows.Forms;

namespace ZennoLix.Sign.Manager.Render
{
    class RenderEngineWrapper
    {
        /// <summary>
        /// Seconds a synchronous DoTask waits: 86400 s is 24 hours.
        /// </summary>
        private static int TIMEOUT_TASK_SYNCHRONOUS = 86400;
        /// <summary>
        /// Limit on the summed working sets of awesomium_process instances: 1024*1024*120 =
        /// 125,829,120 bytes (120 MiB).
        /// </summary>
        private const int MAX_MEMORY_USED_FOR_AWESOMIUM = 1024 * 1024 * 120;

        /// <summary>
        /// File name that Task_Save writes next to the view's local source file and that
        /// Task_Reload reads back.
        /// </summary>
        private static string TMP_INDEX = "tmp_save_index.html";
        /// <summary>
        /// Every view is created at 1920x1080; _resize_webview may change this after a page loads.
        /// </summary>
        private static Size WEBVIEW_INITIALE_SIZE = new Size(1920, 1080);

        /// <summary>
        /// Captured by each WebViewInfo when Init creates it, so it must be set before the first
        /// Init for an id to reach that view.
        /// </summary>
        private static NotifyQueue s_queueNotify = null;
        /// <summary>
        /// Live views by id, read by callers and by the task thread. Entries are removed only in
        /// _release_cache.
        /// </summary>
        private static ConcurrentDictionary<Guid, WebViewInfo> s_mapWebView = new ConcurrentDictionary<Guid, WebViewInfo>();
        /// <summary>
        /// Saved state of views released to free memory; an entry here lets Init bring the id back.
        /// </summary>
        private static ConcurrentDictionary<Guid, WebViewInfoMemento> s_mapToReloadWebViewInfo = new ConcurrentDictionary<Guid, WebViewInfoMemento>();

        /// <summary>
        /// Views already taken out of the map; the task thread detaches their handlers and disposes
        /// them.
        /// </summary>
        private static ConcurrentQueue<WebView> s_queueWebViewToBeRemoved = new ConcurrentQueue<WebView>();

        private static Thread s_threadTask = null;
        /// <summary>
        /// Cleared by Close. The task thread checks it once per pass, then shuts WebCore down.
        /// </summary>
        private static bool s_bRunTaskThread = true;

        private static readonly object initlock = new object();

        /// <summary>
        /// Does nothing while a thread exists. It spins until the new thread is alive before
        /// returning.
        /// </summary>
        public static void Startup()
        {
            if (s_threadTask == null)
            {
                s_bRunTaskThread = true;
                s_threadTask = new Thread(_run);
                s_threadTask.IsBackground = true;
                s_threadTask.Name = "RenderEngineWrapper.Task";
                s_threadTask.Start();
                // waitting until thread started.
                do { } while (!s_threadTask.IsAlive);
            }
        }

        /// <summary>
        /// Blocks until the task thread ends its current pass, shuts WebCore down and exits.
        /// Clearing s_threadTask lets Startup start a new thread later.
        /// </summary>
        public static void Close()
        {
            s_bRunTaskThread = false;
            if (s_threadTask != null)
            {
                // waitting until thread killed.
                do { } while (s_threadTask.IsAlive);
                s_threadTask = null;
            }
        }

        #region Engine Task Thread
        /// <summary>
        /// Registers one use of id. Counts are reference counts: a new entry starts at 1 and an
        /// existing one is incremented. Runs under initlock so memory checks and releases do not
        /// overlap.
        /// </summary>
        public static void Init(Guid id)
        {
            lock (initlock)
            {
                // Awesomium has memory leak problem.
                // We have to release the cache if the we use too much memory
                long totalAwesomiumMemory = 0;
                // Working sets are summed process by process. As soon as the running sum passes
                // the limit, one view is released and the scan stops.
                foreach (var process in Process.GetProcessesByName("awesomium_process"))
                {
                    totalAwesomiumMemory += process.WorkingSet64;
                    if (totalAwesomiumMemory > MAX_MEMORY_USED_FOR_AWESOMIUM)
                    {
                        // Goes oldest LastAccessTime first and skips the id being initialised, so
                        // at most one view is released per call. LastAccessTime is set only in
                        // Init, so the order is by last Init.
                        foreach (var kvp in s_mapWebView.OrderBy((kvp) => kvp.Value.LastAccessTime))
                        {
                            if (kvp.Key != id)
                            {
                                // Saves the view through a synchronous Task_Save on the task
                                // thread, then drops it. If DoTask calls Init again on this
                                // thread, the re-entrant lock lets it through.
                                _release_webview(kvp.Key);
                                break;
                            }
                        }
                        break;
                    }
                }
                WebViewInfo newInfo = new WebViewInfo(new ThreadSafeLinkedList<ProcessingTask>(), s_queueNotify);
                newInfo.Count = 1;
                // Example: the first Init for an id stores a new entry with Count 1; a second Init
                // returns the same entry with Count 2 and queues another Task_Reload.
                WebViewInfo info = s_mapWebView.AddOrUpdate(id, newInfo, (key, oldvalue) => { ++oldvalue.Count; return oldvalue; });

                info.LastAccessTime = DateTime.Now;
                // Queued ahead of later tasks. It does nothing unless a memento exists for id, in
                // which case it restores the saved page.
                info.LinkedListTask.AddFirst(new Task_Reload(id));
            }
        }

        /// <summary>
        /// Only lowers the count; the entry stays until ReleaseCache or a memory release removes
        /// it.
        /// </summary>
        public static void Uninit(Guid id)
        {
            WebViewInfo info;
            if (s_mapWebView.TryGetValue(id, out info))
            {
                --info.Count;
            }
        }

        /// <summary>
        /// The view is dropped only after Task_Save has been handled. Count is forced to 0 so
        /// _release_cache removes the entry even while uses remain; the memento keeps the old
        /// count.
        /// </summary>
        private static void _release_webview(Guid id)
        {
            WebViewInfo info;
            if (s_mapWebView.TryGetValue(id, out info) && DoTask(id, new Task_Save(id)))
            {
                info.Count = 0;
                _release_cache(id);
            }
        }

        /// <summary>
        /// Removes the entry only when its count is 0 or below. Its WebView is handed to the task
        /// thread for disposal rather than disposed here.
        /// </summary>
        private static void _release_cache(Guid id)
        {
            WebViewInfo info;
            if (s_mapWebView.TryGetValue(id, out info) && info.Count <= 0)
            {
                var removed = default(WebViewInfo);
                // Retries until the entry is gone. If another caller has already removed the id,
                // this loop stops.
                while (!s_mapWebView.TryRemove(id, out removed) && s_mapWebView.ContainsKey(id))
                {
                    Thread.Sleep(1);
                }
                // removed stays null when another caller took the entry, so only the caller that
                // removed it queues the view.
                if(removed != null && removed.Webview != null)
                    s_queueWebViewToBeRemoved.Enqueue(removed.Webview);
            }
        }

        /// <summary>
        /// Drops every view whose count is 0 or below, then deletes all saved index files and
        /// forgets the mementos, so released views can no longer be restored.
        /// </summary>
        public static void ReleaseCache()
        {
            foreach (var kvp in s_mapWebView)
            {
                _release_cache(kvp.Key);
            }
            // clear file.
            foreach(var kvp in s_mapToReloadWebViewInfo)
            {
                if (File.Exists(kvp.Value.IndexPath))
                    File.Delete(kvp.Value.IndexPath);
            }
            s_mapToReloadWebViewInfo.Clear();
        }

        /// <summary>
        /// Queues task for id and, if the task is synchronous, waits for it. A released id is
        /// recreated first. Returns false when the id is unknown, when its entry is removed while
        /// waiting, or when the timeout passes.
        /// </summary>
        public static bool DoTask(Guid id, ProcessingTask task)
        {
            if (s_mapToReloadWebViewInfo.ContainsKey(id))
            {
                Init(id);
            }
            WebViewInfo info;
            if (!s_mapWebView.TryGetValue(id, out info))
                return false;

            // focus task
            info.LinkedListTask.AddFirst(task);

            // task is completed if is not a sync task
            if (!task.IsSynchronous)
                return true;

            // waitting task completed
            TimeSpan totime = TimeSpan.FromSeconds(TIMEOUT_TASK_SYNCHRONOUS);
            // Polls every millisecond until the task reports IsHandled.
            Stopwatch sw = Stopwatch.StartNew();
            while (sw.Elapsed < totime)
            {
                Thread.Sleep(1);
                // The entry has gone, for example through _release_cache, so the task will not run
                // and false is returned.
                if (!s_mapWebView.ContainsKey(id)) // remove
                    break;

                if (task.IsHandled) // completed
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A released view counts as loaded while its memento exists, since it can be restored.
        /// </summary>
        public static bool IsLoadedComplete(Guid id)
        {
            WebViewInfo info;
            if (s_mapWebView.TryGetValue(id, out info) && info.IsLoaded)
                return true;
            return s_mapToReloadWebViewInfo.ContainsKey(id);
        }

        /// <summary>
        /// The getter is private. Setting the same value again is allowed; replacing a non-null
        /// queue with a different one throws NotImplementedException.
        /// </summary>
        public static NotifyQueue NotifyQueue
        {
            private get { return s_queueNotify; }
            set
            {
                if (s_queueNotify != value)
                {
                    if (s_queueNotify != null)
                        throw new NotImplementedException();

                    s_queueNotify = value;
                }
            }
        }

        /// <summary>
        /// Body of the task thread. It holds WebCore from Initialize to Shutdown, and views are
        /// created, updated, given tasks and disposed here.
        /// </summary>
        private static void _run()
        {
            // init
            if (!WebCore.IsRunning)
            {
                WebCore.Initialize(new WebConfig { LogLevel = LogLevel.None });
                WebCore.ShuttingDown += WebCore_ShuttingDown;
            }

            // loading perform at least 10 FPS
            TimeSpan totime = TimeSpan.FromMilliseconds(100);
            Stopwatch sw = Stopwatch.StartNew();

            while (s_bRunTaskThread)
            {
                // One pass runs at most one task per view.
                foreach (var kvp in s_mapWebView)
                {
                    WebViewInfo info = kvp.Value;
                    // Views are created on their first pass, before any task runs for them, so the
                    // uri setter in Task_Reload always has a WebView to set Source on.
                    if (info.Webview == null)
                        info.Webview = _create_new_webview();
                    if (info.uri != null)
                    {
                        // While a view with a uri is still loading, WebCore is pumped and that
                        // view's tasks wait for a later pass.
                        if (!info.IsLoaded)
                        {
                            WebCore.Update();
                            Thread.Sleep(1);
                            continue;
                        }

                        //perform at least 10 FPS to rendering page
                        if (sw.Elapsed >= totime)
                        {
                            // The stopwatch is shared by all views, so loaded pages trigger an
                            // update once per 100 ms in total, not once per view.
                            WebCore.Update();
                            sw = Stopwatch.StartNew();
                        }
                    }

                    // Callers add at the front and the tail is taken here, so tasks run in the
                    // order they were queued. Only this thread removes items, so the item read
                    // here is the one removed below.
                    var task = info.LinkedListTask.Last;
                    if (task == null)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    // A Task_Reload can hold up the pass here for every view until its own page
                    // loads.
                    task.DoTask(ref info);
                    info.LinkedListTask.RemoveLast();
                }

                WebView needRemove = null;
                // Handlers are detached before Dispose, so a disposed view raises no more events
                // into this class.
                while (s_queueWebViewToBeRemoved.TryDequeue(out needRemove))
                {
                    var imgSurface = needRemove.Surface as ImageSurface;
                    if (imgSurface != null)
                        imgSurface.Updated -= _ImageSurface_Updated;
                    needRemove.LoadingFrameComplete -= _Webview_LoadingFrameComplete;
                    needRemove.Dispose();
                }

                // Sleeps 100 ms when no views exist and 1 ms otherwise.
                if (s_mapWebView.IsEmpty == true)
                {
                    Thread.Sleep(100); // 10 FPS
                    continue;
                }
                Thread.Sleep(1);  // 60~120 FPS
            }

            //uninit
            WebCore.ShuttingDown -= WebCore_ShuttingDown;
            WebCore.Shutdown();
        }

        /// <summary>
        /// Every view renders into an ImageSurface, so page repaints raise _ImageSurface_Updated.
        /// Each view gets its own session with default preferences and starts with no source.
        /// </summary>
        private static WebView _create_new_webview()
        {
            // image surface
            var imgSurface = new ImageSurface();
            imgSurface.Updated += _ImageSurface_Updated;

            // webview
            var webview = WebCore.CreateWebView(WEBVIEW_INITIALE_SIZE.Width, WEBVIEW_INITIALE_SIZE.Height, WebCore.CreateWebSession(new WebPreferences()));
            webview.Surface = imgSurface;
            webview.Source = null;
            webview.LoadingFrameComplete += _Webview_LoadingFrameComplete;
            return webview;
        }

        /// <summary>
        /// Rethrows the error that WebCore reports on shutdown.
        /// </summary>
        private static void WebCore_ShuttingDown(object sender, CoreShutdownEventArgs e)
        {
            throw e.Exception;
        }

        /// <summary>
        /// Finds the view that owns this surface; FirstOrDefault yields Guid.Empty with a null
        /// value when none matches, which is why both are checked. Nothing is sent while the page
        /// loads. The image is sent as a clone, so the receiver holds its own copy.
        /// </summary>
        private static void _ImageSurface_Updated(object sender, SurfaceUpdatedEventArgs e)
        {
            // find info
            var kvpInfo = s_mapWebView.FirstOrDefault((kvp) => kvp.Value.Webview != null && kvp.Value.Webview.Surface == sender);
            if (kvpInfo.Value == null || Guid.Empty == kvpInfo.Key)
                return;

            var info = kvpInfo.Value;
            if (!info.IsLoaded)
                return;

            var imgsurface = info.Webview.Surface as ImageSurface;
            if (imgsurface != null && imgsurface.Image != null)
            {
                info.SendMsgNotify(new MsgNotify(kvpInfo.Key, MsgNotify.WrapperNotify.ScreenshotUpdated) { Param = imgsurface.Image.Clone() });
            }
        }

        /// <summary>
        /// Only main-frame loads count. When the document is ready, the view is resized from the
        /// body attributes before LoadCompleted is sent, so listeners see the final size.
        /// </summary>
        private static void _Webview_LoadingFrameComplete(object sender, FrameEventArgs e)
        {
            if (!e.IsMainFrame)
                return;

            // find info
            var kvpInfo = s_mapWebView.FirstOrDefault((kvp) => kvp.Value.Webview == sender);
            if (kvpInfo.Value == null || Guid.Empty == kvpInfo.Key)
                return;

            var id = kvpInfo.Key;
            var info = kvpInfo.Value;

            if (info.Webview.IsDocumentReady)
            {
                #region Check if re-size needed
                _resize_webview(ref info);
                #endregion

                info.SendMsgNotify(new MsgNotify(id, MsgNotify.WrapperNotify.LoadCompleted));
            }
        }

        /// <summary>
        /// Resizes the view to the width and height attributes on &lt;body&gt;. If an attribute is
        /// missing or not a positive number, the size is left as it is.
        /// </summary>
        private static void _resize_webview(ref WebViewInfo info)
        {
            using (JSObject doc = (JSObject)info.Webview.ExecuteJavascriptWithResult(@"document.body"))
            {
                if (doc == null)
                {
                    info.Webview.GetLastError();
                    return; // loading document not completed, retry later
                }

                int webviewW, webviewH;
                // Example: <body width="800" height="600"> on a 1920x1080 view resizes it to
                // 800x600; width="auto" fails to parse and leaves the size as it is.
                if (!int.TryParse((string)info.Webview.ExecuteJavascriptWithResult(@"document.body.getAttribute(""width"")"), out webviewW)
                    || !int.TryParse((string)info.Webview.ExecuteJavascriptWithResult(@"document.body.getAttribute(""height"")"), out webviewH)
                    || webviewW <= 0 || webviewH <= 0)
                    return;
                // Skips Resize when the size already matches.
                if (info.Webview.Width == webviewW && info.Webview.Height == webviewH)
                    return;
                info.Webview.Resize(webviewW, webviewH);
            }
        }
        #endregion

        #region Nested type: Task_Save

        /// <summary>
        /// Synchronous task that snapshots the page to a file so the view can be disposed and
        /// restored later.
        /// </summary>
        private class Task_Save : ProcessingTask
        {
            private Guid _id;

            public Task_Save(Guid id)
            {
                IsSynchronous = true;
                ID = id;
            }

            private Guid ID
            {
                get { return _id; }
                set { _id = value; }
            }

            #region Override
            internal override void _do_task(ref WebViewInfo info)
            {
                string workingdir = string.Empty;
                using (JSObject doc = (JSObject)info.Webview.ExecuteJavascriptWithResult(@"document"))
                {
                    if (doc != null)
                    {
                        // sceen shot if index document loading has completed.
                        string snapshoot_content = (string)info.Webview.ExecuteJavascriptWithResult(@"document.documentElement.outerHTML");

                        // The file goes into the folder of the view's current source, read as a
                        // local path, under the fixed name TMP_INDEX, and the HTML is written as
                        // UTF-8.
                        workingdir = Path.GetDirectoryName(info.Webview.Source.LocalPath) + @"\" + TMP_INDEX;
                        File.WriteAllText(workingdir, snapshoot_content, Encoding.UTF8);
                    }
                }

                // A memento is recorded only when a file was written; TryAdd keeps any memento
                // already stored for the id.
                if (!string.IsNullOrEmpty(workingdir))
                {
                    // The count and DicElementType are kept for Task_Reload; the dictionary is the
                    // same object, not a copy.
                    s_mapToReloadWebViewInfo.TryAdd(ID, new WebViewInfoMemento { IndexPath = workingdir, Uri = info.uri, Count = info.Count, DicElementType = info.DicElementType });
                }
            }
            #endregion
        }
        #endregion

        #region Nested type: Task_Reload

        /// <summary>
        /// Synchronous task queued by every Init. It acts only when a memento exists for its id.
        /// </summary>
        private class Task_Reload : ProcessingTask
        {
            private Guid _id;

            public Task_Reload(Guid id)
            {
                IsSynchronous = true;
                ID = id;
            }

            private Guid ID
            {
                get { return _id; }
                set { _id = value; }
            }

            #region Override
            internal override void _do_task(ref WebViewInfo info)
            {
                WebViewInfoMemento memento = null;
                // TryRemove means each memento is restored once; a later Task_Reload finds nothing
                // and does nothing.
                if (s_mapToReloadWebViewInfo.TryRemove(ID, out memento))
                {
                    info.Count = memento.Count;
                    info.DicElementType = memento.DicElementType;
                    // Setting uri also navigates, since the setter assigns Webview.Source.
                    info.uri = memento.Uri;
                    // Pumps WebCore on the task thread until the page is ready, so the saved HTML
                    // is written into a loaded document.
                    while (!info.IsLoaded)
                    {
                        WebCore.Update();
                        Thread.Sleep(1);
                    }

                    if (File.Exists(memento.IndexPath))
                    {
                        // Regex.Escape turns backslashes into \\ and line breaks into \n, which a
                        // JavaScript string reads back as they were. Other escapes it adds, such
                        // as \. , are read by JavaScript as the plain character. Single quotes are
                        // escaped by hand because the literal is quoted with them.
                        var escapedHtmlStr = Regex.Escape(File.ReadAllText(memento.IndexPath)).Replace("'", @"\'");
                        // Calling document.write on a page that has finished loading replaces the
                        // whole document with the saved HTML.
                        var js = @"document.write('" + escapedHtmlStr + @"');";
                        info.Webview.ExecuteJavascriptWithResult(js);

                        // Deleted once written back, so each snapshot is used only once.
                        File.Delete(memento.IndexPath);
                    }
                }
            }
            #endregion
        }
        #endregion
    }

    #region ThreadSafeLinkedList
    /// <summary>
    /// List guarded by a reader-writer lock and used as a task queue: producers call AddFirst, and
    /// the task thread reads Last and then calls RemoveLast.
    /// </summary>
    class ThreadSafeLinkedList<T>
    {
        LinkedList<T> m_list = new LinkedList<T>();
        ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();

        public void AddFirst(T t)
        {
            rwLock.EnterWriteLock();
            try
            {
                m_list.AddFirst(t);
            }
            finally
            {
                rwLock.ExitWriteLock();
            }

        }

        public void AddLast(T t)
        {
            rwLock.EnterWriteLock();
            try
            {
                m_list.AddLast(t);
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Returns default(T), which is null for task types, when the list is empty.
        /// </summary>
        public T Last
        {
            get
            {
                rwLock.EnterReadLock();
                try
                {
                    if (m_list.Last != null)
                        return m_list.Last.Value;
                    return default(T);
                }
                finally
                {
                    rwLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Returns false on an empty list instead of throwing, as LinkedList.RemoveLast would.
        /// </summary>
        public bool RemoveLast()
        {
            rwLock.EnterWriteLock();
            try
            {
                if (m_list.Last != null)
                {
                    m_list.RemoveLast();
                    return true;
                }
                return false;
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }
    }
    #endregion

    #region WebViewInfo
    /// <summary>
    /// State of one view: the WebView, its target uri, a use count and its task queue. Callers and
    /// the task thread both read and write it.
    /// </summary>
    class WebViewInfo
    {
        private Uri _uri;
        private WebView _webview;
        private int _count;

        // task
        public ConcurrentQueue<ProcessingTask> QueueTask;
        /// <summary>
        /// Tasks for this view, run by the task thread from the tail.
        /// </summary>
        public ThreadSafeLinkedList<ProcessingTask> LinkedListTask;

        // notify
        private NotifyQueue _queueNotify;

        private DateTime _lastAccessTime = DateTime.MinValue;
        /// <summary>
        /// Carried across a release and restore through WebViewInfoMemento.
        /// </summary>
        public Dictionary<string, string> DicElementType = new Dictionary<string, string>();

        public WebViewInfo(ThreadSafeLinkedList<ProcessingTask> linkedListTask, NotifyQueue queueNotify)
        {
            LinkedListTask = linkedListTask;
            _queueNotify = queueNotify;
        }

        public void SendMsgNotify(MsgNotify msg)
        {
            if (_queueNotify != null)
                _queueNotify.Push(msg);
        }

        #region Property

        /// <summary>
        /// Setting uri also sets Webview.Source, so a WebView must already exist.
        /// </summary>
        public Uri uri
        {
            get { return _uri; }
            set
            {
                _uri = value;
                Webview.Source = value;
            }
        }

        public WebView Webview
        {
            get { return _webview; }
            set { _webview = value; }
        }

        public DateTime LastAccessTime
        {
            get { return _lastAccessTime; }
            set { _lastAccessTime = value; }
        }

        /// <summary>
        /// False until both a uri and a WebView are set; after that, true only when the document is
        /// ready and nothing is loading.
        /// </summary>
        public bool IsLoaded
        {
            get
            {
                if (null == uri || Webview == null)
                    return false;
                return Webview.IsDocumentReady && !Webview.IsLoading;
            }
        }

        /// <summary>
        /// Use count: raised by Init, lowered by Uninit, set to 0 by a memory release and restored
        /// by Task_Reload.
        /// </summary>
        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }
        #endregion
    }

    /// <summary>
    /// State that Task_Save keeps for a released view and Task_Reload consumes: the saved HTML file
    /// path, the uri, the use count and DicElementType.
    /// </summary>
    class WebViewInfoMemento
    {
        public int Count;
        public Uri Uri;
        public string IndexPath;
        public Dictionary<string, string> DicElementType = new Dictionary<string, string>();
    }
    #endregion
}
