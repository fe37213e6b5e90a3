/*
 * Parses a product configuration XML stream into two maps keyed by product code: one holds
 * name/value settings taken from each product's profile element, and the other holds the player
 * models listed under it. The pool passed in is used only during construction, to turn each
 * model's profile attribute into a device type and a profile. Product elements that repeat a code
 * are merged: their settings overwrite earlier values of the same name, and their players are
 * appended to the same list. GetValue and GetPlayerList only read the finished maps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ZennoLix.Panda.Configuration
{
    public class ProductProfile
    {
        #region "constant"
        /// <summary>
        /// Bound to the prefix "ad" in every XPath query below, so elements outside this namespace
        /// are never matched.
        /// </summary>
        private const string c_XmlNameSpace = "urn:schemas-adfotain-org:adfotain-manager-conf-1-0";
        /// <summary>
        /// Keys of the inner map are XmlNode.Name, which is the qualified name and keeps whatever
        /// prefix the document itself uses on those elements.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> m_CodeMap = new Dictionary<string, Dictionary<string, string>>();
        private Dictionary<string, List<Player>> m_PlayerMap = new Dictionary<string, List<Player>>();
        #endregion

        #region "constructor"
        public ProductProfile(Stream profileStream, PlayerProfilePool pool)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(profileStream);
            XmlNamespaceManager xmlNSM = new XmlNamespaceManager(doc.NameTable);
            xmlNSM.AddNamespace("ad", c_XmlNameSpace);
            XmlNodeList nodeList_product = doc.SelectNodes("//ad:productList/ad:product", xmlNSM);
            foreach (XmlNode node_product in nodeList_product)
            {
                // The code attribute is required; a product element without it throws here and
                // stops the whole load.
                string code = node_product.Attributes["code"].Value;
                if (!m_CodeMap.ContainsKey(code))
                    m_CodeMap.Add(code, new Dictionary<string, string>());
                Dictionary<string, string> profile = m_CodeMap[code];
                // "ad:*" takes every child element of profile in the namespace; when a name
                // repeats, the text of the last one wins.
                XmlNodeList nodeList_name_value = node_product.SelectNodes("ad:profile/ad:*", xmlNSM);
                foreach (XmlNode node_name_value in nodeList_name_value)
                {
                    if (profile.ContainsKey(node_name_value.Name))
                        profile[node_name_value.Name] = node_name_value.InnerText;
                    else
                        profile.Add(node_name_value.Name, node_name_value.InnerText);
                }
                if (!m_PlayerMap.ContainsKey(code))
                    m_PlayerMap.Add(code, new List<Player>());
                List<Player> playerList = m_PlayerMap[code];
                XmlNodeList nodeList_model = node_product.SelectNodes("ad:modelList/ad:model", xmlNSM);
                foreach (XmlNode node_model in nodeList_model)
                {
                    Player player = new Player();
                    // Both the profile attribute and the name child are required on each model,
                    // while description is optional and stays null when absent.
                    player.Type = pool.GetDeviceType(node_model.Attributes["profile"].Value);
                    player.Name = node_model.SelectSingleNode("ad:name", xmlNSM).InnerText;
                    if (node_model.SelectSingleNode("ad:description", xmlNSM) != null)
                        player.Description = node_model.SelectSingleNode("ad:description", xmlNSM).InnerText;
                    player.Profile = pool.GetProfile(player.Type);
                    playerList.Add(player);
                    // Entries missing either the content or the model attribute are skipped
                    // without error.
                    foreach (XmlNode node_unspported in node_model.SelectNodes("ad:compatibility/ad:unsupported", xmlNSM))
                    {
                        XmlAttribute contentAttr = node_unspported.Attributes["content"];
                        if (contentAttr == null)
                            continue;
                        XmlAttribute modelAttr = node_unspported.Attributes["model"];
                        if (modelAttr == null)
                            continue;
                        string targetModel = modelAttr.Value;
                        // Any content value other than the two listed maps to Unknown, so all such
                        // entries share one key.
                        PlayitemType ct = PlayitemType.Unknown;
                        switch (contentAttr.Value)
                        {
                            case "videoinput":
                                ct = PlayitemType.VideoInput;
                                break;
                            case "widget":
                                ct = PlayitemType.Widget;
                                break;
                        }
                        // One model string is kept per content type, so a later entry for the same
                        // type replaces an earlier one.
                        if (player.Unsupported.ContainsKey(ct))
                            player.Unsupported[ct] = targetModel;
                        else
                            player.Unsupported.Add(ct, targetModel);
                    }
                }
            }
        }
        #endregion

        #region "Public Member Function"
        /// <summary>
        /// An unknown code and an unknown key both give an empty string, which callers cannot tell
        /// apart from a stored empty value.
        /// </summary>
        public string GetValue(string code, string key)
        {
            if (!m_CodeMap.ContainsKey(code))
                return string.Empty;

            Dictionary<string, string> map = m_CodeMap[code];
            if (!map.ContainsKey(key))
                return string.Empty;

            return map[key];
        }
        /// <summary>
        /// ToArray gives callers a new array, so they cannot change the stored list, though the
        /// Player objects inside are shared.
        /// </summary>
        public Player[] GetPlayerList(string code)
        {
            if (m_PlayerMap.ContainsKey(code))
                return m_PlayerMap[code].ToArray();
            return new Player[0];
        }
        #endregion
    }

    public class Player
    {
        public DeviceType Type;
        public string Name;
        public string Description;
        public Profile Profile;
        /// <summary>
        /// Maps a content type to the model string taken from the unsupported entries.
        /// </summary>
        public Dictionary<PlayitemType, string> Unsupported = new Dictionary<PlayitemType, string>();
    }
}
