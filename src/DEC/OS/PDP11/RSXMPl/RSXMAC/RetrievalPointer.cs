/*
 * Describes one retrieval pointer, a count and a starting logical block number, filled from a byte
 * array at an offset.
 */
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;

/// <summary>
/// RetrievalPointer
/// </summary>
/// <remarks>RSX-11M+ Extended System Macros Reference Manual. FHD.MAC</remarks>
[Macro("FHDO1$")]
public class RetrievalPointer
{
    [Map("M.CNT: .BLKB ?M.CTSZ")] public uint Count;
    [Map("M.LBN: .BLKB ?M.LBSZ")] public uint StartLBN;

    /// <summary>
    /// Field widths come from the symbolic sizes named in the Map strings.
    /// </summary>
    public RetrievalPointer(IArray<byte> data, long baseOffset = 0) => MapperHelpers.OneWayOrdinalMapper(this, data, baseOffset);

    static RetrievalPointer() => MapperHelpers.StaticFieldsValueUpdater<RetrievalPointer>();
}
