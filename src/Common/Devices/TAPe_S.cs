/*
 * Builds a tape image in memory as a growable list of TAPRecord; the list starts empty, so
 * TapeSize is 0 until records are added.
 */
using System.Collections.Generic;

namespace Ru.RenleRen.Common.Devices
{
	public class TAPe_S
	{
		public List<TAPRecord> Tape { get; private set; }

		public long TapeSize {
			get {
				long result = 0;
				foreach (var record in this.Tape) {
					result += record.FullLength;
				}
				return result;
			}
		}

		public TAPe_S() {
			this.Tape = new List<TAPRecord>();
		}
	}
}
