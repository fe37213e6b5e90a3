using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Manager.Setting
{
    /// <summary>
    /// Which configuration items each player hardware family supports, keyed by family name
    /// (DeviceHardwareFamily.ToString()). Read from an XML file of &lt;family name="…"&gt; entries; a
    /// family without an entry, or no file at all, supports every item.
    /// </summary>
    [XmlRoot("playerSupportConfig")]
    public class PlayerSupportConfigFilter
    {
        private readonly Dictionary<string, PlayerSupportConfig> _supportConfigs = new Dictionary<string, PlayerSupportConfig>();

        [XmlIgnore]
        public Dictionary<string, PlayerSupportConfig> SupportConfigs
        {
            get { return _supportConfigs; }
        }

        [XmlElement("family")]
        public PlayerSupportConfig[] Families
        {
            get { return _supportConfigs.Values.ToArray(); }
            set
            {
                _supportConfigs.Clear();
                foreach (var config in value ?? new PlayerSupportConfig[0])
                {
                    if (!string.IsNullOrEmpty(config.FamilyName))
                    {
                        _supportConfigs[config.FamilyName] = config;
                    }
                }
            }
        }

        /// <summary>
        /// An empty filter when the file is missing or unreadable.
        /// </summary>
        public static PlayerSupportConfigFilter Load(string path)
        {
            if (!File.Exists(path))
            {
                return new PlayerSupportConfigFilter();
            }
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (PlayerSupportConfigFilter)new XmlSerializer(typeof(PlayerSupportConfigFilter)).Deserialize(stream);
                }
            }
            catch (System.InvalidOperationException)
            {
                return new PlayerSupportConfigFilter();
            }
        }
    }

    /// <summary>
    /// The supported items of one hardware family.
    /// </summary>
    public class PlayerSupportConfig
    {
        [XmlAttribute("name")]
        public string FamilyName { get; set; }

        [XmlElement("basic")]
        public BasicSupportConfig BasicConfig { get; set; } = new BasicSupportConfig();

        [XmlElement("network")]
        public NetworkSupportConfig NetworkConfig { get; set; } = new NetworkSupportConfig();

        [XmlElement("debug")]
        public DebugSupportConfig DebugConfig { get; set; } = new DebugSupportConfig();
    }

    /// <summary>
    /// Basic items by key (&lt;config name="…" enabled="…"/&gt;).
    /// </summary>
    public class BasicSupportConfig
    {
        private readonly Dictionary<string, bool> _configs = new Dictionary<string, bool>();

        [XmlIgnore]
        public Dictionary<string, bool> Configs
        {
            get { return _configs; }
        }

        [XmlElement("config")]
        public BasicSupportItem[] Items
        {
            get { return _configs.Select(kv => new BasicSupportItem { Name = kv.Key, Enabled = kv.Value }).ToArray(); }
            set
            {
                _configs.Clear();
                foreach (var item in value ?? new BasicSupportItem[0])
                {
                    _configs[item.Name] = item.Enabled;
                }
            }
        }
    }

    public class BasicSupportItem
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("enabled")]
        public bool Enabled { get; set; }
    }
}
