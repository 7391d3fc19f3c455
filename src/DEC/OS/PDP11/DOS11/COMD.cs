using System;
using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;

namespace Ru.RenleRen.DEC.OS.PDP11.DOS11
{
	/// <summary>
	/// Layout of a .COMD record. A .BLKB field is one byte and a .BLKW field is one little-endian
	/// word, for 26 bytes in all. Name and Ident take two RAD-50 words each, which holds up to 6
	/// characters.
	/// </summary>
	[Serializable]
	[Macro(".COMD")]
	public class COMD
	{
		/// <summary>
		/// Code: .COMD = 400 - Star
		///           1 - *.SYS
		///           3 - @name
		/// </summary>
		[			Map(".CLCOD: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public byte Code;

		/// <summary>
		/// For .SYS entry: no more 12 chars = 6 * 2B
		/// </summary>
		[			Map(".CLLEN: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public byte Length;

		/// <summary>
		/// Load address
		/// </summary>
		[			Map(".CDLA:  .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public ushort ProgramLoadAddress;

		/// <summary>
		/// Program size
		/// </summary>
		[			Map(".CDPSZ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public ushort ProgramSize;

		/// <summary>
		/// Transfer address
		/// </summary>
		[			Map(".CDXFR: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public ushort XFRAddress;

		/// <summary>
		/// ODT transfer address
		/// </summary>
		[			Map(".CDODT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public ushort ODTXFRAddress;

		/// <summary>
		/// Starting block, relative to first system block
		/// </summary>
		[			Map(".CDRBN: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public ushort RelativeBlockNumber;

		/// <summary>
		/// Program name in RAD-50
		/// </summary>
		[			Map(".CDPNM: .BLKW 2", PDP11Type.Radix50, ByteOrder.LittleByteEndian)		]
		public String Name;

		/// <summary>
		/// Program ID string
		/// </summary>
		[			Map(".CDIDN: .BLKW 2", PDP11Type.Radix50, ByteOrder.LittleByteEndian)		]
		public String Ident;

		/// <summary>
		/// Time of last G0
		/// </summary>
		[			Map(".CDTIM: .BLKW 2", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public DOS11Time Time;

		/// <summary>
		/// Date of last G0
		/// </summary>
		[			Map(".CDDAT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public DOS11Date Date;

		public SmartArray<Byte> RAWData;

		static COMD()
		{
			// A static constructor runs once, before the first instance is built, so the per-type
			// mapping setup always comes before any OneWayMapper call.
			MapperHelpers.StaticFieldsValueUpdater<COMD>();
		}

		public COMD(IArray<byte> data, long baseOffset = 0)
		{
			MapperHelpers.OneWayMapper(this, data, baseOffset);
		}

	}
}
