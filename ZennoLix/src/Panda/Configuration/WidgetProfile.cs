/*
 * Loads widget definitions from an XML stream into Widget objects keyed by their Guid id, and also
 * points named fields at widgets whose names it knows. Source and icon paths are joined to
 * internalContentDir. When the icon file is not on disk, the icon is looked up under a pack URI in
 * the application's resources instead. Param elements fill each widget's Parameter map. After
 * parsing, the Clock and Weather widgets must both be present, or the constructor throws
 * InvalidDataException. Widget and Parameter setters are internal, so outside the assembly the
 * loaded data is read-only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Windows;
using ZennoLix.Utility;

namespace ZennoLix.Panda.Configuration
{
    public class WidgetProfile
    {
        #region "Constant"
        private const string c_XmlNameSpace = "urn:schemas-adfotain-org:adfotain-manager-conf-1-0";
        #endregion

        #region "field"
        /// <summary>
        /// Filled by the name switch in the constructor and left null when no widget has that name;
        /// a later widget with the same name replaces an earlier one.
        /// </summary>
        public Widget Clock;
        public Widget Calendar;
        public Widget Weather;
        public Widget Twitter;
        public Widget YahooNews;

        public Widget Rss;
        public Widget Webpage;
        public Widget Ticker;
        #endregion
        #region "read-only properties"
        /// <summary>
        /// Returns a fresh snapshot array in the dictionary's own enumeration order.
        /// </summary>
        public Widget[] Widgets { get { return m_WidgetMap.Values.ToArray(); } }
        #endregion

        private Dictionary<Guid, Widget> m_WidgetMap = new Dictionary<Guid, Widget>();
        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public Widget this[Guid id] { get { return m_WidgetMap.ContainsKey(id) ? m_WidgetMap[id] : null; } }

        #region "constructor"
        public WidgetProfile(Stream profileStream, string internalContentDir)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(profileStream);
            XmlNamespaceManager xmlNSM = new XmlNamespaceManager(doc.NameTable);
            xmlNSM.AddNamespace("ad", c_XmlNameSpace);
            XmlNodeList wl = doc.SelectNodes("//ad:widgetList/ad:widget", xmlNSM);
            foreach (XmlNode wn in wl)
            {
                Widget w = new Widget();
                // The id must parse as a Guid, and a repeated id makes the Add below throw.
                w.Id = new Guid(wn.Attributes["id"].Value);
                // The source child is required. Path.Combine returns the second part unchanged
                // when it is already rooted.
                w.Source = Path.Combine(internalContentDir, wn.SelectSingleNode("ad:source", xmlNSM).InnerText);
                w.Name = wn.Attributes["name"].Value;
                w.SetupWhenAdd = Xml.GetXmlNodeAttributeBoolean(wn, "setWhenAdd");
                w.HideForUser = Xml.GetXmlNodeAttributeBoolean(wn, "hideForUser");
                w.Disabled = Xml.GetXmlNodeAttributeBoolean(wn, "disabled");
                w.BidiText = Xml.GetXmlNodeAttributeBoolean(wn, "bidirectionalText");
                w.TimeFormat = Xml.GetXmlNodeAttributeBoolean(wn, "timeFormat");
                foreach (XmlNode icon in wn.SelectNodes("ad:icon", xmlNSM))
                {
                    string iconPath = Path.Combine(internalContentDir, Xml.GetXmlNodeAttributeString(icon, "src", null));
                    // A missing file falls back to the same relative src under the application's
                    // AppData/content pack location.
                    if (!System.IO.File.Exists(iconPath))
                    {
                        iconPath = Path.Combine("pack://application:,,,/AppData/content", Xml.GetXmlNodeAttributeString(icon, "src", null));
                    }
                    w.Icon = new BitmapImage(new Uri(iconPath)); 
                    break;   // IMPORTANT: take only the first icon
                }
                foreach (XmlNode param in wn.SelectNodes("ad:param", xmlNSM))
                {
                    string name = Xml.GetXmlNodeAttributeString(param, "name", null);
                    string value = Xml.GetXmlNodeAttributeString(param, "value", null);
                    // Params lacking a name or a value are skipped, and a repeated name overwrites
                    // the earlier value.
                    if (name != null && value != null)
                        w.Parameters[name] = value;
                }
                m_WidgetMap.Add(w.Id, w);
                // Matching is case-sensitive, and the name "News" fills the YahooNews field.
                switch (w.Name)
                {
                    case "Clock":
                        this.Clock = w;
                        break;
                    case "Calendar":
                        this.Calendar = w;
                        break;
                    case "Weather":
                        this.Weather = w;
                        break;
                    case "Twitter":
                        this.Twitter = w;
                        break;
                    case "News":
                        this.YahooNews = w;
                        break;
                    case "Rss":
                        this.Rss = w;
                        break;
                    case "Webpage":
                        this.Webpage = w;
                        break;
                    case "Ticker":
                        this.Ticker = w;
                        break;
                }
            }
            // Clock and Weather are required, and their absence rejects the whole profile.
            foreach (Widget w in new Widget[] { this.Clock, this.Weather })
            {
                if (w == null)
                    throw new InvalidDataException();
            }
        }
        #endregion
    }
    /// <summary>
    /// Holds one parsed widget. ToString returns Name, so list controls that show it display the
    /// widget name.
    /// </summary>
    public class Widget
    {
        private Parameter m_Param = new Parameter();
        public Guid Id { get; internal set; }
        public string Source { get; internal set; }
        public string Name { get; internal set; }
        public BitmapImage Icon { get; internal set; }
        public bool SetupWhenAdd { get; internal set; }
        public bool Disabled { get; internal set; }
        public bool HideForUser { get; internal set; }
        public Parameter Parameters { get { return m_Param; } }
        public bool BidiText { get; internal set; }
        public bool TimeFormat { get; internal set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
    /// <summary>
    /// Name/value map whose indexer returns null for an unknown name; its internal setter adds a
    /// new name or replaces an existing one.
    /// </summary>
    public class Parameter
    {
        private Dictionary<string, string> m_Params = new Dictionary<string, string>();
        public string this[string name] { get { return m_Params.ContainsKey(name) ? m_Params[name] : null; } internal set { if (m_Params.ContainsKey(name)) m_Params[name] = value; else m_Params.Add(name, value); } }
        public string[] Names { get { return m_Params.Keys.ToArray(); } }
    }
}
