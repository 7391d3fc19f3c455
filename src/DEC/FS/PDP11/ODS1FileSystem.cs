/*
 * Reads and writes Files-11 ODS-1 volumes on a block image. Parse checks the home block in block
 * 1, loads file headers from the index file through the index bitmap and a header cache, and reads
 * the storage bitmap for block counts. It then builds the file list from the MFD and the single
 * level of UFDs the MFD names. Put and AddFile leave the image alone and queue FilePlan records.
 * Render, called directly or through Zero, clears the image and builds a fresh volume from them:
 * reserved files, then directory files, then queued files, each given numbers, blocks, headers and
 * directory entries. Files read by Parse stay in the list that Get serves, but Render writes only
 * the queued plans.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.DEC.OS.PDP11;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Support.SupportLibs;
using Ru.RenleRen.Types;
using Stream = Ru.RenleRen.Common.FS.Stream;
using WindowsFSUtils = Ru.RenleRen.Windows.WindowsFSUtils;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    /// <summary>
    /// Files-11 ODS-1 (RSX-11) disk volume
    /// </summary>
    public class ODS1FileSystem : ImageBasedFileSystem
    {
        /// <summary>
        /// Every block offset and bitmap size below derives from this; the worked numbers in these
        /// comments assume 512-byte blocks, as the MapMaxWords comment does.
        /// </summary>
        private const ushort BLOCKSIZE = ODS1Definitions.ODS1BlockSize;
        /// <summary>
        /// The home block sits at LBN 1 after the boot block at 0; a new volume puts its index
        /// bitmap right after it, at LBN 2.
        /// </summary>
        private const uint HomeBlockLBN = 1;
        private const uint IndexBitmapLBN = 2;
        private const ushort StructureLevel = 0x101;          // 0401 octal
        /// <summary>
        /// File numbers 1 to 5 are reserved and match ReservedFileNames by position, so number 4 is
        /// 000000.DIR; new directories and files are numbered from 6.
        /// </summary>
        private const ushort MFDFileNumber = 4;
        private const ushort ReservedFilesCount = 5;
        /// <summary>
        /// Each directory entry is 8 words: file number, sequence, volume number, 3 words of
        /// Radix-50 name, 1 word of type and the version.
        /// </summary>
        private const int DirectoryEntryLength = 16;
        private const int HeaderIdentOffset = 46;              // H.IDOF = 027 words
        private const int HeaderMapOffset = 92;                // H.MPOF = 056 words
        /// <summary>
        /// The map area starts with 10 bytes (M.ESQN through M.MAX) before the retrieval pointers,
        /// so pointers start at byte 102 of the header.
        /// </summary>
        private const int RetrievalPointersOffset = HeaderMapOffset + 10;
        private const byte MapMaxWords = 204;                  // (510. - 102.) / 2
        /// <summary>
        /// Each 1/3 pointer takes 4 bytes, so 204 words hold 102 pointers per header; a file
        /// needing more gets extension headers.
        /// </summary>
        private const int PointersPerHeader = MapMaxWords * 2 / 4;
        private const int MaxPointerCount = 256;               // 1/3 format: count-1 in one byte
        /// <summary>
        /// With 512-byte blocks one storage bitmap block covers 4096 volume blocks.
        /// </summary>
        private const int BitmapBitsPerBlock = BLOCKSIZE * 8;
        /// <summary>
        /// The storage control block holds a 4-byte prefix, 4 bytes per bitmap block and a 4-byte
        /// volume size, so with 512-byte blocks it can describe at most 126 bitmap blocks.
        /// </summary>
        private const int MaxSCBBitmapBlocks = (BLOCKSIZE - 8) / 4;
        private const string FormatName = "DECFILE11A";
        private const string DefaultVolumeName = "RSX11";
        private const string DirectoryType = "DIR";
        /// <summary>
        /// Protection words are written as octal text and converted once, when the class is loaded.
        /// </summary>
        private static readonly ushort DefaultFileProtection = OctalConverters.Octal("164000");
        private static readonly ushort SystemFileProtection = OctalConverters.Octal("160000");
        private static readonly UIC DefaultOwner = new UIC(1, 1);
        /// <summary>
        /// These two arrays are parallel: index i holds the name and type of file number i + 1,
        /// used both to build the reserved files and to drop incoming copies of them in Put.
        /// </summary>
        private static readonly string[] ReservedFileNames = { "INDEXF", "BITMAP", "BADBLK", "000000", "CORIMG" };
        private static readonly string[] ReservedFileTypes = { "SYS", "SYS", "SYS", DirectoryType, "SYS" };
        /// <summary>
        /// Returned by FileOrder, so the volume info and boot block metafiles are named in that
        /// order.
        /// </summary>
        private static readonly string[] ODS1FileOrder = { MetaFiles.Get(MetaFileTypes.VolumeInfo).RegExpressionName,
                                                           MetaFiles.Get(MetaFileTypes.BootBlock).RegExpressionName };

        private readonly BlockDeviceInfo deviceInfo;
        private readonly ODS1FSInfo fsInfo;

        /// <summary>
        /// Null until Parse finds a valid home block; Render never sets it, so Get offers the
        /// volume info metafile only after Parse.
        /// </summary>
        private ODS1HomeBlock homeBlock;
        private ODS1FileHeaderWithRef indexHeader;
        /// <summary>
        /// One bit per file number: bit (n - 1) % 8 of byte (n - 1) / 8, least significant bit
        /// first; a set bit marks the header as in use.
        /// </summary>
        private byte[] indexBitmap;
        /// <summary>
        /// Cache of headers by file number, each already carrying its extension headers; because
        /// GetHeader fills it, a file listed in several directories shares one header object.
        /// </summary>
        private Dictionary<ushort, ODS1FileHeaderWithRef> headers;
        /// <summary>
        /// Created once in the constructor and reused across Init calls, because Get hands this
        /// same object out as a metafile stream.
        /// </summary>
        private BFixedBlocksSizeStream bootBlock;
        private ODS1Ufd MFD;
        /// <summary>
        /// Every file seen by Parse or added by AddFile, in that order; Get indexes into it and
        /// FilesCount counts it.
        /// </summary>
        private List<ODS1File> Files;
        /// <summary>
        /// Plans queued by AddFile since the last Init; besides the reserved and directory files,
        /// Render allocates and writes only these.
        /// </summary>
        private List<FilePlan> newFiles;
        private string volumeName;
        private UIC volumeOwner;
        /// <summary>
        /// Set by ParseStorageBitmap or Render, and shown by Dir and by the volume info text.
        /// </summary>
        private long volumeBlocks;
        private long freeBlocks;

        /// <summary>
        /// Файл, который будет записан в новый том: заголовок (с расширениями), данные и размещение
        /// </summary>
        private sealed class FilePlan
        {
            /// <summary>
            /// The list entry AddFile made for this plan; reserved and directory plans leave it
            /// null.
            /// </summary>
            public ODS1File File;
            /// <summary>
            /// Directory whose contents get this plan's entry; reserved plans leave it null, and
            /// Allocate then names the root directory in its error text.
            /// </summary>
            public ODS1Ufd Directory;
            /// <summary>
            /// Set only for directory files: the UFD whose queued files make up this plan's data.
            /// </summary>
            public ODS1Ufd OwnDirectory;
            /// <summary>
            /// Assigned in Render: reserved files get 1 to 5, directories and queued files the
            /// following numbers in planning order.
            /// </summary>
            public ushort FileNumber;
            /// <summary>
            /// Reserved files use their file number as sequence; every other plan and every
            /// extension header uses 1.
            /// </summary>
            public ushort FileSeq = 1;
            public string Name;
            public string Type;
            public ushort Version = 1;
            /// <summary>
            /// Reserved plans set 0, which keeps the revision date out of their headers.
            /// </summary>
            public ushort RevisionNo = 1;
            public ushort Owner;
            public ushort Protection;
            public byte UserCharacteristics;
            /// <summary>
            /// 32 bytes of user file attributes copied unchanged into H.UFAT; SetRecordFormat,
            /// ParseHeaderText and SetEndOfFile fill its fields.
            /// </summary>
            public byte[] Ufat = new byte[32];
            public byte[] Data = Array.Empty<byte>();
            /// <summary>
            /// First the whole blocks the data needs, then the count Allocate actually gave.
            /// </summary>
            public long Blocks;
            public WDateTime Created;
            public WDateTime Revised;
            /// <summary>
            /// Runs of LBNs from Allocate in file order; Pointers splits them into retrieval
            /// pointers.
            /// </summary>
            public List<(uint Lbn, uint Count)> Extents = new List<(uint Lbn, uint Count)>();
            /// <summary>
            /// File numbers of extension headers, assigned in Render after every primary number.
            /// </summary>
            public List<ushort> ExtensionNumbers = new List<ushort>();
        }

        public override FileSystem FileSystem => FileSystem.ODS1;

        /// <summary>
        /// Each file offers a data stream and a header stream; the header stream holds the
        /// DumpHeader text that Put reads back.
        /// </summary>
        public override Stream Streams => Stream.Data | Stream.Header;

        public override int FilesCount => Files.Count;

        public ODS1FileSystem(IInformator pInformator, ODS1FSInfo pFSInfo, bool pIsReadonly, BlocksImage pImageData,
            BoolArray pChangedBlocks, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
            : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
        {
            deviceInfo = pFSInfo.Parent;
            fsInfo = pFSInfo;
            // The image takes the block size from the FS info before any block is read here.
            MyImage.SetBlockSize(fsInfo.BlockSize);

            // The boot stream has to exist before Init, which resets it instead of replacing it.
            bootBlock = new BFixedBlocksSizeStream();

            Init();
        }

        public override void Init()
        {
            homeBlock = null;
            indexHeader = null;
            indexBitmap = Array.Empty<byte>();
            headers = new Dictionary<ushort, ODS1FileHeaderWithRef>();
            bootBlock.Init();
            // Init of the stream clears its data and flags but leaves Type alone, so Type is set
            // here for the boot block metafile.
            bootBlock.Type = Stream.Fixed;
            // A fresh root directory each time, its UIC taken from the FS info root directory
            // name.
            MFD = new ODS1Ufd(this, new UIC(ODS1FSInfo.RootDirectoryName));
            Files = new List<ODS1File>();
            newFiles = new List<FilePlan>();
            volumeName = DefaultVolumeName;
            volumeOwner = DefaultOwner;
            volumeBlocks = 0;
            freeBlocks = 0;
        }

        /// <summary>
        /// Drops the parsed and planned state; indexBitmap and the boot stream are kept, and Init
        /// rebuilds the rest.
        /// </summary>
        public override void Destroy()
        {
            homeBlock = null;
            indexHeader = null;
            headers = null;
            MFD = null;
            Files = null;
            newFiles = null;
        }

        #region Parsing

        public override StatusCode Parse()
        {
            // Parse starts from a clean state, so queued plans and earlier files are dropped.
            Init();

            // Block 1 must exist and so must LBN 2, so an image needs at least three blocks.
            if (MyImage.BlocksCount <= IndexBitmapLBN)
            {
                return informator.Set(StatusCode.FileSystemFormatError, $"ODS-1: image of {MyImage.BlocksCount} blocks has no home block");
            }

            homeBlock = new ODS1HomeBlock(new SmartArray<byte>(MyImage.BlkGetBlocks(HomeBlockLBN, 1)));
            // The volume is recognised by the H.INDF text alone; a bad checksum below only gives a
            // warning.
            if (homeBlock.H_INDF.IsNull() || !homeBlock.H_INDF.StartsWith(FormatName, StringComparison.Ordinal))
            {
                return informator.Set(StatusCode.FileSystemFormatError, $"ODS-1: no Files-11 home block at block {HomeBlockLBN}");
            }
            if (!homeBlock.IsValid)
            {
                informator.Warning($"ODS-1: home block checksums are wrong", null);
            }

            // The volume name field may be padded with zeros or spaces; both are stripped.
            volumeName = homeBlock.H_VNAM.TrimEnd('\0', ' ');
            volumeOwner = homeBlock.H_VOWN;
            // Block 0 is kept whole as the boot block metafile.
            bootBlock.Data = new FixedSizeBlocksImage(MyImage.BlkGetBlocks(0, 1));
            bootBlock.IsValid = true;

            // The index bitmap is read from where the home block points, which need not be LBN 2
            // on volumes made elsewhere.
            indexBitmap = MyImage.BlkGetBlocks(homeBlock.H_IBLB, homeBlock.H_IBSZ);
            // The index file header locates every other header, so it must be valid and carry file
            // number 1 before anything else is read.
            indexHeader = ReadHeaderAt(homeBlock.IndexFileLBN);
            if (!indexHeader.IsValid || indexHeader.H_FNUM != 1)
            {
                return informator.Set(StatusCode.FileSystemFormatError, $"ODS-1: bad index file header at block {homeBlock.IndexFileLBN}");
            }
            // Cached before its extensions load, so a later GetHeader(1) returns this same object.
            headers[1] = indexHeader;
            LoadExtensionHeaders(indexHeader);

            // BITMAP.SYS is read only for the total and free block counts; if it cannot be read
            // the counts keep their defaults and parsing goes on.
            ParseStorageBitmap();

            // File 4 is 000000.DIR, the master directory.
            ODS1FileHeaderWithRef mfdHeader = GetHeader(MFDFileNumber);
            if (mfdHeader.IsNull())
            {
                return informator.Set(StatusCode.FileSystemFormatError, "ODS-1: no master file directory 000000.DIR");
            }

            // The MFD pass adds a UFD to MFD.Directories for each .DIR entry; the loop below then
            // reads each one.
            StatusCode stc = ParseDirectory(MFD, mfdHeader, true);
            if (stc != StatusCode.OK)
            {
                return stc;
            }

            // UFDs are parsed with isMFD false, so .DIR files inside them become ordinary files
            // and the directory list does not grow during this loop.
            for (int dirNum = 0; dirNum < MFD.Directories.Count; dirNum++)
            {
                ODS1Ufd ufd = (ODS1Ufd)MFD.Directories[dirNum];
                stc = ParseDirectory(ufd, ufd.DirectoryFile.Header, false);
                if (stc != StatusCode.OK)
                {
                    return stc;
                }
            }

            return StatusCode.OK;
        }

        private ODS1FileHeaderWithRef ReadHeaderAt(uint lbn)
        {
            return new ODS1FileHeaderWithRef(new SmartArray<byte>(MyImage.BlkGetBlocks(lbn, 1)));
        }

        /// <summary>
        /// Example: file 10 uses bit 9, which is byte 1 with mask 2. File number 0 and numbers past
        /// the bitmap count as free.
        /// </summary>
        private bool IsHeaderInUse(ushort fileNumber)
        {
            int bit = fileNumber - 1;
            return fileNumber > 0 && bit / 8 < indexBitmap.Length && (indexBitmap[bit / 8] & (1 << (bit % 8))) != 0;
        }

        /// <returns>file header with its extension headers or null</returns>
        private ODS1FileHeaderWithRef GetHeader(ushort fileNumber)
        {
            // A cached header is returned as it is, extensions already loaded.
            if (headers.TryGetValue(fileNumber, out ODS1FileHeaderWithRef header))
            {
                return header;
            }

            // Only headers that pass ReadIndexHeader are cached; a null is not, so a bad header is
            // read and warned about again on each request.
            header = ReadIndexHeader(fileNumber);
            if (header.IsNotNull())
            {
                headers[fileNumber] = header;
                LoadExtensionHeaders(header);
            }
            return header;
        }

        private ODS1FileHeaderWithRef ReadIndexHeader(ushort fileNumber)
        {
            // A header not marked in the index bitmap is treated as absent, and its block is never
            // read.
            if (!IsHeaderInUse(fileNumber))
            {
                return null;
            }

            uint lbn;
            // Example with a one-block index bitmap: header 4 is at 0-based VBN 1 + 1 + 4 = 6,
            // after boot 0, home 1, bitmap 2 and headers 1 to 3 at VBNs 3 to 5.
            try
            {
                // VBN 1 - boot, VBN 2 - home block, then the index bitmap, then header 1... (VBNtoLBN counts from 0)
                lbn = indexHeader.VBNtoLBN((uint)(homeBlock.H_IBSZ + 1 + fileNumber));
            }
            catch (ArgumentOutOfRangeException)
            {
                // A VBN beyond the index file's map means the header does not exist.
                return null;
            }
            // An LBN past the image end is treated as missing instead of being read.
            if (lbn >= MyImage.BlocksCount)
            {
                return null;
            }

            ODS1FileHeaderWithRef header = ReadHeaderAt(lbn);
            // A header carrying a different file number is misplaced or stale; it is reported and
            // ignored.
            if (!header.IsValid || header.H_FNUM != fileNumber)
            {
                informator.Warning($"ODS-1: file header {fileNumber} at block {lbn} is bad", null);
                return null;
            }
            return header;
        }

        private void LoadExtensionHeaders(ODS1FileHeaderWithRef header)
        {
            // Follows Last_M_EFNU after each AddExtensionHeader until it reads 0; the guard caps
            // the walk at 65535 steps.
            int guard = 0;
            while (header.Last_M_EFNU != 0 && guard++ < ushort.MaxValue)
            {
                ODS1FileHeaderWithRef next = ReadIndexHeader(header.Last_M_EFNU);
                if (next.IsNull())
                {
                    // A missing extension only warns; the file keeps the map it has built so far.
                    informator.Warning($"ODS-1: extension header {header.Last_M_EFNU} of file {header.H_FNUM} is missing", null);
                    break;
                }
                header.AddExtensionHeader(next);
            }
        }

        /// <summary>
        /// Bytes of a file up to its end-of-file mark (all allocated blocks if no mark is set)
        /// </summary>
        private byte[] ReadFileData(ODS1FileHeader header)
        {
            // Example: 3 allocated blocks give 1536 bytes; with an end-of-file mark set,
            // EffectiveLength is used instead if it is smaller.
            long allocated = (long)header.Length * BLOCKSIZE;
            long length = header.H_DUFAT.F_EFBK == 0 ? allocated : Math.Min(header.EffectiveLength, allocated);
            byte[] data = new byte[length];
            long pos = 0;
            // Walks the retrieval pointers in order and stops once length bytes are covered.
            for (ushort rpNum = 0; rpNum < header.RPCount && pos < length; rpNum++)
            {
                (uint lbn, uint count) = header.GetRP(rpNum);
                for (uint blk = 0; blk < count && pos < length; blk++)
                {
                    int len = (int)Math.Min(BLOCKSIZE, length - pos);
                    // A block past the image end stays zero, but pos still advances so later bytes
                    // keep their offsets.
                    if (lbn + blk < MyImage.BlocksCount)
                    {
                        Array.Copy(MyImage.BlkGetBytes(lbn + blk, len), 0, data, pos, len);
                    }
                    pos += len;
                }
            }
            return data;
        }

        private StatusCode ParseDirectory(ODS1Ufd ufd, ODS1FileHeaderWithRef dirHeader, bool isMFD)
        {
            // Directory data is cut at its end-of-file mark, so only entries before it are seen.
            byte[] entries = ReadFileData(dirHeader);
            // Walks 16-byte entries; a trailing fragment shorter than an entry is ignored.
            for (int offset = 0; offset + DirectoryEntryLength <= entries.Length; offset += DirectoryEntryLength)
            {
                ushort fileNumber = GetWord(entries, offset);
                // File number 0 marks an empty slot.
                if (fileNumber == 0)
                {
                    continue;
                }
                ushort fileSeq = GetWord(entries, offset + 2);
                // Word 4 ends up in FileThrdId; Render always writes it as 0.
                ushort volNumber = GetWord(entries, offset + 4);
                string name = FromRadix50(entries, offset + 6, 3);
                string type = FromRadix50(entries, offset + 12, 1);
                ushort version = GetWord(entries, offset + 14);

                ODS1FileHeaderWithRef header = GetHeader(fileNumber);
                // The sequence number must match the header's, otherwise the entry points to a
                // reused or freed file number and is skipped.
                if (header.IsNull() || header.H_FSEQ != fileSeq)
                {
                    informator.Warning($"ODS-1: {ufd.DirectoryName}{name}.{type};{version} points to a free file header ({fileNumber},{fileSeq})", null);
                    continue;
                }

                // Only .DIR entries of the MFD become directories, and 000000.DIR itself (file 4)
                // is excluded so the root is not listed as its own child. BlkNum is the start of
                // the first retrieval pointer, or 0 for a file with no blocks.
                ODS1File file = new ODS1File(this)
                {
                    Name = name,
                    Extension = type.Length > 0 ? "." + type : string.Empty,
                    Version = ";" + version.ToString(CultureInfo.InvariantCulture),
                    Header = header,
                    FileId = fileNumber,
                    FileSeqId = fileSeq,
                    FileThrdId = volNumber,
                    IsPermanent = true,
                    IsDirectory = isMFD && type == DirectoryType && fileNumber != MFDFileNumber,
                    BlkNum = header.RPCount > 0 ? header.GetRP(0).StartLBN : 0u,
                    BlkCount = header.Length,
                };
                // Dates are set only when the header holds them; otherwise they are left unset
                // here.
                if (header.I_CRDTTI.IsNotNull() && header.I_CRDTTI.HasDate)
                {
                    file.CreationDateTime = header.I_CRDTTI.ODateTime;
                }
                if (header.I_RVDTTI.IsNotNull() && header.I_RVDTTI.HasDate)
                {
                    file.ModifyDateTime = header.I_RVDTTI.ODateTime;
                }

                // The data stream holds the file bytes up to its end-of-file mark.
                BFixedBlocksSizeStream dataStream = new BFixedBlocksSizeStream { Type = Stream.Data };
                dataStream.Data = new FixedSizeBlocksImage(ReadFileData(header));
                dataStream.IsValid = true;
                file.DataStream = dataStream;

                // The header stream holds DumpHeader text, which Put parses with ParseHeaderText
                // when the file is put into an ODS-1 volume.
                BFixedBlocksSizeStream headerStream = new BFixedBlocksSizeStream { Type = Stream.Header };
                headerStream.Data = new FixedSizeBlocksImage(header.DumpHeader());
                headerStream.IsValid = true;
                file.HeaderStream = headerStream;

                ufd.Files.Add(file);
                _ = file.Directories.Add(ufd);
                // Refs collects each directory that lists this header, so a file entered in two
                // directories records both.
                header.Refs.Add(ufd);
                Files.Add(file);

                if (file.IsDirectory)
                {
                    // UserFilesDirectory.IsNoNamed decides whether the name becomes a UIC or stays
                    // a directory name.
                    ODS1Ufd subDir = UserFilesDirectory.IsNoNamed(name) ? new ODS1Ufd(this, new UIC(name)) : new ODS1Ufd(this, name);
                    subDir.DirectoryFile = file;
                    MFD.Directories.Add(subDir);
                }
                else if (isMFD && fileNumber == MFDFileNumber)
                {
                    // 000000.DIR becomes the directory file of the MFD.
                    MFD.DirectoryFile = file;
                }
            }
            return StatusCode.OK;
        }

        private void ParseStorageBitmap()
        {
            // Defaults: the whole image counts as the volume and nothing as free; they stay if
            // BITMAP.SYS or its control block cannot be used.
            volumeBlocks = MyImage.BlocksCount;
            freeBlocks = 0;
            // File 2 is BITMAP.SYS; its VBN 1 is the storage control block and the bitmap proper
            // starts at VBN 2.
            ODS1FileHeaderWithRef bitmapHeader = GetHeader(2);
            if (bitmapHeader.IsNull())
            {
                return;
            }

            byte[] bitmap = ReadFileData(bitmapHeader);
            if (bitmap.Length < BLOCKSIZE)
            {
                return;
            }

            // Storage control block (VBN 1): bitmap blocks count, per block counters, then the unit size
            int bitmapBlocks = bitmap[3];
            // Example with one bitmap block: its counter is at bytes 4 to 7 and the volume size is
            // the word at 8 (high) joined with the word at 10 (low). A count of 0 or over the
            // control block limit keeps the image size.
            if (bitmapBlocks > 0 && bitmapBlocks <= MaxSCBBitmapBlocks)
            {
                volumeBlocks = ((long)GetWord(bitmap, 4 + 4 * bitmapBlocks) << 16) | GetWord(bitmap, 6 + 4 * bitmapBlocks);
            }

            // Only bits both inside the volume and present in the data read are counted; a set bit
            // marks a free block, block 0 being bit 0 of the first byte.
            long bits = Math.Min(volumeBlocks, (long)(bitmap.Length - BLOCKSIZE) * 8);
            for (long blk = 0; blk < bits; blk++)
            {
                if ((bitmap[BLOCKSIZE + blk / 8] & (1 << (int)(blk % 8))) != 0)
                {
                    freeBlocks++;
                }
            }
        }

        #endregion

        /// <summary>
        /// Formats an empty volume: Init drops all state, so Render writes only the reserved files
        /// and an empty MFD.
        /// </summary>
        public override StatusCode Zero()
        {
            Init();
            return Render();
        }

        /// <summary>
        /// Negative indexes select metafiles: the volume info text only after Parse found a home
        /// block, the boot block only when one was read or put. Other indexes select Files in
        /// order, and an index past the end gives null.
        /// </summary>
        public override BFile Get(int fileIdx)
        {
            BFile file = null;
            if (fileIdx < 0)
            {
                MetaFileDescription desc = MetaFiles.Get(fileIdx);
                if (desc.IsNotNull())
                {
                    if (desc.Type == MetaFileTypes.VolumeInfo && homeBlock.IsNotNull())
                    {
                        MetaFile newbFile = new MetaFile(this, desc.Type)
                        {
                            Name = desc.FileName,
                            Extension = desc.ExtensionName
                        };
                        _ = newbFile.Directories.Add(new ODS1Ufd(this, desc.DirectoryName));
                        newbFile.IsFixed = true;
                        RenderVolumeInfo(newbFile);
                        file = newbFile;
                    }
                    else if (desc.Type == MetaFileTypes.BootBlock && bootBlock.Data.IsNotNull())
                    {
                        MetaFile newbFile = new MetaFile(this, desc.Type)
                        {
                            Name = desc.FileName,
                            Extension = desc.ExtensionName
                        };
                        _ = newbFile.Directories.Add(new ODS1Ufd(this, desc.DirectoryName));
                        // The metafile shares the bootBlock stream itself, so later changes to the
                        // boot block show through it.
                        newbFile.IsFixed = false;
                        newbFile.FixedDataStream = bootBlock;
                        file = newbFile;
                    }
                }
            }
            else if (fileIdx < Files.Count)
            {
                file = Files[fileIdx];
            }
            return file;
        }

        #region Put

        public override StatusCode Put(string hostFileName, DateTime hostFileDate, bool isReadonly, byte[] data)
        {
            // A host name that MetaFiles recognises becomes a metafile and goes through
            // Put(BFile).
            int metaFileNum = MetaFiles.CheckAndCreate(hostFileName, this, data, out MetaFile metaFile);
            if (metaFileNum > 0)
            {
                return Put(metaFile);
            }

            // Host files go to the MFD under a 9.3 name and take the host date as both creation
            // and revision date; the version is left empty so AddFile chooses one.
            WindowsFSUtils.Utils.FileNameFromHost(hostFileName, 9, 3, out string fileName, out string fileExtension);
            WDateTime date = WDateTime.Convert(hostFileDate);
            return AddFile(MFD, fileName, fileExtension, string.Empty, data, null, date, date);
        }

        public override StatusCode Put(BFile file)
        {
            if (file is MetaFile metaFile)
            {
                // Boot data longer than one block is rejected; shorter data is padded with zeros
                // when Render writes block 0.
                if (metaFile.Type == MetaFileTypes.BootBlock && metaFile.FixedDataStream.IsNotNull())
                {
                    if (metaFile.FixedDataStream.Data.Length > BLOCKSIZE)
                    {
                        return informator.Set(StatusCode.FileSystemFormatError, $"Boot block has {metaFile.FixedDataStream.Data.Length} bytes, max {BLOCKSIZE}");
                    }
                    bootBlock.Data = new FixedSizeBlocksImage(metaFile.FixedDataStream.Data.ToArray());
                    bootBlock.IsValid = true;
                }
                else if (metaFile.Type == MetaFileTypes.VolumeInfo && metaFile.TextStream.IsNotNull())
                {
                    // Only the volume name and owner are taken; they reach the image at the next
                    // Render.
                    ParseVolumeInfo(TextLines(metaFile.TextStream));
                }
                // Other metafile types, or metafiles without the needed stream, are accepted and
                // ignored.
                return StatusCode.OK;
            }

            BDirectory sourceDir = file.Directories.Count > 0 ? file.Directories[0] : null;
            // Files from a special directory are skipped.
            if (sourceDir.IsNotNull() && sourceDir.IsSpecialDirectory)
            {
                return StatusCode.OK;
            }

            // Only the last part of the source directory path selects the target UFD; an empty one
            // means the MFD.
            string dirPart = sourceDir.IsNotNull() ? sourceDir.DirectoryParts[^1] : string.Empty;
            ODS1Ufd ufd = SearchOrAddUfd(dirPart);

            string name = file.Name;
            string ext = file.Extension;
            string version = file.Version;
            // A version written into the name, as in NAME;3, overrides the file's Version.
            int verPos = name.IndexOf(';');
            if (verPos >= 0)
            {
                version = name[verPos..];
                name = name[..verPos];
            }
            name = ToRadix50Name(name, 9);
            ext = ToRadix50Name(ext.TrimStart('.'), 3);

            // Reserved files and directory files coming from another ODS-1 volume are not copied:
            // Render makes its own reserved files, and a .DIR only makes sure that UFD exists.
            if (ufd == MFD)
            {
                int reserved = Array.IndexOf(ReservedFileNames, name);
                if (reserved >= 0 && ReservedFileTypes[reserved] == ext)
                {
                    return StatusCode.OK; // rebuilt by Render
                }
                if (ext == DirectoryType)
                {
                    _ = SearchOrAddUfd(name);
                    return StatusCode.OK;
                }
            }

            BFileStream dataStream = file.GetStream(Stream.Data);
            // Missing streams give an empty file and no header text; without header text AddFile
            // guesses the record format from the data.
            byte[] data = dataStream.IsNotNull() && dataStream.Data.IsNotNull() ? dataStream.Data.ToArray() : Array.Empty<byte>();
            BFileStream headerStream = file.GetStream(Stream.Header);
            string[] headerText = headerStream.IsNotNull() && headerStream.Data.IsNotNull() ? TextLines(headerStream) : null;

            return AddFile(ufd, name, ext, version, data, headerText, file.CreationDateTime, file.ModifyDateTime);
        }

        private StatusCode AddFile(ODS1Ufd ufd, string name, string ext, string version, byte[] data, string[] headerText, WDateTime created, WDateTime revised)
        {
            // Names are reduced again here because the host path from Put(string, ...) has not
            // passed through ToRadix50Name.
            name = ToRadix50Name(name, 9);
            ext = ToRadix50Name(ext.TrimStart('.'), 3);
            // A name left with no Radix-50 letters or digits is rejected.
            if (name.Length == 0)
            {
                return informator.Set(StatusCode.FileSystemFormatError, $"ODS-1: no Radix-50 name for a file in {ufd.DirectoryName}");
            }

            // Example with 512-byte blocks: 1000 bytes give Blocks = (1000 + 511) / 512 = 2. Files
            // in the MFD or in a UFD without a UIC are owned by the volume owner.
            FilePlan plan = new FilePlan
            {
                Directory = ufd,
                Name = name,
                Type = ext,
                Data = data,
                Blocks = (data.Length + BLOCKSIZE - 1) / BLOCKSIZE,
                Owner = ufd.UIC.IsNotNull() && ufd != MFD ? (ushort)ufd.UIC : (ushort)volumeOwner,
                Protection = DefaultFileProtection,
                Created = created.IsNotNull() && created.Date.IsNotNull() && created.Date.HasDate ? created : WDateTime.Now,
            };
            // A revision date without a real date falls back to the creation date.
            plan.Revised = revised.IsNotNull() && revised.Date.IsNotNull() && revised.Date.HasDate ? revised : plan.Created;
            // NumberStyles.None accepts digits only, so an empty, signed or zero version keeps the
            // default 1.
            if (ushort.TryParse(version.TrimStart(';'), NumberStyles.None, CultureInfo.InvariantCulture, out ushort ver) && ver > 0)
            {
                plan.Version = ver;
            }
            // Versions are kept apart per directory, name and type among queued plans only: a plan
            // with an equal or higher version pushes this one past it. Example: with ;3 queued, a
            // new ;1 or ;3 becomes ;4.
            foreach (FilePlan other in newFiles)
            {
                if (other.Directory == ufd && other.Name == plan.Name && other.Type == plan.Type && other.Version >= plan.Version)
                {
                    plan.Version = (ushort)(other.Version + 1);
                }
            }

            // Header text from a copied ODS-1 file restores its attributes; any other file gets a
            // record format guessed from its bytes.
            if (headerText.IsNotNull())
            {
                ParseHeaderText(plan, headerText);
            }
            else
            {
                SetRecordFormat(plan.Ufat, data);
            }

            ODS1File file = new ODS1File(this)
            {
                Name = plan.Name,
                Extension = plan.Type.Length > 0 ? "." + plan.Type : string.Empty,
                Version = ";" + plan.Version.ToString(CultureInfo.InvariantCulture),
                CreationDateTime = plan.Created,
                ModifyDateTime = plan.Revised,
                IsPermanent = true,
                BlkCount = (uint)plan.Blocks,
            };
            BFixedBlocksSizeStream stream = new BFixedBlocksSizeStream { Type = Stream.Data };
            stream.Data = new FixedSizeBlocksImage(data);
            stream.IsValid = true;
            file.DataStream = stream;
            plan.File = file;

            // The file is listed at once, so Get and Dir see it before Render; its header and
            // blocks exist only after Render.
            ufd.Files.Add(file);
            _ = file.Directories.Add(ufd);
            Files.Add(file);
            newFiles.Add(plan);
            return StatusCode.OK;
        }

        /// <summary>
        /// Directory by its host folder name: "[g,m]", "gggmmm", "[0,0]" (MFD) or a name
        /// </summary>
        private ODS1Ufd SearchOrAddUfd(string dirName)
        {
            // Brackets are removed, so [1,2] and 1,2 give the same result; an empty name means the
            // MFD.
            string simpleName = (dirName ?? string.Empty).TrimStart('[').TrimEnd(']');
            ODS1Ufd ufd;
            if (simpleName.Length == 0)
            {
                return MFD;
            }
            // Text that UserFilesDirectory.IsNamed rejects, or that IsNoNamed accepts, is read as
            // a UIC; a UIC equal to the MFD's returns the MFD.
            if (!UserFilesDirectory.IsNamed(simpleName) || UserFilesDirectory.IsNoNamed(simpleName))
            {
                UIC uic = new UIC(simpleName);
                if ((ushort)uic == (ushort)MFD.UIC)
                {
                    return MFD;
                }
                ufd = new ODS1Ufd(this, uic);
            }
            else
            {
                ufd = new ODS1Ufd(this, ToRadix50Name(simpleName, 9));
            }

            // Matching is by DirectoryName, so a directory asked for twice is added once and the
            // object made above is dropped.
            foreach (BDirectory dir in MFD.Directories)
            {
                if (dir.DirectoryName == ufd.DirectoryName)
                {
                    return (ODS1Ufd)dir;
                }
            }
            MFD.Directories.Add(ufd);
            return ufd;
        }

        /// <summary>
        /// Owner, protection, characteristics and record attributes from the text of ODS1FileHeader.DumpHeader
        /// </summary>
        private static void ParseHeaderText(FilePlan plan, string[] lines)
        {
            // UFAT words are gathered first and copied at the end, at most 16 words into the
            // 32-byte field.
            List<ushort> ufatWords = new List<ushort>();
            bool inUfat = false;
            foreach (string line in lines)
            {
                // A line without a colon ends a run of UFAT continuation lines.
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    inUfat = false;
                    continue;
                }
                string label = line[..colon].Trim();
                string value = line[(colon + 1)..].Trim();
                try
                {
                    // The UFAT dump may go on over lines with an empty label; each word on them is
                    // octal.
                    if (label == "User File Attributes" || (inUfat && label.Length == 0))
                    {
                        inUfat = true;
                        foreach (string word in value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                        {
                            ufatWords.Add(OctalConverters.Octal(word));
                        }
                        continue;
                    }
                    // Any other labelled line ends the UFAT run.
                    inUfat = false;
                    if (label == "File Owner")
                    {
                        plan.Owner = (ushort)new UIC(value);
                    }
                    else if (label == "File Protection" && value.Length > 0)
                    {
                        plan.Protection = (ushort)new FileProtection(value);
                    }
                    else if (label == "User File characteristics" && value.Length > 0)
                    {
                        // Only the first word of the value is read, as octal.
                        plan.UserCharacteristics = (byte)OctalConverters.Octal(value.Split(' ')[0]);
                    }
                    else if ((label == "File Creation Date/Time" || label == "File Revision Date/Time") && value.Length > 0)
                    {
                        // Dates must match dd-MMM-yyyy HH:mm exactly; any other form throws
                        // FormatException and the date from AddFile stays.
                        DateTime date = DateTime.ParseExact(value, "dd-MMM-yyyy HH:mm", CultureInfo.InvariantCulture);
                        if (label == "File Creation Date/Time")
                        {
                            plan.Created = WDateTime.Convert(date);
                        }
                        else
                        {
                            plan.Revised = WDateTime.Convert(date);
                        }
                    }
                    else if (label == "File Revision No" && value.Length > 0)
                    {
                        // A trailing decimal point, as in 3., is removed before parsing.
                        plan.RevisionNo = ushort.Parse(value.TrimEnd('.'), CultureInfo.InvariantCulture);
                    }
                }
                catch (FormatException)
                {
                    // a line of the header text that is not ours: keep the default
                }
                catch (OverflowException)
                {
                }
            }
            // Words are stored little-endian; dump words past 16 are dropped, and missing ones
            // leave those bytes zero.
            for (int i = 0; i < ufatWords.Count && i < plan.Ufat.Length / 2; i++)
            {
                PutWord(plan.Ufat, i * 2, ufatWords[i]);
            }
        }

        /// <summary>
        /// Record attributes of a file that has no header: a text is a stream of lines, anything else fixed 512-byte records
        /// </summary>
        private static void SetRecordFormat(byte[] ufat, byte[] data)
        {
            // Empty data counts as binary. The loop stops at the first byte outside printable
            // ASCII, tab, LF, CR and FF.
            bool isText = data.Length > 0;
            bool hasCR = false;
            bool hasLF = false;
            for (int i = 0; isText && i < data.Length; i++)
            {
                byte b = data[i];
                hasCR |= b == '\r';
                hasLF |= b == '\n';
                isText = (b >= 32 && b < 127) || b == '\t' || b == '\n' || b == '\r' || b == '\f';
            }

            if (isText)
            {
                // Lines ended by LF alone select stream-LF records; any CR selects plain stream
                // records.
                ufat[0] = (byte)(hasLF && !hasCR ? RecordTypes.R_STMLF : RecordTypes.R_STM);
                ufat[1] = (byte)RecordAttributes.FD_CR;
            }
            else
            {
                // Binary data is described as fixed records one block long.
                ufat[0] = (byte)RecordTypes.R_FIX;
                ufat[1] = (byte)RecordAttributes.NONE;
                PutWord(ufat, 2, BLOCKSIZE);
            }
        }

        private void ParseVolumeInfo(string[] lines)
        {
            foreach (string line in lines)
            {
                int colon = line.IndexOf(':');
                // Lines starting with # are comments, as in the text RenderVolumeInfo writes.
                if (line.StartsWith('#') || colon < 0)
                {
                    continue;
                }
                string label = line[..colon].Trim();
                string value = line[(colon + 1)..].Trim();
                if (label == "Volume name")
                {
                    // The home block holds 12 name characters, so a longer name is cut.
                    volumeName = value.Length > 12 ? value[..12] : value;
                }
                else if (label == "Volume owner" && value.Length > 0)
                {
                    volumeOwner = new UIC(value);
                }
            }
        }

        private static string[] TextLines(BFileStream stream)
        {
            // Text images give their lines directly; other data is decoded as UTF-8 with CR
            // removed and split on LF.
            if (stream.Data is StringBlocksImage strings)
            {
                return strings.ToStrings();
            }
            return Encoding.UTF8.GetString(stream.Data.ToArray()).Replace("\r", string.Empty).Split('\n');
        }

        #endregion

        /// <summary>
        /// Files keep the order they were parsed or added, which is also the order Render places
        /// them in.
        /// </summary>
        public override void SortFiles()
        {
        }

        #region Render

        public override StatusCode Render()
        {
            // The volume is the smaller of the usable image blocks and the FS info block count;
            // fewer than 32 blocks is rejected.
            volumeBlocks = Math.Min(MyImage is FixedSizeBlocksImageOverSized overSized ? overSized.UsableBlocksCount : MyImage.BlocksCount, fsInfo.BlockCount);
            if (volumeBlocks < 32)
            {
                string msg = $"ODS-1: volume of {volumeBlocks} blocks on {deviceInfo.DeviceName} is too small or its size is not set";
                return informator.Set(StatusCode.FileSystemFormatError, msg);
            }
            // Example: 20000 blocks need (20000 + 4095) / 4096 = 5 bitmap blocks. LBNs above 24
            // bits cannot be held by the 1/3 pointers, hence the 0xFFFFFF limit.
            int bitmapBlocks = (int)((volumeBlocks + BitmapBitsPerBlock - 1) / BitmapBitsPerBlock);
            if (bitmapBlocks > MaxSCBBitmapBlocks || volumeBlocks > 0xFFFFFF)
            {
                string msg = $"ODS-1: volume of {volumeBlocks} blocks is too large";
                return informator.Set(StatusCode.FileSystemFormatError, msg);
            }

            // Every byte of the image is cleared, so anything not written below reads as zero.
            MyImage.Bytes.Set(0);

            WDateTime now = WDateTime.Now;
            List<ODS1Ufd> ufds = new List<ODS1Ufd>();
            foreach (BDirectory dir in MFD.Directories)
            {
                ufds.Add((ODS1Ufd)dir);
            }

            // reserved files, the directories, then the files
            FilePlan[] reserved = new FilePlan[ReservedFilesCount];
            // Reserved files 1 to 5 get sequence numbers equal to their file numbers and revision
            // 0.
            for (ushort fnum = 1; fnum <= ReservedFilesCount; fnum++)
            {
                reserved[fnum - 1] = new FilePlan
                {
                    FileNumber = fnum,
                    FileSeq = fnum,
                    Name = ReservedFileNames[fnum - 1],
                    Type = ReservedFileTypes[fnum - 1],
                    RevisionNo = 0,
                    Owner = (ushort)volumeOwner,
                    Protection = SystemFileProtection,
                    Created = now,
                };
            }
            // The MFD plan lists the root and is marked contiguous.
            FilePlan mfdPlan = reserved[MFDFileNumber - 1];
            mfdPlan.OwnDirectory = MFD;
            mfdPlan.UserCharacteristics = (byte)F_UCHA.UC_CON;

            // Directory files take numbers from 6 in MFD.Directories order; queued files follow.
            ushort nextFileNumber = ReservedFilesCount + 1;
            List<FilePlan> dirPlans = new List<FilePlan>();
            foreach (ODS1Ufd ufd in ufds)
            {
                dirPlans.Add(new FilePlan
                {
                    FileNumber = nextFileNumber++,
                    OwnDirectory = ufd,
                    Directory = MFD,
                    Name = ufd.UIC.IsNotNull() ? DirectoryFileName(ufd.UIC) : ufd.SimpleDirectoryName,
                    Type = DirectoryType,
                    Owner = ufd.UIC.IsNotNull() ? (ushort)ufd.UIC : (ushort)volumeOwner,
                    Protection = SystemFileProtection,
                    UserCharacteristics = (byte)F_UCHA.UC_CON,
                    Created = now,
                    Revised = now,
                });
            }
            foreach (FilePlan plan in newFiles)
            {
                plan.FileNumber = nextFileNumber++;
            }

            // index file: boot, home, index bitmap, then all headers contiguous (at least the first 16)
            long extensionEstimate = 0;
            // Extension headers are estimated as if each file were contiguous. Example: 30000
            // blocks need 118 pointers, which fill 2 headers, so 1 extension. Fragmented
            // allocation can need more; that is checked after allocation.
            foreach (FilePlan plan in newFiles)
            {
                long pointers = (plan.Blocks + MaxPointerCount - 1) / MaxPointerCount;
                extensionEstimate += Math.Max(0, (pointers + PointersPerHeader - 1) / PointersPerHeader - 1);
            }
            // The index holds at least 16 headers, and the count adds one per listed bad block;
            // BADBLK.SYS maps each bad block as its own extent.
            long headersCount = Math.Max(16, nextFileNumber - 1 + extensionEstimate + (BadBlocks.IsNotNull() ? BadBlocks.Length : 0));
            // One header per 16 volume blocks is allowed, but never fewer than the headers written
            // nor more than 65535. Example: 20000 blocks give 1250.
            long maxFiles = Math.Min(ushort.MaxValue, Math.Max(headersCount, volumeBlocks / 16));
            if (headersCount > ushort.MaxValue)
            {
                return Overflow($"ODS-1: {headersCount} file headers, max {ushort.MaxValue}");
            }
            ushort indexBitmapBlocks = (ushort)((maxFiles + BitmapBitsPerBlock - 1) / BitmapBitsPerBlock);
            // The index file spans blocks 0 and 1, the index bitmap from LBN 2 and then every
            // header, so header n lands at LBN 2 + indexBitmapBlocks + n - 1. Example: 1 bitmap
            // block and 16 headers give 19 blocks.
            long indexBlocks = IndexBitmapLBN + indexBitmapBlocks + headersCount;

            // One flag per volume block; Allocate marks it and the storage bitmap is built from
            // it.
            bool[] used = new bool[volumeBlocks];
            List<(uint Lbn, uint Count)> badExtents = new List<(uint Lbn, uint Count)>();
            if (BadBlocks.IsNotNull())
            {
                foreach (BadBlockInfo bad in BadBlocks)
                {
                    // Bad blocks outside the volume or listed twice are skipped.
                    if (bad.BlockN >= 0 && bad.BlockN < volumeBlocks && !used[bad.BlockN])
                    {
                        // The index file must be contiguous from block 0, so a bad block inside it
                        // cannot be placed around.
                        if (bad.BlockN < indexBlocks)
                        {
                            return Overflow($"ODS-1: bad block {bad.BlockN} inside the index file area (blocks 0-{indexBlocks - 1})");
                        }
                        used[bad.BlockN] = true;
                        badExtents.Add(((uint)bad.BlockN, 1u));
                    }
                }
            }
            if (indexBlocks > volumeBlocks)
            {
                return Overflow($"ODS-1: index file of {indexBlocks} blocks does not fit in {volumeBlocks} blocks");
            }
            for (long blk = 0; blk < indexBlocks; blk++)
            {
                used[blk] = true;
            }
            // INDEXF.SYS gets one extent over blocks 0 to indexBlocks - 1, matching the VBN layout
            // Parse expects; BADBLK.SYS gets the bad blocks.
            reserved[0].Extents.Add((0u, (uint)indexBlocks));
            reserved[2].Extents.AddRange(badExtents);

            // directories contents
            List<byte[]> mfdEntries = new List<byte[]>();
            // Directory entries need only numbers, names and versions, all known before
            // allocation, so the contents are built first and their size drives allocation.
            foreach (FilePlan plan in reserved)
            {
                mfdEntries.Add(DirectoryEntry(plan));
            }
            foreach (FilePlan plan in dirPlans)
            {
                mfdEntries.Add(DirectoryEntry(plan));
            }
            foreach (FilePlan plan in newFiles)
            {
                if (plan.Directory == MFD)
                {
                    mfdEntries.Add(DirectoryEntry(plan));
                }
            }
            // The MFD lists all five reserved files, every directory file and the files queued for
            // the root.
            mfdPlan.Data = DirectoryData(mfdEntries);
            foreach (FilePlan dirPlan in dirPlans)
            {
                List<byte[]> entries = new List<byte[]>();
                foreach (FilePlan plan in newFiles)
                {
                    if (plan.Directory == dirPlan.OwnDirectory)
                    {
                        entries.Add(DirectoryEntry(plan));
                    }
                }
                // A UFD with no queued files gets empty data.
                dirPlan.Data = DirectoryData(entries);
            }

            // allocation: bitmap file, directories, files
            StatusCode stc = Allocate(reserved[1], 1 + bitmapBlocks, used);
            // After BITMAP.SYS takes its control block plus bitmap blocks, the MFD, the UFDs and
            // then the queued files follow under first fit; each directory gets at least one block
            // even when empty, and CORIMG.SYS gets none.
            if (stc == StatusCode.OK) stc = Allocate(mfdPlan, Math.Max(1, mfdPlan.Data.Length / BLOCKSIZE), used);
            for (int i = 0; stc == StatusCode.OK && i < dirPlans.Count; i++)
            {
                stc = Allocate(dirPlans[i], Math.Max(1, dirPlans[i].Data.Length / BLOCKSIZE), used);
            }
            for (int i = 0; stc == StatusCode.OK && i < newFiles.Count; i++)
            {
                stc = Allocate(newFiles[i], newFiles[i].Blocks, used);
            }
            if (stc != StatusCode.OK)
            {
                return stc;
            }
            // End-of-file marks are set after allocation because they include the allocated block
            // count; directories are forced to fixed 16-byte records.
            foreach (FilePlan plan in dirPlans)
            {
                SetEndOfFile(plan.Ufat, plan.Data.Length, plan.Blocks, true);
            }
            SetEndOfFile(mfdPlan.Ufat, mfdPlan.Data.Length, mfdPlan.Blocks, true);
            foreach (FilePlan plan in newFiles)
            {
                SetEndOfFile(plan.Ufat, plan.Data.Length, plan.Blocks, false);
                // A queued file whose blocks landed in more than one run loses its contiguous
                // flag.
                if (plan.Extents.Count > 1)
                {
                    plan.UserCharacteristics &= unchecked((byte)~F_UCHA.UC_CON);
                }
            }

            // extension headers
            List<FilePlan> allPlans = new List<FilePlan>(reserved);
            allPlans.AddRange(dirPlans);
            allPlans.AddRange(newFiles);
            // Extension header numbers follow all primary numbers, in the order reserved files,
            // directories, queued files.
            long headerNumber = nextFileNumber;
            foreach (FilePlan plan in allPlans)
            {
                int pointers = Pointers(plan.Extents).Count;
                for (int extra = (pointers + PointersPerHeader - 1) / PointersPerHeader - 1; extra > 0; extra--)
                {
                    plan.ExtensionNumbers.Add((ushort)headerNumber++);
                }
            }
            // Catches fragmented files that needed more extension headers than the estimate
            // allowed for.
            if (headerNumber - 1 > headersCount)
            {
                return Overflow($"ODS-1: {headerNumber - 1} file headers do not fit in the index file ({headersCount})");
            }

            // storage bitmap
            byte[] bitmapData = new byte[(1 + bitmapBlocks) * BLOCKSIZE];
            long totalFree = 0;
            // Byte 3 of the control block holds the bitmap block count, which is where
            // ParseStorageBitmap reads it.
            PutWord(bitmapData, 2, (ushort)(bitmapBlocks << 8));
            for (int bmBlock = 0; bmBlock < bitmapBlocks; bmBlock++)
            {
                ushort blockFree = 0;
                // Bits are set for free blocks, and the bitmap proper starts one block after the
                // control block.
                for (long bit = 0; bit < BitmapBitsPerBlock; bit++)
                {
                    long blk = (long)bmBlock * BitmapBitsPerBlock + bit;
                    if (blk < volumeBlocks && !used[blk])
                    {
                        bitmapData[BLOCKSIZE + blk / 8] |= (byte)(1 << (int)(blk % 8));
                        blockFree++;
                    }
                }
                // Each bitmap block has a 4-byte slot in the control block whose first word is its
                // free count; the second word stays 0.
                PutWord(bitmapData, 4 + 4 * bmBlock, blockFree);
                totalFree += blockFree;
            }
            // The volume size follows the slots, high word first.
            PutWord(bitmapData, 4 + 4 * bitmapBlocks, (ushort)(volumeBlocks >> 16));
            PutWord(bitmapData, 6 + 4 * bitmapBlocks, (ushort)volumeBlocks);
            reserved[1].Data = bitmapData;
            freeBlocks = totalFree;

            // blocks 0 and 1, index bitmap, headers, data
            byte[] boot = new byte[BLOCKSIZE];
            if (bootBlock.Data.IsNotNull())
            {
                byte[] bootData = bootBlock.Data.ToArray();
                Array.Copy(bootData, boot, Math.Min(bootData.Length, BLOCKSIZE));
            }
            MyImage.BlkPutBytes(0, 0, boot);
            // The home block records the index bitmap size and maxFiles chosen above.
            MyImage.BlkPutBytes(HomeBlockLBN, 0, RenderHomeBlock(indexBitmapBlocks, (ushort)maxFiles, now));

            byte[] indexBitmapData = new byte[indexBitmapBlocks * BLOCKSIZE];
            // Every header number in use, extension headers included, is marked in the index
            // bitmap.
            for (long fnum = 1; fnum < headerNumber; fnum++)
            {
                indexBitmapData[(fnum - 1) / 8] |= (byte)(1 << (int)((fnum - 1) % 8));
            }
            MyImage.BlkPutBytes(IndexBitmapLBN, 0, indexBitmapData);

            uint firstHeaderLBN = IndexBitmapLBN + indexBitmapBlocks;
            foreach (FilePlan plan in allPlans)
            {
                RenderHeaders(plan, firstHeaderLBN);
                // File 1 has no data of its own: its blocks are the boot block, home block, index
                // bitmap and headers written here.
                if (plan.FileNumber != 1)
                {
                    RenderData(plan);
                }
            }

            return StatusCode.OK;
        }

        /// <summary>
        /// Space and count failures use FileSystemOverflow; structural errors elsewhere use
        /// FileSystemFormatError.
        /// </summary>
        private StatusCode Overflow(string msg)
        {
            return informator.Set(StatusCode.FileSystemOverflow, msg);
        }

        /// <summary>
        /// First fit: one contiguous run if there is one, else the free runs in order
        /// </summary>
        private StatusCode Allocate(FilePlan plan, long count, bool[] used)
        {
            // Blocks is overwritten with the count given; a zero count leaves the plan with no
            // extents.
            plan.Blocks = count;
            plan.Extents.Clear();
            if (count == 0)
            {
                return StatusCode.OK;
            }

            // The first pass looks for count free blocks in a row ending as early as possible.
            // Example: with blocks 0 and 3 used and count 3, the run reaches 3 at block 6, so
            // blocks 4 to 6 are taken.
            long run = 0;
            for (long blk = 0; blk < used.Length; blk++)
            {
                run = used[blk] ? 0 : run + 1;
                if (run == count)
                {
                    long start = blk - count + 1;
                    for (long b = start; b <= blk; b++)
                    {
                        used[b] = true;
                    }
                    plan.Extents.Add(((uint)start, (uint)count));
                    return StatusCode.OK;
                }
            }

            // No single run fits, so free blocks are counted to fail before anything is marked.
            long free = 0;
            for (long blk = 0; blk < used.Length; blk++)
            {
                free += used[blk] ? 0 : 1;
            }
            if (free < count)
            {
                string where = plan.Directory.IsNotNull() ? plan.Directory.DirectoryName : ODS1FSInfo.RootDirectoryName;
                return Overflow($"Disk full: {where}{plan.Name}.{plan.Type};{plan.Version} needs {count} blocks, {free} free of {volumeBlocks} on {deviceInfo.DeviceName}");
            }

            long left = count;
            // Takes free blocks from the start, joining each to the previous extent when it
            // directly follows.
            for (long blk = 0; blk < used.Length && left > 0; blk++)
            {
                if (!used[blk])
                {
                    used[blk] = true;
                    left--;
                    if (plan.Extents.Count > 0 && plan.Extents[^1].Lbn + plan.Extents[^1].Count == blk)
                    {
                        plan.Extents[^1] = (plan.Extents[^1].Lbn, plan.Extents[^1].Count + 1);
                    }
                    else
                    {
                        plan.Extents.Add(((uint)blk, 1u));
                    }
                }
            }
            return StatusCode.OK;
        }

        /// <summary>
        /// Retrieval pointers of the 1/3 format: at most 256 blocks each
        /// </summary>
        private static List<(uint Lbn, uint Count)> Pointers(List<(uint Lbn, uint Count)> extents)
        {
            List<(uint Lbn, uint Count)> pointers = new List<(uint Lbn, uint Count)>();
            foreach ((uint lbn, uint count) in extents)
            {
                // Example: an extent of 600 blocks at 1000 gives pointers (1000, 256), (1256, 256)
                // and (1512, 88).
                for (uint done = 0; done < count; done += MaxPointerCount)
                {
                    pointers.Add((lbn + done, Math.Min(MaxPointerCount, count - done)));
                }
            }
            return pointers;
        }

        /// <summary>
        /// UFAT layout used here: byte 0 record type, byte 1 attributes, word 2 record size, words
        /// 4-6 highest block and words 8-10 end-of-file block (high word first), word 12 first free
        /// byte. Example: 1000 bytes in 2 blocks give end-of-file block 2 at byte 488; 1024 bytes
        /// give block 3 at byte 0.
        /// </summary>
        private static void SetEndOfFile(byte[] ufat, long length, long blocks, bool isDirectory)
        {
            if (isDirectory)
            {
                ufat[0] = (byte)RecordTypes.R_FIX;
                ufat[1] = (byte)RecordAttributes.NONE;
                PutWord(ufat, 2, DirectoryEntryLength);
            }
            PutWord(ufat, 4, (ushort)(blocks >> 16));
            PutWord(ufat, 6, (ushort)blocks);
            long eofBlock = length / BLOCKSIZE + 1;
            PutWord(ufat, 8, (ushort)(eofBlock >> 16));
            PutWord(ufat, 10, (ushort)eofBlock);
            PutWord(ufat, 12, (ushort)(length % BLOCKSIZE));
        }

        /// <summary>
        /// Uses the file number set in Render, so it is called only after numbering.
        /// </summary>
        private static byte[] DirectoryEntry(FilePlan plan) => DirectoryEntry(plan.FileNumber, plan.FileSeq, plan.Name, plan.Type, plan.Version);

        /// <summary>
        /// Directory entry: file id (3 words), Radix-50 name (3 words), type, version
        /// </summary>
        internal static byte[] DirectoryEntry(ushort fileNumber, ushort fileSeq, string name, string type, ushort version)
        {
            // Word 4, the volume number, stays 0.
            byte[] entry = new byte[DirectoryEntryLength];
            PutWord(entry, 0, fileNumber);
            PutWord(entry, 2, fileSeq);
            PutRadix50(entry, 6, name, 3);
            PutRadix50(entry, 12, type, 1);
            PutWord(entry, 14, version);
            return entry;
        }

        /// <summary>
        /// Directory data in whole blocks, as RSX writes them (an empty directory has its end of file at block 1)
        /// </summary>
        private static byte[] DirectoryData(List<byte[]> entries)
        {
            // Entries are packed back to back and padded to whole blocks; no entries give zero
            // bytes, and Render still allocates one block for them.
            long length = entries.Count * DirectoryEntryLength;
            byte[] data = new byte[(length + BLOCKSIZE - 1) / BLOCKSIZE * BLOCKSIZE];
            for (int i = 0; i < entries.Count; i++)
            {
                Array.Copy(entries[i], 0, data, i * DirectoryEntryLength, DirectoryEntryLength);
            }
            return data;
        }

        private byte[] RenderHomeBlock(ushort indexBitmapBlocks, ushort maxFiles, WDateTime now)
        {
            byte[] hb = new byte[BLOCKSIZE];
            PutWord(hb, 0, indexBitmapBlocks);                        // H.IBSZ
            PutWord(hb, 2, 0);                                        // H.IBLB high
            PutWord(hb, 4, (ushort)IndexBitmapLBN);                   // H.IBLB low
            PutWord(hb, 6, maxFiles);                                 // H.FMAX
            PutWord(hb, 8, 1);                                        // H.SBCL
            PutWord(hb, 10, 0);                                       // H.DVTY
            PutWord(hb, 12, StructureLevel);                          // H.VLEV
            PutAscii(hb, 14, volumeName, 12, 0);                      // H.VNAM
            PutWord(hb, 30, (ushort)volumeOwner);                     // H.VOWN
            PutWord(hb, 32, 0);                                       // H.VPRO
            PutWord(hb, 34, 0);                                       // H.VCHA
            PutWord(hb, 36, DefaultFileProtection);                   // H.DFPR
            hb[44] = 7;                                               // H.WISZ
            hb[45] = 5;                                               // H.FIEX
            hb[46] = 3;                                               // H.LRUC
            // H.CHK1 is the sum of the 29 words before it, bytes 0 to 57.
            PutWord(hb, 58, CheckSum(hb, 0, 58));                     // H.CHK1
            PutBytes(hb, 60, new ODS1DateTime { ODateTime = now }.ODS1Format(), 14); // H.VDAT
            // The volume name appears twice: zero-filled in H.VNAM and space-filled here.
            PutAscii(hb, 472, volumeName, 12, (byte)' ');             // H.INDN
            PutAscii(hb, 484, DirectoryOwnerText(volumeOwner), 12, (byte)' '); // H.INDO
            PutAscii(hb, 496, FormatName, 12, (byte)' ');             // H.INDF
            // H.CHK2 is summed last over every word before it, so it covers H.CHK1 and all the
            // text fields.
            PutWord(hb, 510, CheckSum(hb, 0, 510));                   // H.CHK2
            return hb;
        }

        /// <summary>
        /// File header and its extension headers, each with its checksum
        /// </summary>
        private void RenderHeaders(FilePlan plan, uint firstHeaderLBN)
        {
            List<(uint Lbn, uint Count)> pointers = Pointers(plan.Extents);
            // A file needing more than 102 pointers is spread over its primary header and
            // extension headers, each holding the next 102.
            int segments = 1 + plan.ExtensionNumbers.Count;
            for (int segment = 0; segment < segments; segment++)
            {
                ushort fileNumber = segment == 0 ? plan.FileNumber : plan.ExtensionNumbers[segment - 1];
                byte[] h = new byte[BLOCKSIZE];
                h[0] = HeaderIdentOffset / 2;                         // H.IDOF
                h[1] = HeaderMapOffset / 2;                           // H.MPOF
                PutWord(h, 2, fileNumber);                            // H.FNUM
                // Only the primary header uses the plan's sequence; extension headers use 1,
                // matching the M.EFSQ written by the segment before.
                PutWord(h, 4, segment == 0 ? plan.FileSeq : (ushort)1); // H.FSEQ
                PutWord(h, 6, StructureLevel);                        // H.FLEV
                PutWord(h, 8, plan.Owner);                            // H.FOWN
                PutWord(h, 10, plan.Protection);                      // H.FPRO
                h[12] = plan.UserCharacteristics;                     // H.UCHA
                h[13] = 0;                                            // H.SCHA
                // Every segment carries the same attributes and ident area.
                Array.Copy(plan.Ufat, 0, h, 14, plan.Ufat.Length);    // H.UFAT

                PutRadix50(h, HeaderIdentOffset, plan.Name, 3);       // I.FNAM
                PutRadix50(h, HeaderIdentOffset + 6, plan.Type, 1);   // I.FTYP
                PutWord(h, HeaderIdentOffset + 8, plan.Version);      // I.FVER
                PutWord(h, HeaderIdentOffset + 10, plan.RevisionNo);  // I.RVNO
                // Revision 0, used by the reserved files, leaves the revision date empty.
                if (plan.RevisionNo > 0)
                {
                    PutBytes(h, HeaderIdentOffset + 12, new ODS1DateTime { ODateTime = plan.Revised }.ODS1Format(), 13); // I.RVDT, I.RVTI
                }
                PutBytes(h, HeaderIdentOffset + 25, new ODS1DateTime { ODateTime = plan.Created }.ODS1Format(), 13); // I.CRDT, I.CRTI

                int first = segment * PointersPerHeader;
                int count = Math.Min(PointersPerHeader, pointers.Count - first);
                h[HeaderMapOffset] = (byte)segment;                   // M.ESQN
                h[HeaderMapOffset + 1] = 0;                           // M.ERVN
                // Each segment but the last links to the next extension header by number and
                // sequence.
                if (segment + 1 < segments)
                {
                    PutWord(h, HeaderMapOffset + 2, plan.ExtensionNumbers[segment]); // M.EFNU
                    PutWord(h, HeaderMapOffset + 4, 1);               // M.EFSQ
                }
                h[HeaderMapOffset + 6] = 1;                           // M.CTSZ
                h[HeaderMapOffset + 7] = 3;                           // M.LBSZ
                // M.USE counts words, two per pointer.
                h[HeaderMapOffset + 8] = (byte)(Math.Max(0, count) * 2); // M.USE
                h[HeaderMapOffset + 9] = MapMaxWords;                 // M.MAX
                for (int i = 0; i < count; i++)
                {
                    (uint lbn, uint blocks) = pointers[first + i];
                    // Example: pointer (70000, 256) has LBN 0x11170, so its bytes are 0x01, 255
                    // and then the word 0x1170.
                    int offset = RetrievalPointersOffset + i * 4;
                    h[offset] = (byte)(lbn >> 16);
                    h[offset + 1] = (byte)(blocks - 1);
                    PutWord(h, offset + 2, (ushort)lbn);
                }
                PutWord(h, 510, CheckSum(h, 0, 510));                 // H.CKSM

                // Header n goes to firstHeaderLBN + n - 1, the slot Parse computes through the
                // index file map.
                MyImage.BlkPutBytes(firstHeaderLBN + fileNumber - 1u, 0, h);
            }
        }

        private void RenderData(FilePlan plan)
        {
            long pos = 0;
            foreach ((uint lbn, uint count) in plan.Extents)
            {
                // The last block may be partial; its tail and any allocated blocks past the data
                // stay zero from the image wipe.
                for (uint blk = 0; blk < count && pos < plan.Data.Length; blk++)
                {
                    int len = (int)Math.Min(BLOCKSIZE, plan.Data.Length - pos);
                    byte[] block = new byte[len];
                    Array.Copy(plan.Data, pos, block, 0, len);
                    MyImage.BlkPutBytes(lbn + blk, 0, block);
                    pos += len;
                }
            }
        }

        private void RenderVolumeInfo(MetaFile outFile)
        {
            List<string> strings = new List<string>();
            // ParseVolumeInfo reads this text back, taking only the Volume name and Volume owner
            // lines and skipping lines that start with #.
            strings.Add($"# {outFile.FileName} - info about ODS-1 volume on {deviceInfo.DeviceName} device.");
            strings.Add($"# Produced by ODS1FileSystem");
            strings.Add(string.Empty);
            strings.Add($"Volume name    : {volumeName}");
            strings.Add($"Volume owner   : {volumeOwner}");
            strings.Add($"Volume created : {homeBlock.H_VDAT}");
            strings.Add($"Format         : {homeBlock.H_INDF.TrimEnd()}");
            strings.Add($"Structure level: {OctalConverters.Octal(homeBlock.H_VLEV, 3)}");
            strings.Add($"Maximum files  : {homeBlock.H_FMAX}");
            strings.Add($"Volume blocks  : {volumeBlocks}");
            strings.Add($"Free blocks    : {freeBlocks}");

            outFile.RenderText(strings, false);
        }

        #endregion

        /// <summary>
        /// Nothing is patched on this volume; both calls succeed without change.
        /// </summary>
        public override StatusCode Patch()
        {
            return StatusCode.OK;
        }

        public override StatusCode UnPatch()
        {
            return StatusCode.OK;
        }

        public override bool IsWideListingNeeded => false;

        public override void DiagDir(System.IO.TextWriter stream)
        {
            Dir(stream);
        }

        public override void Dir(System.IO.TextWriter stream)
        {
            if (homeBlock.IsNotNull())
            {
                stream.WriteLine($"Volume {volumeName}, owner {volumeOwner}, level {OctalConverters.Octal(homeBlock.H_VLEV, 3)}, created {homeBlock.H_VDAT}");
                stream.WriteLine($"{volumeBlocks} blocks, max {homeBlock.H_FMAX} files, format {homeBlock.H_INDF.TrimEnd()}");
            }

            long allUsed = 0;
            long allAllocated = 0;
            long allFiles = 0;
            // The MFD is listed first, then each UFD in directory order.
            List<ODS1Ufd> dirs = new List<ODS1Ufd> { MFD };
            foreach (BDirectory dir in MFD.Directories)
            {
                if (dir is ODS1Ufd ufd)
                {
                    dirs.Add(ufd);
                }
            }

            foreach (ODS1Ufd ufd in dirs)
            {
                stream.WriteLine();
                stream.WriteLine($"Directory {ufd.DirectoryName}");
                stream.WriteLine();
                long used = 0;
                long allocated = 0;
                foreach (BFile bfile in ufd.Files)
                {
                    ODS1File file = (ODS1File)bfile;
                    // Used blocks come from the data length rounded up, allocated blocks from
                    // BlkCount, so a file with an end-of-file mark before its last block shows
                    // fewer used than allocated.
                    long fileUsed = file.DataStream.IsNotNull() ? (file.DataStream.Data.Length + BLOCKSIZE - 1) / BLOCKSIZE : 0;
                    used += fileUsed;
                    allocated += file.BlkCount;
                    stream.WriteLine(DirectoryEntryAsText(file, fileUsed));
                }
                stream.WriteLine();
                stream.WriteLine($"Total of {used}./{allocated}. blocks in {ufd.Files.Count}. files");
                allUsed += used;
                allAllocated += allocated;
                allFiles += ufd.Files.Count;
            }

            stream.WriteLine();
            stream.WriteLine($"Grand total of {allUsed}./{allAllocated}. blocks in {allFiles}. files in {dirs.Count}. directories");
            stream.WriteLine($"{freeBlocks}. free blocks of {volumeBlocks}.");
            stream.WriteLine();
        }

        private static string DirectoryEntryAsText(ODS1File file, long used)
        {
            string name = $"{file.Name}{file.Extension}{file.Version}";
            // C marks a contiguous file; files added since Parse have no header and show no owner
            // or protection.
            string contiguous = file.Header.IsNotNull() && file.Header.IsContiguous ? "C" : " ";
            string date = file.CreationDateTime.IsNotNull() && file.CreationDateTime.Date.IsNotNull()
                ? $"{file.CreationDateTime.Date.DisplayDate} {file.CreationDateTime.Time.DisplayHourMin}" : string.Empty;
            string owner = file.Header.IsNotNull() ? file.FileOwner : string.Empty;
            string protection = file.Header.IsNotNull() ? file.FileProtection : string.Empty;
            // Names are padded to 20 columns and block counts to 7.
            return $"{name,-20}{used,7}./{file.BlkCount + ".",-7} {contiguous} {date,-18} {owner,-10} {protection}";
        }

        /// <summary>
        /// The version joins the stream suffix, so versions of one file get separate host names.
        /// </summary>
        public override string ToHostFileName(BFile file, string streamName) => WindowsFSUtils.Utils.HostFileName(file, file.Version + streamName);

        public override string FromHostFileName(string hostFileName, out string fileName, out string fileExtension)
        {
            return WindowsFSUtils.Utils.FileNameFromHost(hostFileName, 9, 3, out fileName, out fileExtension);
        }

        public override string[] FileOrder() => ODS1FileOrder;

        #region auxilary procedures

        /// <summary>
        /// The base image is cast to FixedSizeBlocksImage for all block reads and writes here.
        /// </summary>
        private FixedSizeBlocksImage MyImage => (FixedSizeBlocksImage)base.Image;

        /// <summary>
        /// PDP-11 words are little-endian: 0x1234 is stored as 0x34 then 0x12.
        /// </summary>
        internal static ushort GetWord(byte[] data, long offset) => (ushort)(data[offset] | (data[offset + 1] << 8));

        internal static void PutWord(byte[] data, long offset, ushort value)
        {
            data[offset] = (byte)value;
            data[offset + 1] = (byte)(value >> 8);
        }

        /// <summary>
        /// Copies at most maxLength bytes; a shorter value leaves the rest of the field unchanged.
        /// </summary>
        private static void PutBytes(byte[] data, int offset, byte[] value, int maxLength)
        {
            Array.Copy(value, 0, data, offset, Math.Min(value.Length, maxLength));
        }

        /// <summary>
        /// Characters are cast straight to bytes, and the field is filled to length with fill.
        /// </summary>
        private static void PutAscii(byte[] data, int offset, string value, int length, byte fill)
        {
            for (int i = 0; i < length; i++)
            {
                data[offset + i] = i < value.Length ? (byte)value[i] : fill;
            }
        }

        /// <summary>
        /// Sum of the words in [from, to) bytes
        /// </summary>
        internal static ushort CheckSum(byte[] data, int from, int to)
        {
            // The sum wraps modulo 65536.
            int sum = 0;
            for (int offset = from; offset < to; offset += 2)
            {
                sum += GetWord(data, offset);
            }
            return (ushort)sum;
        }

        private static string DirectoryFileName(UIC uic)
        {
            // Group is the high byte and member the low byte, each turned into octal text of width
            // 3 by OctalConverters.Octal.
            ushort value = (ushort)uic;
            return OctalConverters.Octal(value >> 8, 3) + OctalConverters.Octal(value & 0xFF, 3);
        }

        private static string DirectoryOwnerText(UIC uic)
        {
            ushort value = (ushort)uic;
            return "[" + OctalConverters.Octal(value >> 8, 3) + "," + OctalConverters.Octal(value & 0xFF, 3) + "]";
        }

        /// <summary>
        /// Upper case, only Radix-50 letters and digits, cut to the field
        /// </summary>
        internal static string ToRadix50Name(string name, int maxLength)
        {
            StringBuilder sb = new StringBuilder();
            // Dots, spaces, % and all other characters are dropped, not replaced. Example:
            // my-file.txt with 9 gives MYFILETXT.
            foreach (char c in name.ToUpperInvariant())
            {
                if (sb.Length < maxLength && ((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '$'))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        internal static string FromRadix50(byte[] data, int offset, int words)
        {
            // Words are read little-endian and decoded; padding spaces are trimmed from both ends.
            ushort[] w = new ushort[words];
            for (int i = 0; i < words; i++)
            {
                w[i] = GetWord(data, offset + i * 2);
            }
            return DEC.Common.PDP11.Converters.Radix50(new SmartArray<ushort>(w)).Trim();
        }

        internal static void PutRadix50(byte[] data, int offset, string text, int words)
        {
            // Text is padded with spaces to fill the field and only its first words * 3 characters
            // are encoded; Rad50Encode throws ArgumentException on characters outside its table,
            // and names from ToRadix50Name contain only characters it accepts.
            text = text.PadRight(words * 3);
            for (int i = 0; i < words; i++)
            {
                PutWord(data, offset + i * 2, DEC.Common.PDP11.Converters.Rad50Encode(text.Substring(i * 3, 3)));
            }
        }

        #endregion
    }
}
