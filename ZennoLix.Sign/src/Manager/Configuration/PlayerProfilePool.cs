/*
 * Loads player device profiles from a signapps configuration XML stream into a pool keyed by
 * DeviceType and answers lookups from it. GetProfilePool is the only way to build a pool, since
 * the constructor is private. It reads each family's uuidPrefix and each player's type, compatible
 * model names and optional layout into a PlayerProfile. GetPlayerProfile looks a profile up by
 * type. GetDeviceType maps a model name to a type by searching the compatible models of every
 * profile, and falls back to DeviceTypeUtility.Parse when none matches.
 */
using ZennoLix.Panda;
using ZennoLix.Panda.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

namespace ZennoLix.Sign.Manager.Configuration
{
    public class PlayerProfilePool
    {
        public static PlayerProfilePool GetProfilePool(Stream xml)
        {
            PlayerProfilePool ppp = new PlayerProfilePool();

            // Rewinds first, so the stream must be seekable and can be shared with other readers
            // that read it before or after this one.
            xml.Seek(0, SeekOrigin.Begin);
            XmlDocument doc = new XmlDocument();
            doc.Load(xml);
            XmlNamespaceManager xmlns = new XmlNamespaceManager(doc.NameTable);
            xmlns.AddNamespace("sign", xml_namespace);

            foreach (XmlNode family_node in doc.DocumentElement.SelectNodes("sign:playerprofile/sign:family", xmlns))
            {
                // A family without a uuidPrefix attribute throws here and the whole load fails;
                // every player in the family shares this prefix.
                string uuid_prefix = family_node.Attributes["uuidPrefix"].Value;

                foreach (XmlNode player_node in family_node.SelectNodes("sign:player", xmlns))
                {
                    DeviceType deviceType = DeviceType.Unknown;
                    // An internalType that is missing or not a DeviceType name leaves the player
                    // as Unknown instead of stopping the load.
                    try { deviceType = (DeviceType)Enum.Parse(typeof(DeviceType), player_node.Attributes["internalType"].Value); }
                    catch (Exception) { }

                    List<string> compatibilities = new List<string>();
                    foreach (XmlNode compatibilitiModel_node in player_node.SelectNodes("sign:compatibilty/sign:model", xmlns))
                    {
                        compatibilities.Add(compatibilitiModel_node.InnerText);
                    }

                    Profile profile = new Profile(uuid_prefix, deviceType, compatibilities.ToArray(), false, false,
                        new Content(), new Dictionary<string, ModuleGroup>());

                    XmlNode layout_node = player_node.SelectSingleNode("sign:layout", xmlns);
                    // Size.Empty stands for a player with no layout element; a layout that lacks
                    // width or height, or has non-numeric values, throws.
                    Size layout = Size.Empty;
                    if (null != layout_node)
                    {
                        layout = new Size(
                            Convert.ToInt32(layout_node.Attributes["width"].Value),
                            Convert.ToInt32(layout_node.Attributes["height"].Value));
                    }

                    // TryAdd keeps the first profile for each DeviceType and silently drops later
                    // duplicates, including further Unknown players.
                    ppp._dicProfile.TryAdd(deviceType, new PlayerProfile(profile, layout));
                }
            }
            return ppp;
        }

        private static readonly string xml_namespace = "urn:schemas-signapps-conf-1-0";

        private ConcurrentDictionary<DeviceType, PlayerProfile> _dicProfile =
            new ConcurrentDictionary<DeviceType, PlayerProfile>();

        private PlayerProfilePool()
        {
        }


        /// <summary>
        /// Returns a new array copy of the current values, in no order that ConcurrentDictionary
        /// promises.
        /// </summary>
        public PlayerProfile[] Profiles { get { return _dicProfile.Values.ToArray(); } }

        public PlayerProfile GetPlayerProfile(DeviceType deviceType)
        {
            PlayerProfile pf = null;
            // Returns null when no player of this type was loaded.
            if (_dicProfile.TryGetValue(deviceType, out pf))
            {
                return pf;
            }
            return null;
        }

        /// <summary>
        /// <para>To get the DeviceType from the model name.</para>
        /// </summary>
        public DeviceType GetDeviceType(string modelname)
        {
            // Looks in every profile for a compatible model equal to modelname ignoring case, so
            // "abc-1" matches "ABC-1". If several profiles list the name, the first one enumerated
            // wins, and the enumeration order is not promised.
            foreach (KeyValuePair<DeviceType, PlayerProfile> kvp in _dicProfile)
            {
                try
                {
                    // A null modelname or a null compatible model throws NullReferenceException,
                    // which skips this profile. An empty compatible model matched by an empty name
                    // returns an empty string, which does not count as a hit.
                    if (!string.IsNullOrEmpty(kvp.Value.Profile.CompatibleModels.FirstOrDefault(profilemodel => { return profilemodel.ToUpperInvariant() == modelname.ToUpperInvariant(); })))
                        return kvp.Value.Profile.InternalType;
                }
                catch (NullReferenceException)
                { }
            }
            // With no match in the pool, the name is parsed directly.
            return DeviceTypeUtility.Parse(modelname);
        }
    }

    public class PlayerProfile
    {
        public Profile Profile { get; private set; }

        public Size Layout { get; private set; }

        internal PlayerProfile(Profile profile, Size layout)
        {
            Profile = profile;
            Layout = layout;
        }
    }
}
