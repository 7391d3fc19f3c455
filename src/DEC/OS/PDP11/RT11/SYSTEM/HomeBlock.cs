/*
 * Lays out a home block as a sequence of Map-attributed fields in MACRO-11 style directives:
 * nested areas typed DWArea, InitRestoreArea and BUPHomeBlock, word arrays, single words, text
 * fields, and a final checksum word. Unlike the _S classes, the members are plain fields, filled
 * once by MapperHelpers.OneWayMapper in the constructor after StaticFieldsValueUpdater has run for
 * the type. Assigning a field afterwards runs no code.
 */
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM
{
    [System.Serializable]
    [Macro(".HOMDF")]
    public class HomeBlock
    {
        [Map("HB.DWC: .BLKB ?@<LEN>", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public DWArea DWAreaInHomeBlock;

        /// <summary>
        /// In directive notation ".=0" moves the location counter back to zero, so this table
        /// starts at the same offset as DWAreaInHomeBlock and the two views overlap.
        /// </summary>
        [Set(".=0")]
        [Map("HB.BAD: .BLKW 101", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public IArray<System.UInt16> BadBlockReplacementTable;

        [Map("HB.RS1: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public System.UInt16 Reserved1;

        [Map("HB.INI: .BLKB ?@<LEN>", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public InitRestoreArea InitRestoreArea;

        [Map("HB.BUP: .BLKB ?@<LEN>", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public BUPHomeBlock BUPHomeBlock;
        [Map("HB.RS2: .BLKW 101", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public IArray<System.UInt16> Reserved2;


        [Map("HB.USE: .BLKW 100", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public IArray<System.UInt16> UserArea;

        [Map("HB.STR: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public System.UInt16 FirstDataBlockNumber;

        [Map("HB.RTE: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public System.UInt16 RTE;

        [Map("HB.RS3: .BLKW 7", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public IArray<System.UInt16> Reserved3;


        [Map("HB.CLU: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public System.UInt16 ClusterSize;

        [Map("HB.DIR: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public System.UInt16 DirectoryFirstBlockNumber;

        /// <summary>
        /// Decoded as Radix-50, which packs three characters into this one 16-bit word, rather than
        /// by description like the other fields.
        /// </summary>
        [Map("HB.VER: .BLKW 1", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
        public System.String SystemVersion;

        [Map("HB.ID:  .BLKB 14", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public System.String VolumeID;

        [Map("HB.OWN: .BLKB 14", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public System.String OwnerName;

        [Map("HB.SID: .BLKB 14", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public System.String SystemID;

        [Map("HB.RS4: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public System.UInt16 Reserved4;

        /// <summary>
        /// Carries no Map attribute, so it takes up no bytes in the layout, and no Map entry reads
        /// its value from data.
        /// </summary>
        [CheckSumm]
        public System.Boolean IsCheckSumValid;

        [Map("HB.CKS: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public System.UInt16 CheckSum;

        static HomeBlock()
        {
            Ru.RenleRen.Helpers.MapperHelpers.StaticFieldsValueUpdater<HomeBlock>();
        }

        /// <summary>
        /// baseOffset defaults to 0, so the block is read from the start of data unless another
        /// offset is given.
        /// </summary>
        public HomeBlock(Ru.RenleRen.Support.Interfaces.IArray<System.Byte> data, System.Int64 baseOffset = 0)
        {
            Ru.RenleRen.Helpers.MapperHelpers.OneWayMapper(this, data, baseOffset);
        }
    }
}
