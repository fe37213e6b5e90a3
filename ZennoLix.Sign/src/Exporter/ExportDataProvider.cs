/*
 * Keeps, for each playlist ID, the latest translation result with its time and export mode in a
 * concurrent dictionary, and persists it as XML at the given location. Export jobs read entries
 * with Get and store fresh translations with the TranslateResult overload of Update. That overload
 * carries file IDs and ETags over from unchanged content files. The other Update overload fills in
 * the ID and tag of one file after it is uploaded. Load replaces the dictionary with the file's
 * entries, dropping playlists the playlist manager no longer returns, and Save writes the whole
 * dictionary back.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Exporter
{
    public class ExportDataProvider
    {
        private const string XML_ROOT = "root";
        private const string XML_VERSION = "version";
        private static readonly string CONFIG_VERSION = "1.0.0";
        private static readonly string XML_TRANSLATED_DATA = "TranslatedData";
        private static readonly string XML_TRANSLATED_DATA_UNIT = "Data";
        private static readonly string XML_TRANSLATED_DATA_UNIT_ID = "sourceid";
        private static readonly string XML_TRANSLATED_DATA_UNIT_TIME = "time";
        private static readonly string XML_TRANSLATED_DATA_MODE = "mode";

        private Uri _dataUri;
        /// <summary>
        /// The translation Update replaces each entry whole, while the per-file Update edits
        /// TransFileInfo objects inside an entry in place.
        /// </summary>
        private ConcurrentDictionary<Guid, TranslatedData> _exportDatas = new ConcurrentDictionary<Guid, TranslatedData>();

        public ExportDataProvider(Uri dataUri)
        {
            _dataUri = dataUri;
        }
        
        /// <summary>
        /// Matches fileName against translated names case-insensitively, script files first; the
        /// first match gets the ID and tag and the search stops. An unknown playlist or name
        /// changes nothing.
        /// </summary>
        public void Update(IPlaylist plst, string fileName, string fileID, string fileTag)
        {
            TranslatedData data;
            if (_exportDatas.TryGetValue(plst.ID, out data))
            {
                var scriptFile = data.Data.ScriptFiles.FirstOrDefault(i => i.TransedValue.Equals(fileName, StringComparison.OrdinalIgnoreCase));
                if (scriptFile != null)
                {
                    scriptFile.FileID = fileID;
                    scriptFile.ETag = fileTag;
                    return;
                }

                var contentFile = data.Data.ContentFiles.FirstOrDefault(i => i.TransedValue.Equals(fileName, StringComparison.OrdinalIgnoreCase));
                if (contentFile != null)
                {
                    contentFile.FileID = fileID;
                    contentFile.ETag = fileTag;
                }
            }
        }

        /// <summary>
        /// Before the entry is replaced, each content file that has not changed since the previous
        /// translation takes over its FileID and ETag. A file counts as unchanged when its name
        /// without the last dotted suffix, its extension, its last write time and its size all
        /// match. Example: old "logo.1.png" and new "logo.2.png" both reduce to "logo" plus ".png",
        /// so if time and size agree the new entry reuses the old ID. A null result is ignored.
        /// </summary>
        public void Update(IPlaylist plst, TranslateResult transResult, ExportMode transMode)
        {
            if (transResult == null)
                return;

            TranslatedData origainTransData;
            if (_exportDatas.TryGetValue(plst.ID, out origainTransData))
            {
                if (origainTransData.Data != null)
                {
                    TranslateResult orignialResult = origainTransData.Data;
                    var resultContentFileList = new List<TransFileInfo>(transResult.ContentFiles);
                    foreach (TransFileInfo orgFile in orignialResult.ContentFiles)
                    {
                        var orgName = Path.GetFileNameWithoutExtension(orgFile.SourceFile);
                        var orgExt = Path.GetExtension(orgFile.SourceFile);
                        var lastDotIndex = orgName.LastIndexOf('.');
                        var orgRealName = lastDotIndex > 0 ? orgName.Substring(0, lastDotIndex) : orgName;
                        foreach (TransFileInfo nowFile in resultContentFileList)
                        {
                            var nowName = Path.GetFileNameWithoutExtension(nowFile.SourceFile);
                            var nowExt = Path.GetExtension(nowFile.SourceFile);
                            lastDotIndex = nowName.LastIndexOf('.');
                            var nowRealName = lastDotIndex > 0 ? nowName.Substring(0, lastDotIndex) : nowName;
                            if (orgExt.Equals(nowExt, StringComparison.OrdinalIgnoreCase) && orgRealName.Equals(nowRealName, StringComparison.OrdinalIgnoreCase))
                            {
                                if (orgFile.SourceFileLastWriteTime.Equals(nowFile.SourceFileLastWriteTime)
                                    && orgFile.SourceFileSize == nowFile.SourceFileSize)
                                {
                                    nowFile.FileID = orgFile.FileID;
                                    nowFile.ETag = orgFile.ETag;
                                    // Removing the matched file stops it from pairing with a
                                    // second old file. The loop breaks right away, so the list is
                                    // not enumerated after the change.
                                    resultContentFileList.Remove(nowFile);
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Stored whether or not an older entry existed, stamped with local time, so the next
            // CheckAndGetTranslateData treats it as fresh.
            _exportDatas[plst.ID] = new TranslatedData
            {
                Data = transResult,
                TranslateTime = DateTime.Now,
                LastExportMode = transMode
            };
        }

        public bool Get(Guid id, out TranslatedData data)
        {
            return _exportDatas.TryGetValue(id, out data);
        }

        /// <summary>
        /// Does nothing without a data location. Otherwise it builds a new document with a root and
        /// a version, appends every entry and overwrites the file.
        /// </summary>
        public void Save()
        {
            if (_dataUri == null)
            {
                return;
            }

            var doc = new XmlDocument();

            string data =
                "<" + XML_ROOT + ">\r\n" +
                    "<" + XML_VERSION + ">" + CONFIG_VERSION + "</" + XML_VERSION + ">\r\n" + 
                "</" + XML_ROOT + ">";

            doc.LoadXml(data);
            
            XmlNode root = doc.SelectSingleNode(XML_ROOT);
            _save_translated_data(doc, root);
            doc.Save(_dataUri.LocalPath);
        }

        private void _save_translated_data(XmlDocument xmldoc, XmlNode root)
        {
            if (root == null || xmldoc == null)
            {
                return;
            }

            var transDataNode = xmldoc.CreateElement(XML_TRANSLATED_DATA);
            foreach (var item in _exportDatas)
            {
                var transData = item.Value.Data;
                var unitNode = xmldoc.CreateElement(XML_TRANSLATED_DATA_UNIT);
                unitNode.SetAttribute(XML_TRANSLATED_DATA_UNIT_ID, item.Key.ToString());
                // Round-trip format "o" with invariant culture, so Convert.ToDateTime in Load
                // reads it back the same way on any locale.
                unitNode.SetAttribute(XML_TRANSLATED_DATA_UNIT_TIME, item.Value.TranslateTime.ToString("o", CultureInfo.InvariantCulture));
                unitNode.SetAttribute(XML_TRANSLATED_DATA_MODE, item.Value.LastExportMode.ToString());
                StringBuilder sb = new StringBuilder();
                try
                {
                    // No XML declaration is written, because the text becomes inner XML of the
                    // Data element.
                    using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings() { OmitXmlDeclaration = true }))
                    {
                        // Serializes with the runtime type of the stored data, while Load
                        // deserializes as TranslateResult.
                        XmlSerializer xs = new XmlSerializer(transData.GetType());
                        xs.Serialize(writer, transData);
                        unitNode.InnerXml = sb.ToString();
                    }
                }
                catch (Exception)
                {
                }
                // The Data element is appended even when serialization threw, carrying only its
                // attributes.
                transDataNode.AppendChild(unitNode);
            }
            root.AppendChild(transDataNode);
        }

        /// <summary>
        /// Leaves the dictionary as it is when there is no location, no file, no root or no
        /// TranslatedData node; otherwise it clears the dictionary and refills it. An entry without
        /// a mode attribute defaults to USB. Any exception ends loading quietly and keeps the
        /// entries added so far.
        /// </summary>
        public void Load()
        {
            try
            {
                if (_dataUri == null)
                {
                    return;
                }

                if (!File.Exists(_dataUri.LocalPath))
                {
                    return;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(_dataUri.LocalPath);
                XmlNode root = doc.SelectSingleNode(XML_ROOT);
                if (root == null)
                {
                    return;
                }

                XmlNode state = root.SelectSingleNode(XML_TRANSLATED_DATA);
                if (state == null)
                {
                    return;
                }
                // Cleared only after a TranslatedData node is found, so a file without one leaves
                // the in-memory entries alone.
                _exportDatas.Clear();
                foreach (XmlNode u in state.SelectNodes(XML_TRANSLATED_DATA_UNIT))
                {
                    var id = new Guid(u.Attributes[XML_TRANSLATED_DATA_UNIT_ID].Value);
                    var time = Convert.ToDateTime(u.Attributes[XML_TRANSLATED_DATA_UNIT_TIME].Value, CultureInfo.InvariantCulture);
                    var mode = ExportMode.USB;
                    if (u.Attributes[XML_TRANSLATED_DATA_MODE] != null)
                    {                                                                       
                        mode = (ExportMode)Enum.Parse(typeof(ExportMode), u.Attributes[XML_TRANSLATED_DATA_MODE].Value);
                    }
                    // Entries for playlists the manager no longer returns are skipped, so they
                    // disappear at the next Save.
                    if (PlaylistManager.GetInstance().GetPlaylist(id) != null)
                    {
                        TranslateResult trans_result = null;
                        using (StringReader sr = new StringReader(u.InnerXml))
                        {
                            XmlSerializer xsLocal = new XmlSerializer(typeof(TranslateResult));
                            trans_result = xsLocal.Deserialize(sr) as TranslateResult;
                        }

                        _exportDatas[id] = new TranslatedData()
                        {
                            TranslateTime = time,
                            Data = trans_result,
                            LastExportMode = mode
                        };
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        
    }

}
