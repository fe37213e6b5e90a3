/*
 * Gathers the application's manager singletons behind static properties and drives their
 * lifecycle. Most instances are fetched once by the static field initializers, the first time the
 * type is used. App.OnStartup calls Configure and then StartUp, and StartUp brings the managers up
 * in dependency order. App.OnExit calls ShutDown, which saves settings and the RS-232 protocols
 * and then closes the managers roughly in reverse order. The RS-232 protocols round-trip through
 * rs232.xml in DataDir.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ZennoLix.Localization;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.WidgetUpdater;
using ZennoLix.Sign.Synchronizer;
using ZennoLix.Weblib;
using SignApp.Web.Logger;


namespace SignExpress {
    public sealed class ManagerService {

        #region Static Members
        /// <summary>
        /// Serializes the bodies of StartUp and ShutDown so that the two never interleave.
        /// </summary>
        private static object m_Lock = new object();
        /// <summary>
        /// Makes a repeated StartUp or ShutDown return at once; each method flips the flag before
        /// doing any of its work.
        /// </summary>
        private static bool g_Running = false;
        /// <summary>
        /// The field initializers run once per process, so these properties keep handing out the
        /// same objects; no shown code reassigns the fields.
        /// </summary>
        private static Settings g_Setting = Settings.GetInstance();
        private static WidgetProvider g_WidgetProvider = WidgetProvider.GetInstance();
        private static TemplateProvider g_TemplateProvider = TemplateProvider.GetInstance();
        private static TemplateManager g_TemplateManager = TemplateManager.GetInstance();
        private static PlaylistManager g_PlaylistManager = PlaylistManager.GetInstance();
        private static EditInfoManager g_EditInfoManager = EditInfoManager.GetInstance();
        /// <summary>
        /// Takes the lazily created singleton from ViewManager.Instance, whose Startup and Close do
        /// nothing.
        /// </summary>
        private static ViewManager g_ViewManager = ViewManager.Instance;
        private static ResourcePool g_ResourcePool = ResourcePool.GetInstance();
        private static PlayerGroupManager g_PlayerGroupManager = PlayerGroupManager.GetInstance();
        private static LangManager g_LangManager = LangManager.GetInstance();
        private static Recent g_Recent = Recent.GetInstance();
        private static ContentSynchronizer g_ContentSynchronizer = ContentSynchronizer.GetInstance();
        /// <summary>
        /// The field is typed as the SAWebServiceManager base but holds the SAGoogleServiceManager
        /// instance. Only Close is called on it here.
        /// </summary>
        private static SAWebServiceManager g_GoogleServiceManager = SAGoogleServiceManager.GetInstance();
        private static PlayerManager g_PlayerManager = PlayerManager.GetInstance();
        private static CloudServerManager g_CloudServerManager = CloudServerManager.GetInstance();
        #endregion

        #region properties
        public static Settings Settings {
            get {
                return ManagerService.g_Setting;
            }
        }

        public static WidgetProvider WidgetProvider {
            get {
                return ManagerService.g_WidgetProvider;
            }
        }

        public static TemplateProvider TemplateProvider {
            get {
                return ManagerService.g_TemplateProvider;
            }
        }

        public static TemplateManager TemplateManager {
            get {
                return ManagerService.g_TemplateManager;
            }
        }

        public static PlaylistManager PlaylistManager {
            get {
                return ManagerService.g_PlaylistManager;
            }
        }

        public static EditInfoManager EditInfoManager {
            get {
                return g_EditInfoManager;
            }
        }

        public static ViewManager ViewManager {
            get {
                return ManagerService.g_ViewManager;
            }
        }

        public static ResourcePool ResourcePool {
            get {
                return ManagerService.g_ResourcePool;
            }
        }

        public static PlayerGroupManager PlayerGroupManager {
            get {
                return ManagerService.g_PlayerGroupManager;
            }
        }

        public static LangManager LangManager {
            get {
                return ManagerService.g_LangManager;
            }
        }

        public static Recent Recent {
            get {
                return ManagerService.g_Recent;
            }
        }

        public static ContentSynchronizer ContentSynchronizer {
            get {
                return ManagerService.g_ContentSynchronizer;
            }
        }

        public static SAWebServiceManager GoogleServiceManager {
            get {
                return g_GoogleServiceManager;
            }
        }

        public static PlayerManager PlayerManager {
            get {
                return g_PlayerManager;
            }
        }

        public static CloudServerManager CloudServerManager {
            get {
                return g_CloudServerManager;
            }
        }

        /// <summary>
        /// This property is not cached in a field; it reads the service's own Instance on every
        /// access, and so does AuthenticationServiceManager below.
        /// </summary>
        public static ZennoLixCareAuthenticationService ZennoLixCareAuthenticationService {
            get {
                return ZennoLixCareAuthenticationService.Instance;
            }
        }

        public static AuthenticationServiceManager AuthenticationServiceManager {
            get {
                return AuthenticationServiceManager.Instance;
            }
        }
        #endregion

        private ManagerService() {
        }

        public static void StartUp() {
            if (g_Running) { return; }
            lock (m_Lock) {
                // The flag is set before any startup step runs. If a step throws, later StartUp
                // calls still return early and nothing is retried.
                g_Running = true;

                // Recent starts first because ResourcePool and TemplateManager below receive it as
                // an argument.
                Recent.Startup(Path.Combine(Settings.DataDir, "recent"), Settings.MaxDevicefilesInXml);

                LangManager.Startup(Settings.ApplicationStartupPath);
                // Set Culture
                var culture = CultureInfo.CreateSpecificCulture(Settings.LastUserLanguage);
                // A saved language that is not among AvailableCultures falls back to en-US. For
                // example, a saved "de-DE" missing from the list yields en-US.
                if (!LangManager.AvailableCultures.Contains(culture)) {
                    culture = CultureInfo.CreateSpecificCulture("en-US");
                }
                LangManager.Culture = culture;

                ResourcePool.StartUp(Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().DataDir, "resourcePool"),
                    Settings.MaxResourcePoolFiles, Recent);

                WidgetProvider.Startup();
                TemplateProvider.Startup();
                TemplateManager.Startup(Recent);

                // The log folder has to exist before the logger opens web.log inside it.
                if (!Directory.Exists(Settings.LogPath)) {
                    Directory.CreateDirectory(Settings.LogPath);
                }

                // Log 管理初始化
                SignStaticLogger.SetParameter(10, 10 * 1024 * 1024);
                // The logger is initialized here, before the cloud block, because
                // CloudServerManager.Start takes its directory from SignStaticLogger.FilePath.
                SignStaticLogger.Initialize(Path.Combine(Settings.LogPath, "web.log"),
                    SignLogLevel.Debug, SignLogType.LogDailyRollingFileSize, true, true);
                SignStaticLogger.LogInfo("Init");

                // 初始化 Cloud server
                if (Settings.SupportFeature.CloudServer == ZennoLix.Sign.Manager.Setting.FeatureSupportFlag.Support) {
                    // The cloud authentication service and the cloud manager start only when the
                    // CloudServer feature flag equals Support.
                    ZennoLixCareAuthenticationService.Start(Settings.DataDir, Settings.ProductCode);
                    CloudServerManager.Start(Settings.DataDir, Settings.ProductCode, Path.GetDirectoryName(SignStaticLogger.FilePath));
                }

                // A case-insensitive match on the product name adds a second playlist folder under
                // the user's local application data. Every other product passes null for it.
                if (string.Compare(Settings.ProductName, "ContentSmart", StringComparison.OrdinalIgnoreCase) == 0) {
                    PlaylistManager.Startup(Settings.PlaylistDir,
                        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "Content Smart", "playlist"));
                } else {
                    PlaylistManager.Startup(Settings.PlaylistDir, null);
                }

                EditInfoManager.Startup();
                ViewManager.Startup();
                PlayerManager.Startup();
                PlayerGroupManager.Startup();
                ContentSynchronizer.StartUp();
                // PresentationParser is set up last among the managers and is given the sign
                // library data directory.
                PresentationParser.Startup(Settings.SignLibDataDir);

                // The serial protocols saved at the last shutdown, plus the product's built-in ones.
                ZennoLix.Sign.RS232.RS232Manager.GetInstance().Load(_load_rs232_settings(), Settings.ProductName);

            }
        }

        /// <summary>
        /// ShutDown clears the flag first, mirroring StartUp, so a second call does nothing.
        /// </summary>
        public static void ShutDown() {
            if (!g_Running) { return; }
            lock (m_Lock) {
                g_Running = false;
                // Settings and the RS-232 protocols are written before any manager closes, so
                // later close steps cannot prevent them from being saved.
                Settings.Save();
                _save_rs232_settings();
                // The synchronizer, which started last among the managers, is closed first, and
                // the rest follow roughly in reverse startup order.
                ContentSynchronizer.Close();

                PlayerGroupManager.Close();
                ViewManager.Close();

                EditInfoManager.Close();

                PlaylistManager.Close();

                TemplateManager.Close();
                TemplateProvider.Close();

                ResourcePool.Close();

                // Recent is saved only after ResourcePool and TemplateManager, the two managers
                // that were given it, have closed.
                Recent.Save();


                PresentationParser.Close();

                PlayerManager.Close();
                GoogleServiceManager.Close();
                CloudServerManager.Close();
                ZennoLixCareAuthenticationService.Close();
            }
        }

        /// <summary>
        /// The serial protocols are kept in their own file in DataDir, as settings/rs-232.
        /// </summary>
        private static string RS232SettingsPath {
            get {
                // Both load and save use this one path, so the two stay in agreement.
                return Path.Combine(Settings.DataDir, "rs232.xml");
            }
        }

        /// <summary>
        /// Null when there is no readable file yet; RS232Manager then starts with the built-ins.
        /// </summary>
        private static System.Xml.XmlDocument _load_rs232_settings() {
            // A missing file and XML that fails to parse both return null. Any other I/O error
            // propagates to StartUp.
            if (!File.Exists(RS232SettingsPath)) {
                return null;
            }
            try {
                var doc = new System.Xml.XmlDocument();
                doc.Load(RS232SettingsPath);
                return doc;
            } catch (System.Xml.XmlException) {
                return null;
            }
        }

        private static void _save_rs232_settings() {
            // CreateDirectory does nothing when the folder already exists, so this lets the first
            // save succeed on a fresh install.
            Directory.CreateDirectory(Settings.DataDir);
            // GenerateXml's output is wrapped in a single <settings> root element, so
            // _load_rs232_settings can read it back with XmlDocument.Load.
            File.WriteAllText(RS232SettingsPath, "<settings>" + ZennoLix.Sign.RS232.RS232Manager.GetInstance().GenerateXml() + "</settings>", System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// App.OnStartup calls this before StartUp, so PlayerManager's Configuration runs before
        /// any manager has started.
        /// </summary>
        internal static void Configure() {
            ManagerService.PlayerManager.Configuration();
        }
    }
}
