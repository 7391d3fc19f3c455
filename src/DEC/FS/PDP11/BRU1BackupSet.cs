/*
 * Builds and reads RSX-11 BRU backup sets in memory. SearchOrAddDirectory and AddFile number
 * directories and files from one shared counter. AddFile also builds each file's ODS-1 header at
 * once, handing out logical block numbers from nextLbn in call order. SetRecords lays out the
 * BACKUP, boot and home records, directory blocks, headers and data records; TapeRecords wraps
 * them in ANSI labels and tape marks, and DiskBlocks packs them onto blocks. FromTapeRecords and
 * FromDiskBlocks cut records back out and pass them to FromSetRecords. That method walks them
 * through directory, header and data phases, filling Directories and FilesByNumber.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Ru.RenleRen.DEC.Common.PDP11;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Types;
using static Ru.RenleRen.DEC.FS.PDP11.ODS1FileSystem;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    /// <summary>
    /// A file of a BRU backup set: its directory entry, its ODS-1 file header and its data
    /// </summary>
    public sealed class BRU1SetFile
    {
        public ushort FileNumber;
        public ushort FileSeq;
        public ushort Version = 1;
        public string Name = string.Empty;
        public string Type = string.Empty;
        /// <summary>
        /// The 512-byte ODS-1 header. It stays null for a file known only from a directory entry or
        /// a data record, and then Length falls back to Data.Length.
        /// </summary>
        public byte[] Header;
        public byte[] Data = Array.Empty<byte>();
        public BRU1SetDirectory Directory;

        /// <summary>
        /// Bytes up to the end-of-file mark of the header (all data blocks if the header has no mark)
        /// </summary>
        public long Length
        {
            get
            {
                if (Header.IsNull())
                {
                    return Data.Length;
                }
                // End-of-file block and first free byte are decoded as written by BuildHeader.
                // EFBK 3 and FFBY 100 give (3 - 1) * 512 + 100 = 1124 bytes; EFBK 0 means no mark
                // and gives the whole data.
                uint efbk = BRU1BackupSet.GetDWord(Header, BRU1BackupSet.HeaderEfbkOffset);
                ushort ffby = GetWord(Header, BRU1BackupSet.HeaderEfbkOffset + 4);
                return efbk == 0 ? Data.Length : (efbk - 1L) * BRU1BackupSet.BlockSize + ffby;
            }
        }

        /// <summary>
        /// Rounds up: 1124 bytes need 3 blocks, and 0 bytes need 0.
        /// </summary>
        public long Blocks => (Length + BRU1BackupSet.BlockSize - 1) / BRU1BackupSet.BlockSize;
    }

    /// <summary>
    /// A directory of a BRU backup set, named by the UFD record: [0,0] (000000.DIR) or gggmmm.DIR
    /// </summary>
    public sealed class BRU1SetDirectory
    {
        public ushort FileNumber;
        public ushort FileSeq;
        public ushort Version = 1;
        public string Name = string.Empty;
        public string Type = BRU1BackupSet.DirectoryType;
        public List<BRU1SetFile> Files = new List<BRU1SetFile>();

        /// <summary>
        /// Recognised by the file number alone, so the name of the MFD plays no part.
        /// </summary>
        public bool IsMFD => FileNumber == BRU1BackupSet.MFDFileNumber;

        /// <summary>
        /// "[g,m]" for a gggmmm directory, "[0,0]" for the MFD, the name otherwise
        /// </summary>
        public string DirectoryName
        {
            get
            {
                if (IsMFD)
                {
                    return "[0,0]";
                }
                if (IsUic)
                {
                    // Each octal half is parsed and printed again without leading zeros: "012345"
                    // gives "[12,345]".
                    return "[" + Convert.ToString(Convert.ToInt32(Name[..3], 8), 8) + "," + Convert.ToString(Convert.ToInt32(Name[3..], 8), 8) + "]";
                }
                return Name;
            }
        }

        /// <summary>
        /// The name is gggmmm: six octal digits, each part up to 377
        /// </summary>
        public bool IsUic => Name.Length == 6 && IsOctal(Name) && Convert.ToInt32(Name[..3], 8) < 256 && Convert.ToInt32(Name[3..], 8) < 256;

        private static bool IsOctal(string s)
        {
            foreach (char c in s)
            {
                if (c < '0' || c > '7')
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// RSX-11 BRU backup set, the records as BRU writes them (DECUS note "BRU TAPE FORMATS", R. J. D. Kirkman,
    /// A. Frisbie, after BRU of RSX-11M-PLUS V2.1): on tape VOL1, NOBOOT, HDR1, HDR2, *TM*, BACKUP, BOOT, HOME,
    /// UFD and DIRECT records, HEAD, UFD and HDRS records, DATA, data records, *TM*, EOF1, EOF2, *TM*, *TM*.
    /// On a disk device the records from BACKUP on lie on the blocks, each from a block boundary, ended by EOF1.
    /// </summary>
    public sealed class BRU1BackupSet
    {
        public const int BlockSize = 512;
        public const int LabelLength = 80;
        /// <summary>
        /// Room for eight 6-byte descriptors, one per data block of the record.
        /// </summary>
        public const int DataPrefixLength = 48;
        public const int DataDescriptorLength = 6;
        public const int MaxBlocksPerRecord = 8;
        /// <summary>
        /// A full data record: the 48-byte prefix and 8 blocks of 512 bytes.
        /// </summary>
        public const int DataRecordLength = DataPrefixLength + MaxBlocksPerRecord * BlockSize; // 4144
        public const int DirectoryEntryLength = 16;
        public const ushort MFDFileNumber = 4;
        /// <summary>
        /// Numbers 4 and 6 are fixed here; SearchOrAddDirectory and AddFile start counting new
        /// directories and files at 6.
        /// </summary>
        public const ushort FirstUserFileNumber = 6;
        public const ushort StructureLevel = 0x101;            // 0401
        public const string DirectoryType = "DIR";
        public const string FormatName = "DECFILE11A";
        public const string BackupSignature = "BACKUP";
        public const string SystemCode = "DECRSX11M";
        public const int HeaderIdentOffset = 46;               // H.IDOF = 027 words
        public const int HeaderMapOffset = 92;                 // H.MPOF = 056 words
        public const int HeaderEfbkOffset = 14 + 8;            // H.UFAT + F.EFBK
        /// <summary>
        /// The number of 4-byte retrieval pointers one header can hold; BuildHeader refuses files
        /// that need more.
        /// </summary>
        public const int PointersPerHeader = 102;              // (510. - 102.) / 4, 1/3 format
        private const int HomeIndfOffset = 496;                // H.INDF

        /// <summary>
        /// Parsed from octal once, then written into every file header and the home block.
        /// </summary>
        private static readonly ushort DefaultFileProtection = Convert.ToUInt16("164000", 8);
        private static readonly string NoBootText = "This volume does not contain a bootable system";

        public string SetName = "RSX11";   // BRU names a set after the disk volume by default
        public string VolumeName = "RSX11";
        public ushort VolumeOwner = 0x101;
        public DateTime Created = DateTime.Now;
        public byte[] BootBlock = new byte[BlockSize];
        public byte[] HomeBlock;
        public List<BRU1SetDirectory> Directories = new List<BRU1SetDirectory>();
        /// <summary>
        /// Keyed by file number across all directories, which works because directories and files
        /// share one counter when a set is built.
        /// </summary>
        public readonly Dictionary<ushort, BRU1SetFile> FilesByNumber = new Dictionary<ushort, BRU1SetFile>();

        /// <summary>
        /// Taken by both new directories and new files, and read by BuildHomeBlock for H.FMAX.
        /// </summary>
        private ushort nextFileNumber = FirstUserFileNumber;
        /// <summary>
        /// The next logical block to hand out; every BuildHeader call advances it by the file's
        /// block count.
        /// </summary>
        private uint nextLbn;

        public BRU1BackupSet()
        {
            // The MFD must be Directories[0], since the MFD property reads that slot.
            // FromSetRecords clears the list and rebuilds it from UFD records.
            Directories.Add(new BRU1SetDirectory { FileNumber = MFDFileNumber, FileSeq = MFDFileNumber, Name = "000000" });
        }

        public BRU1SetDirectory MFD => Directories[0];

        #region building a set

        /// <summary>
        /// The directory of a UIC ([g,m] or gggmmm), [0,0] being the MFD
        /// </summary>
        public BRU1SetDirectory SearchOrAddDirectory(ushort uic)
        {
            // The UIC's high and low bytes become three octal digits each: 0x0102 gives "001002".
            string name = Convert.ToString(uic >> 8, 8).PadLeft(3, '0') + Convert.ToString(uic & 0xFF, 8).PadLeft(3, '0');
            if (uic == 0)
            {
                return MFD;
            }
            foreach (BRU1SetDirectory dir in Directories)
            {
                if (dir.Name == name)
                {
                    return dir;
                }
            }
            // A new directory takes a number from the same counter as files, so no file and
            // directory share a number.
            BRU1SetDirectory newDir = new BRU1SetDirectory { FileNumber = nextFileNumber, FileSeq = 1, Name = name };
            nextFileNumber++;
            Directories.Add(newDir);
            return newDir;
        }

        /// <summary>
        /// A new file with its ODS-1 header; the name and type must be Radix-50
        /// </summary>
        public BRU1SetFile AddFile(BRU1SetDirectory dir, string name, string type, ushort version, byte[] data, DateTime created, DateTime revised)
        {
            // A version that is not above an existing file of the same name and type is raised
            // past it. With versions 1 and 3 present, asking for 2 gives 4.
            foreach (BRU1SetFile other in dir.Files)
            {
                if (other.Name == name && other.Type == type && other.Version >= version)
                {
                    version = (ushort)(other.Version + 1);
                }
            }
            BRU1SetFile file = new BRU1SetFile
            {
                FileNumber = nextFileNumber++,
                FileSeq = 1,
                Version = version,
                Name = name,
                Type = type,
                Data = data,
                Directory = dir,
            };
            // Files of the MFD or of a directory not named gggmmm get the volume owner; the rest
            // get the UIC spelled by their directory's name.
            ushort owner = dir.IsMFD || !dir.IsUic ? VolumeOwner : DirectoryUic(dir);
            file.Header = BuildHeader(file, owner, created, revised);
            dir.Files.Add(file);
            FilesByNumber[file.FileNumber] = file;
            return file;
        }

        /// <summary>
        /// "001002" gives (1 &lt;&lt; 8) | 2 = 0x0102.
        /// </summary>
        private static ushort DirectoryUic(BRU1SetDirectory dir)
        {
            return (ushort)((Convert.ToInt32(dir.Name[..3], 8) << 8) | Convert.ToInt32(dir.Name[3..], 8));
        }

        /// <summary>
        /// ODS-1 file header (I/O Operations manual, appendix F): header, ident and map areas, checksum
        /// </summary>
        private byte[] BuildHeader(BRU1SetFile file, ushort owner, DateTime created, DateTime revised)
        {
            byte[] h = new byte[BlockSize];
            // Whole blocks, with a partly used last block counted: 1124 bytes give 3.
            long blocks = (file.Data.LongLength + BlockSize - 1) / BlockSize;
            h[0] = HeaderIdentOffset / 2;                                  // H.IDOF
            h[1] = HeaderMapOffset / 2;                                    // H.MPOF
            PutWord(h, 2, file.FileNumber);                                // H.FNUM
            PutWord(h, 4, file.FileSeq);                                   // H.FSEQ
            PutWord(h, 6, StructureLevel);                                 // H.FLEV
            PutWord(h, 8, owner);                                          // H.FOWN (H.PROG, H.PROJ)
            PutWord(h, 10, DefaultFileProtection);                         // H.FPRO
            SetRecordFormat(h, 14, file.Data);                             // H.UFAT: F.RTYP, F.RATT, F.RSIZ
            PutDWord(h, 14 + 4, (uint)blocks);                             // F.HIBK
            // EFBK is one more than the count of full blocks and FFBY the remainder. For 1124
            // bytes that is 2 + 1 = 3 and 100, which Length reads back as 1124.
            PutDWord(h, HeaderEfbkOffset, (uint)(file.Data.LongLength / BlockSize + 1)); // F.EFBK
            PutWord(h, HeaderEfbkOffset + 4, (ushort)(file.Data.LongLength % BlockSize)); // F.FFBY

            PutRadix50(h, HeaderIdentOffset, file.Name, 3);                // I.FNAM
            PutRadix50(h, HeaderIdentOffset + 6, file.Type, 1);            // I.FTYP
            PutWord(h, HeaderIdentOffset + 8, file.Version);               // I.FVER
            PutWord(h, HeaderIdentOffset + 10, 1);                         // I.RVNO
            PutAscii(h, HeaderIdentOffset + 12, Ods1DateTime(revised));    // I.RVDT, I.RVTI
            PutAscii(h, HeaderIdentOffset + 25, Ods1DateTime(created));    // I.CRDT, I.CRTI

            // Each pointer takes 1 byte of count and 3 bytes of LBN: high LBN byte, count - 1,
            // then the low LBN word.
            h[HeaderMapOffset + 6] = 1;                                    // M.CTSZ
            h[HeaderMapOffset + 7] = 3;                                    // M.LBSZ
            h[HeaderMapOffset + 9] = PointersPerHeader * 2;                // M.MAX (words)
            int pointers = 0;
            // One pointer covers up to 256 blocks starting at nextLbn. A 600-block file starting
            // at LBN 0 gets (0, 256), (256, 256) and (512, 88), which leaves nextLbn at 600 and
            // M.USE at 6 words.
            for (long left = blocks; left > 0; pointers++)
            {
                if (pointers >= PointersPerHeader)
                {
                    // More than 102 pointers, that is more than 26112 blocks, would need an
                    // extension header, which is not built.
                    throw new ArgumentException($"BRU: {file.Name}.{file.Type} of {blocks} blocks needs more than one file header");
                }
                uint count = (uint)Math.Min(256, left);
                int offset = HeaderMapOffset + 10 + pointers * 4;
                h[offset] = (byte)(nextLbn >> 16);
                h[offset + 1] = (byte)(count - 1);
                PutWord(h, offset + 2, (ushort)nextLbn);
                nextLbn += count;
                left -= count;
            }
            h[HeaderMapOffset + 8] = (byte)(pointers * 2);                 // M.USE (words)
            // The checksum covers bytes 0..509 and goes in the last word; every other field must
            // be written before this line.
            PutWord(h, 510, CheckSum(h, 0, 510));                             // H.CKSM
            return h;
        }

        /// <summary>
        /// A text is a stream of lines with carriage control, anything else fixed 512-byte records
        /// </summary>
        private static void SetRecordFormat(byte[] h, int offset, byte[] data)
        {
            // Empty data counts as binary. Data is text only if every byte is printable ASCII or
            // tab, LF, CR or FF.
            bool isText = data.Length > 0;
            for (int i = 0; isText && i < data.Length; i++)
            {
                byte b = data[i];
                isText = (b >= 32 && b < 127) || b == '\t' || b == '\n' || b == '\r' || b == '\f';
            }
            h[offset] = (byte)(isText ? 4 : 1);                             // R.STM : R.FIX
            h[offset + 1] = (byte)(isText ? 2 : 0);                         // FD.CR
            PutWord(h, offset + 2, (ushort)(isText ? 0 : BlockSize));      // F.RSIZ
        }

        /// <summary>
        /// ODS-1 home block of the volume the set claims to come from: name, owner, level, format and checksums
        /// </summary>
        private byte[] BuildHomeBlock()
        {
            byte[] hb = new byte[BlockSize];
            PutWord(hb, 0, 1);                                             // H.IBSZ
            PutWord(hb, 4, 2);                                             // H.IBLB
            // Depends on how many directories and files were added before, which is why SetRecords
            // rebuilds the home block each time.
            PutWord(hb, 6, (ushort)(nextFileNumber + 16));                 // H.FMAX
            PutWord(hb, 8, 1);                                             // H.SBCL
            PutWord(hb, 12, StructureLevel);                               // H.VLEV
            PutAscii(hb, 14, VolumeName.PadRight(12, '\0')[..12]);         // H.VNAM
            PutWord(hb, 30, VolumeOwner);                                  // H.VOWN
            PutWord(hb, 36, DefaultFileProtection);                        // H.DFPR
            hb[44] = 7;                                                    // H.WISZ
            hb[45] = 5;                                                    // H.FIEX
            hb[46] = 3;                                                    // H.LRUC
            // The first checksum covers only bytes 0..57, the fields written above it.
            PutWord(hb, 58, CheckSum(hb, 0, 58));                             // H.CHK1
            PutAscii(hb, 60, Ods1DateTime(Created) + "\0");                // H.VDAT
            PutAscii(hb, 472, VolumeName.PadRight(12)[..12]);              // H.INDN
            PutAscii(hb, 484, UicText(VolumeOwner).PadRight(12));          // H.INDO
            // FromSetRecords uses this format name at offset 496 to recognise a home block.
            PutAscii(hb, HomeIndfOffset, FormatName.PadRight(12));         // H.INDF
            PutWord(hb, 510, CheckSum(hb, 0, 510));                           // H.CHK2
            return hb;
        }

        #endregion

        #region records

        public static byte[] Marker(string word)
        {
            // The word is repeated 20 times, so "HEAD" gives an 80-byte "HEADHEAD...". The readers
            // match the first eight bytes.
            return Encoding.ASCII.GetBytes(new StringBuilder().Insert(0, word, LabelLength / 4).ToString());
        }

        /// <summary>
        /// UFD record: .ASCIZ /UFD/, file id (number, sequence, relative volume 0), Radix-50 name, type and version
        /// </summary>
        public static byte[] UfdRecord(BRU1SetDirectory dir)
        {
            // The buffer starts zeroed, so "UFD" is followed by a NUL byte, which the readers
            // match as "UFD\0".
            byte[] r = new byte[LabelLength];
            PutAscii(r, 0, "UFD");
            PutWord(r, 4, dir.FileNumber);
            PutWord(r, 6, dir.FileSeq);
            PutWord(r, 8, 0);
            PutRadix50(r, 10, dir.Name, 3);
            PutRadix50(r, 16, dir.Type, 1);
            PutWord(r, 18, dir.Version);
            return r;
        }

        /// <summary>
        /// Backup set control block, in the layout of this program (the note names only its content):
        /// .ASCIZ /BACKUP/ (8 bytes), set name (12), volume name (12), volume owner (word), date DDMMMYY and
        /// time HHMMSS (13), format level (byte, 1), tape volume number (word, 1)
        /// </summary>
        public byte[] BackupRecord()
        {
            // "BACKUP" is followed by the zero byte at offset 6 that FromDiskBlocks and
            // FromSetRecords test for.
            byte[] r = new byte[LabelLength];
            PutAscii(r, 0, BackupSignature);
            PutAscii(r, 8, SetName.PadRight(12)[..12]);
            PutAscii(r, 20, VolumeName.PadRight(12)[..12]);
            PutWord(r, 32, VolumeOwner);
            PutAscii(r, 34, Ods1DateTime(Created));
            r[47] = 1;
            PutWord(r, 48, 1);
            return r;
        }

        /// <summary>
        /// Dummy boot block: a HALT at its start and the text it stands for
        /// </summary>
        public static byte[] NoBootBlock()
        {
            // All bytes but the text at offset 16 stay zero, and a zero first word is the PDP-11
            // HALT instruction.
            byte[] b = new byte[BlockSize];
            PutAscii(b, 16, NoBootText);
            return b;
        }

        /// <summary>
        /// ANSI X3.27 VOL1 label: volume identifier, label standard version 3
        /// </summary>
        public static byte[] Vol1Label(string volumeId)
        {
            StringBuilder sb = new StringBuilder("VOL1");
            sb.Append(Fit(volumeId, 6));
            // "VOL1" and the 6-character identifier fill 10 columns; 69 blanks then bring the
            // label standard digit to column 80.
            sb.Append(' ', LabelLength - 1 - sb.Length);
            sb.Append('3');
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// ANSI HDR1/EOF1 label: file identifier = backup set name, section, sequence, generation, dates, block count, system
        /// </summary>
        public static byte[] Label1(string kind, string setName, string volumeId, DateTime created, int blockCount)
        {
            // 4 + 17 + 6 + 14 of sequence fields + 6 of date + 6 of expiry + 1 + 6 of block count
            // + 13 of system + 7 blanks make exactly 80 columns.
            StringBuilder sb = new StringBuilder(kind);
            sb.Append(Fit(setName, 17));
            sb.Append(Fit(volumeId, 6));
            sb.Append("0001").Append("0001").Append("0001").Append("00");
            sb.Append(AnsiDate(created)).Append(" 00000").Append(' ');
            sb.Append(blockCount.ToString("D6", CultureInfo.InvariantCulture));
            sb.Append(Fit(SystemCode, 13));
            sb.Append(' ', 7);
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// ANSI HDR2/EOF2 label: format U, block length 4144, internal carriage control (M in column 37)
        /// </summary>
        public static byte[] Label2(string kind)
        {
            StringBuilder sb = new StringBuilder(kind);
            sb.Append('U');
            // Block length and record length are both 4144, written as "04144".
            sb.Append(DataRecordLength.ToString("D5", CultureInfo.InvariantCulture));
            sb.Append(DataRecordLength.ToString("D5", CultureInfo.InvariantCulture));
            sb.Append(' ', 36 - sb.Length).Append('M');
            sb.Append(' ', 50 - sb.Length).Append("00");
            sb.Append(' ', LabelLength - sb.Length);
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        /// <summary>
        /// The set's records from BACKUP to the last data record
        /// </summary>
        public List<byte[]> SetRecords()
        {
            // Record order here is the order SetRecords produces and the readers expect. The home
            // block is rebuilt from the current counters on each call.
            List<byte[]> records = new List<byte[]>();
            HomeBlock = BuildHomeBlock();
            records.Add(BackupRecord());
            records.Add(BootBlock);
            records.Add(HomeBlock);

            // directories: files of [0,0] only if there are any, every other directory with its blocks
            foreach (BRU1SetDirectory dir in Directories)
            {
                records.Add(UfdRecord(dir));
                List<byte[]> entries = new List<byte[]>();
                foreach (BRU1SetFile file in dir.Files)
                {
                    entries.Add(DirectoryEntry(file.FileNumber, file.FileSeq, file.Name, file.Type, file.Version));
                }
                // A directory with no files still gets one empty block, except an empty MFD, which
                // gets none.
                AddBlockRecords(records, entries, DirectoryEntryLength, dir.IsMFD && entries.Count == 0 ? 0 : 1);
            }

            records.Add(Marker("HEAD"));
            foreach (BRU1SetDirectory dir in Directories)
            {
                records.Add(UfdRecord(dir));
                List<byte[]> headers = new List<byte[]>();
                foreach (BRU1SetFile file in dir.Files)
                {
                    headers.Add(file.Header);
                }
                // Headers are 512 bytes, so each takes a block of its own.
                AddBlockRecords(records, headers, BlockSize, 0);
            }

            records.Add(Marker("DATA"));
            // Unused descriptor slots stay zero, which is how FromDiskBlocks counts the blocks of
            // a record.
            byte[] prefix = new byte[DataPrefixLength];
            List<byte[]> blocks = new List<byte[]>();
            foreach (BRU1SetDirectory dir in Directories)
            {
                foreach (BRU1SetFile file in dir.Files)
                {
                    for (long vbn = 1; vbn <= file.Blocks; vbn++)
                    {
                        int slot = blocks.Count;
                        // Descriptor per block: file number word, then the VBN as two words with
                        // the high word first.
                        PutWord(prefix, slot * DataDescriptorLength, file.FileNumber);
                        PutDWord(prefix, slot * DataDescriptorLength + 2, (uint)vbn);
                        byte[] block = new byte[BlockSize];
                        long from = (vbn - 1) * BlockSize;
                        // The last block takes only the remaining bytes and keeps zeros after
                        // them.
                        Array.Copy(file.Data, from, block, 0, Math.Min(BlockSize, file.Data.LongLength - from));
                        blocks.Add(block);
                        if (blocks.Count == MaxBlocksPerRecord)
                        {
                            records.Add(DataRecord(prefix, blocks));
                            // A fresh prefix is made because DataRecord has already copied the old
                            // one. Blocks from different files share records, up to 8 per record.
                            prefix = new byte[DataPrefixLength];
                            blocks.Clear();
                        }
                    }
                }
            }
            // The final record may carry fewer than 8 blocks.
            if (blocks.Count > 0)
            {
                records.Add(DataRecord(prefix, blocks));
            }
            return records;
        }

        /// <summary>
        /// Items packed into 512-byte blocks, up to 8 blocks a record (at least minBlocks blocks)
        /// </summary>
        private static void AddBlockRecords(List<byte[]> records, List<byte[]> items, int itemLength, int minBlocks)
        {
            // 32 directory entries fit a block, but only one header. 40 entries give 2 blocks in
            // one record; 10 headers give records of 8 and 2 blocks.
            int perBlock = BlockSize / itemLength;
            int blocks = Math.Max(minBlocks, (items.Count + perBlock - 1) / perBlock);
            for (int first = 0; first < blocks; first += MaxBlocksPerRecord)
            {
                int count = Math.Min(MaxBlocksPerRecord, blocks - first);
                byte[] record = new byte[count * BlockSize];
                // Item i goes to offset (i - first * perBlock) * itemLength within the record;
                // slots past the last item stay zero.
                for (int i = first * perBlock; i < items.Count && i < (first + count) * perBlock; i++)
                {
                    Array.Copy(items[i], 0, record, (i - first * perBlock) * itemLength, itemLength);
                }
                records.Add(record);
            }
        }

        private static byte[] DataRecord(byte[] prefix, List<byte[]> blocks)
        {
            // The record is sized to the blocks actually present, 48 + n * 512 bytes.
            byte[] record = new byte[DataPrefixLength + blocks.Count * BlockSize];
            Array.Copy(prefix, record, DataPrefixLength);
            for (int i = 0; i < blocks.Count; i++)
            {
                Array.Copy(blocks[i], 0, record, DataPrefixLength + i * BlockSize, BlockSize);
            }
            return record;
        }

        /// <summary>
        /// The whole tape: labels, the set between tape marks, end labels, double tape mark (null = tape mark)
        /// </summary>
        public List<byte[]> TapeRecords()
        {
            // The first six characters of the set name, with trailing blanks dropped; "RSX11"
            // stays "RSX11".
            string volumeId = Fit(SetName, 6).TrimEnd();
            List<byte[]> set = SetRecords();
            List<byte[]> records = new List<byte[]>
            {
                Vol1Label(volumeId),
                NoBootBlock(),
                Label1("HDR1", SetName, volumeId, Created, 0),
                Label2("HDR2"),
                null,
            };
            records.AddRange(set);
            records.Add(null);
            // The EOF1 block count is the number of records between the two tape marks.
            records.Add(Label1("EOF1", SetName, volumeId, Created, set.Count));
            records.Add(Label2("EOF2"));
            records.Add(null);
            records.Add(null);
            return records;
        }

        /// <summary>
        /// The set laid on disk blocks: each record from a block boundary, then an EOF1 label
        /// </summary>
        public byte[] DiskBlocks()
        {
            List<byte[]> records = SetRecords();
            // Here the count is taken after EOF1 is appended, so EOF1 itself is counted.
            records.Add(Label1("EOF1", SetName, Fit(SetName, 6).TrimEnd(), Created, records.Count));
            long blocks = 0;
            foreach (byte[] r in records)
            {
                // Each record starts at a block boundary and is rounded up. An 80-byte record
                // takes 1 block; a 4144-byte data record takes 9.
                blocks += (r.Length + BlockSize - 1) / BlockSize;
            }
            byte[] image = new byte[blocks * BlockSize];
            long pos = 0;
            foreach (byte[] r in records)
            {
                Array.Copy(r, 0, image, pos * BlockSize, r.Length);
                pos += (r.Length + BlockSize - 1) / BlockSize;
            }
            return image;
        }

        #endregion

        #region reading

        /// <summary>
        /// A set from tape records (null = tape mark); error tells why the tape is not a BRU tape
        /// </summary>
        public static BRU1BackupSet FromTapeRecords(IList<byte[]> records, out string error)
        {
            error = null;
            int pos = 0;
            // The first record must be an 80-byte record starting "VOL1".
            if (records.Count == 0 || !IsLabel(records[0], "VOL1"))
            {
                error = "not a BRU tape: its first record is not an ANSI VOL1 label";
                return null;
            }
            string setName = null;
            // Labels are scanned up to the first tape mark, and the set name comes from HDR1
            // columns 5 to 21.
            for (pos = 1; pos < records.Count && records[pos].IsNotNull(); pos++)
            {
                if (IsLabel(records[pos], "HDR1"))
                {
                    setName = Encoding.ASCII.GetString(records[pos], 4, 17).TrimEnd();
                }
            }
            if (setName.IsNull())
            {
                error = "not a BRU tape: no HDR1 label before the first tape mark";
                return null;
            }
            List<byte[]> set = new List<byte[]>();
            // pos++ steps over the tape mark, and the set is what lies before the next one.
            for (pos++; pos < records.Count && records[pos].IsNotNull(); pos++)
            {
                set.Add(records[pos]);
            }
            BRU1BackupSet result = FromSetRecords(set, out error);
            // A name from the BACKUP record wins; the HDR1 name fills in only when that is empty.
            if (result.IsNotNull() && result.SetName.Length == 0)
            {
                result.SetName = setName;
            }
            return result;
        }

        /// <summary>
        /// A set laid on disk blocks
        /// </summary>
        public static BRU1BackupSet FromDiskBlocks(byte[] image, out string error)
        {
            List<byte[]> records = new List<byte[]>();
            long blocks = image.LongLength / BlockSize;
            // Block 0 must begin with "BACKUP" and a zero byte, and at least the BACKUP, boot and
            // home blocks must be present.
            if (blocks < 3 || !StartsWith(image, 0, BackupSignature + "\0"))
            {
                error = "not a BRU backup set: block 0 is not a BACKUP block";
                return null;
            }
            // The BACKUP record is only 80 bytes long but owns the whole of block 0.
            records.Add(Slice(image, 0, LabelLength));
            records.Add(Slice(image, BlockSize, BlockSize));
            records.Add(Slice(image, 2 * BlockSize, BlockSize));
            bool isData = false;
            for (long blk = 3; blk < blocks;)
            {
                long at = blk * BlockSize;
                if (IsLabel(image, at, "EOF1"))
                {
                    break;
                }
                // A marker or UFD record occupies a block by itself. DATADATA switches to data
                // records, and UFD or HEADHEAD switches back to single blocks.
                if (StartsWith(image, at, "UFD\0") || StartsWith(image, at, "HEADHEAD") || StartsWith(image, at, "DATADATA"))
                {
                    isData = StartsWith(image, at, "DATADATA");
                    records.Add(Slice(image, at, LabelLength));
                    blk++;
                }
                else if (!isData)
                {
                    // Outside the data part, each block is passed on as its own 512-byte record.
                    records.Add(Slice(image, at, BlockSize));
                    blk++;
                }
                else
                {
                    int count = 0;
                    // Counts leading descriptors with a non-zero file number, at most 8; this
                    // gives the blocks in the record.
                    while (count < MaxBlocksPerRecord && GetWord(image, at + count * DataDescriptorLength) != 0)
                    {
                        count++;
                    }
                    // Reading stops at a prefix with no descriptor, or at a record running past
                    // the image.
                    if (count == 0 || at + DataPrefixLength + count * BlockSize > image.LongLength)
                    {
                        break;
                    }
                    records.Add(Slice(image, at, DataPrefixLength + count * BlockSize));
                    // Three blocks make a 48 + 1536 = 1584-byte record spanning 4 disk blocks,
                    // hence count + 1.
                    blk += count + 1;
                }
            }
            return FromSetRecords(records, out error);
        }

        /// <summary>
        /// A set from its records, BACKUP block first
        /// </summary>
        public static BRU1BackupSet FromSetRecords(IList<byte[]> records, out string error)
        {
            error = null;
            // The first three records must be 80, 512 and 512 bytes: BACKUP, boot block and home
            // block.
            if (records.Count < 3 || records[0].Length != LabelLength || records[1].Length != BlockSize || records[2].Length != BlockSize)
            {
                error = "not a BRU backup set: it does not start with BACKUP, BOOT and HOME records";
                return null;
            }
            // Looks for the format name at the H.INDF offset written by BuildHomeBlock.
            if (!StartsWith(records[2], HomeIndfOffset, FormatName))
            {
                error = "not a BRU backup set: its HOME record is not a Files-11 home block";
                return null;
            }

            BRU1BackupSet set = new BRU1BackupSet();
            // The constructor's MFD is dropped, so directories come only from UFD records.
            set.Directories.Clear();
            // Starts empty so FromTapeRecords can tell that no name came from the BACKUP record.
            set.SetName = string.Empty;
            byte[] backup = records[0];
            if (StartsWith(backup, 0, BackupSignature + "\0"))
            {
                set.SetName = Encoding.ASCII.GetString(backup, 8, 12).TrimEnd(' ', '\0');
                // If the 13 date characters do not parse, Created keeps the constructor's current
                // time.
                set.Created = ParseOds1DateTime(backup, 34) ?? set.Created;
            }
            set.BootBlock = records[1];
            set.HomeBlock = records[2];
            set.VolumeName = Encoding.ASCII.GetString(records[2], 14, 12).TrimEnd(' ', '\0');
            set.VolumeOwner = GetWord(records[2], 30);

            // U: directory blocks, H: file headers, D: data records.
            char phase = 'U';
            BRU1SetDirectory current = null;
            for (int i = 3; i < records.Count; i++)
            {
                byte[] r = records[i];
                if (r.Length == LabelLength && StartsWith(r, 0, "UFD\0"))
                {
                    // A UFD record after the data part starts a directory part again; within the
                    // header part it only changes the current directory.
                    phase = phase == 'D' ? 'U' : phase;
                    current = set.DirectoryOf(r);
                }
                else if (r.Length == LabelLength && StartsWith(r, 0, "HEADHEAD"))
                {
                    phase = 'H';
                }
                else if (r.Length == LabelLength && StartsWith(r, 0, "DATADATA"))
                {
                    phase = 'D';
                }
                else if (phase == 'D' && r.Length > DataPrefixLength && (r.Length - DataPrefixLength) % BlockSize == 0)
                {
                    set.ReadDataRecord(r);
                }
                else if (phase != 'D' && r.Length % BlockSize == 0 && current.IsNotNull())
                {
                    // Each 512-byte block of a record is read separately.
                    for (int blk = 0; blk < r.Length / BlockSize; blk++)
                    {
                        if (phase == 'U')
                        {
                            set.ReadDirectoryBlock(current, r, blk * BlockSize);
                        }
                        else
                        {
                            set.ReadHeader(current, Slice(r, blk * BlockSize, BlockSize));
                        }
                    }
                }
                else
                {
                    // The record number is 1-based. A block record before any UFD record also ends
                    // up here, since current is still null.
                    error = $"BRU: record {i + 1} of the set ({r.Length} bytes) is not a BRU record here";
                    return null;
                }
            }

            // Data records bring whole blocks, so data is cut to the header's length: 3 blocks of
            // 1536 bytes become 1124 for EFBK 3 and FFBY 100.
            foreach (BRU1SetFile file in set.FilesByNumber.Values)
            {
                if (file.Data.LongLength > file.Length)
                {
                    Array.Resize(ref file.Data, (int)file.Length);
                }
            }
            return set;
        }

        private BRU1SetDirectory DirectoryOf(byte[] ufd)
        {
            // A directory is matched by the file number in the UFD record, so the HEAD part finds
            // the directory made in the directory part.
            ushort fileNumber = GetWord(ufd, 4);
            foreach (BRU1SetDirectory dir in Directories)
            {
                if (dir.FileNumber == fileNumber)
                {
                    return dir;
                }
            }
            BRU1SetDirectory newDir = new BRU1SetDirectory
            {
                FileNumber = fileNumber,
                FileSeq = GetWord(ufd, 6),
                Name = FromRadix50(ufd, 10, 3),
                Type = FromRadix50(ufd, 16, 1),
                Version = GetWord(ufd, 18),
            };
            Directories.Add(newDir);
            return newDir;
        }

        private BRU1SetFile FileOf(BRU1SetDirectory dir, ushort fileNumber)
        {
            // The first sighting of a number creates the file and attaches it to dir; later
            // sightings return it whatever dir is passed.
            if (!FilesByNumber.TryGetValue(fileNumber, out BRU1SetFile file))
            {
                file = new BRU1SetFile { FileNumber = fileNumber, Directory = dir };
                FilesByNumber[fileNumber] = file;
                dir.Files.Add(file);
            }
            return file;
        }

        private void ReadDirectoryBlock(BRU1SetDirectory dir, byte[] r, int offset)
        {
            // 32 entries of 16 bytes: file number, sequence at 2, name at 6, type at 12 and
            // version at 14. A zero file number marks an empty slot.
            for (int e = offset; e < offset + BlockSize; e += DirectoryEntryLength)
            {
                ushort fileNumber = GetWord(r, e);
                if (fileNumber == 0)
                {
                    continue;
                }
                BRU1SetFile file = FileOf(dir, fileNumber);
                file.FileSeq = GetWord(r, e + 2);
                file.Name = FromRadix50(r, e + 6, 3);
                file.Type = FromRadix50(r, e + 12, 1);
                file.Version = GetWord(r, e + 14);
            }
        }

        private void ReadHeader(BRU1SetDirectory dir, byte[] header)
        {
            ushort fileNumber = GetWord(header, 2);
            // A header block with file number 0 is padding and is skipped.
            if (fileNumber == 0)
            {
                return;
            }
            BRU1SetFile file = FileOf(dir, fileNumber);
            file.Header = header;
            // Name, type and version from the header's ident area are used only when no directory
            // entry supplied a name.
            if (file.Name.Length == 0)
            {
                file.FileSeq = GetWord(header, 4);
                file.Name = FromRadix50(header, HeaderIdentOffset, 3);
                file.Type = FromRadix50(header, HeaderIdentOffset + 6, 1);
                file.Version = GetWord(header, HeaderIdentOffset + 8);
            }
        }

        private void ReadDataRecord(byte[] r)
        {
            int count = (r.Length - DataPrefixLength) / BlockSize;
            for (int i = 0; i < count; i++)
            {
                ushort fileNumber = GetWord(r, i * DataDescriptorLength);
                uint vbn = GetDWord(r, i * DataDescriptorLength + 2);
                // Blocks of unknown files, or with zero number or VBN, are dropped.
                if (fileNumber == 0 || vbn == 0 || !FilesByNumber.TryGetValue(fileNumber, out BRU1SetFile file))
                {
                    continue;
                }
                // VBN 3 grows the data to 1536 bytes and fills bytes 1024..1535. Blocks may arrive
                // in any order, and any gap stays zero.
                long end = (long)vbn * BlockSize;
                if (file.Data.LongLength < end)
                {
                    Array.Resize(ref file.Data, (int)end);
                }
                Array.Copy(r, DataPrefixLength + i * BlockSize, file.Data, end - BlockSize, BlockSize);
            }
        }

        #endregion

        #region helpers

        /// <summary>
        /// Two words, high word first (as F.EFBK)
        /// </summary>
        public static uint GetDWord(byte[] data, long offset) => ((uint)GetWord(data, offset) << 16) | GetWord(data, offset + 2);

        /// <summary>
        /// Inverse of GetDWord: 0x00010002 is written as word 0x0001, then word 0x0002.
        /// </summary>
        public static void PutDWord(byte[] data, long offset, uint value)
        {
            PutWord(data, offset, (ushort)(value >> 16));
            PutWord(data, offset + 2, (ushort)value);
        }

        private static void PutAscii(byte[] data, int offset, string text)
        {
            // Writes only the characters, with no terminator; callers rely on the buffer already
            // being zeroed.
            Encoding.ASCII.GetBytes(text, 0, text.Length, data, offset);
        }

        /// <summary>
        /// Pads with blanks or cuts to the exact length, and null becomes blanks: Fit("RSX11", 6)
        /// is "RSX11 ".
        /// </summary>
        private static string Fit(string text, int length) => (text ?? string.Empty).PadRight(length)[..length];

        private static bool StartsWith(byte[] data, long offset, string text)
        {
            // A text that would run past the end never matches.
            if (offset + text.Length > data.LongLength)
            {
                return false;
            }
            for (int i = 0; i < text.Length; i++)
            {
                if (data[offset + i] != text[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A label record is exactly 80 bytes; the image overload below checks only the prefix.
        /// </summary>
        private static bool IsLabel(byte[] record, string kind) => record.IsNotNull() && record.Length == LabelLength && StartsWith(record, 0, kind);

        private static bool IsLabel(byte[] image, long offset, string kind) => StartsWith(image, offset, kind);

        private static byte[] Slice(byte[] data, long offset, int length)
        {
            byte[] result = new byte[length];
            // Copies what is left when the data ends early, and the rest of the slice stays zero.
            Array.Copy(data, offset, result, 0, Math.Min(length, data.LongLength - offset));
            return result;
        }

        /// <summary>
        /// The owner's high and low bytes in octal: 0x0102 gives "[1,2]".
        /// </summary>
        public static string UicText(ushort uic) => "[" + Convert.ToString(uic >> 8, 8) + "," + Convert.ToString(uic & 0xFF, 8) + "]";

        /// <summary>
        /// ODS-1 date and time: DDMMMYY HHMMSS (13 characters)
        /// </summary>
        public static string Ods1DateTime(DateTime dt) => dt.ToString("ddMMMyyHHmmss", CultureInfo.InvariantCulture).ToUpperInvariant();

        /// <summary>
        /// Reads 13 ASCII characters and returns null when they do not fit the DDMMMYYHHMMSS
        /// pattern.
        /// </summary>
        public static DateTime? ParseOds1DateTime(byte[] data, int offset)
        {
            string text = Encoding.ASCII.GetString(data, offset, 13);
            if (DateTime.TryParseExact(text, "ddMMMyyHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
            {
                return dt;
            }
            return null;
        }

        /// <summary>
        /// ANSI date: blank (or 0 after 1999), 2-digit year, 3-digit day of the year
        /// </summary>
        private static string AnsiDate(DateTime dt) => (dt.Year >= 2000 ? "0" : " ") + (dt.Year % 100).ToString("D2", CultureInfo.InvariantCulture) + dt.DayOfYear.ToString("D3", CultureInfo.InvariantCulture);

        #endregion
    }
}
