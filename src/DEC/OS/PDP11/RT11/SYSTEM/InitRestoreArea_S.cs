/*
 * Exposes the saved directory header and two saved directory entries as properties whose getters
 * and setters go through MapperHelpers by name, casting the results to DirectoryHeader_S and
 * DirectoryEntry_S. Construction follows the DWArea_S pattern: one StaticFieldsValueUpdater call
 * per type, then either a view over an existing MappedToByteArray at baseOffset or a parameterless
 * TwoWayMapper setup at offset 0.
 */
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM
{
    [System.Serializable]
    [Macro(".HINDF")]
    public class InitRestoreArea_S : BaseMappedClass
    {
        [Ru.RenleRen.Types.MappedArrays.Attributes.Map("HIN.DH: .BLKB ?@<LEN>", Ru.RenleRen.Types.MappedArrays.Attributes.PDP11Type.ByDescription, Ru.RenleRen.Types.MappedArrays.Attributes.ByteOrder.LittleByteEndian)]
        public DirectoryHeader_S SavedDirectoryHeader
        {
            // The cast throws InvalidCastException if GetValue returns an object of another type,
            // while a null result passes through as null.
            get => ((DirectoryHeader_S)(Ru.RenleRen.Helpers.MapperHelpers.GetValue(this,"SavedDirectoryHeader")));
            set => Ru.RenleRen.Helpers.MapperHelpers.SetValue(this,"SavedDirectoryHeader",value);
        }

        [Ru.RenleRen.Types.MappedArrays.Attributes.Map("HIN.E1: .BLKB ?@<LEN>", Ru.RenleRen.Types.MappedArrays.Attributes.PDP11Type.ByDescription, Ru.RenleRen.Types.MappedArrays.Attributes.ByteOrder.LittleByteEndian)]
        public DirectoryEntry_S Saved1DirectoryEntry
        {
            get => ((DirectoryEntry_S)(Ru.RenleRen.Helpers.MapperHelpers.GetValue(this,"Saved1DirectoryEntry")));
            set => Ru.RenleRen.Helpers.MapperHelpers.SetValue(this,"Saved1DirectoryEntry",value);
        }

        /// <summary>
        /// Shares the DirectoryEntry_S type with Saved1DirectoryEntry; only the HIN.E2 label and
        /// the property-name key tell the two apart.
        /// </summary>
        [Ru.RenleRen.Types.MappedArrays.Attributes.Map("HIN.E2: .BLKB ?@<LEN>", Ru.RenleRen.Types.MappedArrays.Attributes.PDP11Type.ByDescription, Ru.RenleRen.Types.MappedArrays.Attributes.ByteOrder.LittleByteEndian)]
        public DirectoryEntry_S Saved2DirectoryEntry
        {
            get => ((DirectoryEntry_S)(Ru.RenleRen.Helpers.MapperHelpers.GetValue(this,"Saved2DirectoryEntry")));
            set => Ru.RenleRen.Helpers.MapperHelpers.SetValue(this,"Saved2DirectoryEntry",value);
        }

        static InitRestoreArea_S()
        {
            Ru.RenleRen.Helpers.MapperHelpers.StaticFieldsValueUpdater<InitRestoreArea_S>();
        }

        public InitRestoreArea_S(Ru.RenleRen.Types.MappedToByteArray data, System.Int64 baseOffset = 0) : base(data,baseOffset)
        {
        }
        public InitRestoreArea_S()
        {
            Ru.RenleRen.Helpers.MapperHelpers.TwoWayMapper(this,0);
        }
    }
}
