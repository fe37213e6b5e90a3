/*
 * Hours of the day, 0–23. Each value equals the hour, and each Description gives the hour as two
 * digits with a leading zero, so the text always has the same width.
 */
using System.ComponentModel;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// For example, (int)H_07 is 7 and its Description is 07.
    /// </summary>
    public enum HourValues
    {
        [Description("00")]
        H_00 = 00,

        [Description("01")]
        H_01 = 01,

        [Description("02")]
        H_02 = 02,

        [Description("03")]
        H_03 = 03,

        [Description("04")]
        H_04 = 04,

        [Description("05")]
        H_05 = 05,

        [Description("06")]
        H_06 = 06,

        [Description("07")]
        H_07 = 07,

        /// <summary>
        /// C# has no octal literals, so 08 and 09 are plain decimal 8 and 9.
        /// </summary>
        [Description("08")]
        H_08 = 08,

        [Description("09")]
        H_09 = 09,

        [Description("10")]
        H_10 = 10,

        [Description("11")]
        H_11 = 11,

        [Description("12")]
        H_12 = 12,

        [Description("13")]
        H_13 = 13,

        [Description("14")]
        H_14 = 14,

        [Description("15")]
        H_15 = 15,

        [Description("16")]
        H_16 = 16,

        [Description("17")]
        H_17 = 17,

        [Description("18")]
        H_18 = 18,

        [Description("19")]
        H_19 = 19,

        [Description("20")]
        H_20 = 20,

        [Description("21")]
        H_21 = 21,

        [Description("22")]
        H_22 = 22,

        /// <summary>
        /// The last hour is 23, and the trailing comma after it is legal C#.
        /// </summary>
        [Description("23")]
        H_23 = 23,
    }
}
