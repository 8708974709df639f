/*
 * Checks the DateUtil helpers against fixed dates whose answers can be counted by hand: month,
 * neighbouring-month, quarter and year bounds, weekday names, and work-week and full-week bounds,
 * where weeks run Monday to Sunday.
 */
using System;
using Xunit;

namespace BackIIsLog.Tests
{
    public class DateUtilTests
    {
        [Fact]
        public void MonthQuarterAndWeekNameHelpersFollowTheirArgument()
        {
            // 2024 is a leap year, so February ends on the 29th, and the months before and after
            // are January and March of the same year.
            DateTime leap = new DateTime(2024, 2, 10);
            Assert.Equal(new DateTime(2024, 2, 1), DateUtil.GetMonthFirstDay(leap));
            Assert.Equal(new DateTime(2024, 2, 29), DateUtil.GetMonthLastDay(leap));
            Assert.Equal(new DateTime(2024, 1, 1), DateUtil.GetFrontMonthFirstDay(leap));
            Assert.Equal(new DateTime(2024, 1, 31), DateUtil.GetFrontMonthLastDay(leap));
            Assert.Equal(new DateTime(2024, 3, 1), DateUtil.GetAfterMonthFirstDay(leap));
            Assert.Equal(new DateTime(2024, 3, 31), DateUtil.GetAfterMonthLastDay(leap));

            // September 30 closes the third quarter, so it is its own last day and July 1 is the
            // first.
            DateTime quarterLastDay = new DateTime(2026, 9, 30);
            Assert.Equal(new DateTime(2026, 7, 1), DateUtil.GetQuarterFirstDay(quarterLastDay));
            Assert.Equal(quarterLastDay, DateUtil.GetQuarterLastDay(quarterLastDay));
            // April has 30 days, so the 31st must not carry over into March.
            Assert.Equal(new DateTime(2026, 4, 1), DateUtil.GetQuarterFirstDay(new DateTime(2026, 5, 31)));

            // September 30, 2026 is a Wednesday and October 4, 2026 a Sunday, so both name helpers
            // are covered.
            Assert.Equal("星期三", DateUtil.GetChineseWeekName(quarterLastDay));
            Assert.Equal("日", DateUtil.GetWeekName(new DateTime(2026, 10, 4)));
        }

        [Fact]
        public void WeekAndYearHelpersFollowTheirArgument()
        {
            // February 14, 2024 is a Wednesday: its work week runs Monday 12 to Friday 16, its
            // full week ends Sunday 18, and the weeks before and after shift each bound by seven
            // days.
            DateTime wednesday = new DateTime(2024, 2, 14);
            Assert.Equal(new DateTime(2024, 2, 12), DateUtil.GetWorkWeekFirstDay(wednesday));
            Assert.Equal(new DateTime(2024, 2, 16), DateUtil.GetWorkWeekLastDay(wednesday));
            Assert.Equal(new DateTime(2024, 2, 18), DateUtil.GetWeekLastDay(wednesday));
            Assert.Equal(new DateTime(2024, 2, 5), DateUtil.GetFrontWeekFirstDay(wednesday));
            Assert.Equal(new DateTime(2024, 2, 9), DateUtil.GetFrontWorkWeekLastDay(wednesday));
            Assert.Equal(new DateTime(2024, 2, 11), DateUtil.GetFrontWeekLastDay(wednesday));
            Assert.Equal(new DateTime(2024, 2, 19), DateUtil.GetAfterWeekFirstDay(wednesday));
            Assert.Equal(new DateTime(2024, 2, 23), DateUtil.GetAfterWorkWeekLastDay(wednesday));
            Assert.Equal(new DateTime(2024, 2, 25), DateUtil.GetAfterWeekLastDay(wednesday));

            Assert.Equal(new DateTime(2024, 1, 1), DateUtil.GetYearFirstDay(wednesday));
            Assert.Equal(new DateTime(2024, 12, 31), DateUtil.GetYearLastDay(wednesday));
        }
    }
}
