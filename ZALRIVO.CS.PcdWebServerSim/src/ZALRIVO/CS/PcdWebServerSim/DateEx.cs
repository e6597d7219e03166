using System;

namespace ZALRIVO.CS.PcdWebServerSim
{
    /// <summary>
    /// u.a. zum AbspeicherPfad der ProtocollDatei
    /// </summary>
    public class DateEx
    {
        /// <summary>
        /// gibt an, ob das jahr ein Schaltjahr ist
        /// </summary>
        /// <param name="yyyy">das jahr (4-stellig)</param>
        /// <returns>true wenn ein schaltjahr, false wenn nicht</returns>
        public static bool IsLeapYear(int yyyy)
        {
            // Gregorian rule: divisible by 4 and not by 100, or divisible by 400. A year divisible
            // by 100 but not by 400 is not leap.
            if ((((yyyy % 4) == 0) && ((yyyy % 100) != 0)) ||
                ((yyyy % 400) == 0)
               )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// errechnet die ISO-Wochennummer
        /// </summary>
        /// <param name="dt">das Datum, für das die ISO-Wochennummer berechnet werden soll</param>
        /// <returns>die ISO-Wochennummer</returns>
        public static int ISOWeekNumber(DateTime dt)
        {
            // Works from day-of-year and the weekday of 1 January (1 = Monday ... 7 = Sunday), not
            // from DateTime.DayOfWeek.
            int year = dt.Year;
            int month = dt.Month;
            int day = dt.Day;

            int d, yearStartDayOfWeekIndex, stdJahr = 0;
            int doy, ddow, weekNumber, W, YearStart, YearEnd, DaysInYear;
            int[] daysBeforeMonth = { 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334 };
            // The table is for a non-leap year. The leap day is added only for March onward, so
            // day 1 of month 3 is doy 60, or 61 in a leap year.
            doy = day + daysBeforeMonth[month - 1];
            if (IsLeapYear(year) && (month > 2))
                ++doy;
            YearStart = (year - 1) % 100;
            YearEnd = (year - 1) - YearStart;
            W = YearStart + (YearStart / 4);
            // Weekday index of 1 January, from year-1. Example, year 2024: YearStart 23, YearEnd
            // 2000, W 28, (0*5+28)%7 = 0, index 1 (Monday).
            yearStartDayOfWeekIndex = 1 + (((YearEnd / 100) % 4) * 5 + W) % 7;
            ddow = doy + (yearStartDayOfWeekIndex - 1);
            // weekNumber holds the weekday of dt (1..7) until it is reassigned below.
            weekNumber = 1 + (ddow - 1) % 7;
            // When 1 January falls on Friday to Sunday, the days before the first Monday belong to
            // the previous year's last week. That week is 53 if the year starts on a Friday, or on
            // a Saturday after a leap year; otherwise it is 52.
            if ((doy <= (8 - yearStartDayOfWeekIndex)) && (yearStartDayOfWeekIndex > 4))
            {
                stdJahr = year - 1;
                if ((yearStartDayOfWeekIndex == 5) ||
                    ((yearStartDayOfWeekIndex == 6) && IsLeapYear(year - 1)))
                    weekNumber = 53;
                else
                    weekNumber = 52;
            }
            else
            {
                stdJahr = year;
            }
            if (stdJahr == year)
            {
                if (IsLeapYear(year))
                    DaysInYear = 366;
                else
                    DaysInYear = 365;
                // dow1 counts the days to this week's Thursday, and goes negative from Friday on.
                // If the year ends before that Thursday, dt is in week 1 of the next year.
                // Example: doy 365 of 366 on a Monday leaves 1 day, which is less than 3, so week
                // 1.
                int dow1 = 4 - weekNumber;
                if ((DaysInYear - doy) < dow1)
                {
                    stdJahr = year + 1;
                    weekNumber = 1;
                }
            }
            if (stdJahr == year)
            {
                // Counts days to this week's Sunday, plus the days of the week holding 1 January,
                // then divides by 7. Example: doy 61, Friday (5), index 1: 61+2+0 = 63, so week 9.
                // When 1 January fell on Friday to Sunday, that first partial week is not counted.
                d = doy + (7 - weekNumber) + (yearStartDayOfWeekIndex - 1);
                weekNumber = d / 7;
                if (yearStartDayOfWeekIndex > 4)
                    --weekNumber;
            }
            return weekNumber;
        }

        /// <summary>
        /// formatiert eine Datumsangabe in den Wochentag, dargestellt als Zahl
        /// </summary>
        /// <param name="dt">das Datum, dessen Wochentag als Zahl 1-7 formatiert werden soll</param>
        /// <returns>der Wochentag als Zahl 1-7</returns>
        public static int WeekDay(DateTime dt)
        {
            // Same steps as ISOWeekNumber up to the weekday: returns 1 = Monday ... 7 = Sunday.
            int year = dt.Year;
            int month = dt.Month;
            int day = dt.Day;

            int yearStartDayOfWeekIndex;
            int doy, ddow, weekNumber, W, YearStart, YearEnd;
            int[] daysBeforeMonth = { 0, 31, 59, 90, 120, 151, 181, 212, 243, 273, 304, 334 };
            doy = day + daysBeforeMonth[month - 1];
            if (IsLeapYear(year) && (month > 2))
                ++doy;
            YearStart = (year - 1) % 100;
            YearEnd = (year - 1) - YearStart;
            W = YearStart + (YearStart / 4);
            yearStartDayOfWeekIndex = 1 + (((YearEnd / 100) % 4) * 5 + W) % 7;
            ddow = doy + (yearStartDayOfWeekIndex - 1);
            weekNumber = 1 + (ddow - 1) % 7;

            return weekNumber;
        }

        /// <summary>
        /// formatiert eine Datumsangabe in das Format yyyy-UW-D, wobei UW die unformatierte ISO-Wochennummer darstellt.
        /// D bezeichnet den Wochentag als fortlaufende Nummer
        /// </summary>
        /// <param name="dt">das Datum, das in das Format yyyy-UW-D formatiert werden soll</param>
        /// <returns>das formatierte Datum</returns>
        public static string DisplayISODate(DateTime dt)
        {
            string sReturn;
            int iYear = dt.Year;
            int iWDay;
            int iWeekNumber = ISOWeekNumber(dt);
            iWDay = WeekDay(dt);
            // dt.Year is used, not the week-based year, and nothing is padded. Example: week 9,
            // Friday gives "<year>-9-5".
            sReturn = iYear.ToString("d0") + "-" + iWeekNumber.ToString("d0") + "-" + iWDay.ToString("d0");
            return sReturn;
        }
    } // end of class


} // end of namespace
