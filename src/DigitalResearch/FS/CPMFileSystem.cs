/*
 * Reads and writes a CP/M-style volume held in a block image: a boot block, a system area, a
 * directory that spans a range of clusters, and file data stored in the clusters after the
 * directory. Parse loads the boot block and system area into fixed streams, walks the directory
 * entries to build CPMFile objects with cluster lists and record counts, then copies each file's
 * blocks into a data stream and works out block usage. Put adds host files or meta files to this
 * in-memory model after a capacity check by CalcBlockUsage. Render sorts the files, zeroes the
 * image and lays files out one after another past the directory, then writes the boot block,
 * system area, directory entries and file data, in that order. Files, MFD, the block counters,
 * renderDirectoryPos and the three fixed streams are shared by these paths, and Init resets them.
 */
using System;
using System.Collections.Generic;
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Support.SupportLibs;
using Ru.RenleRen.Types;
using WindowsFSUtils = Ru.RenleRen.Windows.WindowsFSUtils;

namespace Ru.RenleRen.DigitalResearch.FS
{
    public class CPMFileSystem : ImageBasedFileSystem
    {
        public const int MaxDirectoryExtensionBytesCount = 238;
        public const int MaxDirectorySegmentCount = 31;
        /// <summary>
        /// Size in bytes of one CP/M record. It is the required boot-block length, the unit for the
        /// system-area limit, the byte size of a cluster block, and the unit of a file's
        /// SectorsCount.
        /// </summary>
        private const ushort CPM_BLOCKSIZE = 128;
        /// <summary>
        /// Upper bound applied to BlocksCount, so block totals fit the ushort counters below.
        /// </summary>
        private const uint CPM_MAX_BLOCKCOUNT = 65535;
        /// <summary>
        /// Returned by FileOrder: the regex names of the volume-info, boot-block and monitor meta
        /// files, in that order.
        /// </summary>
        private static readonly string[] CPMFileOrder = {MetaFiles.Get(MetaFileTypes.VolumeInfo).RegExpressionName,
                                                         MetaFiles.Get(MetaFileTypes.BootBlock).RegExpressionName,
                                                         MetaFiles.Get(MetaFileTypes.Monitor).RegExpressionName };
        /// <summary>
        /// Per-block labels such as "$PrimaryBootloader", "$SystemArea", "$Directory" or a file's
        /// full name. Parse fills them, and RenderVolumeInfo prints them together with the bad
        /// blocks.
        /// </summary>
        private BlocksInfo BlockDesc;

        private readonly BlockDeviceInfo deviceInfo;
        private readonly CPMFSInfo fsInfo;

        /// <summary>
        /// Taken from bit 1 of ChangedData after a parse, and copied into IsChanged of every
        /// generated meta text stream.
        /// </summary>
        private bool isStructChanged;
        /// <summary>
        /// Holds a zero-filled 128-byte image. Render writes it at the boot-block position when
        /// bootBlock has no data.
        /// </summary>
        private BFixedBlocksSizeStream noBootBlock;
        private BFixedBlocksSizeStream bootBlock;
        private BFixedBlocksSizeStream systemArea;
        /// <summary>
        /// usedFileBlocks and freeBlocks come from data-stream lengths in CalcBlockUsage.
        /// fsUsedFileBlocks and fsFreeBlocks are counted from directory entries. Dir prints the
        /// directory figures only when the two disagree.
        /// </summary>
        private ushort usedFileBlocks = 0;
        private ushort fsUsedFileBlocks = 0;
        private ushort freeBlocks = 0;
        private ushort fsFreeBlocks = 0;
        /// <summary>
        /// First cluster after the directory. Layout hands out clusters upward from here through
        /// renderFreeClusterNum.
        /// </summary>
        private ushort fileSpaceClusterNum = 0;
        private ushort renderFreeClusterNum = 0;
        /// <summary>
        /// Byte offset inside the directory area where the next entry is written. RenderDirectory
        /// sets it to zero, and every rendered entry advances it by DirectoryEntryLength.
        /// </summary>
        private long renderDirectoryPos = 0;
        /// <summary>
        /// Root directory with an empty name. All regular files are attached to it, and meta
        /// directories are created beneath it.
        /// </summary>
        private CPMFilesDirectory MFD;
        /// <summary>
        /// Flat file list. Its index is the non-negative index used by Get, and its order is the
        /// order of layout, directory entries and listings.
        /// </summary>
        private List<CPMFile> Files;
        private readonly FixedSizeBlocksImage cpmNoBootBlock = new FixedSizeBlocksImage(new byte[CPM_BLOCKSIZE]);

        public override FileSystem FileSystem => FileSystem.CPM;

        public override Stream Streams => Stream.Data;

        public override int FilesCount => Files.Count;

