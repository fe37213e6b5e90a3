/*
 * Registers a new signage network by posting its name to the signage server's network endpoint,
 * with the password carried in the query string. The server's JSON reply is mapped onto
 * SAWebAddNetResponse, whose data part holds the new network's identifier, name and callback
 * value.
 */
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    internal class SAWebAddNetAdapter
        : SAWebServiceAdapter<System.DBNull, SAWebAddNetAdapter.SAWebAddNetResponse>
    {
        /// <summary>
        /// Data part of the add-network reply; each field stays null when the reply leaves it out.
        /// </summary>
        internal class SAWebAddNetResponseData
        {
            [JsonProperty("uuid")]
            internal string NetworkID { get; private set; }

            [JsonProperty("name")]
            internal string Name { get; private set; }

            [JsonProperty("callback_index")]
            internal string CallbackURL { get; private set; }

            internal SAWebAddNetResponseData()
            {
                NetworkID = null;
                Name = null;
                CallbackURL = null;
            }
        }

        internal class SAWebAddNetResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set; }

            [JsonProperty("data")]
            internal SAWebAddNetResponseData Data { get; private set; }

            internal SAWebAddNetResponse()
            {
                Result = null;
                Data = null;
            }
        }

        /// <summary>
        /// The body carries one form pair, the network name. A null password becomes an empty
        /// string before escaping, so the query always starts with 'pass='. For example, the
        /// password 'a b' gives 'pass=a%20b'.
        /// </summary>
        internal static SAWSResponse AddNetwork(string networkName, string password)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            parameters.Add(new KeyValuePair<string, string>("name", networkName));

            return SendRequestAsync(new SAWebServiceAdapter<System.DBNull, SAWebAddNetResponse>.SAWSRequest()
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageNetUri,
                QueryString = "pass=" + System.Uri.EscapeDataString(password ?? string.Empty),
            },
            parameters);
        }
    }
}
