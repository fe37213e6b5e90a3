/*
 * Builds the requests that attach a player to a signage network or update one. Each method rejects
 * missing arguments, collects form pairs and posts them to the network's players path through the
 * inherited SendRequestAsync. The methods differ in how the query string picks the player
 * (player_uuid, player_id or pairing_code) and in which of the name and channel_index pairs they
 * send. Every reply deserializes into SAWebAddPlayerResponse, whose data is the same
 * SAWebPlayerContent record that SAWebGetPlayerInfo returns.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    internal class SAWebAddPlayerAdapter
        : SAWebServiceAdapter<System.DBNull, SAWebAddPlayerAdapter.SAWebAddPlayerResponse>
    {
        /// <summary>
        /// Reply shape for every call in this adapter: the response string plus the player record.
        /// Both stay null when absent.
        /// </summary>
        internal class SAWebAddPlayerResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set; }
            
            [JsonProperty("data")]
            internal SAWebPlayerContent Data { get; private set; }

            internal SAWebAddPlayerResponse()
            {
                Result = null;
                Data = null;
            }
        }

        // 將 player 改名 (web 端)
        internal static SAWSResponse Rename(string networkID, string playerID, string playerName)
        {
            // Empty strings are rejected the same as null, each with an ArgumentNullException that
            // names the argument.
            if (string.IsNullOrEmpty(networkID))
            {
                throw new ArgumentNullException("networkID");
            }

            if (string.IsNullOrEmpty(playerID))
            {
                throw new ArgumentNullException("playerID");
            }

            if (string.IsNullOrEmpty(playerName))
            {
                throw new ArgumentNullException("playerName");
            }

            var parameters = new List<KeyValuePair<string, string>>();
            // Only the name pair is sent, with no channel_index. The call goes to the same players
            // endpoint that the add methods use.
            parameters.Add(new KeyValuePair<string, string>("name", playerName));

            // Picks the player by player_uuid in the query, while the form body carries the new
            // name.
            return SendRequestAsync(new SAWebServiceAdapter<System.DBNull, SAWebAddPlayerResponse>.SAWSRequest()
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageNetUri + "/" + networkID + "/players",
                QueryString = "player_uuid=" + playerID
            },
            parameters);
        }

		// 就是修改 player 的下集裝請求的裝箱單，並且重開機。重開機之後會連線到 web 重新安裝集裝。
		// 搭配 SAWebSetPrepareChannelAdapter.SetPrepareChannel() 作用。
		// 設定延遲集裝切換的裝箱單。現有演出不受影響。
		// 已經下過 google 的裝箱單，可以切來切去。對網站來說只是多提出一次重新安裝集裝請求而已。最後一次有效。
		
		// playerName: 裝箱單名稱。本來只有修改下集裝請求的裝箱單需要此參數，但是以前版本沒有這參數，為了相容所以有保留這功能。
        // subPathToContent 裝箱單相對於 web 端的 drive 下的集裝格套檔的子目錄
        internal static SAWSResponse AddPlayerByID(string networkID, string driveID, string playerID, string subPathToContent, string playerName = null)
        {
            if (string.IsNullOrEmpty(networkID))
            {
                throw new ArgumentNullException("networkID");
            }

            if (string.IsNullOrEmpty(driveID))
            {
                throw new ArgumentNullException("driveID");
            }

            if (string.IsNullOrEmpty(playerID))
            {
                throw new ArgumentNullException("playerID");
            }

            // An empty path throws ArgumentException here, while the other checks in this method
            // throw ArgumentNullException.
            if (string.IsNullOrEmpty(subPathToContent))
            {
                throw new ArgumentException("subPathToContent");
            }

            var parameters = new List<KeyValuePair<string, string>>();
            // The content path joins the drive base, drive id, 'root' and the sub-path. For drive
            // 'd1' and sub-path 'show/a.smil' it gives SignageDriveUri + '/d1/root/show/a.smil'.
            parameters.Add(new KeyValuePair<string, string>("channel_index", SAWebConstants.SignageDriveUri + "/" + driveID + "/root/" + subPathToContent));

            // The name pair is added only for a non-empty playerName, so a call without one sends
            // channel_index alone.
            if (!string.IsNullOrEmpty(playerName))
            {
                parameters.Add(new KeyValuePair<string, string>("name", playerName)); 
            }


            return SendRequestAsync(new SAWebServiceAdapter<System.DBNull, SAWebAddPlayerResponse>.SAWSRequest()
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageNetUri + "/" + networkID + "/players",
                QueryString = "player_uuid=" + playerID
            },
            parameters);
        }

        // 整個裝箱單是新的（連 playerName 都改了）
        internal static SAWSResponse AddPlayerByMac(string networkID, string driveID, string playerMac, string subPathToContent, string playerName)
        {
            if (string.IsNullOrEmpty(networkID))
            {
                throw new ArgumentNullException("networkID");
            }

            if (string.IsNullOrEmpty(driveID))
            {
                throw new ArgumentNullException("driveID");
            }

            if (string.IsNullOrEmpty(playerMac))
            {
                throw new ArgumentNullException("playerMac");
            }

            if (string.IsNullOrEmpty(subPathToContent))
            {
                throw new ArgumentException("subPathToContent");
            }

            var parameters = new List<KeyValuePair<string, string>>();
            // Unlike AddPlayerByID, the name pair is always added here, even when playerName is
            // null or empty, because playerName is not checked.
            parameters.Add(new KeyValuePair<string, string>("name", playerName));
            parameters.Add(new KeyValuePair<string, string>("channel_index", SAWebConstants.SignageDriveUri + "/" + driveID + "/root/" + subPathToContent));

            // This variant identifies the player by player_id in the query, using the playerMac
            // string as given.
            return SendRequestAsync(new SAWebServiceAdapter<System.DBNull, SAWebAddPlayerResponse>.SAWSRequest()
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageNetUri + "/" + networkID + "/players",
                QueryString = "player_id=" + playerMac
            },
            parameters);
        }

        // Add player by pairing code
        internal static SAWSResponse AddPlayerByPairingCode(string networkID, string driveID, string pairingCode, string playerName)
        {
            if (string.IsNullOrEmpty(networkID))
            {
                throw new ArgumentNullException("networkID");
            }

            if (string.IsNullOrEmpty(driveID))
            {
                throw new ArgumentNullException("driveID");
            }

            if (string.IsNullOrEmpty(pairingCode))
            {
                throw new ArgumentNullException("pairingCode");
            }

            var parameters = new List<KeyValuePair<string, string>>();
            // The name is sent unchecked, as in AddPlayerByMac.
            parameters.Add(new KeyValuePair<string, string>("name", playerName));
            // channel_index is sent as an empty string, so a player added by pairing code gets no
            // content path from this request.
            parameters.Add(new KeyValuePair<string, string>("channel_index", ""));

            // The pairing code is URI-escaped before it goes into the query. For example, 'AB 12'
            // gives 'pairing_code=AB%2012'.
            return SendRequestAsync(new SAWebServiceAdapter<System.DBNull, SAWebAddPlayerResponse>.SAWSRequest()
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageNetUri + "/" + networkID + "/players",
                QueryString = "pairing_code=" + Uri.EscapeDataString(pairingCode ?? string.Empty)
            },
            parameters);
        }
    }
}
