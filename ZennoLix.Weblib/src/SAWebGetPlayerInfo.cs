/*
 * Fetches one player's record from the signage server with a GET on the network's players path and
 * maps the JSON reply onto SAWebGetPlayerResponse. SAWebPlayerContent is the shared player record,
 * also used as the data of the add-player reply. Its private setters are filled through the
 * JsonProperty attributes during deserialization.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    public class SAWebPlayerContent
    {
        /// <summary>
        /// The uuid is read as a Guid, so the reply's uuid must parse as one. It stays Guid.Empty
        /// when absent.
        /// </summary>
        [JsonProperty("uuid")]
        internal Guid PlayerID { get; private set; }

        [JsonProperty("lanid")]
        internal string PlayerMac { get; private set; }

        [JsonProperty("name")]
        internal string PlayerName { get; private set; }

        [JsonProperty("channel_index")]
        internal string ChannelURL { get; private set; }

        /// <summary>
        /// The heartbeat is kept as the raw string from the reply, with no parsing.
        /// </summary>
        [JsonProperty("heartbeat")]
        internal string HeartBeat { get; private set; }

        internal SAWebPlayerContent()
        {
            PlayerID = Guid.Empty;
            PlayerMac = null;
            PlayerName = null;
            ChannelURL = null;
            HeartBeat = null;
        }
    }

    internal class SAWebGetPlayerInfo
        : SAWebServiceAdapter<System.DBNull, SAWebGetPlayerInfo.SAWebGetPlayerResponse>
    {
        internal class SAWebGetPlayerResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set; }

            [JsonProperty("data")]
            internal SAWebPlayerContent Data { get; private set; }

            internal SAWebGetPlayerResponse()
            {
                Result = null;
                Data = null;
            }
        }

        internal static SAWSResponse GetPlayer(string networkID, string playerID)
        {
            if (string.IsNullOrEmpty(networkID))
            {
                throw new ArgumentNullException("networkID");
            }

            if (string.IsNullOrEmpty(playerID))
            {
                throw new ArgumentNullException("playerID");
            }

            // For network 'n1' and player 'p1' the URI becomes SignageNetUri + '/n1/players/p1'.
            // The request has no query string and no body.
            var requestUrl = networkID + "/players/" + playerID;

            return SendRequestAsync(new SAWebServiceAdapter<System.DBNull, SAWebGetPlayerResponse>.SAWSRequest()
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Get,
                RequestUri = SAWebConstants.SignageNetUri + "/" + requestUrl,
            }
            , null);
        }
    }
}
