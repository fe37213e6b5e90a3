/*
 * Wraps a remote signage web service behind an abstract manager. It tracks network and service
 * status, registers a network and a drive for an account, uploads script and media files into
 * drive folders, and rewrites a player's SMIL so that it prefetches new media before the player is
 * re-paired. Subclasses supply Enable, Disable and UpdateLoginStatus, and the base class reports
 * state changes to listeners through events. The network and drive IDs kept in fields are filled
 * by RegisterNetworkAsync or IsAccountExist, and the drive, folder, player and authorization calls
 * below address the service through them. Upload progress, per-file IDs and errors leave only
 * through the file-upload event; the operations themselves return just true or false.
 */
using SignApp.Web.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using static ZennoLix.Weblib.SAWebCheckAccountAuthAdapter;
using static ZennoLix.Weblib.SAWebListDriveAdapter;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Holds the shared IDs and status plus the upload and merge logic, which is built on static
    /// adapter calls. An instance stays attached to the static NetworkChange event from
    /// construction until Close runs, so that event keeps it reachable until then.
    /// </summary>
    public abstract class SAWebServiceManager
    {
        /// <summary>
        /// NetworkStatusChangeEventHandler hands listeners the new NetworkStatus value directly
        /// rather than an EventArgs object.
        /// </summary>
        public delegate void SAWebLoginCompleteEventHandler(object sender, EventArgs args);
        public delegate void SAWebFileUploadStateChangeEventHandler(object sender, SAWebFileUploadStateChangeEventArgs args);
        public delegate void SAWebQueryCompleteEventHandler(object sender, SAWebQueryCompleteEventArgs args);
        public delegate void SAServiceStatusChangedEventHandler(object sender, SAServiceStatusChangedEventArgs args);
        public delegate void NetworkStatusChangeEventHandler(object sender, NetworkStatus e);

        #region Event
        /// <summary>
        /// Raised by OnLoginCompleted, which only a derived class can call; nothing in this class
        /// calls it.
        /// </summary>
        public event SAWebLoginCompleteEventHandler SAWebLoginCompleted;
        /// <summary>
        /// Carries upload and merge progress, per-file IDs and ETags, and error text. It fires on
        /// whatever thread runs the upload, which for UploadFileAsync is a task thread, so UI
        /// listeners have to marshal back themselves.
        /// </summary>
        public event SAWebFileUploadStateChangeEventHandler SAWebFileUploadStatusChanged;
        public event SAWebQueryCompleteEventHandler SAWebQueryCompleted;

        /// <summary>
        /// Fires from SetStatus only when the enabled or connected flag actually flips; a change in
        /// error type or message alone stays silent.
        /// </summary>
        public event SAServiceStatusChangedEventHandler SAServiceStatusChanged;
        /// <summary>
        /// Fires from the InternetStatus setter, and only when the value really changes.
        /// </summary>
        public event NetworkStatusChangeEventHandler NetworkStatusChanged;
        #endregion

        #region Property

        /// <summary>
        /// Changed only through SetStatus, to which every Set* helper below routes.
        /// </summary>
        private WebServiceStatus _serviceStatus;
        private NetworkStatus _networkStatus;
        /// <summary>
        /// Start empty; RegisterNetworkAsync and IsAccountExist assign them directly, and the
        /// drive, folder, player and authorization calls read them.
        /// </summary>
        private string _networkID;
        private string _driveID;
        private string _account;

        /// <summary>
        /// The setters are internal, so only this assembly can assign the values; the registration
        /// code writes the backing fields directly and does not go through these setters.
        /// </summary>
        public string Account { get => _account; internal set => _account = value; }
        public string NetworkID { get => _networkID; internal set => _networkID = value; }
        public string DriveID { get => _driveID; internal set => _driveID = value; }

        public WebServiceStatus ServiceStatus => _serviceStatus;

        /// <summary>
        /// The setter is private and compares first, so repeated notifications carrying the same
        /// state never reach NetworkStatusChanged listeners.
        /// </summary>
        public NetworkStatus InternetStatus
        {
            get => _networkStatus; private set
            {
                if (_networkStatus != value)
                {
                    _networkStatus = value;
                    NetworkStatusChanged?.Invoke(this, _networkStatus);
                }
            }
        }

        #endregion

        #region Abstract Method

        public abstract bool Enable();
        public abstract bool Disable();
        /// <summary>
        /// Called from the network handler each time availability returns, right after
        /// SetServiceConnected, so implementations must cope with repeated calls.
        /// </summary>
        internal abstract void UpdateLoginStatus();

        #endregion

        #region Event Manager

        /// <summary>
        /// Raises SAWebLoginCompleted with an empty EventArgs; when there are no subscribers it
        /// does nothing.
        /// </summary>
        protected virtual void OnLoginCompleted()
        {
            if (SAWebLoginCompleted != null)
            {
                SAWebLoginCompleted.Invoke(this, new EventArgs());
            }
        }

        protected virtual void OnSAWebQueryCompleted(SAWebQueryCompleteEventArgs args)
        {
            // Copying the delegate to a local first means that an unsubscribe on another thread
            // between the null check and the call cannot leave a null to invoke.
            SAWebQueryCompleteEventHandler handler = SAWebQueryCompleted;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        #endregion

        /// <summary>
        /// Starts with empty IDs and a fresh status object, seeds InternetStatus from a one-time
        /// availability check, then listens for system availability changes.
        /// </summary>
        public SAWebServiceManager()
        {
            _account = string.Empty;
            _networkID = string.Empty;
            _driveID = string.Empty;

            _serviceStatus = new WebServiceStatus();

            // No handler can be attached while the constructor is still running, so this
            // assignment only sets the field, even when the value differs from the default.
            InternetStatus = SAWebHelper.IsNetworkAvailable() ? NetworkStatus.Connected : NetworkStatus.Disconnected;

            // The static NetworkChange event keeps a reference to this instance until Close
            // removes the handler.
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
        }

        /// <summary>
        /// Updates InternetStatus first, then the service status. A lost network marks the service
        /// disconnected with NetworkError. A regained network reconnects the service only if it is
        /// enabled, and asks the subclass to refresh its login either way.
        /// </summary>
        private void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            InternetStatus = e.IsAvailable ? NetworkStatus.Connected : NetworkStatus.Disconnected;
            if (!e.IsAvailable)
            {
                SetNetworkErrorStatus();
            }
            else
            {
                // SetServiceConnected changes nothing and returns false when the service is
                // disabled, but UpdateLoginStatus still runs afterwards.
                SetServiceConnected();
                this.UpdateLoginStatus();
            }
        }

        /// <summary>
        /// Detaches the network handler. An override should call this base version so the static
        /// event stops referencing the instance.
        /// </summary>
        public virtual void Close()
        {
            NetworkChange.NetworkAvailabilityChanged -= NetworkChange_NetworkAvailabilityChanged;
        }

        /// <summary>
        /// Leaves IsEnabled as it is and forces IsConnect to false. If the service was already
        /// disconnected, only the error fields change, so no status event fires.
        /// </summary>
        protected void SetNetworkErrorStatus()
        {
            SetStatus(null, false, WebServiceErrorType.NetworkError, "Network is disconnected.");
        }

        /// <summary>
        /// A null reason falls back to the fixed token message; an empty string is kept exactly as
        /// given.
        /// </summary>
        protected void SetServerErrorStatus(string errorReason = null)
        {
            SetStatus(null, false, WebServiceErrorType.ServerError, errorReason == null ? "Could not retrieve new access token from the server." : errorReason);
        }

        /// <summary>
        /// A null isConnected leaves the connected flag as it was, so enabling alone can raise the
        /// status event without touching connectivity.
        /// </summary>
        protected void SetServiceEnabled(bool? isConnected = null)
        {
            SetStatus(true, isConnected, WebServiceErrorType.None, null);
        }

        protected void SetServiceDisable()
        {
            SetStatus(false, false, WebServiceErrorType.None, null);
        }

        /// <summary>
        /// Only an enabled service can be marked connected, and the returned bool tells the caller
        /// whether the request took effect. When the service is disabled, SetStatus is not called,
        /// so the error fields also keep their previous values.
        /// </summary>
        protected bool SetServiceConnected()
        {
            if (_serviceStatus.IsEnabled) { SetStatus(null, true, WebServiceErrorType.None, null); return true; }
            return false;
        }

        /// <summary>
        /// Like SetNetworkErrorStatus, but the caller chooses the error type; the message may be
        /// null.
        /// </summary>
        protected void SetServiceDisconnect(WebServiceErrorType errorType, string errorMessage = null)
        {
            SetStatus(null, false, errorType, errorMessage);
        }

        /// <summary>
        /// The error type and message are overwritten on every call, even with None and null, so
        /// any call clears an earlier error. Null flags mean "leave unchanged". The event fires at
        /// most once, after both flags are written, so listeners see the final combined state.
        /// Example: with enabled true and connected false, a call with (null, true) flips IsConnect
        /// and fires one event; repeating that call fires none.
        /// </summary>
        private void SetStatus(bool? isEnabled, bool? isConnected, WebServiceErrorType errorType = WebServiceErrorType.None, string errorMessage = null)
        {
            this._serviceStatus.ErrorType = errorType;
            this._serviceStatus.ErrorMessage = errorMessage;

            bool isUpdateEvent = false;
            if (isConnected != null && this._serviceStatus.IsConnect != isConnected.Value)
            {
                this._serviceStatus.IsConnect = isConnected.Value;
                isUpdateEvent = true;
            }

            if (isEnabled != null && this._serviceStatus.IsEnabled != isEnabled.Value)
            {
                this._serviceStatus.IsEnabled = isEnabled.Value;
                isUpdateEvent = true;
            }

            if (isUpdateEvent && SAServiceStatusChanged != null)
            {
                SAServiceStatusChanged.Invoke(this, new SAServiceStatusChangedEventArgs(this._serviceStatus));
            }

        }

        #region Signage api


        /// <summary>
        /// Null or empty is failure. Otherwise only the exact text API_OK counts as success, in any
        /// letter case: "api_ok" passes, while "API_OK " with a trailing space does not.
        /// </summary>
        public static bool IsAPIQuerySuccess(string response)
        {
            return !string.IsNullOrEmpty(response) && response.Equals("API_OK", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds a plain http URL: host, drive URI, "/" plus the drive ID, "/root/", the sign
        /// drive folder, then the playlist folder, "/SMIL/media/" and the media name. For example,
        /// drive "d1", folder "promo" and name "a.mp4" end in /d1/root/&lt;sign
        /// folder&gt;/promo/SMIL/media/a.mp4.
        /// </summary>
        public string GetMediaWebPath(string webPlaylistFolderName, string mediaName)
        {
            return "http://" + SAWebConstants.SignageWebHost + SAWebConstants.SignageDriveUri + "/" + _driveID + "/root/" + SAWebConstants.SignDriveFolder + "/" + webPlaylistFolderName + "/SMIL/media/" + mediaName;
        }

        /// <summary>
        /// Checks the IDs synchronously, so that exception reaches the caller directly rather than
        /// through the returned task. The task polls the authorization API until one answer has
        /// Result API_OK and non-null Data, then completes with HasAuthorized, which can be false.
        /// Faults, missing data and other results lead to another try after three seconds, with no
        /// limit on attempts. Thread.Sleep blocks the worker thread while it waits.
        /// </summary>
        internal Task<bool> IsAccountAuthorizedAsync()
        {

            if (string.IsNullOrEmpty(_networkID) || string.IsNullOrEmpty(_driveID))
            {
                throw new Exception($"NetworkID || DriveID is null");
            }

            return Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    var task = SAWebCheckAccountAuthAdapter.CheckAuthorization(_networkID, _driveID);
                    if (task != null && !task.IsFault && task.ResponseData != null)
                    {
                        var authResponse = task.ResponseData;
                        if (authResponse.Result.Equals("API_OK", StringComparison.OrdinalIgnoreCase) && authResponse.Data != null)
                        {
                            return authResponse.Data.HasAuthorized;
                        }
                    }

                    // Wait for 3 secs and check account.
                    Thread.Sleep(3000);
                }
            });
        }

        /// <summary>
        /// Lists the drives of the current network and inspects only the first entry: it must be
        /// authorized, and its account must equal accountToCompare ignoring case. On a match the
        /// method also stores that entry's drive ID in _driveID, so the check has a side effect. An
        /// empty network ID, a fault, no entries or a mismatch all return false and leave _driveID
        /// alone.
        /// </summary>
        protected bool IsAccountExist(string accountToCompare)
        {
            if (string.IsNullOrEmpty(_networkID))
            {
                return false;
            }

            // The request path is the network ID followed by /drives; network "net42" queries
            // "net42/drives".
            var response = SAWebListDriveAdapter.CheckAccountAndDrive(_networkID + "/drives");
            if (response != null && response.ResponseData != null && response.ResponseData.Data != null && response.ResponseData.Data.Count() > 0 && response.ResponseData.Data[0].Authorized)
            {
                var currentAccount = response.ResponseData.Data[0].Account;
                if (!string.IsNullOrEmpty(currentAccount) && string.Equals(currentAccount, accountToCompare, StringComparison.OrdinalIgnoreCase))
                {
                    _driveID = response.ResponseData.Data[0].DriveID;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Inside a task, adds a network and stores the new network ID. It then either reuses an
        /// existing authorized drive for the account or creates one. API failures come back as
        /// error results rather than exceptions. _networkID is overwritten as soon as the network
        /// is added, even if a later step fails.
        /// </summary>
        internal Task<RegisterAccountResult> RegisterNetworkAsync(string networkName, string account, string password)
        {
            // The try only covers creating and starting the task; anything thrown inside the
            // lambda ends up on the returned task instead.
            try
            {
                return Task.Factory.StartNew(() =>
                {
                    // AddNetwork receives the network name and the password; the account is only
                    // used in the drive steps below.
                    var response = SAWebAddNetAdapter.AddNetwork(networkName, password);
                    if (response.IsFault || response.ResponseData == null)
                    {
                        return RegisterAccountResult.CreateErrorResult($"Add network fail.");
                    }

                    if (response.ResponseData.Data == null || string.IsNullOrEmpty(response.ResponseData.Data.NetworkID))
                    {
                        return RegisterAccountResult.CreateErrorResult($"Could not get Net ID. {response.Exception?.ToString()}");
                    }

                    _networkID = response.ResponseData.Data.NetworkID;
                    // When the account already has an authorized first drive, IsAccountExist has
                    // just set _driveID and nothing new is created.
                    if (!this.IsAccountExist(account))
                    {
                        // Creates the drive for the account with the provider string "google"; the
                        // password is not passed to this call.
                        var addDriveResponse = SAWebCreateAccountAdapter.CreateAccount(_networkID, account, "google");
                        if (addDriveResponse == null || addDriveResponse.IsFault || addDriveResponse.ResponseData == null)
                        {
                            return RegisterAccountResult.CreateErrorResult($"Error on add-drive api. ");
                        }

                        if (string.IsNullOrEmpty(addDriveResponse.ResponseData.DriveID))
                        {
                            return RegisterAccountResult.CreateErrorResult($"Could not get drive ID.");
                        }

                        _driveID = addDriveResponse.ResponseData.DriveID;

                        if (addDriveResponse.ResponseData.Message.Equals("drive need auth", StringComparison.InvariantCultureIgnoreCase))
                        {
                            return RegisterAccountResult.CreateSuccessResult(true, "http://" + SAWebConstants.SignageWebHost + SAWebConstants.SignageNetUri + "/" + _networkID + "/drives/" + _driveID + "/AUTH");
                        }
                        else
                        {
                            return RegisterAccountResult.CreateSuccessResult(false);
                        }
                    }
                    else
                    {
                        return RegisterAccountResult.CreateSuccessResult(false);
                    }
                });
            }
            catch
            {
                return null;
            }

        }

        #endregion



        #region Upload



        /// <summary>
        /// Invokes handlers synchronously on the current thread, so an exception thrown by a
        /// handler propagates into the upload or merge that raised it.
        /// </summary>
        private void OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs args)
        {
            if (this.SAWebFileUploadStatusChanged != null)
            {
                this.SAWebFileUploadStatusChanged(this, args);
            }
        }

        /// <summary>
        /// Asks the service to get or create the folder at the given drive-relative path, and
        /// returns its ID plus the access token that callers then pass to their upload, copy and
        /// info calls for that folder. A fault, missing data or any result other than API_OK raises
        /// an error event, logs, leaves both outputs null and returns false.
        /// </summary>
        private bool _prepare_folder(string folderRelativePath, out string folderID, out string token)
        {
            folderID = null;
            token = null;

            var response = SAWebPrepareFolderAdapter.PrepareFolder(_driveID, folderRelativePath);
            if (response.IsFault || response.ResponseData == null || !IsAPIQuerySuccess(response.ResponseData.Result))
            {
                if (response.Exception != null)
                {
                    this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(response.Exception.ToString(), null, response.StatusCode));
                }
                else
                {
                    this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate($"Failed!!! Could not get/create the folder \"{folderRelativePath}\""));
                }
                SignStaticLogger.LogError("Code: " + response.StatusCode.ToString() + ", Error: " + response.Exception?.ToString());
                return false;
            }

            folderID = response.ResponseData.Data.FolderID;
            token = response.ResponseData.Data.AccessToken;
            return true;
        }

        /// <summary>
        /// Checkpoint between remote steps. When cancellation has been requested, it deletes the
        /// given path on the drive and then throws OperationCanceledException; otherwise it returns
        /// at once. The outcome of the delete does not affect the throw.
        /// </summary>
        private void _cancel_upload(CancellationToken cancelToken, string driveID, string pathToDelete)
        {
            if (cancelToken.IsCancellationRequested)
            {
                SignStaticLogger.LogInfo("Cancel upload: " + pathToDelete);
                var responseDel = SAWebDeleteItemAdapter.DeleteItem(_driveID, pathToDelete);
                cancelToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Rewrites the player's current SMIL so it also prefetches the new media and then loads a
        /// swap page. It uploads the merged file into the folder of the player's current channel
        /// index, points the prepare channel at the first new script file, and re-pairs the player
        /// to the merged file. Progress goes out as steps 1 to 4 of 4. Any failure logs and returns
        /// false at once, without undoing steps already done. The cancellation token is used only
        /// for the SMIL upload.
        /// </summary>
        public bool MergeFile(SAWebUploadFileEntity uploadTargetContents, Guid playerID, string playerName, CancellationTokenSource cancelTokenSrc)
        {
            //LOGGING
            SignStaticLogger.LogInfo("Merge file. playerID: " + playerID.ToString() + " ,playerName: " + playerName);
            // An empty player ID ends the method before any network call is made.
            if (playerID == Guid.Empty)
            {
                return false;
            }

            var cancelToken = cancelTokenSrc.Token;
            var response = SAWebGetSmilAdapter.GetSmil(playerID.ToString());
            if (!response.IsFault && response.ResponseRawData != null)
            {
                //LOGGING
                SignStaticLogger.LogInfo("Get A-smil");
                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessPlayerStatusUpdate(1, 4, playerID, "Merging SMIL ..."));

                string orgSmil = response.ResponseRawData;
                int index = 1;
                // Maps generated placeholder names to the full web URLs of the new media. The
                // first media file becomes __urlNew001, the second __urlNew002, and so on; the
                // "000" format keeps at least three digits, so the thousandth would be
                // __urlNew1000.
                var mediaNames = new Dictionary<string, string>();
                foreach (var mediaObj in uploadTargetContents.MediaFiles.Values)
                {
                    // Each URL is built from the drive ID, MediaFolderPath and the file's
                    // TargetName under the drive root.
                    mediaNames.Add("__urlNew" + index.ToString("000"), "http://" + SAWebConstants.SignageWebHost + SAWebConstants.SignageDriveUri + "/" + _driveID + "/root/" + uploadTargetContents.MediaFolderPath + "/" + mediaObj.TargetName);
                    ++index;
                }

                // &lt;layout&gt; 之後插入 region，為了 refresh-webview
                int end = orgSmil.IndexOf("</layout>");
                if (end < 0)
                {
                    //LOGGING
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"</layout>\" missing.");
                    return false;
                }
                // The swap region is one pixel square and placed at z-index -100, so whatever it
                // shows sits behind the other regions.
                string newRegion = "<region xml:id=\"swap_region\" width=\"1px\" height=\"1px\" left=\"100px\" top=\"100px\" z-index=\"-100\" />\n";

                // Inserting at the index of </layout> places the region just before that closing
                // tag, as the last child of the layout.
                orgSmil = orgSmil.Insert(end, newRegion);

                // A-smil 如果有B-smil 沒有的 media 要加入 -> PlayerSwap 才會檢查 smil-cache
                int headEnd = orgSmil.IndexOf("</head>");
                // headEnd limits the URL insertion below to positions inside the head.
                if (headEnd < 0)
                {
                    //LOGGING
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"</head>\" missing.");
                    return false;
                }

                // 在 &lt;state> active 後面插入
                // &lt;url1>http://xxx&lt;/url1>
                // &lt;url2>http://xxx&lt;/url2> ...
                end = orgSmil.IndexOf("<state");
                // The first <state is the anchor; the search for </data> starts from it.
                if (end < 0)
                {
                    //LOGGING
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"<state\" missing.");
                    return false;
                }

                // Finds the first </data> after that <state, so the URLs go into the data block
                // that contains the state element.
                end = orgSmil.IndexOf("</data>", end);
                if (end < 0)
                {
                    //LOGGING
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"</data>\" missing.");
                    return false;
                }

                if (end < headEnd)
                {
                    string newUrls = string.Join("\n", mediaNames.Select(pair =>
                    {
                        return "<" + pair.Key + ">" + pair.Value + "</" + pair.Key + ">";
                    }));

                    orgSmil = orgSmil.Insert(end, newUrls);
                }

                // 在 &lt;seq> 後面插入
                // &lt;prefetch src = "{url1}" expr = "cache('{url1}')" />
                // 新增 par par 為了最後開還原 webview
                end = orgSmil.LastIndexOf("<prefetch");
                // Uses the last <prefetch in the document and then the first </seq> after it, so
                // the new prefetches go after the existing ones and just before that </seq>.
                if (end < 0)
                {
                    //LOGGING
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"<prefetch\" missing.");
                    return false;
                }

                end = orgSmil.IndexOf("</seq>", end);
                if (end < 0)
                {
                    //LOGGING
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"</seq>\" missing.");
                    return false;
                }

                // Each key yields a prefetch whose src and expr use the placeholder in braces, for
                // example <prefetch src="{__urlNew001}" expr="not(smil-cache('{__urlNew001}'))"/>,
                // so a media file is fetched only while it is not cached. The tripled braces in
                // the interpolated string produce one literal brace on each side of the key.
                string newSeq = string.Join("\n", mediaNames.Keys.Select((key) =>
                {
                    return $"<prefetch src=\"{{{key}}}\" expr=\"not(smil-cache('{{{key}}}'))\"/>";
                }));


                // Appends a one-second seq whose expr joins the cache tests with "and", for
                // example smil-cache('{__urlNew001}') and smil-cache('{__urlNew002}'). Its id
                // __allPrefetched is what the new par below begins on. With no media files the
                // expr is empty.
                newSeq += "\n<seq id=\"__allPrefetched\" dur=\"1s\" expr=\"";
                newSeq += string.Join(" and ", mediaNames.Keys.Select((key) =>
                {
                    return $"smil-cache('{{{key}}}')";
                }));
                newSeq += "\" />\n";

                // end is not moved past the insertion, so it still points where newSeq begins.
                orgSmil = orgSmil.Insert(end, newSeq);

                // 加入 refresh-webview
                end = orgSmil.IndexOf("</par>", end);
                // Because the search starts at the start of the inserted block, it finds the first
                // </par> after that block and the original </seq>.
                if (end < 0)
                {
                    //LOGGING
                    SignStaticLogger.LogError("The format of A-smil is wrong . \"</par>\" missing.");
                    return false;
                }
                // Adds 6, the length of "</par>", so the next insert lands after the closing tag
                // rather than before it.
                end += 6;

                //refresh-webview 等 __allPrefetched 完成後再開始播放
                string xml = "\n"
                          + "<par id=\"__prefetchComplete\" begin=\"__allPrefetched.beginEvent + 1s;\" dur=\"indefinite\" restart=\"never\">\n"
                          + "<seq dur=\"indefinite\">\n"
                          + "<ref src=\"http://" + SAWebConstants.SignageWebHost + SAWebConstants.SignageSwapUri + "\" type=\"text/html\" region=\"swap_region\" />\n"
                          + "</seq>\n"
                          + "</par>\n";

                // The inserted par begins one second after __allPrefetched begins, runs
                // indefinitely without restarting, and shows the swap page in swap_region.
                orgSmil = orgSmil.Insert(end, xml);


                // 先存在本地端
                string smilFilePath = Path.GetTempPath() + $"index_{playerID.ToString()}.smil";
                // The merged text goes to index_<playerID>.smil in the user temp folder;
                // StreamWriter creates or overwrites it, so a later merge for the same player
                // replaces it. Any write error is logged and returns false.
                try
                {
                    using (StreamWriter tw = new StreamWriter(smilFilePath))
                    {
                        tw.WriteLine(orgSmil);
                    }
                }
                catch (Exception e)
                {
                    SignStaticLogger.LogError(e.ToString());
                    return false;
                }


                // 取得 A-smil 的儲存資料夾
                var getIndexResponse = SAWebGetPlayerInfo.GetPlayer(_networkID, playerID.ToString());
                // The player's record gives the location of its current channel index; a fault or
                // missing data stops the merge.
                if (getIndexResponse.IsFault || getIndexResponse.ResponseData == null || getIndexResponse.ResponseData.Data == null)
                {
                    //LOGGING
                    SignStaticLogger.LogError("A-smil channel-index is null.");
                    return false;
                }

                //Logger
                SignStaticLogger.LogInfo("Get A-smil channel-index: " + getIndexResponse.ResponseData.Data.ChannelURL);

                var path = getIndexResponse.ResponseData.Data.ChannelURL;
                int startIndex = path.IndexOf("SignageDrive", StringComparison.InvariantCultureIgnoreCase);
                int endIndex = path.LastIndexOf("/");
                path = path.Substring(startIndex, endIndex - startIndex);

                if (string.IsNullOrEmpty(path))
                {
                    //LOGGING
                    SignStaticLogger.LogError("A-smil channel-index format is wrong. Should be SignageDrive/[channel]/SMIL/...");
                    return false;
                }

                // 在線上建立 A-smil 的 folder
                string smilFolderID = string.Empty;
                string smilAccessToken = string.Empty;
                // Gets or creates that folder on the drive to obtain its ID and an access token
                // for the upload. On failure, _prepare_folder has already raised an error event.
                if (!_prepare_folder(path, out smilFolderID, out smilAccessToken))
                {
                    SignStaticLogger.LogError("Could not get A-smil folder id on Web.");
                    return false;
                }

                //LOGGING
                SignStaticLogger.LogInfo("Get A-smil folder id: " + smilFolderID);

                // 上傳至線上儲存位置
                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessPlayerStatusUpdate(2, 4, playerID, "Upload merged SMIL ..."));

                // Uploads the local merged file into the channel-index folder; only IsFault is
                // treated as failure here.
                var smilResponse = SAWebUploadFileAdapter.UploadSmilFile(smilAccessToken, smilFolderID, smilFilePath, cancelToken);
                if (smilResponse.IsFault)
                {
                    SignStaticLogger.LogError("Code: " + smilResponse.StatusCode.ToString() + " , Error: " + smilResponse.Exception?.ToString());
                    return false;
                }
                else
                {
                    //LOGGING
                    SignStaticLogger.LogInfo("Upload A+B smil.");
                }

                // 等 B-smil 準備好，要換 index
                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessPlayerStatusUpdate(3, 4, playerID, "Reset channel index"));
                // Sets the prepare channel to RootFolderPath plus the target name of the first
                // entry in ScriptFiles, passing true as the last argument.
                var prepChannelResponse = SAWebSetPrepareChannelAdapter.SetPrepareChannel(_networkID, _driveID, playerID.ToString(), uploadTargetContents.RootFolderPath + "/" + uploadTargetContents.ScriptFiles.ElementAt(0).Value.TargetName, true);

                if (prepChannelResponse.IsFault)
                {
                    SignStaticLogger.LogError("Code: " + prepChannelResponse.StatusCode.ToString() + ", Error: " + prepChannelResponse.Exception?.ToString());
                    return false;
                }
                else
                {
                    //LOGGING
                    SignStaticLogger.LogInfo("Set prepare_index to B-smil channel.");
                }

                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessPlayerStatusUpdate(4, 4, playerID, "Re-pairing.."));
                // Re-pairing deletes the player and adds it back under the same ID and name, now
                // pointing at path + /index_<playerID>.smil, the same name pattern as the temp
                // file. If the add fails after the delete, the method returns false and the player
                // stays unpaired.
                var delPlayerResponse = SAWebDeletePlayerAdapter.DeletePlayer(playerID.ToString());
                if (delPlayerResponse.IsFault)
                {
                    SignStaticLogger.LogError("Code: " + delPlayerResponse.StatusCode.ToString() + ", Error: " + delPlayerResponse.Exception?.ToString());
                    return false;
                }
                else
                {
                    //LOGGING
                    SignStaticLogger.LogInfo("Unpair player: " + playerID.ToString());
                }

                var addPlayerResponse = SAWebAddPlayerAdapter.AddPlayerByID(_networkID, _driveID, playerID.ToString(), path + "/index_" + playerID.ToString() + ".smil", playerName);
                if (addPlayerResponse.IsFault)
                {
                    SignStaticLogger.LogError("Code: " + addPlayerResponse.StatusCode.ToString() + ", Error: " + addPlayerResponse.Exception?.ToString());
                    return false;
                }
                else
                {
                    //LOGGING
                    SignStaticLogger.LogInfo("Re-pair player: " + playerID.ToString() + " to A+B smil channel index");
                }

            }
            else
            {
                // Reached when fetching the current SMIL faults or returns no raw data.
                SignStaticLogger.LogError("Code: " + response.StatusCode.ToString() + ", Error: " + response.Exception?.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Synchronous upload of a package. Script files go to the root folder and media files to
        /// the media folder. Each file is either copied on the server from an earlier upload with a
        /// matching ETag, or uploaded from the local path given as its dictionary key. If
        /// index.smil already exists at the root, everything goes into a new sibling folder first,
        /// which replaces the old one only after all files have succeeded. Cancellation surfaces as
        /// OperationCanceledException from _cancel_upload.
        /// </summary>
        public bool UploadFile(SAWebUploadFileEntity uploadContents, CancellationTokenSource cancelTokenSrc)
        {
            //LOGGING
            SignStaticLogger.LogInfo("Upload files. NetID: " + this._networkID + ", DriveID: " + this._driveID);

            var cancelToken = cancelTokenSrc.Token;
            // currentCount counts files copied or uploaded so far and is reported against
            // TotalFileCount in each progress event.
            int currentCount = 0;

            string rootFolderPath = uploadContents.RootFolderPath;
            string mediaFolderPath = uploadContents.MediaFolderPath;
            //LOGGING
            SignStaticLogger.LogInfo("File existed. RootFolder: " + rootFolderPath + "\nMediaFolder: " + mediaFolderPath);
            bool isUpstreamChanged = false;

            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, null, "Checking the files on Google drive ..."));

            // 檢查已經存在 "index.smil"
            //LOGGING
            SignStaticLogger.LogInfo("Check file exist: " + uploadContents.RootFolderPath + "/index.smil");
            // An existing index.smil switches the upload to a temporary root. Example: root
            // SignageDrive/shop becomes SignageDrive/shop followed directly by a new GUID with no
            // separator, and media then goes to that folder plus /media, whatever MediaFolderPath
            // said.
            if (SAWebGetItemAdapter.IsItemExists(SAWebGetItemAdapter.CheckItemExistence(_driveID, uploadContents.RootFolderPath + "/index.smil", cancelToken)) == true)
            {
                rootFolderPath = uploadContents.RootFolderPath + Guid.NewGuid().ToString();
                mediaFolderPath = rootFolderPath + "/media";
                //LOGGING
                SignStaticLogger.LogInfo("File existed. Change RootFolder to: " + rootFolderPath + "\nChange MediaFolder to: " + mediaFolderPath);
                isUpstreamChanged = true;
            }

            //Create root folder
            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, null, $"Create the folder: \"{uploadContents.RootFolderPath}\""));
            // From here on a cancellation deletes rootFolderPath: the temporary folder when one
            // was chosen, otherwise the original root itself.
            _cancel_upload(cancelToken, _driveID, rootFolderPath);

            string rootFolderID = string.Empty;
            string rootAccessToken = string.Empty;
            // The root and media folders each get their own ID and token; script calls use the
            // root token and media calls the media token.
            if (!_prepare_folder(rootFolderPath, out rootFolderID, out rootAccessToken))
            {
                return false;
            }
            else
            {
                //LOGGING
                SignStaticLogger.LogInfo("Greate the Root-folder: " + rootFolderPath);
            }
            _cancel_upload(cancelToken, _driveID, rootFolderPath);

            //upload script files
            foreach (var inputFile in uploadContents.ScriptFiles)
            {
                SAWebServiceAdapter<SAWebUploadFileAdapter.SAWebUploadFileRequest, SAWebUploadFileAdapter.SAWebUploadFileResponse>.SAWSResponse copyFileResponse;

                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, inputFile.Key, $"Check the file: \"{Path.GetFileName(inputFile.Key)}\""));
                bool shouldUpload = true;
                // A file with a known server FileID is checked first. When the server ETag equals
                // the stored FileEtag, ignoring case, the server copies that file into the target
                // folder instead of it being uploaded again. A mismatch, a failed info call or a
                // failed or cancelled copy falls through to a normal upload.
                if (!string.IsNullOrEmpty(inputFile.Value.FileID))
                {
                    copyFileResponse = SAWebUploadFileAdapter.GetFileInfo(rootAccessToken, inputFile.Value.FileID, cancelToken);
                    if (!copyFileResponse.IsFault && copyFileResponse.ResponseData != null && !string.IsNullOrEmpty(copyFileResponse.ResponseData.ETag))
                    {
                        //LOGGING
                        SignStaticLogger.LogInfo("Check file e-tag: [server]: " + copyFileResponse.ResponseData.ETag + " [local]: " + inputFile.Value.FileID);
                        if (copyFileResponse.ResponseData.ETag.Equals(inputFile.Value.FileEtag, StringComparison.OrdinalIgnoreCase))
                        {
                            copyFileResponse = SAWebUploadFileAdapter.CopyFile(rootAccessToken, inputFile.Value.FileID, rootFolderID, inputFile.Value.TargetName, cancelToken);
                            if (!copyFileResponse.IsFault && !copyFileResponse.IsCancel)
                            {
                                // Reports the copy's new FileID and ETag under the file's target
                                // name.
                                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessScriptFileInfoUpdate(inputFile.Value.TargetName, copyFileResponse.ResponseData.FileID, copyFileResponse.ResponseData.ETag));
                                //LOGGING
                                SignStaticLogger.LogInfo("Copy file: " + Path.GetFileName(inputFile.Key));
                                shouldUpload = false;
                                ++currentCount;
                            }
                        }
                    }
                    else
                    {
                        //LOGGING
                        SignStaticLogger.LogError("Code: " + copyFileResponse.StatusCode.ToString() + ", Error: " + copyFileResponse.Exception?.ToString());
                    }

                }
                _cancel_upload(cancelToken, _driveID, rootFolderPath);

                if (shouldUpload)
                {
                    this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, inputFile.Key, $"Upload the file: \"{Path.GetFileName(inputFile.Key)}\""));
                    var smilFileResponse = SAWebUploadFileAdapter.UploadSmilFile(rootAccessToken, rootFolderID, inputFile.Key, cancelToken, inputFile.Value.TargetName);

                    // For script files a cancelled response is handled like a fault: the folder is
                    // removed and false is returned.
                    if (!smilFileResponse.IsFault && !smilFileResponse.IsCancel)
                    {
                        this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessScriptFileInfoUpdate(inputFile.Value.TargetName, smilFileResponse.ResponseData.FileID, smilFileResponse.ResponseData.ETag));
                        //LOGGING
                        SignStaticLogger.LogInfo("Upload file: " + Path.GetFileName(inputFile.Key));
                        ++currentCount;
                    }
                    else
                    {
                        // The (0, 0) progress event carries only the removal message. The delete
                        // removes the whole rootFolderPath, including script files already placed
                        // there.
                        this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(0, 0, null, $"Remove the folder: \"{rootFolderPath}\""));

                        SAWebDeleteItemAdapter.DeleteItem(_driveID, rootFolderPath);

                        //LOGGING
                        SignStaticLogger.LogError("Code: " + smilFileResponse.StatusCode.ToString() + ", Error: " + smilFileResponse.Exception?.ToString());
                        if (smilFileResponse.Exception != null)
                        {
                            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(smilFileResponse.Exception.ToString(), null, smilFileResponse.StatusCode));
                        }
                        else
                        {
                            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate($"Failed!!! Could not upload the file \"{Path.GetFileName(inputFile.Key)}\"", inputFile.Key));
                        }

                        return false;
                    }

                    _cancel_upload(cancelToken, _driveID, rootFolderPath);
                }
            }




            //Create media folder
            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, null, $"Create the folder: \"{uploadContents.MediaFolderPath}\""));

            string mediaFolderID = string.Empty;
            string mediaAccessToken = string.Empty;
            // The media folder is prepared only after every script file is in place, so a script
            // failure never creates it.
            if (!_prepare_folder(mediaFolderPath, out mediaFolderID, out mediaAccessToken))
            {
                return false;
            }
            else
            {
                //LOGGING
                SignStaticLogger.LogInfo("Create the Media-folder: " + mediaFolderPath);
            }

            _cancel_upload(cancelToken, _driveID, rootFolderPath);

            //upload media files
            foreach (var inputFile in uploadContents.MediaFiles)
            {
                SAWebServiceAdapter<SAWebUploadFileAdapter.SAWebUploadFileRequest, SAWebUploadFileAdapter.SAWebUploadFileResponse>.SAWSResponse copyFileResponse;

                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, inputFile.Key, $"Check the file: \"{Path.GetFileName(inputFile.Key)}\""));
                bool shouldUpload = true;
                if (!string.IsNullOrEmpty(inputFile.Value.FileID))
                {
                    copyFileResponse = SAWebUploadFileAdapter.GetFileInfo(mediaAccessToken, inputFile.Value.FileID, cancelToken);
                    if (!copyFileResponse.IsFault && copyFileResponse.ResponseData != null && !string.IsNullOrEmpty(copyFileResponse.ResponseData.ETag))
                    {
                        //LOGGING
                        SignStaticLogger.LogInfo("Check file e-tag: [server]: " + copyFileResponse.ResponseData.ETag + " [local]: " + inputFile.Value.FileID);
                        if (copyFileResponse.ResponseData.ETag.Equals(inputFile.Value.FileEtag, StringComparison.OrdinalIgnoreCase))
                        {
                            copyFileResponse = SAWebUploadFileAdapter.CopyFile(mediaAccessToken, inputFile.Value.FileID, mediaFolderID, inputFile.Value.TargetName, cancelToken);
                            if (!copyFileResponse.IsFault && !copyFileResponse.IsCancel)
                            {
                                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessMediaFileInfoUpdate(inputFile.Value.TargetName, copyFileResponse.ResponseData.FileID, copyFileResponse.ResponseData.ETag));
                                //LOGGING
                                SignStaticLogger.LogInfo("Copy file: " + Path.GetFileName(inputFile.Key));
                                shouldUpload = false;
                                ++currentCount;
                            }
                        }
                    }
                    else
                    {
                        //LOGGING
                        SignStaticLogger.LogError("Code: " + copyFileResponse.StatusCode.ToString() + ", Error: " + copyFileResponse.Exception?.ToString());
                    }

                }

                _cancel_upload(cancelToken, _driveID, rootFolderPath);

                if (shouldUpload)
                {
                    this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, inputFile.Key, $"Upload the file: \"{Path.GetFileName(inputFile.Key)}\""));
                    var uploadMediaFileResponse = SAWebUploadFileAdapter.UploadFile(mediaAccessToken, mediaFolderID, inputFile.Key, cancelToken, inputFile.Value.TargetName, null);
                    // For media files only IsFault is a failure. A cancelled response without a
                    // fault is neither counted nor reported, and the following _cancel_upload
                    // throws if the token was cancelled.
                    if (!uploadMediaFileResponse.IsFault)
                    {
                        if (!uploadMediaFileResponse.IsCancel)
                        {
                            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessMediaFileInfoUpdate(inputFile.Value.TargetName, uploadMediaFileResponse.ResponseData.FileID, uploadMediaFileResponse.ResponseData.ETag));
                            //LOGGING
                            SignStaticLogger.LogInfo("Upload file: " + Path.GetFileName(inputFile.Key));
                            ++currentCount;
                        }
                    }
                    else
                    {
                        this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(0, 0, null, $"Remove the folder: \"{rootFolderPath}\""));

                        SAWebDeleteItemAdapter.DeleteItem(_driveID, rootFolderPath);


                        //LOGGING
                        SignStaticLogger.LogError("Code: " + uploadMediaFileResponse.StatusCode.ToString() + ", Error: " + uploadMediaFileResponse.Exception?.ToString());
                        if (uploadMediaFileResponse.Exception != null)
                        {
                            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(uploadMediaFileResponse.Exception.ToString(), null, uploadMediaFileResponse.StatusCode));
                        }
                        else
                        {
                            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate($"Failed!!! Could not upload the file \"{Path.GetFileName(inputFile.Key)}\"", inputFile.Key));
                        }
                        return false;
                    }

                    _cancel_upload(cancelToken, _driveID, rootFolderPath);
                }
            }

            // Swaps in the temporary folder: first the original root is deleted, then the
            // temporary folder is renamed to the last segment of the original path;
            // SignageDrive/shop gives the new name "shop". A failed delete returns false and
            // leaves the temporary folder under its GUID name. A failed rename happens after the
            // original is already gone.
            if (isUpstreamChanged)
            {
                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, null, "Remove old files on Google drive ..."));

                var deleteItemResponse = SAWebDeleteItemAdapter.DeleteItem(_driveID, uploadContents.RootFolderPath);
                if (deleteItemResponse.IsFault || deleteItemResponse.ResponseData == null || !IsAPIQuerySuccess(deleteItemResponse.ResponseData.Result))
                {
                    //LOGGING
                    SignStaticLogger.LogError("Code: " + deleteItemResponse.StatusCode.ToString() + ", Error: " + deleteItemResponse.Exception?.ToString());
                    if (deleteItemResponse.Exception != null)
                    {
                        this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(deleteItemResponse.Exception.ToString(), null, deleteItemResponse.StatusCode));
                    }
                    else
                    {
                        this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate($"Failed!!! Could not remove the old files"));
                    }

                    return false;
                }

                //LOGGING
                SignStaticLogger.LogInfo("Remove old folder: " + uploadContents.RootFolderPath);

                var renameResponse = SAWebRenameItemAdapter.RenameItem(_driveID, rootFolderPath, uploadContents.RootFolderPath.Substring(uploadContents.RootFolderPath.LastIndexOf("/") + 1));
                if (renameResponse.IsFault || renameResponse.ResponseData == null || !IsAPIQuerySuccess(renameResponse.ResponseData.Result))
                {
                    //LOGGING
                    SignStaticLogger.LogError("Code: " + renameResponse.StatusCode.ToString() + ", Error: " + renameResponse.Exception?.ToString());
                    if (renameResponse.Exception != null)
                    {
                        this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(renameResponse.Exception.ToString(), null, renameResponse.StatusCode));
                    }
                    else
                    {
                        this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate($"Failed!!! Could not rename the folder."));
                    }

                    return false;
                }

                //LOGGING
                SignStaticLogger.LogInfo("Rename foler: " + rootFolderPath);
            }

            // One last cancellation check after all remote work.
            _cancel_upload(cancelToken, _driveID, rootFolderPath);

            return true;
        }

        /// <summary>
        /// Same flow as UploadFile, run inside a task and without the log lines; the ETag match is
        /// folded into one condition, and a failing info call is not logged. Passing cancelToken to
        /// StartNew means a task cancelled before it starts never runs. The
        /// OperationCanceledException that _cancel_upload throws with that same token ends the task
        /// in the Canceled state rather than Faulted.
        /// </summary>
        public Task<bool> UploadFileAsync(SAWebUploadFileEntity uploadContents, CancellationTokenSource cancelTokenSrc)
        {
            var cancelToken = cancelTokenSrc.Token;

            return Task.Factory.StartNew(() =>
            {
                int currentCount = 0;

                string rootFolderPath = uploadContents.RootFolderPath;
                string mediaFolderPath = uploadContents.MediaFolderPath;
                bool isUpstreamChanged = false;

                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, null, "Checking the files on Google drive ..."));


                // 檢查已經存在 "index.smil"
                if (SAWebGetItemAdapter.IsItemExists(SAWebGetItemAdapter.CheckItemExistence(_driveID, uploadContents.RootFolderPath + "/index.smil", cancelToken)) == true)
                {
                    rootFolderPath = uploadContents.RootFolderPath + Guid.NewGuid().ToString();
                    mediaFolderPath = rootFolderPath + "/media";
                    isUpstreamChanged = true;
                }

                //Create root folder
                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, null, $"Create the folder: \"{uploadContents.RootFolderPath}\""));
                _cancel_upload(cancelToken, _driveID, rootFolderPath);

                string rootFolderID = string.Empty;
                string rootAccessToken = string.Empty;
                if (!_prepare_folder(rootFolderPath, out rootFolderID, out rootAccessToken))
                {
                    return false;
                }
                _cancel_upload(cancelToken, _driveID, rootFolderPath);

                //upload script files
                foreach (var inputFile in uploadContents.ScriptFiles)
                {
                    SAWebServiceAdapter<SAWebUploadFileAdapter.SAWebUploadFileRequest, SAWebUploadFileAdapter.SAWebUploadFileResponse>.SAWSResponse copyFileResponse;

                    this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, inputFile.Key, $"Check the file: \"{Path.GetFileName(inputFile.Key)}\""));
                    bool shouldUpload = true;
                    if (!string.IsNullOrEmpty(inputFile.Value.FileID))
                    {
                        copyFileResponse = SAWebUploadFileAdapter.GetFileInfo(rootAccessToken, inputFile.Value.FileID, cancelToken);
                        if (!copyFileResponse.IsFault && copyFileResponse.ResponseData != null && !string.IsNullOrEmpty(copyFileResponse.ResponseData.ETag) && copyFileResponse.ResponseData.ETag.Equals(inputFile.Value.FileEtag, StringComparison.OrdinalIgnoreCase))
                        {
                            copyFileResponse = SAWebUploadFileAdapter.CopyFile(rootAccessToken, inputFile.Value.FileID, rootFolderID, inputFile.Value.TargetName, cancelToken);
                            if (!copyFileResponse.IsFault && !copyFileResponse.IsCancel)
                            {
                                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessScriptFileInfoUpdate(inputFile.Value.TargetName, copyFileResponse.ResponseData.FileID, copyFileResponse.ResponseData.ETag));
                                shouldUpload = false;
                                ++currentCount;
                            }
                        }
                    }

                    _cancel_upload(cancelToken, _driveID, rootFolderPath);

                    if (shouldUpload)
                    {
                        this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, inputFile.Key, $"Upload the file: \"{Path.GetFileName(inputFile.Key)}\""));
                        var smilFileResponse = SAWebUploadFileAdapter.UploadSmilFile(rootAccessToken, rootFolderID, inputFile.Key, cancelToken, inputFile.Value.TargetName);
                        // Unlike UploadFile, a script upload that comes back cancelled without a
                        // fault is not a failure here: it is skipped without counting, and the
                        // next _cancel_upload decides whether to stop.
                        if (!smilFileResponse.IsFault)
                        {
                            if (!smilFileResponse.IsCancel)
                            {
                                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessScriptFileInfoUpdate(inputFile.Value.TargetName, smilFileResponse.ResponseData.FileID, smilFileResponse.ResponseData.ETag));
                                ++currentCount;
                            }
                        }
                        else
                        {
                            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(0, 0, null, $"Remove the folder: \"{rootFolderPath}\""));

                            SAWebDeleteItemAdapter.DeleteItem(_driveID, rootFolderPath);

                            if (smilFileResponse.Exception != null)
                            {
                                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(smilFileResponse.Exception.ToString(), null, smilFileResponse.StatusCode));
                            }
                            else
                            {
                                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate($"Failed!!! Could not upload the file \"{Path.GetFileName(inputFile.Key)}\"", inputFile.Key));
                            }
                            return false;
                        }

                        _cancel_upload(cancelToken, _driveID, rootFolderPath);
                    }
                }




                //Create media folder
                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, null, $"Create the folder: \"{uploadContents.MediaFolderPath}\""));

                string mediaFolderID = string.Empty;
                string mediaAccessToken = string.Empty;
                if (!_prepare_folder(mediaFolderPath, out mediaFolderID, out mediaAccessToken))
                {
                    return false;
                }
                _cancel_upload(cancelToken, _driveID, rootFolderPath);

                //upload media files
                foreach (var inputFile in uploadContents.MediaFiles)
                {
                    SAWebServiceAdapter<SAWebUploadFileAdapter.SAWebUploadFileRequest, SAWebUploadFileAdapter.SAWebUploadFileResponse>.SAWSResponse copyFileResponse;

                    this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, inputFile.Key, $"Check the file: \"{Path.GetFileName(inputFile.Key)}\""));
                    bool shouldUpload = true;
                    if (!string.IsNullOrEmpty(inputFile.Value.FileID))
                    {
                        copyFileResponse = SAWebUploadFileAdapter.GetFileInfo(mediaAccessToken, inputFile.Value.FileID, cancelToken);
                        if (!copyFileResponse.IsFault && copyFileResponse.ResponseData != null && !string.IsNullOrEmpty(copyFileResponse.ResponseData.ETag) && copyFileResponse.ResponseData.ETag.Equals(inputFile.Value.FileEtag, StringComparison.OrdinalIgnoreCase))
                        {
                            copyFileResponse = SAWebUploadFileAdapter.CopyFile(mediaAccessToken, inputFile.Value.FileID, mediaFolderID, inputFile.Value.TargetName, cancelToken);
                            if (!copyFileResponse.IsFault && !copyFileResponse.IsCancel)
                            {
                                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessMediaFileInfoUpdate(inputFile.Value.TargetName, copyFileResponse.ResponseData.FileID, copyFileResponse.ResponseData.ETag));
                                shouldUpload = false;
                                ++currentCount;
                            }
                        }

                    }

                    _cancel_upload(cancelToken, _driveID, rootFolderPath);

                    if (shouldUpload)
                    {
                        this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, inputFile.Key, $"Upload the file: \"{Path.GetFileName(inputFile.Key)}\""));
                        var uploadMediaFileResponse = SAWebUploadFileAdapter.UploadFile(mediaAccessToken, mediaFolderID, inputFile.Key, cancelToken, inputFile.Value.TargetName, null);
                        if (!uploadMediaFileResponse.IsFault)
                        {
                            if (!uploadMediaFileResponse.IsCancel)
                            {
                                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessMediaFileInfoUpdate(inputFile.Value.TargetName, uploadMediaFileResponse.ResponseData.FileID, uploadMediaFileResponse.ResponseData.ETag));
                                ++currentCount;
                            }
                        }
                        else
                        {
                            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(0, 0, null, $"Remove the folder: \"{rootFolderPath}\""));

                            SAWebDeleteItemAdapter.DeleteItem(_driveID, rootFolderPath);

                            if (uploadMediaFileResponse.Exception != null)
                            {
                                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(uploadMediaFileResponse.Exception.ToString(), null, uploadMediaFileResponse.StatusCode));
                            }
                            else
                            {
                                this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate($"Failed!!! Could not upload the file \"{Path.GetFileName(inputFile.Key)}\"", inputFile.Key));
                            }
                            return false;
                        }

                        _cancel_upload(cancelToken, _driveID, rootFolderPath);
                    }
                }

                // Same delete-then-rename swap as in UploadFile, with error events but no logging.
                if (isUpstreamChanged)
                {
                    this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateSuccessUIStatusUpdate(currentCount, uploadContents.TotalFileCount, null, "Remove old files on Google drive ..."));

                    var deleteItemResponse = SAWebDeleteItemAdapter.DeleteItem(_driveID, uploadContents.RootFolderPath);
                    if (deleteItemResponse.IsFault || deleteItemResponse.ResponseData == null || !IsAPIQuerySuccess(deleteItemResponse.ResponseData.Result))
                    {
                        if (deleteItemResponse.Exception != null)
                        {
                            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(deleteItemResponse.Exception.ToString(), null, deleteItemResponse.StatusCode));
                        }
                        else
                        {
                            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate($"Failed!!! Could not remove the old files"));
                        }

                        return false;
                    }

                    var renameResponse = SAWebRenameItemAdapter.RenameItem(_driveID, rootFolderPath, uploadContents.RootFolderPath.Substring(uploadContents.RootFolderPath.LastIndexOf("/") + 1));
                    if (renameResponse.IsFault || renameResponse.ResponseData == null || !IsAPIQuerySuccess(renameResponse.ResponseData.Result))
                    {
                        if (renameResponse.Exception != null)
                        {
                            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate(renameResponse.Exception.ToString(), null, renameResponse.StatusCode));
                        }
                        else
                        {
                            this.OnFileUploadStatusUpdate(SAWebFileUploadStateChangeEventArgs.CreateErrorUpdate($"Failed!!! Could not rename the folder."));
                        }

                        return false;
                    }
                }

                return true;
            }, cancelToken);
        }

        #endregion

    }
}
