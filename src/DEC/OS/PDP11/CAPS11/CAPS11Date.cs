/*
 * Wraps a WDate and converts it to and from a six-byte ASCII DDMMYY field, with the two-digit year
 * counted from 1900. The month is 1-based in the bytes and 0-based in WDate. Decoding treats a
 * zero first byte as an empty date and spaces as '0' digits. Encoding clamps the year to 00..99
 * and writes six zero bytes when there is no date, which decodes back to empty.
 */
using System;
using System.Linq;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;
using Ru.RenleRen.Types;
using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.DEC.OS.PDP11.CAPS11
{
    [Serializable]
	public class CAPS11Date
	{
		private WDate oDate;

		public CAPS11Date()
		{
			oDate = new WDate();
		}

		public CAPS11Date(WDate wDate)
		{
			oDate = wDate;
		}

		public CAPS11Date(byte[] asBytes, Int32 offset = 0)
		{
			oDate = Decode(asBytes, offset);
		}

		public CAPS11Date(IArray<Byte> asBytes, Int32 offset = 0)
		{
			oDate = Decode(asBytes, offset);
		}

		public CAPS11Date(MappedToByteArray asBytes, Int32 offset = 0)
		{
			oDate = Decode(asBytes.Bytes, offset);
		}

		public CAPS11Date(String str)
		{
			oDate = WDate.Convert(str);
		}

		#region Properties

		public WDate Date
		{
			get { return oDate; }
			set { oDate = value; }
		}

		#endregion

		#region Operators

		public override string ToString()
		{
			return oDate.DisplayDate;
		}

		public static explicit operator Byte[](CAPS11Date d)
		{
			return CAPS11Date.Encode(d.Date);
		}

		public static explicit operator CAPS11Date(Byte[] b)
		{
			return new CAPS11Date(b, 0);
		}

		#endregion

		#region Static

		private static WDate Decode(IArray<Byte> asBytes, Int32 offset)
        {
            WDate result = new WDate();
			// A zero first byte marks an empty field, so a default WDate is returned.
			if(asBytes[offset] == 0) return result;
			// Example: the bytes "150378" give day 15, month 3-1=2 and year 1900+78=1978.
			UInt32 day = GetNumber(asBytes[new MyRange(offset, offset + 2)]);
			UInt32 month = GetNumber(asBytes[new MyRange(offset + 2, offset + 4)]) - 1;
			UInt32 year = checked(1900u + GetNumber(asBytes[new MyRange(offset + 4, offset + 6)]));
            result = new WDate
            {
                Year = year,
                Month = month,
                Day = day
            };
			return result;
        }

		private static WDate Decode(Byte[] asBytes, Int32 offset)
		{
			WDate result = new WDate();
			// Also returns an empty date when the offset lies beyond the array, instead of
			// throwing.
			if(asBytes.Length <= offset || asBytes[offset] == 0) return result;
			UInt32 day = GetNumber(asBytes, offset);
			UInt32 month = GetNumber(asBytes, offset + 2) - 1;
			UInt32 year = checked(1900u + GetNumber(asBytes, offset + 4));
			result = new WDate
			{
				Year = year,
				Month = month,
				Day = day
			};
			return result;
		}

		private static Byte[] Encode(WDate dt)
		{
			String rslt = String.Empty;
			if(dt.HasDate)
			{
				// Years outside 1900..1999 are clamped: 2005 gives 105, which is stored as 99, and
				// 1850 gives -50, which is stored as 00.
				Int32 year = checked((Int32)dt.Year - 1900);
				if(year < 0) year = 0;
				if(year > 99) year = 99;
				rslt = dt.Day.ToString("00") + (dt.Month + 1).ToString("00") + year.ToString("00");
			}
			// Six zero bytes keep the field at its fixed width, and their zero first byte decodes
			// back to an empty date.
			return rslt.Length == 0 ? new Byte[6] : System.Text.Encoding.ASCII.GetBytes(rslt);
		}

		static private UInt32 GetNumber(IArray<byte> bytes)
		{
			// The range overload must receive exactly two bytes, one tens digit and one ones
			// digit.
			if(bytes.Length != 2) throw new ArgumentOutOfRangeException("bytes");
			Byte tens = bytes[0];
			Byte ones = bytes[1];
			// A blank digit counts as zero, so " 7" reads as 7.
			if(tens == ' ') tens = (Byte)'0'; 
			if(ones == ' ') ones = (Byte)'0';
			// Subtracting 48 (ASCII '0') turns each digit into its value. A byte below '0' in the
			// tens place makes the result negative, and the checked cast then throws
			// OverflowException.
			return checked((UInt32)((tens - 48) * 10 + ones - 48));
		}

		static private UInt32 GetNumber(Byte[] bytes, Int32 from)
		{
			// Needs two bytes starting at from; a shorter array throws.
			if(bytes.Length < from + 2) throw new ArgumentOutOfRangeException("bytes");
			Byte tens = bytes[from];
			Byte ones = bytes[from + 1];
			if(tens == ' ') tens = (Byte)'0';
			if(ones == ' ') ones = (Byte)'0';
			return checked((UInt32)((tens - 48) * 10 + ones - 48));
		}

		#endregion
	}
}
