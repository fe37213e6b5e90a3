using System;

using ZennoLix.Panda;

using ZennoLix.Weblib;
using ZennoLix.Sign.Player;
using ZennoLix.Sign.Utility;

namespace ZennoLix.Sign.Manager {
	public class PlayerStatus2 {			
		private PlayerCategory _category;
		private PlayerCategory _lastCategory;
		public Guid ID { get; private set; }
		public PlayerCategory Category {
			get {
				return _category;
			}
			// Assigning the current value changes nothing, so LastCategory always holds the
			// category before the most recent real change.
			set {
				if (_category != value) {
					_lastCategory = _category;
					_category = value;
					
					// Transition data is dropped as soon as the player leaves the Transition
					// category.
					if (_lastCategory == PlayerCategory.Transition) {
						TranStatus.Clear();
					}									
				}
			}
		}
		public PlayerCategory LastCategory {
			get { return _lastCategory; }	
		}
		public int LockoutTimeout {
			get { return (LanStatus == null) ? 0 : LanStatus.LockoutTimeout; }
		}
		public string Name {
			get {
				var s = string.Empty;

				// A LAN name is preferred unless that LAN player is Missing. If the name is still
				// empty, the category decides the source, and a LAN or Transition category still
				// falls back to the LAN name even when Missing.
				if (LanStatus != null && LanStatus.OnlineState != OnlineState.Missing) {
					s = LanStatus.Name;
				}

				// If 's' is still empty, then address it in terms of 'PlayerCategory', and 
				// sources, to get a possible name.
				if (string.IsNullOrEmpty (s)) {
					switch (Category) {
						case PlayerCategory.LAN			: { if (LanStatus != null) s = LanStatus.Name;			} break;
						case PlayerCategory.WAN			: { if (WanStatus != null) s = WanStatus.PlayerName;	} break;
						case PlayerCategory.Transition	: { 
							if (LanStatus != null)		s = LanStatus.Name;
							else if (WanStatus != null)	s = WanStatus.PlayerName;
						}
						break;
						case PlayerCategory.Cloud		: { s = CloudStatus.Name; }	break;
						case PlayerCategory.ZennoLixCare	: { s = VirtualDeviceStatus.PlayerName; } break;
						default							: break;						
					}
				}
				return s;
			}
		}
		public string Model {
			get {
				// Sources are tried in order: LAN, virtual device, then cloud. The first non-empty
				// value wins.
				var model = (LanStatus != null) ? LanStatus.Model : string.Empty;
				if (string.IsNullOrEmpty (model) && VirtualDeviceStatus != null) model = VirtualDeviceStatus.Model;
				if (string.IsNullOrEmpty (model) && CloudStatus != null) model = CloudStatus.ModelName;
				return model; 
			}
		}
		public string ModelDescription {
			get {
				var d = (LanStatus != null) ? LanStatus.ModelDescription : string.Empty;
				if (string.IsNullOrEmpty (d) && VirtualDeviceStatus != null) d = VirtualDeviceStatus.ModelDescription;
				if (string.IsNullOrEmpty (d) && CloudStatus != null) d = CloudStatus.ModelDescription;
				return d;
			}
		}
		public string PCB {
			get {
				var v = (LanStatus != null) ? LanStatus.PCB : string.Empty;
				if (string.IsNullOrEmpty (v) && VirtualDeviceStatus != null) v = VirtualDeviceStatus.PCB;
				return v;
			}
		}
		public string PCBRevision {
			get {
				var v = (LanStatus != null) ? LanStatus.PCBRevision : string.Empty;
				if (string.IsNullOrEmpty (v) && VirtualDeviceStatus != null) v = VirtualDeviceStatus.PCBRevision;
				return v;
			}
		}
		public string FirmwareVersion {
			get {
				var v = (LanStatus != null) ? LanStatus.FirmwareVersion : string.Empty;

				//		Comparing to the query result of 'VirtualDevice' status, 'LANPlayerStatus' 
				//		actually contains more information about player. Hence, we should use it 
				//		first, instead of using 'VirtualDevice' first, when available.
				//
				//		This fixes an issue of 'MyDisplay' is incorrect on IMM for some devices. 
				//
				//		One of these device example, is DS-04N8-D1.				
				if (VirtualDeviceStatus != null && VirtualDeviceStatus.OnlineStatus == VirtualDeviceOnlineStatus.Online && string.IsNullOrEmpty (v)) {
					v = VirtualDeviceStatus.FirmwareVersion;
				}
				return v;
			}
		}
		public string MAC {
			get {
				// An empty ID gives an empty MAC instead of a lookup.
				return (ID == Guid.Empty) ? string.Empty : SAWebHelper.GetMac( ID );					
			}
		}
		public string Host {
			get {
				return (LanStatus == null) ? string.Empty : LanStatus.Host;
			}
		}
		public DeviceType DeviceType {
			get {
				var type = LANPlayerStatus.s_uuid_model_to_type(ID, Model);
	
				//		Change kind of Type returned by Model. Players with 'Unknown' Type are treated as 
				//		generic devices. 
				return (type == DeviceType.Unknown) && ZennoLix.Sign.Utility.CommonAPIs.IsGenericDevice (ID) ? DeviceType.Generic : type;
			} 
		}
		public string GetProperty (PropertyType pt) {
			// The player name goes through Name so the same source fallbacks apply.
			if (pt == PropertyType.PlayerName) return Name;
			
			string s;
			// LAN values win over virtual-device values. The result is empty only when neither
			// source is present.
			if (LanStatus != null && LanStatus.TryGetPropertyValue (pt, out s)) return s;	
			else if (VirtualDeviceStatus != null) {
				var v = VirtualDeviceStatus.GetProperty(pt);
				
				//	Fix bug that the Authentication of Wifi is incorrect on DS-202 V3 and EC-182 series. 
				//
				//		Check it if this is DS-202 V3 or EC-182 series. ==>  Probably we should just check the 
				//		Authentication == WPA2 PSK because we don't know the exact product name of EC-182 series.
				//		
				//		Sign Player report the wrong Authentication:
				//			DS-202 V3 --->	sim_cgi_firmware_version	= 1.1.0-c.pre1.2258
				//			EC-182	  --->  sim_cgi_firmware_version	= 1.1.0-c.pre1.2256
				return (pt == PropertyType.Wifi_Authentication && v == "WPA2 PSK") ? "WPAPSK" : v;
			}
			return string.Empty;
		}
		public bool IsSupportDeviceScreenshot {
			get {
				// An online LAN player supports screenshots whatever the category is.
				if (LanStatus != null && LanStatus.OnlineState == OnlineState.Online) return true;

				switch (this.Category) {
					case PlayerCategory.LAN:
						return LanStatus != null;
					case PlayerCategory.Cloud:
					case PlayerCategory.ZennoLixCare:
						return VirtualDeviceStatus != null && VirtualDeviceStatus.IsSupportScreenshot;
					default:
						return false;
				}
			}
		}

