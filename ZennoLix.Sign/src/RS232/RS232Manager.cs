/*
 * Keeps the in-memory set of RS-232 protocols keyed by display name, behind a shared instance
 * created on first request. The constructor seeds a default entry keyed "New". Load then adds
 * protocols decoded from the settings document and merges the built-in file last on every path,
 * and GenerateXml writes the stored protocols back out, leaving out new entries. Lookups return
 * clones of stored protocols, while SetProtocol stores the caller's object itself and records it
 * as the last selection, which in turn decides the result of the parameterless IsNewProtocol.
 */
namespace ZennoLix.Sign.RS232
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Serialization;

    #endregion using
    public class RS232Manager
    {
        #region Singleton
        // 靜態區域變數 : singleton 特性之一 : 類別中只有"唯一的實例"(對外而言)
        private static RS232Manager c_Instance = null;
        // 宣告靜態方法,供外界取得"類別中唯一實例". (通常靜態方法名稱會使用GetInstance)
        public static RS232Manager GetInstance()
        {
            if (c_Instance == null)
            {
                c_Instance = new RS232Manager();
            }
            return c_Instance;
        }
        #endregion

        // 紀錄的通訊協定
        private Dictionary<String, RS232Protocol> _savedProtocols = new Dictionary<String, RS232Protocol>();

        // 記錄最後一次選取的通訊協定
        public String LastSelectProtocolName { get; set; }

        // 已經儲存的通訊協定列表
        public ReadOnlyCollection<String> SavedProtocolNameSet
        {
            get
            {
                List<String> nameSet = _savedProtocols.Keys.ToList();
                return nameSet.AsReadOnly();
            }
        }

        // 建構式
        public RS232Manager()
        {
            RS232Protocol protocol = new RS232Protocol();
            _savedProtocols.Add(protocol.DisplayName, protocol);
        }

        // 從檔案中載入已紀錄的協定
        public void Load(XmlDocument settingDoc, String productName = null)
        {
            // With no document or no settings/rs-232 node, only the default entry and the built-in
            // protocols remain.
            if (null == settingDoc)
            {
                AddBuiltInProtocol(productName);
                return;
            }

            XmlNode xmlNode = settingDoc.SelectSingleNode("settings/rs-232");
            if (null == xmlNode)
            {
                AddBuiltInProtocol(productName);
                return;
            }

            try  // 解碼設定檔
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(RS232XmlEntity));
                XmlReader reader = XmlReader.Create(new StringReader(xmlNode.OuterXml));
                RS232XmlEntity settings = (RS232XmlEntity)xmlSerializer.Deserialize(reader);
                reader.Close();

                foreach (RS232Protocol val in settings.Protocols)
                {
                    // A protocol read without a displayName attribute keeps the constructor
                    // default "New"; renaming it to its name attribute keeps it from colliding
                    // with the default entry.
                    if (val.DisplayName.Equals("New", StringComparison.InvariantCultureIgnoreCase))
                    {
                        val.DisplayName = val.Name;
                    }
                    // Add throws on a key already present, such as a name repeated in the file or
                    // a second Load; the catch below swallows it, so the protocols after it are
                    // not loaded.
                    _savedProtocols.Add(val.DisplayName, val);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                AddBuiltInProtocol(productName);
            }
        }

        // 將以記錄的協定轉成 Xml 格式，但註記為新增的(未送出的通訊協定會被註記為 New)不做序列化處理
        public String GenerateXml()
        {
            String xmlValue = String.Empty;

            RS232XmlEntity settings = new RS232XmlEntity();
            // The global section always carries the class defaults, not values taken from any
            // stored protocol.
            settings.GlobalSetting.Baudrate = RS232Protocol.DEFAULT_BAUDRATE;
            settings.GlobalSetting.RepeatCount = RS232Protocol.DEFAULT_REPEAT_COUNT;
            settings.GlobalSetting.RepeatInterval = RS232Protocol.DEFAULT_REPEAT_INTERVAL;
            // A protocol is written only when its DisplayName is itself a key and is not "New", so
            // the default entry and any protocol stored under a different key are left out.
            settings.Protocols = (from item in _savedProtocols.Values where !this.IsNewProtocol(item.DisplayName) select item).ToArray();

            XmlSerializer xmlSerializer = new XmlSerializer(typeof(RS232XmlEntity));
            using (StringWriter stringWriter = new StringWriter())
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter))
                {
                    xmlSerializer.Serialize(xmlWriter, settings, ns);
                    xmlValue = stringWriter.ToString();
                }
            }
            // 將 xml 標頭 <?xml version="1.0" encoding="utf-8"?> 拿掉
            int pos = xmlValue.IndexOf("?>") + 2;
            // If "?>" is found at index 36, pos is 38 and the returned text starts right after the
            // declaration.
            xmlValue = xmlValue.Substring(pos);
            return xmlValue;
        }

        // 是否為新增的通訊協定
        public Boolean IsNewProtocol(String protocolDisplayName = null)
        {
            // 空參數且無記錄 或是空參數紀錄為新增
            if (String.IsNullOrEmpty(protocolDisplayName))
            {
                // With no argument the answer depends only on the last selection: unset or "New"
                // means new, and any other name counts as not new without checking that it is
                // still stored.
                if (String.IsNullOrEmpty(this.LastSelectProtocolName)
                     || this.LastSelectProtocolName.Equals("New", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            else
            {
                // With a name, "New" in any letter case and any name that is not a key both count
                // as new; "new" and an unsaved "Lobby" both return true.
                if (protocolDisplayName.Equals("New", StringComparison.InvariantCultureIgnoreCase)
                    || !_savedProtocols.ContainsKey(protocolDisplayName))
                {
                    return true;
                }
            }
            return false;
        }

        // 指定名稱的通訊協定是否存在
        public Boolean CheckProtocolExist(String protocolDisplayName)
        {
            return _savedProtocols.ContainsKey(protocolDisplayName);
        }

        // 回傳預設通訊協定複本
        public RS232Protocol GetProtocol()
        {
            // Every stored key passes ContainsKey, so only a key equal to "New" ignoring case can
            // match; the first such entry is cloned.
            var find = from item in _savedProtocols where this.IsNewProtocol(item.Key) select item;
            return find.FirstOrDefault().Value.Clone() as RS232Protocol;
        }

        // 回傳指定名稱的通訊協定
        public RS232Protocol GetProtocol(String protocolDisplayName)
        {
            // An empty or unknown name falls back to a clone of the "New" entry; the second check
            // also routes a stored key such as "new" to that same entry.
            if (String.IsNullOrEmpty(protocolDisplayName) || !_savedProtocols.ContainsKey(protocolDisplayName))
            {
                return _savedProtocols["New"].Clone() as RS232Protocol;
            }

            if (this.IsNewProtocol(protocolDisplayName))
            {
                return _savedProtocols["New"].Clone() as RS232Protocol;
            }
            else
            {
                return _savedProtocols[protocolDisplayName].Clone() as RS232Protocol;
            }
        }

        // 儲存/更新指定名稱的通訊協定結構
        public void SetProtocol(String protocolDisplayName, RS232Protocol protocol)
        {
            if (String.IsNullOrEmpty(protocolDisplayName))
            {
                throw new ArgumentNullException("protocolDisplayName");
            }
            // The indexer adds or replaces, and the object itself is kept, so later changes the
            // caller makes to it show up in the stored set.
            _savedProtocols[protocolDisplayName] = protocol;
            this.LastSelectProtocolName = protocolDisplayName;
        }

        // 綁定 RS232
        public void BindTarget(String protocolDisplayName, Guid bindID, RS232BindType bindType)
        {
            if (_savedProtocols.ContainsKey(protocolDisplayName))
            {
                _savedProtocols[protocolDisplayName].BindTargets.AddTarget(bindID, bindType);
            }
        }

        // 解除綁定 RS232
        public void UnbindTarget(Guid bindID)
        {
            foreach (RS232Protocol val in _savedProtocols.Values)
            {
                // Stops at the first protocol that reports a removal, so an ID bound under several
                // protocols is removed from just one of them.
                if (val.BindTargets.RemoveTarget(bindID))
                {
                    break;
                }
            }
        }

        // 刪除指定通訊協定
        public void RemoveProtocol(String protocolName)
        {
            _savedProtocols.Remove(protocolName);
        }
        /// <summary>
        /// Merges protocols from Defaults/RS232.builtIn.specific.xml beside the assembly; a missing
        /// or unreadable file leaves the dictionary unchanged.
        /// </summary>
        private void AddBuiltInProtocol(String productName)
        {
            XmlDocument settingDoc = new XmlDocument();
            XmlNode xmlNode;

            try
            {
                UriBuilder canonicalDir = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                String settingPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Uri.UnescapeDataString(canonicalDir.Path)), "Defaults", "RS232.builtIn.specific.xml");
                if (!File.Exists(settingPath))
                {
                    return;
                }
                settingDoc.Load(settingPath);
            }
            catch (Exception)
            {
                return;
            }

            xmlNode = settingDoc.SelectSingleNode("rs-232");
            if (null == xmlNode)
            {
                return;
            }

            try
            {
                // An existing "display" entry is dropped only when both its screen-power commands
                // equal these two fixed strings ignoring case; it is removed even if the built-in
                // file does not supply a replacement.
                if (_savedProtocols.ContainsKey ("display") && _savedProtocols["display"].Command_Display_On.Equals ("899s!001", StringComparison.InvariantCultureIgnoreCase)
                    && _savedProtocols["display"].Command_Display_Off.Equals("899s!000", StringComparison.InvariantCultureIgnoreCase))
                {
                    _savedProtocols.Remove("display");
                }

                XmlSerializer xmlSerializer = new XmlSerializer(typeof(RS232XmlEntity));
                XmlReader reader = XmlReader.Create(new StringReader(xmlNode.OuterXml));
                RS232XmlEntity settings = (RS232XmlEntity)xmlSerializer.Deserialize(reader);
                reader.Close();

                foreach (RS232Protocol val in settings.Protocols)
                {
                    // Unlike Load, the indexer replaces entries with the same display name, so
                    // built-in protocols take precedence over saved ones.
                    _savedProtocols[val.DisplayName] = val;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
