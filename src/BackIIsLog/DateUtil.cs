using System;

namespace BackIIsLog
{
    /// <summary>
    /// 날짜
    /// </summary>
    public class DateUtil
    {
        #region "주간"
        /// <summary>
        /// 중문 요일명
        /// </summary>
        public static string GetChineseWeekName(DateTime dt)
        {
            // The array is indexed by DayOfWeek, so it must stay in Sunday-first order, from 0 to
            // 6.
            string[] weekNames = { "星期日", "星期一", "星期二", "星期三", "星期四", "星期五", "星期六" };
            return weekNames[Convert.ToInt16(dt.DayOfWeek)];
        }

        /// <summary>
        /// 한 글자 요일명
        /// </summary>
        public static string GetWeekName(DateTime dt)
        {
            // This uses the same Sunday-first order as the full names, indexed by DayOfWeek.
            string[] weekNames = { "日", "一", "二", "三", "四", "五", "六" };
            return weekNames[Convert.ToInt16(dt.DayOfWeek)];
        }

        /// <summary>
        /// 업무 주간 첫번째 날
        /// </summary>
        public static DateTime GetWorkWeekFirstDay(DateTime dt)
        {
            // The result is dt shifted by whole days, so its time of day is kept.
            // The offset is 1 minus DayOfWeek. On a Wednesday (3) it is -2, giving Monday. On a
            // Sunday (0) it is +1, giving the following Monday.
            return dt.AddDays(1 - Convert.ToInt16(dt.DayOfWeek));
        }

        /// <summary>
        /// 업무 주간 마지막 날
        /// </summary>
        public static DateTime GetWorkWeekLastDay(DateTime dt)
        {
            // The offset is 5 minus DayOfWeek. On a Wednesday it is +2, giving Friday.
            return dt.AddDays(5 - Convert.ToInt16(dt.DayOfWeek));
        }

        /// <summary>
        /// 주 마지막 날
        /// </summary>
        public static DateTime GetWeekLastDay(DateTime dt)
        {
            // The offset is 7 minus DayOfWeek, so the week ends on Sunday. On a Wednesday it is
            // +4. On a Sunday it is +7.
            return dt.AddDays(7 - Convert.ToInt16(dt.DayOfWeek));
        }

        /// <summary>
        /// 지난주 첫번째 날
        /// </summary>
        public static DateTime GetFrontWeekFirstDay(DateTime dt)
        {
            // This is the Monday offset minus 7 days, giving the Monday one week earlier.
            return dt.AddDays(1 - Convert.ToInt16(dt.DayOfWeek) - 7);
        }

        /// <summary>
        /// 지난주 업무 마지막 날
        /// </summary>
        public static DateTime GetFrontWorkWeekLastDay(DateTime dt)
        {
            return dt.AddDays(5 - Convert.ToInt16(dt.DayOfWeek) - 7);
        }

        /// <summary>
        /// 지난주 마지막 날
        /// </summary>
        public static DateTime GetFrontWeekLastDay(DateTime dt)
        {
            return dt.AddDays(7 - Convert.ToInt16(dt.DayOfWeek) - 7);
        }
        public static DateTime GetAfterWeekFirstDay(DateTime dt)
        {
            // This is the Monday offset plus 7 days, giving the Monday one week later.
            return dt.AddDays(1 - Convert.ToInt16(dt.DayOfWeek) + 7);
        }

        /// <summary>
        /// 다음주 업무 마지막 날
        /// </summary>
        public static DateTime GetAfterWorkWeekLastDay(DateTime dt)
        {
            return dt.AddDays(5 - Convert.ToInt16(dt.DayOfWeek) + 7);
        }

        /// <summary>
        /// 다음주 마지막 날
        /// </summary>
        public static DateTime GetAfterWeekLastDay(DateTime dt)
        {
            return dt.AddDays(7 - Convert.ToInt16(dt.DayOfWeek) + 7);
        }
        #endregion

        #region "월간"

        /// <summary>
        /// 이번월 첫번째 날
        /// </summary>
        public static DateTime GetMonthFirstDay(DateTime dateTime)
        {
            // The result keeps the time of day. Day 17 gives an offset of -16, landing on day 1.
            return dateTime.AddDays(1 - dateTime.Day);
        }

        /// <summary>
        /// 이번월 마지막 날
        /// </summary>
        public static DateTime GetMonthLastDay(DateTime dateTime)
        {
            // Stepping one month forward, then back to day 1, then back one day handles 28 to 31
            // day months and leap years. Jan 31 goes to Feb 1 and then Jan 31.
            return GetMonthFirstDay(dateTime.AddMonths(1)).AddDays(-1);
        }

        /// <summary>
        /// 지난달 첫번째 날
        /// </summary>
        public static DateTime GetFrontMonthFirstDay(DateTime dateTime)
        {
            // Parse reads the text with the current culture and returns midnight on day 1.
            return System.DateTime.Parse(dateTime.ToString("yyyy-MM-01")).AddMonths(-1);
        }

        /// <summary>
        /// 지난달 마지막 날
        /// </summary>
        public static DateTime GetFrontMonthLastDay(DateTime dateTime)
        {
            return System.DateTime.Parse(dateTime.ToString("yyyy-MM-01")).AddDays(-1);
        }

        /// <summary>
        /// 다음달 첫번째 날
        /// </summary>
        public static DateTime GetAfterMonthFirstDay(DateTime dateTime)
        {
            return System.DateTime.Parse(dateTime.ToString("yyyy-MM-01")).AddMonths(1);
        }

        /// <summary>
        /// 다음달 마지막 날
        /// </summary>
        public static DateTime GetAfterMonthLastDay(DateTime dateTime)
        {
            // Day 1 plus two months, minus one day, is the last day of the next month.
            return System.DateTime.Parse(dateTime.ToString("yyyy-MM-01")).AddMonths(2).AddDays(-1);
        }

        /// <summary>
        /// 올해 첫번째 날
        /// </summary>
        public static DateTime GetYearFirstDay(DateTime dateTime)
        {
            // The year comes from the argument, and the result is midnight on 1 January.
            return System.DateTime.Parse(dateTime.ToString("yyyy-01-01"));
        }

        /// <summary>
        /// 올해 마지막 날
        /// </summary>
        public static DateTime GetYearLastDay(DateTime dateTime)
        {
            return System.DateTime.Parse(dateTime.ToString("yyyy-01-01")).AddYears(1).AddDays(-1);
        }

        /// <summary>
        /// 분기 첫날 찾기
        /// </summary>
        public static DateTime GetQuarterFirstDay(DateTime dateTime)
        {
            // (Month-1)%3 is the number of months since the quarter start. May 17 goes to May 1
            // first, then back 1 month to April 1, so a 31st never meets a 30-day month.
            return dateTime.AddDays(1 - dateTime.Day).AddMonths(0 - ((dateTime.Month - 1) % 3));
        }

        /// <summary>
        /// 분기의마지막 날 얻기
        /// </summary>
        public static DateTime GetQuarterLastDay(DateTime dateTime)
        {
            // The quarter start plus three months, minus one day, is the quarter's last day.
            return GetQuarterFirstDay(dateTime).AddMonths(3).AddDays(-1);
        }
        #endregion
    }
}