        public CPMFileSystem(IInformator pInformator, CPMFSInfo pFSInfo, bool pIsReadonly, BlocksImage pImageData,
            BoolArray pChangedBlocks, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
            : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
        {
            deviceInfo = pFSInfo.Parent;
            fsInfo = pFSInfo;
            // The image block size must be set before Init, because Init sizes BlockDesc from
            // MyImage.BlocksCount.
            MyImage.SetBlockSize(fsInfo.BlockSize);

            // The three stream objects are created once here. Init only reinitialises them, so a
            // MetaFile from Get that shares bootBlock or systemArea keeps pointing at the live
            // stream.
            noBootBlock = new BFixedBlocksSizeStream();
            bootBlock = new BFixedBlocksSizeStream();
            systemArea = new BFixedBlocksSizeStream();

            Init();
        }

        public override void Init()
        {
            // The second argument is the number of device blocks per filesystem block. For
            // example, a filesystem block of 512 bytes on a 256-byte device block gives 2.
            BlockDesc = new BlocksInfo(MyImage.BlocksCount, (int)(fsInfo.BlockSize / deviceInfo.BlockSize), deviceInfo);

            // BlocksCount is UsableBlocksCount capped at 65535. Zero means the device geometry is
            // not known yet, and this is reported as fatal.
            if (BlocksCount == 0)
            {
                informator.Fatal($"CPMFileSystem.Init(): CP/M blockcount for device {deviceInfo.DeviceName} not yet defined!");
            }

            // Only noBootBlock gets data here. bootBlock and systemArea receive theirs later, from
            // Parse, Put or Put(BFile).
            noBootBlock.Init();
            noBootBlock.Type = Stream.Fixed;
            noBootBlock.Data = cpmNoBootBlock;
            bootBlock.Init();
            bootBlock.Type = Stream.Fixed;
            systemArea.Init();
            systemArea.Type = Stream.Fixed;
            // Recreating MFD and Files drops every earlier CPMFile, so Parse and Zero both begin
            // from an empty model.
            MFD = new CPMFilesDirectory(this, string.Empty);
            Files = new List<CPMFile>();
            isStructChanged = false;
        }

        /// <summary>
        /// Releases the block map, root directory and file list. Init has to run again before
        /// FilesCount, Get or any parse or render is used.
        /// </summary>
        public override void Destroy()
        {
            BlockDesc = null;
            MFD = null;
            Files = null;
        }

        /// <summary>
        /// The order of steps matters: ParseFileData needs the cluster lists and record counts that
        /// ParseDirectory builds, and CalcBlockUsage measures the data streams that ParseFileData
        /// creates.
        /// </summary>
        public override StatusCode Parse()
        {
            Init();

            // Each stream receives the image blocks from its start block up to, but not including,
            // start plus size.
            Parse(bootBlock, fsInfo.BootBlockFrom, fsInfo.BootBlockSize);
            BlockDesc.Set(0, "$PrimaryBootloader");
            Parse(systemArea, fsInfo.SystemAreaFrom, fsInfo.SystemAreaSize);
            for (int i = fsInfo.SystemAreaFrom; i <= fsInfo.SystemAreaSize; i++)
            {
                BlockDesc.Set(i, "$SystemArea");
            }

            StatusCode stc;
            stc = ParseDirectory();
            if (stc != StatusCode.OK)
            {
                // A directory failure returns the error code held by the informator, not the local
                // status.
                return informator.ErrorCode;
            }
            for (int fileNum = 0; fileNum < Files.Count; fileNum++)
            {
                ParseFileData(Files[fileNum]);
            }
            // With a zero argument, CalcBlockUsage recomputes usedFileBlocks and freeBlocks from
            // the streams just loaded, and its status is ignored here.
            _ = CalcBlockUsage(0);
            // Free blocks as implied by the directory. For example, 100 computed free blocks, 40
            // computed used and 44 counted from entries give 100 + 40 - 44 = 96.
            fsFreeBlocks = (ushort)(freeBlocks + usedFileBlocks - fsUsedFileBlocks);

            // Clears the stream change flags so that the freshly parsed content starts out
            // unchanged.
            MarkFilestreamsAsChanged();

            return StatusCode.OK;
        }

        /// <summary>
        /// Formats the image as an empty volume. Render zeroes the image, writes the boot block (or
        /// noBootBlock when bootBlock has no data), and fills the whole directory with the
        /// empty-entry byte.
        /// </summary>
        public override StatusCode Zero()
        {
            Init();
            return Render();
        }

        /// <summary>
        /// Negative indexes select meta files through MetaFiles.Get, in-range non-negative indexes
        /// return the CPMFile at that position, and anything else yields null. Meta files are built
        /// fresh on every call: the text ones are generated from the current Files, while BootBlock
        /// and Monitor wrap the live bootBlock and systemArea streams, so edits to them reach
        /// Render.
        /// </summary>
        public override BFile Get(int fileIdx)
        {
            BFile file = null;
            if (fileIdx < 0)
            {
                MetaFileDescription desc = MetaFiles.Get(fileIdx);
                if (desc.IsNotNull())
                {
                    // Finds the meta file's directory under the root, adding it when it does not
                    // exist yet.
                    CPMFilesDirectory cpmDir = MFD.SearchOrAddDirectory(this, desc.DirectoryName) as CPMFilesDirectory;
                    if (desc.Type == MetaFileTypes.MetaInfo)
                    {
                        MetaFile newbFile = new MetaFile(this, desc.Type)
                        {
                            Name = desc.FileName,
                            Extension = desc.ExtensionName
                        };
                        _ = newbFile.Directories.Add(cpmDir);
                        newbFile.IsFixed = true;
                        RenderMetaInfo(newbFile);
                        file = newbFile;
                    }
                    else if (desc.Type == MetaFileTypes.OrderInfo)
                    {
                        MetaFile newbFile = new MetaFile(this, desc.Type)
                        {
                            Name = desc.FileName,
                            Extension = desc.ExtensionName
                        };
                        _ = newbFile.Directories.Add(cpmDir);
                        newbFile.IsFixed = true;
                        RenderOrderInfo(newbFile);
                        file = newbFile;
                    }
                    else if (desc.Type == MetaFileTypes.VolumeInfo)
                    {
                        MetaFile newbFile = new MetaFile(this, desc.Type)
                        {
                            Name = desc.FileName,
                            Extension = desc.ExtensionName
                        };
                        _ = newbFile.Directories.Add(cpmDir);
                        newbFile.IsFixed = true;
                        RenderVolumeInfo(newbFile);
                        file = newbFile;
                    }
                    else if (desc.Type == MetaFileTypes.BootBlock)
                    {
                        MetaFile newbFile = new MetaFile(this, desc.Type)
                        {
                            Name = desc.FileName,
                            Extension = desc.ExtensionName
                        };
                        _ = newbFile.Directories.Add(cpmDir);
                        newbFile.IsFixed = false;
                        newbFile.FixedDataStream = bootBlock;
                        newbFile.FixedDataStream.IsValid = true;
                        file = newbFile;
                    }
                    else if (desc.Type == MetaFileTypes.Monitor)
                    {
                        MetaFile newbFile = new MetaFile(this, desc.Type)
                        {
                            Name = desc.FileName,
                            Extension = desc.ExtensionName
                        };
                        _ = newbFile.Directories.Add(cpmDir);
                        newbFile.IsFixed = false;
                        newbFile.FixedDataStream = systemArea;
                        newbFile.FixedDataStream.IsValid = true;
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

        /// <summary>
        /// Regular files must pass a capacity check before anything is added. Names are reduced to
        /// 8.3 and mapped through ToCPMName, and an existing file with the same name and extension
        /// (compared case-insensitively) is reused. That reuse then fails with a duplicate error if
        /// the file already has a data stream.
        /// </summary>
        public override StatusCode Put(string hostFileName, DateTime hostFileDate, bool isReadonly, byte[] data)
        {
            Stream desttype = Stream.Data;
            _ = WindowsFSUtils.Utils.GetFileExtension(hostFileName);

            int metaFileNum = MetaFiles.CheckAndCreate(hostFileName, this, data, out MetaFile metaFile);
            // A positive result marks a recognised meta file, which is stored by its number. The
            // boot block must be exactly 128 bytes; a monitor may be up to 128 × SystemAreaSize
            // bytes, for example 256 when SystemAreaSize is 2.
            if (metaFileNum > 0)
            {
                MyMetaFiles[metaFileNum] = metaFile;
                if (metaFile.Type == MetaFileTypes.BootBlock)
                {
                    if (data.Length != CPM_BLOCKSIZE)
                    {
                        return informator.Set(StatusCode.FileSystemFormatError, $"Boot block not {CPM_BLOCKSIZE} bytes");
                    }
                    bootBlock.Data = new FixedSizeBlocksImage(data);
                }
                else if (metaFile.Type == MetaFileTypes.Monitor)
                {
                    if (data.Length > CPM_BLOCKSIZE * fsInfo.SystemAreaSize)
                    {
                        return informator.Set(StatusCode.FileSystemFormatError, $"Monitor block too big, has {data.Length} bytes, max {CPM_BLOCKSIZE * fsInfo.SystemAreaSize}");
                    }
                    systemArea.Data = new FixedSizeBlocksImage(data);
                }
            }
            else if (CalcBlockUsage(data.Length) != StatusCode.OK)
            {
                return informator.Set(StatusCode.FileSystemOverflow, $"Disk full, file \"{hostFileName}\" with {data.Length} bytes too large");
            }
            else
            {
                WindowsFSUtils.Utils.FileNameFromHost(hostFileName, 8, 3, out string fileName, out string fileExtension);
                (fileName, fileExtension) = (ToCPMName(fileName), ToCPMName(fileExtension));
                CPMFile file = null;
                for (int fileNum = 0; fileNum < Files.Count; fileNum++)
                {
                    CPMFile cur = Files[fileNum];
                    if (StringHelpers.IsCIEQ(fileName, cur.Name) && StringHelpers.IsCIEQ(fileExtension, cur.Extension))
                    {
                        file = cur;
                        break;
                    }
                }
                if (file.IsNull())
                {
                    CPMFilesDirectory dir = MFD.SearchOrAddDirectory(this, string.Empty) as CPMFilesDirectory;
                    file = new CPMFile(this)
                    {
                        Name = fileName,
                        Extension = fileExtension,
                        Version = ";1",
                        CreationDateTime = WDateTime.Convert(hostFileDate.Date),
                    };
                    // The creation year is clamped to the range 1972–2099.
                    if (file.CreationDateTime.Date.Year < 1972)
                    {
                        file.CreationDateTime.Date.Year = 1972;
                    }
                    else if (file.CreationDateTime.Date.Year > 2099)
                    {
                        file.CreationDateTime.Date.Year = 2099;
                    }
                    file.CreationDateTime.Time.Hour = (uint)hostFileDate.Hour;
                    file.CreationDateTime.Time.Minute = (uint)hostFileDate.Minute;
                    file.CreationDateTime.Time.Second = (uint)hostFileDate.Second;
                    file.IsPermanent = true;

                    _ = dir.Files.Add(file);
                    _ = file.Directories.Add(dir);
                    Files.Add(file);
                }

                BFixedBlocksSizeStream stream;
                if (desttype == Stream.Data)
                {
                    stream = file.DataStream;
                    file.IsReadonly = isReadonly;
                }
                else
                {
                    return informator.Set(StatusCode.FileSystemFormatError, "Illegal stream code: '" + desttype.GetExternalName() + "'");
                }

                if (stream.IsNotNull())
                {
                    return informator.Set(StatusCode.FileSystemDuplicate, $"Duplicate filename/stream {fileName}{fileExtension} {desttype.GetExternalName()}");
                }
                stream = new BFixedBlocksSizeStream { Type = desttype };
                if (desttype == Stream.Data)
                {
                    file.DataStream = stream;
                    file.DataStream.IsValid = true;
                }
                // The new image is exactly the length of the data, and the bytes are copied in
                // from offset 0.
                stream.Data = new FixedSizeBlocksImage(data.Length);
                stream.Data.Bytes.Put(0, data);
            }

            return StatusCode.OK;
        }

        /// <summary>
        /// Accepts a file from another filesystem. When its only directory is a meta or
        /// lost-and-found directory, it is treated as a system file. When it lies in the root, a
        /// meta or a lost-and-found directory, it becomes a flat CP/M file. A file in any other
        /// named directory is rejected as unsupported.
        /// </summary>
        public override StatusCode Put(BFile file)
        {
            bool isSystem = (file.Directories.Count == 1) && (file.Directories[0].IsMetaDirectory || file.Directories[0].IsLostAndFoundDirectory);
            bool isAnyOtherDir = false;
            if (!isSystem)
                for (int dirNum = 0; !isAnyOtherDir && (dirNum < file.Directories.Count); dirNum++)
                {
                    BDirectory dir = file.Directories[dirNum];
                    isAnyOtherDir |= dir.IsMetaDirectory || dir.IsLostAndFoundDirectory || dir.DirectoryName.IsNullOrEmpty();
                }

            if (isSystem || isAnyOtherDir)
            {
                if (isSystem)
                {
                    if (file.Directories[0].IsMetaDirectory)
                    {
                        // A file in a meta directory must be a MetaFile, and its type number must
                        // index MyMetaFiles; otherwise an InvalidDataException is thrown.
                        if (!(file is MetaFile metaFile))
                        {
                            throw new System.IO.InvalidDataException(file.FullName);
                        }
                        int metaFileNum = (int)metaFile.Type;
                        if (metaFileNum >= MyMetaFiles.Length)
                        {
                            throw new System.IO.InvalidDataException($"{file.FullName} - '{metaFile.Type}'");
                        }
                        MyMetaFiles[metaFileNum] = metaFile;
                        // The incoming stream object replaces bootBlock or systemArea outright,
                        // after the same size rules as the host Put. A meta file with no fixed
                        // stream is stored without changing either area.
                        if (metaFile.Type == MetaFileTypes.BootBlock)
                        {
                            if (metaFile.FixedDataStream.IsNotNull() && (metaFile.FixedDataStream.Data.Length != CPM_BLOCKSIZE))
                            {
                                return informator.Set(StatusCode.FileSystemFormatError, $"Boot block not {CPM_BLOCKSIZE} bytes");
                            }
                            if (metaFile.FixedDataStream.IsNotNull())
                            {
                                bootBlock = metaFile.FixedDataStream;
                            }
                        }
                        else if (metaFile.Type == MetaFileTypes.Monitor)
                        {
                            if (metaFile.FixedDataStream.IsNotNull() && (metaFile.FixedDataStream.Data.Length > CPM_BLOCKSIZE * fsInfo.SystemAreaSize))
                            {
                                return informator.Set(StatusCode.FileSystemFormatError, $"Monitor block too big, has {metaFile.FixedDataStream.Data.Length} bytes, max {CPM_BLOCKSIZE * fsInfo.SystemAreaSize}");
                            }
                            if (metaFile.FixedDataStream.IsNotNull())
                            {
                                systemArea = metaFile.FixedDataStream;
                            }
                        }
                    }
                }
                else
                {
                    string filename = file.FileName;
                    string filenameOnDevice = file.FullName;
                    // A missing creation date falls back to ZeroDate1972.
                    WDateTime date = file.CreationDateTime ?? WDateTime.ZeroDate1972;
                    Stream desttype = Stream.Data;
                    byte[] data = null;
                    BFileStream st = file.GetStream(Stream.Data);
                    if (st.IsNotNull())
                    {
                        data = st.Data.ToArray();
                    }

                    // Early capacity check on the data stream, made before any CPMFile is created.
                    if (st.IsNotNull() && (CalcBlockUsage(data.Length) != StatusCode.OK))
                    {
                        informator.Error($"Disk full, file \"{filenameOnDevice}\" with {data.Length} bytes too large");
                        return informator.Set(StatusCode.FileSystemOverflow);
                    }

                    // The full device path is what gets reduced to an 8.3 name.
                    WindowsFSUtils.Utils.FileNameFromHost(filenameOnDevice, 8, 3, out string fileName, out string fileExtension);
                    (fileName, fileExtension) = (ToCPMName(fileName), ToCPMName(fileExtension));
                    CPMFile cpmFile = null;
                    for (int fileNum = 0; fileNum < Files.Count; fileNum++)
                    {
                        CPMFile cur = Files[fileNum];
                        if (StringHelpers.IsCIEQ(fileName, cur.Name) && StringHelpers.IsCIEQ(fileExtension, cur.Extension))
                        {
                            cpmFile = cur;
                            break;
                        }
                    }
                    if (cpmFile.IsNull())
                    {
                        CPMFilesDirectory dir = MFD;
                        cpmFile = new CPMFile(this)
                        {
                            Name = fileName,
                            Extension = fileExtension,
                            Version = file.Version,
                            CreationDateTime = new WDateTime { Date = new WDate { Year = date.Date.Year, Month = date.Date.Month, Day = date.Date.Day }, Time = new WTime() },
                            IsPermanent = file.IsPermanent,
                            DoubleCount = file.DoubleCount
                        };
                        if (cpmFile.CreationDateTime.Date.Year < 1972)
                        {
                            cpmFile.CreationDateTime.Date.Year = 1972;
                        }
                        else if (cpmFile.CreationDateTime.Date.Year > 2099)
                        {
                            cpmFile.CreationDateTime.Date.Year = 2099;
                        }
                        cpmFile.CreationDateTime.Time.Hour = date.Time.Hour;
                        cpmFile.CreationDateTime.Time.Minute = date.Time.Minute;
                        cpmFile.CreationDateTime.Time.Second = date.Time.Second;
                        // The file is marked permanent here even when the copied IsPermanent value
                        // was false.
                        cpmFile.IsPermanent = true;

                        _ = dir.Files.Add(cpmFile);
                        _ = cpmFile.Directories.Add(dir);
                        Files.Add(cpmFile);
                    }

                    // Every stream is checked again for capacity. Only Data streams are accepted;
                    // any other type fails with a format error, and a second Data stream fails as
                    // a duplicate.
                    foreach (BFileStream stream in file.Streams)
                    {
                        desttype = stream.Type;
                        data = stream.Data.ToArray();
                        if (CalcBlockUsage(data.Length) != StatusCode.OK)
                        {
                            return informator.Set(StatusCode.FileSystemOverflow, $"Disk full, file \"{filenameOnDevice}\" with {data.Length} bytes too large");
                        }

                        BFixedBlocksSizeStream destStream;
                        if (desttype == Stream.Data)
                        {
                            destStream = cpmFile.DataStream;
                        }
                        else
                        {
                            return informator.Set(StatusCode.FileSystemFormatError, "Illegal stream code: '" + desttype.GetExternalName() + "'");
                        }

                        if (destStream.IsNotNull())
                        {
                            return informator.Set(StatusCode.FileSystemDuplicate, $"Duplicate filename/stream {fileName}{fileExtension} {desttype.GetExternalName()}");
                        }
                        destStream = new BFixedBlocksSizeStream { Type = desttype };
                        if (desttype == Stream.Data)
                        {
                            cpmFile.DataStream = destStream;
                            cpmFile.DataStream.IsValid = true;
                        }
                        destStream.Data = new FixedSizeBlocksImage(data.Length);
                        destStream.Data.Bytes.Put(0, data);
                    }
                }
            }
            else
            {
                informator.Error($"CPMFileSystem does not support directories {file.FullName}");
                return informator.Set(StatusCode.FileSystemNotSupportedFeature, $"CPMFileSystem does not support directories {file.FullName}");
            }
            return StatusCode.OK;
        }

        /// <summary>
        /// Reorders Files according to the OrderInfo meta file. Render calls this first, so cluster
        /// layout and directory order follow the sorted list.
        /// </summary>
        public override void SortFiles()
        {
            _ = FileSort.SortFiles(MyMetaFiles[(int)MetaFileTypes.OrderInfo], Files);
        }

        /// <summary>
        /// The image is cleared before anything is written, so unused blocks, the clusters of
        /// non-permanent files and the cluster slack come out as zeros. Layout must run before
        /// RenderDirectory and RenderFileData, because it assigns the clusters and record counts
        /// that both of them read.
        /// </summary>
        public override StatusCode Render()
        {
            StatusCode stc;

            SortFiles();

            MyImage.Bytes.Set(0);

            stc = Layout();
            if (stc != StatusCode.OK)
            {
                return informator.ErrorCode;
            }

            if (bootBlock.Data.IsNotNull())
            {
                Render(bootBlock);
            }
            else
            {
                Render(noBootBlock);
            }

            if (systemArea.Data.IsNotNull())
            {
                Render(systemArea);
            }

            stc = RenderDirectory();
            if (stc != StatusCode.OK)
            {
                return informator.ErrorCode;
            }

            RenderFileData();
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

        public override void DiagDir(System.IO.TextWriter stream)
        {
            Dir(stream);
        }

        /// <summary>
        /// Prints one line per file, then totals for used and free blocks, adding the
        /// directory-derived figures only when they differ.
        /// </summary>
        public override void Dir(System.IO.TextWriter stream)
        {
            string entryAsText = string.Empty;

            for (int fileNum = 0; fileNum < Files.Count; fileNum++)
            {
                entryAsText = DirectoryEntryAsText(Files[fileNum]);
                stream.WriteLine(entryAsText);
            }

            string diffText = usedFileBlocks != fsUsedFileBlocks ? $" (FS specified {fsUsedFileBlocks} blocks)" : string.Empty;
            stream.WriteLine($" {Files.Count} files, {usedFileBlocks} blocks{diffText}");

            diffText = freeBlocks != fsFreeBlocks ? $" (FS specified {fsFreeBlocks} free blocks)" : string.Empty;
            stream.WriteLine($" {freeBlocks} Free blocks{diffText}");
            stream.WriteLine();
        }

        /// <summary>
        /// Trailing padding is trimmed, and an empty name becomes "_". Parse stores the extension
        /// with its leading dot, so the name, extension and stream name are joined without adding a
        /// separator.
        /// </summary>
        public override string ToHostFileName(BFile file, string streamName)
        {
            string fixedname = WindowsFSUtils.Utils.CheckSpecialNames(file.Name.TrimEnd());
            string fileExt = file.Extension.TrimEnd();
            if (fixedname.Length == 0) fixedname = "_";

            string s = fixedname;
            if (StringHelpers.IsNotNullOrEmpty(fileExt)) s += fileExt;
            if (StringHelpers.IsNotNullOrEmpty(streamName)) s += streamName;
            return s;
        }

        public override string FromHostFileName(string hostFileName, out string fileName, out string fileExtension)
        {
            return WindowsFSUtils.Utils.FileNameFromHost(hostFileName, 8, 3, out fileName, out fileExtension);
        }

        public override string[] FileOrder() => CPMFileOrder;

        #region auxilary procedures

        /// <summary>
        /// Usable image blocks, capped at 65535.
        /// </summary>
        private long BlocksCount
        {
            get
            {
                if (MyImage.UsableBlocksCount > CPM_MAX_BLOCKCOUNT)
                {
                    return CPM_MAX_BLOCKCOUNT;
                }
                else
                {
                    return MyImage.UsableBlocksCount;
                }
            }
        }

        /// <summary>
        /// The base image has to be a FixedSizeBlocksImageOverSized; any other image type makes
        /// this cast throw.
        /// </summary>
        private FixedSizeBlocksImageOverSized MyImage => (FixedSizeBlocksImageOverSized)base.Image;

        /// <returns>start block and end block</returns>
        private (long StartBlockNum, long EndBlockNum) GetBlockNumsForCluster(ushort clusterNum)
        {
            // Cluster blocks begin one block past SystemAreaSize, and the end is exclusive. For
            // example, with SystemAreaSize 2 and 8 blocks per cluster, cluster 3 covers blocks 27
            // to 34, and the end value returned is 35.
            long start = fsInfo.SystemAreaSize + 1 + (clusterNum * fsInfo.ClusterLengthInBlocks);
            long end = fsInfo.SystemAreaSize + 1 + ((clusterNum + 1) * fsInfo.ClusterLengthInBlocks);
            return (start, end);
        }

        private FixedSizeBlocksImage GetCluster(ushort clusterNum)
        {
            (long start, long end) = GetBlockNumsForCluster(clusterNum);
            return MyImage[new MyRange(start, end)];
        }

        /// <summary>
        /// One contiguous slice from the first block of fromClusterNum up to the exclusive end of
        /// toClusterNum.
        /// </summary>
        private FixedSizeBlocksImage GetClusters(ushort fromClusterNum, ushort toClusterNum)
        {
            (long clusterStart, long _) = GetBlockNumsForCluster(fromClusterNum);
            (long _, long clusterEnd) = GetBlockNumsForCluster(toClusterNum);
            return MyImage[new MyRange(clusterStart, clusterEnd)];
        }

        private void Parse(BFixedBlocksSizeStream stream, ushort start, ushort blkCount = 1)
        {
            stream.Data = MyImage[new MyRange(start, start + blkCount)];
        }

        /// <summary>
        /// Takes blkCount blocks starting at a byte offset inside block start, and wraps them in a
        /// new image.
        /// </summary>
        private void Parse(BFixedBlocksSizeStream stream, ushort start, ushort byteOffset, ushort blkCount)
        {
            stream.Data = new FixedSizeBlocksImage(MyImage.BlkGetBlocks(start, byteOffset, blkCount));
        }

        private static void Parse(BFixedBlocksSizeStream stream, byte[] data)
        {
            stream.Data = new FixedSizeBlocksImage(data);
        }

        /// <summary>
        /// Streams are compared by reference: systemArea goes to SystemAreaFrom, and any other
        /// stream, meaning the boot block or noBootBlock, goes to BootBlockFrom.
        /// </summary>
        private void Render(BFixedBlocksSizeStream stream)
        {
            long start = stream == systemArea ? fsInfo.SystemAreaFrom : fsInfo.BootBlockFrom;
            MyImage.BlkPutBytes(start, 0, stream.Data.ToArray());
        }

        /// <summary>
        /// Writes the stream cluster by cluster at each listed cluster's first block, and the last
        /// slice may be short. For example, with 1024-byte clusters and 2500 bytes of data, the
        /// slices are 0–1024, 1024–2048 and 2048–2500. Layout supplies exactly as many clusters as
        /// the data needs.
        /// </summary>
        private void Render(BFixedBlocksSizeStream stream, List<ushort> clusters)
        {
            byte[] data = stream.Data.ToArray();
            long clusterBytes = fsInfo.ClusterLengthInBlocks * CPM_BLOCKSIZE;
            for (int clusNum = 0; clusNum < clusters.Count; clusNum++)
            {
                (long clusStart, long _) = GetBlockNumsForCluster(clusters[clusNum]);
                long pos = clusNum * clusterBytes;
                MyImage.BlkPutBytes(clusStart, 0, data[(int)pos..(int)Math.Min(pos + clusterBytes, data.Length)]);
            }
        }

        private long NeededClusters(long byteCount) => FixedSizeBlocksImage.NeededBlocks(byteCount, fsInfo.ClusterLengthInBlocks * CPM_BLOCKSIZE);

        // записей каталога на файл: по 16 кластеров в записи, хотя бы одна
        private int NeededEntries(long byteCount) => (int)Math.Max(1, (NeededClusters(byteCount) + fsInfo.DirectoryEntryLength - 17) / (fsInfo.DirectoryEntryLength - 16));

        /// <summary>
        /// Whole clusters after the system area and the extra block, directory clusters included.
        /// For example, 2000 blocks, SystemAreaSize 2 and 8 blocks per cluster give 1997 / 8 = 249.
        /// </summary>
        private long ClustersCount => (BlocksCount - fsInfo.SystemAreaSize - 1) / fsInfo.ClusterLengthInBlocks;

        /// <summary>
        /// Directory bytes divided by the entry length. For example, clusters 0–1 with 8 blocks
        /// each at 128 bytes and 32-byte entries give 2 × 8 × 128 / 32 = 64 entries.
        /// </summary>
        private int DirectoryEntriesCount => (fsInfo.DirectoryClusterEnd - fsInfo.DirectoryClusterStart + 1) * fsInfo.ClusterLengthInBlocks * CPM_BLOCKSIZE / fsInfo.DirectoryEntryLength;

        private static string ToCPMName(string name)
        {
            // CP/M хранит имена заглавными буквами, без символов <>.,;:=?*[] и пробелов
            char[] chars = name.ToUpperInvariant().ToCharArray();
            // A dot is replaced only after the first position. An extension passed in with its
            // leading dot keeps it, so "a.b c" becomes "A_B_C" while ".com" becomes ".COM".
            for (int i = 0; i < chars.Length; i++)
            {
                if ((chars[i] <= ' ') || (chars[i] > '~') || ("<>,;:=?*[]".IndexOf(chars[i]) >= 0) || ((chars[i] == '.') && (i > 0)))
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Clears one stream's change flag; a null stream is ignored.
        /// </summary>
        private void MarkFilestreamAsChanged(BFixedBlocksSizeStream stream)
        {
            if (stream.IsNull())
            {
                return;
            }

            stream.IsChanged = false;
            _ = ChangedData.IsNotNull();
        }

        /// <summary>
        /// Does nothing when no change map exists. Otherwise it clears the boot, system-area and
        /// file-stream flags, reads the structure-change bit from ChangedData, and rebuilds each
        /// file's IsChanged from its data stream's flag.
        /// </summary>
        private void MarkFilestreamsAsChanged()
        {
            if (ChangedData.IsNull())
                return;

            MarkFilestreamAsChanged(bootBlock);
            MarkFilestreamAsChanged(systemArea);
            isStructChanged = ChangedData.Get(1);
            for (int i = 0; i < Files.Count; i++)
            {
                CPMFile file = Files[i];
                MarkFilestreamAsChanged(file.DataStream);
                file.IsChanged = false;
                if (file.DataStream.IsNotNull())
                {
                    file.IsChanged |= file.DataStream.IsChanged;
                }
            }
        }

        // presump free space on disc
        private StatusCode CalcBlockUsage(int testDataSize)
        {
            ushort countUsed = 0;
            int entriesUsed = 0;
            for (int fileNum = 0; fileNum < Files.Count; fileNum++)
            {
                // файл без данных (ещё добавляемый в Put) получает запись только при размещении
                if (Files[fileNum].DataStream.IsNotNull())
                {
                    long length = Files[fileNum].DataStream.Data.Length;
                    countUsed += (ushort)(NeededClusters(length) * fsInfo.ClusterLengthInBlocks);
                    entriesUsed += NeededEntries(length);
                }
                else if (testDataSize == 0)
                {
                    // In recompute mode, a file that has no data stream still reserves one
                    // directory entry.
                    entriesUsed++;
                }
            }

            if (testDataSize > 0)
            {
                countUsed += (ushort)(NeededClusters(testDataSize) * fsInfo.ClusterLengthInBlocks);
                entriesUsed += NeededEntries(testDataSize);
            }

            // блоки области данных без каталога
            ushort blocksOnDevice = (ushort)((ClustersCount - fsInfo.DirectoryClusterEnd - 1) * fsInfo.ClusterLengthInBlocks);
            if (countUsed > blocksOnDevice)
            {
                return informator.Set(StatusCode.FileSystemOverflow, $"Disk full, {countUsed} blocks needed, {blocksOnDevice} on disk");
            }
            if (entriesUsed > DirectoryEntriesCount)
            {
                return informator.Set(StatusCode.FileSystemOverflow, $"Directory full, {entriesUsed} entries needed, {DirectoryEntriesCount} on disk");
            }
            if (testDataSize > 0)
            {
                return StatusCode.OK;
            }
            usedFileBlocks = countUsed;
            if (Files.Count > 0)
            {
                ushort recognizionFileSizeMinimum = (ushort)(usedFileBlocks / Files.Count);
                if (recognizionFileSizeMinimum < 1)
                {
                    recognizionFileSizeMinimum = 1;
                }
                _ = (ushort)(freeBlocks / recognizionFileSizeMinimum + 1);
            }
            freeBlocks = (ushort)(blocksOnDevice - usedFileBlocks);

            return StatusCode.OK;
        }

        /// <summary>
        /// Returns the first file whose name and extension match case-insensitively, or null.
        /// </summary>
        private CPMFile Find(string filnam, string ext)
        {
            CPMFile file = null;
            for (int i = 0; i < Files.Count; i++)
            {
                CPMFile cur = Files[i];
                if (StringHelpers.IsCIEQ(cur.Name, filnam) && StringHelpers.IsCIEQ(cur.Extension, ext))
                {
                    file = cur;
                    break;
                }
            }
            return file;
        }

        /// <summary>
        /// Counts the files with this name and extension (compared case-insensitively) that have
        /// the given permanence.
        /// </summary>
        private uint FindDoublesCount(string filnam, string ext, bool isPermanent)
        {
            uint result = 0;
            for (int i = 0; i < Files.Count; i++)
            {
                CPMFile cur = Files[i];
                if (StringHelpers.IsCIEQ(cur.Name, filnam) && StringHelpers.IsCIEQ(cur.Extension, ext) && (cur.IsPermanent == isPermanent))
                {
                    result++;
                }
            }
            return result;
        }

        #endregion

        #region Parsing

        /// <summary>
        /// Reads the entire directory area as one byte array. An entry is in use only when its
        /// first byte is 0; rendered empty entries are filled with 0xE5 and are skipped. Bytes 1–8
        /// hold the name, 9–11 the extension, 12 the extent number, 15 the record count, and 16
        /// onward one cluster number per byte.
        /// </summary>
        private StatusCode ParseDirectory()
        {
            CPMFilesDirectory root = MFD;
            usedFileBlocks = 0;
            fsUsedFileBlocks = 0;
            freeBlocks = 0;
            fsFreeBlocks = 0;
            (long directoryStart, _) = GetBlockNumsForCluster(fsInfo.DirectoryClusterStart);
            (_, long directoryEnd) = GetBlockNumsForCluster(fsInfo.DirectoryClusterEnd);
            SmartArray<byte> dirSector = GetClusters(fsInfo.DirectoryClusterStart, fsInfo.DirectoryClusterEnd).Bytes;
            for (long blkNum = directoryStart; blkNum < directoryEnd; blkNum++)
            {
                BlockDesc.Set(blkNum, "$Directory");
            }

            long rec = 0;
            while (rec < dirSector.Length)
            {
                if (dirSector[rec] == 0)
                {
                    string fname = dirSector[new MyRange(rec + 1, rec + 9)].ToASCII().TrimEnd();
                    string ext = dirSector[new MyRange(rec + 9, rec + 12)].ToASCII().TrimEnd();
                    ext = ext.Length > 0 ? "." + ext : string.Empty;
                    ushort extNum = dirSector[rec + 12];

                    CPMFile file = null;
                    // Extent 0 creates the file. A later extent must find the file an earlier
                    // entry created, otherwise an exception is thrown; RenderDirectoryEntry writes
                    // each file's extents consecutively from 0, which satisfies this.
                    if (extNum == 0)
                    {
                        file = new CPMFile(this)
                        {
                            Name = fname,
                            Extension = ext,
                            IsPermanent = true
                        };
                    }
                    else
                    {
                        for (int fileNum = 0; fileNum < Files.Count; fileNum++)
                        {
                            if (StringHelpers.IsCIEQ(Files[fileNum].Name, fname) && StringHelpers.IsCIEQ(Files[fileNum].Extension, ext))
                            {
                                file = Files[fileNum];
                                break;
                            }
                        }
                    }
                    if (file.IsNull())
                    {
                        throw new SystemException("File '" + fname + ext + "' has extension header, but not found in directory");
                    }

                    _ = file.Clusters.Count;
                    // Record counts from all extents are added up, and the length is a whole
                    // number of records. For example, 128 + 5 records give 133 × 128 = 17024
                    // bytes.
                    file.SectorsCount = (ushort)(file.SectorsCount + dirSector[rec + 15]);
                    for (long dirRec = 0; dirRec < 16; dirRec++)
                    {
                        // A zero byte marks an unused cluster slot. Only 16 slots per entry are
                        // read, whatever DirectoryEntryLength is.
                        if (dirSector[rec + 16 + dirRec] != 0)
                        {
                            file.Clusters.Add((ushort)dirSector[rec + 16 + dirRec]);
                            fsUsedFileBlocks += fsInfo.ClusterLengthInBlocks;
                        }
                    }
                    file.Length = file.SectorsCount * CPM_BLOCKSIZE;

                    if (extNum == 0)
                    {
                        // Files are registered only on their first extent, so each file joins the
                        // root and Files exactly once.
                        _ = BFileSystem.CheckDoubles(root, file);

                        _ = root.Files.Add(file);
                        _ = file.Directories.Add(root);
                        Files.Add(file);
                    }
                }
                rec += fsInfo.DirectoryEntryLength;
            }

            // Fill "block describe" structure
            for (int fileNum = 0; fileNum < Files.Count; fileNum++)
            {
                CPMFile file = Files[fileNum];
                // Only as many blocks as the file has records are labelled, so the unused tail of
                // the last cluster keeps no file label.
                int blocksLeft = file.SectorsCount;
                for (int clusNum = 0; clusNum < file.Clusters.Count; clusNum++)
                {
                    (long clusStart, long clusEnd) = GetBlockNumsForCluster(file.Clusters[clusNum]);
                    for (long blk = clusStart; blk < clusEnd; blk++)
                    {
                        if (blocksLeft == 0)
                        {
                            break;
                        }

                        BlockDesc.Set(blk, $"{file.FullName}");

                        --blocksLeft;
                    }
                    if (blocksLeft == 0)
                    {
                        break;
                    }
                }
            }

            return StatusCode.OK;
        }

        /// <summary>
        /// Copies SectorsCount blocks, one at a time and in cluster order, into a new stream of
        /// file.Length bytes. Here pos counts target blocks, not bytes. Copying stops once the
        /// records run out, even if more clusters are listed.
        /// </summary>
        private void ParseFileData(CPMFile file)
        {
            BFixedBlocksSizeStream s = new BFixedBlocksSizeStream { Type = Stream.Data };
            file.DataStream = s;
            s.Data = new FixedSizeBlocksImage(file.Length);
            s.Data.SetBlockSize(CPM_BLOCKSIZE, null);
            s.Data.SetBlockSize(CPM_BLOCKSIZE);
            int sectorsLeft = file.SectorsCount;
            long pos = 0;
            for (int clusNum = 0; clusNum < file.Clusters.Count; clusNum++)
            {
                (long clusStart, long clusEnd) = GetBlockNumsForCluster(file.Clusters[clusNum]);
                for (long clusBlkNum = clusStart; clusBlkNum < clusEnd; clusBlkNum++)
                {
                    if (sectorsLeft == 0)
                    {
                        break;
                    }

                    s.Data.BlkPutBytes(pos, 0, MyImage.BlkGetBlocks(clusBlkNum, 1)); ++pos;
                    --sectorsLeft;
                }
                if (sectorsLeft == 0)
                {
                    break;
                }
            }
            s.IsValid = true;
        }
        #endregion

        #region Render
        /// <summary>
        /// Writes one line per file index, flagged as deleted, truncated or fully truncated, each
        /// followed by a blank line.
        /// </summary>
        private void RenderMetaInfo(MetaFile outFile)
        {
            List<string> strings = new List<string>(Files.Count);
            for (int i = 0; i < Files.Count; i++)
            {
                CPMFile file = Files[i];
                string delInfo = (file.IsPermanent ? string.Empty : ",deleted");
                delInfo += (file.IsTruncated ? ",truncated" : string.Empty);
                delInfo += (file.IsGoodFile ? string.Empty : ",fully truncated");
                strings.Add($"File[{i}]={file.FileName}{delInfo}");
                _ = file.DataStream.IsNotNull();
                strings.Add(string.Empty);
            }
            outFile.TextStream = new BTextStream { Type = Stream.Text };
            outFile.TextStream.Data.Add(strings);
            outFile.TextStream.IsChanged = isStructChanged;
            outFile.TextStream.IsValid = true;
        }

        /// <summary>
        /// Lists the file names in the current Files order, one per line.
        /// </summary>
        private void RenderOrderInfo(MetaFile outFile)
        {
            List<string> strings = new List<string>(Files.Count);
            for (int i = 0; i < Files.Count; i++)
            {
                CPMFile file = Files[i];
                strings.Add(file.FileName);
            }
            outFile.TextStream = new BTextStream { Type = Stream.Text };
            outFile.TextStream.Data.Add(strings);
            outFile.TextStream.IsChanged = isStructChanged;
            outFile.TextStream.IsValid = true;
        }

        /// <summary>
        /// After a header, lists each file with its index padded to the width of the file count
        /// (with 120 files, index 7 prints as "  7") and "No data." when it has no stream, then
        /// appends the BlockDesc map together with the bad blocks.
        /// </summary>
        private void RenderVolumeInfo(MetaFile outFile)
        {
            List<string> strings = new List<string>(Files.Count);
            strings.Add($"# {outFile.FileName} - info about CP/M volume on {deviceInfo.DeviceName} device.");
            strings.Add($"# Produced by CPMFileSystem");
            strings.Add(string.Empty);
            int numLen = StringHelpers.NumLen(Files.Count);
            for (int i = 0; i < Files.Count; i++)
            {
                CPMFile file = Files[i];
                strings.Add(string.Empty);
                string delInfo = (file.IsPermanent ? string.Empty : ", deleted");
                delInfo += (file.IsTruncated ? ", truncated" : string.Empty);
                delInfo += (file.IsGoodFile ? string.Empty : ", fully truncated");
                strings.Add($"# File {i.ToString().PadLeft(numLen)} \"{file.FileName}\"{delInfo}.");

                if (!file.DataStream.IsNotNull())
                {
                    strings.Add($" No data.");
                }
            }

            strings.Add(string.Empty);
            strings.Add(string.Empty);

            BlockDesc.Render(strings, BadBlocks);

            outFile.TextStream = new BTextStream { Type = Stream.Text };
            outFile.TextStream.Data.Add(strings);
            outFile.TextStream.IsChanged = isStructChanged;
            outFile.TextStream.IsValid = true;
        }

        /// <summary>
        /// Rejects a boot block that is neither empty nor exactly 128 bytes, and a system area
        /// larger than 128 × SystemAreaSize. It then checks capacity and gives each file
        /// consecutive clusters in Files order, non-permanent files included. For example, with the
        /// directory ending at cluster 1 and 1024-byte clusters, a first file of 2500 bytes gets
        /// clusters 2, 3 and 4.
        /// </summary>
        private StatusCode Layout()
        {
            StatusCode stc;

            if (bootBlock.Data.IsNotNull() && (bootBlock.Data.Length > 0) && (bootBlock.Data.Length != CPM_BLOCKSIZE))
            {
                return informator.Set(StatusCode.FileSystemFormatError, $"bootblock has illegal size of {bootBlock.Data.Length} bytes.");
            }

            if (systemArea.Data.IsNotNull() && (systemArea.Data.Length > CPM_BLOCKSIZE * fsInfo.SystemAreaSize))
            {
                return informator.Set(StatusCode.FileSystemFormatError, $"system area has illegal size of {systemArea.Data.Length} bytes.");
            }

            stc = CalcBlockUsage(0);
            if (stc != StatusCode.OK)
            {
                return informator.ErrorCode;
            }

            // файлы размещаются подряд, начиная с первого кластера после каталога
            fileSpaceClusterNum = (ushort)(fsInfo.DirectoryClusterEnd + 1);
            renderFreeClusterNum = fileSpaceClusterNum;
            for (int fileNum = 0; fileNum < Files.Count; fileNum++)
            {
                CPMFile file = Files[fileNum];
                // Length and record count are recomputed from the data streams, so the values left
                // by the directory parse do not affect layout.
                file.Length = file.DataStream.IsNotNull() ? file.DataStream.Data.Length : 0;
                file.SectorsCount = (ushort)MyImage.NeededBlocks(file.Length);
                file.Clusters.Clear();
                for (long clusNum = NeededClusters(file.Length); clusNum > 0; clusNum--)
                {
                    file.Clusters.Add(renderFreeClusterNum++);
                }
            }

            return StatusCode.OK;
        }

        /// <summary>
        /// Writes a file's extents starting at renderDirectoryPos. Each entry is zeroed first, so
        /// its status byte reads as in use to ParseDirectory. With 32-byte entries and 8-block
        /// clusters, an entry holds 16 clusters and 128 records, so a file of 200 records gets
        /// extent 0 with 128 records and extent 1 with 72. Entry count was already checked by
        /// Layout's CalcBlockUsage.
        /// </summary>
        private StatusCode RenderDirectoryEntry(CPMFile f)
        {
            SmartArray<byte> dirSector = GetClusters(fsInfo.DirectoryClusterStart, fsInfo.DirectoryClusterEnd).Bytes;
            if (f.IsNull())
            {
                // пустые записи каталога заполняются 0xE5
                dirSector.Set(renderDirectoryPos, dirSector.Length - renderDirectoryPos, 0xE5);
                return StatusCode.OK;
            }

            // Name padded to 8 characters and extension without its dot padded to 3, giving the 11
            // bytes copied into the entry.
            string name = f.Name.PadRight(8) + f.Extension.TrimStart('.').PadRight(3);
            int clustersPerEntry = fsInfo.DirectoryEntryLength - 16;
            int sectorsPerEntry = clustersPerEntry * fsInfo.ClusterLengthInBlocks;
            int sectorsLeft = f.SectorsCount;
            int extNum = 0;
            do
            {
                long rec = renderDirectoryPos;
                dirSector.Set(rec, fsInfo.DirectoryEntryLength, 0);
                for (int i = 0; i < 11; i++)
                {
                    dirSector[rec + 1 + i] = (byte)name[i];
                }
                // Bits 0–4 of the extent number go in byte 12 and the higher bits in byte 14. For
                // example, extent 33 gives byte 12 = 1 and byte 14 = 1.
                dirSector[rec + 12] = (byte)(extNum & 0x1F);
                dirSector[rec + 14] = (byte)(extNum >> 5);
                dirSector[rec + 15] = (byte)Math.Min(sectorsLeft, sectorsPerEntry);
                for (int i = 0; i < clustersPerEntry; i++)
                {
                    int clusIdx = extNum * clustersPerEntry + i;
                    if (clusIdx < f.Clusters.Count)
                    {
                        dirSector[rec + 16 + i] = (byte)f.Clusters[clusIdx];
                        fsUsedFileBlocks += fsInfo.ClusterLengthInBlocks;
                    }
                }
                sectorsLeft -= sectorsPerEntry;
                extNum++;
                renderDirectoryPos += fsInfo.DirectoryEntryLength;
            } while (sectorsLeft > 0);

            return StatusCode.OK;
        }

        /// <summary>
        /// Writes the entries in Files order, then fills the rest of the directory with the empty
        /// marker. Afterwards fsUsedFileBlocks holds the blocks counted from written entries, and
        /// fsFreeBlocks holds the computed free total.
        /// </summary>
        private StatusCode RenderDirectory()
        {
            fsUsedFileBlocks = 0;
            fsFreeBlocks = 0;
            renderDirectoryPos = 0;
            for (int i = 0; i < Files.Count; i++)
            {
                CPMFile f = Files[i];
                RenderDirectoryEntry(f);
            }
            RenderDirectoryEntry(null);
            fsFreeBlocks = freeBlocks;
            return StatusCode.OK;
        }

        private void RenderFileData()
        {
            // Write permanent (non-deleted) files' data now
            for (int i = 0; i < Files.Count; i++)
            {
                CPMFile file = Files[i];
                if (file.IsPermanent && file.DataStream.IsNotNull())
                {
                    // Clusters of files that are not written keep the zeros left by clearing the
                    // image in Render.
                    Render(file.DataStream, file.Clusters);
                }
            }
        }

        #endregion

        private StatusCode PatchDDSYS(string filnam, string ext, ushort blockcount)
        {
            return StatusCode.OK;
        }

        /// <summary>
        /// The name is left-aligned in 8 columns, the extension (dot included) in 4, and the record
        /// count right-aligned in 6.
        /// </summary>
        private static string DirectoryEntryAsText(CPMFile file)
        {
            return $"{file.Name,-8}{file.Extension,-4}{file.SectorsCount,6:D}";
        }
    }
}
