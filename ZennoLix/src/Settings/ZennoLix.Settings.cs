/*
 * Stores two kinds of application data in XML files for subclasses to expose: most-recent lists
 * and named settings. RecentBase keeps the items of all lists in one list with the newest first,
 * filters that list by list name, and limits each list by the MaxItems of its RecentDescription.
 * Lists must be registered through InitWithDescription before SetFile loads the file, since
 * loading reads only registered names. SettingsBase splits names into fixed settings, which are
 * never changed or saved, and variable settings, which can be set, reset to their defaults, saved
 * and reloaded. Both Save methods rewrite the whole file and return silently when opening it
 * raises an IOException.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Text;

namespace ZennoLix.Settings
{
	/// <summary>
	/// Names one recent list and its size limit; a limit of zero or less means the list is
	/// unlimited.
	/// </summary>
	public sealed class RecentDescription
	{
		string m_Name = string.Empty; public string Name { get { return m_Name; } }
		int m_MaxItems; public int MaxItems { get { return m_MaxItems; } }

		public RecentDescription(string name, int max)
		{
			m_Name = name;
			m_MaxItems = max;
		}
	}

	public class RecentBase
	{
		/// <summary>
		/// One entry of a list: the list name, the remembered value and free-form string metadata.
		/// </summary>
		sealed class RecentItem
		{
			string m_Name = string.Empty; public string Name { get { return m_Name; } }
			string m_Value = string.Empty; public string Value { get { return m_Value; } }
			Dictionary<string, string> m_Meta = new Dictionary<string,string>(); public Dictionary<string, string> Meta { get { return m_Meta; } }

			public RecentItem(string name, string value)
			{
				m_Name = name;
				m_Value = value;
			}

			public string GetMeta(string name)
			{
				if (m_Meta.ContainsKey(name))
					return m_Meta[name];
				else
					return string.Empty;
			}

			public void SetMeta(string name, string value)
			{
				if ( m_Meta.ContainsKey(name) )
					m_Meta[name] = value;
				else
					m_Meta.Add( name, value );
			}

			public override string ToString()
			{
				return m_Value;
			}
		}

		FileInfo m_File;
		/// <summary>
		/// Serializes Save calls; the item list itself is read and changed without this lock.
		/// </summary>
		object m_FileLock = new object();
		/// <summary>
		/// Holds the items of every list, newest first; Add inserts at index 0, and Save and _load
		/// keep this order in the file.
		/// </summary>
		List<RecentItem> m_Items = new List<RecentItem>();
		Dictionary<string, RecentDescription> m_RecentObjects = new Dictionary<string,RecentDescription>();

		string m_XmlNameSpace = string.Empty;

		protected RecentBase()
		{
		}

		/// <summary>
		/// Each name may be registered once; a repeated name makes Dictionary.Add throw.
		/// </summary>
		protected void InitWithDescription(RecentDescription[] objects)
		{
			foreach (RecentDescription obj in objects)
			{
				m_RecentObjects.Add(obj.Name, obj);
			}
		}
	
		protected void SetFile(string xmlfile, string xmlNameSpace)
		{
			m_File = new FileInfo(xmlfile);
			m_XmlNameSpace = xmlNameSpace;
			// Loading happens right away, so the lists must already be registered.
			_load();
		}

		private void _load()
		{
			if ( !m_File.Exists )
				return;
			
			XmlDocument docXml = new XmlDocument();
			docXml.Load(m_File.FullName);
			XmlNamespaceManager xnsmgr = new XmlNamespaceManager(docXml.NameTable);
			xnsmgr.AddNamespace("ar", m_XmlNameSpace);
			foreach (RecentDescription desc in m_RecentObjects.Values)
			{
				int n = 0;
				// The query binds the "ar" prefix to the given namespace, so elements in any other
				// namespace are not found; every child element of a list counts as an item.
				foreach (XmlNode nodeItem in docXml.SelectNodes("/ar:recent/ar:" + desc.Name + "/*", xnsmgr))
				{
					RecentItem item = new RecentItem(desc.Name, ZennoLix.Utility.Xml.GetXmlNodeAttributeString(nodeItem, "value"));
					foreach (XmlNode nodeMeta in nodeItem.SelectNodes("ar:meta", xnsmgr))
					{
						item.SetMeta( nodeMeta.Attributes["name"].Value, nodeMeta.Attributes["value"].Value );
					}
					m_Items.Add( item );
					++ n;
					// A MaxItems of zero or less loads every item.
					if ( desc.MaxItems > 0 && n > desc.MaxItems )
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Writes each registered list as an element holding item elements and their meta children,
		/// in m_Items order so the newest item is still first after a reload. Does nothing before
		/// SetFile.
		/// </summary>
		protected void Save()
		{
			if (m_File == null)
				return;

			lock (m_FileLock)
			{
				XmlTextWriter writer;
				try
				{
					writer = new XmlTextWriter(m_File.FullName, System.Text.Encoding.UTF8);
				}
				catch (IOException)
				{
					return;
				}
				writer.Formatting = Formatting.Indented;
				writer.Indentation = 2;
				writer.WriteStartDocument();
				writer.WriteStartElement("recent", m_XmlNameSpace);
				foreach (RecentDescription desc in m_RecentObjects.Values)
				{
					writer.WriteStartElement(desc.Name);
					foreach (RecentItem item in m_Items)
					{
						if (item.Name == desc.Name)
						{
							writer.WriteStartElement("item");
							writer.WriteAttributeString("value", item.Value);
							foreach (KeyValuePair<string, string> meta in item.Meta)
							{
								writer.WriteStartElement("meta");
								writer.WriteAttributeString("name", meta.Key);
								writer.WriteAttributeString("value", meta.Value);
								writer.WriteEndElement();
							}
							writer.WriteEndElement();
						}
					}
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Close();
			}
		}

		/// <summary>
		/// Re-adding an existing value keeps its metadata, which is copied here because the
		/// overload removes the old item.
		/// </summary>
		protected void Add(string name, string value)
		{
			Dictionary<string, string> metadata = null;
			for (int i = 0; i < m_Items.Count; ++i)
			{
				if (m_Items[i].Name == name && m_Items[i].Value == value)
				{
					metadata = new Dictionary<string, string>( m_Items[i].Meta );
					break;
				}
			}
			Add(name, value, metadata == null ? new Dictionary<string, string>() : metadata);
		}
	
		/// <summary>
		/// Ignores null arguments and unregistered list names, and moves the value to the front.
		/// With MaxItems 3 and A, B, C, adding D removes C and gives D, A, B; adding B to D, A, B
		/// gives B, D, A.
		/// </summary>
		protected void Add(string name, string value, Dictionary<string, string> metadata)
		{
			if (name == null || value == null)
				return;
			if (!m_RecentObjects.ContainsKey(name))
				return;

			_remove(name, value, 1);
			RecentItem item = new RecentItem(name, value);
			foreach (KeyValuePair<string, string> meta in metadata)
			{
				item.SetMeta(meta.Key, meta.Value);
			}
			m_Items.Insert(0, item);
		}

		protected void Remove(string name, string value)
		{
			_remove(name, value, 0);
		}

		/// <summary>
		/// Removes each item of the list that equals value, plus any item past MaxItems minus
		/// vacant; a vacant of 1 leaves room for one insert. count tracks only kept items, because
		/// it is decremented on removal and index is not advanced.
		/// </summary>
		private void _remove(string name, string value, int vacant)
		{
			if (name == null || value == null)
				return;
			if (!m_RecentObjects.ContainsKey(name))
				return;

			if (vacant < 0)
				vacant = 0;

			RecentDescription desc = m_RecentObjects[name];
			int index = 0;
			int count = 0;
			while (index < m_Items.Count)
			{
				if (m_Items[index].Name == name)
				{
					++ count;
					if ((desc.MaxItems > 0 && count > (desc.MaxItems - vacant)) || m_Items[index].Value == value) {
						m_Items.RemoveAt(index);
						-- count;
						continue;
					}
				}
				++ index;
			}
		}

		/// <summary>
		/// Only the first matching item changes; if nothing matches, nothing happens.
		/// </summary>
		protected void SetMeta(string name, string value, string metaName, string metaValue)
		{
			if (name == null || value == null || metaName == null || metaValue == null)
				return;

			for (int i = 0; i < m_Items.Count; ++i)
			{
				if (m_Items[i].Name == name && m_Items[i].Value == value)
				{
					m_Items[i].SetMeta(metaName, metaValue);
					break;
				}
			}
		}

		/// <summary>
		/// Returns the values of one list in stored order, newest first, or an empty array for null
		/// or unknown names.
		/// </summary>
		protected string[] GetItems(string name)
		{
			if (name == null)
				return new List<string>().ToArray();

			List<string> items = new List<string>();
			for (int i = 0; i < m_Items.Count; ++i)
			{
				if (m_Items[i].Name == name)
				{
					items.Add(m_Items[i].Value);
				}
			}
			return items.ToArray();
		}

		protected string GetItemMeta(string name, string value, string metaName)
		{
			if (name == null || value == null || metaName == null)
				return string.Empty;

			for (int i = 0; i < m_Items.Count; ++i)
			{
				if (m_Items[i].Name == name && m_Items[i].Value == value)
				{
					return m_Items[i].GetMeta(metaName);
				}
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Settings built from name and default pairs: fixed settings are read-only, while variable
	/// ones can change and be persisted.
	/// </summary>
	public class SettingsBase
	{
		FileInfo m_VarSettingsFile;
		Dictionary<string, string> m_FixSettings = new Dictionary<string,string>();
		Dictionary<string, string> m_VarSettings = new Dictionary<string, string>();
		Dictionary<string, string> m_DefaultValue = new Dictionary<string, string>();
		object m_Lock = new Object();

		protected SettingsBase()
		{
		}

		/// <summary>
		/// Takes a flat array of name, default, name, default and so on. Empty names, an unpaired
		/// last name and repeated names are skipped. It runs only while no settings exist, so it
		/// must be called before InitVarSettings.
		/// </summary>
		protected void InitFixSettings(string[] nameDefaultValueArray)
		{
			if ( m_FixSettings.Count == 0 && m_VarSettings.Count == 0 )
			{
				for (int i = 0; i < nameDefaultValueArray.Length; i += 2)
				{
					if (nameDefaultValueArray[i].Length > 0 && nameDefaultValueArray.Length > i + 1 && !m_FixSettings.ContainsKey(nameDefaultValueArray[i]))
					{
						m_DefaultValue.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
						m_FixSettings.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
					}
				}
			}
		}

		/// <summary>
		/// Uses the same pairing as InitFixSettings. It runs only while no variable settings exist
		/// and skips names that are already fixed, so a fixed value always wins.
		/// </summary>
		protected void InitVarSettings(string[] nameDefaultValueArray)
		{
			if (m_VarSettings.Count == 0)
			{
				for (int i = 0; i < nameDefaultValueArray.Length; i += 2)
				{
					if (nameDefaultValueArray[i].Length > 0 && nameDefaultValueArray.Length > i + 1 && !m_VarSettings.ContainsKey(nameDefaultValueArray[i]) && !m_FixSettings.ContainsKey(nameDefaultValueArray[i]))
					{
						m_DefaultValue.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
						m_VarSettings.Add(nameDefaultValueArray[i], nameDefaultValueArray[i + 1]);
					}
				}
			}
		}

		protected void SetVarSettingsFile(string file)
		{
			m_VarSettingsFile = new FileInfo(file);
		}

		/// <summary>
		/// Fixed settings are checked first; an unknown name gives an empty string.
		/// </summary>
		protected string GetValue(string name)
		{
			if (m_FixSettings.ContainsKey(name))
				return m_FixSettings[name];
			if (m_VarSettings.ContainsKey(name))
				return m_VarSettings[name];
			return string.Empty;
		}

		/// <summary>
		/// Returns false and changes nothing for fixed or unknown names.
		/// </summary>
		protected bool SetValue(string name, string value)
		{
			if (m_VarSettings.ContainsKey(name))
			{
				m_VarSettings[name] = value;
				return true;
			}
			return false;
		}

		protected void ResetValue(string name)
		{
			if (m_VarSettings.ContainsKey(name))
			{
				m_VarSettings[name] = m_DefaultValue[name];
			}
		}

		protected void Save()
		{
			if (m_VarSettingsFile == null)
				return;

			lock (m_Lock)
			{
				XmlTextWriter writer;
				try
				{
					// Creating the folder lets the first save to a new location open the file.
					m_VarSettingsFile.Directory.Create();
					writer = new XmlTextWriter(m_VarSettingsFile.FullName, System.Text.Encoding.UTF8);
				}
				catch (IOException)
				{
					return;
				}
				writer.Formatting = Formatting.Indented;
				writer.Indentation = 2;
				writer.WriteStartDocument();
				// Each variable setting becomes one child element named by its key, with the value
				// as its text.
				writer.WriteStartElement("settings");
				foreach (KeyValuePair<string, string> kv in m_VarSettings)
				{
					writer.WriteStartElement(kv.Key);
					writer.WriteString(kv.Value);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndDocument();
				writer.Close();
			}
		}

		/// <summary>
		/// Keeps the current values when the file is missing or is not well-formed XML. Only names
		/// registered by InitVarSettings are read, and any other element is ignored.
		/// </summary>
		protected void Load()
		{
			if (m_VarSettingsFile == null || !m_VarSettingsFile.Exists)
				return;

			XmlDocument docXml = new XmlDocument();
			try
			{
				docXml.Load(m_VarSettingsFile.FullName);
			}
			catch (XmlException)
			{
				return;
			}

			// Looping over a copy of the keys lets values be assigned without changing the
			// collection being enumerated.
			foreach (string key in new List<string>(m_VarSettings.Keys))
			{
				XmlNode node = docXml.SelectSingleNode("settings/" + key);
				if (node != null)
					m_VarSettings[key] = node.InnerText;
			}
		}
	}
}
