/*
 * Describes one RS-232 protocol: port settings, send and receive line endings, repeat settings,
 * bind targets and a table of commands per category. It serves as the XmlSerializer element for
 * each protocol entry. Only the screen-power on and off strings of that table reach XML, through
 * two properties that create the table entry on demand.
 */
namespace ZennoLix.Sign.RS232
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    #endregion using

    public class RS232Protocol : ICloneable
    {
        private RS232BindTarget _bindTarget;
        private Dictionary<RS232_CommandCategory, RS232Command> _commands;

        /// <summary>
        /// XmlSerializer cannot write a dictionary, so this stays ignored; its screen-power content
        /// travels through Command_Display_On and Command_Display_Off.
        /// </summary>
        [XmlIgnore()]
        public Dictionary<RS232_CommandCategory, RS232Command> Commands
        {
            get { return _commands; }
        }

        [XmlElement("bindTargets", typeof(RS232BindTarget))]
        public RS232BindTarget BindTargets
        {
            get
            {
                return _bindTarget;
            }
            set
            {
                // A null assignment cannot replace the existing instance, so the constructor's
                // object stays when null arrives.
                if (value != null)
                {
                    _bindTarget = value;
                }
            }
        }

        [XmlAttribute("built-in")]
        public Boolean IsBuiltIn { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// The constructor sets "New"; when the attribute is absent on read that value stays, and
        /// the manager treats it as a new protocol.
        /// </summary>
        [XmlAttribute("displayName")]
        public string DisplayName { get; set; }
        [XmlElement("baudrate", typeof(RS232_BaudRate))]
        public RS232_BaudRate BaudRate { get; set; }
        [XmlElement("parity", typeof(RS232_Parity))]
        public RS232_Parity Parity { get; set; }
        [XmlElement("dataFormat", typeof(RS232_DataFormat))]
        public RS232_DataFormat DataFormat { get; set; }
        [XmlElement("sendEOL", typeof(RS232_EOL))]
        public RS232_EOL SendEOL { get; set; }
        [XmlElement("recvEOL", typeof(RS232_EOL))]
        public RS232_EOL RecvEOL { get; set; }
        [XmlElement("databit", typeof(RS232_DataBits))]
        public RS232_DataBits Databits { get; set; }
        [XmlElement("stopbit", typeof(RS232_StopBits))]
        public RS232_StopBits Stopbits { get; set; }
        [XmlElement("repeatCount")]
        public int RepeatCount { get; set; }
        [XmlElement("repeatInterval")]
        public Double RepeatInterval { get; set; }
        [XmlElement("commandVideoOn")]
        public String Command_Display_On
        {
            get
            {
                if (!_commands.ContainsKey(RS232_CommandCategory.ScreenPower))
                {
                    // Returns null only when the ScreenPower entry has been taken out of Commands,
                    // since the constructor always creates it.
                    return null;
                }
                return _commands[RS232_CommandCategory.ScreenPower].Cmd_On;
            }
            set
            {
                if (!_commands.ContainsKey(RS232_CommandCategory.ScreenPower))
                {
                    // The first set of either screen-power property creates the command, so the
                    // constructor's two empty-string assignments make sure the entry exists.
                    _commands.Add(RS232_CommandCategory.ScreenPower, new RS232Command(RS232_CommandCategory.ScreenPower) { Cmd_On = value });
                }
                else
                {
                    _commands[RS232_CommandCategory.ScreenPower].Cmd_On = value;
                }
            }
        }
        [XmlElement("commandVideoOff")]
        public String Command_Display_Off
        {
            get
            {
                if (!_commands.ContainsKey(RS232_CommandCategory.ScreenPower))
                {
                    return null;
                }
                return _commands[RS232_CommandCategory.ScreenPower].Cmd_Off;
            }
            set
            {
                if (!_commands.ContainsKey(RS232_CommandCategory.ScreenPower))
                {
                    _commands.Add(RS232_CommandCategory.ScreenPower, new RS232Command(RS232_CommandCategory.ScreenPower) { Cmd_Off = value });
                }
                else
                {
                    _commands[RS232_CommandCategory.ScreenPower].Cmd_Off = value;
                }
            }
        }

        // default
        public static readonly RS232_BaudRate DEFAULT_BAUDRATE = RS232_BaudRate.Rate_9600;

        /// <summary>
        /// These defaults feed the constructor and the global section that the manager writes in
        /// GenerateXml.
        /// </summary>
        public static readonly Int32 DEFAULT_REPEAT_COUNT = 2;

        public static readonly Double DEFAULT_REPEAT_INTERVAL = 500.0;

        // 預設建構式
        public RS232Protocol()
        {
            // Both collections are created before any property setter runs, because the
            // Command_Display setters below write into _commands.
            _commands = new Dictionary<RS232_CommandCategory, RS232Command>();
            _bindTarget = new RS232BindTarget();
            // 一些預設值
            DisplayName = "New";
            IsBuiltIn = false;

            BaudRate = RS232_BaudRate.Rate_9600;
            Databits = RS232_DataBits.DATA_8;
            Parity = RS232_Parity.None;
            Stopbits = RS232_StopBits.Stop_1;

            DataFormat = RS232_DataFormat.ASCII;

            SendEOL = RS232_EOL.CR;
            RecvEOL = RS232_EOL.CR;

            this.Command_Display_On = String.Empty;
            this.Command_Display_Off = String.Empty;

            RepeatCount = DEFAULT_REPEAT_COUNT;
            RepeatInterval = DEFAULT_REPEAT_INTERVAL;
        }

        // 深層複製 IClonable 實作
        public Object Clone()
        {
            // Commands are rebuilt only through the two screen-power properties, so any other
            // category is lost.
            RS232Protocol clone = new RS232Protocol()
            {
                Name = this.Name,
                DisplayName = this.DisplayName,
                IsBuiltIn = this.IsBuiltIn,

                BaudRate = this.BaudRate,
                Parity = this.Parity,

                DataFormat = this.DataFormat,

                SendEOL = this.SendEOL,
                RecvEOL = this.RecvEOL,

                Databits = this.Databits,
                Stopbits = this.Stopbits,

                Command_Display_On = this.Command_Display_On,
                Command_Display_Off = this.Command_Display_Off,

                RepeatCount = this.RepeatCount,
                RepeatInterval = this.RepeatInterval,

                _bindTarget = (RS232BindTarget)_bindTarget.Clone(),
            };
            // The parameterless constructor runs first, so its defaults apply and are then
            // overwritten by the initializer; _bindTarget is set from RS232BindTarget.Clone
            // instead of being assigned directly.
            return clone;
        }

        // 取得特定命令
        public RS232Command GetCommand (RS232_CommandCategory category)
        {
            // The indexer throws KeyNotFoundException for a category with no entry; only
            // ScreenPower is created by the constructor.
            return _commands[category];
        }
    }
}
