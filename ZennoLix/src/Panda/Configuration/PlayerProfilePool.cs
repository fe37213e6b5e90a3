/*
 * Builds a process-wide table of player profiles, keyed by DeviceType, from one XML configuration
 * stream and answers lookups against it. Initialize walks each family element and reads the
 * family's content and module settings once. For each player element it then builds a Profile that
 * starts from copies of those family settings and layers on the player's own compatible models,
 * interactive values, layout sizes, content types and modules. The nested types expose internal
 * setters and Mutable accessors that Initialize fills. GetProfile, Profiles and GetDeviceType read
 * the map, which holds nothing until Initialize has run.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections.ObjectModel;
using System.Text;
using System.Drawing;

namespace ZennoLix.Panda.Configuration
{
	public class PlayerProfilePool
	{
		/// <summary>
		/// One profile per DeviceType; Initialize adds with Dictionary.Add, so two player elements
		/// with the same internalType throw ArgumentException partway through.
		/// </summary>
		private Dictionary<DeviceType, Profile> m_ProfileMap;

		/// <summary>
		/// Every XPath query binds the "ad" prefix to this namespace, so configuration elements
		/// outside it are not found.
		/// </summary>
		private const string c_XmlNameSpace = "urn:schemas-adfotain-org:adfotain-manager-conf-1-0";

		public static PlayerProfilePool Instance
		{
			get { return m_Instance; }
		}

		/// <summary>
		/// Copies the dictionary with its key comparer and a Clone of every group, so one player's
		/// module edits reach neither the family dictionary nor sibling players.
		/// </summary>
		public static Dictionary<string, ModuleGroup> CloneModuleGroupDictionary(Dictionary<string, ModuleGroup> original)
		{
			Dictionary<string, ModuleGroup> retvalue = new Dictionary<string,ModuleGroup>(original.Count, original.Comparer);
			foreach (KeyValuePair<string, ModuleGroup> pair in original)
			{
				retvalue.Add(pair.Key, pair.Value.Clone());
			}
			return retvalue;
		}

		#region Constructor

		private PlayerProfilePool()
		{
			m_ProfileMap = new Dictionary<DeviceType, Profile>();
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Builds a new list on each read, so the returned collection does not change when a later
		/// Initialize refills the map.
		/// </summary>
		public ReadOnlyCollection<Profile> Profiles
		{
			get
			{
				List<Profile> profiles = new List<Profile>(m_ProfileMap.Values);
				return profiles.AsReadOnly();
			}
		}

		/// <summary>
		/// Returns null, rather than throwing, for a type that has no profile.
		/// </summary>
		public Profile GetProfile(DeviceType devicetype)
		{
			if (!m_ProfileMap.ContainsKey(devicetype))
			{
				return null;
			}
			return m_ProfileMap[devicetype];
		}

		/// <summary>
		/// The map is cleared before parsing, so an exception partway through leaves only the
		/// profiles added up to that point.
		/// </summary>
		public void Initialize(System.IO.Stream xml)
		{
			m_ProfileMap.Clear();

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.Load(xml);
			XmlNamespaceManager xns = new XmlNamespaceManager(doc.NameTable);
			xns.AddNamespace("ad", c_XmlNameSpace);

			XmlNodeList profiles = doc.SelectNodes("/ad:root/ad:playerProfile/ad:family", xns);

			foreach (XmlNode node in profiles)
			{
				Content familyContent = new Content();
				_read_content(node, xns, familyContent);
				// Family content and module groups are parsed once and copied into each player's
				// Profile by its constructor.
				Dictionary<string, ModuleGroup> familyModuleGroup = new Dictionary<string, ModuleGroup>();
				_read_module_group(node, xns, familyModuleGroup);

				// Shared across the family's players, so only the first player with default="true"
				// becomes the family default and later ones are ignored.
				bool defaultFlag = false;

				foreach(XmlNode playerNode in node.SelectNodes("ad:player", xns))
				{
					// internalType is required and must match a DeviceType name exactly, case
					// included; otherwise this line throws.
					DeviceType devicetype = (DeviceType)Enum.Parse(typeof(DeviceType), playerNode.Attributes["internalType"].Value, false);

					List<string> compatibilities = new List<string>();
					bool isDefaultType = false;
					bool isPhaseOut = false;
					// Duplicate model names are dropped in first-seen order; GetDeviceType later
					// matches against this list.
					foreach (XmlNode compatibilityNode in playerNode.SelectNodes("ad:compatibilty/ad:model", xns))
					{
						if (!compatibilities.Contains(compatibilityNode.InnerText))
						{
							compatibilities.Add(compatibilityNode.InnerText);
						}
					}
					if (defaultFlag == false && playerNode.Attributes["default"] != null)
					{
						if (playerNode.Attributes["default"].Value.Equals("true", StringComparison.OrdinalIgnoreCase))
						{
							isDefaultType = defaultFlag = true;
						}
					}
					if (playerNode.Attributes["phaseout"] != null)
					{
						isPhaseOut = playerNode.Attributes["phaseout"].Value.Equals("true", StringComparison.OrdinalIgnoreCase);
					}
					// The family's uuidPrefix is validated and padded into FamilyUuid by the
					// Profile constructor, which throws ArgumentException on a malformed prefix.
					Profile p = new Profile(node.Attributes["uuidPrefix"].Value, devicetype, compatibilities.ToArray(), isDefaultType, isPhaseOut, familyContent, familyModuleGroup);
					
					// Both interactive values are optional; a gpioButtonCount that is not an
					// integer makes int.Parse throw, and breakVideo counts only for "true" in any
					// case.
					XmlNode interactiveGpioButtonCountNode = playerNode.SelectSingleNode("ad:interactive/ad:gpioButtonCount", xns);
					if (interactiveGpioButtonCountNode != null)
					{
						p.Interactive.GpioButtonCount = int.Parse(interactiveGpioButtonCountNode.InnerText);
					}
					XmlNode nBreakVideo = playerNode.SelectSingleNode("ad:interactive/ad:breakVideo", xns);
					if (nBreakVideo != null && nBreakVideo.InnerText.Equals("true", StringComparison.OrdinalIgnoreCase))
					{
						p.Interactive.BreakVideo = true;
					}

					// Layout sizes come only from this player element; nothing is inherited from
					// the family.
					List<LayoutSize> sizes = p.Layout.MutableSizes;
					sizes.Clear();
					foreach (XmlNode sizeNode in playerNode.SelectNodes("ad:layout/ad:size", xns))
					{
						string description = string.Empty;
						int width = 0;
						int height = 0;
						int screenRotation = 0;
						List<Guid> templates = new List<Guid>();

						if (sizeNode.Attributes["description"] != null)
						{
							description = sizeNode.Attributes["description"].Value;
						}
						int tmpInt;
						// A size is kept only when width and height both parse, and is skipped
						// silently otherwise; screenRotation falls back to 0 when absent or not an
						// integer.
						if (int.TryParse(sizeNode.Attributes["width"].Value, out tmpInt))
						{
							width = tmpInt;
							if (int.TryParse(sizeNode.Attributes["height"].Value, out tmpInt))
							{
								height = tmpInt;
								if (sizeNode.Attributes["screenRotation"] != null && int.TryParse(sizeNode.Attributes["screenRotation"].Value, out tmpInt))
								{
									screenRotation = tmpInt;
								}
								foreach (XmlNode templateNode in sizeNode.SelectNodes("ad:template", xns))
								{
									// Template text that is not a valid GUID is skipped without
									// dropping the size.
									try
									{
										templates.Add(new Guid(templateNode.InnerText));
									}
									catch (FormatException) { }
								}
								sizes.Add(new LayoutSize(description, width, height, screenRotation, templates.ToArray()));
							}
						}
					}

					// Parsed separately and merged with Append, so a content type the family
					// already supports keeps the family settings. The player only fills types the
					// family left unsupported, and Maximum stays the family value.
					Content content = new Content();
					_read_content(playerNode, xns, content);
					p.Content.Append(content);
					
					// Applied to the cloned family groups, so a player can add modules or override
					// enabled, version and firmware values of inherited ones.
					_read_module_group(playerNode, xns, p.MutableModuleGroup);

					m_ProfileMap.Add(p.InternalType, p);
				}
	        }
        }
        #endregion

		#region Private Methods

		/// <summary>
		/// Configured compatible models are compared case-insensitively, and the first hit across
		/// profiles wins. Only when none matches do the fixed names below apply; those compare
		/// exactly, case and embedded newline included. Anything else goes to
		/// DeviceTypeUtility.Parse.
		/// </summary>
		public DeviceType GetDeviceType(string modelname)
		{
			string modelname_upper = modelname.ToUpperInvariant();
			foreach (Profile profile in this.m_ProfileMap.Values)
			{
				foreach (string name in profile.CompatibleModels)
				{
					if (modelname_upper == name.ToUpperInvariant())
					{
						return profile.InternalType;
					}
				}
			}
			switch (modelname)
			{
				case "XMP-300 / XMP-305":
				case "Full HD\nSMIL Player":
				case "Full HD SMIL Player":
				case "Full HD\nOpen API Player":
				case "Full HD Open API Player":
				case "NMP-550":
				case "DSA-2130":
					return DeviceType.XMP;
				case "XDS-101":
				case "Digital Signboard":
				case "CD-1010":
					return DeviceType.XDS101;
				case "NMP-210":
					return DeviceType.NMP210;
				case "EP1020r / EP1021r":
					return DeviceType.EP1020r;
			}
			return DeviceTypeUtility.Parse(modelname);
		}

		/// <summary>
		/// Reads every content child of node into content; with several, the last valid maximum
		/// attribute wins.
		/// </summary>
		private void _read_content(XmlNode node, XmlNamespaceManager xns, Content content)
		{
			XmlNodeList contentNodes = node.SelectNodes("ad:content", xns);
			foreach (XmlNode contentNode in contentNodes)
			{
				int maximum;
				if (contentNode.Attributes["maximum"] != null && int.TryParse(contentNode.Attributes["maximum"].Value, out maximum))
				{
					content.Maximum = maximum;
				}

				XmlNodeList options = contentNode.SelectNodes("ad:*", xns);
				foreach (XmlNode option in options)
				{
					ContentProfile profile;
					// Names are matched case-insensitively; a recognised element marks its
					// ContentProfile supported, and unknown names are skipped.
					if (option.Name.Equals("video", StringComparison.OrdinalIgnoreCase))
					{
						profile = content.Video;
					}
					else if (option.Name.Equals("image", StringComparison.OrdinalIgnoreCase))
					{
						profile = content.Image;
					}
					else if (option.Name.Equals("text", StringComparison.OrdinalIgnoreCase))
					{
						profile = content.Text;
					}
					else if (option.Name.Equals("audio", StringComparison.OrdinalIgnoreCase))
					{
						profile = content.Audio;
					}
					else if (option.Name.Equals("videoInput", StringComparison.OrdinalIgnoreCase))
					{
						profile = content.VideoInput;
					}
					else if (option.Name.Equals("widget", StringComparison.OrdinalIgnoreCase))
					{
						profile = content.Widget;
					}
					else
					{
						continue;
					}
					profile.Supported = true;

					// With several filter elements only the last one is kept.
					XmlNodeList filterNodes = option.SelectNodes("ad:filter", xns);
					foreach (XmlNode filterNode in filterNodes)
					{
						string extension = string.Empty;
						string description = string.Empty;
						foreach (XmlNode optionNode in filterNode.ChildNodes)
						{
							if (optionNode.Name.Equals("extension", StringComparison.OrdinalIgnoreCase))
							{
								extension = optionNode.InnerText;
							}
							else if (optionNode.Name.Equals("description", StringComparison.OrdinalIgnoreCase))
							{
								description = optionNode.InnerText;
							}
						}
						profile.Filter = new FileType(extension, description);
					}

					XmlNodeList optionNodes = option.SelectNodes("ad:option", xns);
					foreach (XmlNode optionNode in optionNodes)
					{
						// Cleared per option element, so only the last option element's entries
						// survive.
						profile.Options.Clear();

						XmlNodeList childNodes = optionNode.SelectNodes("ad:*", xns);
						foreach (XmlNode childNode in childNodes)
						{
							ContentOption contentOption;
							if (childNode.Name.Equals("duration", StringComparison.OrdinalIgnoreCase))
							{
								contentOption = ContentOption.Duration;
							}
							else if (childNode.Name.Equals("fit", StringComparison.OrdinalIgnoreCase))
							{
								contentOption = ContentOption.Fit;
							}
							else if (childNode.Name.Equals("textEffect", StringComparison.OrdinalIgnoreCase))
							{
								contentOption = ContentOption.TextEffect;
							}
							else if (childNode.Name.Equals("transition", StringComparison.OrdinalIgnoreCase))
							{
								contentOption = ContentOption.Transition;
							}
							else if (childNode.Name.Equals("textToWidget", StringComparison.OrdinalIgnoreCase))
							{
								contentOption = ContentOption.TextToWidget;
							}
							else
							{
								continue;
							}
							if (profile.Options.ContainsKey(contentOption))
							{
								// Every option child needs an enabled attribute; it counts as true
								// only when it equals "true" ignoring case, and a repeated child
								// overrides the earlier one.
								profile.Options[contentOption] = childNode.Attributes["enabled"].Value.Equals("true", StringComparison.OrdinalIgnoreCase);
							}
							else
							{
								profile.Options.Add(contentOption, childNode.Attributes["enabled"].Value.Equals("true", StringComparison.OrdinalIgnoreCase));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Groups modules by their parent element name (network, cf, usb or smil) and keys each by
		/// its own element name. Groups and modules already in mGroup, such as ones cloned from the
		/// family, are updated in place, while new ones start disabled. Enabled changes only when
		/// the attribute is present.
		/// </summary>
		private void _read_module_group(XmlNode node, XmlNamespaceManager xns, Dictionary<string, ModuleGroup> mGroup)
		{
			XmlNodeList moduleNodes = node.SelectNodes("ad:network/ad:*|ad:cf/ad:*|ad:usb/ad:*|ad:smil/ad:*", xns);
			foreach (XmlNode moduleNode in moduleNodes)
			{
				if (!mGroup.ContainsKey(moduleNode.ParentNode.Name))
				{
					mGroup.Add(moduleNode.ParentNode.Name, new ModuleGroup(moduleNode.ParentNode.Name));
				}

				ModuleGroup group = mGroup[moduleNode.ParentNode.Name];
				if (!group.MutableModules.ContainsKey(moduleNode.Name))
				{
					group.MutableModules.Add(moduleNode.Name, new Module(moduleNode.Name));
				}
				
				Module m = group.MutableModules[moduleNode.Name];

				XmlAttribute moduleEnableAttr = moduleNode.Attributes["enabled"];
				if (moduleEnableAttr != null)
				{
					m.Enabled = moduleEnableAttr.Value.Equals("true", StringComparison.OrdinalIgnoreCase);
				}

				if (moduleNode.ParentNode.Name.Equals("network", StringComparison.OrdinalIgnoreCase))
				{
					// Only network modules read requiredVersion; the last element that
					// DeviceVersion.Parse accepts wins, and a null result keeps the previous
					// value.
					foreach (var node2 in moduleNode.SelectNodes("ad:requiredVersion", xns))
					{
						XmlNode node3 = (XmlNode)node2;
						ZennoLix.Device.DeviceVersion required_version = ZennoLix.Device.DeviceVersion.Parse(node3.InnerText);
						if (required_version != null)
						{
							m.RequiredVersion = required_version;
						}
					}
				}
				// Only a module named upgrade reads firmware elements, and the last one wins.
				if (moduleNode.Name.Equals("upgrade", StringComparison.OrdinalIgnoreCase))
				{
					XmlNodeList firmwareNodes = moduleNode.SelectNodes("ad:firmware", xns);
					foreach (XmlNode firmwareNode in firmwareNodes)
					{
						string extension = string.Empty;
						string description = string.Empty;
						foreach (XmlNode optionNode in firmwareNode.ChildNodes)
						{
							if (optionNode.Name.Equals("extension", StringComparison.OrdinalIgnoreCase))
							{
								extension = optionNode.InnerText;
							}
							else if (optionNode.Name.Equals("description", StringComparison.OrdinalIgnoreCase))
							{
								description = optionNode.InnerText;
							}
						}
						m.Firmware = new FileType(extension, description);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Created with the type, so Instance always returns this object, which is empty before
		/// Initialize.
		/// </summary>
		static PlayerProfilePool m_Instance = new PlayerProfilePool();
	}

	public class Profile
	{
		#region Instance Data

		DeviceType m_InternalType;

		Guid m_FamilyUuid;
		/// <summary>
		/// Number of whole bytes the configured prefix covers; the rest of FamilyUuid is zero
		/// padding.
		/// </summary>
		int m_FamilyUuidPrefixByteCount;
		List<string> m_CompatibleModel;
		bool m_IsDefaultType;
		bool m_PhaseOut;

		Interactive m_Interactive;

		Layout m_Layout;

		Content m_Content;

		Dictionary<string, ModuleGroup> m_Groups;
		public Dictionary<string, Module> Settings;

		#endregion

		#region Properties

		public DeviceType InternalType
		{
			get { return m_InternalType; }
		}

		public Guid FamilyUuid
		{
			get { return m_FamilyUuid; }
		}

		public int FamilyUuidPrefixByteCount
		{
			get { return m_FamilyUuidPrefixByteCount; }
		}

		public ReadOnlyCollection<string> CompatibleModels
		{
			get { return m_CompatibleModel.AsReadOnly(); }
		}

		public bool IsFamilyDefault
		{ get { return m_IsDefaultType; } }

		public bool IsPhaseOut
		{
			get { return m_PhaseOut; }
		}

		public Interactive Interactive
		{
			get { return m_Interactive; }
		}

		public Layout Layout
		{
			get { return m_Layout; }
		}

		public Content Content
		{
			get { return m_Content; }
		}

		internal Dictionary<string, ModuleGroup> MutableModuleGroup
		{
			get { return m_Groups; }
		}

		public ReadOnlyCollection<ModuleGroup> ModuleGroups
		{
			get
			{
				return new List<ModuleGroup>(m_Groups.Values).AsReadOnly();
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Accepts uuidprefix as the leading part of 8-4-4-4-12 UUID text: at most 36 characters,
		/// hyphens exactly at indexes 8, 13, 18 and 23, hex digits elsewhere. For example,
		/// "0a1b2c3d-4e" has 10 hex digits and is padded to "0a1b2c3d-4e00-0000-0000-000000000000",
		/// giving a byte count of 5.
		/// </summary>
		public Profile(string uuidprefix, DeviceType devicetype, string[] models, bool isDefaultType, bool isPhaseOut, Content familyContent, Dictionary<string, ModuleGroup> familyModuleGroup)
		{
			for (int i = 0; i < uuidprefix.Length; i++)
			{
				if (i > 35)
				{
					throw new ArgumentException();
				}
				switch (i)
				{
					case 8:
					case 13:
					case 18:
					case 23:
						if (uuidprefix[i] != '-')
						{
							throw new ArgumentException();
						}
						break;
					default:
						if ((uuidprefix[i] < '0' || uuidprefix[i] > '9') &&
							(uuidprefix[i] < 'A' || uuidprefix[i] > 'F') &&
							(uuidprefix[i] < 'a' || uuidprefix[i] > 'f'))
						{
							throw new ArgumentException();
						}
						break;
				}
			}
			// An odd digit count would end on half a byte, so it is rejected.
			if (uuidprefix.Replace("-", "").Length % 2 != 0)
			{
				throw new ArgumentException();
			}
			
			StringBuilder sb = new StringBuilder(uuidprefix);
			for (int i = uuidprefix.Length; i < 36; i++)
			{
				sb.Append(
					(i == 8) || (i == 13) || (i == 18) || (i == 23) ? "-" : "0"
					);
			}
			m_FamilyUuid = new Guid(sb.ToString());
			m_InternalType = devicetype;
			m_FamilyUuidPrefixByteCount = uuidprefix.Replace("-", "").Length / 2;
            m_CompatibleModel = new List<string>();
			m_CompatibleModel.AddRange(models);
			m_IsDefaultType = isDefaultType;
			m_PhaseOut = isPhaseOut;
			m_Interactive = new Interactive();
			m_Layout = new Layout();
			// Clone is shallow, so the ContentProfile objects stay shared with the family Content
			// until Append swaps a reference; module groups are copied group by group instead.
			m_Content = familyContent.Clone();
			m_Groups = PlayerProfilePool.CloneModuleGroupDictionary(familyModuleGroup);
        }

		#endregion
	}

	public class Interactive
	{
		int m_GpioButtonCount;
		bool m_BreakVideo;

		public int GpioButtonCount
		{
			get { return m_GpioButtonCount; }
			internal set { m_GpioButtonCount = value; }
		}

		public bool BreakVideo
		{
			get { return m_BreakVideo; }
			internal set { m_BreakVideo = value; }
		}
	}

	public class Layout
	{
		List<LayoutSize> m_Sizes;

		/// <summary>
		/// Initialize clears and fills this list directly; Sizes wraps the same list, so readers
		/// see those changes.
		/// </summary>
		internal List<LayoutSize> MutableSizes
		{
			get { return m_Sizes; }
		}

		public ReadOnlyCollection<LayoutSize> Sizes
		{
			get { return m_Sizes.AsReadOnly(); }
		}

		public Layout()
		{
			m_Sizes = new List<LayoutSize>();
		}
	}

	public class LayoutSize
	{
		#region Instance Data

		string m_Description;
		Size m_Size;
		int m_ScreenRotation;

		List<Guid> m_TemplateUuids;

		#endregion

		#region Public Properties

		public string Description
		{
			get { return m_Description; }
		}

		public Size Size
		{
			get { return m_Size; }
		}

		public int ScreenRotation
		{
			get { return m_ScreenRotation; }
		}

		public ReadOnlyCollection<Guid> TemplateUuids
		{
			get { return m_TemplateUuids.AsReadOnly(); }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// A null description becomes empty, and a repeated template GUID is kept once in
		/// first-seen order.
		/// </summary>
		public LayoutSize(string description, int width, int height, int screenRotation, Guid[] templates)
		{
			if (description == null)
			{
				description = string.Empty;
			}
            m_Description = description;
			m_Size = new Size(width, height);
			m_TemplateUuids = new List<Guid>();
			m_ScreenRotation = screenRotation;
			foreach (Guid uuid in templates)
			{
				if (!m_TemplateUuids.Contains(uuid))
				{
					m_TemplateUuids.Add(uuid);
				}
			}
		}

		#endregion
	}

	public class Content
	{
		int m_Maximum;

		ContentProfile m_Video;
		ContentProfile m_Image;
		ContentProfile m_Text;
		ContentProfile m_Audio;
		ContentProfile m_VideoInput;
		ContentProfile m_Widget;

		public int Maximum
		{
			get { return m_Maximum; }
			internal set{ m_Maximum = value; }
		}

		public ContentProfile Video
		{
			get { return m_Video; }
		}

		public ContentProfile Image
		{
			get { return m_Image; }
		}

		public ContentProfile Text
		{
			get { return m_Text; }
		}

		public ContentProfile Audio
		{
			get { return m_Audio; }
		}

		public ContentProfile VideoInput
		{
			get { return m_VideoInput; }
		}

		public ContentProfile Widget
		{
			get { return m_Widget; }
		}

		/// <summary>
		/// Every content type starts unsupported with no options until parsing marks it.
		/// </summary>
		public Content()
		{
			m_Maximum = 0;
			m_Video = new ContentProfile(PlayitemType.Video);
			m_Image = new ContentProfile(PlayitemType.Image);
			m_Text = new ContentProfile(PlayitemType.Text);
			m_Audio = new ContentProfile(PlayitemType.Audio);
			m_VideoInput = new ContentProfile(PlayitemType.VideoInput);
			m_Widget = new ContentProfile(PlayitemType.Widget);
		}

		/// <summary>
		/// MemberwiseClone copies references only, so the clone shares its ContentProfile objects
		/// with the original.
		/// </summary>
		public Content Clone()
		{
			return (Content)this.MemberwiseClone();
		}

		/// <summary>
		/// Fills only the types not yet supported here, taking the other Content's profile object
		/// itself rather than a copy; Maximum is left unchanged.
		/// </summary>
		public void Append(Content content)
		{
			if (!m_Video.Supported)
			{
				m_Video = content.Video;
			}
			if (!m_Image.Supported)
			{
				m_Image = content.Image;
			}
			if (!m_Text.Supported)
			{
				m_Text = content.Text;
			}
			if (!m_Audio.Supported)
			{
				m_Audio = content.Audio;
			}
			if (!m_VideoInput.Supported)
			{
				m_VideoInput = content.VideoInput;
			}
			if (!m_Widget.Supported)
			{
				m_Widget = content.Widget;
			}
		}
	}

	public class ContentProfile
	{
		PlayitemType m_Type;

		Dictionary<ContentOption, bool> m_Options;

		FileType m_Filter;

		bool m_Supported;

		public PlayitemType Type
		{
			get { return m_Type; }
		}

		public FileType Filter
		{
			get { return m_Filter; }
			internal set { m_Filter = value; }
		}

		public bool Supported
		{
			get { return m_Supported; }
			internal set { m_Supported = value; }
		}

		internal Dictionary<ContentOption, bool> Options
		{
			get { return m_Options; }
		}

		/// <summary>
		/// Returns false both for a disabled option and for one the configuration never mentioned.
		/// </summary>
		public bool GetOption(ContentOption option)
		{
			if (!m_Options.ContainsKey(option))
			{
				return false;
			}
			return m_Options[option];
		}

		public ContentProfile(PlayitemType type)
		{
			m_Type = type;
			m_Options = new Dictionary<ContentOption, bool>();
			m_Filter = FileType.Empty;
		}
	}

	public class ModuleGroup
	{
		string m_Name;
		Dictionary<string, Module> m_Modules;

		public string Name
		{
			get { return m_Name; }
		}

		public ReadOnlyCollection<Module> Modules
		{
			get { return new List<Module>(m_Modules.Values).AsReadOnly(); }
		}

		public Dictionary<string, Module> MutableModules
		{
			get { return m_Modules; }
		}

		public ModuleGroup(string name)
		{
			m_Name = name;
			m_Modules = new Dictionary<string, Module>();
		}

		/// <summary>
		/// Builds a fresh module dictionary with cloned modules, so adding modules to the copy or
		/// changing its flags leaves the original alone.
		/// </summary>
		public ModuleGroup Clone()
		{
			ModuleGroup retvalue = new ModuleGroup(m_Name);
			foreach (KeyValuePair<string, Module> pair in m_Modules)
			{
				retvalue.MutableModules.Add(pair.Key, pair.Value.Clone());
			}
			return retvalue;
		}
	}

	public class Module
	{
		string m_Name;
		bool m_Enabled;
		ZennoLix.Device.DeviceVersion m_RequiredVersion;
		FileType m_Firmware;

		public string Name
		{
			get { return m_Name; }
		}

		public bool Enabled
		{
			get { return m_Enabled; }
			internal set { m_Enabled = value; }
		}
		
		public ZennoLix.Device.DeviceVersion RequiredVersion
		{
			get { return m_RequiredVersion; }
			internal set { m_RequiredVersion = value; }
		}

		public FileType Firmware
		{
			get { return m_Firmware; }
			// A null value is ignored, so Firmware never becomes null after construction.
			internal set { if (value != null) { m_Firmware = value; } }
		}

		public Module(string name)
		{
			m_Name = name;
			m_Enabled = false;
			m_RequiredVersion = ZennoLix.Device.DeviceVersion.Empty;
			m_Firmware = FileType.Empty;
		}

		public override string ToString()
		{
			if (m_Enabled)
			{
				return "Enabled";
			}
			return "Disabled";
		}

		/// <summary>
		/// Shallow copy: RequiredVersion and Firmware references are shared with the original.
		/// </summary>
		public Module Clone()
		{
			return (Module)this.MemberwiseClone();
		}
	}

	public class FileType
	{
		string m_Filter;
		string m_Description;

		/// <summary>
		/// Single instance returned by Empty and used as the default filter and firmware.
		/// </summary>
		static readonly FileType c_Empty = new FileType(string.Empty, string.Empty);

		public static FileType Empty
		{
			get { return c_Empty; }
		}

		public string Filter
		{
			get { return m_Filter; }
		}

		public string Description
		{
			get { return m_Description; }
		}

		public FileType(string filter, string description)
		{
			this._init(filter, description);
		}

		/// <summary>
		/// Null arguments are stored as empty strings, so Filter and Description are never null.
		/// </summary>
		private void _init(string filter, string description)
		{
			if (filter == null)
			{
				filter = string.Empty;
			}
			if (description == null)
			{
				description = string.Empty;
			}
			m_Filter = filter;
			m_Description = description;
		}

		public override string ToString()
		{
			return base.ToString();
		}
	}
}
