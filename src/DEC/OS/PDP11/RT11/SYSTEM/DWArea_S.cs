/*
 * Describes a block of three 16-bit little-endian words, DWH.C0 to DWH.C2, as a mapped class whose
 * properties read and write through MapperHelpers instead of holding values themselves. The static
 * constructor runs MapperHelpers.StaticFieldsValueUpdater once for the type before its first use.
 * An instance is then either bound to an existing MappedToByteArray at a base offset, or set up
 * with no arguments by TwoWayMapper at offset 0.
 */
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM
{
    [System.Serializable]
    [Macro(".DWHDF")]
    public class DWArea_S : BaseMappedClass
    {
        [Ru.RenleRen.Types.MappedArrays.Attributes.Map("DWH.C0: .BLKW 1", Ru.RenleRen.Types.MappedArrays.Attributes.PDP11Type.ByDescription, Ru.RenleRen.Types.MappedArrays.Attributes.ByteOrder.LittleByteEndian)]
        public System.UInt16 DWH_C0
        {
            // The string key must equal the property name, so renaming the property without also
            // changing this string breaks the lookup.
            get => ((System.UInt16)(Ru.RenleRen.Helpers.MapperHelpers.GetValue(this,"DWH_C0")));
            set => Ru.RenleRen.Helpers.MapperHelpers.SetValue(this,"DWH_C0",value);
        }

        [Ru.RenleRen.Types.MappedArrays.Attributes.Map("DWH.C1: .BLKW 1", Ru.RenleRen.Types.MappedArrays.Attributes.PDP11Type.ByDescription, Ru.RenleRen.Types.MappedArrays.Attributes.ByteOrder.LittleByteEndian)]
        public System.UInt16 DWH_C1
        {
            get => ((System.UInt16)(Ru.RenleRen.Helpers.MapperHelpers.GetValue(this,"DWH_C1")));
            set => Ru.RenleRen.Helpers.MapperHelpers.SetValue(this,"DWH_C1",value);
        }

        [Ru.RenleRen.Types.MappedArrays.Attributes.Map("DWH.C2: .BLKW 1", Ru.RenleRen.Types.MappedArrays.Attributes.PDP11Type.ByDescription, Ru.RenleRen.Types.MappedArrays.Attributes.ByteOrder.LittleByteEndian)]
        public System.UInt16 DWH_C2
        {
            get => ((System.UInt16)(Ru.RenleRen.Helpers.MapperHelpers.GetValue(this,"DWH_C2")));
            set => Ru.RenleRen.Helpers.MapperHelpers.SetValue(this,"DWH_C2",value);
        }

        static DWArea_S()
        {
            Ru.RenleRen.Helpers.MapperHelpers.StaticFieldsValueUpdater<DWArea_S>();
        }

        /// <summary>
        /// Hands the shared buffer and the offset to BaseMappedClass, which places this view's
        /// words at baseOffset within data.
        /// </summary>
        public DWArea_S(Ru.RenleRen.Types.MappedToByteArray data, System.Int64 baseOffset = 0) : base(data,baseOffset)
        {
        }
        public DWArea_S()
        {
            Ru.RenleRen.Helpers.MapperHelpers.TwoWayMapper(this,0);
        }
    }
}
