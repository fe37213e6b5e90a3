/*
 * Minutes of the hour, 0–59, for time pickers. Each member's value equals the minute, and its
 * Description is the same number as two digits with a leading zero. Reading the Description gives
 * text of fixed width, and casting to int gives the minute itself. The members are declared in
 * order, so sorting by value matches display order.
 */
using System.ComponentModel;

namespace ZennoLix.Sign.UI.Controls
{
    /// <summary>
    /// For example, M_05 casts to 5 and its Description is 05; M_45 casts to 45 with Description
    /// 45.
    /// </summary>
    public enum MinuteValues
    {
        [Description("00")]
        M_00 = 00,

        [Description("01")]
        M_01 = 01,

        [Description("02")]
        M_02 = 02,

        [Description("03")]
        M_03 = 03,

        [Description("04")]
        M_04 = 04,

        [Description("05")]
        M_05 = 05,

        [Description("06")]
        M_06 = 06,

        [Description("07")]
        M_07 = 07,

        /// <summary>
        /// The literal 08 is decimal 8 because C# reads leading zeros as decimal.
        /// </summary>
        [Description("08")]
        M_08 = 08,

        /// <summary>
        /// The same holds for 09, which is 9.
        /// </summary>
        [Description("09")]
        M_09 = 09,

        [Description("10")]
        M_10 = 10,

        [Description("11")]
        M_11 = 11,

        [Description("12")]
        M_12 = 12,

        [Description("13")]
        M_13 = 13,

        [Description("14")]
        M_14 = 14,

        [Description("15")]
        M_15 = 15,

        [Description("16")]
        M_16 = 16,

        [Description("17")]
        M_17 = 17,

        [Description("18")]
        M_18 = 18,

        [Description("19")]
        M_19 = 19,

        [Description("20")]
        M_20 = 20,

        [Description("21")]
        M_21 = 21,

        [Description("22")]
        M_22 = 22,

        [Description("23")]
        M_23 = 23,

        [Description("24")]
        M_24 = 24,

        [Description("25")]
        M_25 = 25,

        [Description("26")]
        M_26 = 26,

        [Description("27")]
        M_27 = 27,

        [Description("28")]
        M_28 = 28,

        [Description("29")]
        M_29 = 29,

        /// <summary>
        /// M_30 casts to 30, half the hour.
        /// </summary>
        [Description("30")]
        M_30 = 30,

        [Description("31")]
        M_31 = 31,

        [Description("32")]
        M_32 = 32,

        [Description("33")]
        M_33 = 33,

        [Description("34")]
        M_34 = 34,

        [Description("35")]
        M_35 = 35,

        [Description("36")]
        M_36 = 36,

        [Description("37")]
        M_37 = 37,

        [Description("38")]
        M_38 = 38,

        [Description("39")]
        M_39 = 39,

        [Description("40")]
        M_40 = 40,

        [Description("41")]
        M_41 = 41,

        [Description("42")]
        M_42 = 42,

        [Description("43")]
        M_43 = 43,

        [Description("44")]
        M_44 = 44,

        [Description("45")]
        M_45 = 45,

        [Description("46")]
        M_46 = 46,

        [Description("47")]
        M_47 = 47,

        [Description("48")]
        M_48 = 48,

        [Description("49")]
        M_49 = 49,

        [Description("50")]
        M_50 = 50,

        [Description("51")]
        M_51 = 51,

        [Description("52")]
        M_52 = 52,

        [Description("53")]
        M_53 = 53,

        [Description("54")]
        M_54 = 54,

        [Description("55")]
        M_55 = 55,

        [Description("56")]
        M_56 = 56,

        [Description("57")]
        M_57 = 57,

        [Description("58")]
        M_58 = 58,

        /// <summary>
        /// Values end at 59, so no member stands for 60, and a cast of 60 gives an unnamed value.
        /// </summary>
        [Description("59")]
        M_59 = 59,
    }
}
