/*
 * Edits player configuration in a WPF page whose DataContext is a PlayerConfigViewModel. The page
 * answers the host's SetConfig command by checking CanApply and then calling Apply, and it runs
 * Init and Uninit as the control is loaded and unloaded. IPSetting stores no network values
 * itself: each property reads, writes or removes a value through three callbacks keyed by
 * PropertyType, choosing Ethernet or Wifi keys by the type given at construction, and raises
 * PropertyChanged so bound controls re-read. DNS servers for one network share one comma-joined
 * value, of which DNSserver1 and DNSserver2 are the first and second entries.
 */
using ZennoLix.Sign;
using ZennoLix.Sign.Player;
using SignExpress.UI.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SignExpress.UI.Page
{
    using ContextMenu = System.Windows.Controls.ContextMenu;
    using MenuItem = System.Windows.Controls.MenuItem;
    using TextBox = System.Windows.Controls.TextBox;

    /// <summary>
    /// Interaction logic for Page_PlayerConfig.xaml
    /// </summary>
    public partial class Page_PlayerConfig : UserControl, IPage
   { 
      public Page_PlayerConfig()
      {
         // Set before InitializeComponent, so the bindings created from the XAML already find the
         // view model.
         this.DataContext = new PlayerConfigViewModel();

         InitializeComponent();
      }

      /// <summary>
      /// Only SetConfig is answered here, and other commands leave args untouched; the result is
      /// false when the DataContext is not a PlayerConfigViewModel.
      /// </summary>
      public void CanExecute(ref CommandExcuteArgs args, CommandType command)
      {
         // SetConfig sends this page's settings to the selected players.
         if(command == CommandType.SetConfig)
         {
            var vm = this.DataContext as PlayerConfigViewModel;
            args.handled = true;
            args.result = vm != null && vm.CanApply;
         }
      }

      /// <summary>
      /// Leaving this page is never blocked, and no prompt is shown for unapplied edits.
      /// </summary>
      public bool ConfirmSwitch(enumPage nextPage)
      {
         return true;
      }

      public void Execute(ref CommandExcuteArgs args, CommandType command)
      {
         if(command == CommandType.SetConfig)
         {
            var vm = this.DataContext as PlayerConfigViewModel;
            if(vm != null)
            {
               vm.Apply();
            }
            // Marked handled even without a view model, in which case no Apply happens.
            args.handled = true;
         }
      }

      /// <summary>
      /// The reboot time is kept as hh:mm:ss.
      /// </summary>
      private void timeScheduleReboot_ValueChange(object sender, RoutedEventArgs e)
      {
         var vm = this.DataContext as PlayerConfigViewModel;
         // Only a picker that reports a time is used, and a cleared value (NewTime without a
         // value) leaves the previous reboot time in place.
         var args = e as ZennoLix.Sign.UI.Controls.TimePickerValueChangeEventArgs;
         if(vm != null && args != null && args.NewTime.HasValue)
         {
            // The colons are escaped so they are written literally, not taken as format specifiers
            // or a culture's separator.
            vm.ScheduleRebootTime = args.NewTime.Value.ToString(@"hh\:mm\:ss");
         }
      }

      /// <summary>
      /// Intentionally empty; the view model's state is loaded by Init on Loaded instead.
      /// </summary>
      public void Refresh()
      {
      }

      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
         var vm = this.DataContext as PlayerConfigViewModel;
         if(vm != null)
         {
            // Runs on every Loaded event and is paired with Uninit on Unloaded, so both sides must
            // tolerate repeated load and unload cycles.
            vm.Init();
         }
      }

      private void UserControl_Unloaded(object sender, RoutedEventArgs e)
      {
         var vm = this.DataContext as PlayerConfigViewModel;
         if(vm != null)
         {
            vm.Uninit();
         }
      }
   }

   /// <summary>
   /// Network settings for one interface, exposed as bindable strings over callback-held property
   /// values.
   /// </summary>
   public class IPSetting : INotifyPropertyChanged
   {
      /// <summary>
      /// These two strings are the display choices for IPAssign and map to DHCP_Enabled values of
      /// true and false.
      /// </summary>
      static public readonly string IPAssign_DHCP = "DHCP";
      static public readonly string IPAssign_Static = "Static";
      static public readonly string Encryption = "AES";

      public enum NetworkType { Ethernet, Wifi }

      /// <summary>
      /// Fixed at construction; every accessor switches on it to pick the Ethernet_* or Wifi_* key.
      /// </summary>
      private readonly NetworkType _nwtype;

      /// <summary>
      /// The get callback's result is split on commas by the DNS accessors, so it must return a
      /// non-null string for DnsServers keys.
      /// </summary>
      private Func<PropertyType, string> _callback_get_property_value;
      private Action<PropertyType, string> _callback_set_property_value;
      private Action<PropertyType> _callback_remove_property_value;

      public event PropertyChangedEventHandler PropertyChanged;
      private void OnPropertyChanged(string name)
      {
         if(PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(name));
         }
      }

      public IPSetting(NetworkType type, Func<PropertyType, string> callback_get_property_value, Action<PropertyType, string> callback_set_property_value, 
                       Action<PropertyType> callback_remove_property_value)
      {
         _nwtype = type;
         _callback_get_property_value = callback_get_property_value;
         _callback_set_property_value = callback_set_property_value;
         _callback_remove_property_value = callback_remove_property_value;

         // Set to true only by the DNS setters; nothing in this class resets them.
         IsDNS1Changed = false;
         IsDNS2Changed = false;
      }

      public bool IsDNS1Changed { get; set; }
      public bool IsDNS2Changed { get; set; }

      private bool _isEnableStaticIP = true;
      /// <summary>
      /// The getter is private, so callers can only switch it. Changing it notifies IPAssingOptions
      /// so the bound option list rebuilds.
      /// </summary>
      public bool IsEnableStaticIP
      {
         private get => _isEnableStaticIP;
         set
         {
            if(value != this._isEnableStaticIP)
            {
               _isEnableStaticIP = value;
               OnPropertyChanged(nameof(IPAssingOptions));
            }
         }
      }

      /// <summary>
      /// Builds a new array on each read: the empty entry stands for "not set", and Static appears
      /// only while static IP is enabled, so a disabled setting gives ["", "DHCP"].
      /// </summary>
      public string[] IPAssingOptions
      {
         get
         {
            var options = new List<string>() { string.Empty, IPAssign_DHCP };
            if(IsEnableStaticIP)
            {
               options.Add(IPAssign_Static);
            }

            return options.ToArray();
         }
      }

      /// <summary>
      /// Raises change notifications for every value property, so bindings re-read them all from
      /// the callbacks when the underlying values change by other means.
      /// </summary>
      public void trigger()
      {
         this.OnPropertyChanged(nameof(IPAssign));
         this.OnPropertyChanged(nameof(IP));
         this.OnPropertyChanged(nameof(Netmask));
         this.OnPropertyChanged(nameof(Gateway));
         this.OnPropertyChanged(nameof(DNSserver1));
         this.OnPropertyChanged(nameof(DNSserver2));
      }

      public string IPAssign
      {
         get
         {
            // The stored flag is the text of a bool: "True" gives DHCP, "False" gives Static, and
            // null or empty gives "". Other text makes Convert.ToBoolean throw FormatException.
            var value = string.Empty;
            switch(_nwtype)
            {
            case NetworkType.Ethernet:
               value = _callback_get_property_value(PropertyType.Ethernet_DHCP_Enabled);
               break;
            case NetworkType.Wifi:
               value = _callback_get_property_value(PropertyType.Wifi_DHCP_Enabled);
               break;
            default:
               value = string.Empty;
               break;
            }

            if(string.IsNullOrEmpty(value)) { return string.Empty; }
            if(Convert.ToBoolean(value) == true)
            {
               return IPAssign_DHCP;
            }
            else
            {
               return IPAssign_Static;
            }
         }
         set
         {
            // Compares against the mapped getter value, so setting the current choice writes
            // nothing and raises nothing.
            if(this.IPAssign == value)
            {
               return;
            }

            var prop_type = PropertyType.Unknnown;
            switch(this._nwtype)
            {
            case NetworkType.Ethernet:
               prop_type = PropertyType.Ethernet_DHCP_Enabled;
               break;
            case NetworkType.Wifi:
               prop_type = PropertyType.Wifi_DHCP_Enabled;
               break;
            }

            var dhcp_enable_value = string.Empty;
            // An empty choice removes the stored flag instead of writing one. Because
            // dhcp_enable_value stays empty, the notification below is not raised on this path.
            if(string.IsNullOrEmpty(value))
            {
               _callback_remove_property_value(prop_type);
            }
            else if(value == IPAssign_DHCP)
            {
               // true.ToString() gives "True", which the getter reads back through
               // Convert.ToBoolean.
               dhcp_enable_value = true.ToString();
            }
            else if(value == IPAssign_Static)
            {
               dhcp_enable_value = false.ToString();
            }
            else
            {
               // do nothing.
            }

            // Text other than the two option strings also leaves dhcp_enable_value empty, so
            // nothing is stored.
            if(!string.IsNullOrEmpty(dhcp_enable_value))
            {
               _callback_set_property_value(prop_type, dhcp_enable_value);
               this.OnPropertyChanged(nameof(IPAssign));
            }
         }
      }
      /// <summary>
      /// The IP, Netmask and Gateway setters pass the text through unchecked and always notify,
      /// even when the value is unchanged.
      /// </summary>
      public string IP
      {
         get
         {
            switch(this._nwtype)
            {
            case NetworkType.Ethernet: return _callback_get_property_value(PropertyType.Ethernet_IP);
            case NetworkType.Wifi: return _callback_get_property_value(PropertyType.Wifi_IP);
            default: return string.Empty;
            }
         }
         set
         {
            switch(this._nwtype)
            {
            case NetworkType.Ethernet: this._callback_set_property_value(PropertyType.Ethernet_IP, value); break;
            case NetworkType.Wifi: this._callback_set_property_value(PropertyType.Wifi_IP, value); break;
            }

            this.OnPropertyChanged(nameof(IP));
         }
      }
      public string Netmask
      {
         get
         {
            switch(this._nwtype)
            {
            case NetworkType.Ethernet: return _callback_get_property_value(PropertyType.Ethernet_Netmask);
            case NetworkType.Wifi: return _callback_get_property_value(PropertyType.Wifi_Netmask);
            default: return string.Empty;
            }
         }
         set
         {
            switch(this._nwtype)
            {
            case NetworkType.Ethernet: this._callback_set_property_value(PropertyType.Ethernet_Netmask, value); break;
            case NetworkType.Wifi: this._callback_set_property_value(PropertyType.Wifi_Netmask, value); break;
            }

            this.OnPropertyChanged(nameof(Netmask));
         }
      }
      public string Gateway
      {
         get
         {
            switch(this._nwtype)
            {
            case NetworkType.Ethernet: return _callback_get_property_value(PropertyType.Ethernet_Gateway);
            case NetworkType.Wifi: return _callback_get_property_value(PropertyType.Wifi_Gateway);
            default: return string.Empty;
            }
         }
         set
         {
            switch(this._nwtype)
            {
            case NetworkType.Ethernet: this._callback_set_property_value(PropertyType.Ethernet_Gateway, value); break;
            case NetworkType.Wifi: this._callback_set_property_value(PropertyType.Wifi_Gateway, value); break;
            }

            this.OnPropertyChanged(nameof(Gateway));
         }
      }
      public string DNSserver1
      {
         get
         {
            var value = string.Empty;
            switch(this._nwtype)
            {
            case NetworkType.Ethernet: value = _callback_get_property_value(PropertyType.Ethernet_DnsServers); break;
            case NetworkType.Wifi: value = _callback_get_property_value(PropertyType.Wifi_DnsServers); break;
            }

            // Split always returns at least one element, so an empty store gives [""] and the
            // first server reads as "".
            var dnsvalues = value.Split(',');
            if(dnsvalues.Count() > 0)
            {
               return dnsvalues[0];
            }
            return string.Empty;
         }
         set
         {
            var prop_type = PropertyType.Unknnown;
            switch(this._nwtype)
            {
            case NetworkType.Ethernet: prop_type = PropertyType.Ethernet_DnsServers; break;
            case NetworkType.Wifi: prop_type = PropertyType.Wifi_DnsServers; break;
            }

            // Reached only for a network type outside the two enum values; nothing is stored, and
            // the notification makes the binding show the getter's value again.
            if(prop_type == PropertyType.Unknnown)
            {
               this.OnPropertyChanged(nameof(DNSserver1));
               return;
            }

            // Only the first entry is replaced and later ones are kept: "a,b" set to "c" becomes
            // "c,b", and "" set to "c" becomes "c".
            var dnsvalues = _callback_get_property_value(prop_type).Split(',').ToList();
            if(dnsvalues.Count() > 0)
            {
               dnsvalues[0] = value;
            }
            else
            {
               dnsvalues.Add(value);
            }

            _callback_set_property_value(prop_type, string.Join(",", dnsvalues));

            // Set even when the new text equals the old one.
            this.IsDNS1Changed = true;
            this.OnPropertyChanged(nameof(DNSserver1));
         }
      }
      public string DNSserver2
      {
         get
         {
            var value = string.Empty;
            switch(this._nwtype)
            {
            case NetworkType.Ethernet: value = _callback_get_property_value(PropertyType.Ethernet_DnsServers); break;
            case NetworkType.Wifi: value = _callback_get_property_value(PropertyType.Wifi_DnsServers); break;
            }

            // Reads the second entry: "a,b" gives "b", and "a" gives "".
            var dnsvalues = value.Split(',');
            if(dnsvalues.Count() > 1)
            {
               return dnsvalues[1];
            }
            return string.Empty;
         }
         set
         {
            var prop_type = PropertyType.Unknnown;
            switch(this._nwtype)
            {
            case NetworkType.Ethernet: prop_type = PropertyType.Ethernet_DnsServers; break;
            case NetworkType.Wifi: prop_type = PropertyType.Wifi_DnsServers; break;
            }

            if(prop_type == PropertyType.Unknnown)
            {
               this.OnPropertyChanged(nameof(DNSserver2));
               return;
            }

            // With two or more entries, only index 1 changes: "a,b,c" set to "d" becomes "a,d,c".
            // With one entry the new value is appended: "a" becomes "a,d". An empty store gives
            // [""], so the result is ",d", which keeps the first slot empty.
            var dnsvalues = _callback_get_property_value(prop_type).Split(',').ToList();
            if(dnsvalues.Count() > 1)
            {
               dnsvalues[1] = value;
            }
            else
            {
               if(dnsvalues.Count() == 0)
               {
                  dnsvalues.Add(string.Empty);
               }
               dnsvalues.Add(value);
            }

            _callback_set_property_value(prop_type, string.Join(",", dnsvalues));

            // Like IsDNS1Changed, this is raised on every call that reaches the store, whether or
            // not the text changed.
            this.IsDNS2Changed = true;
            this.OnPropertyChanged(nameof(DNSserver2));
         }
      }
   }
}
