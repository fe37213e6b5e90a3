/*
 * Checks the T_Time comparison operators. 24:00:00 sorts after every time of the day, including
 * 23:59:59, and equality compares hours, minutes and seconds.
 */
using Xunit;
using ZennoLix.Panda.Translator;

namespace mgrlib.Tests.Panda
{
    public class TranslatorRulesTests
    {
        [Fact]
        public void T_Time_OrdersByValueWithHour24AsEndOfDay()
        {
            var end = new T_Time(24, 0, 0);
            Assert.True(new T_Time(23, 59, 59) < end);
            Assert.True(end > new T_Time(0, 0, 0));
            Assert.True(new T_Time(8, 30, 0) == new T_Time(8, 30, 0));
            Assert.True(new T_Time(8, 30, 0) != new T_Time(8, 30, 1));
            Assert.False(new T_Time(9, 0, 0) < new T_Time(8, 59, 59));
        }
    }
}
