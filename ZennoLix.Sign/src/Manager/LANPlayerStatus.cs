/*
 * Keeps the last known state of one LAN player, identified by its uuid, along with a process-wide
 * registry that turns a uuid and model name into a device type and minimum versions.
 * AddPlayerProfile fills three static dictionaries, and s_uuid_model_to_type,
 * ExportRequiredVersion and ConfigureRequiredVersion read them. Type, Api and Family are
 * recomputed from that registry on every read. Property values go through an IPlayerProperties
 * entity that the Model setter replaces whenever the model changes, so until a model is set or
 * Properties is assigned there is no entity to read or update. Clone copies the descriptive and
 * job fields into a new instance.
 */
using ZennoLix.Panda;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using ZennoLix.Adapi20.Console;
using ZennoLix.Collections;
using ZennoLix.Device;
using ZennoLix.Sign.Player;

namespace ZennoLix.Sign.Manager
{
	/// <summary>
	/// <see cref="IPlayerPropertyEntity"/> 的狀態。
	/// </summary>
	public class LANPlayerStatus : ICloneable
	{
        /// <summary>
        /// Maps a uuid prefix to a map from model name to device type. Several prefixes may match
        /// one uuid, and lookups walk them in the dictionary's enumeration order.
        /// </summary>
        internal static ConcurrentDictionary<PrefixUuid, ConcurrentDictionary<string, DeviceType>> c_PlayerProfileMap = new ConcurrentDictionary<PrefixUuid, ConcurrentDictionary<string, DeviceType>>();
        /// <summary>
        /// Holds the minimum version per device type, and the last AddPlayerProfile call for a type
        /// decides it.
        /// </summary>
        internal static ConcurrentDictionary<DeviceType, DeviceVersion> c_MinimumVersionExport = new ConcurrentDictionary<DeviceType, DeviceVersion>();
        internal static ConcurrentDictionary<DeviceType, DeviceVersion> c_MinimumVersionConfigure = new ConcurrentDictionary<DeviceType, DeviceVersion>();

        /// <summary>
        /// Dictionary key holding a uuid with every byte past the first prefixByteCount set to
        /// zero, so all uuids that share that prefix produce equal keys.
        /// </summary>
        internal class PrefixUuid
        {
            private Guid m_Uuid;
            private int m_PrefixByteCount;
            public PrefixUuid(Guid uuid, int prefixByteCount)
            {
                // Bytes come in ToByteArray order, where the first three groups of the uuid are
                // little-endian. A prefix of 2 bytes therefore keeps the last four hex digits of
                // the first group in the string form, not the first four characters.
                var bytes = uuid.ToByteArray();
                for (var i = 0; i < bytes.Length; ++i)
                {
                    // For example, prefixByteCount 6 keeps bytes 0 to 5 and zeroes 6 to 15. A
                    // count of 0 or less zeroes all 16 bytes, and 16 or more keeps them all.
                    if (i > prefixByteCount - 1)
                    {
                        bytes[i] = 0;
                    }
                }

                m_Uuid = new Guid(bytes);
                m_PrefixByteCount = prefixByteCount;
            }

            /// <summary>
            /// Compares only the first m_PrefixByteCount bytes, which relies on the constructor
            /// having zeroed the rest of the stored uuid.
            /// </summary>
            public bool IsPartOf(Guid uuid)
            {
                return _guid_byte_compare(m_Uuid, uuid, m_PrefixByteCount);
            }
            
            /// <summary>
            /// Returns true only when bytecount is at least 1 and each of the first bytecount bytes
            /// matches. With bytecount 0 the loop never runs and the result stays false, so a
            /// zero-length prefix matches no uuid.
            /// </summary>
            private static bool _guid_byte_compare(Guid a, Guid b, int bytecount)
            {
                if (bytecount < 0) bytecount = 0;
                if (bytecount > 16) bytecount = 16;
                
                byte[] x = a.ToByteArray();
                byte[] y = b.ToByteArray();
                bool result = false;
                for (int i = 0; i < bytecount; i++)
                    if (x[i].Equals(y[i]))
                        result = true;
                    else
                    {
                        result = false;
                        break;
                    }
                return result;
            }
            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }

                if (!(obj is PrefixUuid key))
                {
                    return false;
                }

