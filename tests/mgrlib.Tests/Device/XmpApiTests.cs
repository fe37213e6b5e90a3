using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;
using ZennoLix.Device;
using mgrlib.Tests.Net;

namespace mgrlib.Tests.Device
{
    public class XmpApiTests
    {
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
        private static HttpListener ServePlayer(int port, List<string> actions)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        var ctx = listener.GetContext();
                        string action = (ctx.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
                        lock (actions) actions.Add(ctx.Request.Url.AbsolutePath + " " + action);
                        byte[] data = Encoding.UTF8.GetBytes(action.EndsWith("/FindObject") ? Report : Empty);
                        ctx.Response.ContentType = "text/xml; charset=utf-8";
                        ctx.Response.OutputStream.Write(data, 0, data.Length);
                        ctx.Response.Close();
                    }
                    catch (Exception) { return; }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void FindFile_KeepsOnlyContentFilesOfTheTargetSize_AndRebootIsSent()
        {
            int port = UpnpDeviceParserTests.FreePort();
            var actions = new List<string>();
            using (var listener = ServePlayer(port, actions))
            using (var xmp = XmpApi.Create("127.0.0.1", port))
            {
                IDeviceDriver driver = xmp;
                DeviceFile[] found = driver.FindFile(new DeviceFile(string.Empty, "a.mp4", FileType.File, 10), true);
                DeviceFile file = Assert.Single(found);
                Assert.Equal("/media", file.Directory);
                Assert.Equal(10, file.Size);

                Assert.Equal(2, driver.FindFile(new DeviceFile(string.Empty, "a.mp4", FileType.File), true).Length);

                Assert.True(driver.Reboot());
                Assert.Contains("/adapi/1.0/DeviceControl http://schemas.adfotain.org/adapi-1.0/Reboot", actions);
                listener.Stop();
            }
        }
    }
}
