/*
 * Describes three on-disk records of a PDP-11 volume (a file identification area, a file header
 * and a home block) as classes whose fields carry MACRO-11 style storage directives, where .BLKB n
 * reserves n bytes, .BLKW n reserves n words, and a trailing dot marks a decimal count. Set
 * attributes move the location counter, so some fields reread bytes already mapped or jump past
 * unmapped gaps. The header and home block constructors pass a byte array and base offset to
 * MapperHelpers.OneWayMapper, and their static constructors call StaticFieldsValueUpdater for the
 * static Length labels. Read-only properties then turn the mapped flag words and checksum results
 * into booleans and text.
 */
using System;
using System.IO;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC
{
    /// <summary>
    /// File identifier
    /// </summary>
    [Macro("FHDO2$")]
    public class ODS2FileIdentifier
    {
        /*
            I.FNAM  Filename - Name
            I.RVNO  Filename - Version number
            I.CRDT  Creation date/time
            I.RVDT  Revision date/time
            I.EXDT  Expiration date/time
            I.BKDT  Backup date/time
            IL.LEN  Attributes area byte count
            I.ULAB  User label field
         */
        [Map("I.FNAM: .BLKB 20.", PDP11Type.ByDescription)]
        public string I_FNAM;

        /// <summary>
        /// I.FNAM takes 20 bytes, so going by the directives this word begins at byte 20 of the
        /// area.
        /// </summary>
        [Map("I.RVNO: .BLKW 1", PDP11Type.ByDescription)]
        public ushort I_RVNO;

        /// <summary>
        /// The four date fields are kept as raw 8-byte strings and are not parsed into dates here.
        /// </summary>
        [Map("I.CRDT: .BLKB 8.", PDP11Type.ByDescription)]
        public string I_CRDT;

        [Map("I.RVDT: .BLKB 8.", PDP11Type.ByDescription)]
        public string I_RVDT;

        [Map("I.EXDT: .BLKB 8.", PDP11Type.ByDescription)]
        public string I_EXDT;

        [Map("I.BKDT: .BLKB 8.", PDP11Type.ByDescription)]
        public string I_BKDT;

        [Map("I.ULAB: .BLKB 80.", PDP11Type.ByDescription)]
        public string I_ULAB;

        /// <summary>
        /// A label with no directive reserves nothing and marks the end of the area; by the
        /// directives it falls at byte 20+2+4*8+80 = 134.
        /// </summary>
        [Map("S.IDHD:", PDP11Type.ByDescription)]
        public static readonly ushort Length;
    }

    /// <summary>
    /// File header
    /// </summary>
    [Macro("FHDO2$")]
    public class ODS2FileHeader
    {
        /*
         * H.IDOF:
         * H.MPOF:
         * H.ACOF:
         * H.RSOF
         * H.FSEG
         * H.FLEV
         * H.FNUM
         * H.FSEQ
         * H.FRVN
         * H.EFNU
         * H.EFSQ
         * H.ERVN
         * H.UFAT
         * H.DUFAT
         * H.FCHA
         * H.UCHA (File characteristics field aliases)
         * H.SCHA (Temporary semaphore)
         * H.RPRO
         * H.USE
         * H.PRIV
         * H.FOWN
         * H.PROG
         * H.PROJ
         * H.FPRO
         * H.BFNU
         * H.BFSQ
         * H.BRVN
         * H.SEMK
         * S.HDHD
         * H.CKSM
         */
        
        [Macro("FHDO1$")]
        public const ushort I_DASZ = 7;
        [Macro("FHDO1$")]
        public const ushort I_TISZ = 6;
        
        /// <summary>
        /// These four single-byte fields come first, so the word fields that follow start at byte
        /// 4.
        /// </summary>
        [Map("H.IDOF: .BLKB 1", PDP11Type.ByDescription)]
        public byte H_IDOF;
        [Map("H.MPOF: .BLKB 1", PDP11Type.ByDescription)]
        public byte H_MPOF;
        [Map("H.ACOF: .BLKB 1", PDP11Type.ByDescription)]
        public byte H_ACOF;
        [Map("H.RSOF: .BLKB 1", PDP11Type.ByDescription)]
        public byte H_RSOF;
        [Map("H.FSEG: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_FSEG;
        [Map("H.FLEV: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_FLEV;
        [Map("H.FNUM: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_FNUM;
        [Map("H.FSEQ: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_FSEQ;
        [Map("H.FRVN: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_FRVN;
        [Map("H.EFNU: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_EFNU;
        [Map("H.EFSQ: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_EFSQ;
        [Map("H.ERVN: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_ERVN;
        [Map("H.UFAT: .BLKB 32.", PDP11Type.ByDescription)]
        public byte[] H_UFAT;
        /// <summary>
        /// Moving the counter back 32 bytes lays H_DUFAT over the same 32 bytes as H_UFAT, giving a
        /// raw byte copy and a structured UFAT view of one region.
        /// </summary>
        [Set(".=.-32.")]
        [Map("H.DUFAT: .BLKB 32.", PDP11Type.ByDescription)]
        public UFAT H_DUFAT;
        [Map("H.FCHA: .BLKW 2", PDP11Type.ByDescription)]
        public uint H_FCHA;
        /// <summary>
        /// Backing up 4 bytes over H.FCHA lets H_UCHA and H_SCHA reread its first two bytes as flag
        /// enums.
        /// </summary>
        [Set(".=.-4")]
        [Map("H.UCHA: .BLKB 1", PDP11Type.ByDescription)]
        public F_UCHA H_UCHA;
        [Map("H.SCHA: .BLKB 1", PDP11Type.ByDescription)]
        public F_SCHA H_SCHA;
        /// <summary>
        /// Skipping 2 bytes passes the rest of H.FCHA, so H.RPRO lands right after the 4-byte
        /// characteristics field as before.
        /// </summary>
        [Set(".=.+2")]
        [Map("H.RPRO: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_RPRO;
        [Map("H.USE:  .BLKB 1", PDP11Type.ByDescription)]
        public byte H_USE;
        [Map("H.PRIV: .BLKB 1", PDP11Type.ByDescription)]
        public byte H_PRIV;
        [Map("H.FOWN: .BLKW 1", PDP11Type.ByDescription)]
        public UIC H_FOWN;
        /// <summary>
        /// Backing up 2 bytes splits the H_FOWN owner word into its two bytes, H_PROG then H_PROJ.
        /// </summary>
        [Set(".=.-2")]
        [Map("H.PROG: .BLKB 1", PDP11Type.ByDescription)]
        public byte H_PROG;
        [Map("H.PROJ: .BLKB 1", PDP11Type.ByDescription)]
        public byte H_PROJ;
        [Map("H.FPRO: .BLKW 1", PDP11Type.ByDescription)]
        public FileProtection H_FPRO;
        [Map("H.BFNU: .BLKW 2", PDP11Type.ByDescription)]
        public ushort H_BFNU;
        [Map("H.BFSQ: .BLKW 2", PDP11Type.ByDescription)]
        public ushort H_BFSQ;
        [Map("H.BRVN: .BLKW 2", PDP11Type.ByDescription)]
        public ushort H_BRVN;
        [Map("H.SEMK: .BLKW 4", PDP11Type.ByDescription)]
        public uint H_SEMK;
        /// <summary>
        /// The end-of-header label reserves no storage; its static Length is set by the static
        /// constructor.
        /// </summary>
        [Map("S.HDHD:", PDP11Type.ByDescription)]
        public static readonly ushort Length;
        /// <summary>
        /// Jumps to absolute offset 510, so H.CKSM occupies bytes 510–511 whatever precedes it. The
        /// flag starts false, so the header reads as invalid unless checksum handling during
        /// mapping sets it.
        /// </summary>
        [Set(".=510.")]
        [CheckSumm]
        public bool IsCheckSumValid = false;
        [Map("H.CKSM: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_CKSM;
        /// <summary>
        /// Validity rests only on the checksum flag, not on any other field.
        /// </summary>
        public bool IsValid { get => IsCheckSumValid; }

        /// <summary>
        /// Each flag property tests one bit of the H_UCHA byte through Has.
        /// </summary>
        public bool IsContiguous { get => H_UCHA.Has(F_UCHA.UC_CON); }
        public bool IsLocked { get => H_UCHA.Has(F_UCHA.UC_DLK); }
        public bool IsContiguousBest { get => H_UCHA.Has(F_UCHA.UC_CNB); }
        public bool IsWriteChecked { get => H_UCHA.Has(F_UCHA.UC_WCK); }
        public bool IsReadChecked { get => H_UCHA.Has(F_UCHA.UC_RCK); }
        public bool IsWriteBackCached { get => H_UCHA.Has(F_UCHA.UC_WBC); }
        public bool IsNoIncrBackup { get => H_UCHA.Has(F_UCHA.UC_NBC); }
        public bool IsFileWasAndShouldCont { get => H_UCHA.Has(F_UCHA.UC_RES); }
        /// <summary>
        /// Builds a comma-separated list of the set H_UCHA flags in fixed order.
        /// </summary>
        public string SH_UCHA
        {
            get
            {
                string text = string.Empty;

                // Each set flag adds ", Name"; with Contiguous and Write-checked set this gives ",
                // Contiguous, Write-checked".
                text =
                    (IsContiguous ? ", Contiguous" : string.Empty) +
                    (IsLocked ? ", Improperly closed" : string.Empty) +
                    (IsContiguousBest ? ", Contiguous best-effort" : string.Empty) +
                    (IsWriteChecked ? ", Write-checked" : string.Empty) +
                    (IsReadChecked ? ", Read-checked" : string.Empty) +
                    (IsWriteBackCached ? ", Write-back cached" : string.Empty) +
                    (IsNoIncrBackup ? ", No incremental backup" : string.Empty) +
                    (IsFileWasAndShouldCont ? ", File was and should be contiguous" : string.Empty);

                // Every non-empty result starts with ", ", so this only skips the empty case;
                // stripping two characters turns the example into "Contiguous, Write-checked".
                if (text.Length > 2)
                {
                    text = text.Substring(2, text.Length - 2);
                }

                return text;
            }
        }

        /// <summary>
        /// These flags test bits of H_SCHA, the second byte of the characteristics word.
        /// </summary>
        public bool IsMarkedForDeletion { get => H_SCHA.Has(F_SCHA.SC_MDL); }
        public bool IsBadBlockInFile { get => H_SCHA.Has(F_SCHA.SC_BAD); }
        public bool IsDirectory { get => H_SCHA.Has(F_SCHA.SC_DIR); }
        public bool IsSpoolingFile { get => H_SCHA.Has(F_SCHA.SC_SPL); }
        public bool IsACL { get => H_SCHA.Has(F_SCHA.SC_ACL); }
        public bool IsNoHeaderCheckSum { get => H_SCHA.Has(F_SCHA.SC_CHK); }
        /// <summary>
        /// Same scheme as SH_UCHA for H_SCHA: with only the directory bit set the result is
        /// "Directory", and with no bits set it is empty.
        /// </summary>
        public string SH_SCHA
        {
            get
            {
                string text = string.Empty;

                text =
                    (IsMarkedForDeletion ? ", Marked for deletion" : string.Empty) +
                    (IsBadBlockInFile ? ", Bad block in file" : string.Empty) +
                    (IsDirectory ? ", Directory" : string.Empty) +
                    (IsSpoolingFile ? ", Intermediate spooling file" : string.Empty) +
                    (IsACL ? ", ACL" : string.Empty) +
                    (IsNoHeaderCheckSum ? ", No Header checksum" : string.Empty);

                if (text.Length > 2)
                {
                    text = text.Substring(2, text.Length -2);
                }

                return text;
            }
        }

        /// <summary>
        /// Runs once before the class is first used, so Length is filled before any instance is
        /// mapped.
        /// </summary>
        static ODS2FileHeader()
        {
            MapperHelpers.StaticFieldsValueUpdater<ODS2FileHeader>();
        }

        /// <summary>
        /// baseOffset is where the header starts within data; the default of 0 maps from the start
        /// of the array.
        /// </summary>
        public ODS2FileHeader(IArray<byte> data, long baseOffset = 0)
        {
            MapperHelpers.OneWayMapper(this, data, baseOffset);
        }
    }

    /// <summary>
    /// VMS-ODS-1. ODS-1 home block (HB). [RMS:ISG section 2.5.2.2]
    /// </summary>
    [Serializable]
    [Macro("HMBO1$")]
    public class ODS1HomeBlock
    {
        /*
         * H.IBSZ:
         * H.IBLB:
         * H.FMAX:
         * H.SBCL:
         * H.DVTY:
         * H.VLEV:
         * H.VNAM:
         * H.VOWN:
         * H.VPRO:
         * H.VCHA:
         * H.DFPR:
         * H.WISZ:
         * H.FIEX:
         * H.LRUC:
         * H.REVD:
         * H.REVC:
         * S.HBHD:
         * H.CHK1:
         * H.VDAT:
         * H.PKSR:
         * H.INDN:
         * H.INDO:
         * H.INDF:
         * H.CHK2:
         */

        [Map("H.IBSZ: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_IBSZ;
        /// <summary>
        /// The two-word block number is read with BigWordEndian order rather than the default used
        /// for the single words.
        /// </summary>
        [Map("H.IBLB: .BLKW 2", PDP11Type.ByDescription, ByteOrder.BigWordEndian)]
        public uint H_IBLB;
        [Map("H.FMAX: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_FMAX;
        [Map("H.SBCL: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_SBCL;
        [Map("H.DVTY: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_DVTY;
        [Map("H.VLEV: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_VLEV;
        [Map("H.VNAM: .BLKB 12.", PDP11Type.ByDescription)]
        public string H_VNAM;
        /// <summary>
        /// Skips 4 unmapped bytes after the 12-byte volume name before the owner word.
        /// </summary>
        [Set(".=.+4")]
        [Map("H.VOWN: .BLKW 1", PDP11Type.ByDescription)]
        public UIC H_VOWN;
        [Map("H.VPRO: .BLKW 1", PDP11Type.ByDescription)]
        public VolumeProtection H_VPRO;
        [Map("H.VCHA: .BLKW 1", PDP11Type.ByDescription)]
        public F_VCHA H_VCHA;
        [Map("H.DFPR: .BLKW 1", PDP11Type.ByDescription)]
        public FileProtection H_DFPR;
        /// <summary>
        /// Skips 6 unmapped bytes before the three single-byte fields.
        /// </summary>
        [Set(".=.+6")]
        [Map("H.WISZ: .BLKB 1", PDP11Type.ByDescription)]
        public byte H_WISZ;
        [Map("H.FIEX: .BLKB 1", PDP11Type.ByDescription)]
        public byte H_FIEX;
        [Map("H.LRUC: .BLKB 1", PDP11Type.ByDescription)]
        public byte H_LRUC;
        /// <summary>
        /// Seven bytes are parsed as an ODS1DateTime, whereas H.VDAT below gives the same type 14
        /// bytes.
        /// </summary>
        [Map("H.REVD: .BLKB 7", PDP11Type.ByDescription)]
        public ODS1DateTime H_REVD;
        [Map("H.REVC: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_REVC;
        /// <summary>
        /// Skips 2 bytes; the flag holds the result for the first checksum word H_CHK1 and stays
        /// false unless mapping sets it.
        /// </summary>
        [Set(".=.+2")]
        [CheckSumm]
        public bool IsCheckSumValid = false;
        [Map("H.CHK1: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_CHK1;
        [Map("H.VDAT: .BLKB 14.", PDP11Type.ByDescription)]
        public ODS1DateTime H_VDAT;
        /// <summary>
        /// Skips 382 unmapped bytes, the largest gap in the block, to reach H.PKSR.
        /// </summary>
        [Set(".=.+382.")]
        [Map("H.PKSR: .BLKW 2", PDP11Type.ByDescription, ByteOrder.BigWordEndian)]
        public uint H_PKSR;
        /// <summary>
        /// Skips 12 bytes before the three 12-byte text fields.
        /// </summary>
        [Set(".=.+12.")]
        [Map("H.INDN: .BLKB 12.", PDP11Type.ByDescription)]
        public string H_INDN;
        [Map("H.INDO: .BLKB 12.", PDP11Type.ByDescription)]
        public string H_INDO;
        [Map("H.INDF: .BLKB 12.", PDP11Type.ByDescription)]
        public string H_INDF;
        /// <summary>
        /// The second checksum flag follows the same pattern for H_CHK2.
        /// </summary>
        [Set(".=.+2")]
        [CheckSumm]
        public bool IsSecondCheckSumValid = false;
        [Map("H.CHK2: .BLKW 1", PDP11Type.ByDescription)]
        public ushort H_CHK2;
        /// <summary>
        /// The block counts as valid only when both checksum flags are true.
        /// </summary>
        public bool IsValid { get => IsCheckSumValid && IsSecondCheckSumValid; }

        /// <summary>
        /// Adds the block count to the starting block number in checked arithmetic: H_IBLB 2 and
        /// H_IBSZ 1 give 3, and a sum above uint.MaxValue throws OverflowException instead of
        /// wrapping.
        /// </summary>
        public uint IndexFileLBN { get => checked(H_IBLB + H_IBSZ); }

        static ODS1HomeBlock()
        {
            MapperHelpers.StaticFieldsValueUpdater<ODS1HomeBlock>();
        }

        /// <summary>
        /// baseOffset gives the start of the home block within data, the same as in the header
        /// constructor.
        /// </summary>
        public ODS1HomeBlock(IArray<byte> data, long baseOffset = 0)
        {
            MapperHelpers.OneWayMapper(this, data, baseOffset);
        }
    }
}
