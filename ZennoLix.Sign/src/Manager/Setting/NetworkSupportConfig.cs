/*
 * Holds two XML-serialized connection flags, LAN and WiFi, both on by default. Each setter mirrors
 * its value into Configs under a short key.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Drawing.Design;

namespace ZennoLix.Sign.Manager.Setting
{
    public class NetworkSupportConfig
    {
        // Properties
        [XmlIgnore()]
        public Dictionary<string, bool> Configs
        {
            get { return _configs; }
        }

        /// <summary>
        /// 是否有開啟任一連線功能
        /// </summary>
        [XmlIgnore()]
        public bool Enable
        {
            // Not serialized, and true when either connection type is enabled.
            get { return (_support_lan || _support_wifi); }
        }

        /// <summary>
        /// 是否開啟經由網路線的連線
        /// </summary>
        [XmlElement("useLAN", typeof(bool))]
        public bool LAN
        {
            get { return _support_lan; }
            set
            {
                _support_lan = value;
                // The dictionary key "lan" differs from the XML element name "useLAN", and
                // likewise "wifi" differs from "useWiFi".
                _configs["lan"] = value;
            }
        }

        /// <summary>
        /// 是否開啟經由無限網路的連線
        /// </summary>
        [XmlElement("useWiFi", typeof(bool))]
        public bool WiFi
        {
            get { return _support_wifi; }
            set
            {
                _support_wifi = value;
                _configs["wifi"] = value;
            }
        }

        /// <summary>
        /// The setters are used here so that both Configs keys exist even before any XML is read.
        /// </summary>
        public NetworkSupportConfig()
        {
            LAN = true;
            WiFi = true;
        }
        private Dictionary<string, bool> _configs = new Dictionary<string, bool>();
        private bool _support_lan = true;
        private bool _support_wifi = true;
    }
}
