/*
 * Models one tape record framed by 32-bit little-endian length words before and after its data.
 * Each word carries the length in its low 28 bits and a record class in its top 4 bits. One
 * constructor fills a record from a byte source at an offset through MapperHelpers.OneWayMapper,
 * and the other two build a good-data record from bytes. ToArray writes the record back out with
 * the class merged into each length word.
 */
using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;

namespace Ru.RenleRen.Common.Devices {
	public class TAPRecord {
		private int beforeLength;
		private byte beforeClass;
		private int afterLength;
		private byte afterClass;

		/// <summary>
		/// Record class by top nibble: 0 with length 0 is a tape mark, 0 with a length is good
		/// data, 1-6 is private data, 7 a private marker, 8 bad data, 9-13 reserved, 14 tape
		/// description and 15 a reserved marker.
		/// </summary>
		public bool IsTapeMark {
			get { return this.BeforeClass == 0 && this.BeforeLength == 0; }
		}

		public bool IsGoodData {
			get { return this.BeforeClass == 0 && this.BeforeLength > 0; }
		}

		public bool IsPrivateData {
			get { return 1 <= this.BeforeClass && !(this.BeforeClass > 6); }
		}

		public bool IsPrivateMarker {
			get { return this.BeforeClass == 7; }
		}

		public bool IsBadData {
			get { return this.BeforeClass == 8; }
		}

		public bool IsReservedData {
			get { return 9 <= this.BeforeClass && !(this.BeforeClass > 13); }
		}

		public bool IsTapeDescriptionData {
			get { return this.BeforeClass == 14; }
		}

		public bool IsReservedMarker {
			get { return this.BeforeClass == 15; }
		}

		[Map("BLength: .BLKB 4", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
		public int BeforeLength {
			get { return this.beforeLength; }
			// Keeps only the low 28 bits, so assigning the whole length word drops the class
			// nibble; for example, 0x80000200 stores 512.
			set { this.beforeLength = value & 0x0FFFFFFF; }
		}

		[Map("BClass: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian), Set(".=.-1")]
		public byte BeforeClass {
			get { return this.beforeClass; }
			// Keeps the top nibble of the byte, so 0x80 becomes 8 (bad data); ToArray puts this
			// nibble in the high byte of the length word.
			set { this.beforeClass = checked((byte)(value / 16)); }
		}

		[Map(".BLKB ?BLength", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
		public SmartArray<byte> Data {
			get;
			set;
		}

		/// <summary>
		/// Trailing copy of the length word, which ToArray writes into the last four bytes of the
		/// record.
		/// </summary>
		[Map("ALength: .BLKB 4", PDP11Type.ByDescription, ByteOrder.LittleByteEndianNoWordAlignment), OnlyIfGT("BLength", 0L)]
		public int AfterLength {
			get { return this.afterLength; }
			set { this.afterLength = value & 0x0FFFFFFF; }
		}

		[Map("AClass: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian), Set(".=.-1"), OnlyIfGT("BLength", 0L)]
		public byte AfterClass {
			get { return this.afterClass; }
			set { this.afterClass = checked((byte)(value / 16)); }
		}

		public long FullLength {
			get { return MapperHelpers.GetOffsetByMemberName(this, null); }
		}

		/// <summary>
		/// Runs once before the type is first used, ahead of any mapping.
		/// </summary>
		static TAPRecord() {
			MapperHelpers.StaticFieldsValueUpdater<TAPRecord>();
		}

		/// <summary>
		/// Builds a good-data record in which both lengths equal the array length and both classes
		/// are 0. A null or empty array leaves Data unset, and its length of 0 makes the record a
		/// tape mark.
		/// </summary>
		public TAPRecord(byte[] data) {
			var loadedLength = data.IsNotNull() ? data.Length : 0;			
			this.beforeLength = loadedLength;
			this.beforeClass = 0;
			this.afterLength = loadedLength;
			this.afterClass = 0;
			if (data.IsNotNull() && data.Length > 0) {
				this.Data = new SmartArray<byte>(data);
			}
		}

		public TAPRecord(SmartArray<byte> data) {
			// Lengths are stored as int, so data longer than int.MaxValue is rejected.
			if (data.IsNotNull() && data.Length > int.MaxValue) {
				throw new System.InvalidCastException();
			}
			long loadedLength = data.IsNotNull() ? data.Length : 0;			
			this.beforeLength = (int)loadedLength;
			this.beforeClass = 0;
			this.afterLength = (int)loadedLength;
			this.afterClass = 0;
			if (data.IsNotNull() && data.Length > 0) {
				this.Data = new SmartArray<byte>(data);
			}
		}

		/// <summary>
		/// Fills the mapped members from data, starting at baseOffset.
		/// </summary>
		public TAPRecord(IArray<byte> data, long baseOffset = 0L) {
			MapperHelpers.OneWayMapper(this, data, baseOffset);
		}

		/// <summary>
		/// Produces FullLength bytes: the leading length word at bytes 0-3, Data from byte 4, and
		/// the trailing length word in the last four bytes.
		/// </summary>
		public byte[] ToArray() {
			var array = new byte[this.FullLength];

			var beforeBytes = System.BitConverter.GetBytes(this.BeforeLength);
			// Example: length 512 with class 8 gives the bytes 00 02 00 80.
			beforeBytes[3] = (byte)(this.BeforeClass * 16 + beforeBytes[3] % 16);
			array[0] = beforeBytes[0];
			array[1] = beforeBytes[1];
			array[2] = beforeBytes[2];
			array[3] = beforeBytes[3];

			if (this.Data.IsNotNull()) {
				for (int i = 0; i < this.Data.Length; i++) {
					array[4 + i] = this.Data[i];
				}
			}

			var afterBytes = System.BitConverter.GetBytes(this.AfterLength);
			afterBytes[3] = (byte)(this.AfterClass * 16 + afterBytes[3] % 16);
			array[array.Length - 4] = afterBytes[0];
			array[array.Length - 3] = afterBytes[1];
			array[array.Length - 2] = afterBytes[2];
			array[array.Length - 1] = afterBytes[3];

			return array;
		}
	}

}