                // Both the masked uuid and the count must match, so the same uuid registered with
                // prefixes of 4 and 6 bytes gives two separate keys.
                return key.m_Uuid == m_Uuid && key.m_PrefixByteCount == m_PrefixByteCount;
            }

            public override int GetHashCode()
            {
                return m_Uuid.GetHashCode() ^ m_PrefixByteCount.GetHashCode();
            }
        }

        /// <summary>
        /// Scans prefixes in dictionary order and returns from the first matching prefix that has
        /// the model or a "default" entry; if neither, later prefixes are tried. Falls back to Unknown.
        /// </summary>
        internal static DeviceType s_uuid_model_to_type(Guid uuid, string model)
        {
	        foreach (var kvp in c_PlayerProfileMap)
		        if (kvp.Key.IsPartOf(uuid))
		        {
			        var m2t = kvp.Value;
			        // An empty or null model skips straight to the "default" entry of the matching
			        // prefix.
			        if (!string.IsNullOrEmpty(model) && m2t.TryGetValue(model, out var type))
			        {
				        return type;
			        }
			        if (m2t.TryGetValue("default", out type))
			        {
				        return type;
			        }
		        }

	        // The Type property then still tries the generic device check on this result.
	        return DeviceType.Unknown;
        }

		/// <summary>
		/// The new instance gets its own empty job properties, log and factory defaults and a zero
		/// lockout timeout, because those are not copied. _properties is cloned only when it
		/// implements ICloneable; otherwise both instances share one entity.
		/// </summary>
		public object Clone()
		{
			return new LANPlayerStatus(Uuid)
						{
							_name = _name,
							_model = _model,
							_modelDescription = _modelDescription,
							_firmwareVersion = _firmwareVersion,
							_password = _password,
							_serialNumber = _serialNumber,
							_PCB = _PCB,
							_PCBRevision = _PCBRevision,
							_properties = (_properties is ICloneable) ? (_properties as ICloneable).Clone() as IPlayerProperties : _properties,
							_screenshotfilepath = _screenshotfilepath,
							_host = _host,
							_port = _port,
							_onlineStatus = _onlineStatus,
							_lastOnlineTime = _lastOnlineTime,
							_lastMoniterTime = _lastMoniterTime,
							_lastGetSettingsTime = _lastGetSettingsTime,
							_jobState = _jobState,
							_jobProgress = _jobProgress,
							_jobStateMessage = _jobStateMessage,
                            ZennoLixCareInfo = (ZennoLixCareInfo == null ? null : (ZennoLixCareInfo)ZennoLixCareInfo.Clone())
                        };
		}

		public LANPlayerStatus(Guid uuid)
		{
			_uuid = uuid;
		}

        /// <summary>
        /// Registers the models of one device type under a uuid prefix. Model entries for a prefix
        /// build up across calls, and a model already present keeps its first type. The minimum
        /// versions, by contrast, are overwritten each time.
        /// </summary>
        internal static void AddPlayerProfile(DeviceType type, Guid uuid, int prefixByteCount, List<string> models, DeviceVersion minExport, DeviceVersion minConfigure)
        {
	        var puuid = new PrefixUuid(uuid, prefixByteCount);
	        // GetOrAdd returns the existing map when an equal PrefixUuid, with the same masked
	        // uuid and count, is already present.
	        var modelMap = c_PlayerProfileMap.GetOrAdd(puuid, new ConcurrentDictionary<string, DeviceType>());
	        foreach (var model in models)
	        {
		        if (!modelMap.ContainsKey(model))
		        {
			        modelMap.TryAdd(model, type);
		        }
	        }
            c_MinimumVersionExport.AddOrUpdate(type, minExport, (key, oldValue) => minExport);
            c_MinimumVersionConfigure.AddOrUpdate(type, minConfigure, (key, oldValue) => minConfigure);
        }

        /// <summary>
        /// A type that was never registered gets DeviceVersion.Empty, and so does
        /// ConfigureRequiredVersion below.
        /// </summary>
        internal static DeviceVersion ExportRequiredVersion(DeviceType type)
        {
            return c_MinimumVersionExport.TryGetValue(type, out var version) ? version : DeviceVersion.Empty;
        }

        internal static DeviceVersion ConfigureRequiredVersion(DeviceType type)
        {
            return c_MinimumVersionConfigure.TryGetValue(type, out var version) ? version : DeviceVersion.Empty;
        }

		#region Properties

		readonly Guid _uuid;
		string _name = string.Empty;
		string _model = string.Empty;
		string _modelDescription = string.Empty;
		string _firmwareVersion = string.Empty;
		string _host = string.Empty;
		/// <summary>
		/// Until updated, a player has port 80, state Missing and MinValue times, which stand for
		/// never seen.
		/// </summary>
		int _port = 80;
		string _password = string.Empty;
		OnlineState _onlineStatus = OnlineState.Missing;
		DateTime _lastOnlineTime = DateTime.MinValue;
		DateTime _lastMoniterTime = DateTime.MinValue;
        DateTime _lastGetSettingsTime = DateTime.MinValue;
        string _jobStateMessage = string.Empty;
		string _serialNumber = string.Empty;
		string _PCB = string.Empty;
		string _PCBRevision = string.Empty;
		public Guid Uuid
		{
            get { return _uuid; }
		}
		public DeviceType Type
		{
            get
            {
	            // Recomputed on each read, so registering profiles or changing the model later
	            // changes the result without touching this instance.
	            var type = s_uuid_model_to_type(_uuid, _model);
	            //如果產品沒有類型，嘗試用Generic device
	            if (type == DeviceType.Unknown && CommonAPIs.IsGenericDevice(_uuid))
	            {
		            return DeviceType.Generic;
				}
                return type;
            }
		}
		/// <summary>
		/// Api and Family derive from Type, so they change whenever Type does.
		/// </summary>
		public DeviceApi Api
		{
			get { return Type.ApiOfType(); }
		}
		public DeviceHardwareFamily Family
		{
			get { return Type.FamilyOfType(); }
		}
		/// <summary>
		/// Takes the text after the last hyphen of the uuid's string form, which is its last 12 hex
		/// digits. For a uuid ending in -001122334455 it returns 001122334455.
		/// </summary>
		public string Mac
		{
			get {
				var uuid = _uuid;
				string id = uuid.ToString();
				return id.Substring(id.LastIndexOf("-") + 1);
			}
		}
		public string Name
		{
			get { return _name; }
            internal set
            {
                _name = value;
            }
		}
		public string Model
		{
			get { return _model; }
			internal set
            {
                // Only a real change rebuilds the entity, and rebuilding discards every property
                // value held so far. _model is assigned first because Type reads it when choosing
                // the entity kind.
                if (_model != value)
                {
                    _model = value;
                    Properties = PlayerPropertyUtility.CreateEntity(Uuid, Type);
                }
            }
		}
		public string ModelDescription
		{
			get { return _modelDescription; }
            internal set
            {
                _modelDescription = value;
            }
		}
		public string FirmwareVersion
		{
			get { return _firmwareVersion; }
            internal set
            {
                _firmwareVersion = value;
            }
		}
		public string Host
		{
			get { return _host; }
			internal set
			{
                _host = value;
            }
		}
		public int Port
		{
			get { return _port; }
			internal set
            {
                _port = value;
            }
		}
		public string Password
		{
			get { return _password; }
			internal set
            {
                _password = value;
            }
		}
		public OnlineState OnlineState
		{
			get { return _onlineStatus; }
			set
            {
                _onlineStatus = value;
            }
		}

        int _lockoutTimeout;
        public int LockoutTimeout
        {
            get { return _lockoutTimeout; }
            set
            {
                _lockoutTimeout = value;
            }
        }

		public DateTime LastMoniterTime
		{
			get { return _lastMoniterTime; }
			internal set
			{
				_lastMoniterTime = value;
			}
		}
		public DateTime LastOnlineTime
		{
			get { return _lastOnlineTime; }
			internal set
			{
                _lastOnlineTime = value;
            }
		}

        public DateTime LastGetSettingsTime
        {
            get { return _lastGetSettingsTime; }
            internal set
            {
                _lastGetSettingsTime = value;
            }
        }

        JobState _jobState;
		public JobState JobState
		{
			get { return _jobState; }
			internal set
			{
                _jobState = value;
			}
        }

		public string JobStateMessage
		{
			get { return _jobStateMessage; }
            internal set
            {
                _jobStateMessage = value;
            }
		}

        private int _jobProgress;
		public int JobProgress
		{
			get { return _jobProgress; }
            internal set
            {
                _jobProgress = value;
            }
		}
        public string PCB
        {
            get { return _PCB; }
            internal set
            {
                _PCB = value;
            }
        }
        public string PCBRevision
        {
            get { return _PCBRevision; }
            internal set
            {
                _PCBRevision = value;
            }
        }
		public string SerialNumber
		{
			get { return _serialNumber; }
			internal set
			{
				_serialNumber = value;
			}
		}
        /// <summary>
        /// Write-only. Values are read through TryGetPropertyValue and written through
        /// UpdatePropertyValue.
        /// </summary>
        internal IPlayerProperties Properties
        {
            set
            {
                _properties = value;
            }
        }
        public string ScreenshotFilepath
        {
            get { return _screenshotfilepath; }
            internal set
            {
                _screenshotfilepath = value;
            }
        }
		#endregion

		#region Reference: IPlayerPropertyEntity.Properties

		IPlayerProperties _properties;
        string _screenshotfilepath = string.Empty;

        /// <summary>
        /// With no entity it returns false and sets value to null, the same as for a missing
        /// property.
        /// </summary>
        internal bool TryGetPropertyValue(PropertyType pt, out string value)
		{
			value = null;

			if (_properties == null) {
				return false;
			}

			return _properties.TryGetPropertyValue(pt, out value);
		}

        /// <summary>
        /// The update is dropped silently when no entity exists yet.
        /// </summary>
        internal void UpdatePropertyValue(PropertyType pt, string value)
        {
            if (_properties == null)
            {
                return;
            }

            _properties.AddOrUpdate(pt, value);
        }

		#endregion

		#region Reference: ZennoLixCareNoticeEntity.ZennoLixCareNotice

        internal ZennoLixCareInfo ZennoLixCareInfo { get; set; }

        /// <summary>
        /// ZennoLixCareInfo, when present, decides on its own. Otherwise the property is parsed
        /// with Convert.ToBoolean, which accepts only "True" or "False" in any letter case. Other
        /// text throws, and the catch turns that into false, just as a missing property gives
        /// false.
        /// </summary>
        internal bool IsZennoLixCareServiceEnable
        {
            get
            {
                try
                {
                    if (ZennoLixCareInfo != null)
                    {
                        return ZennoLixCareInfo.IsEnabled;
                    }

                    if (TryGetPropertyValue(PropertyType.ZennoLixCareService_Enable, out string value))
                    {
                        return Convert.ToBoolean(value);
                    }
                }
                catch
                {
                }
                return false;
            }
        }

        /// <summary>
        /// Support means the property exists with any non-empty value, even "False", so a player
        /// can support the service while it is disabled.
        /// </summary>
        internal bool IsSupportZennoLixCareService
        {
            get { return TryGetPropertyValue(PropertyType.ZennoLixCareService_Enable, out string value) && !string.IsNullOrEmpty(value); }
        }

		#endregion

        #region 当前任务属性

        /// <summary>
        /// 当前任务中的临时属性（仅用于使用）
        /// </summary>
        internal SmartDictionary<string, string> MutableJobProperty => m_JobProperty;

        SmartDictionary<string, string> m_JobProperty = new SmartDictionary<string, string>();

        #endregion

        #region Device's log

        /// <summary>
        /// Log returns a snapshot string, while MutableLog hands out the live builder, so text
        /// appended through it shows up in later Log reads.
        /// </summary>
        public string Log { get { return m_Log.ToString(); } }

        internal System.Text.StringBuilder MutableLog { get { return m_Log; } }

		System.Text.StringBuilder m_Log = new System.Text.StringBuilder();

		#endregion

        #region Factory defaults
        /// <summary>
        /// The getter returns a copy, so changing the returned array leaves the stored list
        /// unchanged. The setter replaces the whole list, and null just clears it.
        /// </summary>
        public string[] FactoryDefaults
        {
            get => _factoryDefaults.ToArray();
            internal set
            {
                _factoryDefaults.Clear();
                if (value != null)
                {
                    foreach (var x in value)
                    {
                        _factoryDefaults.Add(x);
                    }
                }
            }
        }

        List<string> _factoryDefaults = new List<string>();
        #endregion
    }
}
