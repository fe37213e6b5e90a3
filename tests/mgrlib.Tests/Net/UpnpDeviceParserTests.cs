using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using ZennoLix.Net;

namespace mgrlib.Tests.Net
{
    public class UpnpDeviceParserTests
    {
        private const string Description =
            "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\">" +
            "<specVersion><major>1</major><minor>0</minor></specVersion><URLBase>http://127.0.0.1/</URLBase>" +
            "<device><deviceType>urn:schemas-upnp-org:device:MediaRenderer:1</deviceType>" +
            "<friendlyName>XMP-120 (Lobby)</friendlyName><manufacturer>Maker</manufacturer>" +
            "<modelName>XMP-120</modelName><modelNumber>120</modelNumber><serialNumber>SN42</serialNumber>" +
            "<UDN>uuid:6f1c2d3e-0000-0000-0000-000000000001</UDN></device></root>";

        internal static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Serves one body on a loopback HttpListener for as long as the test runs.</summary>
        internal static HttpListener Serve(int port, string path, string body, HttpStatusCode status = HttpStatusCode.OK)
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
                        ctx.Response.StatusCode = ctx.Request.Url.AbsolutePath == path ? (int)status : 404;
                        byte[] data = Encoding.UTF8.GetBytes(body);
                        ctx.Response.ContentType = "text/xml";
                        ctx.Response.OutputStream.Write(data, 0, data.Length);
                        ctx.Response.Close();
                    }
                    catch (Exception) { return; }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void Parse_ReadsServedDescription()
        {
            int port = FreePort();
            using (var listener = Serve(port, "/xmpdesc.xml", Description))
            {
                var desc = UpnpDeviceParser.Parse(new Uri("http://127.0.0.1:" + port + "/xmpdesc.xml"));
                Assert.NotNull(desc);
                Assert.Equal("XMP-120", desc.Device.ModelName);
                Assert.Equal("SN42", desc.Device.SerialNumber);
                Assert.Equal("Lobby", desc.IANickname);
                Assert.Equal("127.0.0.1", desc.Host);
                Assert.Equal(port, desc.Port);
                listener.Stop();
            }
        }

        [Fact]
        public void Parse_ReturnsNullForMissingDescriptionOrBadXml()
        {
            int port = FreePort();
            using (var listener = Serve(port, "/xmpdesc.xml", "<root><device>"))
            {
                Assert.Null(UpnpDeviceParser.Parse(new Uri("http://127.0.0.1:" + port + "/nmpdesc.xml")));
                Assert.Null(UpnpDeviceParser.Parse(new Uri("http://127.0.0.1:" + port + "/xmpdesc.xml")));
                listener.Stop();
            }
        }
    }
}
