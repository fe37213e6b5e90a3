/*
 * Holds the program's settings as a lazily created singleton. The constructor first finds the
 * program folder and reads the product configuration, then assigns DataDir, which loads
 * settings.xml into a dictionary of raw strings. ProductName must be known before DataDir is set,
 * because the data folder is named after it. Typed user-setting properties parse those strings on
 * every read and fall back to defaults, while setters store strings that Save writes back. Feature
 * flags are copied by reflection from the profile's feature elements onto a FeatureItem.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using ZennoLix.Panda.Configuration;
using ZennoLix.Sign.Manager.Configuration;
using ZennoLix.Sign.Manager.Setting;
using ZennoLix.Sign.Synchronizer;

namespace ZennoLix.Sign.Manager.Setting
{
    /// <summary>
    /// Whether the product offers a feature. _invalid means the product configuration does not
    /// mention it.
    /// </summary>
    public enum FeatureSupportFlag
    {
        /// <summary>
        /// As the first member this is value 0, so every FeatureItem property holds it until a
        /// matching feature element sets another value.
        /// </summary>
        _invalid,
        NotAvailable,
        Support
    }
}

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// Features of the product, read from the feature elements of its profile.
    /// </summary>
    public class FeatureItem
    {
        /// <summary>
        /// Property names must match a feature element's name attribute exactly, because
        /// _load_product_configuration finds them with a case-sensitive GetProperty lookup; a name
        /// with no matching property is ignored.
        /// </summary>
        public FeatureSupportFlag CloudServer { get; set; }
        public FeatureSupportFlag RS232 { get; set; }
        public FeatureSupportFlag DeviceConfigure { get; set; }
        public FeatureSupportFlag HDMI_IN { get; set; }
        public FeatureSupportFlag IPTV { get; set; }
        public FeatureSupportFlag Lightbar { get; set; }
        public FeatureSupportFlag Playlog { get; set; }
        public FeatureSupportFlag BackgroundMusic { get; set; }
        public FeatureSupportFlag WebImageUrl { get; set; }
        public FeatureSupportFlag WebVideoUrl { get; set; }
    }

    /// <summary>
    /// The program's settings. Product values (name, code, limits, player models, features) come
    /// from Defaults/ProductConfiguration.xml beside the program; the user's values (language, last
    /// export mode and backup folder, server addresses, cache sizes) from settings.xml in DataDir,
    /// written back by Save. Files the program ships live under ApplicationStartupPath, files it
    /// writes under DataDir. Setting DataDir (tests use a temporary folder) reads the settings file
    /// of the new folder.
    /// </summary>
    public class Settings
    {
        #region Singleton
        private static readonly object s_lock = new object();
        private static Settings s_instance;

        public static Settings GetInstance()
        {
            // The lock ensures two threads calling at once still get one shared instance, which
            // then lasts for the life of the process.
            lock (s_lock)
            {
                if (s_instance == null)
                    s_instance = new Settings();
                return s_instance;
            }
        }
        #endregion

        private const string PRODUCT_CONFIGURATION_FILE = "ProductConfiguration.xml";
        private const string SETTINGS_FILE = "settings.xml";
        /// <summary>
        /// The sign: prefix in the product configuration XPath queries maps to this namespace, so
        /// elements outside it are never matched.
        /// </summary>
        private static readonly string XML_NAMESPACE = "urn:schemas-signapps-conf-1-0";

        private const string DEFAULT_UPDATE_SERVER_URL = "http://updates.example/update";
        private const string DEFAULT_WIDGET_UPDATE_SERVER_URL = "http://updates.example/widget/";
        private const int DEFAULT_MAX_RESOURCE_POOL_FILES = 1000;
        private const int DEFAULT_MAX_DEVICEFILES_IN_XML = 500;

        /// <summary>
        /// Only written through the DataDir setter, so the values dictionary always belongs to the
        /// current folder.
        /// </summary>
        private string _dataDir;
        private IProductProfile _profile;
        private FeatureItem _feature = new FeatureItem();
        /// <summary>
        /// Raw text of each user setting, keyed by element name. Parsing happens in the getters, so
        /// a malformed value yields the default instead of an error at load time.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        private Settings()
        {
            // CodeBase, not Location: a shadow-copied assembly (as test runners load it) still
            // names the folder the program's files are in.
            ApplicationStartupPath = Path.GetDirectoryName(new Uri(typeof(Settings).Assembly.CodeBase).LocalPath);
            // Must come before DataDir is assigned below, since the folder name depends on
            // ProductName.
            _load_product_configuration();

            // Fallback chain for the folder name: the product name, else the entry assembly's
            // name, else "signlib" when there is no entry assembly.
            string folder = string.IsNullOrEmpty(ProductName) ? Assembly.GetEntryAssembly()?.GetName().Name ?? "signlib" : ProductName;
            // Goes through the property, not the field, so the settings file of this folder is
            // read.
            DataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), folder);
        }

        #region Paths
        /// <summary>
        /// Folder of the program's files (the folder of this library).
        /// </summary>
        public string ApplicationStartupPath { get; private set; }

        /// <summary>
        /// Folder of everything the program writes. Assigning it reads that folder's settings file.
        /// </summary>
        public string DataDir
        {
            get { return _dataDir; }
            set
            {
                _dataDir = value;
                // Reloading replaces every value, so unsaved changes made under the previous
                // folder are lost.
                _load_settings_file();
            }
        }

        public string LogPath { get { return Path.Combine(DataDir, "log"); } }
        public string PlaylistDir { get { return Path.Combine(DataDir, "playlist"); } }
        public string TmpPath { get { return Path.Combine(DataDir, "tmp"); } }
        public string UserTemplateDir { get { return Path.Combine(DataDir, "template"); } }

        public string SignLibDataDir { get { return Path.Combine(ApplicationStartupPath, "SignLibData"); } }
        public string InternalContentDir { get { return Path.Combine(ApplicationStartupPath, "AppData", "content"); } }
        public string InternalImagesDir { get { return Path.Combine(ApplicationStartupPath, "AppData", "images"); } }
        public string InternalWidgetDir { get { return Path.Combine(InternalContentDir, "widget"); } }
        public string SysTemplateDir { get { return Path.Combine(ApplicationStartupPath, "Templates"); } }
        public string TemplateCreatorExePath { get { return Path.Combine(ApplicationStartupPath, "TemplateCreator", "TemplateCreator.exe"); } }
        #endregion

        #region Product
        public string ProductName { get; private set; }
        /// <summary>
        /// Without a product profile these return empty text, Guid.Empty or 0.
        /// </summary>
        public string ProductCode { get { return _profile != null ? _profile.ProductCode : string.Empty; } }
        public Guid UpgradeCode { get { return _profile != null ? _profile.UpgradeCode : Guid.Empty; } }
        public string UpdateXmlName { get { return _profile != null ? _profile.UpdateXMLFileName : string.Empty; } }

        public string Version
        {
            // The entry assembly's version is preferred; this library's version is used only when
            // there is no entry assembly.
            get { return (Assembly.GetEntryAssembly() ?? typeof(Settings).Assembly).GetName().Version.ToString(); }
        }

        public int MaxAssignedPlayerCount { get { return _profile != null ? _profile.MaxPlayerCountAssignToPlaylist : 0; } }
        public int MaxScheduleCount { get { return _profile != null ? _profile.MaxScheduleCount : 0; } }
        public int MaxPresentationCount { get { return _profile != null ? _profile.MaxPresentationCount : 0; } }

        /// <summary>
        /// The shared profile of every player model the product supports.
        /// </summary>
        public IEnumerable<Profile> PlayerProfiles
        {
            get
            {
                if (_profile == null)
                    return Enumerable.Empty<Profile>();
                // Models whose PlayerProfile is null are skipped, and ToList returns a snapshot
                // rather than a lazy query.
                return _profile.PlayerProfiles.Where(p => p.PlayerProfile != null).Select(p => p.PlayerProfile.Profile).ToList();
            }
        }

        public FeatureItem SupportFeature { get { return _feature; } }
        #endregion

        #region User settings (settings.xml)
        public string UpdateServerURL
        {
            // _get_string treats empty text as missing, so storing "" here makes the getter return
            // the default again.
            get { return _get_string("UpdateServerURL", DEFAULT_UPDATE_SERVER_URL); }
            set { _values["UpdateServerURL"] = value; }
        }

        public string WidgetUpdateServerURL
        {
            get { return _get_string("WidgetUpdateServerURL", DEFAULT_WIDGET_UPDATE_SERVER_URL); }
            set { _values["WidgetUpdateServerURL"] = value; }
        }

        public int DeployLevel
        {
            get { return _get_int("DeployLevel", 0); }
            // Invariant culture keeps the stored digits readable under any user language; _get_int
            // parses with the same culture.
            set { _values["DeployLevel"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public bool FirstStartUp
        {
            get { return _get_bool("FirstStartUp", true); }
            // bool.ToString writes "True" or "False", which bool.TryParse reads back.
            set { _values["FirstStartUp"] = value.ToString(); }
        }

        public string LastUserLanguage
        {
            get { return _get_string("LastUserLanguage", "en-US"); }
            set { _values["LastUserLanguage"] = value; }
        }

        public ExportMode LastExportMode
        {
            get
            {
                ExportMode mode;
                string text;
                // Text that names no ExportMode member, or a missing key, gives
                // ExportMode.Unknown.
                if (_values.TryGetValue("LastExportMode", out text) && Enum.TryParse(text, out mode))
                    return mode;
                return ExportMode.Unknown;
            }
            set { _values["LastExportMode"] = value.ToString(); }
        }

        public string LastBackupLocation
        {
            // The default is evaluated on each read, so an unset value follows the current user's
            // Documents folder.
            get { return _get_string("LastBackupLocation", Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)); }
            set { _values["LastBackupLocation"] = value; }
        }

        public int MaxResourcePoolFiles
        {
            get { return _get_int("MaxResourcePoolFiles", DEFAULT_MAX_RESOURCE_POOL_FILES); }
            set { _values["MaxResourcePoolFiles"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        public int MaxDevicefilesInXml
        {
            get { return _get_int("MaxDevicefilesInXml", DEFAULT_MAX_DEVICEFILES_IN_XML); }
            set { _values["MaxDevicefilesInXml"] = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Writes the user settings to settings.xml in DataDir, creating the folder when needed.
        /// </summary>
        public void Save()
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(DataDir);
            var doc = new XmlDocument();
            var root = doc.CreateElement("settings");
            doc.AppendChild(root);
            // Sorting by key keeps the element order stable between saves. Each key becomes an
            // element name, so keys must be valid XML names.
            foreach (var kv in _values.OrderBy(kv => kv.Key))
            {
                var node = doc.CreateElement(kv.Key);
                node.InnerText = kv.Value ?? string.Empty;
                root.AppendChild(node);
            }
            // The file is overwritten with only the keys present in _values; settings never set or
            // loaded are not written and keep their defaults.
            doc.Save(Path.Combine(DataDir, SETTINGS_FILE));
        }
        #endregion

        #region Loading
        /// <summary>
        /// A missing or unreadable file leaves every user setting at its default.
        /// </summary>
        private void _load_settings_file()
        {
            // Cleared first, so a folder without a settings file leaves no values from the
            // previous folder.
            _values.Clear();
            var path = Path.Combine(DataDir, SETTINGS_FILE);
            if (!File.Exists(path))
                return;
            try
            {
                // With no resolver, the document cannot pull in external resources while loading.
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(path);
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    // Comments and text nodes are skipped. If an element name repeats, the last
                    // one wins.
                    if (node.NodeType == XmlNodeType.Element)
                        _values[node.Name] = node.InnerText;
                }
            }
            catch (XmlException)
            {
                // A file that fails partway is dropped entirely rather than kept half-read, so
                // every setting returns to its default.
                _values.Clear();
            }
        }

        /// <summary>
        /// The root's product attribute names the product this program is; its profile gives the
        /// product values and its feature elements (name attribute, FeatureSupportFlag text) the
        /// features. Without the file the product values stay empty and every feature _invalid.
        /// </summary>
        private void _load_product_configuration()
        {
            // Reset first, so each early return leaves ProductName empty, _profile null and every
            // feature _invalid.
            ProductName = string.Empty;
            var path = Path.Combine(ApplicationStartupPath, "Defaults", PRODUCT_CONFIGURATION_FILE);
            if (!File.Exists(path))
                return;

            using (var stream = File.OpenRead(path))
            {
                var doc = new XmlDocument { XmlResolver = null };
                doc.Load(stream);
                var productAttr = doc.DocumentElement.Attributes["product"];
                // Without a product attribute, the constructor names the data folder after the
                // entry assembly instead.
                if (productAttr == null)
                    return;
                ProductName = productAttr.Value;

                // The player profile pool is built first because the product profile is resolved
                // against it.
                var pool = Configuration.PlayerProfilePool.GetProfilePool(stream);
                _profile = ProductProfileFactory.GetProfile(stream, ProductName, pool);

                var xmlns = new XmlNamespaceManager(doc.NameTable);
                xmlns.AddNamespace("sign", XML_NAMESPACE);
                // Only the first product whose profile lists a productname equal to ProductName
                // supplies features; the break below ends the search.
                foreach (XmlNode product in doc.DocumentElement.SelectNodes("sign:productList/sign:product", xmlns))
                {
                    var names = product.SelectNodes("sign:profile/sign:productname", xmlns).Cast<XmlNode>();
                    if (!names.Any(n => n.InnerText == ProductName))
                        continue;
                    foreach (XmlNode feature in product.SelectNodes("sign:profile/sign:feature[@name]", xmlns))
                    {
                        // The [@name] predicate guarantees the attribute exists, so this lookup is
                        // not null.
                        var property = typeof(FeatureItem).GetProperty(feature.Attributes["name"].Value);
                        FeatureSupportFlag flag;
                        // The text is trimmed but matched by case-sensitive Enum.TryParse. For
                        // example, <feature name="IPTV"> Support </feature> sets IPTV to Support,
                        // while text that matches no member leaves the flag at _invalid.
                        if (property != null && Enum.TryParse(feature.InnerText.Trim(), out flag))
                            property.SetValue(_feature, flag, null);
                    }
                    break;
                }
            }
        }

        private string _get_string(string key, string defaultValue)
        {
            string text;
            // A present but empty value counts as missing; for example, an empty LastUserLanguage
            // element yields "en-US".
            return _values.TryGetValue(key, out text) && !string.IsNullOrEmpty(text) ? text : defaultValue;
        }

        private int _get_int(string key, int defaultValue)
        {
            string text;
            int value;
            // NumberStyles.Integer allows surrounding spaces and a sign, so " 42 " reads as 42,
            // while "1,000" fails and returns the default.
            return _values.TryGetValue(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        private bool _get_bool(string key, bool defaultValue)
        {
            string text;
            bool value;
            // Anything bool.TryParse rejects, such as "1" or "yes", returns the default.
            return _values.TryGetValue(key, out text) && bool.TryParse(text, out value) ? value : defaultValue;
        }
        #endregion
    }
}
