/*
 * Player setting identifiers, each with an explicit number. Values run 0–27 in groups: general
 * settings 1–8, Ethernet 9–14, Wi-Fi 15–24, reboot schedule 25–26, then 27.
 */
namespace ZennoLix.Sign.Player
{
    public enum PropertyType
    {
        /// <summary>
        /// Zero is the default, so an unset PropertyType reads as Unknnown.
        /// </summary>
        Unknnown = 0,
        PlayerName = 1,
        BootFromServer = 2,
        ContentServerUrl = 3,
        TimezoneDescription = 4,
        DisplayFormat = 5,
        DisplayRotation = 6,
        SoundLevel = 7,
        Password = 8,

        Ethernet_Enable = 9,
        Ethernet_DHCP_Enabled = 10,
        Ethernet_IP = 11,
        Ethernet_Netmask = 12,
        Ethernet_Gateway = 13,
        Ethernet_DnsServers = 14,

        Wifi_Enabled = 15,
        Wifi_Ssid = 16,
        Wifi_Authentication = 17,
        Wifi_password = 18,
        Wifi_encryption = 19,
        Wifi_DHCP_Enabled = 20,
        Wifi_IP = 21,
        Wifi_Netmask = 22,
        Wifi_Gateway = 23,
        Wifi_DnsServers = 24,

        Schedule_Reboot_Days = 25,
        Schedule_Reboot_Time = 26,
        ZennoLixCareService_Enable = 27
    }
}
