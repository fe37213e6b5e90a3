/*
 * Opens a packaged .wgt archive, extracts it under the temporary folder from Settings, and reads
 * its config.xml into a name, short name, version, icon path and a list of PreferenceInfo entries.
 * Both constructors are private, and GetWidgetFile is the one place that creates instances. The
 * constructor calls _load, which runs _unzip_widget_file and then _loadconfig, and only valid
 * results are kept in a static pool keyed by the archive Uri. GenerateUserWidget starts from a
 * pooled widget and copies its extracted folder. It places caller-chosen files into that copy
 * under names taken from the preferences, then zips the folder into a new .wgt and returns its
 * path.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace ZennoLix.Sign.Model
{
    public class WidgetFile
    {
        #region private data members
        private bool _valid;
        private string _name = string.Empty;
        private string _version = string.Empty;
        private string _shortname = string.Empty;
        private Uri _icon;
        private Uri _wgtfilepath;
        private string _unzippath = string.Empty;
        /// <summary>
        /// Filled by _loadconfig and exposed only as a read-only view through Preferences.
        /// </summary>
        private List<PreferenceInfo> _preferences = new List<PreferenceInfo>();
        #endregion


        #region private static constants
        private static readonly string DIR_WIDGET = "widget";
        private static readonly string CONFIG_FILE = "config.xml";
        private static readonly string DIR_LANGUAGE = "wgtLang";
        /// <summary>
        /// The wgt and ia prefixes used in XPath queries are bound to these two namespaces in
        /// _loadconfig.
        /// </summary>
        private static readonly string W3C_WIDGET_XML_NAMESPACE = @"http://www.w3.org/ns/widgets";
        private static readonly string SIGN_WIDGET_XML_NAMESPACE = @"http://schemas.iawidget.org/widgetconfig-1.0";
        private static readonly string WIDGET_EXTENSION = @".wgt";
        #endregion


        #region static public factory method
        /// <summary>
        /// Caches widgets by archive Uri, and no member removes entries. Once a Uri is cached,
        /// GetWidgetFile returns the same instance even if the file changes later.
        /// </summary>
        private static Dictionary<Uri, WidgetFile> s_pool = new Dictionary<Uri, WidgetFile>();
        public static WidgetFile GetWidgetFile(Uri wgtfilepath)
        {
            // An invalid archive is never cached, so every call for it builds a new instance,
            // extracts the archive again and returns null.
            if (false == s_pool.ContainsKey(wgtfilepath))
            {
                var raw = new WidgetFile(wgtfilepath);
                if (false == raw.IsValid) return null;
                s_pool[wgtfilepath] = raw;
            }
            return s_pool[wgtfilepath];
        }


        // New widget creator specified by developers.
        internal static Uri GenerateUserWidget(Uri sourcewgtfilepath, IEnumerable<KeyValuePair<PreferenceInfo, Uri>> appendFiles, out Dictionary<string, string> fileParams)
        {
            // Created before any work so the out parameter is always set; it is left empty
            // whenever null is returned.
            fileParams = new Dictionary<string, string>();

            // Unzip widget first
            var wgt = GetWidgetFile(sourcewgtfilepath);
            if (wgt == null)
            {
                return null;
            }

            try
            {
                FileInfo fiSub = new FileInfo(wgt.WidgetFilePath.LocalPath);

                // Create tmp path
                string tmpDirFullpath = Path.Combine(Manager.Settings.GetInstance().TmpPath, new DirectoryInfo(wgt.ContentDir).Name + DateTime.Now.TimeOfDay.Ticks.ToString());
                // The folder name joins the extracted folder's name with the current time-of-day
                // ticks. If a folder with that name already exists, it is removed first.
                if (Directory.Exists(tmpDirFullpath))
                    DirectoryIO.Delete(tmpDirFullpath);

                // Copy it
                DirectoryIO.Copy(wgt.ContentDir, tmpDirFullpath, true);
                foreach (var item in appendFiles)
                {
                    // The target name is the preference's Filename plus the source file's
                    // extension, or the source's own name when Filename is empty. For example,
                    // Filename bg with source photo.png gives bg.png.
                    var refPreference = item.Key;               
                    var refResourceFileName = item.Value;

                    // Assume that there are xml, js ...files under the widget folder. This is essential.
                    string fileName = string.IsNullOrEmpty(refPreference.Filename) ? 
                        Path.GetFileName(refResourceFileName.LocalPath) : $"{refPreference.Filename}{Path.GetExtension(refResourceFileName.LocalPath)}";

                    // Resolves the target and requires it to lie inside the copied folder,
                    // compared ignoring case. A name such as ..\x.png resolves outside, so the
                    // loop throws and the catch below returns null.
                    string targetPath = Path.GetFullPath(Path.Combine(tmpDirFullpath, fileName));
                    string baseDir = Path.GetFullPath(tmpDirFullpath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (!targetPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new Exception("Invalid file name: " + fileName);
                    }

                    Uri target = new Uri(targetPath);

                    // When the source already is the target file, nothing is copied and no
                    // fileParams entry is added. Otherwise any existing file with that name is
                    // replaced.
                    if (!(refResourceFileName == target))
                    {
                        if (File.Exists(target.LocalPath))
                        {
                            File.Delete(target.LocalPath);
                        }
                        File.Copy(refResourceFileName.LocalPath, target.LocalPath);
                        // Maps each preference name to the file name used in the package. A second
                        // file for the same preference name makes Add throw, which ends in the
                        // catch.
                        fileParams.Add(refPreference.Name, fileName); 
                    }
                }

                // The archive path is the temporary folder path with .wgt appended, so the archive
                // sits beside the folder it was made from.
                Uri outPutWgt = new Uri(tmpDirFullpath + WidgetFile.WIDGET_EXTENSION);
                if (!CommonAPIs.CreateZip(outPutWgt, new DirectoryInfo(tmpDirFullpath), out string message)) {
                    throw new Exception(message);
                }

                return outPutWgt;
            }
            catch(Exception ex)
            {
                // Any failure inside the try, including a failed CreateZip, is reported only on
                // the console. fileParams is cleared so the null result comes with no partial
                // mapping.
                Console.WriteLine("GenerateUserWidget fail!  " + ex.Message);
                fileParams.Clear();
                return null;
            }
        }
        #endregion

        #region private constructors
        private WidgetFile() { }
        private WidgetFile(Uri wgtfilepath)
        {
            // IsValid records whether extraction and config reading both succeeded; GetWidgetFile
            // checks it before caching.
            this.IsValid = _load(wgtfilepath);
        }
        #endregion

        /// <summary>
        /// The folder holding the extracted archive. _unzip_widget_file sets it even when a later
        /// step fails.
        /// </summary>
        public string ContentDir
        {
            get
            {
                return _unzippath;
            }
        }

        #region private/internal methods
        private bool _load(Uri wgtfilepath)
        {
            // 檢測資料是否合法。不合法的話，
            // 可能不是正確或無法解壓縮的檔案。
            if ((Uri)null == wgtfilepath) return false;
            if (!System.IO.File.Exists(wgtfilepath.LocalPath)) return false;
            // 取得widget檔之檔名、建立之日期
            WidgetFilePath = wgtfilepath;
            // The && keeps _loadconfig from running when extraction fails.
            return _unzip_widget_file() && _loadconfig();
        }

        #endregion


        #region public readonly properties
        // 用於判斷本檔是否為合規可用的，不為合規可用之檔則代表
        // 無法取得相關資訊，包括無法解壓縮、不存在或不合格...等
        public bool IsValid { get { return _valid; } private set { _valid = value; } }

        // 取得該widget的顯示名稱供使用者辨識
        public string Name { get { return _name; } private set { _name = value; } }

        public string Version { get { return _version; } private set { _version = value; } }

        // 取得該widget的短名稱。通常為英數組成且幾乎無重覆
        public string ShortName { get { return _shortname; } private set { _shortname = value; } }

        public Uri IconPath { get { return _icon; } private set { _icon = value; } }

        public Uri WidgetFilePath { get { return _wgtfilepath; } private set { _wgtfilepath = value; } }

        public IEnumerable<PreferenceInfo> Preferences { get { return _preferences.AsReadOnly(); } }
        #endregion

        #region


        // Stable short key for a full file path, so packages of the same name in different folders get separate folders.
        private static string _path_key(string fullpath)
        {
            // Hashes the UTF-8 bytes of the path with MD5 and keeps the first 16 upper-case hex
            // characters, that is, the first 8 bytes of the hash.
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(fullpath))).Replace("-", "").Substring(0, 16);
        }

        // 解壓縮
        private bool _unzip_widget_file()
        {
            string path = Path.Combine(Manager.Settings.GetInstance().TmpPath, WidgetFile.DIR_WIDGET);
            // 若指定工作目錄不存在則建立之
            if (false == Directory.Exists(path)) Directory.CreateDirectory(path);
            
            // 取得wgt檔之檔案最後寫入日期
            DateTime dt = File.GetLastWriteTimeUtc(WidgetFilePath.LocalPath);

            // 偵測解壓縮路徑
            string name = Path.GetFileNameWithoutExtension(WidgetFilePath.LocalPath)
                + "_" + _path_key(Path.GetFullPath(WidgetFilePath.LocalPath)) + "_" + dt.Ticks.ToString();
            // The folder name joins the archive name, the path key and the last write time in UTC
            // ticks, as in clock_<key>_<ticks>. A rewritten archive, or one with the same name in
            // another folder, therefore extracts to its own folder.
            _unzippath = Path.Combine(path, name);

            // 解壓縮
            bool bExtractZipSuccessed = true;
            ICSharpCode.SharpZipLib.Zip.FastZipEvents fastZipEvents = new ICSharpCode.SharpZipLib.Zip.FastZipEvents();
            // Failures reported through these events do not throw, so this flag carries them to
            // the return value.
            fastZipEvents.DirectoryFailure += new ICSharpCode.SharpZipLib.Core.DirectoryFailureHandler((object s, ICSharpCode.SharpZipLib.Core.ScanFailureEventArgs e) => { bExtractZipSuccessed = false; });
            fastZipEvents.FileFailure += new ICSharpCode.SharpZipLib.Core.FileFailureHandler((object s, ICSharpCode.SharpZipLib.Core.ScanFailureEventArgs e) => { bExtractZipSuccessed = false; });

            // Extract
            ICSharpCode.SharpZipLib.Zip.FastZip fastZip = new ICSharpCode.SharpZipLib.Zip.FastZip(fastZipEvents);
            fastZip.RestoreDateTimeOnExtract = true;
            try
            {
                // Only ZipException is caught here. Other exceptions, such as I/O errors, leave
                // this method and pass up through the constructor and GetWidgetFile.
                fastZip.ExtractZip(WidgetFilePath.LocalPath, _unzippath, "");
            }
            catch (ICSharpCode.SharpZipLib.Zip.ZipException)
            {
                // 解壓縮發生異常
                return false;
            }
            // Checking existance failed, if assuming unzip success
            DirectoryInfo folder = new DirectoryInfo(_unzippath);
            if (!System.IO.Directory.Exists(_unzippath)) return false;//not exist, could not loadconfig() at next step
            return bExtractZipSuccessed;
        }

        private bool _loadconfig()
        {
            string configFile = Path.Combine(_unzippath, WidgetFile.CONFIG_FILE);
            // An archive without config.xml still counts as valid, with empty Name, ShortName and
            // Version, no icon and no preferences.
            if (!File.Exists(configFile)) return true;
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // From here on, any exception, including malformed XML or bad boolean text, is
                // caught below and makes the widget invalid.
                xmldoc.Load(configFile);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmldoc.NameTable);
                nsmgr.AddNamespace("wgt", WidgetFile.W3C_WIDGET_XML_NAMESPACE);
                nsmgr.AddNamespace("ia", WidgetFile.SIGN_WIDGET_XML_NAMESPACE);

                // The root must be a widget element in the W3C widget namespace; the wgt prefix
                // only names that namespace for XPath.
                XmlNode root = xmldoc.SelectSingleNode("wgt:widget", nsmgr);
                if (root == null) return false;
                XmlNode node = null;
                XmlAttribute attr = null;

                // 讀取語系字串資料檔
                Dictionary<string, string> trans = new Dictionary<string, string>();
                Uri langPath = new Uri(Path.Combine(_unzippath, WidgetFile.DIR_LANGUAGE));
                
                // just read en-US.xml since translation is too complicated...
                string lang = "en-US";
                string langXmlFile = string.Format("{0}.xml", lang);
                Uri langXml = new Uri(Path.Combine(langPath.LocalPath, langXmlFile));
                // If en-US.xml exists, it must have a translation root, and each String needs a
                // resourceKey attribute that is not repeated. Otherwise false is returned, either
                // directly or through the catch.
                if (File.Exists(langXml.LocalPath))
                {
                    xmldoc.Load(langXml.LocalPath);
                    XmlNode root2 = xmldoc.SelectSingleNode("translation");
                    if (root2 == null) return false;

                    foreach (var n in root2.SelectNodes("String"))
                        trans.Add(((XmlNode)n).Attributes["resourceKey"].Value, ((XmlNode)n).InnerText);
                }
                
                // name
                node = root.SelectSingleNode("wgt:name", nsmgr);
                if (node != null)
                {
                    Name = node.InnerText;
                    // The short attribute is optional; without it ShortName stays empty.
                    attr = node.Attributes["short"];
                    if (attr != null)
                        ShortName = attr.Value;
                }

                // version
                node = root.SelectSingleNode("wgt:version", nsmgr);
                if (node != null)
                {
                    Version = node.InnerText;
                }

                // icon
                node = root.SelectSingleNode("wgt:icon", nsmgr);
                if (node != null)
                {
                    attr = node.Attributes["src"];
                    if (attr != null)
                    {
                        // The trailing slash makes the icon src resolve inside the extracted
                        // folder, so src img/icon.png gives that folder plus img/icon.png. Without
                        // the slash, the folder's last segment would be replaced.
                        Uri basedir = new Uri(_unzippath + "/");
                        IconPath = new Uri(basedir, attr.Value);
                    }
                }

                // preferences
                XmlNodeList lst = root.SelectNodes("wgt:preference", nsmgr);
                _preferences.Clear();
                foreach (XmlNode pref in lst)
                {
                    PreferenceInfo ppref = new PreferenceInfo();

                    // <preference name>
                    attr = null;
                    attr = pref.Attributes["name"];
                    // One preference without a name makes the whole config, and so the widget,
                    // invalid.
                    if (attr == null) return false;
                    ppref.Name = attr.Value;

                    // <preference value>
                    attr = pref.Attributes["value"];
                    if (attr != null)
                        ppref.Value = attr.Value;

                    // <preference ia:mandatory>
                    attr = pref.Attributes["ia:mandatory"];
                    if (attr != null)
                        ppref.Mandatory = Convert.ToBoolean(attr.Value);

                    // <preference ia:tooltip>
                    attr = pref.Attributes["ia:tooltip"];
                    if (attr != null)
                        ppref.Tooltip = attr.Value;

                    // <preference ia:previewbg>
                    attr = pref.Attributes["ia:previewbg"];
                    if (attr != null)
                        ppref.IsPreviewBgColor = Convert.ToBoolean(attr.Value);

                    // <preference readonly>
                    attr = pref.Attributes["readonly"];
                    if (attr != null)
                        ppref.ReadOnly = Convert.ToBoolean(attr.Value);

                    // <preference ia:types>
                    attr = pref.Attributes["ia:types"];
                    // Text is the fallback. The type name is matched ignoring case, and an unknown
                    // name keeps Text.
                    ppref.PreferenceType = PreferenceType.Text;
                    if (attr != null)
                    {
                        PreferenceType type = PreferenceType.Text;
                        if (Enum.TryParse(attr.Value, true, out type)) ppref.PreferenceType = type;
                    }

                    // <preference ia:default>
                    attr = pref.Attributes["ia:default"];
                    if (attr != null)
                        ppref.Default = attr.Value;

                    // <preference ia:note>
                    XmlNode nodeNote = pref.SelectSingleNode("ia:note", nsmgr);
                    // Unlike the attribute lookups, this element lookup goes through nsmgr, so it
                    // matches by namespace rather than by prefix.
                    if (nodeNote != null)
                        ppref.Note = nodeNote.InnerText;

                    // <preference ia:options>
                    ppref.Options.Clear();
                    XmlNodeList nodelstOption = pref.SelectNodes("ia:options", nsmgr);
                    foreach (XmlNode option in nodelstOption)
                    {
                        // An option with no text uses its value attribute as the key and its
                        // resourceKey, if present, as the display content; one with neither text
                        // nor value is skipped. For value fit and resourceKey optFit the pair is
                        // fit, optFit.
                        if (option.InnerText.Equals(string.Empty))
                        {
                            string value = string.Empty;
                            // value
                            attr = option.Attributes["value"];
                            if (attr != null)
                            {
                                value = attr.Value;

                                // resourceKey
                                string localization = string.Empty;
                                attr = option.Attributes["resourceKey"];
                                if (attr != null)
                                {
                                    localization = attr.Value;
                                }

                                string content = string.IsNullOrEmpty(localization) ? value : localization;

                                ppref.Options.Add(value, content);
                            }
                        }
                        else // accept the old standard
                        {
                            ppref.Options.Add(option.InnerText, option.InnerText);
                        }   
                    }

                    // <preference ia:filename>
                    attr = pref.Attributes["ia:filename"];
                    if (attr != null)
                        ppref.Filename = attr.Value;

                    // <preference ia:condition>
                    attr = pref.Attributes["ia:condition"];
                    if (attr != null)
                    {
                        // Splits the text at & and cuts each part at its first =, so
                        // mode=image&fit=a=b maps mode to image and fit to a=b. Parts without =
                        // are dropped, and a repeated key throws, which makes the widget invalid.
                        var conds = attr.Value.Split('&');
                        var map = new Dictionary<string, string>();
                        foreach (var item in conds)
                        {
                            int where = item.IndexOf('=');
                            if (where >= 0)
                            {
                                map.Add(item.Substring(0, where), item.Substring(where + 1));
                            }
                        }
                        ppref.Condition = map;
                    }                    

                    // 建構資料儲備
                    _preferences.Add(ppref);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
