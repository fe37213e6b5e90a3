/*
 * Removes a player by posting a request with no form pairs to the signage server's per-player
 * delete path. The reply maps onto SAWebDeletePlayerResponse, which keeps only the response
 * string.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    internal class SAWebDeletePlayerAdapter
        : SAWebServiceAdapter<System.DBNull, SAWebDeletePlayerAdapter.SAWebDeletePlayerResponse>
    {
        internal class SAWebDeletePlayerResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set; }

            internal SAWebDeletePlayerResponse()
            {
                Result = null;
            }
        }

        internal static SAWSResponse DeletePlayer(string playerID)
        {
            if (string.IsNullOrEmpty(playerID))
            {
                throw new ArgumentNullException("playerID");
            }

            // The path uses 'ALL' in place of a network id, so the method needs only the player
            // id. For player 'p1' the full URI is SignageNetUri + '/ALL/players/p1/DELETE'.
            var requestUrl = "ALL/players/" + playerID + "/DELETE";

            // A POST whose form parameters are null, so nothing but the URI identifies the player.
            return SendRequestAsync(new SAWebServiceAdapter<System.DBNull, SAWebDeletePlayerResponse>.SAWSRequest()
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageNetUri + "/" + requestUrl,
            }
            , null);
        }
    }
}
