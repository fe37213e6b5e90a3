using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Manager.WidgetUpdater
{
    /// <summary>
    /// Reads and writes the local widget catalogue (widgetConfig.xml).
    /// </summary>
    public static class LocalWidgetXml
    {
        /// <summary>
        /// Null when the file is missing or cannot be read as a catalogue.
        /// </summary>
        public static LocalWidgetXmlEntity LoadFrom(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            try
            {
                using (var reader = XmlReader.Create(path, new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore }))
                {
                    return new XmlSerializer(typeof(LocalWidgetXmlEntity)).Deserialize(reader) as LocalWidgetXmlEntity;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Overwrites the file; returns false when it cannot be written.
        /// </summary>
        public static bool Save(LocalWidgetXmlEntity entity, string path)
        {
            try
            {
                var ns = new XmlSerializerNamespaces();
                ns.Add("", "");
                using (var writer = XmlWriter.Create(path, new XmlWriterSettings() { Indent = true }))
                {
                    new XmlSerializer(typeof(LocalWidgetXmlEntity)).Serialize(writer, entity, ns);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
