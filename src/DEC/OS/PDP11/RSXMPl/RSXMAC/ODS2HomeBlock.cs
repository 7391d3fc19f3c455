using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using static Ru.RenleRen.Support.Converters.OctalConverters;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;

/// <inheritdoc />
/// <summary>
/// ODS-2 Home block structure and definitions
/// Macro definitions: <a href="bin/RSXMAC.MAC">RSXMAC.MAC</a> 
/// </summary>
[Serializable]
[Macro("HMBO2$")]
// ReSharper disable once IdentifierTypo
public class ODS2HomeBlock
{
    /// <summary>
    /// Primary Home Block – <see cref="H_HBLB" />
    /// </summary>
    [Map("H.HBLB: .BLKW 2", PDP11Type.ByDescription)]
    public uint H_HBLB;

    /// <summary>
    /// Alternate Home Block – <see cref="H_AHLB" />
    /// </summary>
    [Map("H.AHLB: .BLKW 2", PDP11Type.ByDescription)]
    public uint H_AHLB;

    /// <summary>
    /// Index File Bitmap – <see cref="H_IHLB" />
    /// </summary>
    [Map("H.IHLB: .BLKW 2", PDP11Type.ByDescription)]
    public uint H_IHLB;

    /// <summary>
    /// ODS Level #1 – <see cref="H_VLEV" />
    /// </summary>
    [Map("H.VLEV: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_VLEV;

    /// <summary>
    /// Storage Bitmap Cluster Factor – <see cref="H_SBCL" />
    /// </summary>
    [Map("H.SBCL: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_SBCL;

    /// <summary>
    /// Primary Home Block Checksum – <see cref="H_HBVB" />
    /// </summary>
    [Map("H.HBVB: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_HBVB;

    /// <summary>
    /// Alternate Home Block Checksum – <see cref="H_AHVB" />
    /// </summary>
    [Map("H.AHVB: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_AHVB;

    /// <summary>
    /// Index File Bitmap Checksum – <see cref="H_IHVB" />
    /// </summary>
    [Map("H.IHVB: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_IHVB;
    /// <summary>
    /// Index File Backup Checksum - <see cref="H_IBVB" />
    /// </summary>
    [Map("H.IBVB: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_IBVB;

    /// <summary>
    /// Index File backup LBN - <see cref="H_IBLB" />
    /// </summary>
    [Map("H.IBLB: .BLKW 2", PDP11Type.ByDescription, ByteOrder.BigWordEndian)]
    public uint H_IBLB;

    /// <summary>
    /// Maximum Files – <see cref="H_FMAX" />
    /// </summary>
    [Map("H.FMAX: .BLKW 2", PDP11Type.ByDescription)]
    public uint H_FMAX;

    /// <summary>
    /// Index File Size – <see cref="H_IBSZ" />
    /// </summary>
    [Map("H.IBSZ: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_IBSZ;

    /// <summary>
    /// Reserved – <see cref="H_RSVF" />
    /// </summary>
    [Map("H.RSVF: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_RSVF;

    /// <summary>
    /// Device Type – <see cref="H_DVTY" />
    /// </summary>
    [Map("H.DVTY: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_DVTY;

    /// <summary>
    /// Relative Volume Number – <see cref="H_RVN" />
    /// </summary>
    [Map("H.RVN:  .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_RVN;

    /// <summary>
    /// Number of Volumes – <see cref="H_NVOL" />
    /// </summary>
    [Map("H.NVOL: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_NVOL;

    /// <summary>
    /// Volume Characteristics – <see cref="H_VCHA" />
    /// </summary>
    [Map("H.VCHA: .BLKW 1", PDP11Type.ByDescription)]
    public F_VCHA H_VCHA;

    /// <summary>
    /// Volume Owner UIC – <see cref="H_VOWN" />
    /// </summary>
    [Map("H.VOWN: .BLKW 2", PDP11Type.ByDescription)]
    public uint H_VOWN;

    /// <summary>
    /// Volume Max Size	– <see cref="H_VSMX" />
    /// </summary>
    [Map("H.VSMX: .BLKW 2", PDP11Type.ByDescription)]
    public uint H_VSMX;

    /// <summary>
    /// Volume Protection Mask – <see cref="H_VPRO" />
    /// </summary>
    [Map("H.VPRO: .BLKW 1", PDP11Type.ByDescription)]
    public VolumeProtection H_VPRO;

    /// <summary>
    /// Default File Protection – <see cref="H_DFPR" />
    /// </summary>
    [Map("H.DFPR: .BLKW 1", PDP11Type.ByDescription)]
    public FileProtection H_DFPR;
    /// <summary>
    /// Default Directory Protection – <see cref="H_DRPR" />
    /// </summary>
    [Map("H.DRPR: .BLKW 1", PDP11Type.ByDescription)]
    public FileProtection H_DRPR;

    /// <summary>
    /// Home Block Checksum 1 – <see cref="H_CHK1" />
    /// </summary>
    [Map("H.CHK1: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_CHK1;

    #region H%CDAT: .BLKB 8.

    /// <summary>
    /// Volume Creation Date
    /// </summary>
    [Map("H.VDAT: .BLKB 8.", PDP11Type.ByDescription)]
    public ODS1DateTime H_VDAT;

    #endregion

    #region H%WRTA: .BLKB 12.

    /// <summary>
    /// Window size
    /// </summary>
    [Map("H.WISZ: .BLKB 1", PDP11Type.ByDescription)]
    public byte H_WISZ;

    /// <summary>
    /// Directory Cache Aging Parameter
    /// </summary>
    [Map("H.LRUC: .BLKB 1", PDP11Type.ByDescription)]
    public byte H_LRUC;

    /// <summary>
    /// First header extension disk block
    /// </summary>
    [Map("H.FIEX: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_FIEX;

    #endregion

    /// <summary>
    /// H.SRLN
    /// </summary>
    [Set(".=.+384.")]
    [Map("H.SRLN: .BLKW 2", PDP11Type.ByDescription)]
    public uint H_SRLN;

    #region H$%SNAM..===> H%SNAM: .BLKB 12.

    /// <summary>
    /// Structure Name
    /// </summary>
    [Map("H.SNAM: .BLKB 12.", PDP11Type.ByDescription)]
    public string H_SNAM;

    #endregion

    #region H$%INDN..===> H%INDN: .BLKB 12.

    /// <summary>
    /// Volume Name (12 bites)
    /// </summary>
    [Map("H.INDN: .BLKB 12.", PDP11Type.ByDescription)]
    public string H_INDN;

    #endregion

    #region H%INDO: .BLKB 12.

    /// <summary>
    /// Volume Owner (12 bites)
    /// </summary>
    [Map("H.INDO: .BLKB 12.", PDP11Type.ByDescription)]
    public string H_INDO;

    #endregion

    #region H$%INDF..===> H%INDF: .BLKB 12.

    /// <summary>
    /// Format type (12 bites)
    /// </summary>
    [Map("H.INDF: .BLKB 12.", PDP11Type.ByDescription)]
    public string H_INDF;

    #endregion

    /// <summary>
    /// H.CHK2;		Home Block Checksum 2
    /// Checksum of first 255 words of Home Block
    /// Checksum covers D%HOMB to H%CHK2 - 2 bytes (or 255. words)
    /// </summary>
    [Set(".=.+2")]
    [Map("H.CHK2: .BLKW 1", PDP11Type.ByDescription)]
    public ushort H_CHK2;

    /// <summary>
    /// The first LBN of Files-11 file structured volume, where INDEXF.SYS is located [0,1]
    /// </summary>
    public uint IndexFileLBN => checked(H_IBLB + H_IBSZ);

    /// <inheritdoc />
    public ODS2HomeBlock(IArray<byte> data, long baseOffset = 0) : base()
    {
        // Fills the public fields from data starting at baseOffset. With fields taken in
        // declaration order, the mapped fields up to H.FIEX cover 72 bytes. The skip of 384 puts
        // H.SRLN at byte 456. Four 12-byte names then run to 508, and the further skip of 2 puts
        // H.CHK2 at 510. That makes it the last word of a 512-byte block, right after the 255
        // words the checksum covers. H_IBLB alone is mapped with BigWordEndian, so its two words
        // are ordered differently from the other two-word fields. IndexFileLBN adds H_IBLB and
        // H_IBSZ under checked arithmetic: H_IBLB 2 with H_IBSZ 1 gives 3. A sum above
        // uint.MaxValue throws OverflowException instead of wrapping.
        this.OneWayMapper(data, baseOffset);
    }

    /// <summary>
    /// Runs once, before the type is first used, and before any instance is mapped.
    /// </summary>
    static ODS2HomeBlock()
    {
        // The same helper call is made for every mapped type in these files.
        MapperHelpers.StaticFieldsValueUpdater<ODS2HomeBlock>();
    }
}
