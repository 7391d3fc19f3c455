/*
 * Holds hours, minutes and seconds as plain numbers that may be out of range, with chained checks
 * and conversions that mirror WDate. Each check includes the one before it, so a bad hour also
 * makes the minute and second bad. For example, Hour 25 with Minute 30 displays as xx:xx:xx and
 * converts to midnight.
 */
namespace Ru.RenleRen.Helpers;

[Serializable]
public class WTime
{
    public uint Hour; // 0 - 23

    public uint Minute; // 0 - 59

    public uint Second; // 0 - 59

    public static WTime ZeroTime => new() { Hour = 0, Minute = 0, Second = 0 };

    public static WTime Convert(DateTime dateTime)
    {
        return new WTime { Hour = (uint)dateTime.Hour, Minute = (uint)dateTime.Minute, Second = (uint)dateTime.Second };
    }

    public static WTime Now
    {
        get
        {
            var dt = DateTime.Now;
            return new WTime { Hour = (uint)dt.Hour, Minute = (uint)dt.Minute, Second = (uint)dt.Second };
        }
    }

    /// <summary>
    /// Midnight counts as no time, so DisplayTime and DisplayHourMin give an empty string for
    /// 00:00:00.
    /// </summary>
    public bool HasTime => Hour != 0 || Minute != 0 || Second != 0;

    public bool IsTimeGood => IsSecondGood;

    public bool IsHourGood => 0 <= Hour && Hour <= 23;

    public bool IsMinuteGood => IsHourGood && 0 <= Minute && Minute <= 59;

    public bool IsSecondGood => IsMinuteGood && 0 <= Second && Second <= 59;

    public string DisplayTime
    {
        get { return HasTime ? Cnv2(IsHourGood, Hour) + ":" + Cnv2(IsMinuteGood, Minute) + ":" + Cnv2(IsSecondGood, Second) : string.Empty; }
    }

    public string DisplayHourMin
    {
        get { return HasTime ? Cnv2(IsHourGood, Hour) + ":" + Cnv2(IsMinuteGood, Minute) : string.Empty; }
    }

    public DateTime DateTime
    {
        get
        {
            var hours = 0;
            var minutes = 0;
            var seconds = 0;

            if (IsHourGood)
            {
                hours = (int)Hour;
            }

            if (IsMinuteGood)
            {
                minutes = (int)Minute;
            }

            if (IsSecondGood)
            {
                seconds = (int)Second;
            }

            // The time is placed on 1 January of year 1.
            return new DateTime(1, 1, 1, hours, minutes, seconds);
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
}
