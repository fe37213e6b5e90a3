using System.IO;
using System.Linq;
using System.Xml;
using Xunit;
using ZennoLix.Sign.RS232;

namespace SignExpress.Tests
{
    /// <summary>
    /// The program's start and shut down as App.OnStartup and OnExit run them.
    /// </summary>
    [Collection("app")]
    public partial class ManagerServiceTests
    {
        private readonly AppFixture _fx;

        public ManagerServiceTests(AppFixture fx)
        {
            _fx = fx;
        }

        [Fact]
        public void StartUpStartsEveryManagerAndShutDownSavesTheirState()
        {
            string dir = _fx.DataDir;
            try
            {
                ManagerService.Configure();
                ManagerService.StartUp();

                // The managers started on the new data folder: the playlist folder exists and the
                // serial protocols were loaded (the "New" template at least).
                Assert.True(Directory.Exists(ManagerService.Settings.PlaylistDir));
                Assert.NotEmpty(RS232Manager.GetInstance().SavedProtocolNameSet);

                ManagerService.Settings.LastUserLanguage = "en-US";
                ManagerService.ShutDown();

                // Shut down wrote the settings and the serial protocols into the data folder.
                var settings = new XmlDocument();
                settings.Load(Path.Combine(dir, "settings.xml"));
                Assert.Equal("en-US", settings.SelectSingleNode("settings/LastUserLanguage").InnerText);
                var rs232 = new XmlDocument();
                rs232.Load(Path.Combine(dir, "rs232.xml"));
                Assert.NotNull(rs232.SelectSingleNode("settings/rs-232"));

                // A second shut down returns at once.
                ManagerService.ShutDown();
            }
            finally
            {
                ManagerService.ShutDown();
            }
        }
    }
}
