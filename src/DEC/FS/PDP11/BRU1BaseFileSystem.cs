/*
 * Presents a BRU backup set as a root MFD holding one UFD per set directory, with each set file
 * shown as a file with a single data stream, while subclasses only read and write the set on their
 * medium. Parse reads the whole set through ReadSet and builds the MFD, the UFDs and the flat
 * Files list from it. Put turns host or foreign files into Radix-50 names, UIC directories and
 * versions, and adds them to Set through AddFile. Render hands Set to WriteSet. Set, MFD, Files
 * and isParsed are shared state reset by Init, and the first file added after a Parse discards the
 * parsed set, so a new set is built. Dir lists from Set rather than from Files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.DEC.OS.PDP11;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Support.SupportLibs;
using Stream = Ru.RenleRen.Common.FS.Stream;
using WindowsFSUtils = Ru.RenleRen.Windows.WindowsFSUtils;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    /// <summary>
    /// What a BRU backup set on tape (MTBRU1FileSystem) and on a disk device (BRU1FileSystem) share:
    /// the set as directories and files, listing, Put and Render; the media only read and write the records
    /// </summary>
    public abstract class BRU1BaseFileSystem : ImageBasedFileSystem
    {
        protected const int BLOCKSIZE = BRU1BackupSet.BlockSize;
        /// <summary>
        /// Names of [0,0] files of type SYS that AddFile skips instead of adding them to the set.
        /// </summary>
        private static readonly string[] ReservedFileNames = { "INDEXF", "BITMAP", "BADBLK", "CORIMG" };

        protected BRU1BackupSet Set;
        protected UserFilesDirectory MFD;
        protected List<BFile> Files;
        /// <summary>
        /// True from a successful Parse until Init or Render clears it; AddFile uses it to start a
        /// fresh set rather than extend the one read from the medium.
        /// </summary>
        private bool isParsed;

        protected BRU1BaseFileSystem(IInformator pInformator, BlocksImage pImageData, BoolArray pChangedBlocks, bool pIsReadonly, BadBlockInfo[] badBlocks)
            : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
        {
        }

        /// <summary>
        /// "tape" or the disk device
        /// </summary>
        protected abstract string MediumName { get; }

        /// <returns>the set on the medium, or null and why not</returns>
        protected abstract BRU1BackupSet ReadSet(out string error);

        protected abstract StatusCode WriteSet(BRU1BackupSet set);

        /// <summary>
        /// The file of the medium's type, with its header, data and directory
        /// </summary>
        protected abstract BFile NewFile(BRU1SetFile setFile, UserFilesDirectory ufd);

        protected abstract UserFilesDirectory NewUfd(string directoryName);

        public override FileSystem FileSystem => FileSystem.BRU1;

        public override Stream Streams => Stream.Data;

        public override int FilesCount => Files.Count;

        public override void Init()
        {
            // Every collection is replaced, so files attached to the earlier MFD are dropped;
            // Parse, Zero and the first AddFile after a Parse all rely on this reset.
            Set = new BRU1BackupSet();
            MFD = NewUfd(BRU1FSInfo.RootDirectoryName);
            Files = new List<BFile>();
            isParsed = false;
        }

        public override void Destroy()
        {
            Set = null;
            MFD = null;
            Files = null;
        }

        public override StatusCode Parse()
        {
            Init();
            BRU1BackupSet set = ReadSet(out string error);
            // A null set means nothing readable was found; a set that comes with an error is still
            // used, and the error is only reported as a warning.
            if (set.IsNull())
            {
                return informator.Set(StatusCode.FileSystemFormatError, error);
            }
            if (error.IsNotNull())
            {
                informator.Warning(error, null);
            }
            Set = set;
            isParsed = true;

            foreach (BRU1SetDirectory dir in Set.Directories)
            {
                // The set's MFD directory maps onto the root itself, and every other directory
                // becomes a new UFD listed under it, so the tree is two levels deep.
                UserFilesDirectory ufd = dir.IsMFD ? MFD : NewUfd(dir.DirectoryName);
                if (!dir.IsMFD)
                {
                    MFD.Directories.Add(ufd);
                }
                foreach (BRU1SetFile setFile in dir.Files)
                {
                    // Attach reads the dates from the header, so a header-less entry is reported
                    // and left out of Files and the tree, though it stays in Set and Dir still
                    // lists it.
                    if (setFile.Header.IsNull())
                    {
                        informator.Warning($"BRU: {dir.DirectoryName}{setFile.Name}.{setFile.Type};{setFile.Version} has no file header in the set", null);
                        continue;
                    }
                    Attach(setFile, ufd);
                }
            }
            return StatusCode.OK;
        }

        public override StatusCode Zero()
        {
            Init();
            // Init leaves Set as a new, empty BRU1BackupSet, so Render writes whatever that empty
            // set serializes to.
            return Render();
        }

        public override BFile Get(int fileIdx)
        {
            // An index out of range gives null rather than throwing.
            return fileIdx >= 0 && fileIdx < Files.Count ? Files[fileIdx] : null;
        }

        public override StatusCode Put(string hostFileName, DateTime hostFileDate, bool isReadonly, byte[] data)
        {
            // The host name is cut to a 9-character name and a 3-character type, and the file goes
            // to [0,0] with no version, so AddFile gives it version 1; the host date serves as
            // both creation and revision date.
            WindowsFSUtils.Utils.FileNameFromHost(hostFileName, 9, 3, out string fileName, out string fileExtension);
            return AddFile(string.Empty, fileName, fileExtension, string.Empty, data, hostFileDate, hostFileDate);
        }

        public override StatusCode Put(BFile file)
        {
            // Metafiles and files from special directories are skipped but reported as OK, so a
            // copy of a whole volume goes on.
            if (file is MetaFile)
            {
                return StatusCode.OK;
            }
            BDirectory sourceDir = file.Directories.Count > 0 ? file.Directories[0] : null;
            if (sourceDir.IsNotNull() && sourceDir.IsSpecialDirectory)
            {
                return StatusCode.OK;
            }

            BFileStream dataStream = file.GetStream(Stream.Data);
            byte[] data = dataStream.IsNotNull() && dataStream.Data.IsNotNull() ? dataStream.Data.ToArray() : Array.Empty<byte>();
            // A missing creation date becomes the current time, and a missing revision date falls
            // back to the creation date.
            DateTime created = HasDate(file.CreationDateTime) ? file.CreationDateTime.DateTime : DateTime.Now;
            DateTime revised = HasDate(file.ModifyDateTime) ? file.ModifyDateTime.DateTime : created;
            // Only the last directory part is taken as the UIC text, for example "[200,1]".
            string dirPart = sourceDir.IsNotNull() ? sourceDir.DirectoryParts[^1] : string.Empty;
            return AddFile(dirPart, file.Name, file.Extension, file.Version, data, created, revised);
        }

        private static bool HasDate(WDateTime dateTime) => dateTime.IsNotNull() && dateTime.Date.IsNotNull() && dateTime.Date.HasDate;

        private StatusCode AddFile(string dirPart, string name, string ext, string version, byte[] data, DateTime created, DateTime revised)
        {
            if (isParsed)
            {
                // a set read from the medium is written again as a new set
                Init();
            }
            // A version written into the name overrides the version argument: "FOO;3" gives name
            // "FOO" and version ";3", whose ';' is trimmed before the number is parsed.
            int verPos = name.IndexOf(';');
            if (verPos >= 0)
            {
                version = name[verPos..];
                name = name[..verPos];
            }
            name = ODS1FileSystem.ToRadix50Name(name, 9);
            ext = ODS1FileSystem.ToRadix50Name(ext.TrimStart('.'), 3);
            // An empty converted name is refused, since the set entry would have no name.
            if (name.Length == 0)
            {
                informator.Error($"BRU: no Radix-50 name for a file in {dirPart}");
                return informator.Set(StatusCode.FileSystemFormatError, $"BRU: no Radix-50 name for a file in {dirPart}");
            }
            // An empty dirPart parses as [0,0], which puts the file in the MFD.
            if (!TryParseUic(dirPart, out ushort uic))
            {
                informator.Error($"BRU: directory {dirPart} is not a UIC [g,m]");
                return informator.Set(StatusCode.FileSystemNotSupportedFeature, $"BRU: directory {dirPart} is not a UIC [g,m]");
            }
            if (uic == 0 && (ext == BRU1BackupSet.DirectoryType || (ext == "SYS" && Array.IndexOf(ReservedFileNames, name) >= 0)))
            {
                // the volume's own files are not backed up; a directory file of [0,0] is the directory, its UFD record
                if (ext == BRU1BackupSet.DirectoryType && TryParseUic(name, out ushort dirUic) && dirUic != 0)
                {
                    string dirName = Set.SearchOrAddDirectory(dirUic).DirectoryName;
                    _ = MFD.SearchOrAddDirectory(this, dirName.TrimStart('[').TrimEnd(']'));
                }
                return StatusCode.OK;
            }
            // NumberStyles.None accepts only plain decimal digits: ";12" gives 12, while ";", ";0"
            // or ";-2" all give 1.
            if (!ushort.TryParse(version.TrimStart(';'), NumberStyles.None, CultureInfo.InvariantCulture, out ushort ver) || ver == 0)
            {
                ver = 1;
            }

            BRU1SetFile setFile;
            try
            {
                // An ArgumentException from the set, such as one raised when it has no room left,
                // is reported as FileSystemOverflow and nothing is attached.
                setFile = Set.AddFile(Set.SearchOrAddDirectory(uic), name, ext, ver, data, created, revised);
            }
            catch (ArgumentException e)
            {
                return informator.Set(StatusCode.FileSystemOverflow, e.Message);
            }

            // Files of [0,0] go straight into the MFD; any other file goes into the UFD named by
            // its set directory without brackets, which is created if it is missing.
            UserFilesDirectory ufd = MFD;
            if (uic != 0)
            {
                ufd = (UserFilesDirectory)MFD.SearchOrAddDirectory(this, setFile.Directory.DirectoryName.TrimStart('[').TrimEnd(']'));
            }
            Attach(setFile, ufd);
            return StatusCode.OK;
        }

        /// <summary>
        /// A set file as a file of the directory: name, type, version, dates of its header, data stream
        /// </summary>
        private void Attach(BRU1SetFile setFile, UserFilesDirectory ufd)
        {
            BFile file = NewFile(setFile, ufd);
            file.Name = setFile.Name;
            // An empty type gives no extension at all rather than a lone dot, and the version
            // always carries a leading ';'.
            file.Extension = setFile.Type.Length > 0 ? "." + setFile.Type : string.Empty;
            file.Version = ";" + setFile.Version.ToString(CultureInfo.InvariantCulture);
            file.IsPermanent = true;
            // The creation date is read at HeaderIdentOffset + 25 and the revision date at + 12; a
            // date that cannot be decoded leaves that file date unset.
            DateTime? created = BRU1BackupSet.ParseOds1DateTime(setFile.Header, BRU1BackupSet.HeaderIdentOffset + 25);
            DateTime? revised = BRU1BackupSet.ParseOds1DateTime(setFile.Header, BRU1BackupSet.HeaderIdentOffset + 12);
            if (created.HasValue)
            {
                file.CreationDateTime = WDateTime.Convert(created.Value);
            }
            if (revised.HasValue)
            {
                file.ModifyDateTime = WDateTime.Convert(revised.Value);
            }
            file.AddStream(DataStreamOf(setFile));
            // The file is registered three times: in the UFD's Files, in its own Directories, and
            // in the flat Files list that Get and FilesCount use.
            ufd.Files.Add(file);
            _ = file.Directories.Add(ufd);
            Files.Add(file);
        }

        /// <summary>
        /// "[g,m]", "g,m" or "gggmmm" (octal); an empty name is [0,0]
        /// </summary>
        private static bool TryParseUic(string dirName, out ushort uic)
        {
            uic = 0;
            // Worked example: "[200,1]" and "200001" both give group octal 200 = 128 and member 1,
            // so uic = 0x8001.
            string simple = (dirName ?? string.Empty).Trim().TrimStart('[').TrimEnd(']');
            if (simple.Length == 0)
            {
                return true;
            }
            // Without a comma, only a 6-character string splits into two 3-digit octal halves;
            // anything else, or a split into more than two parts such as "1,2,3", is rejected.
            string[] parts = simple.Contains(',') ? simple.Split(',') : simple.Length == 6 ? new[] { simple[..3], simple[3..] } : null;
            if (parts.IsNull() || parts.Length != 2)
            {
                return false;
            }
            try
            {
                int group = Convert.ToInt32(parts[0].Trim(), 8);
                int member = Convert.ToInt32(parts[1].Trim(), 8);
                // Group and member must each fit in a byte, octal 0 to 377, because they are
                // packed into one word below.
                if (group > 255 || member > 255 || group < 0 || member < 0)
                {
                    return false;
                }
                // Group goes in the high byte and member in the low byte.
                uic = (ushort)((group << 8) | member);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                // Convert.ToInt32 with base 8 throws here on input such as a minus sign, which is
                // treated as not a UIC.
                return false;
            }
        }

        public override void SortFiles()
        {
        }

        public override StatusCode Render()
        {
            // Clearing isParsed lets later Puts extend the set just written instead of starting a
            // new one.
            isParsed = false;
            return WriteSet(Set);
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

        public override void Dir(System.IO.TextWriter stream)
        {
            // Dir walks Set, not Files, so set entries without a header are listed too.
            stream.WriteLine($"BRU backup set {Set.SetName} on {MediumName}, created {Set.Created.ToString("dd-MMM-yyyy HH:mm", CultureInfo.InvariantCulture).ToUpperInvariant()}");
            stream.WriteLine($"Volume {Set.VolumeName}, owner {BRU1BackupSet.UicText(Set.VolumeOwner)}");

            long allBlocks = 0;
            long allFiles = 0;
            foreach (BRU1SetDirectory dir in Set.Directories)
            {
                // An empty MFD is not printed, but it is still counted in the grand total of
                // directories.
                if (dir.IsMFD && dir.Files.Count == 0)
                {
                    continue;
                }
                stream.WriteLine();
                stream.WriteLine($"Directory {dir.DirectoryName}");
                stream.WriteLine();
                long blocks = 0;
                foreach (BRU1SetFile file in dir.Files)
                {
                    blocks += file.Blocks;
                    stream.WriteLine(DirectoryEntryAsText(file));
                }
                stream.WriteLine();
                stream.WriteLine($"Total of {blocks}. blocks in {dir.Files.Count}. files");
                allBlocks += blocks;
                allFiles += dir.Files.Count;
            }
            stream.WriteLine();
            stream.WriteLine($"Grand total of {allBlocks}. blocks in {allFiles}. files in {Set.Directories.Count}. directories");
            stream.WriteLine();
        }

        private static string DirectoryEntryAsText(BRU1SetFile file)
        {
            string name = $"{file.Name}.{file.Type};{file.Version}";
            string date = string.Empty;
            string owner = string.Empty;
            if (file.Header.IsNotNull())
            {
                date = Encoding.ASCII.GetString(file.Header, BRU1BackupSet.HeaderIdentOffset + 25, 13);
                // The 13 ASCII characters are taken as day (2), month (3), year (2), hour (2) and
                // minute (2), and the last two are dropped; a leading NUL means no date and leaves
                // the column empty.
                date = date.Length == 13 && date[0] != '\0' ? $"{date[..2]}-{date[2..5]}-{date[5..7]} {date[7..9]}:{date[9..11]}" : string.Empty;
                // The owner UIC is the header word at byte offset 8.
                owner = BRU1BackupSet.UicText(ODS1FileSystem.GetWord(file.Header, 8));
            }
            // The block count is printed with a trailing period, right-aligned in 8 columns, and
            // the byte length in 10 columns.
            return $"{name,-20}{file.Blocks + ".",8} {file.Length,10}  {date,-16} {owner}";
        }

        /// <summary>
        /// The version goes before the stream name in the host name, so different versions of one
        /// file get different host files.
        /// </summary>
        public override string ToHostFileName(BFile file, string streamName) => WindowsFSUtils.Utils.HostFileName(file, file.Version + streamName);

        public override string FromHostFileName(string hostFileName, out string fileName, out string fileExtension)
        {
            return WindowsFSUtils.Utils.FileNameFromHost(hostFileName, 9, 3, out fileName, out fileExtension);
        }

        public override string[] FileOrder() => Array.Empty<string>();

        /// <summary>
        /// A data stream over the set file's bytes
        /// </summary>
        protected static BFixedBlocksSizeStream DataStreamOf(BRU1SetFile setFile)
        {
            // Files of this set always get exactly one stream, the data stream, matching Streams.
            BFixedBlocksSizeStream dataStream = new BFixedBlocksSizeStream { Type = Stream.Data };
            dataStream.Data = new FixedSizeBlocksImage(setFile.Data);
            dataStream.IsValid = true;
            return dataStream;
        }
    }
}
