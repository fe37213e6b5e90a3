/*
 * Builds the settings for one named product from the same configuration XML that fills
 * PlayerProfilePool. GetProfile finds the first product element whose profile lists the exact
 * name. It reads that product's codes, upgrade GUID, update file name, support email and maximum
 * counts into a ProductProfile, then adds player entries from the model list and resolves each one
 * through the pool. Any failure while reading, including no matching product, is swallowed, and a
 * NullProductProfile is returned. ProductProfile keeps only players whose DeviceType is known.
 */
using ZennoLix.Panda;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ZennoLix.Sign.Manager.Configuration
{
    public static class ProductProfileFactory
    {
        private static readonly string xml_namespace = "urn:schemas-signapps-conf-1-0";

        public static IProductProfile GetProfile(Stream xml, string productName, PlayerProfilePool profilePool)
        {
            // Rewinds so the same stream can be read here after another reader such as
            // PlayerProfilePool.GetProfilePool has consumed it; the stream must be seekable.
            xml.Seek(0, SeekOrigin.Begin);
            XmlDocument doc = new XmlDocument();
            doc.Load(xml);

            XmlNamespaceManager xmlns = new XmlNamespaceManager(doc.NameTable);
            xmlns.AddNamespace("sign", xml_namespace);

            XmlNode product_node = null;
            foreach (XmlNode candidate_node in doc.DocumentElement.SelectNodes(@"sign:productList/sign:product", xmlns))
            {
                bool found = false;
                // Names are compared with ==, so the match is case-sensitive and ordinal. A
                // product may list several productname elements, and any one that matches selects
                // the product.
                foreach (XmlNode name_node in candidate_node.SelectNodes(@"sign:profile/sign:productname", xmlns))
                {
                    if (name_node.InnerText == productName)
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    product_node = candidate_node;
                    break;
                }
            }

            // If no product matched, product_node is still null here, so the first access throws
            // and control lands in the empty catch.
            try
            {
                XmlNode profile_node = product_node.SelectSingleNode(@"sign:profile", xmlns);
                // Every element read here must exist. A missing element throws on InnerText, and
                // UpgradeCode text that is not a GUID throws from Guid.Parse; either way the
                // result is NullProductProfile.
                ProductProfile ret = new ProductProfile()
                {
                    ProductCode = product_node.Attributes["code"].Value,
                    ProductName = productName,
                    TemplateFilterKey = profile_node.SelectSingleNode(@"sign:templatefilterkey", xmlns).InnerText,
                    UpgradeCode = Guid.Parse(profile_node.SelectSingleNode(@"sign:upgradecode", xmlns).InnerText),
                    UpdateXMLFileName = profile_node.SelectSingleNode(@"sign:updatexmlfilename", xmlns).InnerText,
                    SupportEmail = profile_node.SelectSingleNode(@"sign:supportemail", xmlns).InnerText,
                };

                XmlNode maxcount_node = profile_node.SelectSingleNode(@"sign:maxcount", xmlns);
                // Convert.ToInt32 turns the element text into a number, so "20" gives 20; empty or
                // non-numeric text throws FormatException and the whole product becomes
                // NullProductProfile.
                ret.MaxPlaylistCount = Convert.ToInt32(maxcount_node.SelectSingleNode(@"sign:playlist", xmlns).InnerText);
                ret.MaxPlayerCountAssignToPlaylist = Convert.ToInt32(maxcount_node.SelectSingleNode(@"sign:assignableplayer", xmlns).InnerText);
                ret.MaxScheduleCount = Convert.ToInt32(maxcount_node.SelectSingleNode(@"sign:schedule", xmlns).InnerText);
                ret.MaxPresentationCount = Convert.ToInt32(maxcount_node.SelectSingleNode(@"sign:presentation", xmlns).InnerText);
                ret.MaxGPIOCount = Convert.ToInt32(maxcount_node.SelectSingleNode(@"sign:gpio", xmlns).InnerText);

                XmlNode model_node = product_node.SelectSingleNode(@"sign:modelList", xmlns);

                // Each player element with an internalType names a device type. Every compatible
                // model of that type's pooled profile becomes its own entry, so a profile that
                // lists three models adds three entries sharing one PlayerProfile.
                foreach (XmlNode player_node in model_node.SelectNodes(@"sign:player", xmlns))
                {
                    DeviceType deviceType = DeviceType.Unknown;
                    if (null != player_node.Attributes["internalType"])
                    {
                        deviceType = DeviceTypeUtility.Parse(player_node.Attributes["internalType"].Value);
                    }
                    // A player with no internalType, an unparsable one, or a type missing from the
                    // pool adds nothing.
                    if (DeviceType.Unknown != deviceType)
                    {
                        PlayerProfile ppf = profilePool.GetPlayerProfile(deviceType);
                        if (null != ppf)
                        {
                            foreach (string name in ppf.Profile.CompatibleModels)
                            {
                                // These entries get no Description, so it stays null.
                                PlayerProfileForProduct p4p = new PlayerProfileForProduct()
                                {
                                    Name = name,
                                    PlayerProfile = profilePool.GetPlayerProfile(deviceType),
                                };
                                ret.AddPlayer(p4p);
                            }
                        }
                    }
                }

                // A model element is resolved by name through the pool. Names that resolve to no
                // profile give DeviceType Unknown, so AddPlayer drops them. A model without a
                // modeldescription fails the whole product.
                foreach (XmlNode model_model_node in model_node.SelectNodes(@"sign:model", xmlns))
                {
                    // A model without a name attribute is resolved with an empty name.
                    string name = string.Empty;
                    if (null != model_model_node.Attributes["name"])
                    {
                        name = model_model_node.Attributes["name"].Value;
                    }
                    PlayerProfileForProduct p4p = new PlayerProfileForProduct()
                    {
                        Name = name,
                        PlayerProfile = profilePool.GetPlayerProfile(profilePool.GetDeviceType(name)),
                        Description = model_model_node.SelectSingleNode(@"sign:modeldescription", xmlns).InnerText,
                    };
                    // AddPlayer does not compare names, so a model listed both here and as a
                    // compatible model of a player element appears twice.
                    ret.AddPlayer(p4p);
                }

                return ret;
            }
            catch { }
            // Reached only through the catch, since the try block always returns.
            return new NullProductProfile();
        }
    }

    class ProductProfile : IProductProfile
    {
        /// <summary>
        /// The setters are internal, so only this assembly can fill these values; the factory sets
        /// them once while parsing.
        /// </summary>
        public string ProductCode { get; internal set; }
        public string ProductName { get; internal set; }
        public string TemplateFilterKey { get; internal set; }
        public Guid UpgradeCode { get; internal set; }
        public string UpdateXMLFileName { get; internal set; }
        public string SupportEmail { get; internal set; }

        public int MaxPlaylistCount { get; internal set; }
        public int MaxPlayerCountAssignToPlaylist { get; internal set; }
        public int MaxScheduleCount { get; internal set; }
        public int MaxPresentationCount { get; internal set; }
        public int MaxGPIOCount { get; internal set; }

        /// <summary>
        /// Returns a new array on each call, so callers cannot change the stored list through it.
        /// </summary>
        public PlayerProfileForProduct[] PlayerProfiles { get { return _players.ToArray(); } }
        /// <summary>
        /// Only players with a known DeviceType are kept. Entries without a PlayerProfile are
        /// Unknown and are skipped.
        /// </summary>
        internal void AddPlayer(PlayerProfileForProduct player)
        {
            if (DeviceType.Unknown != player.DeviceType)
            {
                _players.Add(player);
            }
        }

        /// <summary>
        /// Kept in insertion order: entries from player elements first, then entries from model
        /// elements.
        /// </summary>
        private List<PlayerProfileForProduct> _players = new List<PlayerProfileForProduct>();
    }

    class NullProductProfile : IProductProfile
    {
        /// <summary>
        /// Every member returns a fixed empty value: empty strings, Guid.Empty, zero and an empty
        /// array, so reading a failed profile does not throw.
        /// </summary>
        public string ProductCode { get { return string.Empty; } }
        public string ProductName { get { return string.Empty; } }
        public string TemplateFilterKey { get { return string.Empty; } }
        public Guid UpgradeCode { get { return Guid.Empty; } }
        public string UpdateXMLFileName { get { return string.Empty; } }
        public PlayerProfileForProduct[] PlayerProfiles { get { return new List<PlayerProfileForProduct>().ToArray(); } }
        public string SupportEmail { get { return string.Empty; } }

        public int MaxPlaylistCount { get { return 0; } }
        public int MaxPlayerCountAssignToPlaylist { get { return 0; } }
        public int MaxScheduleCount { get { return 0; } }
        public int MaxPresentationCount { get { return 0; } }
        public int MaxGPIOCount { get { return 0; } }
    }
}
