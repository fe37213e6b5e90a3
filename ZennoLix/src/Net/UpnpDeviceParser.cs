/*
 * Fetches a UPnP device description over HTTP and maps it onto plain serializable classes.
 * UpnpDeviceParser.Parse gets the body through Http.TryGet and loads it into an XmlDocument. It
 * then hands the document text to an XmlSerializer for SAUpnpDeviceDescription, whose nested
 * UpnpRawVersion and UpnpRawDevice receive the specVersion and device elements. After that, Parse
 * stamps the XmlIgnore fields with the request's host, port, original URI text and the time value
 * TryGet returned. Those fields are therefore filled only on descriptions produced by Parse.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Xml.Serialization;

namespace ZennoLix.Net
{
	/// <summary>
	/// Each property maps to one child element of the description's device element; an element
	/// missing from the document leaves its property null.
	/// </summary>
	[XmlRootAttribute("device")]
	public class UpnpRawDevice
	{
		[XmlElement("deviceType", IsNullable = true)]
		public string DeviceType { get; set; }

		[XmlElement("friendlyName", IsNullable = true)]
		public string FriendlyName { get; set; }

		[XmlElement("manufacturer")]
		public string Manufacturer { get; set; }

		[XmlElement("manufacturerURL", IsNullable = true)]
		public string ManufacturerURL { get; set; }

		[XmlElement("modelDescription", IsNullable = true)]
		public string ModelDescription { get; set; }

		[XmlElement("modelName", IsNullable = true)]
		public string ModelName { get; set; }

		[XmlElement("modelURL", IsNullable = true)]
		public string ModelURL { get; set; }

		[XmlElement("modelNumber", IsNullable = true)]
		public string ModelNumber { get; set; }

		[XmlElement("serialNumber", IsNullable = true)]
		public string SerialNumber { get; set; }

		[XmlElement("UDN", IsNullable = true)]
		public string UDN { get; set; }

		[XmlElement("UPC", IsNullable = true)]
		public string UPC { get; set; }

		[XmlElement("presentationURL", IsNullable = true)]
		public string PresentationURL { get; set; }
	}

	/// <summary>
	/// Both numbers are ints, so non-numeric text in either element makes Deserialize throw
	/// InvalidOperationException, which Parse turns into null.
	/// </summary>
	[XmlRootAttribute("specVersion")]
	public class UpnpRawVersion
	{
		[XmlElement("major")]
		public int MajorVersion { get; set; }

		[XmlElement("minor")]
		public int MinorVersion { get; set; }
	}

	[XmlRootAttribute("root")]
	public class SAUpnpDeviceDescription
	{
		/// <summary>
		/// Holds the URLBase text exactly as written; nothing parses or checks it.
		/// </summary>
		[XmlElement("URLBase")]
		public string IP { get; set; }

		[XmlElement("specVersion")]
		public UpnpRawVersion SpecVersion { get; set; }

		[XmlElement("device")]
		public UpnpRawDevice Device { get; set; }

		/// <summary>
		/// The XmlIgnore members are never read from XML, and their internal setters are written by
		/// Parse after deserialization.
		/// </summary>
		[XmlIgnore]
		public DateTime FetchedTime { get; internal set; }

		[XmlIgnore]
		public string Host { get; internal set; }

		[XmlIgnore]
		public int Port { get; internal set; }

		[XmlIgnore]
		public string OriginalFileUri { get; internal set; }

		/// <summary>
		/// Returns the text between the first '(' and the last ')'. For "Player (Lobby)", l_idx is
		/// 8 and r_idx is 13, giving "Lobby". With no ')' or a ')' before the '(' the length is
		/// negative, and the caught exception yields an empty string. With no '(' l_idx is 0, so
		/// the text before the last ')' comes back.
		/// </summary>
		public string IANickname
		{
			get
			{
				try
				{
					if (this.Device != null && !string.IsNullOrEmpty(this.Device.FriendlyName))
					{
						int l_idx = this.Device.FriendlyName.IndexOf('(') + 1;
						int r_idx = this.Device.FriendlyName.LastIndexOf(')');
						return this.Device.FriendlyName.Substring(l_idx, r_idx - l_idx);
					}
					return string.Empty;
				}
				catch (ArgumentOutOfRangeException)
				{
					return string.Empty;
				}
			}
		}
	}

	public static class UpnpDeviceParser
	{
		/// <summary>
		/// Returns null when the URI is null, the HTTP fetch does not return OK, the XML is
		/// malformed or does not fit the description types, or the URI has no host.
		/// </summary>
		public static SAUpnpDeviceDescription Parse(Uri uri)
		{
			SAUpnpDeviceDescription description = null;
			string xml;
			DateTime modified;
			if (uri == null)
			{
				return null;
			}
			// Any status other than OK ends the call with null; an empty body fails to load below.
			xml = string.Empty;
			modified = DateTime.MinValue;
			if (HttpStatusCode.OK != Http.TryGet(uri, string.Empty, 2000, 2, ref xml, ref modified))
			{
				return null;
			}
			try
			{
				description = new SAUpnpDeviceDescription();

				XmlDocument xml2 = new XmlDocument();
				// With no resolver, XmlDocument does not fetch external DTDs or entities named in
				// the downloaded text.
				xml2.XmlResolver = null;
				// The default namespace means only elements in the UPnP device namespace match; a
				// root in another namespace makes Deserialize throw InvalidOperationException.
				XmlSerializer serializer = new XmlSerializer(typeof(SAUpnpDeviceDescription), "urn:schemas-upnp-org:device-1-0");

				// Loading first surfaces malformed text as XmlException, before the serializer
				// reads the document's InnerXml.
				xml2.LoadXml(xml);
				using (StringReader reader = new StringReader(xml2.InnerXml))
				{
					description = (SAUpnpDeviceDescription)serializer.Deserialize(reader);
				}

				// This check runs after the fetch and deserialization, so a URI without a host
				// still pays for both before null is returned.
				if (string.IsNullOrEmpty(uri.Host) || string.IsNullOrEmpty(uri.OriginalString))
				{
					return null;
				}
				description.Host = uri.Host;
				description.Port = uri.Port;
				description.OriginalFileUri = uri.OriginalString;

				// Takes whatever Http.TryGet wrote into modified, or DateTime.MinValue if it left
				// it unchanged.
				description.FetchedTime = modified;
				return description;
			}
			catch (NullReferenceException)
			{
				return null;
			}
			catch (XmlException)
			{
				return null;
			}
			catch (InvalidOperationException)
			{
				return null;
			}
		}
	}
}
