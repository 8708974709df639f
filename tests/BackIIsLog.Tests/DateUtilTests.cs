using System;
using Xunit;

namespace BackIIsLog.Tests
{
    public class DateUtilTests
    {
        [Fact]
        public void MonthQuarterAndWeekNameHelpersFollowTheirArgument()
        {
            DateTime leap = new DateTime(2024, 2, 10);
            Assert.Equal(new DateTime(2024, 2, 1), DateUtil.GetMonthFirstDay(leap));
            Assert.Equal(new DateTime(2024, 2, 29), DateUtil.GetMonthLastDay(leap));
            Assert.Equal(new DateTime(2024, 1, 1), DateUtil.GetFrontMonthFirstDay(leap));
            Assert.Equal(new DateTime(2024, 1, 31), DateUtil.GetFrontMonthLastDay(leap));
            Assert.Equal(new DateTime(2024, 3, 1), DateUtil.GetAfterMonthFirstDay(leap));
            Assert.Equal(new DateTime(2024, 3, 31), DateUtil.GetAfterMonthLastDay(leap));

            DateTime quarterLastDay = new DateTime(2026, 9, 30);
            Assert.Equal(new DateTime(2026, 7, 1), DateUtil.GetQuarterFirstDay(quarterLastDay));
            Assert.Equal(quarterLastDay, DateUtil.GetQuarterLastDay(quarterLastDay));
            // April has 30 days, so the 31st must not carry over into March.
            Assert.Equal(new DateTime(2026, 4, 1), DateUtil.GetQuarterFirstDay(new DateTime(2026, 5, 31)));

            Assert.Equal("星期三", DateUtil.GetChineseWeekName(quarterLastDay));
            Assert.Equal("日", DateUtil.GetWeekName(new DateTime(2026, 10, 4)));
        }
    }
}
