/*
 * Reads and writes an RT-11 volume image. Parse reads the boot block, monitor blocks and home
 * block, follows the chain of directory segments to build the Files list, and then loads each
 * file's prefix and data streams. Put adds host files as streams, or as meta-files. Before each
 * addition it checks free space with CalcBlockUsage. Render clears the image, has Layout place the
 * files one after another after the directory, and writes the boot block, monitor, home block,
 * directory and file data in that order. The home-block fields, the directory fields and the block
 * totals are shared by these paths and are reset by Init.
 */
using System.IO;
using System.Text;
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.DEC.OS.PDP11.RT11;
using Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Support.SupportLibs;
using Ru.RenleRen.Types;
using WindowsFSUtils = Ru.RenleRen.Windows.WindowsFSUtils;
using Stream = Ru.RenleRen.Common.FS.Stream;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// Файловая система RT-11: блок 0 - загрузчик, блок 1 - хом-блок, блоки 2-5 - монитор,
/// далее сегменты каталога по 2 блока и непрерывные файлы.
/// </summary>
public class RT11FileSystem : ImageBasedFileSystem
{
    /// <summary>
    /// Upper limit for the extra bytes per directory entry. It is checked against a parsed segment
    /// header and against each incoming DirectoryExtension stream.
    /// </summary>
    public const int MaxDirectoryExtensionBytesCount = 238;
    /// <summary>
    /// Limit on directory segments, applied when parsing and when CalcBlockUsage sizes a new
    /// directory.
    /// </summary>
    public const int MaxDirectorySegmentCount = 31;
    private const ushort RT11_BLOCKSIZE = RT11Definitions.RT11BlockSize;
    private const long RT11_MAX_BLOCKCOUNT = RT11Definitions.RT11MaxBlockCount;
    private const int HomeBlockN = 1;
    private const int MonitorFirstBlockN = 2;
    private const int MonitorBlocksCount = 4;
    /// <summary>
    /// Each segment starts with a header of this many bytes, followed by entries of
    /// DirectoryEntrySize plus extraBytes bytes.
    /// </summary>
    private const int DirectoryHeaderSize = 10;
    private const int DirectoryEntrySize = 14;
    // свободные места в сегменте (с признаком конца сегмента) для работы монитора RT-11
    private const int SpareEntriesPerSegment = 3;
    /// <summary>
    /// Returned by FileOrder: the volume-info, boot-block and monitor meta-file name patterns, in
    /// that order.
    /// </summary>
    private static readonly string[] RT11FileOrder = {MetaFiles.Get(MetaFileTypes.VolumeInfo).RegExpressionName,
                                                      MetaFiles.Get(MetaFileTypes.BootBlock).RegExpressionName,
                                                      MetaFiles.Get(MetaFileTypes.Monitor).RegExpressionName };
    /// <summary>
    /// Labels for each volume block (boot, home, monitor, directory, file name), filled while
    /// parsing and written into the volume-info text.
    /// </summary>
    private BlocksInfo BlockDesc;

    /// <summary>
    /// Supplies the device block size and device name. Init divides by its BlockSize, so it must be
    /// set before Init runs.
    /// </summary>
    private readonly BlockDeviceInfo deviceInfo;
    private readonly RT11FSInfo fsInfo;

    /// <summary>
    /// True when the home block or any directory block was flagged as changed. It is passed to
    /// every RenderText call for the text meta-files.
    /// </summary>
    private bool isStructChanged;
    /// <summary>
    /// These two streams hold blocks 0 and 2..5. PutMetaFile can replace the objects, and Get hands
    /// the same objects to the boot and monitor meta-files.
    /// </summary>
    private BFixedBlocksSizeStream bootBlock;
    private BFixedBlocksSizeStream monitor;

    // Хом-блок
    private ushort clusterSize;
    /// <summary>
    /// Starts from the device default and is replaced by the home block value when that value is
    /// non-zero. SegmentOffset, Layout and the change check all count from it.
    /// </summary>
    private ushort firstDirectoryBlockN;
    /// <summary>
    /// Home-block text fields. Init sets defaults, ParseHomeBlock reads them from the image, and
    /// ParseVolumeInfo reads them from a volume-info meta-file.
    /// </summary>
    private string systemVersion;
    private string volumeId;
    private string ownerName;
    private string systemId;

    // Каталог
    private ushort directorySegmentCount;
    /// <summary>
    /// Number of segments actually in use. RenderDirectory links segments 1..highestSegment and
    /// ends the chain there with 0.
    /// </summary>
    private ushort highestSegment;
    /// <summary>
    /// Extra bytes appended to every directory entry. Layout sets it to the longest extension
    /// stream, rounded up to even.
    /// </summary>
    private ushort extraBytes;
    /// <summary>
    /// First block of the file area. RenderDirectory uses it to place the trailing free-space
    /// entry.
    /// </summary>
    private ushort fileSpaceBlockNum;

    /// <summary>
    /// Totals shown by Dir. ParseDirectory recomputes them, and so does CalcBlockUsage when isTest
    /// is false.
    /// </summary>
    private long usedFileBlocks;
    private long freeBlocks;
    /// <summary>
    /// The only real directory. Every RT11File is added to it, and Get also creates meta
    /// directories beneath it.
    /// </summary>
    private BDirectory MFD;
    /// <summary>
    /// The order of this list is both the directory entry order and the on-disk layout order.
    /// </summary>
    private List<RT11File> Files;

    public override FileSystem FileSystem => FileSystem.RT11;

    public override Stream Streams => Stream.Data | Stream.Prefix | Stream.DirectoryExtension;

    /// <summary>
    /// Counts only volume files; meta-files are reached through negative indices in Get.
    /// </summary>
    public override int FilesCount => Files.Count;

