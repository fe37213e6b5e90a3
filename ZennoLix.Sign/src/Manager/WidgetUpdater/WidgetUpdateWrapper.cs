/*
 * StartUpdate builds the list address from the server location, deploy level and list name, shows
 * the download dialog at once and fills it when the list, fetched on a pool thread, arrives back
 * on the caller's synchronization context. From then on the dialog's user actions drive the work.
 * DoUpdate runs _download, which fetches the chosen widgets one at a time into the local folder
 * and hands each file to the provider. CancelUpdate aborts the running transfer and closes the
 * dialog. The dialog reference is the shared state: closing the dialog clears it, and each later
 * step checks it for null. Every batch ends in _on_completed, which updates the dialog and raises
 * InstallerDownloadCompleted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using SAUpdater;

namespace ZennoLix.Sign.Manager.WidgetUpdater
{
    /// <summary>
    /// Drives the widget update: reads the update server's widget list, shows it in the download
    /// dialog, downloads the widgets the user picks one after another and installs each through
    /// the WidgetProvider. The counterpart of SAUpdater's InstallerUpdateWrapper.
    /// </summary>
    public class WidgetUpdateWrapper
    {
        static WidgetUpdateWrapper c_Instance;

        public delegate void InstallerDownloadCompletedHandler(object sender, InstallerDownloadCompleteEventArgs args);
        public event InstallerDownloadCompletedHandler InstallerDownloadCompleted;

        public string UpdateServerLocation { get; set; }
        public string UpdateXmlName { get; set; }
        public string ProductName { get; set; }
        public string ProductCode { get; set; }
        public string ProductVersion { get; set; }
        public int DeployLevel { get; set; }

        private readonly string _localDownloadFolder;
        private readonly WidgetProvider _provider;
        private WidgetDownloadDialog _downloadDialog;
        /// <summary>
        /// The client of the transfer in flight, kept so CancelUpdate can abort it; null between
        /// transfers.
        /// </summary>
        private WebClient _downloadAgent;
        /// <summary>
        /// Folder of the widget list, against which each widget's relative Location is resolved.
        /// </summary>
        private Uri _serverLink;
        /// <summary>
        /// Set by CancelUpdate and read when a transfer throws, so a user cancel is reported as a
        /// cancel rather than as an error.
        /// </summary>
        private bool _cancelled;

        /// <summary>
        /// The first call fixes the download folder and provider; later calls return the same
        /// instance.
        /// </summary>
        public static WidgetUpdateWrapper GetInstance(string localDownloadFolder, WidgetProvider provider)
        {
            if (c_Instance == null)
            {
                c_Instance = new WidgetUpdateWrapper(localDownloadFolder, provider);
            }
            return c_Instance;
        }

        private WidgetUpdateWrapper(string localDownloadFolder, WidgetProvider provider)
        {
            _provider = provider;
            // A null or empty folder falls back to SignApp_WidgetUpdate under the temp path; the
            // folder is only created when a download starts.
            _localDownloadFolder = string.IsNullOrEmpty(localDownloadFolder)
                ? Path.Combine(Path.GetTempPath(), "SignApp_WidgetUpdate")
                : localDownloadFolder;
        }

        /// <summary>
        /// The list is read from {UpdateServerLocation}[{DeployLevel}/]{UpdateXmlName}.
        /// </summary>
        public void StartUpdate(Window topWindow = null)
        {
            // Without a server or a list name nothing opens and nothing is reported.
            if (string.IsNullOrEmpty(UpdateServerLocation) || string.IsNullOrEmpty(UpdateXmlName))
            {
                return;
            }
            // A dialog already open is brought forward instead of opening a second one.
            if (_downloadDialog != null)
            {
                _downloadDialog.Activate();
                return;
            }

            // All trailing slashes are trimmed and one is put back, so Uri resolution appends to
            // the folder instead of replacing its last segment: a location ending in "w//" with
            // DeployLevel 2 and list "list.xml" resolves to ".../w/2/list.xml". A DeployLevel of 0
            // or below adds no segment.
            string server = UpdateServerLocation.TrimEnd('/') + "/";
            if (DeployLevel > 0)
            {
                server += DeployLevel.ToString() + "/";
            }
            Uri xmlUri = new Uri(new Uri(server), UpdateXmlName);
            _serverLink = new Uri(server);
            // Reset for each run so a cancel in an earlier dialog does not mark this run's
            // failures as cancels.
            _cancelled = false;

            _downloadDialog = WidgetDownloadDialog.Create(ProductName, ProductVersion);
            _downloadDialog.ServerLink = _serverLink;
            _downloadDialog.UserActionUpdated += _downloadDialog_UserActionUpdated;
            _downloadDialog.Closed += _downloadDialog_Closed;
            if (topWindow != null)
            {
                _downloadDialog.Owner = topWindow;
            }
            _downloadDialog.Show();

            // FromCurrentSynchronizationContext throws when the calling thread has no
            // synchronization context, so StartUpdate must be called from one that has one, such
            // as the WPF dispatcher thread; the continuation then runs there and may touch the
            // dialog.
            Task.Factory.StartNew(() => WidgetUpdateXmlEntity.LoadFrom(xmlUri)).ContinueWith(lastTask =>
            {
                // The user may have closed the dialog while the list was loading.
                if (_downloadDialog == null)
                {
                    return;
                }
                // Reading Result of a faulted task would rethrow, so a fault is treated like a
                // null from LoadFrom: the dialog gets no entity and the failure message.
                WidgetUpdateXmlEntity entity = lastTask.IsFaulted ? null : lastTask.Result;
                _downloadDialog.UpdateEntity = entity;
                _downloadDialog.CheckFileComplete(entity == null, entity == null ? "Could not load the widget list from the server." : null);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        void _downloadDialog_UserActionUpdated(object sender, WidgetUpdateDialogUserActionEventArgs args)
        {
            switch (args.ActionType)
            {
                case WidgetUpdateDialogUserActionEventArgs.UserAction.DoUpdate:
                    // _download is async void: it returns at its first await and reports its end
                    // only through _on_completed.
                    _download(args.UpdateInfos, args.KeepLatestVersionOnly);
                    break;
                case WidgetUpdateDialogUserActionEventArgs.UserAction.CancelUpdate:
                    // Set before CancelAsync so the exception thrown by the aborted transfer is
                    // reported as a cancel.
                    _cancelled = true;
                    if (_downloadAgent != null && _downloadAgent.IsBusy)
                    {
                        _downloadAgent.CancelAsync();
                    }
                    // Close raises Closed, which unhooks and drops the dialog; a download still
                    // running then finds it null.
                    _downloadDialog.Close();
                    break;
            }
        }

        void _downloadDialog_Closed(object sender, EventArgs e)
        {
            _downloadDialog.UserActionUpdated -= _downloadDialog_UserActionUpdated;
            _downloadDialog.Closed -= _downloadDialog_Closed;
            _downloadDialog.Dispose();
            // Cleared so the next StartUpdate opens a new dialog and pending callbacks skip this
            // one.
            _downloadDialog = null;
        }

        /// <summary>
        /// Runs on the dialog's thread; each await comes back to it, so the dialog is updated
        /// directly. The first failure or a cancel ends the batch.
        /// </summary>
        private async void _download(List<WidgetUpdateInfo> infos, bool keepLatestVersionOnly)
        {
            if (infos == null || infos.Count == 0)
            {
                return;
            }
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(_localDownloadFolder);

            string lastFile = null;
            for (int i = 0; i < infos.Count; i++)
            {
                WidgetUpdateInfo info = infos[i];
                // Only the last segment of Location names the local file; for example,
                // "widgets/clock.zip" becomes "clock.zip" in the download folder, and a file of
                // that name is overwritten.
                string localFile = Path.Combine(_localDownloadFolder, Path.GetFileName(info.Location));
                // Proxy = null sends the request directly, without the system proxy; a new client
                // serves each widget and is disposed when its iteration ends.
                using (var client = new WebClient() { Proxy = null })
                {
                    _downloadAgent = client;
                    // info is declared inside the loop, so each handler reports against its own
                    // widget.
                    client.DownloadProgressChanged += (s, e) =>
                    {
                        if (_downloadDialog != null)
                        {
                            _downloadDialog.DownloadProgressUpdate(info, e.ProgressPercentage);
                        }
                    };
                    try
                    {
                        // An absolute Location is used as it stands; a relative one resolves
                        // against the list folder.
                        await client.DownloadFileTaskAsync(new Uri(_serverLink, info.Location), localFile);
                    }
                    catch (Exception e)
                    {
                        // A failure or cancel ends the whole batch; later widgets are not tried.
                        _downloadAgent = null;
                        _on_completed(InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(_cancelled, _cancelled ? "User cancels the download." : e.Message));
                        return;
                    }
                    _downloadAgent = null;
                }

                // A failed install is reported as an error, not a cancel, and also stops the
                // batch.
                if (!_provider.Update(info, localFile, keepLatestVersionOnly))
                {
                    _on_completed(InstallerDownloadCompleteEventArgs.CreateDownloadFailArgs(false, "Could not install " + info.Name));
                    return;
                }
                lastFile = localFile;
                if (_downloadDialog != null)
                {
                    // The second argument tells whether more widgets follow: with three widgets it
                    // is true after the first two and false after the last.
                    _downloadDialog.DownloadComplete(info, i + 1 < infos.Count);
                }
            }
            // lastFile is the local path of the last widget installed.
            _on_completed(InstallerDownloadCompleteEventArgs.CreateDownloadSuccessArgs(lastFile));
        }

        private void _on_completed(InstallerDownloadCompleteEventArgs args)
        {
            if (_downloadDialog != null)
            {
                _downloadDialog.ShowDownloadProgress = false;
                // A cancel is not shown as an error; on that path CancelUpdate has already closed
                // the dialog.
                if (args.IsFault && !args.IsCancel)
                {
                    _downloadDialog.ErrorMessage = args.Reason;
                }
            }
            // Subscribers hear of every end of a batch, even when the dialog is gone.
            if (InstallerDownloadCompleted != null)
            {
                InstallerDownloadCompleted(this, args);
            }
        }
    }
}
