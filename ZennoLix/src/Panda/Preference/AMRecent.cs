/*
 * Keeps three persisted most-recent lists on top of RecentBase: task files, content files and
 * model selections, each known by a RecentDescription name and capacity. The constructor registers
 * the lists, binds the backing file, then imports legacy task and history XML files into any list
 * that is still empty. Content entries can carry a "contentUuid" meta value and model entries a
 * "utcTicks" timestamp. Both are stored through the base class's per-item metadata.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Management;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Globalization;

using ZennoLix.Settings;

namespace ZennoLix.Panda.Preference
{
    public class AMRecent : RecentBase
    {
        private RecentDescription m_RecentDescContentFiles;
        private RecentDescription m_RecentDescTaskFiles;
        /// <summary>
        /// Capped at 64 entries whatever limits the constructor receives for the other two lists.
        /// </summary>
        private RecentDescription m_ModelSelectionLru;

        public AMRecent(string file, int maxtask, int maxmedia, string oldtask, string oldhistory)
        {
            m_RecentDescTaskFiles = new RecentDescription("taskFiles", maxtask);
            m_RecentDescContentFiles = new RecentDescription("contentFiles", maxmedia);
            m_ModelSelectionLru = new RecentDescription("modelSelectionLru", 64);
            // The legacy import runs only after the lists are registered and the file is bound,
            // because it calls GetTaskFiles and GetContentFiles to decide whether to import at
            // all.
            InitWithDescription(new RecentDescription[] { m_RecentDescContentFiles, m_RecentDescTaskFiles, m_ModelSelectionLru });
            SetFile(file, "http://schemas.adfotain.org/ame-recent-1-0");
            _loadPreviousRecents(oldtask, oldhistory);
        }

        public new void Save()
        {
            base.Save();
        }

        private void _loadPreviousRecents(string taskfile, string historyfile)
        {
            _loadPreviousRecentTaskFileXml(taskfile);
            _loadPreviousRecentMediaFileXml(historyfile);
        }

        private void _loadPreviousRecentTaskFileXml(string file)
        {
            // Entries are imported only into an empty list, so existing entries are never mixed
            // with legacy ones.
            if (GetTaskFiles().Length > 0)
            {
                return;
            }
            string fileuri = file;
            if (File.Exists(fileuri))
            {
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the legacy file are
                // not fetched while loading.
                xmldoc.XmlResolver = null;
                // A malformed file ends the import early and leaves the file on disk.
                try
                {
                    xmldoc.Load(fileuri);
                }
                catch (XmlException) { return; }
                List<XmlNode> childList = new List<XmlNode>();
                // Children of the root "recent" element are gathered in reverse, so the first
                // element of the old file is added last. For example, elements A, B, C are added
                // as C, B, A.
                foreach (XmlNode xn in xmldoc.SelectNodes("/recent/*")) childList.Insert(0, xn);
                foreach (XmlNode xn in childList)
                {
                    // Elements without a "name" attribute are skipped.
                    if (xn.Attributes["name"] != null)
                    {
                        AddTaskFile(xn.Attributes["name"].Value);
                    }
                }
                // The legacy file is deleted after a successful import, so it is read only once.
                File.Delete(fileuri);
            }
        }

        /// <summary>
        /// Follows the same steps as the task-file import, but reads the history file into the
        /// content list.
        /// </summary>
        private void _loadPreviousRecentMediaFileXml(string file)
        {
            if (GetContentFiles().Length > 0)
            {
                return;
            }
            string fileuri = file;

            if (File.Exists(fileuri))
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                try
                {
                    xmldoc.Load(fileuri);
                }
                catch (XmlException) { return; }

                List<XmlNode> childList = new List<XmlNode>();
                foreach (XmlNode xn in xmldoc.SelectNodes("/recent/*")) childList.Insert(0, xn);
                foreach (XmlNode xn in childList)
                {
                    if (xn.Attributes["name"] != null)
                    {
                        AddContentFile(xn.Attributes["name"].Value);
                    }
                }
                File.Delete(fileuri);
            }
        }

        public void AddContentFile(string value)
        {
            this.Add(m_RecentDescContentFiles.Name, value);
        }
        public void RemoveContentFile(string value)
        {
            this.Remove(m_RecentDescContentFiles.Name, value);
        }
        public string[] GetContentFiles()
        {
            return this.GetItems(m_RecentDescContentFiles.Name);
        }

        public string GetContentUUID(string ContentPath)
        {
            // Matching is case-insensitive in the invariant culture, and the meta lookup uses the
            // stored spelling of the path. Returns an empty string when no entry matches.
            foreach (var path in GetItems(m_RecentDescContentFiles.Name))
            {
                if (ContentPath.Equals(path, StringComparison.InvariantCultureIgnoreCase))
                {
                    return GetItemMeta(m_RecentDescContentFiles.Name, path, "contentUuid");
                }
            }
            return string.Empty;
        }

        public void SetContentUUID(string ContentPath, string uuid)
        {
            // The path is passed exactly as given, without the case-insensitive matching that
            // GetContentUUID applies.
            SetMeta(m_RecentDescContentFiles.Name, ContentPath, "contentUuid", uuid);
        }

        public void AddTaskFile(string value)
        {
            this.Add(m_RecentDescTaskFiles.Name, value);
        }
        public void RemoveTaskFile(string value)
        {
            this.Remove(m_RecentDescTaskFiles.Name, value);
        }
        public string[] GetTaskFiles()
        {
            return this.GetItems(m_RecentDescTaskFiles.Name);
        }

        public void AddModelSelection(DeviceType m)
        {
            string name = m.ToString();
            this.Add(m_ModelSelectionLru.Name, name);
            // The time is written as UTC ticks in invariant digits, so GetModelSelectionLruUtc can
            // parse it back under any culture.
            this.SetMeta(m_ModelSelectionLru.Name, name, "utcTicks", DateTime.UtcNow.Ticks.ToString(CultureInfo.InvariantCulture));
        }

        public DateTime GetModelSelectionLruUtc(DeviceType m)
        {
            string name = m.ToString();
            long ticks;
            if ( long.TryParse(this.GetItemMeta(m_ModelSelectionLru.Name, name, "utcTicks"), out ticks))
            {
                return new DateTime(ticks, DateTimeKind.Utc);
            }
            // A model that was never selected, or whose stamp does not parse, reports
            // DateTime.MaxValue. This places it after every recorded time when sorting in
            // ascending order.
            return DateTime.MaxValue;
        }

    }
}
