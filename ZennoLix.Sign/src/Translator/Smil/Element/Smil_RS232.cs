using System.Collections.Generic;
using System.Xml.Serialization;
using ZennoLix.Sign.RS232;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    /// <summary>
    /// The x-rs232 element of the metadata: the serial settings the player uses by default and one
    /// control per command. A media element ref src="adapi:x-rs232" with param control=&lt;id&gt;
    /// sends the command of that control.
    /// </summary>
    public class Smil_RS232
    {
        private List<Smil_RS232_Control> _controls = new List<Smil_RS232_Control>();

        /// <summary>
        /// Written as the rate itself, e.g. "9600".
        /// </summary>
        [XmlAttribute("baudrate")]
        public RS232_BaudRate DefaultBaudrate { get; set; }

        [XmlAttribute("repeatCount")]
        public int DefaultRepeatCout { get; set; }

        /// <summary>
        /// Milliseconds between repeats.
        /// </summary>
        [XmlAttribute("repeatInterval")]
        public double DefaultRepeatInterval { get; set; }

        [XmlElement("control")]
        public Smil_RS232_Control[] Controls
        {
            get { return _controls.ToArray(); }
            set { }
        }

        public void Add(Smil_RS232_Control control)
        {
            _controls.Add(control);
        }
    }

    /// <summary>
    /// One serial command: its id, the bytes to send (the element text, read as text or as hex
    /// digits after dataFormat), the line end sent after it, and how often it is repeated.
    /// </summary>
    public class Smil_RS232_Control
    {
        [XmlAttribute("xml:id")]
        public string Id { get; set; }

        [XmlAttribute("dataFormat")]
        public RS232_DataFormat DataFormat { get; set; }

        [XmlAttribute("sendEOL")]
        public RS232_EOL SendEOL { get; set; }

        [XmlAttribute("repeatCount")]
        public int RepeatCount { get; set; }

        [XmlAttribute("repeatInterval")]
        public double RepeatInterval { get; set; }

        [XmlText]
        public string Command { get; set; }

        internal Smil_RS232_Control()
        {
        }

        public Smil_RS232_Control(string id, string command, RS232_DataFormat dataFormat, RS232_EOL sendEOL, int repeatCount, double repeatInterval)
        {
            Id = id;
            Command = command;
            DataFormat = dataFormat;
            SendEOL = sendEOL;
            RepeatCount = repeatCount;
            RepeatInterval = repeatInterval;
        }
    }
}
