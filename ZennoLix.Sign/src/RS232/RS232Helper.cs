/*
 * Builds a command ID by joining the enum names with a dot; for example, ScreenPower and On give
 * "ScreenPower.On".
 */
namespace ZennoLix.Sign.RS232
{
    #region using

    using System;

    #endregion using

    public static class RS232Helper
    {
        public static String GetCmdID (RS232_CommandCategory category, RS232_CommandType type)
        {
            return category.ToString() + "." + type.ToString();
        }
    }
}
