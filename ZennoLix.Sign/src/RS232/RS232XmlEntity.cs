/*
 * Root object for the rs-232 element: a global section with baud rate and repeat defaults,
 * followed by one protocol element per RS232Protocol. The manager writes both parts but reads back
 * only Protocols.
 */
namespace ZennoLix.Sign.RS232
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    #endregion using

    public class RS232XmlGlobalSetting
    {
        [XmlElement("baudrate", typeof(RS232_BaudRate))]
        public RS232_BaudRate Baudrate { get; set; }
        [XmlElement("repeatCount")]
        public Int32 RepeatCount { get; set; }
        [XmlElement("repeatInterval")]
        public Double RepeatInterval { get; set; }
    }

    [Serializable(), XmlRoot("rs-232")]
    public class RS232XmlEntity
    {
        [XmlElement("global", typeof(RS232XmlGlobalSetting))]
        public RS232XmlGlobalSetting GlobalSetting { get; set; }

        [XmlElement("protocol", typeof(RS232Protocol))]
        public RS232Protocol[] Protocols
        {
            get
            {
                // Each read returns a fresh array copy, and a null assignment keeps the current
                // list, so Protocols is never null.
                return _protocols.ToArray();
            }
            set
            {
                if (value != null)
                {
                    _protocols = new List<RS232Protocol>(value);
                }
            }
        }
        private List<RS232Protocol> _protocols = new List<RS232Protocol>();

        public RS232XmlEntity()
        {
            this.GlobalSetting = new RS232XmlGlobalSetting();
        }
    }
}
