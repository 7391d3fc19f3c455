/*
 * Holds a calendar date as plain year, zero-based month and day numbers that may be out of range,
 * and checks, formats and converts them. Each validity check includes the ones before it: year,
 * then month, then day. This lets DisplayDate write xx, xxx or xxxx for bad parts, and lets
 * DateTime replace bad parts with 1 January of year 1 without throwing.
 */
namespace Ru.RenleRen.Helpers;

[Serializable]
public class WDate
{
    public static readonly uint[] MonthsLen =
    {
        31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31
    };

    public static readonly uint[] MonthLenLeapYear =
    {
        31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31
    };

    public static readonly string[] Months =
    {
        "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC"
    };

    public uint Day; // 1 - 31

    public uint Month; // 0 - 11

    public uint Year; // 1 - 9999

    /// <summary>
    /// Each access builds a new instance, so changing the returned object affects no other caller.
    /// </summary>
    public static WDate ZeroDate => new() { Year = 1, Month = 0, Day = 1 };

    public static WDate ZeroDate1972 => new() { Year = 1972, Month = 0, Day = 1 };

    public static WDate UnknownDate => new() { Year = 0, Month = 0, Day = 0 };

    public static WDate Convert(DateTime dateTime)
    {
        return new WDate { Year = (uint)dateTime.Year, Month = (uint)dateTime.Month - 1, Day = (uint)dateTime.Day };
    }

    public static WDate Convert(string date)
    {
        var ret = UnknownDate;
        // Expects text such as 05-Mar-2024 in the invariant culture; anything else yields
        // UnknownDate.
        if (DateTime.TryParseExact(date, "dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsedDateTime))
        {
            ret = new WDate { Year = (uint)parsedDateTime.Year, Month = (uint)parsedDateTime.Month - 1, Day = (uint)parsedDateTime.Day };
        }

        return ret;
    }

    public static WDate Now
    {
        get
        {
            var dt = DateTime.Now;
            return new WDate { Year = (uint)dt.Year, Month = (uint)dt.Month - 1, Day = (uint)dt.Day };
        }
    }

    public static bool IsLeapYear(uint y)
    {
        return ((y % 4 == 0) && (y % 100 != 0)) || (y % 400 == 0);
    }

    /// <summary>
    /// UnknownDate is all zeros and so has no date, and DisplayDate gives an empty string for it.
    /// </summary>
    public bool HasDate => Year > 1 || Month != 0 || Day != 0;

    public bool IsDateGood => IsDayGood;

    public bool IsYearGood => 0 < Year && Year <= 9999;

    public bool IsMonthGood => IsYearGood && 0 <= Month && Month <= 11;

    /// <summary>
    /// Picks the month table by leap year: Day 29 with Month 1 is good in 2024, but not in 1900,
    /// which is divisible by 100 and not by 400.
    /// </summary>
    public bool IsDayGood => IsMonthGood switch
    {
        true when 0 < Day => Day <= (IsLeapYear(Year) ? MonthLenLeapYear : MonthsLen)[Month],
        _ => false
    };

    public string DisplayDate
    {
        get
        {
            // Year 2024, Month 2, Day 5 displays as 05-MAR-2024.
            return HasDate ? Cnv2(IsDayGood, Day) + "-" + CnvMonth(IsMonthGood, Month) + "-" + Cnv4(IsYearGood, Year) : string.Empty;
        }
    }

    public DateTime DateTime
    {
        get
        {
            var year = 1;
            var month = 0;
            var day = 1;

            if (IsYearGood)
            {
                year = (int)Year;
            }

            if (IsMonthGood)
            {
                month = (int)Month;
            }

            if (IsDayGood)
            {
                day = (int)Day;
            }

            return new DateTime(year, month + 1, day);
        }
    }

    private string Cnv2(bool isGood, uint value)
    {
        return isGood ? value.ToString("00") : "xx";
    }

    private string Cnv4(bool isGood, uint value)
    {
        return isGood ? value.ToString("0000") : "xxxx";
    }

    private string CnvMonth(bool isGood, uint value)
    {
        return isGood ? Months[value] : "xxx";
    }
}
