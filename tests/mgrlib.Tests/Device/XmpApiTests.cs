/*
 * Runs XmpApi against a LoopbackHttpHost that plays a player's SOAP service. Every request's path
 * and SOAPAction are recorded. FindObject gets a canned report of three content objects, and every
 * other action gets an empty response. The test calls FindFile and Reboot through the
 * IDeviceDriver interface, then checks which report entries survive and which action was sent.
 */
using System;
using System.Collections.Generic;
using StandIns;
using Xunit;
using ZennoLix.Device;

namespace mgrlib.Tests.Device
{
    public class XmpApiTests
    {
        /// <summary>
        /// Two entries are named a.mp4 under user-data, with sizes 10 and 20. The third has the
        /// same name and size but is not a file URI.
        /// </summary>
        private const string Report =
            "<?xml version=\"1.0\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
            "<a:FindObjectResponse xmlns:a=\"http://schemas.adfotain.org/adapi-1.0\"><report><player><contentDirectory>" +
            "<objectInfo id=\"1\"><resourceURI>file:///user-data/media/a.mp4</resourceURI><transferLength>10</transferLength><lastModified></lastModified></objectInfo>" +
            "<objectInfo id=\"2\"><resourceURI>file:///user-data/old/a.mp4</resourceURI><transferLength>20</transferLength><lastModified></lastModified></objectInfo>" +
            "<objectInfo id=\"3\"><resourceURI>http://elsewhere/a.mp4</resourceURI><transferLength>10</transferLength><lastModified></lastModified></objectInfo>" +
            "</contentDirectory></player></report></a:FindObjectResponse></soap:Body></soap:Envelope>";

        private const string Empty =
            "<?xml version=\"1.0\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
            "<a:RebootResponse xmlns:a=\"http://schemas.adfotain.org/adapi-1.0\" /></soap:Body></soap:Envelope>";

        /// <summary>A player's SOAP service on loopback: answers FindObject and Reboot, records the actions.</summary>
        private static LoopbackHttpHost ServePlayer(List<string> actions)
        {
            return new LoopbackHttpHost(ctx =>
            {
                // The header value arrives quoted, so the quotes are stripped before matching. A
                // missing header becomes empty and gets the empty response.
                string action = (ctx.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
                lock (actions) actions.Add(ctx.Request.Url.AbsolutePath + " " + action);
                LoopbackHttpHost.Send(ctx, 200, action.EndsWith("/FindObject") ? Report : Empty, "text/xml; charset=utf-8");
            });
        }

        [Fact]
        public void FindFile_KeepsOnlyContentFilesOfTheTargetSize_AndRebootIsSent()
        {
            var actions = new List<string>();
            using (var player = ServePlayer(actions))
            using (var xmp = XmpApi.Create("127.0.0.1", player.Port))
            {
                IDeviceDriver driver = xmp;
                // With size 10 and the true flag, the size-20 entry and the non-file URI are
                // dropped. The kept entry's Directory is its folder below user-data, without the
                // file name.
                DeviceFile[] found = driver.FindFile(new DeviceFile(string.Empty, "a.mp4", FileType.File, 10), true);
                DeviceFile file = Assert.Single(found);
                Assert.Equal("/media", file.Directory);
                Assert.Equal(10, file.Size);

                // Without a size, both user-data files match, but the http URI still does not.
                Assert.Equal(2, driver.FindFile(new DeviceFile(string.Empty, "a.mp4", FileType.File), true).Length);

                Assert.True(driver.Reboot());
                // Reboot is posted to the DeviceControl service path together with its full action
                // name.
                Assert.Contains("/adapi/1.0/DeviceControl http://schemas.adfotain.org/adapi-1.0/Reboot", actions);
            }
        }
    }
}
