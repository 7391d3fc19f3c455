using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.EXEMC;

/// <summary>
/// LUN Descriptor - <see cref="LD" />
/// </summary>
[Serializable]
public class LUNDescriptor
{
    /// <summary>
    /// Never assigned in this file, so it stays zero unless the helper called from the static
    /// constructor fills it. The label reserves no storage of its own.
    /// </summary>
    [Map("LEN:", PDP11Type.ByDescription)]
    public static readonly ushort Length;

    /// <summary>
    /// LUN Addresses of UCB
    /// </summary>
    [Map("UCBADR: .BLKW 1", PDP11Type.ByDescription)]
    public ushort UCBAddress { get; private set; }

    /// <summary>
    /// LUN Window Blocks Pointer - <see cref="LD$WBP" />
    /// </summary>
    [Map("WBP:    .BLKW 1", PDP11Type.ByDescription)]
    public ushort WindowBlockPointer { get; private set; }


    /// <summary>
    /// Reads the descriptor from data starting at baseOffset. The default of 0 reads from the start
    /// of the array.
    /// </summary>
    public LUNDescriptor(IArray<byte> data, long baseOffset = 0) : base()
    {
        // Both properties have private setters, so this call is the only place in the shown code
        // that gives them values.
        this.OneWayMapper(data, baseOffset);
    }

    static LUNDescriptor()
    {
        // Runs once, before the type is first used. By the language rules, this is the only place
        // where the static readonly Length can still be written.
        MapperHelpers.StaticFieldsValueUpdater<LUNDescriptor>();
    }
}


/// <summary>
/// LUN Descriptor Table - <see cref="LD" />
/// ; LUN Descriptor Table, LD, contains the names and storage locations
/// ; for up to 254 LUNs assigned to a task
/// LUN Descriptor (<see cref="LUNDescriptor" />)
/// </summary>
/// <returns>
///; LD$NAM 2	two ASCII characters of device name
///; LD$UCB 1	LUN addresses of UCB
///; LD$WBP 1 	LUN window blocks pointer
///
///; Each LD occupies 4 bytes.
///
/// </returns>
[Serializable]
public class LUNDefinition
{
    /// <summary>
    /// Stays zero unless the helper called from the static constructor fills it.
    /// </summary>
    [Map("LEN:", PDP11Type.ByDescription)]
    public static readonly ushort Length;

    /// <summary>
    /// Device name (two ASCII characters[RAM])
    /// </summary>
    [Map("LD$NAM: .BLKB 2", PDP11Type.ByDescription)]
    public string DeviceName { get; private set; } = string.Empty;

    /// <summary>
    /// Full device name (2 chars + unit)
    /// </summary>
    public string FullName
    {
        get
        {
            // The name is built lazily and then cached; once non-empty it is never rebuilt. While
            // DeviceName is empty, nothing is cached and an empty string is returned. The unit is
            // appended in octal, so name "DB" with unit 8 gives "DB10".
            if (fullName.IsNullOrEmpty() && DeviceName.IsNotNullOrEmpty())
                fullName = $"{DeviceName}{OctalConverters.Octal(DeviceUnit, 1)}";

            return fullName;
        }
    }
    /// <summary>
    /// Empty means FullName has not been built yet.
    /// </summary>
    private string fullName=string.Empty;

    /// <summary>
    /// Device unit number
    /// </summary>
    [Map("LD$UNT: .BLKW 1", PDP11Type.ByDescription)]
    public ushort DeviceUnit { get; private set; }

    /// <param name="data"></param>
    public LUNDefinition(IArray<byte> data, long baseOffset = 0) : base()
    {
        // The properties have private setters and are filled only here, before FullName can first
        // be read.
        this.OneWayMapper(data, baseOffset);
    }
    static LUNDefinition()
    {
        MapperHelpers.StaticFieldsValueUpdater<LUNDefinition>();
    }
}






/// <summary>
/// Window Block- <see cref="WD.HDR" />  (size= <see cref="WD.BLGH" /> )
/// </summary>
[Serializable]
[Macro("HDRDF$")]
public class WindowBlock
{
    /// <summary>
    /// Address of partition control block (PCB) for this partition or region  <see cref="W.BPCB" />
    /// </summary>
    [Map("W.BPCB: .BLKW 1", PDP11Type.ByDescription)]
    public ushort PartitionControlBlockAddress;

    /// <summary>
    /// Low virtual address limit [?Base]  <see cref="W.BLVR" />
    /// </summary>
    [Map("W.BLVR: .BLKW 1", PDP11Type.ByDescription)]
    public ushort LowVirtualAddressLimit;

    /// <summary>
    /// High virtual address limit  [?TOP]  <see cref="W.BHVR" />
    /// </summary>
    [Map("W.BHVR: .BLKW 1", PDP11Type.ByDescription)]
    public ushort HighVirtualAddressLimit;

    /// <summary>
    /// Address attachment descriptor block  for this window or 0 if this window is not attached        <see cref="W.BATT" />
    /// </summary>
    [Map("W.BATT: .BLKW 1", PDP11Type.ByDescription)]
    public ushort AttachmentDescriptorAddress;

    /// <summary>
    /// Size of window [?Size]  <see cref="W.BSIZ" />
    /// </summary>
    [Map("W.BSIZ: .BLKW 1", PDP11Type.ByDescription)]
    public ushort WindowsSizeIn64b;

    /// <summary>
    /// Offset into partition in 64 word blocks [?Offset]  <see cref="W.BOFF" />
    /// </summary>
    [Map("W.BOFF: .BLKW 1", PDP11Type.ByDescription)]
    public ushort OffsetIntoPartitionIn64b;

    /// <summary>
    /// Address of first PDR to map [v4]  <see cref="W.BFPD" />
    /// </summary>
    [Map("W.BFPD: .BLKB 1", PDP11Type.ByDescription)]
    public byte FirstPDRAddress;

    /// <summary>
    /// Number of PDRs to fill in [?Npdrs]  <see cref="W.BNPD" />
    /// </summary>
    [Map("W.BNPD: .BLKB 1", PDP11Type.ByDescription)]
    public byte PDRsToMapNumber;

    /// <summary>
    /// Contents of last PDR loaded <see cref="W.BLPD" />
    /// </summary>
    [Map("W.BLPD: .BLKW 1", PDP11Type.ByDescription)]
    public ushort LastPDRContent;

    /// <summary>
    /// Size of window block <see cref="W.BLGH" />
    /// </summary>
    [Map("W.BLGH:", PDP11Type.ByDescription)]
    public static readonly ushort Length;

    /// <summary>
    /// Reads the window block from data at baseOffset. The fields are public, so callers can change
    /// them after mapping.
    /// </summary>
    public WindowBlock(IArray<byte> data, long baseOffset = 0) : base()
    {
        this.OneWayMapper(data, baseOffset);
    }
    /// <summary>
    /// Length is the only static field here. Its label W.BLGH comes after the last field, so it
    /// stands for the size of the block rather than a field in it.
    /// </summary>
    static WindowBlock()
    {
        MapperHelpers.StaticFieldsValueUpdater<WindowBlock>();
    }

}
