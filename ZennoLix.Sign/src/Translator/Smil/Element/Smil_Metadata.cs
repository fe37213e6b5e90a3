/*
 * Maps a metadata element for XML serialization, with an "id" attribute and an optional "x-rs232"
 * child read into a Smil_RS232 object.
 */
using System.Xml.Serialization;

namespace ZennoLix.Sign.Translator.Smil.Element
{
	public partial class Smil_Metadata
	{
		#region 變數
		#region 公開變數
		#region 属性
		//取得或設定識別碼
		[XmlAttribute("id")]
		public string Id { get; set; }
		#endregion
		#endregion
		#endregion
	}

    public partial class Smil_Metadata
    {
        #region 初始化
        internal Smil_Metadata() { }
        internal Smil_Metadata(string id)
        {
            Id = id;
        }
        #endregion
    }

    public partial class Smil_Metadata
    {
        #region x-rs232
        /// <summary>
        /// When X_RS232 is null, XmlSerializer writes no x-rs232 element.
        /// </summary>
        [XmlElement("x-rs232", typeof(Smil_RS232))]
        public Smil_RS232 X_RS232 { get; set; }
        #endregion
    }
}
