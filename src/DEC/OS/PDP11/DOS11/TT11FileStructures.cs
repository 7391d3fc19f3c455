/*
 * Two mappings of one magtape file header layout, both tagged with the same .MTHDR macro.
 * MTFileHeader fills plain fields once from a byte array through OneWayMapper. MTFileHeader_S
 * derives from BaseMappedClass and sends every property read and write through MapperHelpers by
 * name. In both types the Map attributes set the field order, sizes and types, and each static
 * constructor runs StaticFieldsValueUpdater for its type before the first instance is built. The
 * name is split into FNAM1, two Radix-50 words holding six characters, and FNAM2, one word holding
 * three more.
 */
using System;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.SupportLibs;

namespace Ru.RenleRen.DEC.OS.PDP11.DOS11
{
    [Serializable]
    [Macro(".MTHDR")]
    public class MTFileHeader
    {
        /// <summary>
        /// Radix50 prepresentation
        /// </summary>
        [Map(".FNAM1: .BLKW 2", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
        public String FileNamePart1;

        /// <summary>
        /// Radix50 prepresentation
        /// </summary>
        [Map(".FEXT:  .BLKW 1", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
        public String FileExt;

        [Map(".FOWN:  .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public UIC Owner;

        [Map(".FPROT: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte ProtectionCode;

        [Map(".SPRE1: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte Unused1;

        [Map(".FCRTD: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public DOS11Date CreationDate;

        /// <summary>
        /// Radix50 prepresentation
        /// </summary>
        [Map(".FNAM2: .BLKW 1", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
        public String FileNamePart2;

        public String FileName
        {
            // Padding the first part to six characters puts the second part at position 6. For
            // example, "AB" and "CDE" give "AB    CDE". TrimEnd drops the padding when FNAM2 is
            // blank.
            get { return (FileNamePart1.PadRight(6) + FileNamePart2).TrimEnd(); }
        }

        public Boolean IsExtendedName
        {
            // The name is extended only when FNAM2 holds a non-blank character.
            get { return !string.IsNullOrWhiteSpace(FileNamePart2); }
        }

        static MTFileHeader()
        {
            MapperHelpers.StaticFieldsValueUpdater<MTFileHeader>();
        }

        public MTFileHeader(IArray<byte> data, long baseOffset = 0)
        {
            MapperHelpers.OneWayMapper(this, data, baseOffset);
        }
    }

    /// <summary>
    /// Same layout as MTFileHeader, but its values are read and written through the mapper instead
    /// of being copied once into fields.
    /// </summary>
    [Serializable]
    [Macro(".MTHDR")]
    public class MTFileHeader_S : BaseMappedClass
	{
		/// <summary>
		/// Radix50 prepresentation
		/// </summary>
		[            Map(".FNAM1: .BLKW 2", PDP11Type.Radix50, ByteOrder.LittleByteEndian)        ]
		public String FileNamePart1
		{
			// The string key equals the property name; both must change together when the property
			// is renamed.
			get { return (string)MapperHelpers.GetValue(this, "FileNamePart1"); }
			set { MapperHelpers.SetValue(this, "FileNamePart1", value); }
		}

        public String FileName
		{
			get { return (FileNamePart1.PadRight(6) + FileNamePart2).TrimEnd(); }
			set
			{
				// The first six characters go to FileNamePart1. Names longer than six pass the
				// text from index 6, with a count of 3, to FileNamePart2; shorter names clear it
				// to empty.
				FileNamePart1 = value.MySubstring(0, 6);
				if(value.Length > 6)
					FileNamePart2 = value.MySubstring(6, 3);
				else
					FileNamePart2 = string.Empty;
			}
		}


		/// <summary>
		/// Radix50 prepresentation
		/// </summary>
		[			Map(".FEXT:  .BLKW 1", PDP11Type.Radix50, ByteOrder.LittleByteEndian)		]
		public String FileExt
		{
			get { return (string)MapperHelpers.GetValue(this, "FileExt"); }
			set { MapperHelpers.SetValue(this, "FileExt", value); }
		}

		[			Map(".FOWN:  .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UIC Owner
		{
			get { return (UIC)MapperHelpers.GetValue(this, "Owner"); }
			set { MapperHelpers.SetValue(this, "Owner", value); }
		}

		[			Map(".FPROT: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public byte ProtectionCode
		{
			get { return (byte)MapperHelpers.GetValue(this, "ProtectionCode"); }
			set { MapperHelpers.SetValue(this, "ProtectionCode", value); }
		}

		[			Map(".SPRE1: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public byte Unused1
		{
			get { return (byte)MapperHelpers.GetValue(this, "Unused1"); }
			set { MapperHelpers.SetValue(this, "Unused1", value); }
		}

		[			Map(".FCRTD: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public DOS11Date CreationDate
		{
			get { return (DOS11Date)MapperHelpers.GetValue(this, "CreationDate"); }
			set { MapperHelpers.SetValue(this, "CreationDate", value); }
		}

		/// <summary>
		/// Radix50 prepresentation
		/// </summary>
		[			Map(".FNAM2: .BLKW 1", PDP11Type.Radix50, ByteOrder.LittleByteEndian)		]
		public String FileNamePart2
		{
			get { return (string)MapperHelpers.GetValue(this, "FileNamePart2"); }
			set { MapperHelpers.SetValue(this, "FileNamePart2", value); }
		}

		static MTFileHeader_S()
        { 
            MapperHelpers.StaticFieldsValueUpdater<MTFileHeader_S>();
        }

        public MTFileHeader_S(MappedToByteArray data, long baseOffset = 0)
            : base(data, baseOffset)
        {
        }

        public MTFileHeader_S()
        {
            // No byte array is supplied here; TwoWayMapper is called with offset 0 only.
            MapperHelpers.TwoWayMapper(this, 0L);
        }
    }
}
