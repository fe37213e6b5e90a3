using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using ZennoLix.Net;

namespace ZennoLix.Sign.Manager.WidgetUpdater
{
    /// <summary>
    /// One widget offered by the update server. Location and Icon are relative to the folder of
    /// the widget list, or absolute addresses.
    /// </summary>
    public class WidgetUpdateXmlModule
    {
        [XmlAttribute("id")] public string Id { get; set; }
        [XmlElement("name")] public string Name { get; set; }
        [XmlElement("version")] public string Version { get; set; }
        [XmlElement("location")] public string Location { get; set; }
        [XmlElement("icon")] public string Icon { get; set; }
        [XmlElement("requiredAppVersion")] public string RequiredAppVersion { get; set; }
        [XmlElement("feature")] public string Feature { get; set; }
    }

    /// <summary>
    /// The update server's widget list: a "root" element holding one "widget" element per
    /// widget, the same shape as the local catalogue.
    /// </summary>
    [Serializable]
    [XmlRoot("root")]
    public class WidgetUpdateXmlEntity
    {
        private List<WidgetUpdateXmlModule> _widgets = new List<WidgetUpdateXmlModule>();

        [XmlElement("widget", typeof(WidgetUpdateXmlModule))]
        public WidgetUpdateXmlModule[] Widgets
        {
            get { return _widgets.ToArray(); }
            set
            {
                if (value != null)
                {
                    _widgets = new List<WidgetUpdateXmlModule>(value);
                }
            }
        }

        /// <summary>
        /// Null when the list cannot be fetched or read.
        /// </summary>
        public static WidgetUpdateXmlEntity LoadFrom(Uri uri)
        {
            string xml = string.Empty;
            try
            {
                if (Http.Get(uri, string.Empty, 10000, 1, ref xml) != HttpStatusCode.OK)
                {
                    return null;
                }
                using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore }))
                {
                    return new XmlSerializer(typeof(WidgetUpdateXmlEntity)).Deserialize(reader) as WidgetUpdateXmlEntity;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
