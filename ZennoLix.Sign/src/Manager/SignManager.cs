/*
 * Defines the event-argument types the sign manager raises for firmware updates, missing
 * cloud-update permission and playlist changes, plus Recent, one shared store of recently used
 * paths with metadata. Recent keeps two named lists, one for device files and one for local files.
 * The local list holds unique names, serial counts and URL cache records, keyed by path or
 * absolute URI, while the device list holds well names. Startup must run before any other Recent
 * member, since it creates both list descriptions that every lookup reads by name.
 */
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using ZennoLix.Sign.Utility;
using System.IO.Compression;
using System.Windows;
using System.Collections.Concurrent;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// 播放器韌體更新請求事件的事件參數物件
    /// </summary>
    public class UpdateFirmwareRequestEventArgs : EventArgs
    {
        /// <summary>
        /// 播放器 ID
        /// </summary>
        public Guid PlayerID { get; private set; }

        /// <summary>
        /// 是否為非同步操作
        /// </summary>
        public bool IsAsynchronize { get; private set; }

        /// <summary>
        /// 更新韌體完成後的訊息
        /// </summary>
        public string Message { get; internal set; }

        /// <summary>
        /// 初始化 UpdateFirmwareRequestEventArgs 類別的新執行個體。
        /// </summary>
        /// <param name="playerID">播放器 ID</param>
        /// <param name="isAsynchronize">是否為非同步操作</param>
        internal UpdateFirmwareRequestEventArgs(Guid playerID, bool isAsynchronize)
        {
            PlayerID = playerID;
            IsAsynchronize = isAsynchronize;
        }
    }

    /// <summary>
    /// Carries both the players a cloud update was aimed at and those lacking permission, along
    /// with a Cancel flag a handler can set.
    /// </summary>
    public class PlayerHasNoCloudUpdatePermissionArgs : EventArgs
    {
        /// <summary>
        /// 嘗試做雲端更新
        /// </summary>
        public Guid[] TryToDoCloudUpdatePlayerIDs { get; private set; }

        /// <summary>
        /// 權限不足的播放器 ID
        /// </summary>
        public Guid[] NoPermissionPlayerIDs { get; private set; }

        /// <summary>
        /// 是否取消動作
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// 初始化 PlayerHasNoCloudUpdatePermissionArgs 類別的新執行個體。
        /// </summary>
        /// <param name="tryToDoCloudUpdatePlayerIDs">嘗試做雲端更新的播放器 ID</param>
        /// <param name="noPermissionPlayerIDs">權限不足的播放器 ID</param>
        internal PlayerHasNoCloudUpdatePermissionArgs(Guid[] tryToDoCloudUpdatePlayerIDs, Guid[] noPermissionPlayerIDs)
        {
            this.TryToDoCloudUpdatePlayerIDs = tryToDoCloudUpdatePlayerIDs;
            this.NoPermissionPlayerIDs = noPermissionPlayerIDs;
            // Cancel starts false; only a handler setting it to true changes it.
            this.Cancel = false;
        }
    }

    /// <summary>
    /// Pairs an UpdateMode with an optional Content whose meaning depends on the mode, as listed on
    /// the enum; Content stays settable after construction while UpdateType does not.
    /// </summary>
    public class PlaylistChangedUpdateTypeArgs
    {
        /// <summary>
        /// With PlaylistChangedMode.Update: Rename (content: the new name), PlayerAdd/PlayerRemove
        /// and CloudPlayerAdd/CloudPlayerRemove (content: the player id), PropertyChange (content:
        /// the property name), All (everything may have changed) and ContentChanged (content: the
        /// name of the changed property). With CloudPlaylistChangedContent: LocalEdit,
        /// LoadFromLocalRepository, NewVersionOfCloudPlaylist and NewVersionOfMarkedVerParam.
        /// </summary>
        public enum UpdateMode
        {
            Rename,
            PlayerAdd,
            PlayerRemove,
            CloudPlayerAdd,
            CloudPlayerRemove,
            PropertyChange,
            All,
            ContentChanged,
            LocalEdit,
            LoadFromLocalRepository,
            NewVersionOfCloudPlaylist,
            NewVersionOfMarkedVerParam
        }
        public UpdateMode UpdateType { get; private set; }
        public object Content { get; set; }

        public PlaylistChangedUpdateTypeArgs(UpdateMode mode, object content = null)
        {
            UpdateType = mode;
            Content = content;
        }
    }

    /// <summary>
    /// Fixed after construction: the playlist id, the kind of change and optional content, which
    /// defaults to null.
    /// </summary>
    public class PlaylistChangedEventArgs : EventArgs
    {
        public PlaylistChangedEventArgs(Guid id, PlaylistChangedMode mode, object content = null)
        {
            PlaylistID = id;
            Mode = mode;
            Content = content;
        }
        public Guid PlaylistID
        {
            get;
            private set;
        }
        public PlaylistChangedMode Mode
        {
            get;
            private set;
        }

        public object Content
        {
            get;
            private set;
        }
    }

    public class Recent : ZennoLix.Settings.RecentBase
    {

        #region - Singleton Pattern -
        /// <summary>
        /// Created on the first GetInstance call and then reused, so every caller shares one set of
        /// lists.
        /// </summary>
        static Recent c_Instance = null;

        public static Recent GetInstance()
        {
            if (c_Instance == null) { c_Instance = new Recent(); }
            return c_Instance;
        }

        private Recent() { }
        #endregion

        #region - Public Methods -

        /// <summary>
        /// Builds the two list descriptions, each capped by maxmedia, and registers them with the
        /// base class before SetFile binds the backing file.
        /// </summary>
        public void Startup(string file, int maxmedia)
        {
            m_LocalFiles = new ZennoLix.Settings.RecentDescription("localFiles", maxmedia);
            m_DeviceFiles = new ZennoLix.Settings.RecentDescription("deviceFiles", maxmedia);
            base.InitWithDescription(new ZennoLix.Settings.RecentDescription[] { m_DeviceFiles, m_LocalFiles });

            try
            {
                // A malformed file's XmlException is swallowed here, so Startup still returns
                // normally; other exceptions propagate.
                base.SetFile(file, "http://schemas.example/ame-recent-1-0");
            }
            catch (XmlException)
            {
                // recent.xml is in wrong format, do nothing
            }
        }

        public void Save()
        {
            base.Save();
        }

        /// <summary>
        /// Adds the path to the local list and attaches the uniqueName meta value that
        /// GetUniqueName reads back.
        /// </summary>
        public void AddUniqueName(string path, string uniqueName)
        {
            Add(m_LocalFiles.Name, path);
            SetMeta(m_LocalFiles.Name, path, "uniqueName", uniqueName);
        }

        /// <summary>
        /// Linear scan with a case-insensitive whole-path comparison; returns the first match's
        /// uniqueName, or an empty string when the path is not recorded. A null contentPath throws
        /// NullReferenceException.
        /// </summary>
        public string GetUniqueName(string contentPath)
        {
            foreach (var item in GetItems(m_LocalFiles.Name))
            {
                if (contentPath.Equals(item, StringComparison.InvariantCultureIgnoreCase))
                {
                    return GetItemMeta(m_LocalFiles.Name, item, "uniqueName");
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Stores the count as text under the same meta key that GetSerialCount reads.
        /// </summary>
        public void AddSerialCount(string path, int count)
        {
            Add(m_LocalFiles.Name, path);
            SetMeta(m_LocalFiles.Name, path, "sreialCount", count.ToString());
        }

        /// <summary>
        /// Matches on file name only, ignoring the directory, and returns true only when some entry
        /// also matches the whole path case-insensitively.
        /// </summary>
        public bool GetSerialCount(string contentPath, out int count)
        {
            int maxSerialCount = 0;

            foreach (var item in GetItems(m_LocalFiles.Name))
            {
                if (Path.GetFileName(contentPath).Equals(Path.GetFileName(item), StringComparison.InvariantCultureIgnoreCase))
                {
                    // TryParse writes count even on failure, setting it to 0 for a missing or
                    // non-numeric value.
                    Int32.TryParse(GetItemMeta(m_LocalFiles.Name, item, "sreialCount"), out count);

                    if (contentPath.Equals(item, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }

                    // Entries that share only the file name feed the running maximum.
                    maxSerialCount = Math.Max(maxSerialCount, count);
                }
            }

            // With no exact match, count is the largest serial count among same-named files, or 0
            // when none share the name. Example: with C:\a\x.mp4 stored as 3 and D:\b\x.mp4 as 5,
            // asking for E:\x.mp4 gives false with 5, and asking for D:\b\x.mp4 gives true with 5.
            count = maxSerialCount;
            return false;
        }

        /// <summary>
        /// Records a URL cache entry in the local list, keyed by the absolute URI, with md5 and
        /// localFilePath meta passed in one call.
        /// </summary>
        internal void AddUrlCacheFileInfo(UrlCacheFileInfo info)
        {
            var dict = new Dictionary<string, string>()
            {
                { "md5", info.MD5 },
                { "localFilePath", info.LocalFilePath },
            };

            base.Add(m_LocalFiles.Name, info.Url.AbsoluteUri, dict);
        }

        /// <summary>
        /// Looks the entry up case-insensitively by absolute URI and rebuilds a UrlCacheFileInfo
        /// from its meta. It returns that object only when IsValid holds, otherwise null.
        /// </summary>
        internal UrlCacheFileInfo GetCacheFileInfo(Uri url)
        {
            var absoluteUri = url.AbsoluteUri;

            var str = GetItems(m_LocalFiles.Name)
                .Where(value => absoluteUri.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                .FirstOrDefault();

            if (str != null)
            {
                UrlCacheFileInfo info = new UrlCacheFileInfo
                {
                    Url = url,
                    MD5 = GetItemMeta(m_LocalFiles.Name, absoluteUri, "md5"),
                    LocalFilePath = GetItemMeta(m_LocalFiles.Name, absoluteUri, "localFilePath"),
                };

                if (info.IsValid)
                {
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// A null url is ignored rather than throwing.
        /// </summary>
        internal void RemoveUrlCacheFileInfo(Uri url)
        {
            if (url != null)
            {
                Remove(m_LocalFiles.Name, url.AbsoluteUri);
            }
        }

        /// <summary>
        /// Uses the device list, so well names never collide with local-file entries of the same
        /// path.
        /// </summary>
        public void AddWellName(string path, string wellName)
        {
            Add(m_DeviceFiles.Name, path);
            SetMeta(m_DeviceFiles.Name, path, "wellName", wellName);
        }

        /// <summary>
        /// Same case-insensitive scan as GetUniqueName, but over the device list; returns an empty
        /// string when the path is absent.
        /// </summary>
        public string GetWellName(string contentPath)
        {
            foreach (var item in GetItems(m_DeviceFiles.Name))
            {
                if (contentPath.Equals(item, StringComparison.InvariantCultureIgnoreCase))
                {
                    return GetItemMeta(m_DeviceFiles.Name, item, "wellName");
                }
            }
            return string.Empty;
        }

        #endregion

        #region - Fields -

        /// <summary>
        /// Both are null until Startup runs; they supply the list names every other member passes
        /// to the base class.
        /// </summary>
        ZennoLix.Settings.RecentDescription m_DeviceFiles;
        ZennoLix.Settings.RecentDescription m_LocalFiles;

        #endregion
    }

    /// <summary>
    /// UrlCacheFile 已更新的事件的事件參數物件
    /// </summary>
    public class UrlCacheFileUpdatedEventArgs
    {
        /// <summary>
        /// 網址
        /// </summary>
        public Uri Url { get; internal set; }

        /// <summary>
        /// 初始化 UrlCacheFileUpdatedEventArgs 類別的新執行個體。
        /// </summary>
        public UrlCacheFileUpdatedEventArgs()
        {
        }
    }
}
