using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM
{
    /// <summary>
    /// Block numbers are 16-bit, so the largest volume is 65535 * 512 = 33,553,920 bytes.
    /// </summary>
    public sealed class RT11Definitions
    {
        /// <summary>
        /// RT-11 file system block size is a constant 512 bytes
        /// </summary>
        public const ushort RT11BlockSize = 512;

        /// <summary>
        /// RT-11 max media size: 65535 blocks
        /// </summary>
        public const long RT11MaxBlockCount = ushort.MaxValue;
    }

    /// <summary>
    /// Boot Area & RT‑11 System Area & Boot Arrays
    /// </summary>
    [Macro(".BBSDF")]
    [Serializable]
    public class BootBlock
    {
        /// <summary>
        /// First word of the block; the BS_ values below are the ones it is compared with.
        /// </summary>
        [Map("BS.1ST: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort FirstInstruction;
        /// <summary>
        /// These are static readonly rather than const because they come from parsing octal text at
        /// run time. So they cannot serve as case labels or attribute arguments.
        /// </summary>
        public static readonly ushort BS_NOP = Support.Converters.OctalConverters.Octal("000240");
        public static readonly ushort BS_NP1 = Support.Converters.OctalConverters.Octal("000260");
        public static readonly ushort BS_PRO = Support.Converters.OctalConverters.Octal("000000");
        public static readonly ushort BS_UVX = Support.Converters.OctalConverters.Octal("010000");

        [Map("BS.2ND: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort SecondInstruction;
        /// <summary>
        /// The '.=.-2' set steps the location counter back a word. The offset and branch-flag bytes
        /// therefore share storage with the preceding word instead of extending the block.
        /// </summary>
        [Map("BS.OFS: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [Set(".=.-2")]
        public byte OffsetToInstructionSet;
        [Map("BS.BRX: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte BranchFlag;
        /// <summary>
        /// Values expected in BranchFlag, parsed the same way as the instruction words.
        /// </summary>
        public static readonly byte BS_RES = (byte)Support.Converters.OctalConverters.Octal("000");
        public static readonly byte BS_BR = (byte)Support.Converters.OctalConverters.Octal("001");

        /// <summary>
        /// Runs once per type before first use, so mapper setup precedes the mapping constructor.
        /// </summary>
        static BootBlock()
        {
            Helpers.MapperHelpers.StaticFieldsValueUpdater<BootBlock>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Data to map</param>
        /// <param name="baseOffset">Start offset</param>
        public BootBlock(Support.Interfaces.IArray<byte> data, long baseOffset = 0)
        {
            // Fields are read once from data at baseOffset. Nothing in this class writes them
            // back.
            Helpers.MapperHelpers.OneWayMapper(this, data, baseOffset);
        }
    }

    /// <summary>
    /// BUP home block: Virtual device directory first block
    /// <example>
    ///<code>
    /// BUP.TAG:  0x0042 0x0055 0x0050 0x0000 '...BUP...' ASCII
    /// BP.FIL: none
    /// BP.TYP: none
    /// BP.VOL: 0x0001 0x0000 ... Volume no
    /// BP.TOT: 0x0001 0x0000 ... Max volume no
    /// BP.SIZ: 0xFFFF 0xFFFF ... Min volume size
    /// BP.TSZ: 0xFFFF 0xFFFF ... Max volume size
    ///</code>
    ///</example>
    /// </summary>
    [Macro(".BUPDF")]
    [Serializable]
    public class BUPHomeBlock
    {
        /// <summary>
        /// Allocated in sequence, the 3-, 6- and 3-byte strings take bytes 0-11. So BP.VOL starts
        /// at byte 12 and BP.TSZ at byte 18, and changing any count shifts every later field.
        /// </summary>
        [Map("BP.TAG: .BLKB 3", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public string BUPTag;

        [Map("BP.FIL: .BLKB 6", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public string BackupName;

        [Map("BP.TYP: .BLKB 3", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public string BackupType;

        [Map("BP.VOL: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort CurrentVolumeNumber;

        [Map("BP.TOT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort MaximumVolumeNumber;

        [Map("BP.SIZ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort SmallestVolumeSize;

        [Map("BP.TSZ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort TotalVolumeSize;

        static BUPHomeBlock()
        {
            Helpers.MapperHelpers.StaticFieldsValueUpdater<BUPHomeBlock>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Data to map</param>
        /// <param name="baseOffset">Start offset</param>
        public BUPHomeBlock(Support.Interfaces.IArray<byte> data, long baseOffset = 0)
        {
            Helpers.MapperHelpers.OneWayMapper(this, data, baseOffset);
        }
    }

    /// <summary>
    /// BUP home block: Virtual device directory first block, mapable
    /// <example>
    ///<code>
    /// BUP.TAG:  0x0042 0x0055 0x0050 0x0000 '...BUP...' ASCII
    /// BP.FIL: none
    /// BP.TYP: none
    /// BP.VOL: 0x0001 0x0000 ... Volume no
    /// BP.TOT: 0x0001 0x0000 ... Max volume no
    /// BP.SIZ: 0xFFFF 0xFFFF ... Min volume size
    /// BP.TSZ: 0xFFFF 0xFFFF ... Max volume size
    ///</code>
    ///</example>
    /// </summary>
    [Macro(".BUPDF")]
    [Serializable]
    public class BUPHomeBlock_S : Types.MappedArrays.Attributes.BaseMappedClass
    {
        /// <summary>
        /// Each key passed to the mapper must equal its property name. The descriptions must stay
        /// identical to BUPHomeBlock so both classes read the same bytes.
        /// </summary>
        [Map("BP.TAG: .BLKB 3", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public string BUPTag
        {
            get { return (string)(Helpers.MapperHelpers.GetValue(this, "BUPTag")); }
            set { Helpers.MapperHelpers.SetValue(this, "BUPTag", value); }
        }

        [Map("BP.FIL: .BLKB 6", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public string BackupName
        {
            get { return (string)(Helpers.MapperHelpers.GetValue(this, "BackupName")); }
            set { Helpers.MapperHelpers.SetValue(this, "BackupName", value); }
        }

        [Map("BP.TYP: .BLKB 3", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public string BackupType
        {
            get { return (string)(Helpers.MapperHelpers.GetValue(this, "BackupType")); }
            set { Helpers.MapperHelpers.SetValue(this, "BackupType", value); }
        }

        [Map("BP.VOL: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort CurrentVolumeNumber
        {
            get { return (ushort)(Helpers.MapperHelpers.GetValue(this, "CurrentVolumeNumber")); }
            set { Helpers.MapperHelpers.SetValue(this, "CurrentVolumeNumber", value); }
        }

        [Map("BP.TOT: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort MaximumVolumeNumber
        {
            get { return (ushort)(Helpers.MapperHelpers.GetValue(this, "MaximumVolumeNumber")); }
            set { Helpers.MapperHelpers.SetValue(this, "MaximumVolumeNumber", value); }
        }

        [Map("BP.SIZ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort SmallestVolumeSize
        {
            get { return (ushort)(Helpers.MapperHelpers.GetValue(this, "SmallestVolumeSize")); }
            set { Helpers.MapperHelpers.SetValue(this, "SmallestVolumeSize", value); }
        }

        [Map("BP.TSZ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort TotalVolumeSize
        {
            get { return (ushort)(Helpers.MapperHelpers.GetValue(this, "TotalVolumeSize")); }
            set { Helpers.MapperHelpers.SetValue(this, "TotalVolumeSize", value); }
        }

        static BUPHomeBlock_S()
        {
            // Runs once per type before first use, so mapper setup precedes either constructor.
            Helpers.MapperHelpers.StaticFieldsValueUpdater<BUPHomeBlock_S>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Data to map</param>
        /// <param name="baseOffset">Start offset</param>
        public BUPHomeBlock_S(Types.MappedToByteArray data, long baseOffset = 0)
            : base(data, baseOffset)
        {
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public BUPHomeBlock_S() : base()
        {
            // Even without a data array, the instance is still handed to the mapper, at offset 0.
            Helpers.MapperHelpers.TwoWayMapper(this, 0);
        }
    }

    /// <summary>
    /// DECtape directory area for RT-11
    /// </summary>
    [Macro(".DWHDF")]
    [Serializable]
    public class DWArea
    {
        /// <summary>
        /// Three consecutive words at bytes 0, 2 and 4 of the area.
        /// </summary>
        [Map("DWH.C0: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort DWH_C0;
        [Map("DWH.C1: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort DWH_C1;
        [Map("DWH.C2: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort DWH_C2;
        static DWArea()
        {
            // Runs once per type before first use, so mapper setup precedes the mapping
            // constructor.
            Helpers.MapperHelpers.StaticFieldsValueUpdater<DWArea>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data">Data to map</param>
        /// <param name="baseOffset">Start offset</param>
        public DWArea(Support.Interfaces.IArray<byte> data, long baseOffset = 0)
        {
            Helpers.MapperHelpers.OneWayMapper(this, data, baseOffset);
        }
    }
}
