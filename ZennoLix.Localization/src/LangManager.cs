/*
 * Gives the application one shared entry point for switching the UI language and looking up
 * translated text, backed by tab-separated files in a Language folder under the application path.
 * Startup must run first: it installs CSVLocalizationProvider as the default provider of the
 * WPFLocalizeExtension dictionary. That provider loads en-US as a fallback table plus a table for
 * the dictionary's current culture. Setting Culture changes the shared dictionary's culture, which
 * the provider observes to reload its current-language table and raise ProviderChanged. Text
 * resolves a key through the same provider.
 */
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Extensions;
using WPFLocalizeExtension.Providers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;

namespace ZennoLix.Localization
{ 
    public class LangManager
    {
        #region singleton

        /// <summary>
        /// Created lazily on the first GetInstance call and reused afterwards; the constructor
        /// takes no arguments, so configuration happens later in Startup.
        /// </summary>
        private static LangManager c_Instance;
        public static LangManager GetInstance()
        {
            if (c_Instance == null)
            {
                c_Instance = new LangManager();
            }
            return c_Instance;
        }
        #endregion

        public void Startup(string appPath)
        {
            // appPath is the directory expected to contain the Language subfolder; lookups resolve
            // through the CSV files only after this call.
            LocalizeDictionary.Instance.DefaultProvider = new CSVLocalizationProvider(appPath);
        }

        public event EventHandler CultureChanged;

        /// <summary>
        /// Builds a new collection on each read from the cultures the shared dictionary has merged,
        /// skipping any culture with an empty name such as the invariant culture; it is empty when
        /// the dictionary reports none.
        /// </summary>
        public ObservableCollection<CultureInfo> AvailableCultures
        {
            get
            {
                var ret = new ObservableCollection<CultureInfo>();
                if (LocalizeDictionary.Instance.MergedAvailableCultures != null)
                {
                    foreach (var ci in LocalizeDictionary.Instance.MergedAvailableCultures)
                    {
                        if (ci.Name != "") ret.Add(ci);
                    }
                }

                return ret;
            }
        }

        public CultureInfo Culture
        {
            get { return LocalizeDictionary.Instance.Culture; }
            set
            {
                // Reselecting the current culture does nothing, so files are not reloaded and
                // CultureChanged is not raised again.
                if (LocalizeDictionary.Instance.Culture != value)
                {
                    // Assigning the shared culture first runs the provider's PropertyChanged
                    // handler, which reloads the current-language table, before the thread
                    // cultures change and CultureChanged listeners run.
                    LocalizeDictionary.Instance.Culture = value;
                    Thread.CurrentThread.CurrentCulture = value;
                    Thread.CurrentThread.CurrentUICulture = value;
                    if (CultureChanged != null) { CultureChanged(this, new EventArgs()); }                    
                }
            }
        }

        /// <summary>
        /// Returns an empty string for a null or empty key. Otherwise it resolves the key through
        /// LocExtension and the default provider. When resolution fails it returns the key itself,
        /// or an empty string if returnOrignalKeyIfNotFound is false.
        /// </summary>
        public string Text(string key, bool returnOrignalKeyIfNotFound = true)
        {
            if (String.IsNullOrEmpty(key))
            {
                return String.Empty;
            }

            // The prefix is removed only when it starts the key: "multi::Save" becomes "Save",
            // while "a multi::Save" is passed on unchanged.
            int idx = key.IndexOf("multi::");
            if (idx == 0)
            {
                key = key.Substring(idx + 7);
            }

            string translation = String.Empty;
            bool b;

            using (var lext = new LocExtension(key))
            {
                b = lext.ResolveLocalizedValue(out translation);
            }

            if (b == false)
            {
                if (returnOrignalKeyIfNotFound == false)
                { return String.Empty; }
                else
                { return key; }
            }

            return translation;
        }
    }

    /// <summary>
    /// Keeps two tables from Language/&lt;culture name&gt;.csv files: one for en-US, loaded once as
    /// a fallback, and one for the current culture, reloaded when the culture changes.
    /// </summary>
    internal class CSVLocalizationProvider : ILocalizationProvider
    {
        private const string LANG_FILE_PATH_LNG = "Language";
        private const string LANG_FILE_EXT = "csv";

        private string _appDir;
        private string[] _langFiles;

        private CultureInfo _currLang;

        private Dictionary<string, string> _dicCurrLanguage = new Dictionary<string, string>();
        private Dictionary<string, string> _dicDefaultLanguage = new Dictionary<string, string>();

        private const string DEFAULT_LANG = "en-US";

        public event ProviderChangedEventHandler ProviderChanged;
        public event ProviderErrorEventHandler ProviderError;
        public event ValueChangedEventHandler ValueChanged;

        public CSVLocalizationProvider(string strAppDir)
        {
            _appDir = strAppDir;
            // Subscribed before the tables are filled, so any later culture change on the shared
            // dictionary reloads _dicCurrLanguage.
            LocalizeDictionary.Instance.PropertyChanged += LocalizeDictionary_PropertyChanged;

            LoadLangFile();

            LoadLangFileToDic(ref _dicDefaultLanguage, CultureInfo.CreateSpecificCulture(DEFAULT_LANG));

            CurrLang = LocalizeDictionary.Instance.Culture;
        }


