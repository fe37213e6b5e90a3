/*
 * Checks three helpers: DES text encryption to and from Base64, reading one attribute of the first
 * XPath match in an XML file, and the writable-directory probe. Each test builds its own input in
 * the temp folder and removes it afterwards.
 */
using System;
using System.IO;
using Xunit;
using ZennoLix.Utility;

namespace mgrlib.Tests.Utility
{
    public class CipherTests
    {
        [Fact]
        public void DES_RoundTripsTextAndMapsNullToEmpty()
        {
            // The ä makes the round trip cover a character outside ASCII, not only plain letters.
            string secret = Cipher.DESEncryptToBase64("admin pässword");
            Assert.NotEqual("admin pässword", secret);
            Assert.Equal("admin pässword", Cipher.DESDecryptFromBase64(secret));
            // Null maps to an empty string in both directions, not to null and not to an
            // exception.
            Assert.Equal(string.Empty, Cipher.DESEncryptToBase64(null));
            Assert.Equal(string.Empty, Cipher.DESDecryptFromBase64(null));
        }

        [Fact]
        public void QuickGetSingleNodeAttribute_GivesEmptyForNoNodeOrNoAttribute()
        {
            string file = Path.GetTempFileName();
            System.IO.File.WriteAllText(file, "<root><item name=\"a\"/></root>");
            Assert.Equal("a", Xml.QuickGetSingleNodeAttribute(file, "/root/item", "name"));
            // A missing node and a missing attribute both give an empty string, never null.
            Assert.Equal(string.Empty, Xml.QuickGetSingleNodeAttribute(file, "/root/other", "name"));
            Assert.Equal(string.Empty, Xml.QuickGetSingleNodeAttribute(file, "/root/item", "size"));
            System.IO.File.Delete(file);
        }

        [Fact]
        public void IsWritableDir_LeavesAUserFileNamedTmpAlone()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            string userFile = Path.Combine(dir.FullName, "tmp");
            // A file named tmp already exists in the folder, and the probe must leave its content
            // as it was.
            System.IO.File.WriteAllText(userFile, "user data");
            Assert.True(ZennoLix.Utility.File.IsWritableDir(dir));
            Assert.Equal("user data", System.IO.File.ReadAllText(userFile));
            dir.Delete(true);
        }
    }
}
