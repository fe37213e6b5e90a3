using System;
using System.Net.Http;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Reads the SMIL script a paired player currently plays. The reply is the script itself, so
    /// only ResponseRawData is filled.
    /// </summary>
    internal class SAWebGetSmilAdapter : SAWebServiceAdapter<DBNull, string>
    {
        internal static SAWSResponse GetSmil(string playerID)
        {
            if (string.IsNullOrEmpty(playerID))
            {
                throw new ArgumentNullException("playerID");
            }

            // Like the delete call, the player is looked up across all networks.
            return SendRequestAsync(new SAWSRequest()
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Get,
                RequestUri = SAWebConstants.SignageNetUri + "/ALL/players/" + playerID + "/smil",
                WaitTimeout = new TimeSpan(0, 0, 30),
            });
        }
    }
}
