using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.FunctionFilter;
using ZennoLix.Sign.Utility;
using ZennoLix.Weblib.Manager;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// Kind of change StatusChanged reports. Update carries a PlaylistChangedUpdateTypeArgs saying
    /// what changed; CloudPlaylistChangedContent one saying why a cloud playlist's content changed.
    /// </summary>
    public enum PlaylistChangedMode
    {
        Add,
        Remove,
        Update,
        CloudPlaylistChangedContent
    }

    /// <summary>
    /// Name and player-model filter of a playlist about to be created from a template.
    /// </summary>
    public class PlaylistCreationParameter
    {
        public string Name { get; set; }
        public PlaylistFuncFilter FuncFilter { get; set; }

        public PlaylistCreationParameter(string name, PlaylistFuncFilter funcFilter)
        {
            Name = name;
            FuncFilter = funcFilter ?? PlaylistFuncFilter.NoFuncFilter;
        }
    }

    /// <summary>
    /// Keeps every playlist of the program. Each local playlist is a folder (named by its id) with
    /// its config.xml and one .tsk per presentation, under the playlist folder given to Startup.
    /// Every change made through the manager is saved at once and reported by StatusChanged.
    /// Playlists stored on a cloud server are kept as CloudPlaylistProxy, from the content lists
    /// CloudContentManager reads.
    /// </summary>
    public class PlaylistManager
    {
        private static readonly Lazy<PlaylistManager> c_Instance = new Lazy<PlaylistManager>(() => new PlaylistManager());

        public static PlaylistManager GetInstance()
        {
            return c_Instance.Value;
        }

        public event EventHandler<PlaylistChangedEventArgs> StatusChanged;

        private readonly ConcurrentDictionary<Guid, IPlaylist> _playlists = new ConcurrentDictionary<Guid, IPlaylist>();
        private string _playlistDir = string.Empty;

        private PlaylistManager() { }

        /// <summary>
        /// Loads the player-model filters, then every playlist folder found in playlistDir and, when
        /// given, extraDir (an older folder whose playlists are listed too). Only the playlists'
        /// settings are read; content is loaded when a playlist is opened. New playlists go to
        /// playlistDir.
        /// </summary>
        public void Startup(string playlistDir, string extraDir)
        {
            FunFilterManager.Load();

            _playlistDir = playlistDir;
            Directory.CreateDirectory(_playlistDir);

            _scan(_playlistDir);
            if (!string.IsNullOrEmpty(extraDir) && Directory.Exists(extraDir))
                _scan(extraDir);

            CloudContentManager.GetInstance().CloudContentLoaded -= _cloud_content_loaded;
            CloudContentManager.GetInstance().CloudContentLoaded += _cloud_content_loaded;
        }

        public void Close()
        {
            CloudContentManager.GetInstance().CloudContentLoaded -= _cloud_content_loaded;
            foreach (var playlist in _playlists.Values)
            {
                var disposable = playlist as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            _playlists.Clear();
        }

        /// <summary>
        /// The playlists to show (Show set), in no particular order.
        /// </summary>
        public IEnumerable<IPlaylist> AllPlaylist
        {
            get { return _playlists.Values.Where(p => p.Show).ToList(); }
        }

        /// <summary>
        /// Null for an unknown id.
        /// </summary>
        public IPlaylist GetPlaylist(Guid id)
        {
            IPlaylist playlist;
            return _playlists.TryGetValue(id, out playlist) ? playlist : null;
        }

        /// <summary>
        /// The playlist with its content loaded; a cloud playlist is downloaded and loaded first.
        /// Null when the id is unknown or the content cannot be loaded.
        /// </summary>
        public Playlist GetCompletePlaylist(Guid id)
        {
            var playlist = GetPlaylist(id);
            if (playlist == null)
                return null;

            if (!playlist.IsContentLoaded && !playlist.LoadContent())
                return null;

            var proxy = playlist as CloudPlaylistProxy;
            return proxy != null ? proxy.RealPlaylist : playlist as Playlist;
        }

        /// <summary>
        /// Creates an empty playlist in a new folder, saves it and returns its id.
        /// </summary>
        public Guid CreatePlaylist(string name, PlaylistFuncFilter funcFilter, TemplateSpecialType specialType)
        {
            Guid id = Guid.NewGuid();
            string dir = Path.Combine(_playlistDir, id.ToString());
            Directory.CreateDirectory(dir);

            var playlist = new Playlist(id, name, dir, funcFilter ?? PlaylistFuncFilter.NoFuncFilter, specialType);
            playlist.Save();
            _add(playlist);
            return id;
        }

        /// <summary>
        /// Writes the playlist's config.xml (and the .tsk of each changed presentation). A cloud
        /// playlist saves its downloaded copy and takes its new modify time and key.
        /// </summary>
        public bool SavePlaylist(Guid id)
        {
            var playlist = GetPlaylist(id);
            bool saved = false;
            if (playlist is Playlist)
            {
                saved = ((Playlist)playlist).Save();
            }
            else if (playlist is CloudPlaylistProxy)
            {
                var proxy = (CloudPlaylistProxy)playlist;
                if (proxy.RealPlaylist != null && proxy.RealPlaylist.Save())
                {
                    proxy.UpdateModifyTime();
                    saved = true;
                }
            }

            if (saved)
                _raise(id, PlaylistChangedMode.Update, new PlaylistChangedUpdateTypeArgs(PlaylistChangedUpdateTypeArgs.UpdateMode.ContentChanged, "UpdatedTime"));
            return saved;
        }

        /// <summary>
        /// Reads the playlist again from its config.xml, content included, dropping unsaved edits.
        /// </summary>
        public bool ReloadPlaylist(Guid id)
        {
            var playlist = GetPlaylist(id);
            Playlist local = playlist as Playlist;
            if (local == null && playlist is CloudPlaylistProxy)
                local = ((CloudPlaylistProxy)playlist).RealPlaylist;
            if (local == null)
                return false;

            bool loaded = !local.Load(true).IsFault;
            _raise(id, PlaylistChangedMode.Update, new PlaylistChangedUpdateTypeArgs(PlaylistChangedUpdateTypeArgs.UpdateMode.All));
            return loaded;
        }

        public bool RenamePlaylist(Guid id, string name)
        {
            var playlist = GetPlaylist(id);
            if (playlist == null || name == null)
                return false;
            if (playlist.Name == name)
                return true;

            playlist.Name = name;
            var local = playlist as Playlist;
            if (local != null)
                local.Save();
            _raise(id, PlaylistChangedMode.Update, new PlaylistChangedUpdateTypeArgs(PlaylistChangedUpdateTypeArgs.UpdateMode.Rename, playlist.Name));
            return true;
        }

        /// <summary>
        /// Removes a local playlist and deletes its folder and its unpacked presentations.
        /// </summary>
        public bool DeletePlaylist(Guid id)
        {
            var local = GetPlaylist(id) as Playlist;
            if (local == null)
                return false;

            IPlaylist removed;
            _playlists.TryRemove(id, out removed);
            _raise(id, PlaylistChangedMode.Remove);

            DirectoryIO.Delete(local.RootDirectory);
            DirectoryIO.Delete(Path.Combine(Settings.GetInstance().DataDir, TaskFileInfo.STR_UNZIP_DIR, TaskFileInfo.STR_USERUNZIP, local.GetPlaylistCacheFolderName()));
            return !Directory.Exists(local.RootDirectory);
        }

        /// <summary>
        /// Copies a playlist (its time slots, slides, activities and presentation files) into a new
        /// folder under a new id and name. Returns Guid.Empty when the source cannot be loaded.
        /// </summary>
        public Guid DuplicatePlaylist(Guid id, string name)
        {
            var source = GetCompletePlaylist(id);
            if (source == null)
                return Guid.Empty;

            Guid newId = Guid.NewGuid();
            string dir = Path.Combine(_playlistDir, newId.ToString());
            Directory.CreateDirectory(dir);

            var copy = source.Duplicate(newId, name, new Uri(dir));
            _add(copy);
            return newId;
        }

        /// <summary>
        /// Assigns a player to a playlist and saves the playlist. A player belongs to one playlist,
        /// so it is first removed (and that playlist saved) from the one it was in.
        /// </summary>
        public void AddPlayer(Guid playlistID, Guid playerID)
        {
            var playlist = GetPlaylist(playlistID);
            if (playlist == null || playlist.PlayerID.Contains(playerID))
                return;

            foreach (var old in _playlists.Values.Where(p => p.ID != playlistID && p.PlayerID.Contains(playerID)).ToList())
                RemovePlayer(old.ID, playerID);

            playlist.AddPlayer(playerID);
            _save_assignment(playlist);
            _raise(playlistID, PlaylistChangedMode.Update, new PlaylistChangedUpdateTypeArgs(
                playlist is CloudPlaylistProxy ? PlaylistChangedUpdateTypeArgs.UpdateMode.CloudPlayerAdd : PlaylistChangedUpdateTypeArgs.UpdateMode.PlayerAdd, playerID));
        }

        public void RemovePlayer(Guid playlistID, Guid playerID)
        {
            var playlist = GetPlaylist(playlistID);
            if (playlist == null || !playlist.PlayerID.Contains(playerID))
                return;

            playlist.RemovePlayer(playerID);
            _save_assignment(playlist);
            _raise(playlistID, PlaylistChangedMode.Update, new PlaylistChangedUpdateTypeArgs(
                playlist is CloudPlaylistProxy ? PlaylistChangedUpdateTypeArgs.UpdateMode.CloudPlayerRemove : PlaylistChangedUpdateTypeArgs.UpdateMode.PlayerRemove, playerID));
        }

        /// <summary>
        /// Lists a playlist folder put in place outside the manager (a restored backup) and reports
        /// it as added. False when the folder holds no readable playlist or its id is listed already.
        /// </summary>
        public bool AddPlaylistFolder(string folder)
        {
            var playlist = _read(folder);
            if (playlist == null || _playlists.ContainsKey(playlist.ID))
                return false;

            _add(playlist);
            return true;
        }

        #region private
        /// <summary>
        /// A content not known yet becomes a cloud playlist (its files are downloaded below
        /// DataDir\cloudplaylist); a known one takes the new content, and a new version is reported
        /// so an editor showing it reloads. Cloud playlists of the server no longer listed are
        /// removed. A local playlist with the content's id (the one uploaded) stays as it is.
        /// </summary>
        private void _cloud_content_loaded(object sender, CloudContentLoadedEventArgs e)
        {
            foreach (var content in e.Contents)
            {
                IPlaylist known;
                if (_playlists.TryGetValue(content.ContentID, out known))
                {
                    var proxy = known as CloudPlaylistProxy;
                    if (proxy == null)
                        continue;
                    bool newVersion = proxy.CloudContent.UpdateKey != content.UpdateKey;
                    proxy.CloudContent = content;
                    if (newVersion)
                        _raise(content.ContentID, PlaylistChangedMode.CloudPlaylistChangedContent, new PlaylistChangedUpdateTypeArgs(PlaylistChangedUpdateTypeArgs.UpdateMode.NewVersionOfMarkedVerParam));
                }
                else
                {
                    string dir = Path.Combine(Settings.GetInstance().DataDir, "cloudplaylist", content.ContentID.ToString());
                    Directory.CreateDirectory(dir);
                    var proxy = new CloudPlaylistProxy(content, dir) { Show = true };
                    proxy.ContentChanged += (s, id) => _raise(id, PlaylistChangedMode.CloudPlaylistChangedContent, new PlaylistChangedUpdateTypeArgs(PlaylistChangedUpdateTypeArgs.UpdateMode.LocalEdit));
                    _add(proxy);
                }
            }

            var listed = new HashSet<Guid>(e.Contents.Select(c => c.ContentID));
            foreach (var proxy in _playlists.Values.OfType<CloudPlaylistProxy>().Where(p => p.CloudContent != null && p.CloudContent.ServerID == e.ServerID && !listed.Contains(p.ID)).ToList())
            {
                IPlaylist removed;
                if (_playlists.TryRemove(proxy.ID, out removed))
                {
                    _raise(proxy.ID, PlaylistChangedMode.Remove);
                    proxy.Dispose();
                }
            }
        }

        private void _save_assignment(IPlaylist playlist)
        {
            var local = playlist as Playlist;
            if (local == null && playlist is CloudPlaylistProxy)
                local = ((CloudPlaylistProxy)playlist).RealPlaylist;
            if (local != null)
                local.Save();
        }

        /// <summary>
        /// Folders without a config.xml, or whose config.xml cannot be read, are skipped.
        /// </summary>
        private void _scan(string dir)
        {
            foreach (var folder in Directory.GetDirectories(dir))
            {
                var playlist = _read(folder);
                if (playlist != null)
                    _playlists.TryAdd(playlist.ID, playlist);
            }
        }

        /// <summary>
        /// The playlist of a folder with its settings read, or null.
        /// </summary>
        private Playlist _read(string folder)
        {
            if (!File.Exists(Path.Combine(folder, Playlist.STR_CONFIG_FILENAME)))
                return null;

            var playlist = new Playlist(folder);
            return playlist.Load(false).IsFault ? null : playlist;
        }

        private void _add(IPlaylist playlist)
        {
            _playlists[playlist.ID] = playlist;
            _raise(playlist.ID, PlaylistChangedMode.Add);
        }

        private void _raise(Guid id, PlaylistChangedMode mode, object content = null)
        {
            var handler = StatusChanged;
            if (handler != null)
                handler(this, new PlaylistChangedEventArgs(id, mode, content));
        }
        #endregion
    }
}
