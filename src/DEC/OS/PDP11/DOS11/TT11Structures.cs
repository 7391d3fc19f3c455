using System;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;

namespace Ru.RenleRen.DEC.OS.PDP11.DOS11
{
	/// <summary>
	/// MFD1 structures
	/// </summary>
	[Serializable]
	[Macro(".MFD1")]
	public class MFD1
	{
		/// <summary>
		/// Логический номер MFD2
		/// </summary>
		[			Map(".MFD2L: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UInt16 MFD2Link;

		/// <summary>
		/// Interleave
		/// DK: - 1
		/// DX: -16
		/// </summary>
		[			Map(".INTRL: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UInt16 Interleave;

		/// <summary>
		/// Логический номер первого блока первого сегмента битовой карты
		/// </summary>
		[			Map(".BMST:  .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UInt16 BitMapStartBlockNumber;

		/// <summary>
		/// Bitmap pointers
		/// </summary>
		[			Map(".BMPTR: .BLKW 70.", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UInt16[] BitMapPointers;

		/// <summary>
		/// A trailing dot, as in "70.", marks a decimal count in MACRO-11. MFD1 spans 1+1+1+70 = 73
		/// words, or 146 bytes.
		/// </summary>
		static MFD1()
		{
			MapperHelpers.StaticFieldsValueUpdater<MFD1>();
		}

		public MFD1(IArray<byte> data, long baseOffset = 0)
		{
			MapperHelpers.OneWayMapper(this, data, baseOffset);
		}
	}

	/// <summary>
	/// MFD2 structures
	/// </summary>
	[Serializable]
	[Macro(".MFD2")]
	public class MFD2
	{
		/// <summary>
		/// Логический номер MFD3
		/// </summary>
		[			Map(".MFD3L: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UInt16 MFD3Link;

		/// <summary>
		/// Записи UFD по 4 слова: UIC, первый блок UFD, число слов в записи UFD, 0
		/// </summary>
		[			Map(".UFDS:  .BLKW 252.", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UInt16[] Entries;

		/// <summary>
		/// MFD2 spans 1+252 = 253 words, or 506 bytes. At 4 words per UFD entry, Entries holds 63
		/// entries.
		/// </summary>
		static MFD2()
		{
			MapperHelpers.StaticFieldsValueUpdater<MFD2>();
		}

		public MFD2(IArray<byte> data, long baseOffset = 0)
		{
			MapperHelpers.OneWayMapper(this, data, baseOffset);
		}
	}

	/// <summary>
	/// Bit maps structures
	/// </summary>
	[Serializable]
	[Macro(".BMPDF")]
	public class BitMapSegment
	{
		/// <summary>
		/// Номер следующей секции или 0
		/// </summary>
		[			Map(".LINK: .BLKW  1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UInt16 LinkNext;

		/// <summary>
		/// Номер (логический) блока данного фрагмента
		/// </summary>
		[			Map(".MNum: .BLKW  1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UInt16 MapNumber;

		/// <summary>
		/// Размер в KWords
		/// </summary>
		[			Map(".MSIZ: .BLKW  1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UInt16 MapSize;

		/// <summary>
		/// Первый номер блока карты этой секции (MapNumber * 1024 * 16)
		/// </summary>
		[			Map(".FMAP: .BLKW  1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UInt16 FirstMapNumber;

		/// <summary>
		/// Сама битовая карта - слова в битах
		/// </summary>
		[			Map(".BMP:  .BLKW 60.", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)		]
		public UInt16[] BitMaps;

		/// <summary>
		/// A bitmap segment spans 4+60 = 64 words, or 128 bytes, the same as DOS11SmallBlockSize.
		/// Its 60 map words carry 960 bits.
		/// </summary>
		static BitMapSegment()
		{
			MapperHelpers.StaticFieldsValueUpdater<BitMapSegment>();
		}

		public BitMapSegment(IArray<byte> data, long baseOffset = 0)
		{
			MapperHelpers.OneWayMapper(this, data, baseOffset);
		}
	}
}
