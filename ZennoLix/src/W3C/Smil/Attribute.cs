using System;

namespace W3C.Smil
{
	/// <summary>
	/// 座標。
	/// </summary>
	public enum Attribute
	{
		/// <summary>
		/// 左。
		/// </summary>
		[System.Xml.Serialization.XmlEnum("left")]
		Left,

		/// <summary>
		/// 上。
		/// </summary>
		[System.Xml.Serialization.XmlEnum("top")]
		Top
	}
}
