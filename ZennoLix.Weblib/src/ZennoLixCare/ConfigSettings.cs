/*
 * Numbered keys for player configuration: basic settings such as name, time zone, screen,
 * scheduled reboot and boot content, Ethernet and Wi-Fi network settings, plus API versions and
 * token types.
 */
using System;

namespace ZennoLix.Weblib.ZennoLixCare
{
    public enum ConfigBasicSetting
    {
        PlayerName = 0,
        TimeZone = 1,
        Screen_Resolution = 2,
        Screen_Orientation = 3,
        ScheduleReboot_Enable = 4,
        ScheduleReboot_Time = 5,
        Content_bootFromServer = 6,
        Content_ServerUrl = 7,
    }

    /// <summary>
    /// Ethernet keys take 0 to 6 and Wi-Fi keys 7 to 16; a repeated value would still compile and
    /// make two names equal.
    /// </summary>
    public enum ConfigNetworkSetting
    {
        Ethernet_DHCP_Enable = 0,
        Ethernet_DNS1 = 1,
        Ethernet_DNS2 = 2,
        Ethernet_Enable = 3,
        Ethernet_Gateway = 4,
        Ethernet_IP = 5,
        Ethernet_Netmask = 6,
        Wifi_DHCP_Enable = 7,
        Wifi_DNS1 = 8,
        Wifi_DNS2 = 9,
        Wifi_Enable = 10,
        Wifi_Gateway = 11,
        Wifi_IP = 12,
        Wifi_Netmask = 13,
        Wifi_SSID = 14,
        Wifi_Authentication = 15,
        Wifi_Password = 16,
    }

    public enum ZennoLixCareAPIVersion
    {
        V0 = 0,
        V1 = 1,
        v23July2019 = 2,
    }

    internal enum ZennoLixCareTokenType
    {
        Super = 0,
        Application = 1,
        Account = 2,
        User = 3,
    }
}
