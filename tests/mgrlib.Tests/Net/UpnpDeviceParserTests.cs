/*
 * Tests UpnpDeviceParser.Parse on description documents fetched over HTTP from a loopback host
 * that serves one body at one path. The good case checks that the model name, serial, nickname,
 * host and port come out of a served description. The failure cases check that a wrong path,
 * truncated XML, an empty body and a non-numeric spec version each give null instead of throwing.
 */
using System;
using StandIns;
using Xunit;
using ZennoLix.Net;

namespace mgrlib.Tests.Net
{
    public class UpnpDeviceParserTests
    {
        /// <summary>
        /// A minimal device description: URLBase carries no port, and friendlyName holds the model
        /// name followed by a nickname in parentheses.
        /// </summary>
        private const string Description =
            "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\">" +
            "<specVersion><major>1</major><minor>0</minor></specVersion><URLBase>http://127.0.0.1/</URLBase>" +
            "<device><deviceType>urn:schemas-upnp-org:device:MediaRenderer:1</deviceType>" +
            "<friendlyName>XMP-120 (Lobby)</friendlyName><manufacturer>Maker</manufacturer>" +
            "<modelName>XMP-120</modelName><modelNumber>120</modelNumber><serialNumber>SN42</serialNumber>" +
            "<UDN>uuid:6f1c2d3e-0000-0000-0000-000000000001</UDN></device></root>";

        /// <summary>Serves one body at one path (404 elsewhere) on the loopback host.</summary>
        internal static LoopbackHttpHost Serve(string path, string body)
        {
            // The same body goes out with either status, so a request to another path differs from
            // the served one only by the 404.
            return new LoopbackHttpHost(ctx => LoopbackHttpHost.Send(ctx, ctx.Request.Url.AbsolutePath == path ? 200 : 404, body, "text/xml"));
        }

        [Fact]
        public void Parse_ReadsServedDescription()
        {
            using (var server = Serve("/xmpdesc.xml", Description))
            {
                var desc = UpnpDeviceParser.Parse(new Uri(server.BaseUri + "xmpdesc.xml"));
                Assert.NotNull(desc);
                Assert.Equal("XMP-120", desc.Device.ModelName);
                Assert.Equal("SN42", desc.Device.SerialNumber);
                // The nickname expected is the parenthesised tail of friendlyName.
                Assert.Equal("Lobby", desc.IANickname);
                Assert.Equal("127.0.0.1", desc.Host);
                // URLBase names no port, so the expected port is the loopback server's own.
                Assert.Equal(server.Port, desc.Port);
            }
        }

        [Fact]
        public void Parse_ReturnsNullForMissingDescriptionOrBadXml()
        {
            using (var server = Serve("/xmpdesc.xml", "<root><device>"))
            {
                // The path differs by one letter, so the host answers 404, with the body still
                // attached.
                Assert.Null(UpnpDeviceParser.Parse(new Uri(server.BaseUri + "nmpdesc.xml")));
                Assert.Null(UpnpDeviceParser.Parse(new Uri(server.BaseUri + "xmpdesc.xml")));
            }
            using (var empty = Serve("/xmpdesc.xml", ""))
            {
                Assert.Null(UpnpDeviceParser.Parse(new Uri(empty.BaseUri + "xmpdesc.xml")));
            }
            using (var wordVersion = Serve("/xmpdesc.xml", Description.Replace("<major>1</major>", "<major>one</major>")))
            {
                // Only the major version text changes, and a word where a number belongs is
                // expected to fail the whole parse.
                Assert.Null(UpnpDeviceParser.Parse(new Uri(wordVersion.BaseUri + "xmpdesc.xml")));
            }
        }
    }
}
