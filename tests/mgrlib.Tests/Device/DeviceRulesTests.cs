/*
 * Checks two sets of rules in ZennoLix.Device: how DeviceVersion orders and compares parsed
 * versions, and how a DeviceType maps to its hardware family and API.
 */
using Xunit;
using ZennoLix.Device;
using ZennoLix.Panda;

namespace mgrlib.Tests.Device
{
    public class DeviceRulesTests
    {
        [Fact]
        public void DeviceVersion_ComparesNumbersThenQuality()
        {
            // Parts compare as numbers, so 10 ranks above 9.
            Assert.True(DeviceVersion.Parse("1.2.10") > DeviceVersion.Parse("1.2.9"));
            // A suffix such as rc ranks below the plain release with the same numbers. An hf part
            // ranks above a numeric fourth part.
            Assert.True(DeviceVersion.Parse("1.2.3rc") < DeviceVersion.Parse("1.2.3"));
            Assert.True(DeviceVersion.Parse("1.2.3.hf1") > DeviceVersion.Parse("1.2.3.1"));
            // Missing trailing parts count as zero, so 1.0 equals 1.0.0.
            Assert.True(DeviceVersion.Parse("1.0") == DeviceVersion.Parse("1.0.0"));
            Assert.True(DeviceVersion.Parse("2.0") > DeviceVersion.Empty);
            // A non-numeric part makes Parse return null rather than throw.
            Assert.Null(DeviceVersion.Parse("1.x.3"));
        }

        [Fact]
        public void DeviceTypeUtility_MapsModelsToFamilyAndApi()
        {
            Assert.Equal(DeviceHardwareFamily.SK8855, DeviceType.XMP120.FamilyOfType());
            Assert.Equal(DeviceApi.Adapi10, DeviceType.XMP120.ApiOfType());
            Assert.Equal(DeviceApi.Adapi20, DeviceType.XMP8550.ApiOfType());
            Assert.Equal(DeviceApi.Adapi20, DeviceType.Generic.ApiOfType());
            Assert.Equal(DeviceApi.Unknown, DeviceType.Unknown.ApiOfType());
            // Parse ignores letter case and returns Unknown for a name it does not know.
            Assert.Equal(DeviceType.XDS1070, DeviceTypeUtility.Parse("xds1070"));
            Assert.Equal(DeviceType.Unknown, DeviceTypeUtility.Parse("NoSuchModel"));
        }
    }
}
