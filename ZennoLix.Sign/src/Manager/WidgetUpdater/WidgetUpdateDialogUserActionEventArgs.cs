/*
 * Carries the user's choice from the widget update dialog and defines the XML shapes of the local
 * widget index: a root of widget modules, each holding version branches. The collection properties
 * hand out array copies. Changes go through Add or Clear, or through assigning a whole new array,
 * which is also how XmlSerializer fills them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoLix.Sign.Manager.WidgetUpdater
{
    public class WidgetUpdateDialogUserActionEventArgs : EventArgs
    {
        public enum UserAction
        {
            DoUpdate = 1,
            CancelUpdate = 2
        }

        public bool KeepLatestVersionOnly { get; private set; }
        public UserAction ActionType { get; private set; }
        public List<WidgetUpdateInfo> UpdateInfos { get; private set; }
        /// <summary>
        /// updateInfos defaults to null, which fits a CancelUpdate action that carries no widgets.
        /// </summary>
        public WidgetUpdateDialogUserActionEventArgs(UserAction actionType, List<WidgetUpdateInfo> updateInfos = null,
            bool keepLastVersionOnly = false)
        {
            ActionType = actionType;
            UpdateInfos = updateInfos;
            KeepLatestVersionOnly = keepLastVersionOnly;
        }
    }

    public class LocalWidgetBranch
    {
        [System.Xml.Serialization.XmlAttribute("version")] public string Version { get; set; }
        [System.Xml.Serialization.XmlElement("location")] public string Location { get; set; }
    }

    public class LocalWidgetModule
    {
        [System.Xml.Serialization.XmlAttribute("id")] public string Id { get; set; }
        [System.Xml.Serialization.XmlElement("name")] public string DisplayName { get; set; }

        /// <summary>
        /// Starts empty, so a module read from XML with no branch elements still has a usable list.
        /// </summary>
        private List<LocalWidgetBranch> _branches = new List<LocalWidgetBranch>();
        [System.Xml.Serialization.XmlElement("branch", typeof(LocalWidgetBranch))]
        public LocalWidgetBranch[] Branches
        {
            // Returns a new array each time, so changing its elements' order or slots does not
            // touch the module; writing a rearranged array back through the setter does.
            get
            {
                return _branches.ToArray();
            }
            set
            {
                // A null array is ignored and the current branches stay as they are.
                if (value != null)
                {
                    _branches = new List<LocalWidgetBranch>(value);
                }
            }
        }

        public void Add(LocalWidgetBranch branch)
        {
            _branches.Add(branch);
        }

        public void Clear()
        {
            _branches.Clear();
        }
    }

    [System.Serializable]
    [System.Xml.Serialization.XmlRoot("root")]
    public class LocalWidgetXmlEntity
    {
        /// <summary>
        /// Holds the widget modules in the order they were added or read from XML.
        /// </summary>
        private List<LocalWidgetModule> _widgets = new List<LocalWidgetModule>();

        [System.Xml.Serialization.XmlElement("widget", typeof(LocalWidgetModule))]
        public LocalWidgetModule[] Widgets
        {
            get
            {
                return _widgets.ToArray();
            }
            set
            {
                // A null array is ignored, so the current module list is kept.
                if (value != null)
                {
                    _widgets = new List<LocalWidgetModule>(value);
                }
            }
        }

        public void Add(LocalWidgetModule module)
        {
            _widgets.Add(module);
        }
    }
}
