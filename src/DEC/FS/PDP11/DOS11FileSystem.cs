/*
 * Reads and writes DOS-11 and XXDP volumes held in a fixed-block image. Parse follows the MFD
 * chain, or the single XXDP MFD block, to each UFD chain and turns every UFD entry into a
 * DOS11File. Contiguous files are read as one run of blocks; linked files are read by following
 * the link word in each block. Parse also loads the bitmap and captures the boot block and, for
 * XXDP, the monitor area. Render rebuilds everything from memory: SortFiles, then Layout assigns
 * blocks in a fresh bitmap, then boot, monitor, MFD, UFDs, bitmap and file data are written.
 * systemBlocks and ufdBlocks are filled by Parse, rebuilt by Layout, and used to stop chain loops,
 * for DiagDir and for the monitor block list.
 */
using System.IO;
using System.Linq;
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.DEC.Common.PDP11;
using Ru.RenleRen.DEC.OS.PDP11;
using Ru.RenleRen.DEC.OS.PDP11.DOS11;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Support.SupportLibs;
using Ru.RenleRen.Types;
using Stream = Ru.RenleRen.Common.FS.Stream;
using WindowsFSUtils = Ru.RenleRen.Windows.WindowsFSUtils;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// Файловая система DOS-11 (и XXDP) на дисках и DECtape.
/// </summary>
/// <remarks>
/// MFD1: ссылка на MFD2, чередование, первый блок битовой карты, номера блоков карты, 0.
/// MFD2..n: ссылка, записи по 4 слова (UIC, первый блок UFD, слов в записи UFD, 0).
/// XXDP (MFD2 = -1 в таблице устройств): один блок MFD - 0, первый блок UFD, блоков UFD,
/// первый блок карты, блоков карты, свой номер, 0, блоков тома, предраспределено, чередование, 0, начало монитора.
/// UFD: ссылка, записи по 9 слов. Связный файл: в первом слове каждого блока номер следующего блока.
/// </remarks>
public class DOS11FileSystem : ImageBasedFileSystem
{
    #region Константы

    // Пользователь по умолчанию
    private const string DefaultUIC = "[1,1]";

    // Признак непрерывного файла в слове даты
    private const ushort ContiguousFlag = 0x8000;

    // Слов в записи MFD2
    private const int MFDEntryWordCount = 4;

    // Слов в заголовке блока битовой карты
    private const int BitmapHeaderWordCount = 4;

    // Отметка непрерывного файла в $META.INF
    private const string ContiguousMark = "contiguous";

    // Смещения слов в записи UFD
    private const int UFDName1 = 0, UFDName2 = 1, UFDExt = 2, UFDDate = 3, UFDUsage = 4, UFDStart = 5, UFDLength = 6, UFDLast = 7, UFDProt = 8;

    // Слова одноблочного MFD XXDP
    private const int XXMFDUfdStart = 1, XXMFDUfdCount = 2, XXMFDBitmapStart = 3, XXMFDBitmapCount = 4, XXMFDSelf = 5,
                      XXMFDBlocks = 7, XXMFDPreallocated = 8, XXMFDInterleave = 9, XXMFDMonitor = 11;

    #endregion

    #region Поля

    /// <summary>
    /// fsInfo gives the block size and the fixed locations of MFD, bitmap, UFD, boot and monitor;
    /// deviceInfo gives the device name, its block size and whether it reads in reverse.
    /// </summary>
    protected readonly DOS11FSInfo fsInfo;
    protected readonly BlockDeviceInfo deviceInfo;

    /// <summary>
    /// Корень: в Directories - каталоги пользователей (UFD).
    /// </summary>
    protected UserFilesDirectory MFD;

    /// <summary>
    /// Every file of every UFD in one list. Its order drives block allocation, data writing and the
    /// order metafile.
    /// </summary>
    protected List<DOS11File> Files;

    /// <summary>
    /// Owner label for each block, shown in the volume info metafile.
    /// </summary>
    private BlocksInfo BlockDesc;
    /// <summary>
    /// Used grows on demand through SetUsed; BlockList holds the bitmap's own block numbers.
    /// </summary>
    private DOS11BitMapList bitMap;
    /// <summary>
    /// Raw contents of the boot block, captured by Parse or replaced through a boot-block metafile.
    /// </summary>
    private BFixedBlocksSizeStream bootBlock;
    /// <summary>
    /// Raw monitor contents, used only for XXDP.
    /// </summary>
    private BFixedBlocksSizeStream monitor;

    // Блоки MFD, UFD и битовой карты
    private HashSet<long> systemBlocks;

    // Имена непрерывных файлов из $META.INF
    private HashSet<string> contiguousNames;

    // Первые блоки UFD каталогов
    private Dictionary<UserFilesDirectory, List<ushort>> ufdBlocks;

    /// <summary>
    /// Becomes true when MFD1 was changed in the image or a file was added; it is passed on when
    /// metafile text is rendered.
    /// </summary>
    private bool isStructChanged;

    #endregion

    #region Свойства

    public override FileSystem FileSystem => FileSystem.DOS11;

    public override Stream Streams => Stream.Data;

    public override int FilesCount => Files.Count;

    public override bool IsWideListingNeeded => false;

    /// <summary>
    /// Число блоков тома.
    /// </summary>
    public long BlocksCount => Math.Min(MyImage.UsableBlocksCount, DOS11Definitions.DOS11MaxBlockCount);

    /// <summary>
    /// Every block access goes through this oversized-image view.
    /// </summary>
    private FixedSizeBlocksImageOverSized MyImage => (FixedSizeBlocksImageOverSized)base.Image;

    /// <summary>
    /// For example, 512-byte blocks hold 256 words.
    /// </summary>
    private int WordsPerBlock => (int)(fsInfo.BlockSize / 2);

    /// <summary>
    /// Word 0 of a UFD block is the link, so with 256 words and 9-word entries a block holds
    /// (256-1)/9 = 28 entries.
    /// </summary>
    private int UFDEntriesPerBlock => (WordsPerBlock - 1) / DOS11Consts.DOS11_UFD_ENTRY_WORDCOUNT;

    /// <summary>
    /// Linked blocks spend their first 2 bytes on the next-block link, so a 512-byte block carries
    /// 510 data bytes.
    /// </summary>
    private int LinkedDataSize => (int)fsInfo.BlockSize - 2;

