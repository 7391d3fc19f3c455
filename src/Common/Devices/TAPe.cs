/*
 * Holds a tape image as an array of TAPRecord filled from a byte source through
 * MapperHelpers.OneWayMapper. TapeSize reports its total byte length as the sum of each record's
 * FullLength.
 */
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.Common.Devices
{
	public class TAPe
	{
		[Map(".BLKC ?", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
		public TAPRecord[] Tape { get; set; }

		public long TapeSize {
			get {
				long result = 0;
				foreach (var record in this.Tape) {
					result += record.FullLength;
				}
				return result;
			}
		}

		static TAPe() {
			MapperHelpers.StaticFieldsValueUpdater<TAPe>();
		}

		public TAPe(IArray<byte> data, long baseOffset = 0L) {
			MapperHelpers.OneWayMapper(this, data, baseOffset);
		}
	}
}