		public string DeviceScreenshot {
			get {
				if (IsSupportDeviceScreenshot) {
					// Keeps the same source order as IsSupportDeviceScreenshot, so the file comes
					// from the source that allowed it.
					if (LanStatus != null && LanStatus.OnlineState == OnlineState.Online) {
						return LanStatus.ScreenshotFilepath;
					}

					switch (this.Category) {
						case PlayerCategory.LAN:
							return (LanStatus != null) ? LanStatus.ScreenshotFilepath : string.Empty;
						case PlayerCategory.Cloud:
						case PlayerCategory.ZennoLixCare:
							return VirtualDeviceStatus != null ? VirtualDeviceStatus.ScreenshotFilepath : string.Empty;
						default:
							break;
					}
				}
				return string.Empty;
			}
		}
		
		public LANPlayerStatus LanStatus { get; internal set; }
		public WanPlayerStatus WanStatus { get; internal set; }
		public TransitionPlayerStatus TranStatus { get; internal set; }
		public CloudPlayerStatus CloudStatus { get; internal set; }
		public VirtualDeviceStatusWrapper VirtualDeviceStatus { get; internal set; }

		public PlayerStatus2 (Guid playerID) {
			ID = playerID;

			LanStatus = null;
			WanStatus = null;
			TranStatus = new TransitionPlayerStatus ();
			// TranStatus is created before Category is set, because the setter may call
			// TranStatus.Clear().
			Category = PlayerCategory.Unknown;
		}
	}
}