    // Одноблочный MFD XXDP
    private bool IsSingleBlockMFD => fsInfo.MFD2 < 0;

    // Монитор в предраспределённых блоках есть у XXDP; у DOS-11 монитор - обычный файл
    private bool HasMonitor => FileSystem == FileSystem.XXDP;

    #endregion

    #region Создатели

    /// <summary>
    /// The image block size is set before Init, which reads BlocksCount from the image.
    /// </summary>
    public DOS11FileSystem(IInformator pInformator, DOS11FSInfo pFSInfo, bool pIsReadonly, BlocksImage pImageData,
        BoolArray pChangedBlocks, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
        : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
    {
        fsInfo = pFSInfo;
        deviceInfo = pFSInfo.Parent;
        MyImage.SetBlockSize(fsInfo.BlockSize);

        Init();
    }

    #endregion

    #region BFileSystem

    public override void Init()
    {
        // A zero block count is reported through Fatal.
        if (BlocksCount == 0)
        {
            informator.Fatal($"DOS11FileSystem.Init(): DOS-11 block count for device {deviceInfo.DeviceName} not yet defined!");
        }

        // The second argument is how many device blocks make up one file system block.
        BlockDesc = new BlocksInfo(BlocksCount, (int)(fsInfo.BlockSize / deviceInfo.BlockSize), deviceInfo);
        bitMap = new DOS11BitMapList();
        bootBlock = new BFixedBlocksSizeStream { Type = Stream.Fixed };
        monitor = new BFixedBlocksSizeStream { Type = Stream.Fixed };
        MFD = new UserFilesDirectory(this);
        Files = new List<DOS11File>();
        systemBlocks = new HashSet<long>();
        // Contiguous names from $META.INF are matched without regard to case.
        contiguousNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        ufdBlocks = new Dictionary<UserFilesDirectory, List<ushort>>();
        isStructChanged = false;
    }

    public override void Destroy()
    {
        BlockDesc = null;
        MFD = null;
        Files = null;
    }

    public override StatusCode Parse()
    {
        // Parse starts from empty state, so nothing from an earlier Parse or Put remains.
        Init();

        ushort mfd1Block = fsInfo.MFD1;
        // An MFD1 block outside the volume ends parsing with a format error before anything is
        // read.
        if (mfd1Block >= BlocksCount)
        {
            return informator.Set(StatusCode.FileSystemFormatError, $"MFD block {mfd1Block} is out of volume");
        }

        // systemBlocks also records each visited structure block. A failed Add in later loops
        // means the chain loops back, and the walk stops.
        systemBlocks.Add(mfd1Block);
        BlockDesc.Set(mfd1Block, "$MFD1");

        MFD1 mfd1 = new MFD1(MyImage[mfd1Block].Bytes);
        // A zero link in MFD1 marks the single-block XXDP MFD, whose UFD and bitmap start blocks
        // sit at fixed word offsets.
        if (mfd1.MFD2Link == 0)
        {
            // одноблочный MFD XXDP
            UserFilesDirectory ufd = new UserFilesDirectory(this);
            MFD.Directories.Add(ufd);
            ParseUFD(ufd, Word(mfd1Block, XXMFDUfdStart));
            ParseBitmap(Word(mfd1Block, XXMFDBitmapStart));
        }
        else
        {
            // The MFD chain is followed while the link is non-zero, inside the volume and not yet
            // visited.
            for (ushort mfdBlock = mfd1.MFD2Link; mfdBlock != 0 && mfdBlock < BlocksCount && systemBlocks.Add(mfdBlock);)
            {
                BlockDesc.Set(mfdBlock, "$MFD2");
                MFD2 mfd2 = new MFD2(MyImage[mfdBlock].Bytes);
                // Entries are 4 words (UIC, first UFD block, ...). A zero UIC is an empty slot,
                // and a trailing partial entry is ignored.
                for (int entry = 0; entry + MFDEntryWordCount <= mfd2.Entries.Length; entry += MFDEntryWordCount)
                {
                    if (mfd2.Entries[entry] != 0)
                    {
                        UserFilesDirectory ufd = new UserFilesDirectory(this, new UIC(mfd2.Entries[entry]));
                        MFD.Directories.Add(ufd);
                        ParseUFD(ufd, mfd2.Entries[entry + 1]);
                    }
                }

                mfdBlock = mfd2.MFD3Link;
            }

            ParseBitmap(mfd1.BitMapStartBlockNumber);
        }

        // The boot block is always captured; MonitorBlocks returns nothing unless the volume is
        // XXDP.
        Parse(bootBlock, new List<long> { fsInfo.BootBlockN });
        BlockDesc.Set(fsInfo.BootBlockN, "$BOOT.BLK");
        List<long> monitorBlocks = MonitorBlocks();
        Parse(monitor, monitorBlocks);
        foreach (long blk in monitorBlocks)
        {
            BlockDesc.Set(blk, "$MONI.TOR");
        }

        // Change flags are set only after every file's block list is known.
        MarkFilestreamsAsChanged();

        return StatusCode.OK;
    }

    public override StatusCode Zero()
    {
        // Zero renders an empty volume: preallocated and system blocks marked used, one default
        // UFD, no files.
        Init();
        return Render();
    }

    public override BFile Get(int fileIdx)
    {
        BFile file = null;
        // Negative indices are metafiles. The monitor metafile exists only for XXDP; other
        // descriptions yield null.
        if (fileIdx < 0)
        {
            MetaFileDescription desc = MetaFiles.Get(fileIdx);
            if (desc.IsNotNull() && (desc.Type != MetaFileTypes.Monitor || HasMonitor))
            {
                MetaFile newbFile = new MetaFile(this, desc.Type)
                {
                    Name = desc.FileName,
                    Extension = desc.ExtensionName
                };
                newbFile.Directories.Add(new UserFilesDirectory(this, desc.DirectoryName));
                // Boot block and monitor can be replaced through Put; the text metafiles are
                // fixed.
                newbFile.IsFixed = desc.Type != MetaFileTypes.BootBlock && desc.Type != MetaFileTypes.Monitor;
                if (desc.Type == MetaFileTypes.MetaInfo)
                {
                    newbFile.RenderText(MetaInfoLines(), isStructChanged);
                }
                else if (desc.Type == MetaFileTypes.OrderInfo)
                {
                    // The order metafile lists FileName in the current Files order, which
                    // SortFiles later reads back.
                    List<string> strings = new List<string>(Files.Count);
                    for (int i = 0; i < Files.Count; i++)
                    {
                        strings.Add(Files[i].FileName);
                    }

                    newbFile.RenderText(strings, isStructChanged);
                }
                else if (desc.Type == MetaFileTypes.VolumeInfo)
                {
                    newbFile.RenderText(VolumeInfoLines(newbFile), isStructChanged);
                }
                else if (desc.Type == MetaFileTypes.BootBlock)
                {
                    // The metafile shares the stream object itself, so bootBlock and its metafile
                    // refer to the same stream.
                    newbFile.FixedDataStream = bootBlock;
                    newbFile.FixedDataStream.IsValid = true;
                }
                else if (desc.Type == MetaFileTypes.Monitor)
                {
                    newbFile.FixedDataStream = monitor;
                    newbFile.FixedDataStream.IsValid = true;
                }

                file = newbFile;
            }
        }
        else if (fileIdx < Files.Count)
        {
            file = Files[fileIdx];
        }

        return file;
    }

    public override StatusCode Put(string hostFileName, DateTime hostFileDate, bool isReadonly, byte[] data)
    {
        // Host files recognised as metafiles are routed to Put(BFile) and never become UFD
        // entries.
        int metaFileNum = MetaFiles.CheckAndCreate(hostFileName, this, data, out MetaFile metaFile);
        if (metaFileNum > 0)
        {
            return Put(metaFile);
        }

        // Plain host files always go to the default UFD.
        UserFilesDirectory dir = SearchOrAddUFD(null);
        return AddFile(dir, hostFileName, WDateTime.Convert(hostFileDate), false, 0, data);
    }

    public override StatusCode Put(BFile file)
    {
        if (file is MetaFile metaFile)
        {
            // Every metafile type is stored here, and that stored entry is what SortFiles reads
            // for OrderInfo.
            MyMetaFiles[(int)metaFile.Type] = metaFile;
            if (metaFile.Type == MetaFileTypes.BootBlock && metaFile.FixedDataStream.IsNotNull())
            {
                // A boot block larger than one file system block is refused; exactly one block is
                // accepted.
                if (metaFile.FixedDataStream.Data.Length > fsInfo.BlockSize)
                {
                    return informator.Set(StatusCode.FileSystemFormatError, $"Boot block too big, has {metaFile.FixedDataStream.Data.Length} bytes, max {fsInfo.BlockSize}");
                }

                bootBlock = metaFile.FixedDataStream;
            }
            else if (metaFile.Type == MetaFileTypes.Monitor && HasMonitor && metaFile.FixedDataStream.IsNotNull())
            {
                // The monitor is replaced only on XXDP; its size is checked later, in Layout.
                monitor = metaFile.FixedDataStream;
            }
            else if (metaFile.Type == MetaFileTypes.MetaInfo && metaFile.TextStream.IsNotNull())
            {
                // File[n]=[g,m]NAME.EXT,contiguous
                foreach (string line in metaFile.TextStream.Data.ToStrings())
                {
                    int eq = line.IndexOf('=');
                    if (line.StartsWith("File[") && eq > 0 && line.EndsWith("," + ContiguousMark))
                    {
                        string name = line[(eq + 1)..^(ContiguousMark.Length + 1)];
                        contiguousNames.Add(name[(name.IndexOf(']') + 1)..]);
                    }
                }
            }

            // Metafiles never join Files, so they take no UFD entry or data blocks.
            return StatusCode.OK;
        }

        BFileStream st = file.GetStream(Stream.Data);
        byte[] data = st.IsNotNull() ? st.Data.ToArray() : Array.Empty<byte>();
        // The modification date is used when it has a date part; otherwise the creation date is
        // used.
        WDateTime date = file.ModifyDateTime.IsNotNull() && file.ModifyDateTime.Date.IsNotNull() && file.ModifyDateTime.Date.HasDate
                             ? file.ModifyDateTime
                             : file.CreationDateTime;
        DOS11File dosFile = file as DOS11File;
        // The file's first directory name selects the UFD; a file with no directory goes to the
        // default one.
        UserFilesDirectory dir = SearchOrAddUFD(file.Directories.Count > 0 ? file.Directories[0].DirectoryName : null);

        // The contiguous flag and protection code carry over only from a DOS11File; other sources
        // get linked storage and protection 0.
        return AddFile(dir, file.Name + file.Extension, date, dosFile.IsNotNull() && dosFile.IsContiguous, dosFile.IsNotNull() ? dosFile.ProtectionCode : (byte)0, data);
    }

    public override void SortFiles()
    {
        // After Files is reordered by the order metafile, each UFD's list is sorted to match, so
        // UFD entries come out in the same relative order as data allocation.
        _ = FileSort.SortFiles(MyMetaFiles[(int)MetaFileTypes.OrderInfo], Files);
        foreach (BDirectory dir in MFD.Directories)
        {
            dir.Files.Sort((x, y) => Files.IndexOf((DOS11File)x).CompareTo(Files.IndexOf((DOS11File)y)));
        }
    }

    public override StatusCode Render()
    {
        SortFiles();

        // Layout works only in memory, so a failure here returns before any block of the image is
        // written.
        StatusCode stc = Layout(out List<long> monitorBlocks);
        if (stc != StatusCode.OK)
        {
            return stc;
        }

        MyImage.SetBlk(0, 0, BlocksCount);

        // An empty boot or monitor stream leaves those blocks as they are after the reset above.
        if (bootBlock.Data.IsNotNull())
        {
            Render(bootBlock, new List<long> { fsInfo.BootBlockN });
        }

        if (monitor.Data.IsNotNull())
        {
            Render(monitor, monitorBlocks);
        }

        // Each step writes its own blocks: MFD, then UFDs, bitmap, and file data last.
        RenderMFD();
        RenderUFDs();
        RenderBitmap();
        RenderFileData();

        return StatusCode.OK;
    }

    public override StatusCode Patch()
    {
        return StatusCode.OK;
    }

    public override StatusCode UnPatch()
    {
        return StatusCode.OK;
    }

    public override void DiagDir(TextWriter stream)
    {
        // Word 0 of MFD1 is the MFD2 link, and zero there means the single-block XXDP layout, the
        // same test Parse uses.
        bool isSingle = Word(fsInfo.MFD1, 0) == 0;
        stream.WriteLine($"{FileSystem.GetName()} volume on {deviceInfo.DeviceName}: {BlocksCount} blocks, {BitmapUsedBlocksCount()} used");
        stream.WriteLine(isSingle
                             ? $"MFD: single block {fsInfo.MFD1}, interleave {Word(fsInfo.MFD1, XXMFDInterleave)}"
                             : $"MFD1: {fsInfo.MFD1}, MFD2: {Word(fsInfo.MFD1, 0)}, interleave {Word(fsInfo.MFD1, 1)}");
        // Reports 0 as the start when no bitmap block is known.
        stream.WriteLine($"Bitmap: {bitMap.BlockList.Count} blocks from {(bitMap.BlockList.Count > 0 ? bitMap.BlockList.BlockNums[0] : 0)}");
        foreach (UserFilesDirectory dir in MFD.Directories)
        {
            if (!dir.IsSpecialDirectory)
            {
                // The UFD block count comes from ufdBlocks and is 0 for a directory never parsed
                // or laid out.
                stream.WriteLine($"UFD{(dir.DirectoryName.Length > 0 ? " " : string.Empty)}{dir.DirectoryName}: {(ufdBlocks.TryGetValue(dir, out List<ushort> blocks) ? blocks.Count : 0)} blocks, {dir.Files.Count} files");
            }
        }
    }

    public override void Dir(TextWriter stream)
    {
        foreach (UserFilesDirectory dir in MFD.Directories)
        {
            if (dir.IsSpecialDirectory)
            {
                continue;
            }

            stream.WriteLine();
            stream.WriteLine($"DIRECTORY {deviceInfo.Mnemonic}: {dir.DirectoryName}");
            stream.WriteLine();
            long blocks = 0;
            for (int fileidx = 0; fileidx < dir.Files.Count; fileidx++)
            {
                DOS11File f = (DOS11File)dir.Files[fileidx];
                // The size listed is the number of blocks in the file's block list, not its byte
                // length.
                long length = f.BlockList.Count;
                blocks += length;
                // C marks a contiguous file; the protection code is shown as three octal digits.
                stream.WriteLine($"{f.Name,-6}{f.Extension,-4}{length,7}{(f.IsContiguous ? "C" : " ")} {f.CreationDateTime.Date.DisplayDate,11} <{OctalConverters.Octal(f.ProtectionCode, 3)}>");
            }

            stream.WriteLine();
            stream.WriteLine($"TOTL BLKS: {blocks,5}");
            stream.WriteLine($"TOTL FILES: {dir.Files.Count,4}");
        }

        stream.WriteLine();
        // Free space is the volume size minus the blocks the bitmap marks as used.
        stream.WriteLine($"FREE BLKS: {BlocksCount - BitmapUsedBlocksCount()}");
    }

    public override string ToHostFileName(BFile file, string streamName) => WindowsFSUtils.Utils.HostFileName(file, streamName);

    public override string FromHostFileName(string hostFileName, out string fileName, out string fileExtension)
    {
        return WindowsFSUtils.Utils.FileNameFromHost(hostFileName, 6, 3, out fileName, out fileExtension);
    }

    public override string[] FileOrder() => DOS11Consts.DOS11FileOrder;

    #endregion

    #region Битовая карта

    /// <summary>
    /// Число занятых блоков тома по битовой карте.
    /// </summary>
    public long BitmapUsedBlocksCount()
    {
        long used = 0;
        // Bits past the volume end, which fill out the last map word, are not counted.
        for (int blk = 0; blk < bitMap.Used.Count && blk < BlocksCount; blk++)
        {
            if (bitMap.Used[blk]) used++;
        }

        return used;
    }

    private void ParseBitmap(ushort firstBlock)
    {
        // The bitmap chain is followed with the same cycle and range checks as the MFD chain.
        for (ushort blk = firstBlock; blk != 0 && blk < BlocksCount && systemBlocks.Add(blk);)
        {
            BlockDesc.Set(blk, "$BITMAP");
            BitMapSegment segment = new BitMapSegment(MyImage[blk].Bytes);
            // MapSize is clamped to the words actually present in the block.
            int mapSize = Math.Min((int)segment.MapSize, segment.BitMaps.Length);
            // The start bit assumes earlier segments had this segment's size. For the second
            // segment with 60 map words, it is 1*60*16 = 960.
            int firstBit = bitMap.BlockList.Count * mapSize * 16;
            bitMap.BlockList.BlockNums.Add(blk);
            for (int word = 0; word < mapSize; word++)
            {
                for (int bit = 0; bit < 16; bit++)
                {
                    // Bit n of word w, low bit first, stands for block firstBit + w*16 + n.
                    SetUsed(firstBit + word * 16 + bit, (segment.BitMaps[word] & (1 << bit)) != 0);
                }
            }

            blk = segment.LinkNext;
        }
    }

    private void SetUsed(long blk, bool isUsed = true)
    {
        // The list grows with free entries up to blk, so any index can be set.
        while (bitMap.Used.Count <= blk)
        {
            bitMap.Used.Add(false);
        }

        bitMap.Used[(int)blk] = isUsed;
    }

    /// <summary>
    /// Blocks past the volume are never free; blocks past the end of the list are free.
    /// </summary>
    private bool IsFree(long blk) => blk < BlocksCount && (blk >= bitMap.Used.Count || !bitMap.Used[(int)blk]);

    private StatusCode AllocateBlocks(string owner, long count, bool isContiguous, List<ushort> blocks)
    {
        // First fit: run counts consecutive free blocks and resets on a used one. For count 3 with
        // blocks 5, 6 and 7 free, run reaches 3 at block 7, and blocks 5–7 are taken. Count 0
        // skips the loop and succeeds with no blocks.
        if (isContiguous)
        {
            long run = 0;
            for (long blk = 0; blk < BlocksCount && run < count; blk++)
            {
                run = IsFree(blk) ? run + 1 : 0;
                if (run == count)
                {
                    for (long b = blk - count + 1; b <= blk; b++)
                    {
                        SetUsed(b);
                        blocks.Add((ushort)b);
                    }
                }
            }
        }
        else
        {
            // Linked files take the lowest free blocks in order, whether or not they are adjacent.
            for (long blk = 0; blk < BlocksCount && blocks.Count < count; blk++)
            {
                if (IsFree(blk))
                {
                    SetUsed(blk);
                    blocks.Add((ushort)blk);
                }
            }
        }

        // A shortfall ends with an overflow status that names the owner.
        if (blocks.Count < count)
        {
            return informator.Set(StatusCode.FileSystemOverflow, $"Volume is full: no room for {owner} ({count} blocks)");
        }

        return StatusCode.OK;
    }

    #endregion

    #region Разбор

    /// <summary>
    /// Reads one 16-bit word from block blk at the given word offset.
    /// </summary>
    private ushort Word(long blk, long wordOffset) => MyImage.BlkGetWordByWordOffset(blk, wordOffset);

    private void ParseUFD(UserFilesDirectory ufd, ushort firstBlock)
    {
        List<ushort> blocks = new List<ushort>();
        ufdBlocks[ufd] = blocks;
        // Word 0 of each UFD block links to the next one; systemBlocks stops a looping chain.
        for (ushort blk = firstBlock; blk != 0 && blk < BlocksCount && systemBlocks.Add(blk); blk = Word(blk, 0))
        {
            blocks.Add(blk);
            BlockDesc.Set(blk, "$UFD" + ufd.DirectoryName);
            for (int entry = 0; entry < UFDEntriesPerBlock; entry++)
            {
                // Entries start after the link word at offset 0.
                int off = 1 + entry * DOS11Consts.DOS11_UFD_ENTRY_WORDCOUNT;
                // An entry whose name and extension words are all zero is an unused slot.
                if (Word(blk, off + UFDName1) == 0 && Word(blk, off + UFDName2) == 0 && Word(blk, off + UFDExt) == 0)
                {
                    continue;
                }

                // The date word also carries the contiguous flag in its top bit.
                ushort date = Word(blk, off + UFDDate);
                string ext = Radix50(Word(blk, off + UFDExt)).TrimEnd();
                DOS11File file = new DOS11File(this)
                {
                    Name = Radix50(Word(blk, off + UFDName1), Word(blk, off + UFDName2)).TrimEnd(),
                    Extension = ext.Length > 0 ? "." + ext : string.Empty,
                    Version = string.Empty,
                    CreationDateTime = new WDateTime { Date = DOS11Date.Decode(date, informator), Time = WTime.ZeroTime },
                    IsPermanent = true,
                    IsContiguous = (date & ContiguousFlag) != 0,
                    ProtectionCode = (byte)Word(blk, off + UFDProt)
                };
                // The UFD entry's start block and block count drive how the data is read.
                ParseFileData(file, Word(blk, off + UFDStart), Word(blk, off + UFDLength));

                // CheckDoubles runs before the file is linked to its UFD and added to Files.
                BFileSystem.CheckDoubles(ufd, file);
                ufd.Files.Add(file);
                file.Directories.Add(ufd);
                Files.Add(file);
            }
        }
    }

    private void ParseFileData(DOS11File file, ushort start, ushort length)
    {
        BFixedBlocksSizeStream s = new BFixedBlocksSizeStream { Type = Stream.Data };
        string owner = $"{file.FileName}";
        if (file.IsContiguous)
        {
            // The run is clamped to the blocks the image holds; a start past the end gives 0
            // blocks.
            long count = Math.Max(0, Math.Min(length, MyImage.BlocksCount - start));
            s.Data = new FixedSizeBlocksImage(MyImage.BlkGetBlocks(start, count));
            for (long blk = start; blk < start + count; blk++)
            {
                file.BlockList.BlockNums.Add((ushort)blk);
                BlockDesc.Set(blk, owner);
            }
        }
        else
        {
            // The buffer is sized for the stated length, for example 3 blocks × 510 = 1530 bytes,
            // and is trimmed to pos if the chain ends early.
            byte[] data = new byte[length * LinkedDataSize];
            long pos = 0;
            // The walk stops at a zero link, a block outside the image, or once the stated block
            // count is reached, which also ends any looping chain.
            for (ushort blk = start; blk != 0 && blk < MyImage.BlocksCount && file.BlockList.Count < length;)
            {
                file.BlockList.BlockNums.Add(blk);
                BlockDesc.Set(blk, owner);
                Array.Copy(MyImage.BlkGetBytes(blk, 2, LinkedDataSize), 0, data, pos, LinkedDataSize);
                pos += LinkedDataSize;
                ushort next = Word(blk, 0);
                next.ConvertReverseBlockNum(deviceInfo.HasReverseIO);
                blk = next;
            }

            Array.Resize(ref data, (int)pos);
            s.Data = new FixedSizeBlocksImage(data);
        }

        // BlkCount is the number of blocks actually read, which can be smaller than the length in
        // the UFD entry.
        s.BlkNum = start;
        s.BlkCount = file.BlockList.Count;
        s.IsValid = true;
        file.DataStream = s;
    }

    private void Parse(BFixedBlocksSizeStream stream, List<long> blocks)
    {
        // Whole blocks are joined in list order; an empty list gives empty data.
        byte[] data = new byte[blocks.Count * fsInfo.BlockSize];
        for (int i = 0; i < blocks.Count; i++)
        {
            Array.Copy(MyImage.BlkGetBlocks(blocks[i], 1), 0, data, i * fsInfo.BlockSize, fsInfo.BlockSize);
        }

        stream.Data = new FixedSizeBlocksImage(data);
    }

    /// <summary>
    /// Блоки монитора: от первого блока монитора до конца предраспределённой области, кроме блоков MFD, UFD и карты.
    /// </summary>
    private List<long> MonitorBlocks()
    {
        List<long> blocks = new List<long>();
        // Monitor blocks run from the first monitor block to the end of the preallocated area,
        // skipping system blocks and the boot block. On DOS-11 the list is empty.
        for (long blk = fsInfo.MonitorFirstBlock; HasMonitor && blk < fsInfo.PreallocatedBlocks && blk < BlocksCount; blk++)
        {
            if (!systemBlocks.Contains(blk) && blk != fsInfo.BootBlockN)
            {
                blocks.Add(blk);
            }
        }

        return blocks;
    }

    private void MarkFilestreamsAsChanged()
    {
        // Without change flags nothing is marked, and every file keeps its current state.
        if (ChangedData.IsNull())
            return;

        // The structure counts as changed when the MFD1 block is flagged.
        isStructChanged = fsInfo.MFD1 < ChangedData.Length && ChangedData.Get(fsInfo.MFD1);
        for (int i = 0; i < Files.Count; i++)
        {
            DOS11File file = Files[i];
            file.IsChanged = false;
            for (int b = 0; b < file.BlockList.Count; b++)
            {
                // A file counts as changed if any of its blocks is flagged; blocks past the flag
                // array are ignored.
                file.IsChanged |= file.BlockList.BlockNums[b] < ChangedData.Length && ChangedData.Get(file.BlockList.BlockNums[b]);
            }

            file.DataStream.IsChanged = file.IsChanged;
        }
    }

    #endregion

    #region Запись

    private UserFilesDirectory SearchOrAddUFD(string directoryName)
    {
        // The single-block XXDP MFD has one UFD with an empty name, so any directory name maps to
        // it.
        if (IsSingleBlockMFD)
        {
            directoryName = string.Empty;
        }
        else
        {
            // Empty names, and names for which IsNotNamedAndNotZeroZero is false, fall back to
            // [1,1]; the rest are normalised through UIC.
            directoryName = new UIC(directoryName.IsNotNullOrEmpty() && UserFilesDirectory.IsNotNamedAndNotZeroZero(directoryName) ? directoryName : DefaultUIC).UserIdentificationCode;
        }

        for (int i = 0; i < MFD.Directories.Count; i++)
        {
            // An existing UFD is reused when its full or simple name matches under IsCIEQ.
            if (MFD.Directories[i].DirectoryName.IsCIEQ(directoryName) || MFD.Directories[i].SimpleDirectoryName.IsCIEQ(directoryName))
            {
                return (UserFilesDirectory)MFD.Directories[i];
            }
        }

        // A new UFD is appended, so it gets an MFD2 entry after the existing ones.
        UserFilesDirectory dir = IsSingleBlockMFD ? new UserFilesDirectory(this) : new UserFilesDirectory(this, new UIC(directoryName));
        MFD.Directories.Add(dir);
        return dir;
    }

    private StatusCode AddFile(UserFilesDirectory dir, string hostFileName, WDateTime date, bool isContiguous, byte protectionCode, byte[] data)
    {
        // The name is upper-cased and cut to 6.3. Names that are empty, hold non-Radix-50
        // characters, or contain a space, dot or % are refused.
        WindowsFSUtils.Utils.FileNameFromHost(hostFileName.ToUpperInvariant(), 6, 3, out string fileName, out string fileExtension);
        if (fileName.IsNullOrEmpty() || !IsRadix50(fileName + fileExtension.TrimStart('.')))
        {
            return informator.Set(StatusCode.FileSystemFormatError, $"Illegal DOS-11 file name \"{hostFileName}\"");
        }

        // A missing or bad date becomes the current date. The year is clamped, so 1965 becomes
        // 1970, and years past the DOS-11 limit become the limit.
        WDate fileDate = date.IsNotNull() && date.Date.IsNotNull() && date.Date.IsDateGood ? date.Date : WDate.Now;
        fileDate = new WDate { Year = Math.Clamp(fileDate.Year, 1970u, (uint)DOS11Date.DOS11DateOverflowYear), Month = fileDate.Month, Day = fileDate.Day };

        DOS11File file = new DOS11File(this)
        {
            Name = fileName,
            Extension = fileExtension,
            Version = string.Empty,
            CreationDateTime = new WDateTime { Date = fileDate, Time = WTime.ZeroTime },
            IsPermanent = true,
            IsContiguous = isContiguous || contiguousNames.Contains(fileName + fileExtension),
            ProtectionCode = protectionCode,
            DataStream = new BFixedBlocksSizeStream { Type = Stream.Data, Data = new FixedSizeBlocksImage(data), IsValid = true, IsChanged = true }
        };

        BFileSystem.CheckDoubles(dir, file);
        dir.Files.Add(file);
        file.Directories.Add(dir);
        Files.Add(file);
        // A new file changes the directory structure, and this flag is passed on when metafile
        // text is rendered.
        isStructChanged = true;

        return StatusCode.OK;
    }

    /// <summary>
    /// Размещение: системные блоки, UFD, монитор и файлы в битовой карте.
    /// </summary>
    private StatusCode Layout(out List<long> monitorBlocks)
    {
        // Layout rebuilds the bitmap, system block set and UFD block map from scratch and marks
        // every preallocated block as used. Nothing is written to the image here.
        StatusCode stc;
        monitorBlocks = new List<long>();
        bitMap = new DOS11BitMapList();
        systemBlocks = new HashSet<long>();
        ufdBlocks = new Dictionary<UserFilesDirectory, List<ushort>>();

        for (long blk = 0; blk < fsInfo.PreallocatedBlocks && blk < BlocksCount; blk++)
        {
            SetUsed(blk);
        }

        // MFD2 is a system block only when the volume uses the multi-block MFD layout.
        systemBlocks.Add(fsInfo.MFD1);
        if (!IsSingleBlockMFD)
        {
            systemBlocks.Add(fsInfo.MFD2);
        }

        for (int i = 0; i < fsInfo.BitmapsBlocksCount; i++)
        {
            systemBlocks.Add(fsInfo.BitmapFirstBlockN + i);
            bitMap.BlockList.BlockNums.Add((ushort)(fsInfo.BitmapFirstBlockN + i));
        }

        List<ushort> preallocatedUFD = new List<ushort>();
        for (int i = 0; i < fsInfo.UFDBlocksCount; i++)
        {
            systemBlocks.Add(fsInfo.UFDFirstBlockN + i);
            preallocatedUFD.Add((ushort)(fsInfo.UFDFirstBlockN + i));
        }

        // Every fixed structure block must lie inside the volume; otherwise layout stops with an
        // overflow.
        long lastSystemBlock = systemBlocks.Max();
        if (lastSystemBlock >= BlocksCount)
        {
            return informator.Set(StatusCode.FileSystemOverflow, $"Volume is full: no room for the MFD, bitmap and UFD blocks up to block {lastSystemBlock} ({BlocksCount} blocks)");
        }

        foreach (long blk in systemBlocks)
        {
            SetUsed(blk);
        }

        // At least one UFD must exist, because RenderMFD reads Directories[0].
        if (MFD.Directories.Count == 0)
        {
            SearchOrAddUFD(null);
        }

        for (int i = 0; i < MFD.Directories.Count; i++)
        {
            UserFilesDirectory dir = (UserFilesDirectory)MFD.Directories[i];
            // Only the first UFD gets the preallocated UFD blocks. Each UFD needs at least one
            // block: 30 files at 28 per block need 2, so one more block is appended to a single
            // preallocated block.
            List<ushort> blocks = i == 0 ? preallocatedUFD : new List<ushort>();
            long needed = Math.Max(1, (dir.Files.Count + UFDEntriesPerBlock - 1) / UFDEntriesPerBlock);
            if (blocks.Count < needed)
            {
                stc = AllocateBlocks($"UFD {dir.DirectoryName}", needed, false, blocks);
                if (stc != StatusCode.OK)
                {
                    return stc;
                }
            }

            ufdBlocks[dir] = blocks;
        }

        for (int i = 0; i < Files.Count; i++)
        {
            DOS11File file = Files[i];
            long size = file.DataStream.IsNotNull() ? file.DataStream.Data.Length : 0;
            // Linked storage holds 2 fewer bytes per block, so 1024 bytes need two 512-byte blocks
            // when contiguous but three 510-byte payloads when linked.
            long count = file.IsContiguous ? FixedSizeBlocksImage.NeededBlocks(size, fsInfo.BlockSize) : FixedSizeBlocksImage.NeededBlocks(size, LinkedDataSize);
            file.BlockList = new DOS11BlockList();
            stc = AllocateBlocks($"{file.Directories[0].DirectoryName}{file.FileName}", count, file.IsContiguous, file.BlockList.BlockNums);
            if (stc != StatusCode.OK)
            {
                return stc;
            }
        }

        // The monitor area lies inside the preallocated blocks already marked used, so files never
        // take it. An oversized monitor stops rendering here.
        monitorBlocks = MonitorBlocks();
        if (monitor.Data.IsNotNull() && monitor.Data.Length > monitorBlocks.Count * fsInfo.BlockSize)
        {
            return informator.Set(StatusCode.FileSystemOverflow, $"Monitor too big, has {monitor.Data.Length} bytes, max {monitorBlocks.Count * fsInfo.BlockSize}");
        }

        return StatusCode.OK;
    }

    /// <summary>
    /// Writes at most one block per listed block; the last block may be partial.
    /// </summary>
    private void Render(BFixedBlocksSizeStream stream, List<long> blocks)
    {
        byte[] data = stream.Data.ToArray();
        for (int i = 0; i < blocks.Count && i * fsInfo.BlockSize < data.Length; i++)
        {
            long len = Math.Min(fsInfo.BlockSize, data.Length - i * fsInfo.BlockSize);
            MyImage.BlkPutBytes(blocks[i], 0, data[(int)(i * fsInfo.BlockSize)..(int)(i * fsInfo.BlockSize + len)]);
        }
    }

    private void RenderMFD()
    {
        // The first UFD's block list is the one the MFD points to.
        ushort mfd1 = fsInfo.MFD1;
        List<ushort> firstUFD = ufdBlocks[(UserFilesDirectory)MFD.Directories[0]];
        if (IsSingleBlockMFD)
        {
            // The single XXDP block records UFD start and count, bitmap start and count, its own
            // number, volume size, preallocated count, interleave and monitor start.
            MyImage.BlkPutWordByWordOffset(mfd1, XXMFDUfdStart, firstUFD[0]);
            MyImage.BlkPutWordByWordOffset(mfd1, XXMFDUfdCount, (ushort)firstUFD.Count);
            MyImage.BlkPutWordByWordOffset(mfd1, XXMFDBitmapStart, fsInfo.BitmapFirstBlockN);
            MyImage.BlkPutWordByWordOffset(mfd1, XXMFDBitmapCount, fsInfo.BitmapsBlocksCount);
            MyImage.BlkPutWordByWordOffset(mfd1, XXMFDSelf, mfd1);
            MyImage.BlkPutWordByWordOffset(mfd1, XXMFDBlocks, (ushort)BlocksCount);
            MyImage.BlkPutWordByWordOffset(mfd1, XXMFDPreallocated, fsInfo.PreallocatedBlocks);
            MyImage.BlkPutWordByWordOffset(mfd1, XXMFDInterleave, fsInfo.Interleave);
            MyImage.BlkPutWordByWordOffset(mfd1, XXMFDMonitor, fsInfo.MonitorFirstBlock);
            return;
        }

        // MFD1 holds the MFD2 link, the interleave, the first bitmap block, and from word 3 the
        // full list of bitmap blocks.
        MyImage.BlkPutWordByWordOffset(mfd1, 0, (ushort)fsInfo.MFD2);
        MyImage.BlkPutWordByWordOffset(mfd1, 1, fsInfo.Interleave);
        MyImage.BlkPutWordByWordOffset(mfd1, 2, fsInfo.BitmapFirstBlockN);
        for (int i = 0; i < bitMap.BlockList.Count; i++)
        {
            MyImage.BlkPutWordByWordOffset(mfd1, 3 + i, bitMap.BlockList.BlockNums[i]);
        }

        for (int i = 0; i < MFD.Directories.Count; i++)
        {
            UserFilesDirectory dir = (UserFilesDirectory)MFD.Directories[i];
            // Entry i starts after the link word at 1 + 4i and holds the UIC, the first UFD block
            // and the UFD entry size; the fourth word is not written.
            int off = 1 + i * MFDEntryWordCount;
            MyImage.BlkPutWordByWordOffset(fsInfo.MFD2, off, (ushort)dir.UIC);
            MyImage.BlkPutWordByWordOffset(fsInfo.MFD2, off + 1, ufdBlocks[dir][0]);
            MyImage.BlkPutWordByWordOffset(fsInfo.MFD2, off + 2, DOS11Consts.DOS11_UFD_ENTRY_WORDCOUNT);
        }
    }

    private void RenderUFDs()
    {
        foreach (UserFilesDirectory dir in MFD.Directories)
        {
            List<ushort> blocks = ufdBlocks[dir];
            for (int i = 0; i < blocks.Count; i++)
            {
                // Each UFD block links to the next block in its list, and the last one gets 0.
                MyImage.BlkPutWordByWordOffset(blocks[i], 0, i + 1 < blocks.Count ? blocks[i + 1] : (ushort)0);
            }

            for (int fileidx = 0; fileidx < dir.Files.Count; fileidx++)
            {
                DOS11File f = (DOS11File)dir.Files[fileidx];
                // File k goes into block k / entries-per-block at slot k % entries-per-block; with
                // 28 per block, file 30 is slot 2 of the second block.
                ushort blk = blocks[fileidx / UFDEntriesPerBlock];
                int off = 1 + (fileidx % UFDEntriesPerBlock) * DOS11Consts.DOS11_UFD_ENTRY_WORDCOUNT;
                List<ushort> fileBlocks = f.BlockList.BlockNums;
                // The name is padded to 6 characters and split into two Radix-50 triplets.
                string name = f.Name.PadRight(6);
                MyImage.BlkPutWordByWordOffset(blk, off + UFDName1, Converters.Rad50Encode(name[..3]));
                MyImage.BlkPutWordByWordOffset(blk, off + UFDName2, Converters.Rad50Encode(name[3..6]));
                MyImage.BlkPutWordByWordOffset(blk, off + UFDExt, Converters.Rad50Encode(f.Extension.TrimStart('.')));
                // The contiguous flag is OR-ed into the encoded date, matching how Parse reads it.
                MyImage.BlkPutWordByWordOffset(blk, off + UFDDate, (ushort)(DOS11Date.Encode(f.CreationDateTime.Date) | (f.IsContiguous ? ContiguousFlag : 0)));
                MyImage.BlkPutWordByWordOffset(blk, off + UFDUsage, 0);
                // Start, block count and last block are written as 0 when the file has no blocks.
                MyImage.BlkPutWordByWordOffset(blk, off + UFDStart, fileBlocks.Count > 0 ? fileBlocks[0] : (ushort)0);
                MyImage.BlkPutWordByWordOffset(blk, off + UFDLength, (ushort)fileBlocks.Count);
                MyImage.BlkPutWordByWordOffset(blk, off + UFDLast, fileBlocks.Count > 0 ? fileBlocks[^1] : (ushort)0);
                MyImage.BlkPutWordByWordOffset(blk, off + UFDProt, f.ProtectionCode);
            }
        }
    }

    private void RenderBitmap()
    {
        // Each map block begins with a 4-word header (link, 1-based map number, words per map,
        // first map block) followed by the map words.
        int words = DOS11Consts.DOS11_BITMAP_WORDS_PER_MAP;
        for (int map = 0; map < bitMap.BlockList.Count; map++)
        {
            ushort blk = bitMap.BlockList.BlockNums[map];
            MyImage.BlkPutWordByWordOffset(blk, 0, map + 1 < bitMap.BlockList.Count ? bitMap.BlockList.BlockNums[map + 1] : (ushort)0);
            MyImage.BlkPutWordByWordOffset(blk, 1, (ushort)(map + 1));
            MyImage.BlkPutWordByWordOffset(blk, 2, (ushort)words);
            MyImage.BlkPutWordByWordOffset(blk, 3, bitMap.BlockList.BlockNums[0]);
            for (int word = 0; word < words; word++)
            {
                ushort value = 0;
                for (int bit = 0; bit < 16; bit++)
                {
                    // Bit 3 of word 2 in map 1 stands for block (1×words + 2)×16 + 3.
                    long b = ((long)map * words + word) * 16 + bit;
                    // Bits past the volume end stay clear.
                    if (b < BlocksCount && !IsFree(b))
                    {
                        value |= (ushort)(1 << bit);
                    }
                }

                MyImage.BlkPutWordByWordOffset(blk, BitmapHeaderWordCount + word, value);
            }
        }
    }

    private void RenderFileData()
    {
        for (int i = 0; i < Files.Count; i++)
        {
            DOS11File file = Files[i];
            List<ushort> blocks = file.BlockList.BlockNums;
            byte[] data = file.DataStream.IsNotNull() ? file.DataStream.Data.ToArray() : Array.Empty<byte>();
            // Contiguous blocks take full block-size chunks; linked blocks take chunks 2 bytes
            // shorter to leave room for the link.
            int chunk = file.IsContiguous ? (int)fsInfo.BlockSize : LinkedDataSize;
            for (int b = 0; b < blocks.Count; b++)
            {
                int from = b * chunk;
                // Slicing stops at the end of the data, so the last chunk may be short or empty.
                byte[] part = data[from..Math.Min(data.Length, from + chunk)];
                if (file.IsContiguous)
                {
                    MyImage.BlkPutBytes(blocks[b], 0, part);
                }
                else
                {
                    // Each linked block's first word points to the next block of the file, and the
                    // last one gets 0.
                    MyImage.BlkPutWordByWordOffset(blocks[b], 0, b + 1 < blocks.Count ? blocks[b + 1] : (ushort)0);
                    MyImage.BlkPutBytes(blocks[b], 2, part);
                }
            }

            // The stream's block position is updated to match the new layout.
            file.DataStream.BlkNum = blocks.Count > 0 ? blocks[0] : 0;
            file.DataStream.BlkCount = blocks.Count;
        }
    }

    #endregion

    #region Метафайлы

    private List<string> MetaInfoLines()
    {
        List<string> strings = new List<string>(Files.Count);
        for (int i = 0; i < Files.Count; i++)
        {
            DOS11File file = Files[i];
            // One line per file as File[i]=dir+name, with ",contiguous" for contiguous files;
            // Put(BFile) reads this format back.
            strings.Add($"File[{i}]={file.Directories[0].DirectoryName}{file.FileName}{(file.IsContiguous ? "," + ContiguousMark : string.Empty)}");
        }

        return strings;
    }

    private List<string> VolumeInfoLines(MetaFile outFile)
    {
        List<string> strings = new List<string>(Files.Count);
        strings.Add($"# {outFile.FileName} - info about {FileSystem.GetName()} volume on {deviceInfo.DeviceName} device.");
        strings.Add($"# Produced by {GetType().Name}");
        strings.Add(string.Empty);
        using (StringWriter sw = new StringWriter())
        {
            DiagDir(sw);
            // The DiagDir output is included without its blank lines, followed by the per-block
            // owner map.
            strings.AddRange(sw.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        strings.Add(string.Empty);
        BlockDesc.Render(strings, BadBlocks);
        return strings;
    }

    #endregion

    #region Вспомогательные

    private static string Radix50(params ushort[] words) => Converters.Radix50(new SmartArray<ushort>(words));

    /// <summary>
    /// Beyond the Radix-50 check, space, dot and % are refused, since none may appear inside a name
    /// or extension.
    /// </summary>
    private static bool IsRadix50(string s) => Converters.IsRadix50(s) && s.IndexOfAny(new[] { ' ', '.', '%' }) < 0;

    #endregion
}
