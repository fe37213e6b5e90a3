/*
 * Builds a GET request for one network's player list on the signage service and passes it to the
 * inherited SendRequestAsync. The nested response class maps the reply's "response" and "data"
 * JSON fields.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    class SAWebListPlayerAdapter : SAWebServiceAdapter<DBNull, SAWebListPlayerAdapter.SAWebListPlayerResponse>
    {
        internal static SAWSResponse GetAllPlayers(string networkID)
        {
            // A null or empty ID throws before any URI is built.
            if (string.IsNullOrEmpty(networkID)) throw new ArgumentNullException("networkID");
            // For example, "abc" becomes "abc/players", which is then appended to SignageNetUri
            // after a slash.
            string reqUri = networkID + "/players";

            return SendRequestAsync(new SAWSRequest()
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Get,
                RequestUri = SAWebConstants.SignageNetUri + @"/" + reqUri,
            }, null, null);
        }

        internal class SAWebListPlayerResponse
        {
            /// <summary>
            /// Private setters leave these properties settable only from inside the class.
            /// </summary>
            [JsonProperty("response")]
            internal string Result { get; private set; }
            [JsonProperty("data")]
            internal SAWebPlayerContent[] Data { get; private set; }

            /// <summary>
            /// Constructor for deserializing response.
            /// </summary>

            internal SAWebListPlayerResponse()
            {
                Result = null;
                Data = null;
            }
        }
    }
}
