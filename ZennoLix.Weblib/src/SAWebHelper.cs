using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace ZennoLix.Weblib
{
    public static class SAWebHelper
    {
        /// <summary>
        /// True when any network interface other than loopback or tunnel is up.
        /// </summary>
        public static bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Builds "k1=v1&amp;k2=v2" with keys and values escaped; a null value is sent as an empty
        /// one, so the key is still present.
        /// </summary>
        public static string GetQueryString(IEnumerable<KeyValuePair<string, string>> queryList)
        {
            if (queryList == null) { return string.Empty; }
            return string.Join("&", queryList.Select(kvp =>
                Uri.EscapeDataString(kvp.Key ?? string.Empty) + "=" + Uri.EscapeDataString(kvp.Value ?? string.Empty)));
        }

        /// <summary>
        /// A player's ID carries its network MAC address in the last 12 hex digits, e.g. ID
        /// ...-001a2b3c4d5e gives "00:1A:2B:3C:4D:5E".
        /// </summary>
        public static string GetMac(Guid playerID)
        {
            var node = playerID.ToString("N").Substring(20).ToUpperInvariant();
            return string.Join(":", Enumerable.Range(0, 6).Select(i => node.Substring(i * 2, 2)));
        }
    }
}