        /// <summary>
        /// Built from the file names collected once in the constructor. When there is no Language
        /// folder the list is null and the collection is empty.
        /// </summary>
        public ObservableCollection<CultureInfo> AvailableCultures
        {
            get
            {
                var ret = new ObservableCollection<CultureInfo>();

                if (_langFiles != null)
                {
                    foreach (var culture in _langFiles)
                    {
                        ret.Add(new CultureInfo(culture));
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Splits the key with ParseKey; the assembly and dictionary parts are passed on only when
        /// no target is given, and the key is always the last segment.
        /// </summary>
        public FullyQualifiedResourceKeyBase GetFullyQualifiedResourceKey(string key, DependencyObject target)
        {
            string ass, dict;
            ParseKey(key, out ass, out dict, out key);

            if (target == null)
            { return new FQAssemblyDictionaryKey(key, ass, dict); }
            else
            { return new FQAssemblyDictionaryKey(key, null, null); }
        }

        /// <summary>
        /// Looks in the current-culture table first, then in the en-US table; a key found in
        /// neither raises ProviderError and yields null. Example: with "Save" present only in
        /// en-US.csv and the culture set to de-DE, the en-US text is returned.
        /// </summary>
        public object GetLocalizedObject(string key, DependencyObject target, CultureInfo culture)
        {
            if (_dicCurrLanguage.ContainsKey(key))
            {               
                return _dicCurrLanguage[key];
            }
            else if (_dicDefaultLanguage.ContainsKey(key))
            { 
                return _dicDefaultLanguage[key];
            }
            else
            {
                if (ProviderError != null)
                {
                    ProviderError(this, new ProviderErrorEventArgs(target, key, "The key does not exist"));
                }
                return null;
            } 
        }

        /// <summary>
        /// Splits on every colon after trimming: "App:Strings:Save" gives assembly App, dictionary
        /// Strings and key Save, while ":Save" gives a null dictionary and key Save. Four or more
        /// segments leave all three outputs null.
        /// </summary>
        public void ParseKey(string inKey, out string outAssembly, out string outDict, out string outKey)
        {
            outKey = outDict = outAssembly = null;

            if (!string.IsNullOrEmpty(inKey))
            {
                string[] parts = inKey.Trim().Split(@":".ToCharArray());

                switch (parts.Length)
                {
                    case 1: // Key
                        outKey = parts[0];
                        break;
                    case 2: // Dictionary:Key
                        outDict = !string.IsNullOrEmpty(parts[0]) ? parts[0] : null;
                        outKey = parts[1];
                        break;
                    case 3: // Assembly:Dictionary:Key
                        outAssembly = !string.IsNullOrEmpty(parts[0]) ? parts[0] : null;
                        outDict = !string.IsNullOrEmpty(parts[1]) ? parts[1] : null;
                        outKey = parts[2];
                        break;
                }
            }
        }

        private void LocalizeDictionary_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only culture changes matter here; ProviderChanged is raised with a null argument
            // after the table is reloaded.
            if (e.PropertyName == nameof(LocalizeDictionary.Culture))
            {                
                // load more text
                LoadLangFileToDic(ref _dicCurrLanguage, LocalizeDictionary.Instance.Culture);

                // update
                ProviderChanged?.Invoke(this, new ProviderChangedEventArgs(null));
            }
        }

        /// <summary>
        /// Setting it also reloads the current-language table. Only the constructor sets it, so
        /// later culture changes arrive through LocalizeDictionary_PropertyChanged and leave
        /// _currLang unchanged.
        /// </summary>
        public CultureInfo CurrLang
        {
            get { return _currLang; }
            private set
            {
                _currLang = value;
                LoadLangFileToDic(ref _dicCurrLanguage, CurrLang);
            }
        }


        /// <summary>
        /// Records the base name of each csv file: "de-DE.csv" becomes "de-DE", cut at the first
        /// ".csv" in the name. Without a Language folder _langFiles stays null.
        /// </summary>
        private void LoadLangFile()
        {
            DirectoryInfo info = new DirectoryInfo(Path.Combine(_appDir, LANG_FILE_PATH_LNG));
            if (!info.Exists) return;

            FileInfo[] files = info.GetFiles("*." + LANG_FILE_EXT);
            _langFiles = new string[files.Length];

            for (int i = 0; i < files.Length; i++)
            {
                _langFiles[i] = files[i].Name;
                _langFiles[i] = _langFiles[i].Substring(0, _langFiles[i].IndexOf(@"." + LANG_FILE_EXT));
            }
        }

        /// <summary>
        /// If the culture has no file, the method returns before clearing, so the table keeps its
        /// previous entries. Each line is split on tabs, with the first field as the key and the
        /// second as the text. Later fields are ignored, lines with fewer than two fields are
        /// skipped, and a repeated key keeps its last value.
        /// </summary>
        private void LoadLangFileToDic(ref Dictionary<string, string> dic, CultureInfo lang)
        {
            string strPath = Path.Combine(_appDir, LANG_FILE_PATH_LNG, String.Format("{0}.{1}", lang.Name, LANG_FILE_EXT));
            if (File.Exists(strPath) == false) return;

            // clear all data first
            dic.Clear();

            using (StreamReader sr = new StreamReader(strPath))
            {
                string line;
                while (sr.Peek() >= 0)
                {
                    line = sr.ReadLine();
                    string[] strData = line.Split('\t');
                    if (strData.Length < 2) continue;

                    dic[strData[0]] = strData[1];
                }
            }
        }
    }
}
