/*
 * Mirrors a host folder tree as an in-memory file system. Parse walks RootPath recursively, splits
 * each host file name into name, extension, version, duplicate count and stream suffix, and builds
 * WinDirectory nodes under the root MFD, WinFile entries in Files and MetaFile entries in
 * MyMetaFiles. Put adds files from raw host bytes or copies a BFile from another file system. Save
 * wipes the target folder and writes every stream back under names from ToHostFileName, and Dir
 * prints a listing. Parse, Zero and Destroy call Init first, so each pass starts from an empty
 * root and file list.
 */
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Windows.WindowsFSUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Stream = Ru.RenleRen.Common.FS.Stream;

namespace Ru.RenleRen.Windows.WindowsFS;

public class WinFileSystem : PathBasedFileSystem
{
    public override FileSystem FileSystem => FileSystem.WinFS;

    public override Stream Streams => (Stream)(-1);

    /// <summary>
    /// Root of the in-memory tree; its DirectoryName is empty, so paths built under it are relative
    /// to RootPath.
    /// </summary>
    private WinDirectory MFD;
    private List<WinFile> Files;
    private WinFSInfo fsInfo;

    /// <summary>
    /// Counts ordinary files only; metafiles live in MyMetaFiles and are not included.
    /// </summary>
    public override int FilesCount => Files.Count;

    private bool isStructChanged;

    public WinFileSystem(IInformator pInformator, WinFSInfo pFSInfo, string rootPath, bool pIsReadonly) : base(pInformator, rootPath, pIsReadonly)
    {
        fsInfo = pFSInfo;
        Files = new List<WinFile>();
        Init();
    }

    public override void Destroy() => Init();

    /// <summary>
    /// Replaces the file list and root directory with fresh empty ones; Files and MFD must be
    /// rebuilt together so no directory points at a dropped file.
    /// </summary>
    public override void Init()
    {
        Files = new List<WinFile>();
        MFD = new WinDirectory(this, string.Empty);
    }

    public override StatusCode Parse()
    {
        Init();
        // A missing root and any exception during the walk both map to HostDirectoryError, and in
        // both cases the tree is left empty or partly filled.
        if (Directory.Exists(RootPath))
        {
            try
            {
                DirectoryInfo rootDirInfo = new(RootPath);
                ParseDirectory(MFD, rootDirInfo);
            }
            catch
            {
                return StatusCode.HostDirectoryError;
            }
        }
        else
        {
            return StatusCode.HostDirectoryError;
        }

        return StatusCode.OK;
    }

    /// <summary>
    /// Files of a directory are parsed before its subdirectories, and each subdirectory is parsed
    /// depth first.
    /// </summary>
    private void ParseDirectory(WinDirectory ufd, DirectoryInfo di)
    {
        FileInfo[] filesInfo = di.GetFiles();
        ParseFiles(ufd, filesInfo);
        foreach (DirectoryInfo dii in di.GetDirectories())
        {
            WinDirectory ufd2 = (WinDirectory)ufd.SearchOrAddDirectory(this, dii.Name);
            // DirectoryName holds the path relative to RootPath, e.g. "A" then "A\B", which Save
            // later splits into DirectoryParts.
            ufd2.DirectoryName = Path.Combine(ufd.DirectoryName, dii.Name);
            // The metafile directory is matched case-insensitively; only its own files are read
            // and it is never descended into.
            if (dii.Name.IsCIEQ(MetaFiles.MetaFilesDirectoryName))
            {
                FileInfo[] filesInfo2 = dii.GetFiles();
                ParseFiles(ufd2, filesInfo2);
            }
            else
            {
                ParseDirectory(ufd2, dii);
            }
        }
    }

