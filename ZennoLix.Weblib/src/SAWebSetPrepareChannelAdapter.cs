/*
 * Queues a new content path for a player without switching its current show. It posts
 * prepare_index and an optional keep_path flag to the player's path under SignageExtendNetUri, a
 * different base from the one the add-player calls use. The reply maps onto
 * SAWebSetPrepareChannelResponse, whose data holds the player uuid, the prepare index and the
 * keep_path value.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    internal class SAWebSetPrepareChannelResponseData
    {
        [JsonProperty("uuid")]
        public string PlayerID { get; private set; }

        [JsonProperty("prepare_index")]
        public string PrepareIndex { get; private set; }

        /// <summary>
        /// Read as a bool, so it defaults to false when the reply omits it.
        /// </summary>
        [JsonProperty("keep_path")]
        public bool KeepPath { get; private set; }

        internal SAWebSetPrepareChannelResponseData()
        {
            PlayerID = string.Empty;
            PrepareIndex = string.Empty;
            KeepPath = false;
        }
    }

    internal class SAWebSetPrepareChannelAdapter
        : SAWebServiceAdapter<System.DBNull, SAWebSetPrepareChannelAdapter.SAWebSetPrepareChannelResponse>
    {
        internal class SAWebSetPrepareChannelResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set; }

            [JsonProperty("data")]
            internal SAWebSetPrepareChannelResponseData Data { get; private set; }

            internal SAWebSetPrepareChannelResponse()
            {
                Result = null;
                Data = null;
            }
        }

		// 準備新集裝，設置延遲切換的裝箱單。現有演出不受影響。
		// 搭配 SAWebAddPlayerAdapter.AddPlayerByID() 作用。
		// 如果咱們還想切回原來的裝箱單。用 SAWebAddPlayerAdapter.AddPlayerByXXX() 來切回原來的已經下過 google 的裝箱單。
		
        // newSubPathToContent: 裝箱單集相對於 web drive 集裝格套檔的子目錄。
		// toKeepOldFolder: 呼叫端決定此次換質之後，要不要**暫時**產生一個裝箱單，不過這裝箱單網站不會記錄，重開機就找不到了。
		//		非不說明：如果這次新換的集裝格套裡的裝箱單結構，跟換集裝檔之前的結構，是一樣的，那麼目前裝箱單的多進度條也會存在。
        internal static SAWSResponse SetPrepareChannel(string networkID, string driveID, string playerID, string newSubPathToContent, bool toKeepOldFolder = true)
        {
            if (string.IsNullOrEmpty(networkID))
            {
                throw new ArgumentNullException("networkID");
            }

            if (string.IsNullOrEmpty(playerID))
            {
                throw new ArgumentNullException("playerID");
            }

            if (string.IsNullOrEmpty(newSubPathToContent))
            {
                throw new ArgumentNullException("newSubPathToContent");
            }

            var parameters = new List<KeyValuePair<string, string>>();
            
			// driveID goes into the path unchecked. Drive 'd1' and sub-path 'show/b.smil' give
			// SignageDriveUri + '/d1/root/show/b.smil'.
			parameters.Add(new KeyValuePair<string, string>("prepare_index", SAWebConstants.SignageDriveUri + "/" + driveID + "/root/" + newSubPathToContent));
            
			// When toKeepOldFolder is true, keep_path is added with a null value, so only the
			// key's presence carries the flag. When it is false, the key is left out entirely.
			if (toKeepOldFolder)
            {
                parameters.Add(new KeyValuePair<string, string>("keep_path", null));
            }

            // Built field by field with no query string, so the player and network travel in the
            // path and the form pairs carry everything else.
            var requestParam = new SAWSRequest();
            requestParam.Host = SAWebConstants.SignageAddress;
            requestParam.Port = SAWebConstants.SignagePort;
            requestParam.Method = HttpMethod.Post;
            requestParam.RequestUri = SAWebConstants.SignageExtendNetUri + "/" + networkID + "/players/" + playerID;

            return SendRequestAsync(requestParam, parameters);
        }
    }
}
