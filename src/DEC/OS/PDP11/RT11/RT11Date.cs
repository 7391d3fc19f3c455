using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Support.Interfaces;

namespace Ru.RenleRen.DEC.OS.PDP11.RT11
{
    /// <summary>
    /// Control cum converter for RT-11 dates
    /// https://en.wikipedia.org/wiki/RT-11
    /// </summary>
    [Serializable]
    public class RT11Date
    {
        /// <summary>
        /// RT-11 file format date
        /// </summary>
        private WDate date;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value"></param>
        public RT11Date(ushort value)
        {
            date = Decode(null, value);
        }

        public RT11Date(IArray<ushort> value, int offset) : this(value[offset])
        {
        }

        /// <summary>
        /// Property - save or load a date of this instance
        /// </summary>
        public WDate Date
        {
            get { return date; }
            set { date = value; }
        }

        /// <summary>
        /// Convert date to RT11 internal format
        /// </summary>
        /// <returns>word value</returns>
        public ushort RT11Format()
        {
            return Encode(date);
        }

        /// <summary>
        /// Helper function - accept Datum as word value and convert to WDate
        /// </summary>
        /// <param name="w">Internal word value</param>
        /// <returns>Ru.RenleRen.Helpers.WDate</returns>
        public static WDate Decode(IInformator informator, ushort w)
        {
            WDate ret;

            // A zero word means no date and yields a default WDate.
            if (w != 0)
            {
                // Year is 1972 plus the five low bits plus the two top bits scaled by 32, so 1972
                // to 2099 fit. Month sits in bits 10-13 and day in bits 5-9. For example, 0x0443
                // is year 1975, stored month 1, day 2.
                uint year = (uint)(1972 + (w & 0x1f) + ((w >> 14 & 3) << 5));
                // The stored month is 1-based; WDate months here are 0-based.
                uint month = (uint)((w >> 10 & 0x0f) - 1);
                uint day = (uint)(w >> 5 & 0x1f);
                ret = new WDate() { Year = year, Month = month, Day = day };
            }
            else
                ret = new WDate();

            if (w != 0 && ret.IsDateGood)
            {
                // The round-trip check only warns, and only when an informator is given. The
                // decoded date is returned either way.
                if (w != Encode(ret))
                {
                    if (informator != null)
                        informator.Warning($"Convert RT-11 data cross check error. Possible date: '{ret.DisplayDate}', internal {OctalConverters.Octal(w, 1)} cross-check {OctalConverters.Octal(Encode(ret), 1)}");
                }
            }


            return ret;
        }

        /// <summary>
        /// Encode date to RT-11 internal format
        /// </summary>
        /// <param name="t">Ru.RenleRen.Helpers.WDate</param>
        /// <returns>Word value</returns>
        public static ushort Encode(WDate t)
        {
            ushort ret = 0;
            // The unknown date encodes as zero, mirroring Decode.
            if ((t.Year != WDate.UnknownDate.Year) || (t.Month != WDate.UnknownDate.Month) || (t.Day != WDate.UnknownDate.Day))
            {
                // Years before 1972 wrap the unsigned subtraction, and an age above 3 is lost by
                // the 16-bit cast.
                uint year = t.Year - 1972;
                uint age = year / 32;
                year = year % 32;
                ret = (ushort)(age << 14 | year | ((t.Month + 1) << 10) | t.Day << 5);
            }
            return ret;
        }

        /// <summary>
        /// Convert RT-11 date type to ushort internal presentation
        /// </summary>
        public static explicit operator ushort(RT11Date d)
        {
            return RT11Date.Encode(d.Date);
        }

        /// <summary>
        /// Convert ushort internal value to RT-11 Date type object
        /// </summary>
        public static explicit operator RT11Date(ushort b)
        {
            return new RT11Date(b);
        }
    }
}