    /// <summary>
    /// Suffixes are peeled from the outside in, which reverses the order ToHostFileName appends
    /// them: first a stream suffix, then a ".$N" duplicate counter, then a ";version". For example,
    /// "report.txt.$2" gives name "report.txt" and extension ".$2"; the counter step sets
    /// doubleCount to 2 and leaves name "report" with extension ".txt".
    /// </summary>
    private void ParseFiles(WinDirectory ufd, FileInfo[] filesInfo)
    {
        foreach (FileInfo fiInfo in filesInfo)
        {
            // Stays 0 unless a ".$N" suffix parses as an integer.
            int doubleCount = 0;
            string fileName = Path.GetFileNameWithoutExtension(fiInfo.Name);
            string fileExtension = fiInfo.Extension;
            string fileVersion = string.Empty;

            Stream streamType = StreamHelpers.GetStreamType(fileExtension!);
            // When the extension names a stream, it is dropped and the real extension is taken
            // from the remaining name.
            if (streamType.GetExternalName().IsNotNullOrEmpty())
            {
                fileExtension = Path.GetExtension(fileName);
                fileName = Path.GetFileNameWithoutExtension(fileName);
            }

            // A ".$" suffix whose tail is not a number is kept as the extension.
            if (fileExtension!.Length >= 2 && fileExtension[0..2].IsCSEQ(".$"))
            {
                if (int.TryParse(fileExtension[2..], out doubleCount))
                {
                    fileExtension = Path.GetExtension(fileName);
                    fileName = Path.GetFileNameWithoutExtension(fileName);
                }
            }

            // A version is split off the extension, e.g. ".txt;1" becomes extension ".txt" and
            // version ";1".
            if (fileExtension.Contains(';'))
            {
                var parts = fileExtension.Split(';');
                fileExtension = parts[0];
                fileVersion = ";" + parts[1];
            }

            MetaFile? fileInDir = null;
            WinFile? outFile = null;

            if (ufd.IsMetaDirectory)
            {
                // A match on name, extension, version and duplicate count reuses the existing
                // metafile instead of adding a second one.
                fileInDir = FSUtils.Search<MetaFile>(ufd, fileName, fileExtension!, fileVersion, doubleCount);
                if (fileInDir.IsNull())
                {
                    int metaIdx = MetaFiles.CreateMetaFile(this, ufd.DirectoryName, fileName, fileExtension!, fileVersion, fiInfo.LastWriteTime, fiInfo.IsReadOnly, doubleCount, out fileInDir);
                    // CreateMetaFile's index is negated before it is used as the MyMetaFiles slot.
                    MyMetaFiles[-metaIdx] = fileInDir;
                    ufd.Files.Add(fileInDir);
                    fileInDir.Directories.Add(ufd);
                }
            }
            else
            {
                // Host files that differ only by a stream suffix find the same WinFile here, so
                // they merge into one entry holding several streams.
                outFile = FSUtils.Search<WinFile>(ufd, fileName, fileExtension!, fileVersion, doubleCount);
                if (outFile.IsNull())
                {
                    outFile = new WinFile(this)
                    {
                        Name = fileName,
                        Extension = fileExtension!,
                        Version = fileVersion!,
                        IsReadonly = fiInfo.IsReadOnly,
                        CreationDateTime = WDateTime.Convert(fiInfo.CreationTime),
                        ModifyDateTime = WDateTime.Convert(fiInfo.LastWriteTime),
                        DoubleCount = doubleCount
                    };
                    ufd.Files.Add(outFile);
                    outFile.Directories.Add(ufd);
                    Files.Add(outFile);
                }
            }

            if (fileInDir.IsNotNull())
            {
                MetaFiles.GetMetaInfo(fileInDir!, fiInfo.FullName);
            }

            if (outFile.IsNotNull())
            {
                // Each host file becomes one stream of its WinFile, typed by the stream kind found
                // from its suffix.
                BFileStream fstr = StreamHelpers.CreateStream(fiInfo.FullName, streamType);
                outFile!.AddStream(fstr);
            }
        }
    }

    /// <summary>
    /// The in-memory state is cleared before the wipe, so a failed wipe still leaves an empty tree;
    /// the failure is reported through informator.
    /// </summary>
    public override StatusCode Zero()
    {
        Init();
        try
        {
            Utils.WipeDirectory(RootPath);
        }
        catch
        {
            return informator.Set(StatusCode.HostDirectoryError, "Can't wipe \"" + RootPath + "\"");
        }
        return StatusCode.OK;
    }

