/*
 * Exposes a VirtualDeviceStatus as flat string properties for display. Getters that reach into
 * CurrentSettings catch any exception and return an empty string, so a status with missing
 * sections shows blanks. The screenshot location is fetched from VirtualDeviceManager on first use
 * and cached until a new Status is assigned.
 */
using System;
using System.Linq;

using ZennoLix.Weblib;

namespace ZennoLix.Sign.Player
{
    public class VirtualDeviceStatusWrapper
    {
        internal VirtualDeviceStatusWrapper(VirtualDeviceStatus status)
        {
            Status = status;
        }

        public VirtualDeviceStatus Status
        {
            private get { return _status; }
            // Replacing the status clears the cached screenshot, so the next ScreenshotFilepath
            // read forces a new capture.
            set
            {
                _status = value;
                _screenshot = string.Empty;
            }
        }

        public string VirtualDeviceID
        {
            get { return Status.VirtualDeviceInfo.ID; }
        }

        public string PlayerName
        {
            get { return GetProperty(PropertyType.PlayerName); }
        }

        /// <summary>
        /// Model, ModelDescription, PCB, PCBRevision and FirmwareVersion read device settings
        /// directly and fall back to an empty string on any exception.
        /// </summary>
        public string Model
        {
            get
            {
                try { return Status.CurrentSettings.DeviceSettings.ModelName; }
                catch { }
                return string.Empty;
            }
        }

        public string ModelDescription
        {
            get
            {
                try { return Status.CurrentSettings.DeviceSettings.ModelDescription; }
                catch { }
                return string.Empty;
            }
        }

        public string PCB
        {
            get
            {
                try { return Status.CurrentSettings.DeviceSettings.PCB; }
                catch { }
                return string.Empty;
            }
        }

        public string PCBRevision
        {
            get
            {
                try { return Status.CurrentSettings.DeviceSettings.PCBRevision; }
                catch { }
                return string.Empty;
            }
        }

        public string FirmwareVersion
        {
            get
            {
                try { return Status.CurrentSettings.DeviceSettings.FirmwareVersion; }
                catch { }
                return string.Empty;
            }
        }

        public VirtualDeviceOnlineStatus OnlineStatus
        {
            get { return Status.OnlineStatus; }
        }

        public bool IsSupportScreenshot
        {
            // True when a screenshot is already cached or the manager has one without forcing an
            // update.
            get { return !string.IsNullOrEmpty(_screenshot) ||
                         VirtualDeviceManager.GetInstance().GetDeviceScreenshot(Status.VirtualDeviceInfo.ID, forceUpdate: false) != null; }
        }

        public string ScreenshotFilepath
        {
            get
            {
                // A read with an empty cache forces an update; if that fails the value stays empty
                // and the next read tries again.
                if (string.IsNullOrEmpty(_screenshot))
                    UpdateScreenshot();
                return _screenshot;
            }
        }

        internal void UpdateScreenshot()
        {
            // Forces a new screenshot and stores its absolute URI; a null result or any exception
            // leaves the previous value in place.
            try
            {
                Uri uri = VirtualDeviceManager.GetInstance().GetDeviceScreenshot(Status.VirtualDeviceInfo.ID, forceUpdate: true);
                _screenshot = uri.AbsoluteUri;
            }
            catch { }
        }

        /// <summary>
        /// Maps a PropertyType to the matching field of the current settings. Booleans come back as
        /// True or False from ToString, and types with no case, such as Password, return an empty
        /// string.
        /// </summary>
        public string GetProperty(PropertyType pt)
        {
            try
            {
                switch (pt)
                {
                    case PropertyType.PlayerName:
                        return Status.CurrentSettings.DeviceSettings.PlayerName;
                    case PropertyType.ContentServerUrl:
                        return Status.CurrentSettings.DeviceSettings.AppStartUri;
                    case PropertyType.TimezoneDescription:
                        return Status.CurrentSettings.DeviceSettings.TimeZone;
                    case PropertyType.DisplayFormat:
                        return Status.CurrentSettings.DisplaySettings.DisplayFormat;
                    case PropertyType.DisplayRotation:
                        return Status.CurrentSettings.DisplaySettings.DisplayRotation;
                    case PropertyType.SoundLevel:
                        return Status.CurrentSettings.DeviceSettings.SoundLevel;
                    case PropertyType.Ethernet_Enable:
                        return Status.CurrentSettings.DeviceSettings.EthernetEnable.ToString();
                    case PropertyType.Ethernet_DHCP_Enabled:
                        return Status.CurrentSettings.DeviceSettings.EthernetDHCPEnable.ToString();
                    case PropertyType.Ethernet_IP:
                        return Status.CurrentSettings.DeviceSettings.EthernetIP;
                    case PropertyType.Ethernet_Netmask:
                        return Status.CurrentSettings.DeviceSettings.EthernetNetmask;
                    case PropertyType.Ethernet_Gateway:
                        return Status.CurrentSettings.DeviceSettings.EthernetGateway;
                    case PropertyType.Ethernet_DnsServers:
                        {
                            var lst = new System.Collections.Generic.List<string> { Status.CurrentSettings.DeviceSettings.EthernetDNS1 };
                            if (!string.IsNullOrEmpty(Status.CurrentSettings.DeviceSettings.EthernetDNS2))
                                lst.Add(Status.CurrentSettings.DeviceSettings.EthernetDNS2);
                            return string.Join(",", lst);
                        }
                    case PropertyType.Wifi_Enabled:
                        return Status.CurrentSettings.DeviceSettings.WifiEnable.ToString();
                    case PropertyType.Wifi_Ssid:
                        return Status.CurrentSettings.DeviceSettings.WifiSSID;
                    case PropertyType.Wifi_Authentication:
                        return Status.CurrentSettings.DeviceSettings.WifiAuthentication;
                    case PropertyType.Schedule_Reboot_Days:
                        // Reboot days are joined with commas in their stored order.
                        return string.Join(",", Status.CurrentSettings.DeviceSettings.RebootDays);
                    case PropertyType.Schedule_Reboot_Time:
                        return Status.CurrentSettings.DeviceSettings.RebootTime;
                    default:
                        break;
                }
            }
            catch { }
            return string.Empty;
        }

        private string _screenshot;
        private VirtualDeviceStatus _status;
    }
}
