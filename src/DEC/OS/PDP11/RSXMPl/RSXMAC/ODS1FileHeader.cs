/*
 * Reads an on-disk file header into public fields and answers questions about the file it
 * describes. The Map and Set attributes give each field's byte layout, and the constructor hands
 * that layout to MapperHelpers.OneWayMapper to fill the fields from a byte array. Extension
 * headers are linked in order through AddExtensionHeader. Retrieval-pointer queries (RPCount,
 * GetRP, Length, VBNtoLBN) then walk this header's pointers first and the linked headers' pointers
 * after them, as one sequence. DumpHeader renders this header and every linked one as readable
 * text, and flag properties decode the characteristic bytes.
 */
using System;
using System.Text;

using Ru.RenleRen.Helpers;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Support.Interfaces;

using System.Collections.Generic;
using Ru.RenleRen.Support.Converters;

namespace Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC
{
    /// <summary>
    /// Holds one decoded header. The mapped fields are filled only by the constructor. The list of
    /// extension headers is per instance and starts empty.
    /// </summary>
    [Macro("FHDO1$")]
    public class ODS1FileHeader
    {
        [Macro("FHDO1$")]
        public const ushort I_DASZ = 7;
        [Macro("FHDO1$")]
        public const ushort I_TISZ = 6;

        /// <summary>
        /// Mirrors IsCheckSumValid. That field starts false and carries no other assignment in this
        /// class, so it is true only if the mapper sets it. VBNtoLBN refuses to translate when this
        /// is false.
        /// </summary>
        public bool IsValid { get { return IsCheckSumValid; } }
        public bool IsContiguous { get { return H_UCHA.Has(F_UCHA.UC_CON); } }
        public bool IsLocked { get { return H_UCHA.Has(F_UCHA.UC_DLK); } }
        public bool IsContiguousBest { get { return H_UCHA.Has(F_UCHA.UC_CNB); } }
        public bool IsWriteChecked { get { return H_UCHA.Has(F_UCHA.UC_WCK); } }
        public bool IsReadChecked { get { return H_UCHA.Has(F_UCHA.UC_RCK); } }
        public bool IsWriteBackCached { get { return H_UCHA.Has(F_UCHA.UC_WBC); } }
        public bool IsNoIncrBackup { get { return H_UCHA.Has(F_UCHA.UC_NBC); } }
        public bool IsFileWasAndShouldCont { get { return H_UCHA.Has(F_UCHA.UC_RES); } }
        /// <summary>
        /// Builds a comma-separated list of the set user characteristic flags. Each set flag adds
        /// ", name", and the leading two characters are cut off at the end. With Contiguous and
        /// Read-checked set, the result is "Contiguous, Read-checked". With no flags set, the
        /// string stays empty and is not sliced.
        /// </summary>
        public string SH_UCHA
        {
            get
            {
                string res = string.Empty;
                res = (IsContiguous ? ", Contiguous" : string.Empty) +
                    (IsLocked ? ", Improperly closed" : string.Empty) +
                    (IsContiguousBest ? ", Contiguous best-effort" : string.Empty) +
                    (IsWriteChecked ? ", Write-checked" : string.Empty) +
                    (IsReadChecked ? ", Read-checked" : string.Empty) +
                    (IsWriteBackCached ? ", Write-back cached" : string.Empty) +
                    (IsNoIncrBackup ? ", No incremental backup" : string.Empty) +
                    (IsFileWasAndShouldCont ? ", File was and should be contiguous" : string.Empty);
                if(res.Length>2)
                {
                    res=res[2..];
                }
                return res;

            }
        }

        public bool IsMarkedForDeletion { get { return H_SCHA.Has(F_SCHA.SC_MDL); } }
        public bool IsBadBlockInFile { get { return H_SCHA.Has(F_SCHA.SC_BAD); } }
        public bool IsDirectory { get { return H_SCHA.Has(F_SCHA.SC_DIR); } }
        public bool IsSpoolingFile { get { return H_SCHA.Has(F_SCHA.SC_SPL); } }
        public bool IsACL { get { return H_SCHA.Has(F_SCHA.SC_ACL); } }
        public bool IsNoHeaderCheckSum { get { return H_SCHA.Has(F_SCHA.SC_CHK); } }