    /// <summary>
    /// Negative indices address metafiles and non-negative ones address Files; -3 reads
    /// MyMetaFiles[3]. Slot 0 of MyMetaFiles is not reachable here, since -0 is 0 and goes to
    /// Files. Out-of-range indices return null.
    /// </summary>
    public override BFile? Get(int fileIdx)
    {
        BFile? bfile = null;

        if (fileIdx < 0)
        {
            fileIdx = -fileIdx;
            if (fileIdx < MyMetaFiles.Length)
            {
                bfile = MyMetaFiles[fileIdx];
            }
        }
        else if (fileIdx < Files.Count)
        {
            bfile = Files[fileIdx];
        }

        return bfile;
    }

    /// <summary>
    /// Stores raw host bytes either as a metafile, when MetaFiles recognises the name, or as the
    /// data stream of a file in the root directory.
    /// </summary>
    public override StatusCode Put(string hostFileName, DateTime hostFileDate, bool isReadonly, byte[] data)
    {
        // A positive index means the bytes were taken as a metafile; the metafile is then placed
        // in the metafile directory under the root, which is created if missing.
        int metaFileIndex = MetaFiles.CheckAndCreate(hostFileName, this, data, out MetaFile metaFile);
        if (metaFileIndex > 0)
        {
            MyMetaFiles[metaFileIndex] = metaFile;
            metaFile.Directories.Add(MFD.SearchOrAddDirectory(this, MetaFiles.MetaFilesDirectoryName));
        }
        else
        {
            WinFile? oldFile = null;
            foreach (WinFile of in Files)
            {
                // The match uses only the name, case-insensitively, and ignores extension and
                // version.
                if (hostFileName.IsCIEQ(of.Name))
                {
                    oldFile = of;
                    break;
                }
            }
            if (oldFile.IsNull())
            {
                // New files go into the root directory with an empty extension, so the whole host
                // name, extension included, is kept as Name.
                oldFile = new(this) { Name = hostFileName, Extension = string.Empty, IsReadonly = false, CreationDateTime = WDateTime.Convert(hostFileDate) };
                Files.Add(oldFile);
                MFD.Files.Add(oldFile);
                oldFile.Directories.Add(MFD);
            }
            BFileStream? bfs = oldFile!.DataStream;
            // The read-only flag is updated before the duplicate check, so a rejected duplicate
            // still changes it.
            oldFile.IsReadonly = isReadonly;
            // A file may hold only one data stream; a second Put with the same name is reported as
            // FileSystemDuplicate.
            if (bfs.IsNotNull())
            {
                return informator.Set(StatusCode.FileSystemDuplicate, "Duplicate filename/stream " + hostFileName);
            }
            else
            {
                // The bytes are wrapped in a FixedSizeBlocksImage and marked valid, so Save and
                // Dir treat them as real content.
                bfs = new() { Data = new Common.FS.Images.FixedSizeBlocksImage(data) };
                oldFile.DataStream = bfs;
                oldFile.DataStream.IsValid = true;
            }
        }

        return StatusCode.OK;
    }

