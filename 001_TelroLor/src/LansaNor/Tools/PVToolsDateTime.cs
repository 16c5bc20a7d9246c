using System;
using System.Globalization;

namespace LansaNor.Tools
{
    /// <summary>
    /// Dates of the Czech calendar: Easter holidays, end of month, week number.
    /// </summary>
    public static class PVToolsDateTime
    {
        /// <summary>
        /// Velikonoční neděle gregoriánského kalendáře (anonymní algoritmus).
        /// </summary>
        private static DateTime GetEasterSunday(int year)
        {
            int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4;
            int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31, day = ((h + l - 7 * m + 114) % 31) + 1;
            return new DateTime(year, month, day);
        }

        public static DateTime GetEasterFriday(int year)
        {
            return GetEasterSunday(year).AddDays(-2);
        }

        public static DateTime GetEasterMonday(int year)
        {
            return GetEasterSunday(year).AddDays(1);
        }

        /// <summary>
        /// Poslední den měsíce.
        /// </summary>
        public static DateTime EndofMonth(DateTime datum)
        {
            return new DateTime(datum.Year, datum.Month, DateTime.DaysInMonth(datum.Year, datum.Month));
        }

        /// <summary>
        /// Číslo týdne podle ISO 8601, jak ho má český kalendář: týden začíná pondělím a první
        /// týden roku je ten, který obsahuje čtvrtek.
        /// </summary>
        public static int WeekCZ(this DateTime datum)
        {
            Calendar calendar = CultureInfo.InvariantCulture.Calendar;
            DayOfWeek day = calendar.GetDayOfWeek(datum);
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                datum = datum.AddDays(3);
            }
            return calendar.GetWeekOfYear(datum, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }
    }
}
