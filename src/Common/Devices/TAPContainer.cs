using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.Common.Devices
{
	public class TAPContainer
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

		static TAPContainer() {
			MapperHelpers.StaticFieldsValueUpdater<TAPContainer>();
		}

		public TAPContainer(IArray<byte> data, long baseOffset = 0L) {
			MapperHelpers.OneWayMapper(this, data, baseOffset);
		}
	}
}