    public override StatusCode Put(BFile file)
    {
        // A metafile is registered only when it has streams. Its slot comes from a name lookup in
        // MetaFiles; a non-negative lookup result throws InvalidDataException. The stored metafile
        // gets a new directory named after the description's DirectoryName.
        if (file is MetaFile meta)
        {
            if (meta.Streams.IsNotNull())
            {
                int index = MetaFiles.Search(file.FileName);
                if (index >= 0)
                {
                    throw new InvalidDataException(file.FileName);
                }
                else
                {
                    MetaFileDescription metaFileDescr = MetaFiles.Get(index);
                    meta.Directories.Add(new WinDirectory(this) { DirectoryName = metaFileDescr.DirectoryName });
                    index = -index;
                    MyMetaFiles[index] = meta;
                }
            }
        }
        else
        {
            WinFile wf = null!;
            BFileStream? strm = file.GetStream(Stream.Data);
            if (strm.IsNotNull())
            {
                _ = strm!.Data.ToArray();
            }

            // A file outside special directories with no data stream is still copied, but a
            // warning is issued.
            if (!file.Directories[0].IsSpecialDirectory && strm.IsNull())
            {
                informator.Warning("'" + file.FullName + "' possibly corrupted - no data stream", null);
            }

            // Only names, dates, permanence and duplicate count are copied; streams and
            // directories are rebuilt below.
            wf = new WinFile(this)
            {
                Name = file.Name,
                Extension = file.Extension,
                Version = file.Version,
                CreationDateTime = file.CreationDateTime,
                ModifyDateTime = file.ModifyDateTime,
                ExpirationDateTime = file.ExpirationDateTime,
                IsPermanent = file.IsPermanent,
                DoubleCount = file.DoubleCount
            };

            // Each source stream becomes a new stream on the copy through the DataStream setter,
            // which adds rather than replaces.
            foreach (BFileStream bfs in file.Streams)
            {
                FillStream(bfs, wf);
            }

            // A file listed in several directories is linked into each rebuilt directory, and Save
            // later writes one copy per directory.
            for (int d = 0; d < file.Directories.Count; d++)
            {
                WinDirectory ufd = MFD;
                string fullPath = string.Empty;
                for (int ddx = 0; ddx < file.Directories[d].DirectoryParts.Length; ddx++)
                {
                    // Missing levels are created as the parts are walked; for parts ["A","B"] the
                    // result is MFD/A named "A", then A/B named Path.Combine("A","B").
                    ufd = (WinDirectory)ufd.SearchOrAddDirectory(this, file.Directories[d].DirectoryParts[ddx]);
                    fullPath = Path.Combine(fullPath, file.Directories[d].DirectoryParts[ddx]);
                    ufd.DirectoryName = fullPath;
                }
                wf.Directories.Add(ufd);
                ufd.Files.Add(wf);
            }

            Files.Add(wf);
        }

        return StatusCode.OK;
    }

    /// <summary>
    /// The new stream reuses the source's Data and type and is marked valid and changed.
    /// </summary>
    private static void FillStream(BFileStream stream, WinFile newFile)
    {
        BFileStream dataStream = new BFileStream
        {
            Data = stream.Data,
            IsValid = true,
            IsChanged = true,
            Type = stream.Type
        };
        newFile.DataStream = dataStream;
    }

    public override void SortFiles()
    {
    }

    /// <summary>
    /// Writes nothing when content exists; only a completely empty file system resets RootPath to
    /// an empty folder.
    /// </summary>
    public override StatusCode Render()
    {
        SortFiles();
        bool isEmptyMetaFileExists = true;
        // The flag starts true and, after each step, becomes whether the slot just checked is
        // null. The loop therefore stops at the first filled slot with the flag false, and the
        // flag stays true only if every slot is null or there are none.
        for (int i = 0; isEmptyMetaFileExists & i < MyMetaFiles.Length; isEmptyMetaFileExists = MyMetaFiles[i].IsNull(), i++)
            ;

        if (isEmptyMetaFileExists && Files.Count == 0)
        {
            Utils.WipeDirectory(RootPath);
            _ = Directory.CreateDirectory(RootPath);
        }

        return StatusCode.OK;
    }