        /// <summary>
        /// Built the same way as SH_UCHA, but from the system characteristic flags in H_SCHA.
        /// </summary>
        public string SH_SCHA
        {
            get
            {
                string res = string.Empty;
                res = (IsMarkedForDeletion ? ", Marked for deletion" : string.Empty) +
                    (IsBadBlockInFile ? ", Bad block in file" : string.Empty) +
                    (IsDirectory ? ", Directory" : string.Empty) +
                    (IsSpoolingFile ? ", Intermediate spooling file" : string.Empty) +
                    (IsACL ? ", ACL" : string.Empty) +
                    (IsNoHeaderCheckSum ? ", No Header checksum" : string.Empty);
                if(res.Length>2)
                {
                    res=res[2..];
                }
                return res;
            }
        }

        /// <summary>
        /// Joins name, type and version as NAME.TYP;VERSION. The version is printed in decimal, and
        /// the name parts are the Radix-50 decoded strings.
        /// </summary>
        public string I_FileName
        {
            get
            {
                return I_FNAM + "." + I_FTYP + ";" + I_FVER.ToString();
            }
        }


        /// <summary>
        /// Runs before any instance exists, so the mapper has processed the static members (such as
        /// S_HDHD and S_IDHD, which have no initializer here) before the first constructor call.
        /// </summary>
        static ODS1FileHeader()
        {
            MapperHelpers.StaticFieldsValueUpdater<ODS1FileHeader>();
        }

        /// <summary>
        /// Starts true for every header. It becomes false only for a header that was passed to
        /// another header's AddExtensionHeader.
        /// </summary>
        public bool IsNotExtensionHeader { get; private set; } = true;


