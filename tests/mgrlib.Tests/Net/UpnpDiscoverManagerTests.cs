/*
 * Checks that UpnpDiscoverManager finds a player by sending an SSDP M-SEARCH and fetching the
 * description at the LOCATION the reply names. A UdpClient on a loopback port plays the player and
 * answers one search from a background thread. UpnpDeviceParserTests.Serve hosts the description
 * XML. The static DiscoverTargets and DropLocalLocations are pointed at this setup before the
 * manager starts, and reset in finally so other tests see the defaults.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using ZennoLix.Net;

namespace mgrlib.Tests.Net
{
    public class UpnpDiscoverManagerTests
    {
        private const string Description =
            "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device>" +
            "<deviceType>urn:schemas-upnp-org:device:MediaRenderer:1</deviceType><friendlyName>XDS-1070 (Hall)</friendlyName>" +
            "<modelName>XDS-1070</modelName><UDN>uuid:6f1c2d3e-0000-0000-0000-000000000002</UDN></device></root>";

        [Fact]
        public void Detect_ReportsPlayerAnsweringTheSearchOnLoopback()
        {
            using (var player = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var http = UpnpDeviceParserTests.Serve("/xmpdesc.xml", Description))
            {
                // The player answers one M-SEARCH with its description location.
                new Thread(() =>
                {
                    try
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        // Receive blocks until the manager's search arrives and fills from with
                        // the sender, so the reply goes back to the manager's socket.
                        string request = Encoding.ASCII.GetString(player.Receive(ref from));
                        // Any other datagram ends the thread without a reply, and the wait below
                        // then times out.
                        if (!request.StartsWith("M-SEARCH * HTTP/1.1", StringComparison.Ordinal)) return;
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nST: upnp:rootdevice\r\nLOCATION: " + http.BaseUri + "xmpdesc.xml\r\n\r\n");
                        player.Send(reply, reply.Length, from);
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();

                // The search goes to the player's loopback port instead of the default targets.
                UpnpDiscoverManager.DiscoverTargets = new[] { (IPEndPoint)player.Client.LocalEndPoint };
                // Turned off so that the reply's loopback LOCATION is kept.
                UpnpDiscoverManager.DropLocalLocations = false;
                var manager = new UpnpDiscoverManager();
                try
                {
                    var found = new ManualResetEventSlim();
                    SAUpnpDeviceDescription desc = null;
                    manager.UpnpDiscoverDeviceFound += (sender, d) => { desc = d; found.Set(); };
                    manager.StartAutoDetect();

                    // The event fires only after the description has been fetched and parsed. Ten
                    // seconds bounds the whole round trip.
                    Assert.True(found.Wait(TimeSpan.FromSeconds(10)));
                    Assert.Equal("XDS-1070", desc.Device.ModelName);
                    Assert.Equal("urn:schemas-upnp-org:device:MediaRenderer:1", desc.Device.DeviceType);
                    // Port comes from the LOCATION URL, so it equals the description host's port.
                    Assert.Equal(http.Port, desc.Port);
                }
                finally
                {
                    manager.Stop();
                    UpnpDiscoverManager.DiscoverTargets = null;
                    UpnpDiscoverManager.DropLocalLocations = true;
                }
            }
        }
    }
}
