/*
 * Keeps a per-player map of setting values keyed by PropertyType and writes it out as an XML
 * config file for a device. Two subclasses translate each PropertyType into the dotted key name
 * used by one device API generation, and their reverse lookup turns a key back into a
 * PropertyType. PlayerPropertyUtility picks the subclass from the device type's API. It serializes
 * the map, a fixed admin user and a given password through the XmlSerializer-annotated classes at
 * the end. The map itself is the same for both APIs; only the names differ per subclass.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

using ZennoLix.Panda;

namespace ZennoLix.Sign.Player
{
    internal abstract class PlayerProperties : IPlayerProperties
    {
        /// <summary>
        /// Returns a new list on each call, so callers cannot change the map through it and later
        /// edits are not reflected.
        /// </summary>
        public ReadOnlyCollection<KeyValuePair<PropertyType, string>> Settings
        {
            get { return _settings.ToList().AsReadOnly(); }
        }

        public Guid PlayerID
        {
            get { return _playerid; }
        }

        /// <summary>
        /// Overwrites an existing value for the same type instead of throwing.
        /// </summary>
        public void AddOrUpdate(PropertyType proptype, string propvalue)
        {
            _settings[proptype] = propvalue;
        }

        public bool IsEmpty()
        {
            return _settings.Count == 0;
        }

        public string PropertyName(PropertyType proptype)
        {
            return _getPropName(proptype);
        }

        public PropertyType ConvertToPropertyType(string propname)
        {
            return _getPropType(propname);
        }

        /// <summary>
        /// Removing a type that is not present does nothing.
        /// </summary>
        public void Remove(PropertyType proptype)
        {
            _settings.Remove(proptype);
        }

        public bool TryGetPropertyValue(PropertyType proptype, out string propvalue)
        {
            return _settings.TryGetValue(proptype, out propvalue);
        }

        protected PlayerProperties(Guid playerID)
        {
            _playerid = playerID;
        }

        /// <summary>
        /// Copies the entries into a new dictionary, so edits to the copy do not reach the
        /// original.
        /// </summary>
        protected PlayerProperties(PlayerProperties obj)
            : this(obj.PlayerID)
        {
            _settings = obj.Settings.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Subclasses supply the per-API name table behind PropertyName and ConvertToPropertyType.
        /// </summary>
        protected abstract string _getPropName(PropertyType proptype);
        protected abstract PropertyType _getPropType(string propname);

        private readonly Guid _playerid;
        private Dictionary<PropertyType, string> _settings = new Dictionary<PropertyType, string>();
    }

    internal class Adapi10PlayerProperties : PlayerProperties
    {
        /// <summary>
        /// Types missing from this table, such as DisplayRotation or Ethernet_Enable, give an empty
        /// string.
        /// </summary>
        protected override string _getPropName(PropertyType proptype)
        {
            string propname = string.Empty;
            if (_dicProperty.TryGetValue(proptype, out propname))
                return propname;
            return string.Empty;
        }
        protected override PropertyType _getPropType(string propname)
        {
            // Searches the table linearly; names are unique, so at most one entry matches. An
            // unknown name yields default(PropertyType), the enum's zero value, rather than an
            // error.
            return _dicProperty.FirstOrDefault(kvp => kvp.Value == propname).Key;
        }

        internal Adapi10PlayerProperties(Guid playerID)
            : base(playerID)
        {
        }
        private Adapi10PlayerProperties(Adapi10PlayerProperties right)
            : base(right)
        {
        }

        /// <summary>
        /// Compared with Adapi20, display format and reboot schedule use different keys, and there
        /// are no rotation, ethernet-enable, wifi address or care-service entries.
        /// </summary>
        private static readonly Dictionary<PropertyType, string> _dicProperty =
            new Dictionary<PropertyType, string>
            {
                {PropertyType.PlayerName, "info.playerName"},
                {PropertyType.BootFromServer, "content.bootFromServer"},
                {PropertyType.ContentServerUrl, "content.serverUrl"},
                {PropertyType.TimezoneDescription, "time.tzDescription"},
                {PropertyType.DisplayFormat, "display.format"},
                {PropertyType.SoundLevel, "audio.soundLevel"},
                {PropertyType.Password, "security.users.admin.password"},
                {PropertyType.Ethernet_DHCP_Enabled, "net.ethernet.dhcp.enabled"},
                {PropertyType.Ethernet_IP, "net.ethernet.ip"},
                {PropertyType.Ethernet_Netmask, "net.ethernet.netmask"},
                {PropertyType.Ethernet_Gateway, "net.ethernet.gateway"},
                {PropertyType.Ethernet_DnsServers, "net.ethernet.dnsServers"},
                {PropertyType.Wifi_Enabled, "net.wifi.enabled"},
                {PropertyType.Wifi_Ssid, "net.wifi.ssid"},
                {PropertyType.Wifi_Authentication, "net.wifi.authentication"},
                {PropertyType.Wifi_password, "net.wifi.password"},
                {PropertyType.Schedule_Reboot_Days, "task.scheduledReboot.days"},
                {PropertyType.Schedule_Reboot_Time, "task.scheduledReboot.time"},
            };
    }

    internal class Adapi20PlayerProperties : PlayerProperties
    {
        /// <summary>
        /// Same lookups as Adapi10PlayerProperties, over the larger Adapi20 table.
        /// </summary>
        protected override string _getPropName(PropertyType proptype)
        {
            string propname = string.Empty;
            if (_dicProperty.TryGetValue(proptype, out propname))
                return propname;
            return string.Empty;
        }
        protected override PropertyType _getPropType(string propname)
        {
            return _dicProperty.FirstOrDefault(kvp => kvp.Value == propname).Key;
        }

        internal Adapi20PlayerProperties(Guid playerID)
            : base(playerID)
        {
        }
        private Adapi20PlayerProperties(Adapi20PlayerProperties right)
            : base(right)
        {
        }

        /// <summary>
        /// Display and audio keys address output 0, and the reboot schedule lives under schedule
        /// rather than task.
        /// </summary>
        private static readonly Dictionary<PropertyType, string> _dicProperty =
            new Dictionary<PropertyType, string>
            {
                {PropertyType.PlayerName, "info.playerName"},
                {PropertyType.BootFromServer, "content.bootFromServer"},
                {PropertyType.ContentServerUrl, "content.serverUrl"},
                {PropertyType.TimezoneDescription, "time.tzDescription"},
                {PropertyType.DisplayFormat, "hardware.videoOut.0.format"},
                {PropertyType.DisplayRotation, "hardware.videoOut.0.rotation"},
                {PropertyType.SoundLevel, "hardware.audioOut.0.masterSoundLevel"},
                {PropertyType.Password, "security.users.admin.password"},
                {PropertyType.Ethernet_Enable, "net.ethernet.enabled"},
                {PropertyType.Ethernet_DHCP_Enabled, "net.ethernet.dhcp.enabled"},
                {PropertyType.Ethernet_IP, "net.ethernet.ip"},
                {PropertyType.Ethernet_Netmask, "net.ethernet.netmask"},
                {PropertyType.Ethernet_Gateway, "net.ethernet.gateway"},
                {PropertyType.Ethernet_DnsServers, "net.ethernet.dnsServers"},
                {PropertyType.Wifi_Enabled, "net.wifi.enabled"},
                {PropertyType.Wifi_Ssid, "net.wifi.ssid"},
                {PropertyType.Wifi_Authentication, "net.wifi.authentication"},
                {PropertyType.Wifi_password, "net.wifi.password"},
                {PropertyType.Wifi_encryption, "net.wifi.encryption"},
                {PropertyType.Wifi_DHCP_Enabled, "net.wifi.dhcp.enabled"},
                {PropertyType.Wifi_IP, "net.wifi.ip"},
                {PropertyType.Wifi_Gateway, "net.wifi.gateway"},
                {PropertyType.Wifi_Netmask, "net.wifi.netmask"},
                {PropertyType.Wifi_DnsServers, "net.wifi.dnsServers"},
                {PropertyType.Schedule_Reboot_Days, "schedule.reboot.days"},
                {PropertyType.Schedule_Reboot_Time, "schedule.reboot.time"},
                {PropertyType.ZennoLixCareService_Enable, "app.settings.com.zennolix.icareservice.enabled"},
            };
    }

    #region PlayerPropertyUtility

    public static class PlayerPropertyUtility
    {
        /// <summary>
        /// Device types whose API is neither Adapi20 nor Adapi10 get the Adapi20 mapping.
        /// </summary>
        public static IPlayerProperties CreateEntity(Guid playerid, DeviceType dtype)
        {
            switch(DeviceTypeUtility.ApiOfType(dtype))
            {
                case DeviceApi.Adapi20: return new Adapi20PlayerProperties(playerid);
                case DeviceApi.Adapi10: return new Adapi10PlayerProperties(playerid);
                default: return new Adapi20PlayerProperties(playerid);
            }
        }

        /// <summary>
        /// Builds the config object and turns each setting into a name/value pair through the
        /// props' own name table. Writes it to createDir/config.xml, indented and without an XML
        /// declaration. Any exception, such as a missing folder, gives false. Example: a PlayerName
        /// of "Lobby" on an Adapi20 entity becomes a property named info.playerName with value
        /// Lobby.
        /// </summary>
        public static bool CreateConfigFile(string createDir, string password, IPlayerProperties props)
        {
            try
            {
                PlayerConfigFile configFile = new PlayerConfigFile();
                configFile.Security.User = ConfigUser;
                configFile.Security.Password = password;
                foreach (var kvp in props.Settings)
                {
                    configFile.UserPref.AddProperty(
                        new ConfigPlayerProperty
                        {
                            Name = props.PropertyName(kvp.Key),
                            Value = kvp.Value,
                        });
                }

                // Mapping the empty prefix to the config namespace makes it the default namespace,
                // so elements are written without a prefix.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", ConfigNamespace);

                XmlSerializer serializer = new XmlSerializer(configFile.GetType());
                XmlWriter writer = XmlWriter.Create(Path.Combine(createDir, ConfigFilename),
                                                    new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true });
                serializer.Serialize(writer, configFile, ns);
                writer.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static readonly string ConfigFilename = "config.xml";
        /// <summary>
        /// Must match the namespace in PlayerConfigFile's XmlRoot attribute.
        /// </summary>
        private static readonly string ConfigNamespace = "http://schemas.adfotain.org/config-1.0";
        private static readonly string ConfigUser = "admin";
    }

    #endregion
    
    #region PlayerConfigFile

    /// <summary>
    /// The field initializers make sure Security and UserPref exist before CreateConfigFile writes
    /// to them.
    /// </summary>
    [XmlRoot(ElementName = "configuration", Namespace = "http://schemas.adfotain.org/config-1.0")]
    public class PlayerConfigFile
    {
        [XmlElement("security")]
        public Security Security = new Security();

        [XmlElement("userPref")]
        public UserPref UserPref = new UserPref();
    }
    
    /// <summary>
    /// Serialized as user and password child elements of security.
    /// </summary>
    public class Security
    {
        [XmlElement("user")]
        public string User;

        [XmlElement("password")]
        public string Password;
    }

    /// <summary>
    /// One userPref entry, written as name and value attributes rather than child elements.
    /// </summary>
    public class ConfigPlayerProperty
    {
        [XmlAttribute("name")]
        public string Name;

        [XmlAttribute("value")]
        public string Value;
    }

    #endregion
}
