using System;
using System.IO;
using System.Linq;
using Xunit;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Setting;
using ZennoLix.Sign.Synchronizer;

namespace signlib.Tests.Model
{
    [Collection("signlib model")]
    public class SettingsTests
    {
        private readonly ModelFixture _fx;

        public SettingsTests(ModelFixture fx)
        {
            _fx = fx;
        }

        [Fact]
        public void UserSettings_AreSavedUnderDataDir_AndReadBackWhenItIsSet()
        {
            var settings = Settings.GetInstance();
            settings.LastUserLanguage = "de-DE";
            settings.LastExportMode = ExportMode.USB;
            settings.UpdateServerURL = "http://127.0.0.1:1/update";
            settings.Save();

            string other = Path.Combine(_fx.DataDir, "other");
            settings.DataDir = other;
            try
            {
                Assert.Equal("en-US", settings.LastUserLanguage);
                Assert.Equal(Path.Combine(other, "playlist"), settings.PlaylistDir);
            }
            finally
            {
                settings.DataDir = _fx.DataDir;
            }
            Assert.Equal("de-DE", settings.LastUserLanguage);
            Assert.Equal(ExportMode.USB, settings.LastExportMode);
            Assert.Equal("http://127.0.0.1:1/update", settings.UpdateServerURL);
        }
    }
}
