/*
 * A single manager object keeps a map of cloud servers keyed by ID, loads their settings from an
 * XML file in the data folder on Start and writes the whole map back after each change. Each entry
 * pairs a server with its status. Status fields change under a lock on the status object, while
 * validation, uploads, reconfiguration and disposal on removal take a per-server lock, so they run
 * one after another for the same server. Validation always runs on background tasks: after loading
 * or adding, every minute for servers whose status is Unknown, and on sign-in for unauthorized
 * servers bound to that account. Until Start sets the data folder, nothing is loaded or saved.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using SignApp.Web.Logger;
using ZennoLix.Weblib.CloudServer;
using ZennoLix.Weblib.CloudServer.AWS;
using ZennoLix.Weblib.ZennoLixCare;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Keeps the configured cloud servers: stores their settings in the data folder, checks each
    /// server's credential, and runs uploads and removals on them, one job per server at a time.
    /// Events carry the server's ID and are raised on worker threads.
    /// </summary>
    public class CloudServerManager
    {
        public delegate void CloudServerEventHandler(Guid serverID);

        /// <summary>
        /// Handlers run synchronously on the raising thread, and some raises happen while that
        /// server's lock is held: validation start, every job step, and configuration changes.
        /// </summary>
        public event CloudServerEventHandler CloudServerStatusChanged;
        public event CloudServerEventHandler CloudServerConfigChanged;
        public event CloudServerEventHandler CloudServerRemoved;

        static readonly string s_ConfigFilename = "CloudServers.xml";
        /// <summary>
        /// Credential files written by this class go in this folder below the data folder, one
        /// "&lt;serverId&gt;.csv" per server.
        /// </summary>
        static readonly string s_CredentialDirName = "credentials";
        /// <summary>
        /// A server that could not be reached is checked again after this long.
        /// </summary>
        static readonly TimeSpan s_RevalidateInterval = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Created lazily on first GetInstance; every call takes c_Lock, so two threads cannot each
        /// create one.
        /// </summary>
        private static CloudServerManager c_Instance;
        private static readonly object c_Lock = new object();

        public static CloudServerManager GetInstance()
        {
            lock (c_Lock)
            {
                if (c_Instance == null)
                {
                    c_Instance = new CloudServerManager();
                }
                return c_Instance;
            }
        }

        private readonly ConcurrentDictionary<Guid, CloudServerInfo> _servers = new ConcurrentDictionary<Guid, CloudServerInfo>();
        /// <summary>
        /// One lock object per server ID, made on first use and kept after the server is removed,
        /// so a later server with the same ID reuses it.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, object> _serverLocks = new ConcurrentDictionary<Guid, object>();
        /// <summary>
        /// Saves come from callers, tasks and the timer; this keeps two of them from writing the
        /// file at once.
        /// </summary>
        private readonly object _saveLock = new object();
        private string _dataDir;
        private string _logDir;
        private Timer _revalidateTimer;

        private CloudServerManager()
        {
            ProductCode = string.Empty;
        }

        /// <summary>
        /// The product code the bucket policy and default bucket names are made from.
        /// </summary>
        internal string ProductCode { get; private set; }

        #region Start / Close

        public void Start(string dataDir, string productCode, string logDir)
        {
            _dataDir = dataDir;
            ProductCode = productCode ?? string.Empty;
            _logDir = logDir;

            Manager.CloudContentManager.GetInstance();
            // Sign-ins trigger re-validation of refused servers; Close unsubscribes.
            ZennoLixCareAuthenticationService.Instance.LoginStatusChanged += _authentication_LoginStatusChanged;

            // An entry whose ID is already in the map is skipped; each added server starts being
            // checked in the background.
            foreach (var property in _load())
            {
                var server = CloudServerFactory.CreateCloudServer(property);
                if (server == null) { continue; }
                var info = new CloudServerInfo(server);
                if (_servers.TryAdd(info.Uuid, info))
                {
                    _validate_async(info.Uuid);
                }
            }
            // The first re-check comes one interval after Start, then once per interval on a timer
            // thread.
            _revalidateTimer = new Timer(_revalidate_unreachable, null, s_RevalidateInterval, s_RevalidateInterval);
        }

        /// <summary>
        /// Order matters: unsubscribe and stop the timer so no new validation starts, save while
        /// the map still holds every server, then dispose and empty it.
        /// </summary>
        public void Close()
        {
            ZennoLixCareAuthenticationService.Instance.LoginStatusChanged -= _authentication_LoginStatusChanged;
            if (_revalidateTimer != null)
            {
                _revalidateTimer.Dispose();
                _revalidateTimer = null;
            }
            _save();
            foreach (var info in _servers.Values)
            {
                info.Server.Dispose();
            }
            _servers.Clear();
        }

        #endregion

        #region Queries

        /// <summary>
        /// Copies of the map's contents at call time; later adds and removals do not show in them.
        /// </summary>
        public IEnumerable<CloudServerInfo> AllCloudServerInfo
        {
            get { return _servers.Values.ToArray(); }
        }

        public CloudServerInfo GetCloudServerInfo(Guid serverID)
        {
            CloudServerInfo info;
            return _servers.TryGetValue(serverID, out info) ? info : null;
        }

        public CloudServerStatus GetCloudServerStatus(Guid serverID)
        {
            var info = GetCloudServerInfo(serverID);
            // A copy, so the caller's values stay fixed while jobs change the live status.
            return info != null ? new CloudServerStatus(info.Status) : null;
        }

        public IEnumerable<CloudServerStatus> AllCloudServerStatus
        {
            get { return _servers.Values.Select(info => new CloudServerStatus(info.Status)).ToArray(); }
        }

        public ICloudServerProperty GetCloudServerProperty(Guid serverID)
        {
            var info = GetCloudServerInfo(serverID);
            return info != null ? info.Server.CurrentConfiguration : null;
        }

        public IEnumerable<ICloudServerProperty> AllCloudServerProperty
        {
            get { return _servers.Values.Select(info => info.Server.CurrentConfiguration).ToArray(); }
        }

        /// <summary>
        /// Reads the server stored in the cloud for the credential in the file; the property
        /// found keeps that file as its credential.
        /// </summary>
        public bool GetCloudServerPropertybyCredentialFile(string credentialFilepath, out ICloudServerProperty property)
        {
            // Any exception from reading the file or querying the cloud is logged and gives false;
            // a found server is not added to the map.
            property = null;
            try
            {
                var credential = AWSCredentialsFactory.GenerateCredential(credentialFilepath);
                AWSS3ServerConfig config;
                if (credential != null && AWSS3Server.FindServerConfig(credential, out config))
                {
                    // The setter also reads the file again and fills in CredentialUserID.
                    config.CredentialFilepath = credentialFilepath;
                    property = config;
                    return true;
                }
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogError("Find cloud server by credential file exception: " + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// The server of the signed-in account: a configured server bound to it, else the one
        /// stored in the cloud for the account's credential, which is then configured here.
        /// False when the account is not signed in or has no server.
        /// </summary>
        public bool GetCloudServerPropertyByLoginAccount(AccountStatus status, out ICloudServerProperty property)
        {
            property = null;
            // Only a signed-in account with a non-empty name is looked up.
            if (status == null || status.LoginStatus != LoginStatus.Login || string.IsNullOrEmpty(status.Account))
            {
                return false;
            }

            // A configured server bound to the account wins, compared case-insensitively; with
            // several, the first one the map enumerates is taken.
            property = _servers.Values
                .Select(info => info.Server.CurrentConfiguration)
                .OfType<AWSS3ServerConfig>()
                .FirstOrDefault(c => string.Equals(c.BindingAccount, status.Account, StringComparison.OrdinalIgnoreCase));
            if (property != null)
            {
                return true;
            }

            try
            {
                var credentialString = ZennoLixCareService.Instance.CredentialString;
                // No credential string means no cloud lookup and the result is false.
                var credential = string.IsNullOrEmpty(credentialString) ? null : AWSCredentialsFactory.GenerateCredentialByString(credentialString);
                AWSS3ServerConfig config;
                if (credential != null && AWSS3Server.FindServerConfig(credential, out config))
                {
                    config.BindingAccount = status.Account;
                    // The account's credential is stored as credentials/<Uuid>.csv so the server
                    // can read it as a file like any other.
                    config.CredentialFilepath = _write_credential(config.Uuid, credentialString);
                    // AddCloudServer clones the config again and, for an ID already present,
                    // modifies that server instead of adding one.
                    AddCloudServer(config);
                    property = config.Clone() as AWSS3ServerConfig;
                    return true;
                }
            }
            catch (Exception ex)
            {
                SignStaticLogger.LogError("Find cloud server by login account exception: " + ex.ToString());
            }
            return false;
        }

        public string GetCloudServerMediaFilesPath(Guid serverID)
        {
            var info = GetCloudServerInfo(serverID);
            // Empty string for a server that is not in the map.
            return info != null ? info.Server.MediaFilesPath : string.Empty;
        }

        /// <summary>
        /// Metadata of a file on any authorized server ("fileSize", "md5", "lastModified").
        /// </summary>
        public bool GetFileMetaData(Uri url, out Dictionary<string, string> metadata)
        {
            metadata = null;
            // Servers are tried in map order; the first that recognizes the address supplies the
            // metadata, and false means none did.
            foreach (var info in _servers.Values.Where(i => i.Status.AuthorityStatus == AuthorityStatus.Authorized))
            {
                if (info.Server.GetFileMetaData(url, out metadata))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Configuration

        /// <summary>
        /// A configuration without a credential file takes the credential and account of the
        /// signed-in device-care account. The server is checked in the background; its status
        /// changes tell the outcome.
        /// </summary>
        public bool AddCloudServer(ICloudServerProperty property)
        {
            if (property == null) { return false; }
            // A copy is stored, so later edits to the caller's object do not reach the running
            // server.
            var config = property is AWSS3ServerConfig ? (property as AWSS3ServerConfig).Clone() as AWSS3ServerConfig : null;
            if (config != null)
            {
                var account = ZennoLixCareAuthenticationService.Instance.AccountLoginStatus;
                // Credential and account are filled in only when someone is signed in, and only
                // where the config leaves them empty.
                if (account.LoginStatus == LoginStatus.Login)
                {
                    if (string.IsNullOrEmpty(config.CredentialFilepath) && !string.IsNullOrEmpty(ZennoLixCareService.Instance.CredentialString))
                    {
                        config.CredentialFilepath = _write_credential(config.Uuid, ZennoLixCareService.Instance.CredentialString);
                    }
                    if (string.IsNullOrEmpty(config.BindingAccount))
                    {
                        config.BindingAccount = account.Account;
                    }
                }
                property = config;
            }

            // An ID that is already configured is treated as a change, and this call waits for
            // that task to finish.
            if (_servers.ContainsKey(property.Uuid))
            {
                return ModifyCloudServerAsync(property).Result;
            }

            var server = CloudServerFactory.CreateCloudServer(property);
            if (server == null) { return false; }
            var info = new CloudServerInfo(server);
            // Another thread may add the same ID between the check above and here; the new server
            // is then disposed and false returned.
            if (!_servers.TryAdd(info.Uuid, info))
            {
                server.Dispose();
                return false;
            }
            // Saved before validation, which saves again once it fills in the user ID and bucket
            // name.
            _save();
            _raise(CloudServerConfigChanged, info.Uuid);
            _validate_async(info.Uuid);
            return true;
        }

        /// <summary>
        /// A new credential, region or bucket makes a new server that is checked again; other
        /// changes go to the running server.
        /// </summary>
        public Task<bool> ModifyCloudServerAsync(ICloudServerProperty property)
        {
            return Task.Factory.StartNew(() =>
            {
                if (property == null) { return false; }
                var old = GetCloudServerInfo(property.Uuid);
                // An unknown ID is not added; the task returns false.
                if (old == null) { return false; }

                // Waits for any running validation or upload on this server before changing it.
                lock (_server_lock(property.Uuid))
                {
                    var oldConfig = old.Server.CurrentConfiguration as AWSS3ServerConfig;
                    var newConfig = property as AWSS3ServerConfig;
                    bool result;
                    // Only a changed credential path, region or non-empty bucket name makes a new
                    // server. Example: old bucket "b1" and new BucketName null is not a change, so
                    // the running server keeps "b1" and just takes the update. Configurations of
                    // another type always go to UpdateConfiguration.
                    if (oldConfig != null && newConfig != null &&
                        (oldConfig.CredentialFilepath != newConfig.CredentialFilepath ||
                         oldConfig.BucketRegionSystemName != newConfig.BucketRegionSystemName ||
                         (!string.IsNullOrEmpty(newConfig.BucketName) && oldConfig.BucketName != newConfig.BucketName)))
                    {
                        var server = CloudServerFactory.CreateCloudServer(newConfig);
                        if (server == null) { return false; }
                        var info = new CloudServerInfo(server);
                        // The new entry starts with a fresh status, so the old server's authority
                        // and job state are dropped.
                        _servers[info.Uuid] = info;
                        old.Server.Dispose();
                        result = true;
                        // This validation takes the same server lock, so it begins only after this
                        // task leaves the lock.
                        Task.Factory.StartNew(() => _validate(info.Uuid));
                    }
                    else
                    {
                        result = old.Server.UpdateConfiguration(property);
                    }
                    // Saved and announced even when UpdateConfiguration returned false.
                    _save();
                    _raise(CloudServerConfigChanged, property.Uuid);
                    return result;
                }
            });
        }

        public bool RemoveCloudServer(Guid serverID)
        {
            CloudServerInfo info;
            // Taken out of the map first so new queries and jobs no longer find it.
            if (!_servers.TryRemove(serverID, out info))
            {
                return false;
            }
            // Waiting for the lock lets a running job or validation finish before the server is
            // disposed.
            lock (_server_lock(serverID))
            {
                info.Server.Dispose();
            }
            _save();
            _raise(CloudServerRemoved, serverID);
            return true;
        }

        #endregion

        #region Jobs

        /// <summary>
        /// Starts uploading the content to the server and returns at once: false when the server
        /// is unknown, not authorized or busy. The job goes pending, uploading, then
        /// uploadSuccess or uploadFail, each raising CloudServerStatusChanged. contentInfo names the
        /// playlist (id, name, players) in the content's record.
        /// </summary>
        public bool Upload(Guid serverID, string contentId, SAWebUploadFileEntity uploadContents, CloudContentInfo contentInfo)
        {
            var info = GetCloudServerInfo(serverID);
            if (info == null || info.Status.AuthorityStatus != AuthorityStatus.Authorized)
            {
                return false;
            }
            // Null when the factory builds no upload parameters for this kind of server.
            var parameters = CloudServerFactory.CreateUploadParams(info.Server, contentId, uploadContents, contentInfo);
            if (parameters == null)
            {
                return false;
            }
            // Check and set happen under one lock, so of two callers racing on an idle server only
            // one gets true.
            lock (info.Status)
            {
                if (_is_in_job(info.Status.JobStatus))
                {
                    return false;
                }
                info.Status.JobStatus = JobStatus.pending;
            }
            _raise(CloudServerStatusChanged, serverID);

            // The job waits on the server lock, e.g. behind a validation that is still running.
            Task.Factory.StartNew(() =>
            {
                lock (_server_lock(serverID))
                {
                    _set_job(info, JobStatus.uploading, null);
                    bool success = info.Server.Upload(parameters);
                    _set_job(info, success ? JobStatus.uploadSuccess : JobStatus.uploadFail, success ? null : "Upload failed.");
                    if (success)
                    {
                        // Logs go up under the same lock after the job is marked uploadSuccess;
                        // their failure is only logged and does not change the job status.
                        _upload_logs(info);
                    }
                }
            });
            return true;
        }

        public Task DownloadPlaylog(Guid serverID, DateTime start, DateTime end, string zipFile, IProgress<string> progress, CancellationToken cancelToken)
        {
            // The availability check runs inside the task, so an unknown or unauthorized server
            // gives a faulted task with InvalidOperationException.
            return Task.Factory.StartNew(() =>
            {
                var info = GetCloudServerInfo(serverID);
                if (info == null || info.Status.AuthorityStatus != AuthorityStatus.Authorized)
                {
                    throw new InvalidOperationException("The cloud server is not available.");
                }
                // This does not take the server lock, so it can run while a job runs on the same
                // server.
                info.Server.DownloadPlaylog(start, end, zipFile, progress, cancelToken);
            }, cancelToken);
        }

        #endregion

        #region Private

        /// <summary>
        /// Any other state, including uploadSuccess and uploadFail, lets a new job start.
        /// </summary>
        private static bool _is_in_job(JobStatus status)
        {
            return status == JobStatus.pending || status == JobStatus.uploading || status == JobStatus.removing;
        }

        private object _server_lock(Guid serverID)
        {
            return _serverLocks.GetOrAdd(serverID, id => new object());
        }

        private void _set_job(CloudServerInfo info, JobStatus jobStatus, string error)
        {
            // Job state and error change together under the status lock; the event is raised after
            // the lock is released.
            lock (info.Status)
            {
                info.Status.JobStatus = jobStatus;
                info.Status.ErrorMessage = error;
            }
            _raise(CloudServerStatusChanged, info.Uuid);
        }

        private void _validate_async(Guid serverID)
        {
            Task.Factory.StartNew(() => _validate(serverID));
        }

        private void _validate(Guid serverID)
        {
            var info = GetCloudServerInfo(serverID);
            // A server removed since the task was queued is not validated.
            if (info == null) { return; }
            lock (_server_lock(serverID))
            {
                // Validating is shown while the check runs, so callers see the server is being
                // checked.
                lock (info.Status) { info.Status.AuthorityStatus = AuthorityStatus.Validating; }
                _raise(CloudServerStatusChanged, serverID);
                string error;
                var authority = info.Server.Validate(out error);
                lock (info.Status)
                {
                    info.Status.AuthorityStatus = authority;
                    // On success the error message from Validate replaces any earlier one, per the
                    // status rule of null after a success.
                    info.Status.ErrorMessage = error;
                }
                // Validation fills in the user ID and bucket name, which are kept.
                _save();
            }
            // The final event is raised after the server lock is released.
            _raise(CloudServerStatusChanged, serverID);
        }

        private void _revalidate_unreachable(object state)
        {
            // Only Unknown servers, those that could not be reached, are retried here, one after
            // another on the timer thread; refused servers wait for a sign-in or a change.
            foreach (var info in _servers.Values.Where(i => i.Status.AuthorityStatus == AuthorityStatus.Unknown))
            {
                _validate(info.Uuid);
            }
        }

        /// <summary>
        /// Sends this program's log files after a finished upload, so the server also holds what
        /// happened on this side.
        /// </summary>
        private void _upload_logs(CloudServerInfo info)
        {
            // Without a log folder nothing is sent.
            if (string.IsNullOrEmpty(_logDir) || !Directory.Exists(_logDir)) { return; }
            var entity = new SAWebUploadFileEntity(ServerHelper.LogDirName, ServerHelper.LogDirName);
            // Only files written in the last 24 hours go. Example: at 12:00 UTC a file last
            // written 11:00 the day before is older than the cutoff of 12:00 that day and is left
            // out.
            foreach (var file in new DirectoryInfo(_logDir).GetFiles().Where(f => f.LastWriteTimeUtc > DateTime.UtcNow.AddDays(-1)))
            {
                // The file the logger is writing is read through a copy.
                var copy = Path.Combine(Path.GetTempPath(), "pclog-" + file.Name);
                // A file that cannot be copied is skipped; an existing copy of the same name in
                // the temp folder is overwritten.
                try { File.Copy(file.FullName, copy, true); } catch (IOException) { continue; }
                entity.AddScriptFile(copy, new SAWebUploadFileInfo(file.Name));
            }
            // Nothing is sent when no file was collected.
            if (entity.TotalFileCount == 0) { return; }
            var parameters = CloudServerFactory.CreateUploadLogParams(info.Server, entity);
            // Null parameters, when the factory has no log upload for this server kind, mean
            // nothing is sent.
            if (parameters != null && !info.Server.Upload(parameters))
            {
                SignStaticLogger.LogError("Upload PC log to cloud server " + info.Uuid + " failed.");
            }
        }

        private void _authentication_LoginStatusChanged(object sender, AccountStatus status)
        {
            // Sign-outs and other state changes are ignored.
            if (status.LoginStatus != LoginStatus.Login) { return; }
            // Servers of this account that were refused before the sign-in are checked again.
            foreach (var info in _servers.Values.Where(i => i.Status.AuthorityStatus != AuthorityStatus.Authorized))
            {
                var config = info.Server.CurrentConfiguration as AWSS3ServerConfig;
                // The account match is case-insensitive, as in
                // GetCloudServerPropertyByLoginAccount.
                if (config != null && string.Equals(config.BindingAccount, status.Account, StringComparison.OrdinalIgnoreCase))
                {
                    _validate_async(info.Uuid);
                }
            }
        }

        private string _write_credential(Guid serverID, string credentialString)
        {
            // Falls back to the temp folder when Start has not set a data folder.
            var dir = Path.Combine(_dataDir ?? Path.GetTempPath(), s_CredentialDirName);
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, serverID.ToString() + ".csv");
            // An existing file for the same server is overwritten; the returned full path is what
            // callers store as CredentialFilepath.
            File.WriteAllText(path, credentialString);
            return path;
        }

        private string _config_path
        {
            // Null without a data folder; loading then returns nothing and saving does nothing.
            get { return string.IsNullOrEmpty(_dataDir) ? null : Path.Combine(_dataDir, s_ConfigFilename); }
        }

        private IEnumerable<ICloudServerProperty> _load()
        {
            var path = _config_path;
            if (path == null || !File.Exists(path)) { return new ICloudServerProperty[0]; }
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    var list = (List<XmlAnything<ICloudServerProperty>>)new XmlSerializer(typeof(List<XmlAnything<ICloudServerProperty>>)).Deserialize(stream);
                    // Entries that deserialized to null are dropped.
                    return list.Where(x => x.Value != null).Select(x => x.Value).ToArray();
                }
            }
            catch (Exception ex)
            {
                // An unreadable file leaves the manager empty, and the next save overwrites it
                // with the current map.
                SignStaticLogger.LogError("Load cloud server settings exception: " + ex.ToString());
                return new ICloudServerProperty[0];
            }
        }

        private void _save()
        {
            var path = _config_path;
            if (path == null) { return; }
            // The whole map is written each time; File.Create truncates the previous file.
            lock (_saveLock)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    var list = _servers.Values.Select(info => new XmlAnything<ICloudServerProperty>(info.Server.CurrentConfiguration)).ToList();
                    using (var stream = File.Create(path))
                    {
                        new XmlSerializer(typeof(List<XmlAnything<ICloudServerProperty>>)).Serialize(stream, list);
                    }
                }
                catch (Exception ex)
                {
                    // Write errors are only logged; the servers in memory are unchanged.
                    SignStaticLogger.LogError("Save cloud server settings exception: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// The event is passed by value, so the null check and the call use the same delegate even
        /// if handlers change in between.
        /// </summary>
        private void _raise(CloudServerEventHandler handler, Guid serverID)
        {
            if (handler != null)
            {
                handler(serverID);
            }
        }

        #endregion
    }
}