        /// <summary>
        /// H_IDOF and H_MPOF hold offsets in words: Dump prints them multiplied by two as byte
        /// offsets. The ident and map areas below are positioned from these two fields.
        /// </summary>
        [Map("H.IDOF: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte H_IDOF;
        [Map("H.MPOF: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte H_MPOF;
        [Map("H.FNUM: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort H_FNUM;
        [Map("H.FSEQ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort H_FSEQ;
        [Map("H.FLEV: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort H_FLEV;
        [Map("H.FOWN: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public UIC H_FOWN;

        /// <summary>
        /// Moves the location counter back two bytes, so H_PROG and H_PROJ read the low and high
        /// bytes of the same word as H_FOWN.
        /// </summary>
        [Set(".=.-2")]
        [Map("H.PROG: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte H_PROG;
        [Map("H.PROJ: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte H_PROJ;

        [Map("H.FPRO: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public FileProtection H_FPRO;
        [Map("H.FCHA: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort H_FCHA;

        /// <summary>
        /// Rewinds over H_FCHA, so the user characteristics come from its low byte and the system
        /// characteristics from its high byte.
        /// </summary>
        [Set(".=.-2")]
        [Map("H.UCHA: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public F_UCHA H_UCHA;
        [Map("H.SCHA: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public F_SCHA H_SCHA;
        /// <summary>
        /// Keeps the 32 raw attribute bytes that Dump prints as words. The Set below rewinds 32
        /// bytes so that H_DUFAT decodes the same bytes as a structure.
        /// </summary>
        [Map("H.UFAT: .BLKB 32.", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte[] H_UFAT;

        [Set(".=.-32.")]
        [Map("H.DUFAT: .BLKB 32.", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public UFAT H_DUFAT;


        [Map("S.HDHD:", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public static readonly ushort S_HDHD;


        /// <summary>
        /// The ident area starts at a position given by H.IDOF rather than just after the previous
        /// field. I_FNAM and I_FTYP are decoded as Radix-50 text.
        /// </summary>
        [Set(".=??H.IDOF")]
        [Map("I.FNAM: .BLKW 3", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
        public string I_FNAM;
        [Map("I.FTYP: .BLKW 1", PDP11Type.Radix50, ByteOrder.LittleByteEndian)]
        public string I_FTYP;
        [Map("I.FVER: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort I_FVER;
        [Map("I.RVNO: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort I_RVNO;
        /// <summary>
        /// IgnoreError names a flag field for each date. This ties a failure to decode the date to
        /// that flag rather than to the whole mapping, so a malformed date does not stop the header
        /// from being read.
        /// </summary>
        [Map("I.RVDT: .BLKB 13.", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [IgnoreError(nameof(errI_RVDTTI))]
        public ODS1DateTime I_RVDTTI;
        public bool errI_RVDTTI = false;
        [Map("I.CRDT: .BLKB 13.", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [IgnoreError(nameof(errI_CRDTTI))]
        public ODS1DateTime I_CRDTTI;
        public bool errI_CRDTTI { get; set; } = false;
        [Map("I.EXDT: .BLKB 7", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        [IgnoreError(nameof(errI_EXDT))]
        public ODS1DateTime I_EXDT;
        public bool errI_EXDT = false;


        [Map("S.IDHD:", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public static readonly ushort S_IDHD;
        /// <summary>
        /// The map area restarts at the position given by H.MPOF, independent of where the ident
        /// area ended.
        /// </summary>
        [Set(".=??H.MPOF")]
        [Map("M.ESQN: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte M_ESQN;
        [Map("M.ERVN: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte M_ERVN;
        [Map("M.EFNU: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort M_EFNU;
        [Map("M.EFSQ: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort M_EFSQ;
        [Map("M.CTSZ: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte M_CTSZ;
        [Map("M.LBSZ: .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte M_LBSZ;
        [Map("M.USE:  .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte M_USE;
        [Map("M.MAX:  .BLKB 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public byte M_MAX;
        /// <summary>
        /// The array length is taken from M.USE, which counts words, not pointers. rpCount converts
        /// it into a pointer count.
        /// </summary>
        [Map("M.RTRV: .BLKW ?M.USE", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public RetrievalPointer[] M_RTRV;

        /// <summary>
        /// The checksum word sits at byte 510. The CheckSumm attribute marks IsCheckSumValid as the
        /// field that holds the result of the checksum check.
        /// </summary>
        [Set(".=510.")]
        [CheckSumm]
        public bool IsCheckSumValid = false;
        [Map("H.CKSM: .BLKW 1", PDP11Type.ByDescription, ByteOrder.LittleByteEndian)]
        public ushort H_CKSM;
        /// <summary>
        /// Reads starting at baseOffset within data. All layout positions are relative to that
        /// offset.
        /// </summary>
        public ODS1FileHeader(IArray<byte> data, long baseOffset = 0)
        {
            MapperHelpers.OneWayMapper(this, data, baseOffset);
        }

        /// <summary>
        /// Returns the extension file number from the most recently added header, or from this
        /// header if none have been added.
        /// </summary>
        public ushort Last_M_EFNU
        {
            get
            {
                if (_additionalHeaders.Count > 0)
                {
                    var lastHeader = _additionalHeaders[_additionalHeaders.Count - 1];
                    return lastHeader.M_EFNU;
                }
                else return M_EFNU;
            }
        }

        /// <summary>
        /// Adds this header's own pointer count to each linked header's RPCount. Because a linked
        /// header's RPCount includes its own linked headers, a chain nested at any depth is
        /// counted.
        /// </summary>
        public ushort RPCount
        {
            get
            {
                ushort res = rpCount;
                for (int i = 0; i < _additionalHeaders.Count; i++)
                {
                    res += _additionalHeaders[i].RPCount;
                }
                return res;
            }
        }
        /// <summary>
        /// Treats all pointers as one list: this header's pointers come first, then each linked
        /// header's pointers in the order they were added. For example, with 3 local pointers and a
        /// linked header holding 2, num 4 skips the 3 local ones, becomes 1, and returns the second
        /// pointer of that linked header.
        /// </summary>
        public (uint StartLBN, uint Length) GetRP(ushort num)
        {
            if (num >= RPCount)
                throw new ArgumentOutOfRangeException(nameof(num), $"Max Retrieval Pointer value - {RPCount}");
            if (num < rpCount)
                return getRP(num);
            else num -= rpCount;
            for (int i = 0; i < _additionalHeaders.Count; i++)
            {
                if (num < _additionalHeaders[i].RPCount)
                    return _additionalHeaders[i].GetRP(num);
                else num = (ushort)(num - _additionalHeaders[i].RPCount);
            }
            // The range check above makes this reachable only if the counts change during the
            // walk.
            throw new Exception("'Something strange happens' exception");
        }

        /// <summary>
        /// Computes the byte length from the end-of-file block, which counts from one, and the
        /// first free byte within it: (F_EFBK - 1) * block size + F_FFBY. With F_EFBK 3 and F_FFBY
        /// 100, that is two full blocks plus 100 bytes. An F_EFBK of 0 yields 0.
        /// </summary>
        public long EffectiveLength
        {
            get
            { 
                if(H_DUFAT.F_EFBK>0)
                    return (uint)((H_DUFAT.F_EFBK-1) * ODS1Definitions.ODS1BlockSize + H_DUFAT.F_FFBY); 
                else return 0;
            }

        }
        /// <summary>
        /// Sums the block count of every pointer across all linked headers. Each GetRP call walks
        /// the header chain again.
        /// </summary>
        public uint Length
        {
            get
            {
                uint res = 0;
                for (ushort i = 0; i < RPCount; i++)
                {
                    res += GetRP(i).Length;
                }
                return res;
            }
        }


        /// <summary>
        /// The order of this list defines the pointer order used by GetRP and VBNtoLBN, so
        /// extension headers must be added in chain order.
        /// </summary>
        private List<ODS1FileHeader> _additionalHeaders = new List<ODS1FileHeader>();
        /// <summary>
        /// Marks the added header as an extension. Adding the same header twice would count its
        /// pointers twice.
        /// </summary>
        public void AddExtensionHeader(ODS1FileHeader nextHeader)
        {
            _additionalHeaders.Add(nextHeader);
            nextHeader.IsNotExtensionHeader = false;
        }


        public uint VBNtoLBN(uint vbn)
        {
            return VBNtoLBN(this, _additionalHeaders, vbn);
        }
        /// <summary>
        /// Treats VBN as zero-based: each pointer covers vbnTemp up to vbnTemp + length - 1. With
        /// pointers (100,4) and (200,3), VBN 5 is past the first run's 0..3, so it lands at offset
        /// 1 in the second run and returns LBN 201.
        /// </summary>
        public static uint VBNtoLBN(ODS1FileHeader masterHeader, List<ODS1FileHeader> fileHeaders, uint vbn)
        {
            uint vbnTemp = 0;
            if (masterHeader.IsValid)
            {


                for (ushort i = 0; i < masterHeader.RPCount; i++)
                {
                    var rp = masterHeader.GetRP(i);
                    uint lbn = rp.StartLBN;
                    uint ln = rp.Length;
                    if (vbnTemp <= vbn && vbn < (vbnTemp + ln))
                    {
                        lbn = lbn + (vbn - vbnTemp);
                        return lbn;
                    }
                    vbnTemp += ln;
                }
                // masterHeader.RPCount/GetRP already walk the extension headers (fileHeaders)
            }
            // Reached both for a VBN beyond the last run and for any VBN when the master header is
            // not valid.
            throw new ArgumentOutOfRangeException(nameof(vbn), "VBN No out of range");
        }

        /// <summary>
        /// Dumps this header and then each linked header, separated by a "Next header" line. The
        /// text is encoded with Encoding.Default.
        /// </summary>
        public byte[] DumpHeader()
        {
            StringBuilder sb = new StringBuilder();
            Dump(sb, this);
            for (int i = 0; i < _additionalHeaders.Count; i++)
            {
                sb.AppendLine();
                sb.AppendLine("Next header");
                sb.AppendLine();
                Dump(sb, _additionalHeaders[i]);
            }
            return Encoding.Default.GetBytes(sb.ToString());
        }

        /// <summary>
        /// Writes one header's fields. Identifiers, offsets and flag bytes are in octal, and values
        /// that end with a dot are decimal.
        /// </summary>
        private static void Dump(StringBuilder sb, ODS1FileHeader header)
        {
            sb.AppendLine($"Ident area offset              : {OctalConverters.Octal((UInt16)(header.H_IDOF * 2))}");
            sb.AppendLine($"Map area offset                : {OctalConverters.Octal((UInt16)(header.H_MPOF * 2))}");
            sb.AppendLine($"File ID                        : {string.Concat("(",OctalConverters.Octal(header.H_FNUM),",",OctalConverters.Octal(header.H_FSEQ),")" )}");
            // Prints the high byte and the low byte of H_FLEV as major.minor.
            sb.AppendLine($"File System Level              : {header.H_FLEV / 256}.{header.H_FLEV % 256}");
            // Prints the owner as [project,programmer], using the byte overlay of H_FOWN.
            sb.AppendLine($"File Owner                     : {string.Concat("[", OctalConverters.Octal(header.H_PROJ), ",", OctalConverters.Octal(header.H_PROG), "]")}");
            sb.AppendLine($"File Protection                : {header.H_FPRO}");
            string sSCHA = header.H_SCHA != F_SCHA.NONE ? "(" + header.SH_SCHA + ")" : string.Empty;
            string sUCHA = header.H_UCHA != F_UCHA.NONE ? "(" + header.SH_UCHA + ")" : string.Empty;
            sb.AppendLine($"System File characteristics    : {OctalConverters.Octal((byte)header.H_SCHA)} {sSCHA}");
            sb.AppendLine($"User File characteristics      : {OctalConverters.Octal((byte)header.H_UCHA)} {sUCHA}");
            sb.AppendLine($"");
            string uFAT = "User File Attributes           :";
            // Makes two passes of 16 bytes. Each pass forms eight little-endian words, low byte at
            // the even index, and prints them on one line. The label is replaced by blanks after
            // the first line.
            for (uint i = 0; i < 32; i += 16)
            {

                UInt16 RSZ = (UInt16)(header.H_UFAT[i + 1] * 256 + header.H_UFAT[i + 0]);
                UInt16 RCT = (UInt16)(header.H_UFAT[i + 3] * 256 + header.H_UFAT[i + 2]);
                UInt16 RSQ = (UInt16)(header.H_UFAT[i + 5] * 256 + header.H_UFAT[i + 4]);
                UInt16 EBK = (UInt16)(header.H_UFAT[i + 7] * 256 + header.H_UFAT[i + 6]);
                UInt16 FFB = (UInt16)(header.H_UFAT[i + 9] * 256 + header.H_UFAT[i + 8]);
                UInt16 HBK = (UInt16)(header.H_UFAT[i + 11] * 256 + header.H_UFAT[i + 10]);
                UInt16 HSZ = (UInt16)(header.H_UFAT[i + 13] * 256 + header.H_UFAT[i + 12]);
                UInt16 MRS = (UInt16)(header.H_UFAT[i + 15] * 256 + header.H_UFAT[i + 14]);
                sb.AppendLine($"{uFAT} {OctalConverters.Octal(RSZ, 6)} {OctalConverters.Octal(RCT, 6)} {OctalConverters.Octal(RSQ, 6)} {OctalConverters.Octal(EBK, 6)} {OctalConverters.Octal(FFB, 6)} {OctalConverters.Octal(HBK, 6)} {OctalConverters.Octal(HSZ, 6)} {OctalConverters.Octal(MRS, 6)}");
                uFAT="                               :";
            }
            sb.AppendLine($"Record Type                    : {OctalConverters.Octal((byte)header.H_DUFAT.F_RTYP)} {header.H_DUFAT.SF_RTYP}");
            string sFILATT = header.H_DUFAT.F_RATT != RecordAttributes.NONE ? "(" + header.H_DUFAT.SF_RATT + ")" : string.Empty;
            sb.AppendLine($"Record Attributes              : {OctalConverters.Octal((byte)header.H_DUFAT.F_RATT)} {sFILATT}");
            sb.AppendLine($"Record Size                    : {header.H_DUFAT.F_RSIZ}.");
            sb.AppendLine($"High Allocated block           : {header.H_DUFAT.F_HIBK}.");
            sb.AppendLine($"End of File Block              : {header.H_DUFAT.F_EFBK}.");
            sb.AppendLine($"First Free Byte in EOF Block   : {OctalConverters.Octal(header.H_DUFAT.F_FFBY)}");
            sb.AppendLine($"(RMS) Bucket size              : {header.H_DUFAT.F_BKSZ}");
            sb.AppendLine($"(RMS) Fixed header size        : {header.H_DUFAT.F_HDSZ}");
            sb.AppendLine($"(RMS) Maximum record size      : {header.H_DUFAT.F_MRS}");
            sb.AppendLine($"(RMS) Default extend quantity  : {header.H_DUFAT.F_DEQ}");
            sb.AppendLine("");
            sb.AppendLine($"Full File Name                 : {header.I_FileName}");
            sb.AppendLine($"File Name                      : {header.I_FNAM}");
            sb.AppendLine($"File Name Extension            : {header.I_FTYP}");
            sb.AppendLine($"File Version                   : {header.I_FVER}.");
            sb.AppendLine("");
            // Leaves the creation date blank when it was not decoded.
            if (header.I_CRDTTI.IsNotNull())
            {
                sb.AppendLine($"File Creation Date/Time        : {header.I_CRDTTI.Date} {header.I_CRDTTI.HourMin}");
            }
            else
            {
                sb.AppendLine($"File Creation Date/Time        :");
            }
            sb.AppendLine($"File Revision Date/Time        : {header.I_RVDTTI.Date} {header.I_RVDTTI.HourMin}");
            string strRVNO = header.I_RVNO > 0 ? header.I_RVNO.ToString() + "." : string.Empty;
            sb.AppendLine($"File Revision No               : {strRVNO}");
            sb.AppendLine($"File Expiration Date           : {header.I_EXDT.Date}");
            sb.AppendLine("");
            sb.AppendLine($"Extension Segment No           : {header.M_ESQN}");
            sb.AppendLine($"Extension Relative Volume No   : {header.M_ERVN}");
            sb.AppendLine($"Extension File Number          : {header.M_EFNU}");
            sb.AppendLine($"Extension File Sequence Number : {header.M_EFSQ}");
            sb.AppendLine($"Block count field size         : {header.M_CTSZ}");
            sb.AppendLine($"LBN field size                 : {header.M_LBSZ}");
            // These counts cover this header alone, not the linked headers.
            sb.AppendLine($"Used Retrieval Ponters         : {header.rpCount}.");
            sb.AppendLine($"Max Retrieval Ponters          : {header.rpMax}.");
            // Merges runs that are physically adjacent. (100,4) followed by (104,2) prints once as
            // 100..105, while a gap starts a new line. The last open run is printed after the loop
            // ends.
            if (header.rpCount > 0)
            {
                string ss = "Retrieval Ponters              :";
                (uint runStart, uint runLength) = header.getRP(0);
                for (UInt16 i = 1; i < header.rpCount; i++)
                {
                    (uint start, uint length) = header.getRP(i);
                    if (runStart + runLength == start)
                    {
                        runLength += length;
                        continue;
                    }
                    sb.AppendLine($"{ss} {runStart,10}..{runStart + runLength - 1,-10}");
                    ss = "                               :";
                    runStart = start;
                    runLength = length;
                }
                sb.AppendLine($"{ss} {runStart,10}..{runStart + runLength - 1,-10}");
            }
        }


        // M.USE/M.MAX count words; a pointer takes (M.CTSZ + M.LBSZ) bytes: 1/3, 2/2 or 2/4 format
        UInt16 rpCount { get { return (UInt16)(M_CTSZ + M_LBSZ > 0 ? M_USE * 2 / (M_CTSZ + M_LBSZ) : 0); } }
        /// <summary>
        /// Converts M.MAX from words to pointers in the same way as rpCount. When both size fields
        /// are zero, the result is 0 and no division takes place.
        /// </summary>
        UInt16 rpMax { get { return (UInt16)(M_CTSZ + M_LBSZ > 0 ? M_MAX * 2 / (M_CTSZ + M_LBSZ) : 0); } }
        (uint StartLBN, uint Length) getRP(ushort num)
        {
            // Checks only this header's own pointers. The message reports M_MAX, which is in
            // words, not the pointer limit.
            if (num >= rpCount)
                throw new ArgumentOutOfRangeException(nameof(num), $"Max Retrieval Pointer value - {M_MAX}");

            // The stored count is one less than the run length, so a stored 0 means a one-block
            // run.
            return (M_RTRV[num].StartLBN, M_RTRV[num].Count + 1);
        }
    }
}
