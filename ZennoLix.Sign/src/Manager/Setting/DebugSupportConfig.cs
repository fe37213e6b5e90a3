/*
 * Holds three XML-serialized debug feature flags, all on by default. Each property setter also
 * writes its value into Configs under a fixed key. Because XmlSerializer assigns through these
 * setters, Configs stays in step with the fields after deserialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Drawing.Design;

namespace ZennoLix.Sign.Manager.Setting
{
    public class DebugSupportConfig
    {
        // Properties
        [XmlIgnore()]
        public Dictionary<string, bool> Configs
        {
            // This is the live dictionary, and writing to it does not change the bool properties.
            get { return _configs; }
        }

        [XmlIgnore()]
        public bool Enable
        {
            // Not serialized. For example, all three false gives false, and any single true gives
            // true.
            get { return (_support_logDownload || _support_screenshot || _support_reboot); }
        }

        [XmlElement("logDownload", typeof(bool))]
        public bool LogDownload
        {
            get { return _support_logDownload; }
            set
            {
                _support_logDownload = value;
                _configs["logDownload"] = value;
            }
        }

        [XmlElement("screenshot", typeof(bool))]
        public bool Screenshot
        {
            get { return _support_screenshot; }
            set
            {
                _support_screenshot = value;
                _configs["screenshot"] = value;
            }
        }

        [XmlElement("reboot", typeof(bool))]
        public bool Reboot
        {
            get { return _support_reboot; }
            set
            {
                _support_reboot = value;
                _configs["reboot"] = value;
            }
        }

        // Construtors
        public DebugSupportConfig()
        {
            // The flags are assigned through the setters rather than left to their field
            // initializers, so Configs holds all three keys from the start. _configs is
            // initialized before this body runs.
            LogDownload = true;
            Screenshot = true;
            Reboot = true;
        }
        // Data members
        private Dictionary<string, bool> _configs = new Dictionary<string, bool>();
        private bool _support_logDownload = true;
        private bool _support_screenshot = true;
        private bool _support_reboot = true;
    }
}
