using Xunit;
using ZennoLix.Utility;

namespace mgrlib.Tests.Utility
{
    public class CipherTests
    {
        [Fact]
        public void DES_RoundTripsTextAndMapsNullToEmpty()
        {
            string secret = Cipher.DESEncryptToBase64("admin pässword");
            Assert.NotEqual("admin pässword", secret);
            Assert.Equal("admin pässword", Cipher.DESDecryptFromBase64(secret));
            Assert.Equal(string.Empty, Cipher.DESEncryptToBase64(null));
            Assert.Equal(string.Empty, Cipher.DESDecryptFromBase64(null));
        }
    }
}
