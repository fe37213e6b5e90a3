/*
 * Checks that an assignee licence reply becomes licence info: the cloud update entry supplies its
 * expiry, its activation and its function scope, while a licence missing from the reply counts as
 * expired with an empty scope.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xunit;
using ZennoLix.Weblib.ZennoLixCare;

namespace weblib.Tests
{
    public class LicenseInfoTests
    {
        [Fact]
        public void AssigneeLicenceReadsItsExpiryAndScope()
        {
            var raw = JsonConvert.DeserializeObject<AssigneeLicensesRawData>(
                "{\"licenses\":{\"com.zennolix.cloudUpdate\":{\"expireDate\":\"2030-01-31\",\"isExpired\":false," +
                "\"scope\":[\"cloudUpdate.cloudUpdate\"],\"currentActivated\":[\"cloudUpdate\"]}}}");

            var info = DeviceLicenseInfo.CreateLicenseInfo(raw);

            Assert.Equal("2030-01-31", info.CloudUpdateLicense.expiryDate);
            Assert.False(info.CloudUpdateLicense.isExpired);
            // isCurrentActivated is true because the currentActivated list holds cloudUpdate.
            Assert.True(info.CloudUpdateLicense.isCurrentActivated);
            Assert.Equal(new[] { "cloudUpdate.cloudUpdate" }, info.CloudUpdateLicense.FunctionScope);
            // No care licence in the reply: it counts as expired, with no functions.
            Assert.True(info.iCareLicense.isExpired);
            Assert.Empty(info.iCareLicense.FunctionScope);
        }
    }
}
