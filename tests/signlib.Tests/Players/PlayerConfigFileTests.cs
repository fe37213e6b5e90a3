/*
 * Checks that CreateConfigFile writes config.xml in the given folder. The file holds a security
 * block with the user admin and the given password, and a userPref list of name/value elements.
 * Each setting is written under the device's key, so the player name becomes info.playerName and
 * the rotation becomes hardware.videoOut.0.rotation.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using ZennoLix.Panda;
using ZennoLix.Sign.Player;

namespace signlib.Tests.Players
{
    public class PlayerConfigFileTests
    {
        [Fact]
        public void CreateConfigFile_WritesSecurityAndOnePropertyPerSetting_UnderTheDeviceApiKeys()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            IPlayerProperties props = PlayerPropertyUtility.CreateEntity(Guid.NewGuid(), DeviceType.XMP8550);
            props.AddOrUpdate(PropertyType.PlayerName, "Lobby");
            props.AddOrUpdate(PropertyType.DisplayRotation, "90");

            Assert.True(PlayerPropertyUtility.CreateConfigFile(dir, "secret", props));

            // Every element is in this namespace, so element names are built from it; the name and
            // value attributes are read unqualified.
            XNamespace ns = "http://schemas.adfotain.org/config-1.0";
            var root = XDocument.Load(Path.Combine(dir, "config.xml")).Root;
            Assert.Equal(ns + "configuration", root.Name);
            Assert.Equal("admin", root.Element(ns + "security").Element(ns + "user").Value);
            Assert.Equal("secret", root.Element(ns + "security").Element(ns + "password").Value);
            // ToDictionary throws on a repeated name, so this also checks that each setting is
            // written only once.
            var prefs = root.Element(ns + "userPref").Elements().ToDictionary(e => (string)e.Attribute("name"), e => (string)e.Attribute("value"));
            Assert.Equal("Lobby", prefs["info.playerName"]);
            Assert.Equal("90", prefs["hardware.videoOut.0.rotation"]);
        }
    }
}
