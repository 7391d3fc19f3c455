/*
 * Pairs a WDate with a WTime and converts the pair to and from DateTime, to the whole second.
 * DateTime uses the same fallbacks as the two parts: a bad year becomes 1, a bad month becomes
 * January, a bad day becomes 1, and a bad time part becomes 0.
 */
namespace Ru.RenleRen.Helpers;

[Serializable]
public class WDateTime
{
    /// <summary>
    /// Both parts start as null and must be set before HasDateTime or DateTime is read.
    /// </summary>
    public WDate Date = null!;

    public WTime Time = null!;

    public static WDateTime ZeroDate => new() { Date = WDate.ZeroDate, Time = WTime.ZeroTime };

    public static WDateTime ZeroDate1972 => new() { Date = WDate.ZeroDate1972, Time = WTime.ZeroTime };

    /// <summary>
    /// The date is all zero and the time is midnight, so HasDateTime is false.
    /// </summary>
    public static WDateTime UnknownDate => new() { Date = WDate.UnknownDate, Time = WTime.ZeroTime };

    public static WDateTime Convert(DateTime dateTime)
    {
        return new WDateTime
        {
            Date = new WDate { Year = (uint)dateTime.Year, Month = (uint)dateTime.Month - 1, Day = (uint)dateTime.Day },
            Time = new WTime { Hour = (uint)dateTime.Hour, Minute = (uint)dateTime.Minute, Second = (uint)dateTime.Second }
        };
    }

    public static WDateTime Now
    {
        get
        {
            var now = DateTime.Now;
            return new WDateTime
            {
                Date = new WDate { Year = (uint)now.Year, Month = (uint)now.Month - 1, Day = (uint)now.Day },
                Time = new WTime { Hour = (uint)now.Hour, Minute = (uint)now.Minute, Second = (uint)now.Second }
            };
        }
    }

    public bool HasDateTime => Date.HasDate || Time.HasTime;

    public DateTime DateTime
    {
        get
        {
            var year = 1;
            var month = 0;
            var day = 1;
            var hour = 0;
            var minute = 0;
            var second = 0;
            if (Date.IsYearGood)
            {
                year = (int)Date.Year;
            }

            if (Date.IsMonthGood)
            {
                month = (int)Date.Month;
            }

            if (Date.IsDayGood)
            {
                day = (int)Date.Day;
            }

            if (Time.IsHourGood)
            {
                hour = (int)Time.Hour;
            }

            if (Time.IsMinuteGood)
            {
                minute = (int)Time.Minute;
            }

            if (Time.IsSecondGood)
            {
                second = (int)Time.Second;
            }

            // month holds the zero-based month, hence the + 1. Bad parts were replaced above, so
            // the constructor gets valid values.
            return new DateTime(year, month + 1, day, hour, minute, second);
        }
    }
}

public static class DateTimeHelpers
{
    /// <summary>
    /// Lets a DateTime be converted as dt.Convert().
    /// </summary>
    public static WDateTime Convert(this DateTime dateTime) => WDateTime.Convert(dateTime);
}
