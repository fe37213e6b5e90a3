/*
 * Holds the on, off and value command strings for one command category. The category is fixed at
 * construction and only feeds the read-only ID properties, which are recomputed on every read.
 */
namespace ZennoLix.Sign.RS232
{
    #region using

    using System;

    #endregion using

    public class RS232Command
    {
        private RS232_CommandCategory _category;

        // 帶參數的建構式
        public RS232Command(RS232_CommandCategory category)
        {
            _category = category;
        }

        public String Cmd_On { get; set; }

        public String Cmd_Off { get; set; }

        public String Cmd_Value { get; set; }

        /// <summary>
        /// For the ScreenPower category this yields "ScreenPower.On".
        /// </summary>
        public String ID_On
        {
            get
            {
                return RS232Helper.GetCmdID(_category, RS232_CommandType.On);
            }
        }

        public String ID_Off
        {
            get
            {
                return RS232Helper.GetCmdID(_category, RS232_CommandType.Off);
            }
        }

        public String ID_Value
        {
            get
            {
                return RS232Helper.GetCmdID(_category, RS232_CommandType.Value);
            }
        }
    }
}
