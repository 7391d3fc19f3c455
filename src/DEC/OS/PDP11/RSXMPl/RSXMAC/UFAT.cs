/*
 * Maps a record attribute block from a byte array into typed fields and turns its two coded bytes
 * into readable text. The record type byte splits into a format nibble and an organization nibble,
 * which the Is properties test and SF_RTYP names as text. The flags in F_RATT feed SF_RATT. The
 * static constructor fills S_FATT before the type is first used.
 */
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;

/// <summary>
/// FAT (record attributes)
/// </summary>
/// <remarks>RSX-11M+ Extended System Macros Reference Manual. FHD.MAC</remarks>
[Macro("FHDOF$")]
public class UFAT
{
    [Map("F.RTYP: .BLKB 1")] public byte F_RTYP;
    [Map("F.RATT: .BLKB 1")] public RecordAttributes F_RATT;
    [Map("F.RSIZ: .BLKW 1")] public ushort F_RSIZ;
    /// <summary>
    /// Two-word values are read with big word order.
    /// </summary>
    [Map("F.HIBK: .BLKW 2", PDP11Type.ByDescription, ByteOrder.BigWordEndian)] public uint F_HIBK;
    [Map("F.EFBK: .BLKW 2", PDP11Type.ByDescription, ByteOrder.BigWordEndian)] public uint F_EFBK;
    [Map("F.FFBY: .BLKW 1")] public ushort F_FFBY;
    [Map("F.BKSZ: .BLKB 1")] public byte F_BKSZ;
    [Map("F.HDSZ: .BLKB 1")] public byte F_HDSZ;
    [Map("F.MRS:  .BLKW 1")] public ushort F_MRS;
    [Map("F.DEQ:  .BLKW 1")] public ushort F_DEQ;

    /// <summary>
    /// Because it is static and readonly, it is filled once through the static constructor rather
    /// than by the per-instance mapper.
    /// </summary>
    [Map("S.FATT:")] public static readonly ushort S_FATT;

    /// <summary>
    /// The low four bits hold the record format and the high four bits the organization; for
    /// example, F_RTYP 0x21 gives format value 1 and organization value 0x20.
    /// </summary>
    public RecordTypes Format => (RecordTypes)(F_RTYP & 0x0F);
    public RecordOrganizations Organization => (RecordOrganizations)(F_RTYP & 0xF0);

    public bool IsR_UND => Format == RecordTypes.R_UND;
    public bool IsR_FIX => Format == RecordTypes.R_FIX;
    public bool IsR_VAR => Format == RecordTypes.R_VAR;
    public bool IsR_SEQ => Format == RecordTypes.R_SEQ;
    public bool IsR_STM => Format == RecordTypes.R_STM;
    public bool IsR_STMLF => Format == RecordTypes.R_STMLF;
    public bool IsR_STMCR => Format == RecordTypes.R_STMCR;

    public bool IsR_RMS_SEQ => Organization == RecordOrganizations.R_RMS_SEQ;
    public bool IsR_RMS_REL => Organization == RecordOrganizations.R_RMS_REL;
    public bool IsR_RMS_IDX => Organization == RecordOrganizations.R_RMS_IDX;
    public bool IsR_RMS_DIR => Organization == RecordOrganizations.R_RMS_DIR;

    public string SF_RTYP
    {
        get
        {
            // Sequential organization adds no prefix; any other organization, including
            // unrecognized values, opens a parenthesis around the record type.
            var organization = IsR_RMS_SEQ ? String.Empty :
                     IsR_RMS_REL ? "RMSRelative (" :
                     IsR_RMS_IDX ? "RMSIndexed (" :
                     IsR_RMS_DIR ? "RMSHashed (" : "Unknown (";

            var recordType = IsR_UND  ? "Undefined" :
                    IsR_FIX  ? "Fixed Length" :
                    IsR_VAR  ? "Variable Length" :
                    IsR_SEQ  ? "Sequential" :
                    IsR_STM  ? "Stream" :
                    IsR_STMLF ? "StreamLF" :
                    IsR_STMCR ? "StreamCR" : "Undefined";

            // The closing parenthesis is added only when a prefix was written, so a relative file
            // with variable records reads RMSRelative (Variable Length).
            return organization + recordType + (organization.Length > 0? ")": string.Empty);
        }
    }

    public bool IsFD_FTN => F_RATT.Has(RecordAttributes.FD_FTN);
    public bool IsFD_CR => F_RATT.Has(RecordAttributes.FD_CR);
    public bool IsFD_PRN => F_RATT.Has(RecordAttributes.FD_PRN);
    public bool IsFD_BLK => F_RATT.Has(RecordAttributes.FD_BLK);
    public bool IsFD_MSBRCW => F_RATT.Has(RecordAttributes.FD_MSBRCW);

    public string SF_RATT
    {
        get
        {
            var s = String.Empty;

            s = (IsFD_FTN ? ", FORTRAN carriage control" : string.Empty) +
                (IsFD_CR ? ", Implied carriage control" : string.Empty) +
                (IsFD_PRN ? ", Print control information" : string.Empty) +
                (IsFD_BLK ? ", No block boundary spanning" : string.Empty) +
                (IsFD_MSBRCW ? ", RMS-11 record-length word in MSB order" : string.Empty);

            // Each set flag adds a comma-separated phrase, and dropping the first two characters
            // removes the leading separator; with no flags the result stays empty.
            if (s.Length > 2) { s = s[2..]; }

            return s;
        }
    }

    public UFAT(IArray<byte> data, long baseOffset = 0) => MapperHelpers.OneWayMapper(this, data, baseOffset);

    static UFAT() => MapperHelpers.StaticFieldsValueUpdater<UFAT>();
}
