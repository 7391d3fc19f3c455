/*
 * Maps a DOS-11 magtape image of variable-length records onto a flat file list that is grouped
 * into UIC directories. Parse walks the tape from the start. It takes each 14-byte header record,
 * gathers the data records up to the next tape mark and builds a file through ParseFile, until a
 * tape mark stands where a header should be or the image ends. Put and AddFile add host files,
 * SortFiles orders them by $ORDER.INF, and Render rewrites the whole tape from Files. Files, the
 * MFD directory list and the protections map are shared state rebuilt by Init, so Parse and Zero
 * discard anything added before them.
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
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Stream = Ru.RenleRen.Common.FS.Stream;
using WindowsFSUtils = Ru.RenleRen.Windows.WindowsFSUtils;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// Файловая система DOS-11 на магнитной ленте.
/// </summary>
/// <remarks>
/// Каждый файл: запись заголовка в 14 байт (.MTHDR: имя RADIX-50 в 2 словах, расширение, UIC, защита,
/// резервный байт, дата создания, ещё 3 символа имени), записи данных по 512 байт, метка ленты.
/// Конец данных - ещё две метки ленты. Каталогов на ленте нет: UIC файла становится каталогом, как на дисках DOS-11.
/// </remarks>
public class MTDOS11FileSystem : ImageBasedFileSystem
{
    #region Константы

    // Длина записи заголовка файла
    public const int HeaderRecordSize = 14;

    // Длина записи данных
    public const int DataRecordSize = DOS11Consts.DOS11_BLOCKSIZE;

    // Пользователь по умолчанию
    private const string DefaultUIC = "[1,1]";

    // Защита по умолчанию <233>
    private const byte DefaultProtection = 0x9B;

    // Длина имени и расширения
    private const int NameLength = 9, ExtensionLength = 3;

    #endregion

    #region Поля

    private readonly MTDOS11FSInfo fsInfo;
    /// <summary>
    /// Taken from the FS info's Parent at construction; Dir, DiagDir and the volume info file read
    /// its names, so a null Parent makes them throw.
    /// </summary>
    private readonly RecordDeviceInfo deviceInfo;

    /// <summary>
    /// Корень: в Directories - каталоги по UIC.
    /// </summary>
    private UserFilesDirectory MFD;

    // Файлы в порядке ленты
    private List<DOS11File> Files;

    // Защита файлов из $META.INF: [g,m]ИМЯ.РАС -> код
    private Dictionary<string, byte> protections;

    // Записи данных и метки ленты (для DiagDir)
    private long dataRecords;
    /// <summary>
    /// Counts marks read by Parse, including the one ending the data; like dataRecords it is raised
    /// only by Parse.
    /// </summary>
    private long tapeMarks;
    /// <summary>
    /// True when a tape mark was found where a header was expected, false when Parse ran off the
    /// end of the image.
    /// </summary>
    private bool isLogicalEnd;

    /// <summary>
    /// Set by AddFile and passed to RenderText when meta files are generated in Get.
    /// </summary>
    private bool isStructChanged;

    #endregion

    #region Свойства

    public override FileSystem FileSystem => FileSystem.DOS11;

    public override Stream Streams => Stream.Data;

    public override int FilesCount => Files.Count;

    public override bool IsWideListingNeeded => false;

    /// <summary>
    /// Cast on each use; a tape image of another type throws InvalidCastException.
    /// </summary>
    private VariableSizeBlocksImage MyImage => (VariableSizeBlocksImage)base.Image;

    #endregion

    #region Создатели

    public MTDOS11FileSystem(IInformator pInformator, MTDOS11FSInfo pFSInfo, bool pIsReadonly, BlocksImage pImageData,
        BoolArray pChangedBlocks, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
        : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
    {
        fsInfo = pFSInfo;
        deviceInfo = pFSInfo.Parent;

        // Init creates the empty collections, so the object is usable before Parse runs.
        Init();
    }

    #endregion

    #region BFileSystem

    public override void Init()
    {
        MFD = new UserFilesDirectory(this);
        Files = new List<DOS11File>();
        // Protection keys such as [1,1]PIP.SAV are matched without regard to case.
        protections = new Dictionary<string, byte>(StringComparer.OrdinalIgnoreCase);
        dataRecords = 0;
        tapeMarks = 0;
        isLogicalEnd = false;
        isStructChanged = false;
    }

    public override void Destroy()
    {
        MFD = null;
        Files = null;
    }

    public override StatusCode Parse()
    {
        // Starting from Init means a repeated Parse never duplicates files or counts.
        Init();

        MyImage.Rewind();
        while (true)
        {
            MyImage.Read();
            // IsError after a read is taken as the physical end of the image; files parsed so far
            // are kept.
            if (MyImage.IsError)
            {
                // физический конец ленты
                break;
            }

            // A mark in header position follows the previous file's own mark, so the two form the
            // double mark ending the data; on a blank tape it is the first record.
            if (MyImage.IsEndOfFile)
            {
                // метка ленты на месте заголовка - конец данных
                tapeMarks++;
                isLogicalEnd = true;
                break;
            }

            SmartArray<byte> header = MyImage.CurrentBlock;
            // Any other length aborts with a format error, leaving already parsed files in Files.
            if (header.Length != HeaderRecordSize)
            {
                return informator.Set(StatusCode.FileSystemFormatError,
                                      $"Tape record {MyImage.CurrentBlockNum} has {header.Length} bytes, not a {HeaderRecordSize}-byte file header");
            }

            List<byte> data = new List<byte>();
            // Data records of any length are concatenated until a tape mark or the end of the
            // image; the closing mark is consumed by the last Read.
            for (MyImage.Read(); !MyImage.IsError && !MyImage.IsEndOfFile; MyImage.Read())
            {
                data.AddRange(MyImage.CurrentBlock.ToArray());
                dataRecords++;
            }

            // ParseFile runs even when the data ended without a mark, so a truncated last file is
            // still listed.
            ParseFile(new MTFileHeader(header), data.ToArray());

            if (MyImage.IsError)
            {
                // Files[^1] is the file ParseFile just appended.
                informator.Warning($"File {Files[^1].FileName}: no tape mark before the end of the tape");
                break;
            }

            // Counts the mark that closed this file.
            tapeMarks++;
        }

        return StatusCode.OK;
    }

    public override StatusCode Zero()
    {
        Init();
        // With Files empty after Init, Render writes just the two end-of-data tape marks.
        return Render();
    }

    public override BFile Get(int fileIdx)
    {
        BFile file = null;
        // Negative indices address meta files; boot block and monitor types, unknown indices and
        // indices past the last file all return null.
        if (fileIdx < 0)
        {
            MetaFileDescription desc = MetaFiles.Get(fileIdx);
            if (desc.IsNotNull() && desc.Type != MetaFileTypes.BootBlock && desc.Type != MetaFileTypes.Monitor)
            {
                MetaFile newbFile = new MetaFile(this, desc.Type)
                {
                    Name = desc.FileName,
                    Extension = desc.ExtensionName
                };
                newbFile.Directories.Add(new UserFilesDirectory(this, desc.DirectoryName));
                newbFile.IsFixed = true;
                List<string> strings = new List<string>(Files.Count);
                if (desc.Type == MetaFileTypes.MetaInfo)
                {
                    // Lines look like File[0]=[1,1]PIP.SAV,<233>, the form that Put(BFile) parses
                    // back into protections.
                    for (int i = 0; i < Files.Count; i++)
                    {
                        strings.Add($"File[{i}]={FullName(Files[i])},<{OctalConverters.Octal(Files[i].ProtectionCode, 3)}>");
                    }
                }
                else if (desc.Type == MetaFileTypes.OrderInfo)
                {
                    // One full name per line in tape order, the form that SortFiles reads back.
                    for (int i = 0; i < Files.Count; i++)
                    {
                        strings.Add(FullName(Files[i]));
                    }
                }
                else if (desc.Type == MetaFileTypes.VolumeInfo)
                {
                    strings.Add($"# {newbFile.FileName} - info about {FileSystem.GetName()} magtape on {deviceInfo.DeviceName} device.");
                    strings.Add($"# Produced by {GetType().Name}");
                    strings.Add(string.Empty);
                    using (StringWriter sw = new StringWriter())
                    {
                        DiagDir(sw);
                        // The DiagDir summary becomes the text of the volume info file, with blank
                        // lines dropped.
                        strings.AddRange(sw.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
                    }
                }

                newbFile.RenderText(strings, isStructChanged);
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
        // A host file that MetaFiles recognises is kept as a meta file instead of being written to
        // tape.
        int metaFileNum = MetaFiles.CheckAndCreate(hostFileName, this, data, out MetaFile metaFile);
        if (metaFileNum > 0)
        {
            return Put(metaFile);
        }

        // Plain host files go to the default UIC [1,1] with protection <233>.
        return AddFile(SearchOrAddUFD(null), hostFileName, WDateTime.Convert(hostFileDate), DefaultProtection, data);
    }

    public override StatusCode Put(BFile file)
    {
        if (file is MetaFile metaFile)
        {
            // Replaces any earlier meta file of this type; an $ORDER.INF stored here is what
            // SortFiles later reads.
            MyMetaFiles[(int)metaFile.Type] = metaFile;
            if (metaFile.Type == MetaFileTypes.MetaInfo && metaFile.TextStream.IsNotNull())
            {
                // File[n]=[g,m]ИМЯ.РАС,<233>
                foreach (string line in metaFile.TextStream.Data.ToStrings())
                {
                    // For File[3]=[1,1]PIP.SAV,<233>, from is the index of '=' and to that of
                    // ',<', so the key is [1,1]PIP.SAV and octal 233 gives 155 (0x9B); a line that
                    // fails to convert only raises a warning.
                    int from = line.IndexOf('='), to = line.LastIndexOf(",<");
                    if (line.StartsWith("File[") && from > 0 && to > from)
                    {
                        try
                        {
                            protections[line[(from + 1)..to]] = (byte)OctalConverters.Octal(line[(to + 2)..].TrimEnd('>'));
                        }
                        catch
                        {
                            informator.Warning($"{metaFile.FileName}: bad line '{line}'");
                        }
                    }
                }
            }

            return StatusCode.OK;
        }

        BFileStream st = file.GetStream(Stream.Data);
        byte[] data = st.IsNotNull() ? st.Data.ToArray() : Array.Empty<byte>();
        // The modify date is used when it carries a date, otherwise the creation date; AddFile
        // still replaces an unusable date with today.
        WDateTime date = file.ModifyDateTime.IsNotNull() && file.ModifyDateTime.Date.IsNotNull() && file.ModifyDateTime.Date.HasDate
                             ? file.ModifyDateTime
                             : file.CreationDateTime;
        // Only the first directory counts; a file with none lands in [1,1].
        UserFilesDirectory dir = SearchOrAddUFD(file.Directories.Count > 0 ? file.Directories[0].DirectoryName : null);
        // Protection comes from the file itself when it is a DOS11File, else from a $META.INF
        // entry for the same directory and name, else <233>.
        byte protection = file is DOS11File dosFile
                              ? dosFile.ProtectionCode
                              : protections.TryGetValue(dir.DirectoryName + file.Name + file.Extension, out byte code) ? code : DefaultProtection;

        return AddFile(dir, file.Name + file.Extension, date, protection, data);
    }

    /// <summary>
    /// Порядок файлов на ленте - по строкам $ORDER.INF ([g,m]ИМЯ.РАС или ИМЯ.РАС); остальные - за ними, в порядке поступления.
    /// </summary>
    public override void SortFiles()
    {
        // Without an order file the list keeps its current order.
        MetaFile order = MyMetaFiles[(int)MetaFileTypes.OrderInfo];
        if (order.IsNull() || order.TextStream.IsNull())
        {
            return;
        }

        List<string> lines = new List<string>(order.TextStream.Data.ToStrings().Trim());
        // Each file ranks by its first matching line; ties and unlisted files keep their previous
        // order through idx. Lines [1,1]B.SAV and A.MAC with files A.MAC, C.TXT and B.SAV in [1,1]
        // give B.SAV, A.MAC, C.TXT.
        Files = Files.Select((file, idx) => (file, idx, pos: Position(lines, file)))
                     .OrderBy(x => x.pos)
                     .ThenBy(x => x.idx)
                     .Select(x => x.file)
                     .ToList();
    }

    public override StatusCode Render()
    {
        // Sorting first makes the tape follow an $ORDER.INF that has been put.
        SortFiles();

        MyImage.Rewind();
        foreach (DOS11File file in Files)
        {
            MyImage.Write(RenderHeader(file));
            byte[] data = file.DataStream.IsNotNull() ? file.DataStream.Data.ToArray() : Array.Empty<byte>();
            // Data is cut into 512-byte records with the last one zero-padded. 1000 bytes give a
            // full record plus one of 488 bytes and 24 zeros, so the file reads back as 1024
            // bytes. An empty file gets only its header and mark.
            for (int from = 0; from < data.Length; from += DataRecordSize)
            {
                byte[] record = new byte[DataRecordSize];
                Array.Copy(data, from, record, 0, Math.Min(DataRecordSize, data.Length - from));
                MyImage.Write(new SmartArray<byte>(record));
            }

            // Each file's own mark ends its data records.
            MyImage.WriteEndOfFile();
        }

        // конец данных
        MyImage.WriteEndOfFile();
        // With no files, these two marks are the whole tape, which Parse reads as an empty volume.
        MyImage.WriteEndOfFile();

        return StatusCode.OK;
    }

    public override StatusCode Patch()
    {
        // Nothing is patched here; both calls report success.
        return StatusCode.OK;
    }

    public override StatusCode UnPatch()
    {
        return StatusCode.OK;
    }

    public override void DiagDir(TextWriter stream)
    {
        // Counts reflect the last Parse, since Init resets them and only Parse raises them.
        stream.WriteLine($"{FileSystem.GetName()} magtape on {deviceInfo.DeviceName}: {Files.Count} files, {dataRecords} data records of {DataRecordSize} bytes, {tapeMarks} tape marks");
        stream.WriteLine(isLogicalEnd ? "End of data: double tape mark" : "End of data: end of the tape image");
        foreach (UserFilesDirectory dir in MFD.Directories)
        {
            stream.WriteLine($"UIC {dir.DirectoryName}: {dir.Files.Count} files");
        }
    }

    public override void Dir(TextWriter stream)
    {
        stream.WriteLine();
        stream.WriteLine($"DIRECTORY {deviceInfo.Mnemonic}:");
        stream.WriteLine();
        long blocks = 0;
        foreach (DOS11File f in Files)
        {
            // Lengths are in 512-byte records, rounded up, matching what Render writes.
            long length = RecordsCount(f);
            blocks += length;
            // Directories[0] is set for every file in Files, because ParseFile and AddFile both
            // add it.
            stream.WriteLine($"{f.FileName,-13}{length,7}  {f.CreationDateTime.Date.DisplayDate,11}  {f.Directories[0].DirectoryName,-9} <{OctalConverters.Octal(f.ProtectionCode, 3)}>");
        }

        stream.WriteLine();
        stream.WriteLine($"TOTL BLKS: {blocks,5}");
        stream.WriteLine($"TOTL FILES: {Files.Count,4}");
    }

    public override string ToHostFileName(BFile file, string streamName) => WindowsFSUtils.Utils.HostFileName(file, streamName);

    public override string FromHostFileName(string hostFileName, out string fileName, out string fileExtension)
    {
        // Names are limited to 9 characters and extensions to 3.
        return WindowsFSUtils.Utils.FileNameFromHost(hostFileName, NameLength, ExtensionLength, out fileName, out fileExtension);
    }

    public override string[] FileOrder() => DOS11Consts.DOS11FileOrder;

    #endregion

    #region Разбор

    private void ParseFile(MTFileHeader header, byte[] data)
    {
        // A blank extension yields no dot; otherwise a dot is prefixed, which RenderHeader strips
        // again.
        string ext = header.FileExt ?? string.Empty;
        // Tape headers carry only a date, so the time is zero; the gathered data becomes the data
        // stream.
        DOS11File file = new DOS11File(this)
        {
            Name = header.FileName,
            Extension = ext.Length > 0 ? "." + ext : string.Empty,
            Version = string.Empty,
            CreationDateTime = new WDateTime { Date = header.CreationDate.Date, Time = WTime.ZeroTime },
            IsPermanent = true,
            ProtectionCode = header.ProtectionCode,
            DataStream = new BFixedBlocksSizeStream { Type = Stream.Data, Data = new FixedSizeBlocksImage(data), IsValid = true }
        };

        // The header's owner UIC selects or creates the directory.
        UserFilesDirectory dir = SearchOrAddUFD(header.Owner.UserIdentificationCode);
        // Duplicates are checked against the target directory before the file joins that directory
        // and the tape-order list.
        BFileSystem.CheckDoubles(dir, file);
        dir.Files.Add(file);
        file.Directories.Add(dir);
        Files.Add(file);
    }

    #endregion

    #region Запись

    private UserFilesDirectory SearchOrAddUFD(string directoryName)
    {
        // An empty or named directory falls back to [1,1]; any other name is normalised through
        // UIC before the case-insensitive search.
        directoryName = new UIC(directoryName.IsNotNullOrEmpty() && !UserFilesDirectory.IsNamed(directoryName) ? directoryName : DefaultUIC).UserIdentificationCode;
        for (int i = 0; i < MFD.Directories.Count; i++)
        {
            if (MFD.Directories[i].DirectoryName.IsCIEQ(directoryName))
            {
                return (UserFilesDirectory)MFD.Directories[i];
            }
        }

        // New directories are appended to MFD, so DiagDir lists UICs in first-use order.
        UserFilesDirectory dir = new UserFilesDirectory(this, new UIC(directoryName));
        MFD.Directories.Add(dir);
        return dir;
    }

    private StatusCode AddFile(UserFilesDirectory dir, string hostFileName, WDateTime date, byte protection, byte[] data)
    {
        // The name is uppercased before it is split into at most 9 name and 3 extension
        // characters.
        WindowsFSUtils.Utils.FileNameFromHost(hostFileName.ToUpperInvariant(), NameLength, ExtensionLength, out string fileName, out string fileExtension);
        string ext = fileExtension.TrimStart('.');
        // Spaces and dots are rejected separately, even if IsRadix50 accepts them.
        if (fileName.IsNullOrEmpty() || !Converters.IsRadix50(fileName + ext) || (fileName + ext).IndexOfAny(new[] { ' ', '.' }) >= 0)
        {
            return informator.Set(StatusCode.FileSystemFormatError, $"Illegal DOS-11 file name \"{hostFileName}\"");
        }

        // An absent or bad date becomes today; the year is then clamped, so 1965 becomes 1970 and
        // years after DOS11DateOverflowYear become that year.
        WDate fileDate = date.IsNotNull() && date.Date.IsNotNull() && date.Date.IsDateGood ? date.Date : WDate.Now;
        fileDate = new WDate { Year = Math.Clamp(fileDate.Year, 1970u, (uint)DOS11Date.DOS11DateOverflowYear), Month = fileDate.Month, Day = fileDate.Day };

        DOS11File file = new DOS11File(this)
        {
            Name = fileName,
            Extension = ext.Length > 0 ? "." + ext : string.Empty,
            Version = string.Empty,
            CreationDateTime = new WDateTime { Date = fileDate, Time = WTime.ZeroTime },
            IsPermanent = true,
            ProtectionCode = protection,
            DataStream = new BFixedBlocksSizeStream { Type = Stream.Data, Data = new FixedSizeBlocksImage(data), IsValid = true, IsChanged = true }
        };

        BFileSystem.CheckDoubles(dir, file);
        dir.Files.Add(file);
        file.Directories.Add(dir);
        Files.Add(file);
        // Marks the structure as changed for meta files generated later.
        isStructChanged = true;

        return StatusCode.OK;
    }

    /// <summary>
    /// Запись заголовка файла (14 байт).
    /// </summary>
    private SmartArray<byte> RenderHeader(DOS11File file)
    {
        // The header struct is laid over this 14-byte buffer, so setting its properties fills the
        // returned record.
        SmartArray<byte> record = new SmartArray<byte>(new byte[HeaderRecordSize]);
        MTFileHeader_S header = new MTFileHeader_S(new MappedToByteArray(record))
        {
            FileName = file.Name,
            FileExt = file.Extension.TrimStart('.'),
            Owner = ((UserFilesDirectory)file.Directories[0]).UIC,
            ProtectionCode = file.ProtectionCode,
            Unused1 = 0,
            CreationDate = new DOS11Date(file.CreationDateTime.Date)
        };

        return record;
    }

    #endregion

    #region Вспомогательные

    /// <summary>
    /// Directory name followed by the file name, the form written to $META.INF and $ORDER.INF
    /// lines.
    /// </summary>
    private static string FullName(DOS11File file) => file.Directories[0].DirectoryName + file.FileName;

    private static long RecordsCount(DOS11File file)
    {
        long length = file.DataStream.IsNotNull() ? file.DataStream.Data.Length : 0;
        // Rounds up: 0 bytes give 0 records, 512 give 1 and 513 give 2.
        return (length + DataRecordSize - 1) / DataRecordSize;
    }

    private static int Position(List<string> lines, DOS11File file)
    {
        int pos = lines.FindIndex(line => line.IsCIEQ(FullName(file)));
        if (pos < 0)
        {
            // The full name with UIC is tried first, then the bare name, so a line without a UIC
            // matches that name in any directory.
            pos = lines.FindIndex(line => line.IsCIEQ(file.FileName));
        }

        // Unlisted files rank after all listed ones.
        return pos < 0 ? int.MaxValue : pos;
    }

    #endregion
}
