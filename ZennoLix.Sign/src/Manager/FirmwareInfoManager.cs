/*
 * Downloads a firmware catalogue from the update server, indexes it by model name, and answers
 * lookups from that in-memory index. Start triggers the fetch, which only runs while the index is
 * empty, so calling Close and then Start again forces a fresh download. The server file wraps its
 * JSON in a logResults(...) call, and that wrapper is stripped before Newtonsoft.Json deserializes
 * the rest into FirmwareList. Any failure during the fetch or parsing leaves the index empty, so
 * lookups then return false or null.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace ZennoLix.Sign.Manager
{
    class FirmwareList
    {
        public FirmwareInfo[] fwList { get; set; }
    }

    class FirmwareInfo
    {
        public string modelName { get; set; }
        public string modelDescription { get; set; }
        public string PCBRevision { get; set; }
        public string FWVersion { get; set; }
        public string releaseDate { get; set; }
        public string notice { get; set; }
        public string link { get; set; }
        public string[] tag { get; set; }
    }

    class FirmwareInfoManager
    {
        private static FirmwareInfoManager c_Instance;
        public static FirmwareInfoManager GetInstance()
        {
            if(c_Instance == null)
            {
                c_Instance = new FirmwareInfoManager();
            }

            return c_Instance;
        }
        
        /// <summary>
        /// The firmware list lives at the root of the update server's host.
        /// </summary>
        private static string URL_Firmware_List
        {
            get { return new Uri(new Uri(Settings.GetInstance().UpdateServerURL), "/fw-upd/FWList.js").AbsoluteUri; }
        }

        /// <summary>
        /// Keyed by modelName; a later catalogue entry with the same model name overwrites an
        /// earlier one.
        /// </summary>
        private Dictionary<string, FirmwareInfo> _dicFirmwareInfo = new Dictionary<string, FirmwareInfo>();
        private FirmwareInfoManager()
        {

        }


        public void Start()
        {
            UpdateFirmwareInfo();
        }

        public void Close()
        {
            _dicFirmwareInfo.Clear();
        }

        public bool IsSupportZennoLixCareService(string model)
        {
            FirmwareInfo fi;

            if(_dicFirmwareInfo.TryGetValue(model, out fi))
            {
                // A null tag array makes Contains throw, and the catch turns that into false.
                try
                {
                    return fi.tag.Contains("iCare");
                }
                catch
                {
                    return false;
                }
            }            
            else
            {
                return false;
            }
        }

        public FirmwareInfo GetLatestFirmwareInfo(string model)
        {
            if(String.IsNullOrEmpty(model))
            {
                throw new ArgumentException("model cannot be null or empty");
            }            

            FirmwareInfo fi;
            // An unknown model gives null rather than an exception, including when the download
            // failed and the index is empty.
            if(_dicFirmwareInfo.TryGetValue(model, out fi))
            {
                return fi;
            }

            return null;
        }

        private void UpdateFirmwareInfo()
        {
            // Skips the download once entries exist, so repeated Start calls reuse the cached
            // list.
            if(_dicFirmwareInfo.Count == 0)
            {
                var wc = new WebClient();

                try
                {
                    string fileTemp = Path.GetTempFileName();
                    wc.DownloadFile(URL_Firmware_List, fileTemp);

                    
                    var content = File.ReadAllText(fileTemp);

                    int iStart = content.IndexOf("logResults(");
                    int iEnd = content.LastIndexOf(");");

                    if(iStart >= 0 && iEnd >= 0)
                    {
                        // The offset 11 is the length of "logResults(", and iEnd is the start of
                        // the last ");". For "logResults({...});" at index 0, this takes the text
                        // from index 11 up to just before ");".
                        var json = content.Substring(iStart+11, iEnd - iStart - 11);
                        var fwlist = JsonConvert.DeserializeObject<FirmwareList>(json);

                        foreach (var fi in fwlist.fwList)
                        {
                            _dicFirmwareInfo[fi.modelName] = fi;
                        }
                    }
                }
                catch
                {
                    // Removes any entries added before the failure, such as a null fwList or a
                    // null modelName partway through, so a failed parse leaves nothing behind.
                    _dicFirmwareInfo.Clear();
                }
            }
        }
    }
}
