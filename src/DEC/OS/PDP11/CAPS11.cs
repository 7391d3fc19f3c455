using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11
{
    [Macro(".CPHDR")]
    [Serializable]
    public class CAPS11FileHeader
    {
        [Map(".SENT:  .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [LSerialize]
        public byte SentinelFileFlag;

        /// <summary>
        /// File name
        /// </summary>
        [Map(".FNAM1: .BLKB 6", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [LSerialize]
        [Set(".=.-1")]
        public string FileName;

        /// <summary>
        /// The '.=.-1' set on the file name steps the location counter back one byte, so the name
        /// shares a byte with a neighbouring field. The offset of this field and of every later
        /// field depends on that step.
        /// </summary>
        [Map(".FEXT:  .BLKB 3", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [LSerialize]
        public string FileExt;

        [Map(".FTYPE: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [LSerialize]
        public CAPS11FileTypes FileType;

        /// <summary>
        /// These sixteen bits represent the length of a record. The length includes the record header and trailer as well as the data, and is always an even number.
        /// </summary>
        [Map(".FRLEN: .BLKW 1", PDP11Type.ByDescription, ByteOrder.BigByteEndian)]
        [LSerialize]
        public ushort RecordLength;

        /// <summary>
        /// The record length just above is the only field in this header mapped big-endian. The
        /// others are single bytes or little-endian.
        /// </summary>
        [Map(".FSQNM: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [LSerialize]
        public byte FileSequenceNumber;

        [Map(".FHQLN: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [LSerialize]
        /// <summary>
        /// This byte contains the number of data bytes in the system-dependent file header if the header exceeds the one CAPS-11 standard block. 
        /// If the entire header fits in the one block, this byte is zero.
        /// </summary>
        public byte HeaderContinuationLength;

        /// <summary>
        /// Dates in CAPS-11 headers are represented as three consecutive words
        /// </summary>
        [Map(".FCDAT: .BLKB 6", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [LSerialize]
        public CAPS11.CAPS11Date FileCreationDate;

        /// <summary>
        /// The six-byte date above is three words. These fourteen bytes complete the header and are
        /// kept as raw bytes.
        /// </summary>
        [Map(".FUNUS: .BLKB 14", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [LSerialize]
        public byte[] UnUsedTrailer;

        /// <summary>
        /// Property returns true if this is a sentinel file i.e. volume header
        /// </summary>
        public bool IsSentinelFile
        {
            // A zero flag byte alone marks the sentinel; any nonzero value is treated as an
            // ordinary file header.
            get { return SentinelFileFlag == 0; }
        }

        /// <summary>
        /// The runtime runs this once per type, before the first instance is made or a static
        /// member is used. So the mapper's per-type setup always precedes any mapping constructor.
        /// </summary>
        static CAPS11FileHeader()
        {
            MapperHelpers.StaticFieldsValueUpdater<CAPS11FileHeader>();
        }

        /// <summary>
        /// Map this class to array
        /// </summary>
        /// <param name="data"></param>
        /// <param name="baseOffset"></param>
        public CAPS11FileHeader(IArray<byte> data, long baseOffset = 0)
        {
            // Fields are filled once from data starting at baseOffset. Nothing in this class
            // writes later field changes back to data.
            MapperHelpers.OneWayMapper(this, data, baseOffset);
        }

        /// <summary>
        /// Every field keeps its default, so SentinelFileFlag is 0 and a fresh instance reports
        /// itself as a sentinel file.
        /// </summary>
        public CAPS11FileHeader()
        {
        }
    }

    [Serializable]
    public class CAPS11Date_S : BaseMappedClass
    {
        public CAPS11Date_S()
        {
        }
    }

    /// <summary>
    /// Same layout as CAPS11FileHeader, but each property reads and writes through the mapper
    /// instead of holding its own value.
    /// </summary>
    [Macro(".CPHDR")]
    [Serializable]
    public class CAPS11FileHeader_S : BaseMappedClass
    {
        [Map(".SENT:  .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte SentinelFileFlag
        {
            // The string key must match the property name exactly. A rename that leaves the key
            // behind breaks the lookup.
            get { return (byte)(MapperHelpers.GetValue(this, "SentinelFileFlag")); }
            set { MapperHelpers.SetValue(this, "SentinelFileFlag", value); }
        }

        /// <summary>
        /// File name
        /// </summary>
        [Map(".FNAM1: .BLKB 6", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [Set(".=.-1")]
        [FillChar(' ')]
        public string FileName
        {
            get { return (string)(MapperHelpers.GetValue(this, "FileName")); }
            set { MapperHelpers.SetValue(this, "FileName", value); }
        }

        [Map(".FEXT:  .BLKB 3", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [FillChar(' ')]
        public string FileExt
        {
            get { return (string)(MapperHelpers.GetValue(this, "FileExt")); }
            set { MapperHelpers.SetValue(this, "FileExt", value); }
        }

        [Map(".FTYPE: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public CAPS11FileTypes FileType
        {
            get { return (CAPS11FileTypes)(MapperHelpers.GetValue(this, "FileType")); }
            set { MapperHelpers.SetValue(this, "FileType", value); }
        }

        /// <summary>
        /// These sixteen bits represent the length of a record. The length includes the record header and trailer as well 
        /// as the data, and is always an even number.
        /// </summary>
        [Map(".FRLEN: .BLKW 1", PDP11Type.ByDescription, ByteOrder.BigByteEndian)]
        public ushort RecordLength
        {
            get { return (ushort)(MapperHelpers.GetValue(this, "RecordLength")); }
            set { MapperHelpers.SetValue(this, "RecordLength", value); }
        }

        [Map(".FSQNM: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte FileSequenceNumber
        {
            get { return (byte)(MapperHelpers.GetValue(this, "FileSequenceNumber")); }
            set { MapperHelpers.SetValue(this, "FileSequenceNumber", value); }
        }

        [Map(".FHQLN: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        /// <summary>
        /// This byte contains the number of data bytes in the system-dependent file header if the header exceeds the one CAPS-11 standard block. 
        /// If the entire header fits in the one block, this byte is zero.
        /// </summary>
        public byte HeaderContinuationLength
        {
            get { return (byte)(MapperHelpers.GetValue(this, "HeaderContinuationLength")); }
            set { MapperHelpers.SetValue(this, "HeaderContinuationLength", value); }
        }

        /// <summary>
        /// Dates in CAPS-11 headers are represented as three consecutive words
        /// </summary>
        [Map(".FCDAT: .BLKB 6", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public CAPS11.CAPS11Date FileCreationDate
        {
            get { return (CAPS11.CAPS11Date)(MapperHelpers.GetValue(this, "FileCreationDate")); }
            set { MapperHelpers.SetValue(this, "FileCreationDate", value); }
        }

        [Map(".FUNUS: .BLKB 14", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte[] UnUsedTrailer
        {
            get { return (byte[])(MapperHelpers.GetValue(this, "UnUsedTrailer")); }
            set { MapperHelpers.SetValue(this, "UnUsedTrailer", value); }
        }

        /// <summary>
        /// Property returns true if this is a sentinel file i.e. volume header
        /// </summary>
        public bool IsSentinelFile
        {
            get { return SentinelFileFlag == 0; }
        }

        /// <summary>
        /// Runs once per type before first use, so mapper setup precedes either constructor.
        /// </summary>
        static CAPS11FileHeader_S()
        {
            MapperHelpers.StaticFieldsValueUpdater<CAPS11FileHeader_S>();
        }

        /// <summary>
        /// Mapped to array class instance constructor
        /// </summary>
        /// <param name="data">Byte stream</param>
        /// <param name="baseOffset">Start offset</param>
        public CAPS11FileHeader_S(Types.MappedToByteArray data, long baseOffset = 0)
            : base(data, baseOffset)
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public CAPS11FileHeader_S()
        {
            // Even without a data array, the instance is still handed to the mapper, at offset 0.
            MapperHelpers.TwoWayMapper(this, 0);
        }
    }

    /// <summary>
    /// Data item: User identification code on PDP-11
    /// </summary>
    [Serializable]
    public class UIC
    {
        /// <summary>
        /// Group in the high byte, member in the low byte. For example, group 1 member 2 is 1 * 256
        /// + 2 = 258.
        /// </summary>
        private ushort uic;

        /// <summary>
        /// UIC as string
        /// </summary>
        public string UserIdentificationCode
        {
            get { return Decode(uic); }
            set { uic = Encode(value); }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public UIC()
        {
            uic = 0;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pUic">UIC value</param>
        public UIC(ushort pUic)
        {
            uic = pUic;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pUic">UIC array</param>
        /// <param name="offset">Offset in array</param>
        public UIC(IArray<ushort> pUic, int offset)
        {
            uic = pUic[offset];
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="group">Group code</param>
        /// <param name="member">Member code</param>
        public UIC(byte group, byte member)
        {
            // Both parts are bytes, so the result is at most 255 * 256 + 255 = 65535 and always
            // fits.
            uic = (ushort)(group * 256 + member);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pUic">UIC in string code [XXXXXX] or [XXX,YYY]</param>
        public UIC(string pUic)
        {
            uic = Encode(pUic);
        }

        public override string ToString()
        {
            return UserIdentificationCode;
        }

        /// <summary>
        /// Convert UIC to ushort
        /// </summary>
        public static explicit operator ushort(UIC d)
        {
            return d.uic;
        }

        /// <summary>
        /// Convert from ushort to UIC
        /// </summary>
        public static explicit operator UIC(ushort b)
        {
            return new UIC(b);
        }

        /// <summary>
        /// Decode UIC method
        /// </summary>
        /// <param name="uic">UIC value</param>
        /// <returns>Decoded into [xxx,xxx] string</returns>
        private static string Decode(ushort uic)
        {
            // Inverse of the byte packing used by the group/member constructor.
            byte high = (byte)(uic / 256);
            byte low = (byte)(uic % 256);
            return "[" + Support.Converters.OctalConverters.Octal(high, 1) + "," + Support.Converters.OctalConverters.Octal(low, 1) + "]";
        }

        /// <summary>
        /// Encode a string to UIC
        /// </summary>
        /// <param name="value">a string [xxx,xxx] uo [xxxxxx]</param>
        /// <returns>UIC value as word</returns>
        private static ushort Encode(string value)
        {
            ushort uic = 0;

            // Strips every leading '[' and trailing ']', so "[1,2]" and "1,2" encode alike. A null
            // string throws here.
            value = value.TrimStart('[').TrimEnd(']');
            var uics = value.Split(',');
            // Exactly one comma means group and member are given separately.
            if (uics.Length == 2)
            {
                uic = (ushort)(Support.Converters.OctalConverters.Octal(uics[0]) * 256 + Support.Converters.OctalConverters.Octal(uics[1]));
            }
            else
            {
                // Any other shape is read as six fixed digits, group first. Fewer than six
                // characters make Substring throw.
                uic = (ushort)(Support.Converters.OctalConverters.Octal(value.Substring(0, 3)) * 256 + Support.Converters.OctalConverters.Octal(value.Substring(3, 3)));
            }
            return uic;
        }
    }
}
