/*
 * Groups a saved directory header and two saved directory entries as three nested Map fields, read
 * once from a byte array by OneWayMapper at the given offset. InitRestoreArea_S exposes the same
 * layout through mapper-backed properties.
 */
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM
{
    [System.Serializable]
    [Macro(".HINDF")]
    public class InitRestoreArea
    {
        [Map("HIN.DH: .BLKB ?@<LEN>", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public DirectoryHeader SavedDirectoryHeader;

        /// <summary>
        /// Both saved entries use the DirectoryEntry type, so they share one layout and differ only
        /// in their label and position.
        /// </summary>
        [Map("HIN.E1: .BLKB ?@<LEN>", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public DirectoryEntry Saved1DirectoryEntry;

        [Map("HIN.E2: .BLKB ?@<LEN>", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public DirectoryEntry Saved2DirectoryEntry;

        static InitRestoreArea()
        {
            Ru.RenleRen.Helpers.MapperHelpers.StaticFieldsValueUpdater<InitRestoreArea>();
        }

        public InitRestoreArea(Ru.RenleRen.Support.Interfaces.IArray<System.Byte> data, System.Int64 baseOffset = 0)
        {
            Ru.RenleRen.Helpers.MapperHelpers.OneWayMapper(this, data, baseOffset);
        }
    }
}