    public RT11FileSystem(IInformator pInformator, RT11FSInfo pFSInfo, bool pIsReadonly, BlocksImage pImageData,
        BoolArray pChangedBlocks, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
        : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
    {
        // Parent may look the device up on demand through RT11FSInfo.
        deviceInfo = pFSInfo.Parent;
        fsInfo = pFSInfo;
        // Sets the image block size before Init, because Init reads MyImage.BlocksCount.
        MyImage.SetBlockSize(fsInfo.BlockSize);

        // The streams are created once here. Init only re-initialises them, so the same objects
        // survive a Parse or a Zero.
        bootBlock = new BFixedBlocksSizeStream();
        monitor = new BFixedBlocksSizeStream();

        Init();
    }

    /// <summary>
    /// Returns all state to the values of an empty volume. The constructor, Parse and Zero each
    /// call it first, so nothing from a previous volume remains.
    /// </summary>
    public override void Init()
    {
        // The second argument is the number of device blocks per file-system block. For example, a
        // 512-byte file-system block over 128-byte device blocks gives 4.
        BlockDesc = new BlocksInfo(MyImage.BlocksCount, (int)(fsInfo.BlockSize / deviceInfo.BlockSize), deviceInfo);

        // BlocksCount is the usable block count of the image, capped at RT11_MAX_BLOCKCOUNT. Zero
        // means the device size is unknown.
        if (BlocksCount == 0)
        {
            informator.Fatal($"RT11FileSystem.Init(): RT-11 blockcount for device {deviceInfo.DeviceName} not yet defined!");
        }

        bootBlock.Init();
        bootBlock.Type = Stream.Fixed;
        monitor.Init();
        monitor.Type = Stream.Fixed;

        // Default home-block and directory values, which Render writes when a volume is created by
        // Zero.
        clusterSize = 1;
        firstDirectoryBlockN = fsInfo.FirstDirectoryBlockN;
        systemVersion = "V05";
        volumeId = "RT11A";
        ownerName = string.Empty;
        systemId = "DECRT11A";
        directorySegmentCount = fsInfo.DirectorySegmentCount;
        highestSegment = 1;
        extraBytes = 0;
        fileSpaceBlockNum = 0;
        usedFileBlocks = 0;
        freeBlocks = 0;

        // An empty name marks the root. Put(BFile) accepts files whose directory name is empty.
        MFD = new BDirectory(this, string.Empty);
        Files = new List<RT11File>();
        isStructChanged = false;
    }

    public override void Destroy()
    {
        BlockDesc = null;
        MFD = null;
        Files = null;
    }

    /// <summary>
    /// Steps, in order: Init, boot block 0, label home block 1, monitor blocks, home block,
    /// directory chain, file contents, change flags. Later steps depend on values set by earlier
    /// ones.
    /// </summary>
    public override StatusCode Parse()
    {
        Init();

        Parse(bootBlock, 0, 1);
        BlockDesc.Set(0, "$PrimaryBootloader");
        BlockDesc.Set(HomeBlockN, "$HomeBlock");
        Parse(monitor, MonitorFirstBlockN, MonitorBlocksCount);
        for (int i = MonitorFirstBlockN; i < MonitorFirstBlockN + MonitorBlocksCount; i++)
        {
            BlockDesc.Set(i, "$Monitor");
        }

        // Must run before ParseDirectory, because the home block can move firstDirectoryBlockN,
        // which sets every segment offset.
        ParseHomeBlock();

        StatusCode stc = ParseDirectory();
        if (stc != StatusCode.OK)
        {
            // informator.Set has already recorded the failure, so its code is returned. Files
            // found before the error stay in the list.
            return informator.ErrorCode;
        }
        for (int fileNum = 0; fileNum < Files.Count; fileNum++)
        {
            ParseFileData(Files[fileNum]);
        }

        // Runs last because it needs each file's StartBlock, its prefix and data streams, and the
        // directory extent.
        MarkFilestreamsAsChanged();

        return StatusCode.OK;
    }

    /// <summary>
    /// Builds an empty volume by resetting state and rendering it. The result holds only the
    /// free-space entry and the home block.
    /// </summary>
    public override StatusCode Zero()
    {
        Init();
        return Render();
    }

    /// <summary>
    /// Negative indices give a meta-file built on request from the current state. Indices
    /// 0..Files.Count-1 give volume files. Any other index gives null.
    /// </summary>
    public override BFile Get(int fileIdx)
    {
        BFile file = null;
        if (fileIdx < 0)
        {
            MetaFileDescription desc = MetaFiles.Get(fileIdx);
            if (desc.IsNotNull())
            {
                // The meta-file goes into its own subdirectory of MFD, which is found or created
                // there.
                BDirectory metaDir = MFD.SearchOrAddDirectory(this, desc.DirectoryName);
                MetaFile newbFile = new MetaFile(this, desc.Type)
                {
                    Name = desc.FileName,
                    Extension = desc.ExtensionName
                };
                _ = newbFile.Directories.Add(metaDir);
                if (desc.Type == MetaFileTypes.MetaInfo)
                {
                    // Text meta-files are generated from the current state on each call, so they
                    // reflect the latest parse or put.
                    newbFile.IsFixed = true;
                    RenderMetaInfo(newbFile);
                }
                else if (desc.Type == MetaFileTypes.OrderInfo)
                {
                    newbFile.IsFixed = true;
                    RenderOrderInfo(newbFile);
                }
                else if (desc.Type == MetaFileTypes.VolumeInfo)
                {
                    newbFile.IsFixed = true;
                    RenderVolumeInfo(newbFile);
                }
                else if (desc.Type == MetaFileTypes.BootBlock)
                {
                    // Boot and monitor meta-files share the live stream objects, so changes to
                    // their data reach the image at the next Render.
                    newbFile.IsFixed = false;
                    newbFile.FixedDataStream = bootBlock;
                    newbFile.FixedDataStream.IsValid = true;
                }
                else if (desc.Type == MetaFileTypes.Monitor)
                {
                    newbFile.IsFixed = false;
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

    /// <summary>
    /// Handles one host file. Names recognised as meta-files are routed to PutMetaFile. Otherwise
    /// the host extension chooses the stream type.
    /// </summary>
    public override StatusCode Put(string hostFileName, DateTime hostFileDate, bool isReadonly, byte[] data)
    {
        string hostName = Path.GetFileName(hostFileName);
        int metaFileNum = MetaFiles.CheckAndCreate(hostName, this, data, out MetaFile metaFile);
        // A positive number means the name matched a meta-file and metaFile was created from data.
        if (metaFileNum > 0)
        {
            return PutMetaFile(metaFile);
        }

        Stream desttype = Path.GetExtension(hostName).GetStreamType();
        // For a prefix or directory-extension stream, the stream suffix is removed. What remains
        // names the same volume file as its data stream.
        if (desttype != Stream.Data)
        {
            hostName = Path.GetFileNameWithoutExtension(hostName);
        }
        return PutStream(hostName, WDateTime.Convert(hostFileDate), isReadonly, desttype, data);
    }

    public override StatusCode Put(BFile file)
    {
        // A file whose only directory is the meta or lost-and-found directory is a system file,
        // not a volume file.
        bool isSystem = (file.Directories.Count == 1) && (file.Directories[0].IsMetaDirectory || file.Directories[0].IsLostAndFoundDirectory);
        bool isAnyOtherDir = false;
        if (!isSystem)
            for (int dirNum = 0; !isAnyOtherDir && (dirNum < file.Directories.Count); dirNum++)
            {
                BDirectory dir = file.Directories[dirNum];
                // Becomes true as soon as any directory is a meta, lost-and-found or unnamed
                // (root) one. The file can then be stored under the flat RT-11 root.
                isAnyOtherDir |= dir.IsMetaDirectory || dir.IsLostAndFoundDirectory || dir.DirectoryName.IsNullOrEmpty();
            }

        if (isSystem)
        {
            if (file.Directories[0].IsMetaDirectory)
            {
                if (!(file is MetaFile metaFile))
                {
                    throw new InvalidDataException(file.FullName);
                }
                return PutMetaFile(metaFile);
            }
            // Lost-and-found files are accepted but not stored.
            return StatusCode.OK;
        }
        // Every directory of the file is a named subdirectory, which a flat RT-11 volume cannot
        // hold.
        if (!isAnyOtherDir)
        {
            informator.Error($"RT11FileSystem does not support directories {file.FullName}");
            return informator.Set(StatusCode.FileSystemNotSupportedFeature, $"RT11FileSystem does not support directories {file.FullName}");
        }

        foreach (BFileStream stream in file.Streams)
        {
            // Stream types without an external name are stored as Data.
            Stream desttype = stream.Type.GetExternalName().IsNullOrEmpty() ? Stream.Data : stream.Type;
            // A stream with no data becomes an empty stream, so the file still gets a directory
            // entry.
            byte[] data = stream.Data.IsNotNull() ? stream.Data.ToArray() : EmptyArray<byte>.Value;
            // дата файла хоста - время последней записи (его и ставит WinFS при выгрузке), у файлов томов - дата создания
            StatusCode stc = PutStream(file.FileName, file.ModifyDateTime ?? file.CreationDateTime, file.IsReadonly, desttype, data);
            if (stc != StatusCode.OK)
            {
                return stc;
            }
        }
        return StatusCode.OK;
    }

    public override void SortFiles()
    {
        // Reorders Files according to the OrderInfo meta-file, if one was given. The layout then
        // follows that order.
        _ = FileSort.SortFiles(MyMetaFiles[(int)MetaFileTypes.OrderInfo], Files);
    }

    public override StatusCode Render()
    {
        StatusCode stc;

        SortFiles();

        // Clears the whole image, so areas not rendered below (unused segments, free space) end up
        // zero.
        MyImage.Bytes.Set(0);

        // Must come before RenderDirectory and RenderFileData. It sets extraBytes, the segment
        // counts, the totals and each file's StartBlock.
        stc = Layout();
        if (stc != StatusCode.OK)
        {
            return informator.ErrorCode;
        }

        // A missing boot block or monitor leaves those blocks zero.
        if (bootBlock.Data.IsNotNull())
        {
            Render(bootBlock, 0);
        }
        if (monitor.Data.IsNotNull())
        {
            Render(monitor, MonitorFirstBlockN);
        }

        RenderHomeBlock();

        stc = RenderDirectory();
        if (stc != StatusCode.OK)
        {
            return informator.ErrorCode;
        }

        RenderFileData();
        // Patch always returns OK, so its result is ignored.
        _ = Patch();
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

    public override bool IsWideListingNeeded => false;

    public override void DiagDir(TextWriter stream)
    {
        stream.WriteLine($" Volume ID: {volumeId}, owner: {ownerName}, system: {systemId} {systemVersion}");
        // Adds the home-block and directory-header values to the plain listing.
        stream.WriteLine($" {directorySegmentCount} directory segments at block {firstDirectoryBlockN}, highest in use {highestSegment}, {extraBytes} extra bytes per entry");
        Dir(stream);
    }

    public override void Dir(TextWriter stream)
    {
        for (int fileNum = 0; fileNum < Files.Count; fileNum++)
        {
            stream.WriteLine(DirectoryEntryAsText(Files[fileNum]));
        }

        // The totals come from the last Parse, or from the last Layout through CalcBlockUsage.
        stream.WriteLine($" {Files.Count} files, {usedFileBlocks} blocks");
        stream.WriteLine($" {freeBlocks} Free blocks");
        stream.WriteLine();
    }

    public override string ToHostFileName(BFile file, string streamName) => WindowsFSUtils.Utils.HostFileName(file, streamName);

    public override string FromHostFileName(string hostFileName, out string fileName, out string fileExtension)
    {
        // Splits a host name into at most 6 name characters and 3 extension characters.
        return WindowsFSUtils.Utils.FileNameFromHost(hostFileName, 6, 3, out fileName, out fileExtension);
    }

    public override string[] FileOrder() => RT11FileOrder;

    #region auxilary procedures

    /// <summary>
    /// Capped so an image larger than RT-11 can address uses only the first RT11_MAX_BLOCKCOUNT
    /// blocks.
    /// </summary>
    private long BlocksCount
    {
        get
        {
            if (MyImage.UsableBlocksCount > RT11_MAX_BLOCKCOUNT)
            {
                return RT11_MAX_BLOCKCOUNT;
            }
            else
            {
                return MyImage.UsableBlocksCount;
            }
        }
    }

    private FixedSizeBlocksImageOverSized MyImage => (FixedSizeBlocksImageOverSized)base.Image;

    /// <summary>
    /// Segments are numbered from 1 and take two blocks each. With firstDirectoryBlockN = 6,
    /// segment 3 starts at block 6 + 4 = 10.
    /// </summary>
    private long SegmentOffset(int segmentNum) => (firstDirectoryBlockN + (segmentNum - 1) * 2L) * RT11_BLOCKSIZE;

    /// <summary>
    /// Size of one directory entry in bytes, including the volume-wide extra bytes.
    /// </summary>
    private int EntrySize => DirectoryEntrySize + extraBytes;

    /// <summary>Элементов в сегменте при записи тома</summary>
    private int EntriesPerSegment => (DirectorySegment.SegmentSize - DirectoryHeaderSize) / EntrySize - SpareEntriesPerSegment;

    /// <summary>Сегментов для файлов и элемента свободной области</summary>
    private int NeededSegments(int filesCount) => (filesCount + 1 + EntriesPerSegment - 1) / EntriesPerSegment;

    /// <summary>
    /// Copies blkCount blocks starting at start into a new image owned by the stream.
    /// </summary>
    private void Parse(BFixedBlocksSizeStream stream, long start, long blkCount)
    {
        stream.Data = new FixedSizeBlocksImage(MyImage.BlkGetBlocks(start, blkCount));
    }

    /// <summary>
    /// Writes the stream's bytes from the start of block start. A shorter stream leaves the rest of
    /// its last block as cleared by Render.
    /// </summary>
    private void Render(BFixedBlocksSizeStream stream, long start)
    {
        MyImage.BlkPutBytes(start, 0, stream.Data.ToArray());
    }

    /// <summary>
    /// Изменён ли блок RT-11 (флаги изменений - по блокам устройства)
    /// </summary>
    private bool IsBlockChanged(long blk)
    {
        // Change flags are kept per device block, so one file-system block spans devBlocks flags.
        // With a ratio of 2, block 5 checks flags 10 and 11. Flags past ChangedData.Length count
        // as unchanged.
        long devBlocks = fsInfo.BlockSize / deviceInfo.BlockSize;
        for (long devBlk = blk * devBlocks; devBlk < (blk + 1) * devBlocks && devBlk < ChangedData.Length; devBlk++)
        {
            if (ChangedData.Get(devBlk))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Marks the stream changed if any block in the range has a change flag. The loop stops at the
    /// first one found.
    /// </summary>
    private void MarkFilestreamAsChanged(BFixedBlocksSizeStream stream, long start, long blkCount)
    {
        if (stream.IsNull())
        {
            return;
        }

        stream.IsChanged = false;
        for (long blk = start; !stream.IsChanged && blk < start + blkCount; blk++)
        {
            stream.IsChanged |= IsBlockChanged(blk);
        }
    }

    private void MarkFilestreamsAsChanged()
    {
        // Without change flags, all IsChanged values keep their defaults.
        if (ChangedData.IsNull())
            return;

        MarkFilestreamAsChanged(bootBlock, 0, 1);
        MarkFilestreamAsChanged(monitor, MonitorFirstBlockN, MonitorBlocksCount);
        isStructChanged = IsBlockChanged(HomeBlockN);
        // The range covers every allocated segment (two blocks each), not only the segments in
        // use.
        for (long blk = firstDirectoryBlockN; blk < firstDirectoryBlockN + directorySegmentCount * 2L; blk++)
        {
            isStructChanged |= IsBlockChanged(blk);
        }
        for (int i = 0; i < Files.Count; i++)
        {
            RT11File file = Files[i];
            MarkFilestreamAsChanged(file.PrefixStream, file.StartBlock, file.PrefixBlockCount);
            // The data range starts right after the prefix blocks. PrefixBlockCount is 0 for files
            // without a prefix.
            MarkFilestreamAsChanged(file.DataStream, file.StartBlock + file.PrefixBlockCount, file.BlockCount - file.PrefixBlockCount);
            file.IsChanged = (file.DataStream.IsNotNull() && file.DataStream.IsChanged) || (file.PrefixStream.IsNotNull() && file.PrefixStream.IsChanged);
        }
    }

    /// <summary>
    /// Помещаются ли ещё addBlocks блоков и addFiles файлов (isTest = false: пересчёт занятых и свободных блоков тома)
    /// </summary>
    private StatusCode CalcBlockUsage(long addBlocks, int addFiles, bool isTest)
    {
        // Blocks already used by the files, plus the blocks about to be added.
        long used = addBlocks;
        for (int i = 0; i < Files.Count; i++)
        {
            used += Files[i].BlockCount;
        }
        // NeededSegments counts one entry more than the files, for the trailing free-space entry.
        // It also keeps SpareEntriesPerSegment slots free in each segment.
        int segments = NeededSegments(Files.Count + addFiles);
        // Space from the first directory block to the end of the volume must hold both the
        // segments and the files.
        long available = BlocksCount - firstDirectoryBlockN;
        // For example, with 1000 blocks, directory at 6 (994 available), 900 used and 2 segments,
        // 900 + 4 fits. With 992 used it does not.
        if (segments > MaxDirectorySegmentCount || available < used + 2L * segments)
        {
            return StatusCode.FileSystemOverflow;
        }
        if (isTest)
        {
            return StatusCode.OK;
        }

        // при создании тома сегментов столько, сколько задано для устройства, если помещаются
        int total = Math.Max(segments, Math.Min((int)fsInfo.DirectorySegmentCount, MaxDirectorySegmentCount));
        if (available < used + 2L * total)
        {
            // If the default does not fit, only the needed segments are allocated.
            total = segments;
        }
        directorySegmentCount = (ushort)total;
        // The segments actually filled, which can be fewer than the segments allocated.
        highestSegment = (ushort)segments;
        usedFileBlocks = used;
        freeBlocks = available - used - 2L * total;
        return StatusCode.OK;
    }

    private RT11File Find(string filnam, string ext)
    {
        RT11File file = null;
        for (int i = 0; i < Files.Count; i++)
        {
            RT11File cur = Files[i];
            // Case-insensitive match on name and extension. The first match wins.
            if (StringHelpers.IsCIEQ(cur.Name, filnam) && StringHelpers.IsCIEQ(cur.Extension, ext))
            {
                file = cur;
                break;
            }
        }
        return file;
    }

    private StatusCode PutMetaFile(MetaFile metaFile)
    {
        // The meta-file is stored in its slot before its contents are checked.
        MyMetaFiles[(int)metaFile.Type] = metaFile;
        if (metaFile.Type == MetaFileTypes.BootBlock && metaFile.FixedDataStream.IsNotNull())
        {
            // A boot block must be exactly one block long.
            if (metaFile.FixedDataStream.Data.Length != RT11_BLOCKSIZE)
            {
                return informator.Set(StatusCode.FileSystemFormatError, $"Boot block not {RT11_BLOCKSIZE} bytes");
            }
            bootBlock = metaFile.FixedDataStream;
        }
        else if (metaFile.Type == MetaFileTypes.Monitor && metaFile.FixedDataStream.IsNotNull())
        {
            // A monitor may be shorter than the monitor area, but not longer. Render writes it
            // from block 2.
            if (metaFile.FixedDataStream.Data.Length > RT11_BLOCKSIZE * MonitorBlocksCount)
            {
                return informator.Set(StatusCode.FileSystemFormatError, $"Monitor block too big, has {metaFile.FixedDataStream.Data.Length} bytes, max {RT11_BLOCKSIZE * MonitorBlocksCount}");
            }
            monitor = metaFile.FixedDataStream;
        }
        else if (metaFile.Type == MetaFileTypes.VolumeInfo && metaFile.TextStream.IsNotNull())
        {
            // Home-block values are taken from the key=value lines of the text.
            ParseVolumeInfo(metaFile.TextStream.Data.ToStrings());
        }
        return StatusCode.OK;
    }

    /// <summary>
    /// Добавляет поток (данные, префикс или доп. байты каталога) файла с именем хоста
    /// </summary>
    private StatusCode PutStream(string hostFileName, WDateTime date, bool isReadonly, Stream desttype, byte[] data)
    {
        // Only the three stream kinds the volume supports are accepted.
        if (desttype != Stream.Data && desttype != Stream.Prefix && desttype != Stream.DirectoryExtension)
        {
            return informator.Set(StatusCode.FileSystemFormatError, "Illegal stream code: '" + desttype.GetExternalName() + "'");
        }
        // Checks the raw length. Layout later rounds the stored size up to even.
        if (desttype == Stream.DirectoryExtension && data.Length > MaxDirectoryExtensionBytesCount)
        {
            return informator.Set(StatusCode.FileSystemFormatError, $"Directory extension of \"{hostFileName}\" has {data.Length} bytes, max {MaxDirectoryExtensionBytesCount}");
        }

        WindowsFSUtils.Utils.FileNameFromHost(hostFileName, 6, 3, out string fileName, out string fileExtension);
        // Uses the same character set as ParseDirectory, so names read back match Find.
        fileName = ToRadix50Chars(fileName);
        // The extension comes back with its leading dot. A lone "." or an empty extension becomes
        // empty.
        fileExtension = fileExtension.Length > 1 ? "." + ToRadix50Chars(fileExtension[1..]) : string.Empty;

        // An existing file with this name receives the new stream instead of a second directory
        // entry.
        RT11File file = Find(fileName, fileExtension);
        long oldBlocks = file.IsNull() ? 0 : file.BlockCount;
        long newBlocks = BlockCountWith(file, desttype, data.Length);
        // The check uses only the change in block count. Adding to an existing file needs no new
        // directory entry, while a new file needs one.
        if (newBlocks > ushort.MaxValue || CalcBlockUsage(newBlocks - oldBlocks, file.IsNull() ? 1 : 0, true) != StatusCode.OK)
        {
            informator.Error($"Disk full, file \"{hostFileName}\" with {data.Length} bytes too large");
            return informator.Set(StatusCode.FileSystemOverflow);
        }

        // The file joins Files only after the space check passes, so a rejected put leaves no
        // entry behind.
        if (file.IsNull())
        {
            file = new RT11File(this)
            {
                Name = fileName,
                Extension = fileExtension,
                Version = string.Empty,
                CreationDateTime = ClampDate(date),
                IsPermanent = true,
            };
            _ = MFD.Files.Add(file);
            _ = file.Directories.Add(MFD);
            Files.Add(file);
        }

        BFixedBlocksSizeStream stream = (BFixedBlocksSizeStream)file.Streams.GetStream(desttype);
        if (stream.IsNotNull())
        {
            // Each file holds at most one stream of each type.
            return informator.Set(StatusCode.FileSystemDuplicate, $"Duplicate filename/stream {fileName}{fileExtension} {desttype.GetExternalName()}");
        }
        stream = new BFixedBlocksSizeStream { Type = desttype };
        // The data is copied into an image exactly data.Length bytes long.
        stream.Data = new FixedSizeBlocksImage(data.Length);
        stream.Data.Bytes.Put(0, data);
        stream.IsValid = true;
        file.Streams.AddStream(stream);
        if (desttype == Stream.Data)
        {
            // Only the data stream sets the protection flag. Prefix and extension puts leave it as
            // it was.
            file.IsReadonly = isReadonly;
        }
        // Counts prefix and data blocks together, as BlockCountWith computed them.
        file.BlockCount = (ushort)newBlocks;
        if (file.PrefixStream.IsNotNull())
        {
            // Counts the 2-byte block-count word too. With 512-byte blocks, a 600-byte prefix
            // needs 602 bytes, which is 2 blocks.
            file.PrefixBlockCount = (ushort)FixedSizeBlocksImage.NeededBlocks(file.PrefixStream.Data.Length + 2, RT11_BLOCKSIZE);
        }
        return StatusCode.OK;
    }

    /// <summary>
    /// Длина файла в блоках, если у него будет поток desttype длиной dataLength байт
    /// </summary>
    private static long BlockCountWith(RT11File file, Stream desttype, long dataLength)
    {
        // -1 means the file has no prefix. 0 is a real, empty prefix that still costs a block
        // because of its count word.
        long prefixLength = desttype == Stream.Prefix ? dataLength : (file.IsNotNull() && file.PrefixStream.IsNotNull() ? file.PrefixStream.Data.Length : -1);
        long dataLen = desttype == Stream.Data ? dataLength : (file.IsNotNull() && file.DataStream.IsNotNull() ? file.DataStream.Data.Length : 0);
        // With 512-byte blocks, 1000 data bytes and a 100-byte prefix give 2 + 1 = 3 blocks.
        long blocks = FixedSizeBlocksImage.NeededBlocks(dataLen, RT11_BLOCKSIZE);
        if (prefixLength >= 0)
        {
            // в первом слове префикса - число его блоков
            blocks += FixedSizeBlocksImage.NeededBlocks(prefixLength + 2, RT11_BLOCKSIZE);
        }
        return blocks;
    }

    /// <summary>
    /// Символы вне Radix-50 заменяются на '%'
    /// </summary>
    private static string ToRadix50Chars(string name)
    {
        StringBuilder sb = new StringBuilder(name.Length);
        foreach (char c in name.ToUpperInvariant())
        {
            // Letters are uppercased first, and any other character becomes '%'. For example,
            // "a_b" becomes "A%B".
            sb.Append((c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '$' || c == '.' || c == '%' ? c : '%');
        }
        return sb.ToString();
    }

    /// <summary>
    /// RT-11 хранит годы 1972-2099
    /// </summary>
    private static WDateTime ClampDate(WDateTime date)
    {
        // A missing date is replaced with today. The time of day is dropped.
        WDate d = date.IsNotNull() && date.Date.IsNotNull() ? date.Date : WDate.Now;
        WDate result = new WDate { Year = d.Year, Month = d.Month, Day = d.Day };
        // Dates outside the years RT-11 stores are clamped: earlier ones to the 1972 zero date,
        // later ones to a fixed date in 2099.
        if (result.Year < 1972)
        {
            result = WDate.ZeroDate1972;
        }
        else if (result.Year > 2099)
        {
            result = new WDate { Year = 2099, Month = 11, Day = 31 };
        }
        return new WDateTime { Date = result, Time = WTime.ZeroTime };
    }

    #endregion

    #region Parsing

    private void ParseHomeBlock()
    {
        // Reads the home block from its fixed position in the image.
        HomeBlock home = new HomeBlock(MyImage.Bytes, HomeBlockN * RT11_BLOCKSIZE);
        clusterSize = home.ClusterSize;
        // A zero directory block number keeps the device default from fsInfo.
        if (home.DirectoryFirstBlockNumber != 0)
        {
            firstDirectoryBlockN = home.DirectoryFirstBlockNumber;
        }
        // Null fields become empty, and padding is trimmed.
        systemVersion = (home.SystemVersion ?? string.Empty).Trim();
        volumeId = (home.VolumeID ?? string.Empty).Trim();
        ownerName = (home.OwnerName ?? string.Empty).Trim();
        systemId = (home.SystemID ?? string.Empty).Trim();
    }

    private StatusCode ParseDirectory()
    {
        usedFileBlocks = 0;
        freeBlocks = 0;

        // Follows NextSegment links from segment 1 until a link of 0.
        int segmentNum = 1;
        HashSet<int> visited = new HashSet<int>();
        while (segmentNum != 0)
        {
            long segOffset = SegmentOffset(segmentNum);
            // A segment seen twice would loop forever, and a segment past the image cannot be
            // read. Either case stops the parse.
            if (!visited.Add(segmentNum) || segOffset + DirectorySegment.SegmentSize > MyImage.Length)
            {
                return informator.Set(StatusCode.FileSystemFormatError, $"Invalid link to directory segment {segmentNum}");
            }
            DirectoryHeader header = new DirectoryHeader(MyImage.Bytes, segOffset);
            // Only the first header's volume-wide values are used. The later headers supply only
            // their own StartDataBlock and link.
            if (segmentNum == 1)
            {
                directorySegmentCount = header.TotalNumberOfSegments;
                highestSegment = header.HighestExtent;
                extraBytes = header.ExtraBytesPerEntry;
                fileSpaceBlockNum = header.StartDataBlock;
                if (directorySegmentCount == 0 || directorySegmentCount > MaxDirectorySegmentCount || extraBytes > MaxDirectoryExtensionBytesCount)
                {
                    return informator.Set(StatusCode.FileSystemFormatError, $"Not a RT-11 directory: {directorySegmentCount} segments, {extraBytes} extra bytes");
                }
            }
            long blk = (firstDirectoryBlockN + (segmentNum - 1) * 2L);
            BlockDesc.Set(blk, "$Directory");
            BlockDesc.Set(blk + 1, "$Directory");

            // File positions come from the segment's StartDataBlock plus the sizes of all earlier
            // entries. Empty and non-permanent entries count too. For example, StartDataBlock 14
            // with sizes 10 (perm), 5 (empty), 3 (perm) puts the files at 14 and 29.
            long dataBlockN = header.StartDataBlock;
            long entryOffset = segOffset + DirectoryHeaderSize;
            // An entry is read only when its status word still lies inside the segment.
            while (entryOffset + 2 <= segOffset + DirectorySegment.SegmentSize)
            {
                DirectoryEntry entry = new DirectoryEntry(MyImage.Bytes, entryOffset);
                if ((entry.Status & F_ESTAT.E_EOS) != 0)
                {
                    break;
                }
                // Empty entries only add to the free total. Entries that are neither empty nor
                // permanent become no file, but their blocks still advance dataBlockN.
                if ((entry.Status & F_ESTAT.E_EMPTY) != 0)
                {
                    freeBlocks += entry.FileSize;
                }
                else if ((entry.Status & F_ESTAT.E_PERM) != 0)
                {
                    RT11File file = new RT11File(this)
                    {
                        Name = (entry.Name ?? string.Empty).Trim(),
                        Extension = string.IsNullOrWhiteSpace(entry.Extension) ? string.Empty : "." + entry.Extension.Trim(),
                        Version = string.Empty,
                        CreationDateTime = new WDateTime { Date = RT11Date.Decode(informator, (ushort)entry.Date), Time = WTime.ZeroTime },
                        IsPermanent = true,
                        IsReadonly = (entry.Status & (F_ESTAT.E_READ | F_ESTAT.E_PROT)) != 0,
                        Status = entry.Status,
                        StartBlock = (ushort)dataBlockN,
                        BlockCount = entry.FileSize,
                    };
                    // All-zero extra bytes give no extension stream, so a later Render writes
                    // zeros there again.
                    if (extraBytes > 0)
                    {
                        byte[] ext = MyImage.Bytes.ToArray(entryOffset + DirectoryEntrySize, extraBytes);
                        if (Array.Exists(ext, b => b != 0))
                        {
                            file.DirectoryExtensionStream = new BFixedBlocksSizeStream { Type = Stream.DirectoryExtension, Data = new FixedSizeBlocksImage(ext), IsValid = true };
                        }
                    }
                    usedFileBlocks += file.BlockCount;

                    // Checked against names already in MFD before the new file is added.
                    BFileSystem.CheckDoubles(MFD, file);
                    _ = MFD.Files.Add(file);
                    _ = file.Directories.Add(MFD);
                    Files.Add(file);
                }
                dataBlockN += entry.FileSize;
                // The step includes the extra bytes, so all entries in a segment share one size.
                entryOffset += EntrySize;
            }

            segmentNum = header.NextSegment;
        }

        // Fill "block describe" structure
        for (int fileNum = 0; fileNum < Files.Count; fileNum++)
        {
            RT11File file = Files[fileNum];
            // Labels stop at the image end, for files whose block range runs past it.
            for (long blk = file.StartBlock; blk < file.StartBlock + file.BlockCount && blk < MyImage.BlocksCount; blk++)
            {
                BlockDesc.Set(blk, $"{file.FullName}");
            }
        }

        return StatusCode.OK;
    }

    private void ParseFileData(RT11File file)
    {
        // Limited to the blocks present in the image. A start past the end gives 0 blocks rather
        // than a negative count.
        long blocks = Math.Max(0, Math.Min(file.BlockCount, MyImage.BlocksCount - file.StartBlock));
        if (blocks < file.BlockCount)
        {
            informator.Warning($"File {file.FileName} truncated: {file.BlockCount} blocks from block {file.StartBlock} exceed the volume");
        }
        if ((file.Status & F_ESTAT.E_PRE) != 0 && blocks > 0)
        {
            // в младшем байте первого слова - число блоков префикса
            ushort prefixBlocks = MyImage.Bytes[file.StartBlock * RT11_BLOCKSIZE];
            // A count of zero, or one larger than the file, is not used as a prefix. The whole
            // file is then read as data.
            if (prefixBlocks > 0 && prefixBlocks <= blocks)
            {
                file.PrefixBlockCount = prefixBlocks;
                file.PrefixStream = new BFixedBlocksSizeStream
                {
                    Type = Stream.Prefix,
                    Data = new FixedSizeBlocksImage(MyImage.BlkGetBytes(file.StartBlock, 2, prefixBlocks * RT11_BLOCKSIZE - 2)),
                    IsValid = true
                };
            }
        }

        BFixedBlocksSizeStream s = new BFixedBlocksSizeStream { Type = Stream.Data };
        // When there is a prefix, the data stream is what follows it. Otherwise PrefixBlockCount
        // is 0 and the data stream is the whole file.
        s.Data = new FixedSizeBlocksImage(MyImage.BlkGetBlocks(file.StartBlock + file.PrefixBlockCount, blocks - file.PrefixBlockCount));
        s.Data.SetBlockSize(RT11_BLOCKSIZE);
        s.IsValid = true;
        file.DataStream = s;
    }

    /// <summary>
    /// Значения хом-блока из $VOLUM.INF (строки "имя=значение")
    /// </summary>
    private void ParseVolumeInfo(string[] lines)
    {
        foreach (string line in lines)
        {
            int eq = line.IndexOf('=');
            if (line.StartsWith('#') || eq < 0)
            {
                continue;
            }
            string value = line[(eq + 1)..].Trim();
            switch (line[..eq].Trim())
            {
                case "SystemVersion": systemVersion = value; break;
                case "VolumeID": volumeId = value; break;
                case "OwnerName": ownerName = value; break;
                case "SystemID": systemId = value; break;
            }
        }
    }
    #endregion

    #region Render
    private void RenderMetaInfo(MetaFile outFile)
    {
        List<string> strings = new List<string>(Files.Count);
        for (int i = 0; i < Files.Count; i++)
        {
            RT11File file = Files[i];
            // One line per file, with protection and prefix size as suffixes.
            string info = file.IsReadonly ? ",protected" : string.Empty;
            info += file.PrefixStream.IsNotNull() ? $",prefix {file.PrefixBlockCount} blocks" : string.Empty;
            strings.Add($"File[{i}]={file.FileName}{info}");
        }
        outFile.RenderText(strings, isStructChanged);
    }

    /// <summary>
    /// Lists names in the current Files order. Reading this meta-file back through SortFiles keeps
    /// that order.
    /// </summary>
    private void RenderOrderInfo(MetaFile outFile)
    {
        List<string> strings = new List<string>(Files.Count);
        for (int i = 0; i < Files.Count; i++)
        {
            strings.Add(Files[i].FileName);
        }
        outFile.RenderText(strings, isStructChanged);
    }

    /// <summary>
    /// The four home-block keys match ParseVolumeInfo, so they round-trip. Lines starting with #
    /// are informational and ignored on input.
    /// </summary>
    private void RenderVolumeInfo(MetaFile outFile)
    {
        List<string> strings = new List<string>(Files.Count);
        strings.Add($"# {outFile.FileName} - info about RT-11 volume on {deviceInfo.DeviceName} device.");
        strings.Add($"# Produced by RT11FileSystem");
        strings.Add(string.Empty);
        strings.Add("# Home block");
        strings.Add($"SystemVersion={systemVersion}");
        strings.Add($"VolumeID={volumeId}");
        strings.Add($"OwnerName={ownerName}");
        strings.Add($"SystemID={systemId}");
        strings.Add($"# ClusterSize={clusterSize}");
        strings.Add(string.Empty);
        strings.Add($"# Directory at block {firstDirectoryBlockN}: {directorySegmentCount} segments, highest in use {highestSegment}, {extraBytes} extra bytes per entry");
        strings.Add($"# File area starts at block {fileSpaceBlockNum}, {BlocksCount} blocks on volume");
        int numLen = StringHelpers.NumLen(Files.Count);
        for (int i = 0; i < Files.Count; i++)
        {
            RT11File file = Files[i];
            string prefix = file.PrefixStream.IsNotNull() ? $", prefix {file.PrefixBlockCount} blocks" : string.Empty;
            strings.Add($"# File {i.ToString().PadLeft(numLen)} \"{file.FileName}\" at block {file.StartBlock}, {file.BlockCount} blocks{prefix}.");
        }

        strings.Add(string.Empty);
        strings.Add(string.Empty);

        // Appends the per-block labels gathered during parsing, together with the bad blocks.
        BlockDesc.Render(strings, BadBlocks);

        outFile.RenderText(strings, isStructChanged);
    }

    private StatusCode Layout()
    {
        extraBytes = 0;
        for (int fileNum = 0; fileNum < Files.Count; fileNum++)
        {
            RT11File file = Files[fileNum];
            if (file.DirectoryExtensionStream.IsNotNull())
            {
                // Rounds up to an even count, so a 5-byte extension makes every entry 6 bytes
                // longer.
                extraBytes = (ushort)Math.Max(extraBytes, (file.DirectoryExtensionStream.Data.Length + 1) & ~1);
            }
        }

        // Sets the segment counts and the totals, or fails if the files and directory no longer
        // fit.
        StatusCode stc = CalcBlockUsage(0, 0, false);
        if (stc != StatusCode.OK)
        {
            return informator.Set(stc, $"Disk full: {Files.Count} files do not fit on {BlocksCount} blocks");
        }

        // The file area starts after all allocated segments, not only the used ones. A directory
        // at 6 with 4 segments gives block 14.
        fileSpaceBlockNum = (ushort)(firstDirectoryBlockN + directorySegmentCount * 2);
        long blk = fileSpaceBlockNum;
        for (int fileNum = 0; fileNum < Files.Count; fileNum++)
        {
            RT11File file = Files[fileNum];
            // Files are placed back to back in list order, with no gaps. All remaining space ends
            // up in one free area after the last file.
            file.StartBlock = (ushort)blk;
            blk += file.BlockCount;
        }
        return StatusCode.OK;
    }

    private void RenderHomeBlock()
    {
        HomeBlock_S home = new HomeBlock_S(new MappedToByteArray(MyImage.Bytes), HomeBlockN * RT11_BLOCKSIZE);
        // Initialize is called first, so fields not set below get the values it writes.
        home.Initialize();
        home.ClusterSize = clusterSize;
        home.DirectoryFirstBlockNumber = firstDirectoryBlockN;
        home.SystemVersion = systemVersion;
        home.VolumeID = volumeId;
        home.OwnerName = ownerName;
        home.SystemID = systemId;
        // Updated last, so the checksum covers every field set above.
        MapperHelpers.UpdateCheckSumms(home);
    }

    private StatusCode RenderDirectory()
    {
        MappedToByteArray image = new MappedToByteArray(MyImage.Bytes);
        // The per-segment capacity leaves the spare slots free. The end-of-segment word written
        // after the last entry therefore stays inside the segment.
        int perSegment = EntriesPerSegment;
        // элемент Files.Count - пустая область после последнего файла
        for (int i = 0; i <= Files.Count; i++)
        {
            // For example, with 50 entries per segment, entry 120 goes to segment 3, slot 20.
            int segmentNum = i / perSegment + 1;
            long segOffset = SegmentOffset(segmentNum);
            long entryOffset = segOffset + DirectoryHeaderSize + (i % perSegment) * EntrySize;
            RT11File file = i < Files.Count ? Files[i] : null;
            // Each segment's header is written at its first entry. Its StartDataBlock is that
            // entry's start block, which RT-11 needs to locate the files listed in that segment.
            if (i % perSegment == 0)
            {
                _ = new DirectoryHeader_S(image, segOffset)
                {
                    TotalNumberOfSegments = directorySegmentCount,
                    NextSegment = (ushort)(segmentNum < highestSegment ? segmentNum + 1 : 0),
                    HighestExtent = highestSegment,
                    ExtraBytesPerEntry = extraBytes,
                    StartDataBlock = file.IsNotNull() ? file.StartBlock : (ushort)(fileSpaceBlockNum + usedFileBlocks)
                };
            }

            DirectoryEntry_S entry = new DirectoryEntry_S(image, entryOffset);
            if (file.IsNotNull())
            {
                F_ESTAT status = F_ESTAT.E_PERM;
                status |= file.IsReadonly ? F_ESTAT.E_PROT : 0;
                status |= file.PrefixStream.IsNotNull() ? F_ESTAT.E_PRE : 0;
                entry.Status = status;
                entry.Name = file.Name;
                entry.Extension = file.Extension.TrimStart('.');
                entry.FileSize = file.BlockCount;
                entry.Date = new RT11Date(0) { Date = file.CreationDateTime.Date };
                if (file.DirectoryExtensionStream.IsNotNull())
                {
                    // Zero bytes are left where an extension is shorter than extraBytes.
                    MyImage.Bytes.Put(entryOffset + DirectoryEntrySize, file.DirectoryExtensionStream.Data.ToArray());
                }
            }
            else
            {
                entry.Status = F_ESTAT.E_EMPTY;
                // The single free entry holds all free blocks computed by CalcBlockUsage.
                entry.FileSize = (ushort)freeBlocks;
            }
            // признак конца сегмента: затирается следующим элементом
            new DirectoryEntry_S(image, entryOffset + EntrySize).Status = F_ESTAT.E_EOS;
        }
        return StatusCode.OK;
    }

    private void RenderFileData()
    {
        for (int i = 0; i < Files.Count; i++)
        {
            RT11File file = Files[i];
            long blk = file.StartBlock;
            if (file.PrefixStream.IsNotNull())
            {
                // The first word of the file holds its prefix block count, followed by the prefix
                // bytes from offset 2. The data starts at the next block boundary.
                MyImage.BlkPutWordByByteOffset(blk, 0, file.PrefixBlockCount);
                MyImage.BlkPutBytes(blk, 2, file.PrefixStream.Data.ToArray());
                blk += file.PrefixBlockCount;
            }
            if (file.DataStream.IsNotNull())
            {
                MyImage.BlkPutBytes(blk, 0, file.DataStream.Data.ToArray());
            }
        }
    }

    #endregion

    private static string DirectoryEntryAsText(RT11File file)
    {
        string ext = file.Extension.IsNullOrEmpty() ? "." : file.Extension;
        // Name padded to 6 characters, extension to 4 ("." when empty), size right-aligned to 6,
        // then "P" for protected files and the date.
        return $"{file.Name,-6}{ext,-4}{file.BlockCount,6:D}{(file.IsReadonly ? "P" : " ")} {file.CreationDateTime.Date.DisplayDate}";
    }
}
