/*
 * Provides two kinds of application settings. Fixed values are computed at construction: folders,
 * limits and install time. User-changeable values start from defaults and are loaded from and
 * saved to a "settings" file in the data folder. Product-level values such as names, servers,
 * passwords and players are read on demand from the ProductProfile for the stored product code.
 * Typed properties convert the stored strings to numbers, enums, dates, URIs and color arrays,
 * each with its own fallback for missing or unparsable text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using ZennoLix.Settings;
using ZennoLix.Panda.Configuration;

namespace ZennoLix.Panda.Preference
{
    public sealed class AMSettings: SettingsBase
    {
        private string m_ProductCode;
        private ProductProfile m_ProductProfile;

        public AMSettings(string productCode, ProductProfile productProfile)
        {
            m_ProductCode = productCode;
            m_ProductProfile = productProfile;

            // A flat array of name/value pairs: even positions hold setting names, odd positions
            // their values. dataDir is LocalApplicationData\manufacturer\name, while dataDir2 is
            // LocalApplicationData\name with no manufacturer level. installedTimeUtc is the
            // executing assembly's last write time in universal sortable ("u") format, and
            // ShelfLife reads shelfLife "30" as a day count.
            string[] fixSettingNames = new string[] 
            { 
                "dataDir", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + productProfile.GetValue(m_ProductCode, "manufacturer"), productProfile.GetValue(m_ProductCode, "name")),
                "dataDir2", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), productProfile.GetValue(m_ProductCode, "name")),
                "allUserDataDir", Path.Combine( Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), productProfile.GetValue(m_ProductCode, "name")),
                "programDir", Application.StartupPath,
                "internalContentDir", Path.Combine(Application.StartupPath, @"AppData\content"),
                "installedTimeUtc", new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTimeUtc.ToString("u"),
                "shelfLife", "30",
                "maxRecentTask", "20",
                "maxRecentMediaOnUI", "20",
                "maxRecentMediaInXml", "512",
                "maxEachTypePlayer", "50"
            };

            // Uses the same flat name/value layout, holding the user-changeable settings and their
            // starting values. lastUserLanguage starts as the current culture name, such as
            // "en-US".
            string[] varSettingNames = new string[]
            {
                "lastUserExportMode", "LAN",
                "lastUserTaskFrom", string.Empty,
                "lastUserExportFolder", string.Empty,
                "lastUserLanguage", CultureInfo.CurrentCulture.Name,
                "lastProcessId", string.Empty,
                "colorDialogCustoms", string.Empty,
                "notShowYNewsCond", "0",
                "notShowWidgetNotSupported", "0",
                "textDirection", "ltr",
                "timeFormat", "h:mm tt"
            };

            InitFixSettings(fixSettingNames);
            InitVarSettings(varSettingNames);
            // Fixed settings are set up first because DataDir reads "dataDir" and "dataDir2" to
            // place the settings file. Load runs last, once names, defaults and file path are in
            // place.
            SetVarSettingsFile(Path.Combine(this.DataDir, "settings"));
            Load();
        }

        /// <summary>
        /// Hides the base Save with new and forwards to it unchanged.
        /// </summary>
        public new void Save()
        {
            base.Save();
        }

        public string ProductCode
        {
            get
            {
                return m_ProductCode;
            }
        }

        public string ProductId
        {
            get
            {
                return m_ProductProfile.GetValue(m_ProductCode, "productId");
            }
        }

        public string Manufacturer
        {
            get
            {
                return m_ProductProfile.GetValue(m_ProductCode, "manufacturer");
            }
        }

        public string ProductName
        {
            get
            {
                return m_ProductProfile.GetValue(m_ProductCode, "name");
            }
        }

        public string ProductNickname
        {
            get
            {
                // An empty nickname falls back to ProductName.
                var v = m_ProductProfile.GetValue(m_ProductCode, "nickname");
                if (v.Length > 0)
                {
                    return v;
                }
                else
                {
                    return ProductName;
                }
            }
        }

        public Version ProductVersion
        {
            get
            {
                // Comes from the executing assembly's version, not from the product profile.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public Player[] ProductModels
        {
            get
            {
                return m_ProductProfile.GetPlayerList(m_ProductCode);
            }
        }

        /// <summary>
        /// Scans the profile's players in order and returns the name of the first whose DeviceType
        /// matches. Returns "Unknown" when none does.
        /// </summary>
        public string ProductModelName(DeviceType m)
        {
            foreach (var x in m_ProductProfile.GetPlayerList(m_ProductCode))
            {
                if (x.Type == m)
                {
                    return x.Name;
                }
            }
            return "Unknown";
        }

        public string UpdateServer
        {
            get
            {
                return m_ProductProfile.GetValue(m_ProductCode, "updateServer");
            }
        }

        public Uri LicenseServer
        {
            get
            {
                // Any failure building the Uri, for example on empty or relative text, gives null
                // instead of an exception.
                try
                {
                    return new Uri(m_ProductProfile.GetValue(m_ProductCode, "licenseServer"));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public int PlayerDefaultServicePortNumber
        {
            get
            {
                int p;
                // Falls back to port 80 when the profile value is missing or is not an integer.
                if(int.TryParse(m_ProductProfile.GetValue(m_ProductCode, "defaultPlayerServicePortNumber"), out p))
                {
                    return p;
                }
                return 80;
            }
        }

        public string ProgramDir
        {
            get
            {
                return base.GetValue("programDir");
            }
        }

        public string DataDir
        {
            get
            {
                // The manufacturer-qualified folder is used only if it already exists on disk.
                // Otherwise dataDir2 is returned without checking that it exists.
                var datadir = base.GetValue("dataDir");
                if (Directory.Exists(datadir))
                {
                    return datadir;
                }
                return base.GetValue("dataDir2");
            }
        }

        public string AllUserDataDir
        {
            get
            {
                return base.GetValue("allUserDataDir");
            }
        }

        public string TempDir
        {
            get
            {
                // Returns Tmp under the data folder when the data folder path is non-empty, and
                // the system temp path otherwise.
                if (DataDir.Length > 0)
                {
                    return Path.Combine(DataDir, "Tmp");
                }
                return Path.GetTempPath();
            }
        }

        public string InternalContentDir
        {
            get
            {
                return base.GetValue("internalContentDir");
            }
        }

        public string PlayerDefaultPassword
        {
            get
            {
                return m_ProductProfile.GetValue(m_ProductCode, "defaultPassword");
            }
        }

        /// <summary>
        /// These four limits use int.Parse with the invariant culture, so non-numeric text throws
        /// FormatException instead of falling back as other properties here do.
        /// </summary>
        public int MaxRecentTask
        {
            get
            {
                return int.Parse(base.GetValue("maxRecentTask"), CultureInfo.InvariantCulture);
            }
        }

        public int MaxRecentMediaOnUI
        {
            get
            {
                return int.Parse(base.GetValue("maxRecentMediaOnUI"), CultureInfo.InvariantCulture);
            }
        }

        public int MaxRecentMediaInXml
        {
            get
            {
                return int.Parse(base.GetValue("maxRecentMediaInXml"), CultureInfo.InvariantCulture);
            }
        }

        public int MaxEachTypePlayer
        {
            get
            {
                return int.Parse(base.GetValue("maxEachTypePlayer"), CultureInfo.InvariantCulture);
            }
        }
        
        /// <summary>
        /// Works out the expiry moment. The "shelfLife" text is first tried as an absolute date. If
        /// that fails, it is read as a day count added to the install time, so a value read as 30
        /// gives install time plus 30 days. Text that is neither a date nor an integer yields
        /// DateTime.MinValue.
        /// </summary>
        public DateTime ShelfLife
        {
            get
            {
                DateTime installedUtc = DateTime.MinValue;
                DateTime shelfUtc = DateTime.MinValue;
                // Install time is parsed with the current culture. A failure leaves
                // DateTime.MinValue, so a day count is then added to that minimum.
                if(!DateTime.TryParse(this.GetValue("installedTimeUtc"), out installedUtc))
                {
                    installedUtc = DateTime.MinValue;
                }

                string shelfLife = this.GetValue("shelfLife");
                if (!DateTime.TryParse(shelfLife, CultureInfo.InvariantCulture, DateTimeStyles.None, out shelfUtc))
                {
                    int days;
                    if(int.TryParse(shelfLife,System.Globalization.NumberStyles.Integer, CultureInfo.InvariantCulture, out days))
                    {
                        shelfUtc = installedUtc + new TimeSpan(days, 0, 0, 0);
                    }
                    else
                    {
                        shelfUtc = DateTime.MinValue;
                    }
                }
                // The result goes through ToLocalTime before it is returned.
                return shelfUtc.ToLocalTime();
            }
        }


        public FileInfo UnsavedTask
        {
            get
            {
                // Points at "unsave" in the data folder. A new FileInfo is built on each read, and
                // the file need not exist.
                return new FileInfo(Path.Combine(this.DataDir, "unsave"));
            }
        }

        /// <summary>
        /// Held only in memory and not among the persisted settings.
        /// </summary>
        public bool Restart
        {
            get;
            set;
        }

        public enum LastUserTaskFromType
        {
            Unknown = 0,
            Unsaved = 1,
            Recent = 2
        };

        public string LastUserExportMode
        {
            get
            {
                return this.GetValue("lastUserExportMode");
            }
            set
            {
                this.SetValue("lastUserExportMode", value);
            }
        }

        public LastUserTaskFromType LastUserTaskFrom
        {
            get
            {
                // The stored strings "unsave" and "recent" map to enum values. Any other text,
                // including the empty default, reads as Unknown.
                switch (this.GetValue("lastUserTaskFrom"))
                {
                    case "unsave":
                        return LastUserTaskFromType.Unsaved;
                    case "recent":
                        return LastUserTaskFromType.Recent;
                    default:
                        return LastUserTaskFromType.Unknown;
                }
            }
            set
            {
                string v = string.Empty;
                switch (value)
                {
                    case LastUserTaskFromType.Unsaved:
                        v = "unsave";
                        break;
                    case LastUserTaskFromType.Recent:
                        v = "recent";
                        break;
                    // Unknown is stored as an empty string, which reads back as Unknown.
                    default:
                        v = string.Empty;
                        break;
                }
                this.SetValue("lastUserTaskFrom", v);
            }
        }

        public string LastUserExportFolder
        {
            get
            {
                return this.GetValue("lastUserExportFolder");
            }
            set
            {
                    this.SetValue("lastUserExportFolder", value);
            }
        }

        public string LastUserLanguage
        {
            get
            {
                return this.GetValue("lastUserLanguage");
            }
            set
            {
                this.SetValue("lastUserLanguage", value);
            }
        }

        public string LastProcessId
        {
            get
            {
                return this.GetValue("lastProcessId");
            }
            set
            {
                this.SetValue("lastProcessId", value);
            }
        }

        public int[] ColorDialogCustoms
        {
            get
            {
                try
                {
                    List<int> custom = new List<int>();
                    // Stored as comma-separated integers, and entries that do not parse are
                    // skipped. The empty default gives an empty array, and "1,x,3" gives {1, 3}.
                    foreach (var v in this.GetValue("colorDialogCustoms").Split(','))
                    {
                        int color;
                        if (int.TryParse(v, out color))
                        {
                            custom.Add(color);
                        }
                    }
                    return custom.ToArray();
                }
                catch
                {
                    return new int[] { };
                }
            }
            set
            {
                
                    StringBuilder v = new StringBuilder();
                    // Joined with commas in invariant digits, so {255, 65280} becomes "255,65280".
                    foreach (int i in value)
                    {
                        if (v.Length > 0)
                            v.Append(",");
                        v.Append(i.ToString(CultureInfo.InvariantCulture));
                    }
                    this.SetValue("colorDialogCustoms", v.ToString());
            }
        }

        public bool NotShowYahooNewsTermsConditions
        {
            get
            {
                // Stored as "1" or "0", and only exactly "1" reads as true;
                // NotShowWidgetNotSupported below uses the same encoding.
                return this.GetValue("notShowYNewsCond").Equals("1");
            }
            set
            {
                this.SetValue("notShowYNewsCond", value ? "1" : "0");
            }
        }

        public bool NotShowWidgetNotSupported
        {
            get
            {
                return this.GetValue("notShowWidgetNotSupported").Equals("1");
            }
            set
            {
                this.SetValue("notShowWidgetNotSupported", value ? "1" : "0");
            }
        }

        public enum TextDirectionType
        {
            LeftToRight = 0,
            RightToLeft = 1,
            Unknown = 2
        }

        public TextDirectionType TextDirection
        {
            get
            {
                // Only "ltr" reads as LeftToRight. "rtl" or any other text reads as RightToLeft,
                // so the getter never returns Unknown.
                if (this.GetValue("textDirection").Equals("ltr"))
                {
                    return TextDirectionType.LeftToRight;
                }
                return TextDirectionType.RightToLeft;
            }
            set
            {
                // Any value other than LeftToRight, including Unknown, is stored as "rtl".
                this.SetValue("textDirection", value == TextDirectionType.LeftToRight ? "ltr" : "rtl");
            }
        }

        public enum TimeFormatType
        {
            Hour12 = 0,
            Hour24 = 1,
            Unknown = 2
        }

        public TimeFormatType TimeFormat
        {
            get
            {
                // Only the exact pattern "HH:mm" reads as Hour24. The default "h:mm tt" and any
                // other text read as Hour12.
                if (this.GetValue("timeFormat").Equals("HH:mm"))
                {
                    return TimeFormatType.Hour24;
                }
                return TimeFormatType.Hour12;
            }
            set
            {
                // Hour24 stores "HH:mm", while Hour12 and Unknown both store "h:mm tt".
                this.SetValue("timeFormat", value == TimeFormatType.Hour24 ? "HH:mm" : "h:mm tt");
            }
        }
    }
}
