/*
 * Holds a CAPS-11 cassette in memory as an ordered list of files and converts between that list
 * and a tape image made of variable-size records. Parse reads the tape one file at a time: a
 * header record, then data records up to a tape mark. It stops at a sentinel header, and each
 * file's data records are joined into one data stream. Put builds a header from a name, a date and
 * a guessed data type, and appends the file to the end of the list. Render rewinds the tape and
 * writes each file as a header, 128-byte records and a tape mark, followed by an all-zero
 * sentinel. All files sit in one root directory, and list order is tape order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.DEC.OS.PDP11;
using Ru.RenleRen.DEC.OS.PDP11.CAPS11;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Support.SupportLibs;
using Ru.RenleRen.Types;

using Stream = Ru.RenleRen.Common.FS.Stream;
using WindowsFSUtils = Ru.RenleRen.Windows.WindowsFSUtils;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    /// <summary>
    /// Файловая система CAPS-11 на кассете TU60 (DEC STD 125, уровень 0).
    /// Кассета - последовательность записей: на файл запись-заголовок из 32 байт, записи данных по 128 байт
    /// (последняя дополнена нулями) и промежуток между файлами (tape mark). Логический конец кассеты -
    /// заголовок-"sentinel", первый байт которого 0.
    /// </summary>
    public class CAPS11FileSystem : ImageBasedFileSystem
    {
        /// <summary>
        /// Parse rejects any non-mark record shorter than this as a header. Render writes exactly
        /// this many bytes for each header and for the closing sentinel.
        /// </summary>
        public const int HeaderLength = 32;
        /// <summary>
        /// Render splits file data into records of this size and zero-pads the last one. For
        /// example, 300 bytes become 3 records (384 bytes on tape), so a later Parse returns 384
        /// bytes for that file.
        /// </summary>
        public const int DataRecordLength = 128;
        /// <summary>
        /// Widths used to cut host names to the 6.3 form in every name conversion here.
        /// </summary>
        private const int NameLength = 6;
        private const int ExtensionLength = 3;

        /// <summary>
        /// The single directory that holds every file; the cassette has no subdirectories.
        /// </summary>
        private BDirectory root;
        /// <summary>
        /// Tape order of the files; Get, Dir and Render all walk this list by index.
        /// </summary>
        private List<CAPS11File> files;

        public override FileSystem FileSystem => FileSystem.CAPS11;

        public override Stream Streams => Stream.Data;

        public override int FilesCount => files.Count;

        public CAPS11FileSystem(IInformator pInformator, CAPS11FSInfo pFSInfo, bool pIsReadonly, BlocksImage pImageData,
            BoolArray pChangedBlocks, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
            : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
        {
            Init();
        }

        /// <summary>
        /// Parse checks IsEndOfFile right after each indexed read to tell a tape mark from a data
        /// record.
        /// </summary>
        private VariableSizeBlocksImage Tape => (VariableSizeBlocksImage)base.Image;

        /// <summary>
        /// Parse and Zero both call this first, so any earlier list of files is dropped.
        /// </summary>
        public override void Init()
        {
            root = new BDirectory(this, string.Empty);
            files = new List<CAPS11File>();
        }

        public override void Destroy()
        {
            root = null;
            files = null;
        }

        public override StatusCode Parse()
        {
            Init();

            long recordNum = 0;
            // recordNum has already moved past the record being examined, so error messages report
            // recordNum - 1.
            while (recordNum < Tape.BlocksCount)
            {
                SmartArray<byte> record = Tape[recordNum++];
                // Tape marks found where a header is expected (at the start, or doubled between
                // files) are skipped.
                if (Tape.IsEndOfFile)
                {
                    // промежуток в начале кассеты или лишний промежуток между файлами
                    continue;
                }
                // A missing record, or one shorter than a header, stops the whole parse with a
                // format error.
                if (record.IsNull() || record.Length < HeaderLength)
                {
                    return informator.Set(StatusCode.FileSystemFormatError,
                        $"CAPS-11: record {recordNum - 1} of {(record.IsNull() ? 0 : record.Length)} bytes is not a {HeaderLength}-byte file header");
                }

                CAPS11FileHeader header = new CAPS11FileHeader(record);
                // The sentinel ends the logical tape; any records after it are ignored.
                if (header.IsSentinelFile)
                {
                    break;
                }

                CAPS11File file = NewFile(header.FileName, header.FileExt, header);

                // Data records are collected until the next tape mark. If the image ends first,
                // the file takes the remaining records.
                List<byte> data = new List<byte>();
                while (recordNum < Tape.BlocksCount)
                {
                    record = Tape[recordNum++];
                    if (Tape.IsEndOfFile)
                    {
                        break;
                    }
                    if (record.IsNotNull())
                    {
                        data.AddRange(record.ToArray());
                    }
                    // The count includes null records, which add no bytes to the data.
                    file.RecordsCount++;
                }
                SetData(file, data.ToArray());
            }

            return StatusCode.OK;
        }

        /// <summary>
        /// With the list emptied, Render writes only the sentinel header and a tape mark.
        /// </summary>
        public override StatusCode Zero()
        {
            Init();

            return Render();
        }

        public override BFile Get(int fileIdx)
        {
            // An out-of-range index gives null instead of an exception.
            return (fileIdx >= 0 && fileIdx < files.Count) ? files[fileIdx] : null;
        }

        public override StatusCode Put(string hostFileName, DateTime hostFileDate, bool isReadonly, byte[] data)
        {
            // No source header exists here, so the data type is guessed from the bytes.
            WindowsFSUtils.Utils.FileNameFromHost(hostFileName, NameLength, ExtensionLength, out string fileName, out string fileExtension);

            return Put(fileName, fileExtension, WDate.Convert(hostFileDate), FileType(null, data), data);
        }

        public override StatusCode Put(BFile file)
        {
            // Metafiles are skipped with OK so that a bulk copy keeps going.
            if (file.Directories.Count > 0 && file.Directories[0].IsSpecialDirectory)
            {
                // на кассете нет места для метафайлов
                return StatusCode.OK;
            }
            // Any file that names a directory is refused, because the cassette holds files only at
            // the root level.
            for (int dirNum = 0; dirNum < file.Directories.Count; dirNum++)
            {
                if (file.Directories[dirNum].DirectoryName.IsNotNullOrEmpty())
                {
                    informator.Error($"CAPS11FileSystem does not support directories {file.FullName}");
                    return informator.Set(StatusCode.FileSystemNotSupportedFeature, $"CAPS11FileSystem does not support directories {file.FullName}");
                }
            }

            WindowsFSUtils.Utils.FileNameFromHost(file.FileName, NameLength, ExtensionLength, out string fileName, out string fileExtension);

            BFileStream stream = file.GetStream(Stream.Data);
            // A file without a data stream is stored as empty, which renders as a header and a
            // tape mark with no data records.
            byte[] data = stream.IsNotNull() && stream.Data.IsNotNull() ? stream.Data.ToArray() : new byte[0];
            // The date comes from the creation date, then the modification date, then an empty
            // WDate.
            WDate date = file.CreationDateTime.IsNotNull() ? file.CreationDateTime.Date
                       : file.ModifyDateTime.IsNotNull() ? file.ModifyDateTime.Date : new WDate();

            return Put(fileName, fileExtension, date, FileType(file as CAPS11File, data), data);
        }

        /// <summary>
        /// Intentionally empty: files keep insertion order, and FileOrder gives no preferred order.
        /// </summary>
        public override void SortFiles()
        {
        }

        public override StatusCode Render()
        {
            // Rewinding first makes Render overwrite the tape from its start.
            Tape.Rewind();

            for (int fileNum = 0; fileNum < files.Count; fileNum++)
            {
                CAPS11File file = files[fileNum];
                byte[] data = file.DataStream.IsNotNull() ? file.DataStream.Data.ToArray() : new byte[0];

                Tape.Write(new SmartArray<byte>(RenderHeader(file.Header)));
                // For 300 bytes this loop copies 128, 128 and 44 bytes; the last record keeps
                // zeros after the 44 bytes. Empty data writes no data record.
                for (int pos = 0; pos < data.Length; pos += DataRecordLength)
                {
                    byte[] record = new byte[DataRecordLength];
                    Array.Copy(data, pos, record, 0, Math.Min(DataRecordLength, data.Length - pos));
                    Tape.Write(new SmartArray<byte>(record));
                }
                Tape.WriteEndOfFile();
            }

            // sentinel: логический конец кассеты
            Tape.Write(new SmartArray<byte>(new byte[HeaderLength]));
            // The closing tape mark follows the sentinel, as it follows each file.
            Tape.WriteEndOfFile();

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

        /// <summary>
        /// The cassette has no extra structure to show, so the diagnostic listing is the plain
        /// listing.
        /// </summary>
        public override void DiagDir(TextWriter stream)
        {
            Dir(stream);
        }

        public override void Dir(TextWriter stream)
        {
            // The total sums the stored record counts, not a value recomputed from data length.
            long records = 0;
            for (int fileNum = 0; fileNum < files.Count; fileNum++)
            {
                stream.WriteLine(DirectoryEntryAsText(files[fileNum]));
                records += files[fileNum].RecordsCount;
            }

            stream.WriteLine($" {files.Count} files, {records} records");
            stream.WriteLine();
        }

        public override string ToHostFileName(BFile file, string streamName) => WindowsFSUtils.Utils.HostFileName(file, streamName);

        public override string FromHostFileName(string hostFileName, out string fileName, out string fileExtension)
        {
            return WindowsFSUtils.Utils.FileNameFromHost(hostFileName, NameLength, ExtensionLength, out fileName, out fileExtension);
        }

        public override string[] FileOrder() => new string[0];

        #region auxilary procedures

        /// <summary>
        /// Новый файл в конце кассеты; имя и расширение - как в заголовке (без точки и хвостовых пробелов)
        /// </summary>
        private CAPS11File NewFile(string name, string extension, CAPS11FileHeader header)
        {
            // The name and extension are trimmed of trailing blanks. A non-empty extension gets a
            // leading dot so that Name + Extension forms the full file name.
            CAPS11File file = new CAPS11File(this)
            {
                Header = header,
                Name = name.TrimEnd(),
                Extension = extension.TrimEnd().Length > 0 ? "." + extension.TrimEnd() : string.Empty,
                IsPermanent = true
            };
            // A creation date is set only when the header date has a date part; the time is always
            // zero.
            if (header.FileCreationDate.IsNotNull() && header.FileCreationDate.Date.HasDate)
            {
                file.CreationDateTime = new WDateTime { Date = header.FileCreationDate.Date, Time = WTime.ZeroTime };
            }

            // CheckDoubles runs before the file is linked. Appending to files places the new file
            // at the end of the tape.
            BFileSystem.CheckDoubles(root, file);
            root.Files.Add(file);
            file.Directories.Add(root);
            files.Add(file);

            return file;
        }

        /// <summary>
        /// Wraps the raw bytes as the file's data stream and marks the stream valid.
        /// </summary>
        private static void SetData(CAPS11File file, byte[] data)
        {
            BFixedBlocksSizeStream stream = new BFixedBlocksSizeStream { Type = Stream.Data };
            file.DataStream = stream;
            stream.Data = new FixedSizeBlocksImage(data);
            stream.IsValid = true;
        }

        /// <summary>
        /// Builds a fresh header: name and extension in upper case with the dot removed, 128-byte
        /// records, sequence number 0 and no header continuation.
        /// </summary>
        private StatusCode Put(string fileName, string fileExtension, WDate date, CAPS11FileTypes fileType, byte[] data)
        {
            CAPS11FileHeader header = new CAPS11FileHeader
            {
                FileName = fileName.ToUpperInvariant(),
                FileExt = fileExtension.TrimStart('.').ToUpperInvariant(),
                FileType = fileType,
                RecordLength = DataRecordLength,
                FileSequenceNumber = 0,
                HeaderContinuationLength = 0,
                FileCreationDate = new CAPS11Date(date)
            };
            CAPS11File file = NewFile(header.FileName, header.FileExt, header);
            // Rounds up to whole records: 300 bytes gives (300+127)/128 = 3, and 0 bytes gives 0.
            file.RecordsCount = (data.Length + DataRecordLength - 1) / DataRecordLength;
            SetData(file, data);

            return StatusCode.OK;
        }

        /// <summary>
        /// Тип данных файла: с кассеты CAPS-11 - прежний, иначе ASCII для 7-битного текста, двоичный (формат перфоленты) для остального
        /// </summary>
        private static CAPS11FileTypes FileType(CAPS11File source, byte[] data)
        {
            // A CAPS-11 source keeps its original type. Otherwise any byte of 0x80 or higher
            // selects paper-tape format, and empty or 7-bit data counts as ASCII.
            if (source.IsNotNull())
            {
                return source.Header.FileType;
            }
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] >= 0x80)
                {
                    return CAPS11FileTypes.PaperTape;
                }
            }
            return CAPS11FileTypes.Ascii;
        }

        /// <summary>
        /// Запись-заголовок файла: 32 байта по разметке CAPS11FileHeader_S, неиспользуемые байты - нули
        /// </summary>
        public static byte[] RenderHeader(CAPS11FileHeader header)
        {
            SmartArray<byte> bytes = new SmartArray<byte>(HeaderLength);
            // The mapped view writes each field it is given into the bytes buffer, and that buffer
            // is what gets returned.
            CAPS11FileHeader_S mapped = new CAPS11FileHeader_S(new MappedToByteArray(bytes))
            {
                FileName = header.FileName,
                FileExt = header.FileExt,
                FileType = header.FileType,
                RecordLength = header.RecordLength,
                FileSequenceNumber = header.FileSequenceNumber,
                HeaderContinuationLength = header.HeaderContinuationLength,
                FileCreationDate = header.FileCreationDate
            };

            return bytes.ToArray();
        }

        private static string DirectoryEntryAsText(CAPS11File file)
        {
            // The length is the stored data length, which for parsed files includes the zero
            // padding of the last record.
            long length = file.DataStream.IsNotNull() ? file.DataStream.Data.Length : 0;
            string date = file.CreationDateTime.IsNotNull() ? file.CreationDateTime.Date.DisplayDate : string.Empty;
            string type = file.Header.FileType.GetName();
            // Falls back to the numeric type code when the type has no name.
            if (type.IsNullOrEmpty()) type = ((byte)file.Header.FileType).ToString();

            // Fixed-width columns: name 6, extension 4, type 20, records 5, bytes 7, then the
            // date.
            return $"{file.Name,-6}{file.Extension,-4} {type,-20} {file.RecordsCount,5:D} {length,7:D} {date}";
        }

        #endregion
    }
}
