/*
 * Decides whether each player setting item is shown for the selected players, using
 * per-hardware-family support tables held by the filter. The three IsShow methods follow one
 * pattern. Each starts at true and returns true when there is no filter. Otherwise it ANDs in the
 * item's flag for every selected player whose family has an entry. Players whose family is not
 * listed leave the result unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using ZennoLix.Sign.Manager.Setting;
using ZennoLix.Sign.UI.Utility;

namespace SignExpress.UI.Page
{
    /// <summary>
    /// 依播放器硬體系列的支援設定，決定畫面上各設定項目的顯示規則。
    /// </summary>
    class PlayerConfigAuthorityAdapter
    {
        /// <summary>
        /// May be null, which every member treats as no restrictions.
        /// </summary>
        private readonly PlayerSupportConfigFilter _hardwareFamilyFilter;

        public PlayerConfigAuthorityAdapter(PlayerSupportConfigFilter filter)
        {
            _hardwareFamilyFilter = filter;
        }

        /// <summary>
        /// 取得不支援的硬體系列名稱陣列。若沒有任何限制條件則回傳 null (表示全部支援)。
        /// </summary>
        public string[] NonSupportHardwareFamily
        {
            get
            {
                // A missing filter and an empty filter both give null rather than an empty array.
                if(_hardwareFamilyFilter != null && _hardwareFamilyFilter.SupportConfigs.Count > 0)
                {
                    // Takes the FamilyName stored in each entry's value, not the dictionary key.
                    return _hardwareFamilyFilter.SupportConfigs.Select(i => i.Value.FamilyName).ToArray();
                }
                return null;
            }
        }

        public bool IsShowBasicConfig(string config_key, IEnumerable<Device> selectedPlayers)
        {
            bool isShow = true;
            // Without a filter the selection is not enumerated at all.
            if(_hardwareFamilyFilter == null)
            {
                return isShow;
            }
            foreach (var s in selectedPlayers)
            {
                // The lookup key is the string form of HardwareFamily, so the filter's keys must
                // match that text exactly.
                string family = s.HardwareFamily.ToString();
                PlayerSupportConfig cfg;
                if(_hardwareFamilyFilter.SupportConfigs.TryGetValue(family, out cfg))
                {
                    // One disabling family hides the item for the whole selection: players flagged
                    // true and false give false. An empty selection stays true.
                    isShow &= cfg.BasicConfig.Configs[config_key];
                }
            }
            return isShow;
        }

        public bool IsShowNetworkConfig(string config_key, IEnumerable<Device> selectedPlayers)
        {
            bool isShow = true;
            if(_hardwareFamilyFilter == null)
            {
                return isShow;
            }
            foreach (var s in selectedPlayers)
            {
                string family = s.HardwareFamily.ToString();
                PlayerSupportConfig cfg;
                if (_hardwareFamilyFilter.SupportConfigs.TryGetValue(family, out cfg))
                {
                    // Same AND rule as the basic settings, read from the network table.
                    isShow &= cfg.NetworkConfig.Configs[config_key];
                }
            }
            return isShow;
        }

        /// <summary>
        /// The TLEX check runs before the null-filter check, so a TLEX player hides log download
        /// even when there is no filter.
        /// </summary>
        public bool IsShowDebugConfig(string config_key, IEnumerable<Device> selectedPlayers)
        {
            //If any player is TLEX, not show "Log Download" item
            if ( config_key == PlayerConfigViewModel.Debug_Config_Key_LogDownload)
            {
                //TLEX (TV) not support log download
                var IsExist = selectedPlayers.Any(device => device.Category == ZennoLix.Sign.Manager.PlayerCategory.TLEX);
                if (IsExist)
                {
                    return false;
                }
            }

            bool isShow = true;
            if (_hardwareFamilyFilter == null)
            {
                return isShow;
            }

            foreach (var s in selectedPlayers)
            {
                string family = s.HardwareFamily.ToString();
                PlayerSupportConfig cfg;
                if (_hardwareFamilyFilter.SupportConfigs.TryGetValue(family, out cfg))
                {
                    // The result is true only if every matched family enables this debug key.
                    isShow &= cfg.DebugConfig.Configs[config_key];
                }
            }
            return isShow;
        }
    }
}
