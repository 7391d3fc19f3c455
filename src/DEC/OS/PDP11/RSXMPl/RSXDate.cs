/*
 * Converts RSX-style dates, ODS-1 ASCII date/time fields and 16-bit protection words to and from
 * display form. RSXDate turns three words of year (counted from 1900), month and day into a
 * DateTime. ODS1DateTime decodes and encodes a 7-byte date field, or a 13-byte date and time
 * field, through a WDateTime. VolumeProtection and FileProtection each keep one raw word and use
 * the ProtectionHelpers extension methods, each with its own 16-entry label table, to turn it into
 * and from a "[system,owner,group,world]" string.
 */
using System;
using System.Globalization;

using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl
{
   [Serializable]
   public struct RSXDate
   {
      public DateTime Date { get; private set; }
       
      // RSX years count from 1900, so they need converting.

      public RSXDate(ushort paramYear, ushort paramMonth, ushort paramDate)
      {
         // The year is stored relative to 1900, so 85 becomes 1985. An out-of-range month or day
         // makes the DateTime constructor throw.
         Date = new DateTime(paramYear+1900,paramMonth, paramDate);
      }
      
      public RSXDate(IArray<ushort> data)
      {
         // Words 0, 1 and 2 hold year, month and day. A month of 0 is read as January so the
         // DateTime can still be built, but a day of 0 still throws.
         Date = new DateTime(data[0] + 1900, data[1] == 0 ? 1 : data[1], data[2]);
      }

      /// <summary>
      /// Gives, for example, "05-Mar-1985". The fixed en-US culture keeps the month abbreviation
      /// the same whatever the current culture is.
      /// </summary>
      public override readonly string ToString() => Date.ToString("dd-MMM-yyyy", culture);
      
      private static readonly CultureInfo culture = CultureInfo.GetCultureInfo("en-us");
   }
   
   public class ODS1DateTime
   {
      private WDateTime oDateTime;
      public WDateTime ODateTime { get => oDateTime; set => oDateTime = value; }

      //--------  Constructors  ---------
      public ODS1DateTime()
      {
         oDateTime = new WDateTime();
      }

      public ODS1DateTime(IArray<byte> asBytes, int offset = 0)
      {
         oDateTime = Decode(asBytes, offset);
      }

      public byte[] ODS1Format()
      { return Encode(oDateTime); }
      
      public bool HasDate=>oDateTime.Date.HasDate;
      public bool HasTime => oDateTime.Time.HasTime;
      public bool HasDateTime => oDateTime.HasDateTime;

      public string Date => oDateTime.Date.DisplayDate;
      public string Time => oDateTime.Time.DisplayTime;
      public string HourMin => oDateTime.Time.DisplayHourMin;

      public override string ToString()
      {
         return oDateTime.Date.DisplayDate + ' ' + oDateTime.Time.DisplayTime;
      }


      private static WDateTime Decode(IArray<byte> asBytes, int offset)
      {
         var outDateTime = new WDateTime{Date = new WDate(),Time = new WTime() };

         // A zero first byte marks a field with no date, and the empty WDateTime built above is
         // returned.
         if (asBytes[offset] != 0x00)
         {
            // The layout from offset is: bytes 0-1 hold the day, 2-4 the month text, 5-6 the year,
            // and 7-12 the hour, minute and second as two digits each.
            var oday = GetNumber(asBytes[new MyRange((MyIndex)offset, (MyIndex)(offset + 2))]);
            // The month number is the position of the three-letter text in WDate.Months, which is
            // the same table Encode indexes, so the two methods stay in step.
            var omonth = (uint)Array.IndexOf(WDate.Months, asBytes[new MyRange((MyIndex)(offset + 2), (MyIndex)(offset + 5))].ToASCII());
            var oyear = (uint)(1900 + GetNumber(asBytes[new MyRange((MyIndex)(offset + 5), (MyIndex)(offset + 7))]));
            uint ohour = 0;
            uint omin = 0;
            uint osecond = 0;

            // The time is read only when the array extends past the 7 date bytes. Otherwise hour,
            // minute and second stay 0.
            if (asBytes.Length - offset > 7)
            {
               ohour = GetNumber(asBytes[new MyRange((MyIndex)(offset + 7), (MyIndex)(offset + 9))]);
               omin = GetNumber(asBytes[new MyRange((MyIndex)(offset + 9), (MyIndex)(offset + 11))]);
               osecond = GetNumber(asBytes[new MyRange((MyIndex)(offset + 11), (MyIndex)(offset + 13))]);
            }

            outDateTime = new WDateTime{Date = new WDate { Year = oyear, Month = omonth, Day = oday }, Time = new WTime { Hour = ohour, Minute = omin, Second = osecond }};
         }
         return outDateTime;
      }

      private static byte[] Encode(WDateTime dt)
      {
         // A field with a time takes 13 bytes, and a date alone takes 7.
         var returnArray = new byte[dt.Time.HasTime ? 13 : 7 ];
         
         returnArray.Clear();
         // Without a date every byte stays zero, which Decode reads back as "no date".
         if (dt.Date.HasDate)
         {
            returnArray.Inject(0, PutNumber(dt.Date.Day));      // Format day of the month
            returnArray.Inject(2, System.Text.Encoding.ASCII.GetBytes(WDate.Months[dt.Date.Month])); // Month in text
            returnArray.Inject(5, PutNumber(dt.Date.Year - 1900)); // Year since 1900

            if (dt.Time.HasTime)
            {
               returnArray.Inject(7, PutNumber(dt.Time.Hour));
               returnArray.Inject(9, PutNumber(dt.Time.Minute));
               returnArray.Inject(11, PutNumber(dt.Time.Second));
            }
         }

         return returnArray;
      }

      /// <summary>
      /// Reads two ASCII digits, treating a space as '0'. For example, " 5" gives 5 and "12" gives
      /// 12. Any length other than 2 throws.
      /// </summary>
      private static uint GetNumber(IArray<byte> bytes)
      {
         if (bytes.Length != 2)
            throw new ArgumentOutOfRangeException(nameof(bytes));

         var tens = bytes[0];
         var ones = bytes[1];

         if (tens == 32)
            tens = (byte)'0';

         if (ones == 32)
            ones = (byte)'0';


         return (uint)((tens - '0') * 10 + (ones - '0'));
      }

      private static byte[] PutNumber(uint num)
      {
         // Writes two ASCII digits, so 7 becomes "07". This holds only for values 0-99.
         return new[] { (byte)(num / 10 + '0'), (byte)(num % 10 + '0') };
      }

   }

   public class VolumeProtection
   {
      private ushort protection = defaultProtection;
      /// <summary>
      /// Octal 164000 is 0xE800. It decodes to "[RWCD,RWCD,RWC,R]" for a volume and
      /// "[RWED,RWED,RWE,R]" for a file.
      /// </summary>
      private static readonly ushort defaultProtection = OctalConverters.Octal("164000");

      public string Protection
      {
         get => protection.ProtectionDecode(vpro);
         set => protection = value.ProtectionEncode(vpro);
      }
      
      /// <summary>
      /// The index is a bit mask in which 1 is R, 2 is W, 4 is C and 8 is D.
      /// </summary>
      private static readonly string[] vpro = { "", "R", "W", "RW", "C", "RC", "WC", "RWC", "D", "RD", "WD", "RWD", "CD", "RCD", "WCD", "RWCD" };
   
      //--------  Constructors  ---------

      public VolumeProtection() { }
      public VolumeProtection(ushort val) { protection = val; }
      public VolumeProtection(IArray<ushort> val, int offset) { protection = val[offset]; }

      public VolumeProtection(string val)
      {
         protection = val.ProtectionEncode(vpro);
      }

      public override string ToString()
      {
         return Protection;
      }
   }

   public class FileProtection
   {
      private ushort protection = defaultProtection;
      private static readonly ushort defaultProtection = OctalConverters.Octal("164000");

      public string Protection
      {
         get => protection.ProtectionDecode(fpro);
         set => protection = value.ProtectionEncode(fpro);
      }

      /// <summary>
      /// Same bit layout as the volume table, but bit 4 is labelled E.
      /// </summary>
      private static readonly string[] fpro = { "", "R", "W", "RW", "E", "RE", "WE", "RWE", "D", "RD", "WD", "RWD", "ED", "RED", "WED", "RWED" };
      
      //--------  Constructors  ---------

      public FileProtection() { }
      public FileProtection(ushort val) { protection = val; }
      public FileProtection(IArray<ushort> val, int offset) { protection = val[offset]; }

      public FileProtection(string val)
      {
         protection = val.ProtectionEncode(fpro);
      }

      /// <summary>
      /// Returns the raw protection word unchanged.
      /// </summary>
      public static explicit operator ushort(FileProtection p) => p.protection;

      public override string ToString()
      {
         return Protection;
      }
   }

   public static class ProtectionHelpers
   {
      #region Protection
      /// <summary>
      /// Each 4-bit field is subtracted from 15, which inverts it, so a cleared bit grants access.
      /// For example, 0xE800 gives a world field of 14, which becomes 1 ("R"), and a group field of
      /// 8, which becomes 7 ("RWC").
      /// </summary>
      public static string ProtectionDecode(this ushort prot, string[] desc)
      {
         // Each protection field has 4 bits. So, we decompose into four 4 bit values available to be indexed into the string array
         var world = (byte)(15 - ( (prot >> 12) & 0xf));
         var group =  (byte)(15 -((prot >>  8) & 0xf));
         var owner = (byte)(15 -((prot >>  4) & 0xf));
         var system = (byte)(15-(prot  & 0xf));
            
         // Output runs from the lowest field (system) to the highest (world).
         return "["+desc[system]+","+desc[owner]+","+desc[group]+","+desc[world] + "]";
      }

      public static ushort ProtectionEncode(this string prot, string[] desc)
      {
         ushort returnVal = 0;

         // An empty string throws here. The leading and trailing brackets are each optional.
         if (prot[0] == '[')
            prot = prot[1..];
         if (prot[^1] == ']')
            prot = prot[..^1];

         var parameters = prot.Split(',');

         for (var i = 0; i < 4; i++)
         {
            // A field that is missing or unrecognised stays 15, meaning every access is denied.
            uint val = 15;

            if (i < parameters.Length)
            {
               // The position of the matching label is its permission mask. The parameter is
               // trimmed and compared through IsCIEQ.
               for (val = 0; val < desc.Length; val++)
               {
                  if (parameters[i].Trim().IsCIEQ(desc[val]))
                     break;
               }

               if (val < desc.Length)
                  val = (uint)(15 - val);
               else
                  val = 15;
            }

            // Field i goes into bits 4i to 4i+3, so "[RWED,RWED,RWE,R]" gives 0, 0, 8 and 14,
            // which make 0xE800.
            returnVal += (ushort)(val << (i*4));
         }

         return returnVal;
      }
      #endregion Protection
   }
}
