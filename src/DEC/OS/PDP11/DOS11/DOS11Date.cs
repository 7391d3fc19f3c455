/*
 * Converts between a 16-bit DOS-11 date word and a WDate. The word packs the years since 1970 as
 * thousands and the day of the year as the remainder. Decode splits the word with / and % 1000,
 * then walks the month-length table for that year. Encode rebuilds the word by summing the month
 * lengths before Month and adding Day. The constructors and the explicit ushort operators go
 * through these two methods, and an instance only holds the decoded WDate.
 */
using System;

using Ru.RenleRen.Helpers;
using Ru.RenleRen.Types.MappedArrays;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Support.Interfaces;

namespace Ru.RenleRen.DEC.OS.PDP11.DOS11
{
        [Serializable]

        public class DOS11Date
        {
                public const int DOS11DateOverflowYear = 1999;

                WDate date;

                public DOS11Date(WDate wDate)
                {
                        date = wDate;
                }

                public DOS11Date(ushort value)
                {
                        date = Decode(value);
                }

                public DOS11Date(IArray<ushort> value, int offset)
                {
                        date = Decode(value[offset]);
                }

                public WDate Date
                {
                        get => date;
                        set => date = value;
                }

                /// <summary>
                /// Bit 15 is cleared first, so a word with it set decodes like the same word
                /// without it. Example: 5032 gives year 1970 + 5 = 1975 and day 32 of that year. A
                /// non-zero word that decodes to a good date is re-encoded, and a mismatch only
                /// raises a warning when an informator is given; the date is returned either way.
                /// </summary>
                public static WDate Decode(ushort w, IInformator informator = null)
                {
                        WDate date;
                        uint year;

                        ///Обнуляем знаковый разряд
                        w &= 0x7FFF;

                        year = (uint)(w / 1000) + 1970;
                        uint day = (uint)(w % 1000);

                        uint[] months = (WDate.IsLeapYear(year)) ? WDate.MonthLenLeapYear : WDate.MonthsLen;
                        uint daysInYear = (uint)((WDate.IsLeapYear(year)) ? 366 : 365);

                        // The month walk runs only when the day fits within the year; a larger
                        // remainder yields Month 13, Day 1 instead of walking the table.
                        if (day <= daysInYear)
                        {
                                uint m = 0;
                                // Subtracts each month length while the day exceeds it, leaving m
                                // as the table index and day as the day within that month; day 0
                                // stops at index 0.
                                for (; day > months[m]; day -= months[m], m++) ;
                                date = new WDate { Year = year, Month = m, Day = day };
                        }
                        else
                        {
                                date = new WDate { Year = year, Month = 13, Day = 1 };
                        }

                        if (w != 0 && date.IsDateGood)
                        {
                                if (w != Encode(date))
                                {
                                        if (informator != null)
                                                informator.Warning($"Convert DOS-11 data cross check error. Possible date: '{date.DisplayDate}', internal {OctalConverters.Octal(w)} " +
                                                       $"cross-check {OctalConverters.Octal(Encode(date))}");
                                }
                        }

                        return date;
                }

                /// <summary>
                /// Undoes the month walk in Decode: Month counts the table entries summed before
                /// it. Example: year 1975 with day 32 of the year gives 5 * 1000 + 32 = 5032. The
                /// sum is cast to ushort.
                /// </summary>
                public static ushort Encode(WDate d)
                {
                        uint year = d.Year - 1970, daysBefore = 0, m = 0;
                        uint[] monthLengths = WDate.IsLeapYear(d.Year) ? WDate.MonthLenLeapYear : WDate.MonthsLen;

                        for (m = 0; m < d.Month; m++) daysBefore += monthLengths[m];

                        return (ushort)(1000 * year + daysBefore + d.Day);
                }

                public static explicit operator ushort(DOS11Date d) => Encode(d.Date);
                public static explicit operator DOS11Date(ushort b) => new DOS11Date(b);
        }
}