    /// <summary>
    /// Writes everything into pathName, or into RootPath when none is given, after deleting what
    /// was there. Metafiles are written first, then ordinary files. Failures on single files are
    /// reported through informator and do not change the returned status.
    /// </summary>
    public override StatusCode Save(string? pathName = null)
    {
        if (pathName.IsNullOrEmpty())
        {
            pathName = RootPath;
        }
        StatusCode ret = StatusCode.OK;

        // The target is wiped first, so stale host files cannot collide with the renamed copies
        // that SaveFile makes.
        Utils.WipeDirectory(pathName);
        _ = Directory.CreateDirectory(pathName);
        for (int idx = 0; idx < MyMetaFiles.Length; idx++)
        {
            MetaFile? meta = MyMetaFiles[idx];
            if (meta.IsNotNull())
            {
                // An empty last directory level means the root, so the file goes straight into
                // pathName.
                string metaDirPath = meta!.Directories[0].SimpleDirectoryName.IsNullOrEmpty() ? pathName!
                    : Path.Combine(pathName!, Path.Combine(meta.Directories[0].DirectoryParts));
                // A directory whose parts resolve outside the target, for example through "..", is
                // reported and skipped.
                if (!IsUnderDirectory(pathName!, metaDirPath))
                {
                    informator.Error("Save: directory \"" + metaDirPath + "\" is outside \"" + pathName + "\"", null);
                    continue;
                }
                if (!Directory.Exists(metaDirPath))
                {
                    _ = Directory.CreateDirectory(metaDirPath);
                }

                SaveFile(metaDirPath, meta!, true);
            }
        }

        // Indices from 0 upward make Get return ordinary files only.
        for (int idx = 0; idx < Files.Count; idx++)
        {
            BFile? file = Get(idx);
            IEnumerable<BDirectory> dirs = file!.Directories;
            if (file.IsNotNull())
            {
                foreach (BDirectory dir in dirs)
                {
                    // The same placement rule as for metafiles, applied to each directory the file
                    // belongs to.
                    string saveDir = dir.SimpleDirectoryName.IsNullOrEmpty() ? Path.Combine(pathName!)
                        : Path.Combine(pathName!, Path.Combine(dir.DirectoryParts));
                    if (!IsUnderDirectory(pathName!, saveDir))
                    {
                        informator.Error("Save: directory \"" + saveDir + "\" is outside \"" + pathName + "\"", null);
                        continue;
                    }
                    if (!Directory.Exists(saveDir))
                    {
                        _ = Directory.CreateDirectory(saveDir);
                    }

                    SaveFile(saveDir, file, false);
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Writes each stream of a file as a separate host file. The stream's Name is appended to the
    /// base name from ToHostFileName, which is how Parse recognises the stream again on reload.
    /// </summary>
    private void SaveFile(string dirPath, BFile file, bool isSpecFile)
    {
        string fn = ToHostFileName(file, string.Empty);
        string fname = Path.GetFileNameWithoutExtension(fn);
        string fext = Path.GetExtension(fn);
        foreach (var stream in file.Streams)
        {
            string strpostfix = stream.Name.IsNotNullOrEmpty() ? stream.Name! : string.Empty;
            string filename = Path.Combine(dirPath, fn + strpostfix);
            // When a name is taken, a counter is inserted before the extension: "doc.txt" becomes
            // "doc.2.txt", then "doc.3.txt", and so on; the counter starts at 2.
            int i = 1;
            while (File.Exists(filename))
            {
                i++;
                filename = Path.Combine(dirPath, @$"{fname}.{i}{fext}{strpostfix}");
            }

            // Checked after renaming because the final name, built from file data, could contain
            // path segments.
            if (!IsUnderDirectory(dirPath, filename))
            {
                informator.Error("SaveFile: \"" + filename + "\" is outside \"" + dirPath + "\"", null);
                continue;
            }

            if (i > 1)
            {
                informator.Warning($"File with same name '{fn}' found in destination directory, save to {fname}.{i}{fext}", null);
            }

            try
            {
                stream.Data.SaveAllBytes(filename);
            }
            catch (Exception)
            {
                informator.Error("SaveFile: can not open \"" + filename + "\"", null);
                continue;
            }

            // Only ordinary files get timestamps; metafiles keep the times of their write.
            if (!isSpecFile)
            {
                FileInfo fi = new FileInfo(filename);
                // Creation time comes from the creation date when it has a date part, and
                // otherwise from the modify date.
                if (file.CreationDateTime.IsNotNull() && file.CreationDateTime.Date.IsNotNull() && file.CreationDateTime.Date.HasDate)
                {
                    fi.CreationTime = file.CreationDateTime.DateTime;
                }
                if (file.CreationDateTime.IsNull() || file.CreationDateTime.Date.IsNull() || !file.CreationDateTime.Date.HasDate)
                {
                    if (file.ModifyDateTime.IsNotNull() && file.ModifyDateTime.Date.IsNotNull() && file.ModifyDateTime.Date.HasDate)
                    {
                        fi.CreationTime = file.ModifyDateTime.DateTime;
                    }
                }

                // Write and access times come from the modify date, and otherwise from the
                // creation date; with neither, the host's write time is kept.
                if (file.ModifyDateTime.IsNotNull() && file.ModifyDateTime.Date.IsNotNull() && file.ModifyDateTime.Date.HasDate)
                {
                    fi.LastWriteTime = file.ModifyDateTime.DateTime;
                    fi.LastAccessTime = file.ModifyDateTime.DateTime;
                }
                else if (file.CreationDateTime.IsNotNull() && file.CreationDateTime.Date.IsNotNull() && file.CreationDateTime.Date.HasDate)
                {
                    fi.LastWriteTime = file.CreationDateTime.DateTime;
                    fi.LastAccessTime = file.CreationDateTime.DateTime;
                }
            }
        }
    }

    /// <summary>
    /// Both paths are resolved to full form, and the root gets a trailing separator before the
    /// prefix test. For example, "C:\out2\x" is not under "C:\out", while "C:\out\x" and "C:\out"
    /// itself are. The comparison ignores case.
    /// </summary>
    private static bool IsUnderDirectory(string baseDir, string path)
    {
        string root = Path.GetFullPath(baseDir);
        string full = Path.GetFullPath(path);
        string rootWithSep = Path.EndsInDirectorySeparator(root) ? root : root + Path.DirectorySeparatorChar;
        return full.Equals(root, StringComparison.OrdinalIgnoreCase) || full.StartsWith(rootWithSep, StringComparison.OrdinalIgnoreCase);
    }

    public override StatusCode Patch() => StatusCode.OK;

    public override StatusCode UnPatch() => StatusCode.OK;

    public override bool IsWideListingNeeded => false;

    public override void DiagDir(TextWriter stream) => Dir(stream);

    /// <summary>
    /// Prints the root directory's files, then each top-level non-special subdirectory through
    /// ShowDir, and accumulates bytes, files and directories into a grand total.
    /// </summary>
    public override void Dir(TextWriter stream)
    {
        StringBuilder infoSB = new StringBuilder();
        long allFilesLen = 0;
        long totalFiles = 0;
        long dirCount = 0;

        // An unnamed, empty root prints no header, so a tree with only subdirectories starts
        // directly with them.
        if (MFD.DirectoryName.IsNotNullOrEmpty() || MFD.Files.Count > 0)
        {
            _ = infoSB.AppendLine(" ");
            _ = infoSB.AppendLine(@$"Directory {MFD.DirectoryName}");
            _ = infoSB.AppendLine(" ");
        }

        long filesLen = 0;
        long filesCnt = 0;
        for (int i = 0; i < MFD.Files.Count; i++)
        {
            WinFile file = (WinFile)MFD.Files[i];

            _ = infoSB.AppendLine(ShowFileInfo(file));

            // A file without a data stream counts as 0 bytes.
            filesLen += file.DataStream.IsNotNull() ? file.DataStream.Data.Length : 0;
            filesCnt++;
        }

        if (MFD.DirectoryName.IsNotNullOrEmpty() || filesLen > 0 || filesCnt > 0)
        {
            _ = infoSB.AppendLine(" ");
            _ = infoSB.AppendLine(@$"Total of {filesLen} bytes in {filesCnt} files");
            _ = infoSB.Append(' ');
        }

        allFilesLen += filesLen;
        totalFiles += filesCnt;

        // The root counts as a directory only when it has a name or files, which keeps a bare root
        // out of the grand total.
        dirCount += (MFD.DirectoryName.IsNotNullOrEmpty() || MFD.Files.Count > 0) ? 1 : 0;

        for (int i = 0; i < MFD.Directories.Count; i++)
        {
            // Only the top level skips special directories; ShowDir itself descends into every
            // child.
            if (!MFD.Directories[i].IsSpecialDirectory)
            {
                var subDir = (WinDirectory)MFD.Directories[i];
                (filesLen, filesCnt, long subTotal) = ShowDir(infoSB, subDir);
                allFilesLen += filesLen;
                totalFiles += filesCnt;
                dirCount += subTotal;
            }
        }

        // The grand total appears only when more than one directory was counted.
        if (dirCount > 1)
        {
            _ = infoSB.AppendLine(" ");
            _ = infoSB.AppendLine(@$"Grand Total of {allFilesLen} bytes in {totalFiles} files in {dirCount} directories");
            _ = infoSB.AppendLine(" ");
        }


        stream.WriteLine(infoSB.ToString());
    }

    /// <summary>
    /// Returns bytes, files and directory count for this directory and everything below it; the
    /// directory counts itself as 1, and the totals of its children are added on return.
    /// </summary>
    private static (long, long, long) ShowDir(StringBuilder infoSB, WinDirectory directory)
    {
        long allFilesLen = 0;
        long totalFiles = 0;
        long dirCount = 0;

        if (directory.DirectoryName.IsNotNullOrEmpty())
        {
            _ = infoSB.AppendLine(" ");
            _ = infoSB.AppendLine(@$"Directory {directory.DirectoryName}");
            _ = infoSB.AppendLine(" ");
        }

        long filesLen = 0;
        long filesCnt = 0;
        for (int i = 0; i < directory.Files.Count; i++)
        {
            WinFile file = (WinFile)directory.Files[i];
            _ = infoSB.AppendLine(ShowFileInfo(file));

            long fileLen = file.DataStream.IsNotNull() ? file.DataStream.Data.Length : 0;

            filesLen += fileLen;
            filesCnt++;
        }

        // Unlike the root in Dir, every subdirectory prints its total, even when empty.
        _ = infoSB.AppendLine(" ");
        _ = infoSB.AppendLine(@$"Total of {filesLen} bytes in {filesCnt} files");
        _ = infoSB.Append(' ');

        allFilesLen += filesLen;
        totalFiles += filesCnt;
        dirCount++;

        for (int i = 0; i < directory.Directories.Count; i++)
        {
            (filesLen, filesCnt, long subTotal) = ShowDir(infoSB, (WinDirectory)directory.Directories[i]);
            allFilesLen += filesLen;
            totalFiles += filesCnt;
            dirCount += subTotal;
        }

        return (allFilesLen, totalFiles, dirCount);
    }

    private static string ShowFileInfo(WinFile file)
    {
        long length = file.DataStream.IsNotNull() ? file.DataStream.Data.Length : 0;
        return FormatFullInfo(file, length);
    }

    /// <summary>
    /// Builds name, extension, version, ".$N" counter and stream name in that order, which is the
    /// reverse of the order in which ParseFiles strips them. For example, Name "A", Extension ".B",
    /// Version ";1" and DoubleCount 2 give "A.B;1.$2".
    /// </summary>
    public override string ToHostFileName(BFile file, string streamName)
    {
        string hostFileName;
        // Trailing spaces are trimmed before the name goes through Utils.CheckSpecialNames.
        string fn = Utils.CheckSpecialNames(file.Name.TrimEnd());
        string fe = file.Extension.TrimEnd();
        // An empty name becomes "_" so the host file still has a name.
        if (fn.Length == 0)
        {
            fn = "_";
        }

        hostFileName = fn;
        if (fe.IsNotNullOrEmpty())
        {
            hostFileName += fe;
        }

        hostFileName += file.Version;

        // The counter is written only when positive, so the usual zero count adds nothing.
        if (file.DoubleCount > 0)
        {
            hostFileName += @$".${file.DoubleCount}";
        }

        if (streamName.IsNotNullOrEmpty())
        {
            hostFileName += streamName;
        }

        return hostFileName;
    }

    /// <summary>
    /// Passing int.MaxValue for both limits means host names are split without length limits.
    /// </summary>
    public override string FromHostFileName(string hostFileName, out string? fileName, out string? fileExtension) =>
        Utils.FileNameFromHost(hostFileName, int.MaxValue, int.MaxValue, out fileName, out fileExtension);

    public override string[] FileOrder() => Array.Empty<string>();

    private static byte[] StreamParse(long start, long blockCount = 1) => new byte[blockCount];

    private static void RenderMetaInfo(WinFile outFile) => outFile.DataStream = null!;
    protected static void RenderOrderInfo(WinFile outFile) => outFile.DataStream = null!;
    private static void RenderVolumeInfo(WinFile outFile) => outFile.DataStream = null!;

    /// <summary>
    /// Pads the name to 20 and the length to 14 characters, so Dir rows line up in columns.
    /// </summary>
    private static string FormatFullInfo(WinFile file, long length)
    {
        string fn = $"{file.FileName,-20}";
        string fl = $"{length,-14}";
        return fn + fl;
    }
}
