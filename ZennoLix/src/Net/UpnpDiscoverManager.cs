/*
 * Finds UPnP root devices on the local network by sending SSDP M-SEARCH probes over UDP and
 * collecting the LOCATION URLs from the replies. Replies arrive on socket handlers and are
 * filtered down to a few known description paths, then queued. A background task started in the
 * constructor takes URLs from that queue one at a time, skips any URL parsed within the last 10
 * seconds, parses the rest and raises UpnpDiscoverDeviceFound. Probes can be sent once through
 * Detect or StartAutoDetect, or repeated by a timer. Stop closes the sockets and completes the
 * queue, which ends the consumer task.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;

namespace ZennoLix.Net
{
	public class UpnpDiscoverManager
	{
		private static readonly int UPNP_DISCOVER_PORT = 1900;
		private static readonly string UPNP_DISCOVER_REQUEST = "M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nST:upnp:rootdevice\r\nMAN:\"ssdp:discover\"\r\nMX:3\r\n\r\n";

		/// <summary>
		/// These are the socket handlers for the current probe round only. They are closed and
		/// replaced at the start of each round, and the lock guards against overlapping rounds.
		/// </summary>
		private List<UdpAsyncSocketHandler> m_UdpAsyncSocketPool = new List<UdpAsyncSocketHandler>();
		private BlockingCollection<Uri> m_descUriQueue = new BlockingCollection<Uri>();
		/// <summary>
		/// Maps each description URL to the time it was last parsed successfully, so the same
		/// device is reported at most once every 10 seconds.
		/// </summary>
		private ConcurrentDictionary<string, DateTime> m_UriRecord = new ConcurrentDictionary<string, DateTime>();
		private TimeSpan m_uriCheckMinDuration = new TimeSpan(0, 0, 10);
		private System.Timers.Timer _autoDiscoverTimer = null;
		private bool m_IsAbort = false;

		public delegate void UpnpDiscoverDeviceFoundEventHandler(object sender, SAUpnpDeviceDescription desc);

		public event UpnpDiscoverDeviceFoundEventHandler UpnpDiscoverDeviceFound;

		/// <summary>
		/// Where the M-SEARCH probes go. Null, the default, sends them to the limited broadcast
		/// address, the SSDP multicast group and each subnet broadcast, on port 1900. The app
		/// setting "mgrlib.SsdpTargets" ("host:port" entries separated by ';', e.g.
		/// "127.0.0.1:1900") sets it at start.
		/// </summary>
		public static IPEndPoint[] DiscoverTargets { get; set; } = _read_targets("mgrlib.SsdpTargets");

		/// <summary>
		/// When true, the default, replies whose location is on 127.0.0.1 or 169.254.x are dropped.
		/// </summary>
		public static bool DropLocalLocations { get; set; } = true;

		public bool IsAutoDetect
		{
			get;
			set;
		}

		public int AutoDiscoverPeriod
		{
			get;
			set;
		}

		public UpnpDiscoverManager()
		{
			IsAutoDetect = false;
			AutoDiscoverPeriod = 120000;

			// The consumer loop runs for the whole life of the object. Take blocks until a URL
			// arrives, and once the queue has been completed and drained it throws
			// InvalidOperationException, which ends the loop.
			Task.Factory.StartNew(() =>
			{
				while (!m_descUriQueue.IsCompleted)
				{
					if (m_IsAbort)
					{
						break;
					}

					Uri descUri = null;
					try
					{
						descUri = m_descUriQueue.Take();
					}
					catch (InvalidOperationException)
					{
						m_descUriQueue.Dispose();
						m_UriRecord.Clear();
						break;
					}

					if (descUri == null)
					{
						continue;
					}

					DateTime timestamp;
					// Only successful parses are recorded, so a URL that failed to parse is tried
					// again as soon as another reply repeats it.
					if (m_UriRecord.TryGetValue(descUri.OriginalString, out timestamp))
					{
						if (DateTime.Now - timestamp < m_uriCheckMinDuration)
						{
							continue;
						}
					}

					SAUpnpDeviceDescription desc = UpnpDeviceParser.Parse(descUri);
					if (desc != null)
					{
						m_UriRecord.AddOrUpdate(descUri.OriginalString, DateTime.Now, (string existKey, DateTime existValue) =>
						{
							existValue = DateTime.Now;
							return existValue;
						});

						if (UpnpDiscoverDeviceFound != null)
						{
							// The event is raised on the consumer task's thread, one device at a
							// time.
							UpnpDiscoverDeviceFound(this, desc);
						}
					}
				}
			});
		}

		private void _autoDiscoverTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			_detect();
		}

		public void Stop()
		{
			_reset_udp_handler();
			if (_autoDiscoverTimer != null)
			{
				_autoDiscoverTimer.Elapsed -= _autoDiscoverTimer_Elapsed;
				_autoDiscoverTimer.Stop();
				_autoDiscoverTimer.Dispose();
			}

			// After this call, replies that are still arriving hit an Add that throws, which
			// _udpAsyncSocket_received ignores. The consumer task then drains the queue and exits.
			m_descUriQueue.CompleteAdding();
			m_IsAbort = true;
		}

		private void _reset_udp_handler()
		{
			if (m_UdpAsyncSocketPool != null)
			{
				lock (m_UdpAsyncSocketPool)
				{
					m_UdpAsyncSocketPool.ForEach(delegate (UdpAsyncSocketHandler handler)
					{
						handler.Close();
					});
					m_UdpAsyncSocketPool.Clear();
				}
			}
		}

		public Task Detect()
		{
			// The periodic timer is paused during a manual scan and restarted only after the 10 s
			// wait, so the two scans do not overlap.
			if (_autoDiscoverTimer != null)
			{
				_autoDiscoverTimer.Stop();
			}

			return Task.Factory.StartNew(() =>
			{
				// Clearing the record makes every device that replies in this round be reported
				// again, even one reported seconds earlier.
				m_UriRecord.Clear();
				_detect();
				System.Threading.Thread.Sleep(10000);
			}).ContinueWith((Task prevTask) =>
			{
				if (_autoDiscoverTimer != null)
				{
					_autoDiscoverTimer.Start();
				}
			});
		}

		public void StartAutoDetect()
		{
			// The timer is created only on the first call with IsAutoDetect set, and it repeats
			// every AutoDiscoverPeriod milliseconds. Every call also sends one round right away.
			if (IsAutoDetect && _autoDiscoverTimer == null)
			{
				_autoDiscoverTimer = new System.Timers.Timer();
				_autoDiscoverTimer.Interval = AutoDiscoverPeriod;
				_autoDiscoverTimer.Elapsed += _autoDiscoverTimer_Elapsed;
				_autoDiscoverTimer.AutoReset = true;
				_autoDiscoverTimer.Start();
			}

			_detect();
		}

		private void _detect()
		{
			// 關閉沒用的決策插座回傳結果處理工作。
			_reset_udp_handler();

			// send upnp discover request.
			IPEndPoint[] upnp_discover_broadcast_list = DiscoverTargets ?? Array.ConvertAll(_get_subnet_broadcast_adddress(), address => new IPEndPoint(address, UPNP_DISCOVER_PORT));
			lock (m_UdpAsyncSocketPool)
			{
				foreach (IPEndPoint upnp_discover_broadcast in upnp_discover_broadcast_list)
				{
					// 基於 TRCS-943, 廣播改為每個網段的 broadcast ip + upnp 廣播 ip。
					UdpAsyncSocketHandler udpAsyncSocket = new UdpAsyncSocketHandler(Encoding.ASCII.GetBytes(UPNP_DISCOVER_REQUEST),
																						upnp_discover_broadcast);
					udpAsyncSocket.Received += _udpAsyncSocket_received;
					m_UdpAsyncSocketPool.Add(udpAsyncSocket);
					udpAsyncSocket.SendAsync();
				}
			}
		}

		private void _udpAsyncSocket_received(string response)
		{
			if (string.IsNullOrEmpty(response))
			{
				return;
			}

			// Only replies that mention upnp:rootdevice, in any letter case, are considered.
			if (response.IndexOf("UPNP:ROOTDEVICE", StringComparison.InvariantCultureIgnoreCase) < 0)
			{
				return;
			}

			// Get UPnP location.
			Match match = Regex.Match(response, @"LOCATION:(.*)\r\n");
			if (!match.Success)
			{
				return;
			}

			string descUrl = match.Groups[1].Value.Trim();
			Uri descUri = null;
			if (!Uri.TryCreate(descUrl, UriKind.Absolute, out descUri))
			{
				return;
			}

			// Link-local 169.254.x and loopback locations are skipped unless DropLocalLocations
			// has been turned off.
			if (DropLocalLocations && (descUri.Host.StartsWith ("169.254.", StringComparison.Ordinal)
				 || descUri.Host.Equals ("127.0.0.1", StringComparison.Ordinal))) {
				return;
			}

			// Accept UPnP location value with follows pattern.
			// 1. http://192.168.1.100:8080/upnphost/desc.xml
			// 2. http://192.168.1.100/xmpdesc.xml
			// 3. http://192.168.1.100/nmpdesc.xml
			if (descUri.AbsolutePath.EndsWith("/upnphost/desc.xml", StringComparison.InvariantCultureIgnoreCase) ||
				descUri.AbsolutePath.EndsWith("/xmpdesc.xml", StringComparison.InvariantCultureIgnoreCase) ||
				descUri.AbsolutePath.EndsWith("/nmpdesc.xml", StringComparison.InvariantCultureIgnoreCase))
			{
				try
				{
					// Duplicates are queued freely, because the consumer's time record filters
					// them.
					m_descUriQueue.Add(descUri);
				}
				catch (InvalidOperationException) { }
			}
		}

		/// <summary>
		/// Each entry is split at its last colon, and an entry without a colon gets port 1900. For
		/// example, "myhost" becomes the first address of myhost on port 1900. A non-numeric port
		/// or an unresolvable host throws, and because this runs as a static initializer, the throw
		/// happens during type initialization.
		/// </summary>
		private static IPEndPoint[] _read_targets(string key)
		{
			string value;
			try
			{
				value = System.Configuration.ConfigurationManager.AppSettings[key];
			}
			catch (System.Configuration.ConfigurationErrorsException)
			{
				return null;
			}
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			List<IPEndPoint> targets = new List<IPEndPoint>();
			foreach (string entry in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string target = entry.Trim();
				int colon = target.LastIndexOf(':');
				string host = colon < 0 ? target : target.Substring(0, colon);
				int port = colon < 0 ? UPNP_DISCOVER_PORT : int.Parse(target.Substring(colon + 1));
				targets.Add(new IPEndPoint(Dns.GetHostAddresses(host)[0], port));
			}
			return targets.ToArray();
		}

		private static IPAddress[] _get_subnet_broadcast_adddress()
		{
			List<IPAddress> result = new List<IPAddress>();
			// The limited broadcast address and the SSDP multicast group are always sent to, ahead
			// of the per-subnet addresses.
			result.Add(IPAddress.Broadcast);
			result.Add(IPAddress.Parse("239.255.255.250"));

			// Fix TRCSB2-619 (DS5 再次被限制必需在 subnet 內才能控制)
			foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces()) {
				foreach (UnicastIPAddressInformation unicastAddress in ni.GetIPProperties().UnicastAddresses) {
	        if (unicastAddress.Address != null && unicastAddress.IPv4Mask != null) {
	            // @see https://stackoverflow.com/questions/33508180/calculating-broadcast-address-for-ipv4-network-interface-in-c-sharp
	            uint dest = BitConverter.ToUInt32 (unicastAddress.Address.GetAddressBytes (), 0);
	            uint mask = BitConverter.ToUInt32 (unicastAddress.IPv4Mask.GetAddressBytes (), 0);
				IPAddress networkBroadcast = new IPAddress(dest | ~mask);
					// IPAddress compares by value, so interfaces on the same subnet add only one
					// broadcast address.
					if (!result.Contains(networkBroadcast)) {
						result.Add (networkBroadcast);
					}
	        }
				}
			}
			return result.ToArray();
		}
	}
}
