/*
 * A record of a known player that XmlSerializer writes with uuid, model, host, port and addtime as
 * attributes and name and password as child elements.
 */
using System;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;

namespace ZennoLix.Sign.Manager
{
	public class PlayerHistoryItem
	{
		[XmlAttribute("uuid")]
		public string Uuid { get; set;}

		[XmlAttribute("model")]
		public string ModelName { get; set;}

		[XmlAttribute("host")]
		public string Host { get; set; }

		[XmlAttribute("port")]
		public int Port { get; set; }

		[XmlAttribute("addtime")]
		public string ManualAddTime { get; set; }
		[XmlElement("name", typeof(String))]
		public string Name { get; set; }

		[XmlElement("password", typeof(String))]
		public string Password { get; set; }

		/// <summary>
		/// XmlSerializer needs this parameterless constructor to read records back.
		/// </summary>
		public PlayerHistoryItem()
		{
		}

		public PlayerHistoryItem(Guid id, string host, int port, string name, string modelName)
		{
			Uuid = id.ToString();
			Host = host;
			Port = port;
			Name = name;
			ModelName = modelName;
		}

		public PlayerHistoryItem(Guid id, string host, int port, string name, string modelName, string password) : this(id, host, port, name, modelName)
		{
			Password = password;
		}

		public PlayerHistoryItem(Guid id, string host, int port, string name, string modelName, DateTime addTime) : this(id, host, port, name, modelName)
		{
			// Stored as twelve digits running from year to minute, with no seconds or time zone.
			// The other constructors leave it null.
			ManualAddTime = addTime.ToString("yyyyMMddHHmm");
		}
	}
}
