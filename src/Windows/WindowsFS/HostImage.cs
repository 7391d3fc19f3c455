/*
 * Opens a host storage (a fixed- or variable-block image file, or a directory), splits it into
 * numbered sections, and mounts, lists, saves or converts those sections. Construction runs
 * Connect, which checks the storage, lays out sections, computes sizes, creates missing storage,
 * loads the bytes and then gives each section its data via FillSections. Mount layers a file
 * system over one section's data, and Save writes every section back through SaveSection. Errors
 * travel through the shared informator: most steps record a status there and later steps check
 * IsNoError before going on. The static ConvertImage opens a source read-only and a target for
 * writing, pairs their filtered sections by position and copies either files or raw bytes.
 */
namespace Ru.RenleRen.Windows.WindowsFS;

using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Support.SupportLibs;
using Ru.RenleRen.Types;
using Ru.RenleRen.Windows.WindowsFSUtils;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

public class HostImage
{
   public HostFileDescription HostFileDescription { get; private set; }
   public DeviceInfo DeviceInfo { get { return HostFileDescription.DeviceInfo; } }
   /// <summary>
   /// Computed by running CheckSizes(0), which also rewrites each section's UsableSize and Size and
   /// may set an error on the informator, so reading this property has side effects.
   /// </summary>
   public long FullSize { get { return CheckSizes(0); } }
   public bool IsOpened { get; private set; }
   public bool IsReadonly { get; private set; }
   public bool IsChanged { get; set; }
   /// <summary>
   /// One flag per device block, allocated in GetDataFromFile for fixed-size images and replaced in
   /// ReadSection for raw directory sections; Mount passes it on to FSUtils.CreateFS.
   /// </summary>
   public BoolArray ChangedBlocks = null;
   public bool IsMultiSections { get { return SectionHelpers.IsMultiSections(this.sections); } }

   /// <summary>
   /// Appended last by GetFileNameForLog, so every listing or conversion log ends with this suffix.
   /// </summary>
   public const string MyLogSuffix = ".MyLog.txt";

   /// <summary>
   /// Bad-block list given at construction and passed unchanged to every file system created in
   /// Mount.
   /// </summary>
   BadBlockInfo[] badBlocks;
   /// <summary>
   /// Whole-host buffer: for fixed-size devices each section's Data is a range view over these
   /// bytes, and for variable-size devices every section shares this one object.
   /// </summary>
   BlocksImage Data;
   readonly IInformator informator;
   /// <summary>
   /// Set by MakeChecks; decides whether Mount parses existing content or renders an empty file
   /// system, and whether Connect creates new storage.
   /// </summary>
   bool isStorageExists;
   /// <summary>
   /// Kept ordered by Index in most paths, but list position and Index are separate values;
   /// SectionPosition converts an Index into a position.
   /// </summary>
   List<SectionDescription> sections;

   #region Constructor

   public HostImage(IInformator pInformator, HostFileDescription pHostFileDescription, bool isCreationAllowed, bool isReadOnly,
                    BadBlockInfo[] pBadBlocks)
   {
      // Assigned before the device check because both the Fatal report and every later step of
      // Connect go through the informator.
      informator = pInformator;

      if (pHostFileDescription.DeviceInfo.Type == DeviceType.Unknown)
      {
         this.informator.Fatal("HostImage: unknown device type");
      }
      else
      {
         this.IsOpened = false;
         // IsReadonly must be set before Connect, since MakeChecks compares it with the existence
         // and read-only flag of the file.
         this.IsReadonly = isReadOnly;
         this.IsChanged = false;
         this.ChangedBlocks = null;
         this.badBlocks = pBadBlocks;

         // On return, IsOpened tells whether every stage of Connect left the informator without an
         // error.
         this.Connect(pHostFileDescription, isCreationAllowed);
      }
   }

   #endregion

   #region Manager

   /// <summary>
   /// Mounts sections in list order and stops at the first failing one, returning its status;
   /// sections mounted before it stay mounted. With no sections the result is OK.
   /// </summary>
   public StatusCode Mount(bool isSaveContent, bool pIsDDMayBePatched)
   {
      StatusCode result = StatusCode.OK;

      for (int idx = 0; idx < sections.Count; idx++)
      {
         result = Mount(idx, isSaveContent, pIsDDMayBePatched);

         if (result != StatusCode.OK) break;
      }

      return result;
   }
   public StatusCode Mount(int sectionIdx, bool isSaveContent, bool pIsDDMayBePatched)
   {
      // Uses the file system recorded for the section, as opposed to the overload below that takes
      // a file system from a filter.
      return Mount(sectionIdx, sections[sectionIdx].FileSystem, isSaveContent, pIsDDMayBePatched);
   }
   public StatusCode Mount(int sectionIdx, FileSystem fileSystem, bool isSaveContent, bool pIsDDMayBePatched)
   {
      StatusCode result = StatusCode.OK;
      SectionDescription sectionDescription = sections[sectionIdx];

      string hostFileName;
      #region hostFileName
      // Only a directory host that holds several WinFS sections gives each section its own
      // subdirectory; a single-section directory host uses the directory itself.
      if (DeviceInfo.Device == Device.Path && SectionHelpers.IsMultiSectionsForWinFS(sections))
      {
         hostFileName = Path.Combine(HostFileDescription.FileName, SectionHelpers.GetSectionNameForWinFS(sectionDescription));
      }
      else
      {
         hostFileName = HostFileDescription.FileName;
      }
      #endregion

      // Stored on the section so that SaveSection can later build an identical file system over
      // the same data.
      sectionDescription.IsDDMayBePatched = pIsDDMayBePatched;
      sectionDescription.FS = FSUtils.CreateFS(informator, hostFileName, HostFileDescription.DeviceInfo, fileSystem, sectionDescription.Data,
                                               IsReadonly, ChangedBlocks, badBlocks, pIsDDMayBePatched);

      // Existing content is kept only when the storage existed at connect time and the caller
      // asked to keep it; in every other case an empty file system is rendered, so for example
      // ConvertImage mounts its target with isSaveContent false and always gets a fresh layout.
      if (this.isStorageExists && isSaveContent)
      {
         result = sectionDescription.FS.Parse();
         if (result != StatusCode.OK)
         {
            this.informator.Error("Parse failed");
         }
      }
      else
      {
         result = sectionDescription.FS.Render();
         if (result == StatusCode.OK)
         {
            this.informator.Info($"initialize empty {sectionDescription.FS.FileSystem.GetName()} file system on \"{hostFileName}\"");
         }
         else
         {
            // Re-sets the informator's current error code with an added message instead of picking
            // a new code.
            this.informator.Set(this.informator.ErrorCode, "Creating empty file system");
         }
      }

      return result;
   }

   /// <summary>
   /// Both accessors take a list position, not a section Index.
   /// </summary>
   public BlocksImage GetDataForSection(int idx)
   {
      return this.sections[idx].Data;
   }

   public BFileSystem GetFSForSection(int idx)
   {
      return this.sections[idx].FS;
   }

   public StatusCode Save(string fileName = null)
   {
      StatusCode result = StatusCode.OK;
      // A host with a single section saves WinFS data straight to the host path instead of a
      // per-section subdirectory (see ModifyPathForWinFS).
      bool isOnlySectionInRequest = !this.IsMultiSections;
      for (int sectionIdx = 0; sectionIdx < this.sections.Count; sectionIdx++)
      {
         StatusCode sectionResult = this.SaveSection(isOnlySectionInRequest, sectionIdx, fileName);
         // Every section is still attempted after a failure, but only the first non-OK status is
         // returned.
         if (result == StatusCode.OK) result = sectionResult;
      }

      return result;
   }

   public void Destroy()
   {
      // After this the instance must not be used: DeviceInfo, FullSize and file naming all read
      // through HostFileDescription, which is now null.
      this.HostFileDescription.Clear();
      this.HostFileDescription = null;
      this.IsOpened = false;
      this.IsReadonly = false;
      this.IsChanged = false;
      this.ChangedBlocks = null;
   }
   public string GetFileNameForLog(bool isMultiSections, List<FilteredSections> filteredSections, string suffix)
   {
      string allSectionsSuffix = string.Empty;
      // A section suffix is added when several sections are involved or when the filter picked a
      // subset; for one section taken whole the name is FileName + suffix + MyLogSuffix, e.g.
      // "disk.img" and ".dir" give "disk.img.dir.MyLog.txt".
      if (isMultiSections || this.sections.Count != filteredSections.Count)
      {
         allSectionsSuffix = SectionHelpers.GetAllSectionsSuffix(filteredSections, this.HostFileDescription.Schema);
      }

      return this.HostFileDescription.FileName + allSectionsSuffix + suffix + HostImage.MyLogSuffix;
   }

   public void Dir(SectionsFilter[] dirSectionsFilters, string command, string dirImageFileName, string suffixDir)
   {
      // Whether filters were given decides whether section headers are printed in each listing.
      bool isSectionWasFiltered = ArrayHelpers.IsNotNullOrEmpty(dirSectionsFilters);

      (_, List<FilteredSections> filteredDirSectionIndexes) = this.FilterSections(dirSectionsFilters);

      // Multi-section-ness here comes from the filters, while the header spacing below uses the
      // host's own section count.
      bool isMultiSectionsDirImage = SectionHelpers.IsMultiSections(dirSectionsFilters);

      using TextWriter tw = CreateTWAndWritePrefix(this.GetFileNameForLog(isMultiSectionsDirImage, filteredDirSectionIndexes, suffixDir), command,
                                             this.IsMultiSections);

      for (int i = 0; i < filteredDirSectionIndexes.Count; i++)
      {
         FilteredSections filteredDirSectionIndex = filteredDirSectionIndexes[i];
         // FilterSections yields section Index values, so each one is turned back into a list
         // position before use.
         int sectionPosition = this.SectionPosition(filteredDirSectionIndex.Index);
         SectionDescription sectionDescription = this.sections[sectionPosition];
         string dirSectionName = sectionDescription.Name.IsNotNullOrEmpty() ? " ['" + sectionDescription.Name + "']" : string.Empty;
         string dirSectionInfo = this.IsMultiSections ? $"'{sectionDescription.Index}'{dirSectionName} " : string.Empty;
         // Sections with a file system are mounted with existing content kept, listed, and their
         // file system destroyed again; raw sections only get a header and, on fixed-size devices,
         // their layout.
         if (filteredDirSectionIndex.FileSystem != FileSystem.NONE)
         {
            this.informator.Info($"'{dirImageFileName}' {dirSectionInfo}directory show...");
            if (this.Mount(sectionPosition, filteredDirSectionIndex.FileSystem, true, false) == StatusCode.OK)
            {
               Dir(tw, isSectionWasFiltered, sectionPosition);
               sectionDescription.FS?.Destroy();
            }
         }
         else
         {
            this.informator.Info($"'{dirImageFileName}' {dirSectionInfo}info show...");
            tw.WriteLine($"Section '{sectionDescription.Index}'{dirSectionName}");
            if (this.DeviceInfo.Type == DeviceType.FixedBlockSize)
            {
               // Offset, usable size and full size, first in decimal and then in hex; e.g. 512,
               // 1024, 2048 print as "512:1024:2048" and "200:400:800".
               tw.WriteLine($"  {sectionDescription.Offset}:{sectionDescription.UsableSize}:{sectionDescription.Size}");
               tw.WriteLine($"  {sectionDescription.Offset:X}:{sectionDescription.UsableSize:X}:{sectionDescription.Size:X}");
            }
         }
      }

      tw.Close();
   }

   /// <summary>
   /// Takes a list position; prints a section header only when sections were named in the request,
   /// and for a section without a mounted file system writes a short placeholder line.
   /// </summary>
   public void Dir(TextWriter tw, bool isSectionsInRequest, int idx)
   {
      string dirSectionName = this.sections[idx].Name.IsNotNullOrEmpty() ? " ('" + this.sections[idx].Name + "')" : string.Empty;
      if (this.sections[idx].FS.IsNotNull())
      {
         if (isSectionsInRequest)
         {
            tw.WriteLine($"Section '{this.sections[idx].Index}'{dirSectionName}");
            tw.WriteLine();
         }

         this.sections[idx].FS.Dir(tw);
      }
      else
      {
         if (isSectionsInRequest)
         {
            tw.WriteLine($"Section '{this.sections[idx].Index}'{dirSectionName} is none fs image");
         }
         else
         {
            tw.WriteLine("Nothing to say :)");
         }

         tw.WriteLine();
      }
   }

   /// <summary>
   /// Opens the log in append mode with UTF-16 encoding; the caller owns and disposes the returned
   /// writer.
   /// </summary>
   public static TextWriter CreateTWAndWritePrefix(string fileName, string command, bool isSkipOneLine)
   {
      bool isExists = File.Exists(fileName);
      TextWriter tw = new StreamWriter(fileName, true, Encoding.Unicode);
      // Separates this run's output from earlier runs in the same log file.
      if (isExists) tw.WriteLine();
      if (command.IsNotNullOrEmpty())
      {
         // The command is framed as three lines: "#", "#" followed by the command, and "#".
         tw.WriteLine('#');
         tw.Write('#');
         tw.WriteLine(command);
         tw.WriteLine('#');
         // Together with the next check this puts exactly one blank line after the frame whenever
         // a command was written; without a command only isSkipOneLine adds one.
         if (!isSkipOneLine) tw.WriteLine();
      }
      if (isSkipOneLine) tw.WriteLine();

      return tw;
   }

   public static void ConvertImage(IInformator informator, ILogger logger, string command, string suffix, HostFileDescription fromHostFile,
                                   BadBlockInfo[] badBlocks, SectionsFilter[] fromSectionsFilters, HostFileDescription toHostFile,
                                   SectionsFilter[] toSectionsFilters)
   {
      informator.Info("make: " + command);

      #region checks

      // A multi-section filter is rejected when the device cannot hold sections; the conversion
      // stops before anything is opened.
      if (SectionHelpers.IsMultiSections(fromSectionsFilters) && !fromHostFile.DeviceInfo.CanBeContainer)
      {
         informator.Error(fromHostFile.DeviceInfo.DeviceName + " can't use sections", command);
         return;
      }
      if (SectionHelpers.IsMultiSections(toSectionsFilters) && !toHostFile.DeviceInfo.CanBeContainer)
      {
         informator.Error(toHostFile.DeviceInfo.DeviceName + " can't use sections", command);
         return;
      }

      // A filter needs a schema to resolve section layout, so filters without one are reported as
      // fatal.
      if (fromSectionsFilters.IsNotNullOrEmpty() && fromHostFile.Schema == SectionSchemas.None)
      {
         informator.Fatal("For -from is not specified schema");
      }
      if (toSectionsFilters.IsNotNullOrEmpty() && toHostFile.Schema == SectionSchemas.None)
      {
         informator.Fatal("For -to is not specified schema");
      }
      #endregion

      informator.Info("'" + fromHostFile.FileName + "' start proceeding...");
      // The source is opened read-only and must already exist.
      var fromHostImage = new HostImage(informator, fromHostFile, false, true, badBlocks);
      if (informator.ErrorCode != StatusCode.OK)
      {
         informator.Fatal("Opening '" + fromHostFile.FileName + "' image file failed");
      }
      // When the target has no forced size and is neither a block device with a fixed block count
      // nor a record device, its size is taken from the source file size.
      if (toHostFile.ForcedDataSize == 0 && !(toHostFile.DeviceInfo is BlockDeviceInfo { BlockCount: > 0 } or RecordDeviceInfo))
      {
         toHostFile.ForcedDataSize = fromHostImage.HostFileDescription.FileSize;
      }
      // Second fallback: if the source file size was also 0, the source's computed FullSize is
      // used.
      if (toHostFile.ForcedDataSize == 0 && !(toHostFile.DeviceInfo is BlockDeviceInfo { BlockCount: > 0 } or RecordDeviceInfo))
      {
         toHostFile.ForcedDataSize = fromHostImage.FullSize;
      }

      (bool isFilteredFrom, List<FilteredSections> filteredfromSectionIndexes) = fromHostImage.FilterSections(fromSectionsFilters);

      if (isFilteredFrom)
      {
         informator.Info("'" + toHostFile.FileName + "' start proceeding...");
         // The target may be created and is writable; no bad-block list is applied to it.
         var toHostImage = new HostImage(informator, toHostFile, true, false, null);
         if (informator.ErrorCode != StatusCode.OK)
         {
            informator.Fatal("Opening '" + toHostFile.FileName + "' image file failed");
         }

         List<FilteredSections> filteredToSectionIndexes;
         // An explicit target filter that is not a single "all" filter defines the target
         // sections; otherwise the target gets sections matching the source's filtered indexes and
         // is filtered with the source filters.
         if (toSectionsFilters.IsNotNullOrEmpty() && (toSectionsFilters.Length > 1 || !toSectionsFilters[0].IsAll))
         {
            // Missing target sections are created before filtering, so that FilterSections can
            // find them.
            toHostImage.EnsureSections(toSectionsFilters);
            (isFilteredFrom, filteredToSectionIndexes) = toHostImage.FilterSections(toSectionsFilters);
         }
         else
         {
            toHostImage.EnsureSections(filteredfromSectionIndexes);
            (isFilteredFrom, filteredToSectionIndexes) = toHostImage.FilterSections(fromSectionsFilters);
         }
         if (isFilteredFrom)
         {
            // Source and target sections are paired by position in the two filtered lists, so the
            // target list must be at least as long as the source list.
            if (filteredfromSectionIndexes.Count <= filteredToSectionIndexes.Count)
            {
               // Logs live next to the target unless the target is a directory host; then they
               // live next to the source.
               SectionsFilter[] filters = toHostImage.DeviceInfo.Device != Device.Path ? toSectionsFilters : fromSectionsFilters;
               HostImage hostImageForLog = toHostImage.DeviceInfo.Device != Device.Path ? toHostImage : fromHostImage;
               List<FilteredSections> filteredSectionIndexes
                     = toHostImage.DeviceInfo.Device != Device.Path ? filteredToSectionIndexes : filteredfromSectionIndexes;
               bool isMultiSectionsFilter = SectionHelpers.IsMultiSections(filters);
               using TextWriter tw = CreateTWAndWritePrefix(
                     hostImageForLog.GetFileNameForLog(isMultiSectionsFilter, filteredSectionIndexes, suffix),
                     command,
                     filteredfromSectionIndexes.IsNotNullOrEmpty());

               bool isSectionsInRequest = fromSectionsFilters.IsNotNullOrEmpty() || toSectionsFilters.IsNotNullOrEmpty();

               // Computed from the filtered source list, so copying one section out of a
               // multi-section source still counts as a single-section request.
               bool isOnlySectionInRequest = !SectionHelpers.IsMultiSections(filteredfromSectionIndexes);

               for (int i = 0; i < filteredfromSectionIndexes.Count; i++)
               {
                  // The position i selects the i-th entry of both filtered lists.
                  SectionConvert(informator, logger, tw, isSectionsInRequest, isOnlySectionInRequest, i, filteredfromSectionIndexes,
                                 fromHostImage, filteredToSectionIndexes, toHostImage);
               }

               tw.Close();
            }
            else
            {
               informator.Fatal($"-from ({filteredfromSectionIndexes.Count} sections) .. -to ({filteredToSectionIndexes.Count} sections) - " +
                                $"unsupported scenario - 'from' sections count must be less or equal 'to' sections count");
            }
         }
         else
         {
            throw new Exception("!!!!!!!!!! to");
         }
         // The target is released before the source; both stop being usable here.
         toHostImage.Destroy();
      }
      else
      {
         throw new Exception("!!!!!!!!!! from");
      }
      fromHostImage.Destroy();
      return;
   }

   #endregion

   #region Implementaion

   #region Connect

   /// <summary>
   /// Returns the length of an existing image file, and 0 for directories, missing files and
   /// failures; every outcome also sets the informator status, and isStorageExists is set as a side
   /// effect.
   /// </summary>
   long MakeChecks(HostFileDescription pHostFileDescription, bool isCreationAllowed)
   {
      long fileSize = 0;

      if (pHostFileDescription.DeviceInfo.Type == DeviceType.Unknown)
      {
         informator.Set(StatusCode.HostFileError, "Unknown device type - unsupported");
         return fileSize;
      }
      // Every device other than a path device is backed by a single file; a path device is backed
      // by a directory.
      bool isBlockDevice = pHostFileDescription.DeviceInfo.Device != Device.Path;
      this.isStorageExists = isBlockDevice ? File.Exists(pHostFileDescription.FileName) : Directory.Exists(pHostFileDescription.FileName);
      // A missing storage is accepted only when creation is allowed and the image is not
      // read-only.
      if (!isStorageExists && !isCreationAllowed)
      {
         informator.Set(StatusCode.HostFileError, "Connect: file \"" + pHostFileDescription.FileName + "\" does not exists and creation does not allowed");
         return fileSize;
      }
      if (!isStorageExists && this.IsReadonly)
      {
         informator.Set(StatusCode.HostFileError, $"readonly={IsReadonly}, but file \"{pHostFileDescription.FileName}\" does not exists");
         return fileSize;
      }

      if (isBlockDevice && isStorageExists)
      {
         FileInfo fileInfo = null;
         try
         {
            fileInfo = new FileInfo(pHostFileDescription.FileName);
         }
         catch
         {
            informator.Set(StatusCode.HostFileError, "Connect can't get info \"" + pHostFileDescription.FileName + "\"");
            return fileSize;
         }

         // A file marked read-only on disk can only be opened read-only.
         if (!this.IsReadonly && fileInfo.IsReadOnly)
         {
            informator.Set(StatusCode.HostFileError, $"readonly={IsReadonly}, while file \"{pHostFileDescription.FileName}\" readonly={fileInfo.IsReadOnly}");
            return fileSize;
         }

         fileSize = fileInfo.Length;
      }

      // Clears any earlier error, so later stages of Connect start from OK.
      informator.Set(StatusCode.OK);
      return fileSize;
   }

   /// <summary>
   /// Scans a directory for section entries named "&lt;SectionDeviceSuffix&gt;.&lt;num&gt;" or
   /// "&lt;SectionDeviceSuffix&gt;.&lt;num&gt;.&lt;name&gt;" with num in 0..999; files become raw
   /// sections and subdirectories become WinFS sections. The result is sorted by Index, or empty on
   /// error.
   /// </summary>
   List<SectionDescription> GetPathSectionDescription(string dirName)
   {
      // Ensures exactly one trailing separator, so the prefix length below matches the entry paths
      // returned by the scan.
      dirName = dirName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
      int nameLength = dirName.Length;
      List<SectionDescription> sectionDescriptions = new List<SectionDescription>();
      bool fileOrDirWithoutExt = false;
      string[] entries = Directory.GetFileSystemEntries(dirName);
      string curEntryName = string.Empty;
      bool isCantSaveState = false;
      string fileOrDirWithoutExtName = string.Empty;
      bool isInvalidNameParsed = false;
      string invalidName = string.Empty;
      #region search sections
      for (int i = 0; i < entries.Length; i++)
      {
         curEntryName = entries[i];

         string onlyName = curEntryName;
         if (onlyName.Length > nameLength)
         {
            // When the entry begins with the directory path (compared by IsCIEQ), only the part
            // after it is kept, leaving the bare entry name.
            if (onlyName.Substring(0, nameLength).IsCIEQ(dirName)) onlyName = onlyName[nameLength..];
         }
         string entryExt = Path.GetExtension(onlyName);
         string entryNameWithoutExt = Path.GetFileNameWithoutExtension(onlyName);

         // Anything without an extension or not starting with the section prefix is not a section;
         // the first such name is remembered for the error message.
         if (entryExt.IsNullOrEmpty() || !onlyName.StartsWith(SectionHelpers.SectionDeviceSuffix + ".", StringComparison.OrdinalIgnoreCase))
         {
            if (!fileOrDirWithoutExt) fileOrDirWithoutExtName = curEntryName;
            fileOrDirWithoutExt = true;
            continue;
         }

         // A numeric last extension is the section number with no name; otherwise the last
         // extension is the name and the one before it must be the number, e.g. "<suffix>.3.boot"
         // gives number 3 and name "boot".
         entryExt = entryExt[1..];
         bool isDigitString = int.TryParse(entryExt, out int sectionNum);
         string sectionName;
         if (!isDigitString)
         {
            sectionName = entryExt;
            entryExt = Path.GetExtension(entryNameWithoutExt);
            if (entryExt.IsNullOrEmpty())
            {
               if (!fileOrDirWithoutExt) fileOrDirWithoutExtName = curEntryName;
               fileOrDirWithoutExt = true;
               continue;
            }

            entryExt = entryExt[1..];
            if (!int.TryParse(entryExt, out sectionNum))
            {
               if (!fileOrDirWithoutExt) fileOrDirWithoutExtName = curEntryName;
               fileOrDirWithoutExt = true;
               continue;
            }
         }
         else
         {
            sectionName = string.Empty;
         }

         // Section numbers outside 0..999 mark the name as invalid; only the first such name is
         // kept for the message.
         if (sectionNum < 0 || sectionNum > 999)
         {
            if (!isInvalidNameParsed) invalidName = curEntryName;
            isInvalidNameParsed = true;
            continue;
         }

         // A file entry is a raw section sized by its length; a subdirectory is a WinFS section
         // whose sizes stay 0.
         bool isFileExists = File.Exists(curEntryName);
         long usableSize = 0;
         long size = 0;
         if (isFileExists)
         {
            FileInfo fileInfo;
            try
            {
               fileInfo = new FileInfo(curEntryName);
               usableSize = fileInfo.Length;
               size = usableSize;
            }
            catch
            {
               // A file whose info cannot be read stops the scan; the whole result is discarded
               // below.
               isCantSaveState = true;
               break;
            }
         }
         sectionDescriptions.Add(new SectionDescription(sectionNum, sectionName, isFileExists ? FileSystem.NONE : FileSystem.WinFS)
                                     { UsableSize = usableSize, Size = size });
      }
      #endregion

      if (!isCantSaveState)
      {
         // Foreign or invalid entries are errors only when at least one valid section was found; a
         // directory with no section entries gives an empty list, which Connect replaces with a
         // single default section.
         if (sectionDescriptions.Count > 0)
         {
            if (fileOrDirWithoutExt)
            {
               sectionDescriptions = new List<SectionDescription>();
               this.informator.Set(StatusCode.HostFileError, "Invalid name '" + fileOrDirWithoutExtName + "' for section name in WinFS. " +
                                                             "Shablon - $$ection$.<sectionNum>[.<sectionName>], where secionNum - " +
                                                             "0..999");
            }
            else if (isInvalidNameParsed)
            {
               sectionDescriptions = new List<SectionDescription>();
               this.informator.Set(StatusCode.HostFileError, "Invalid name '" + invalidName + "' for section name in WinFS. " +
                                                             "Shablon - $$ection$.<sectionNum>[.<sectionName>], where secionNum - " +
                                                             "0..999");
            }
         }
      }
      else
      {
         sectionDescriptions = new List<SectionDescription>();
         this.informator.Set(StatusCode.HostFileError, "Error while try get info about '" + curEntryName + "'");
      }
      // Sorted by Index so that list order follows section numbers for later gap filling and
      // ordered inserts.
      sectionDescriptions.Sort((x, y) => x.Index.CompareTo(y.Index));
      return sectionDescriptions;
   }

   /// <returns>Position in the sections list of the section with this Index</returns>
   int SectionPosition(int index)
   {
      return this.sections.FindIndex(x => x.Index == index);
   }

   void Connect(HostFileDescription pHostFileDescription, bool isCreationAllowed)
   {
      // Size priority: a forced data size overrides the measured file size, and only a still-zero
      // size falls back to the description's FileSize; e.g. a 4096-byte file with ForcedDataSize
      // 8192 is treated as 8192 bytes.
      long fileSize = MakeChecks(pHostFileDescription, isCreationAllowed);
      if (pHostFileDescription.ForcedDataSize != 0)
      {
         fileSize = pHostFileDescription.ForcedDataSize;
      }
      if (fileSize == 0)
      {
         fileSize = pHostFileDescription.FileSize;
      }
      // The instance keeps the result of CloneHostFileDescription, and all later size updates go
      // to that object instead of the one passed in.
      this.HostFileDescription = pHostFileDescription.CloneHostFileDescription(null);

      if (pHostFileDescription.DeviceInfo.CanBeContainer)
      {
         // Block devices take their layout from the schema through SectionHelpers.GetSections; a
         // failure there throws instead of setting a status.
         if (this.DeviceInfo is BlockDeviceInfo)
         {
            (bool result, this.sections) = SectionHelpers.GetSections(this.HostFileDescription.Schema, fileSize, isCreationAllowed,
                                                                      this.HostFileDescription.DefaultFileSystem);
            if (!result)
            {
               throw new Exception("HostImage.Connect");
            }
         }
         else if (pHostFileDescription.DeviceInfo is RecordDeviceInfo)
         {
            this.sections = new List<SectionDescription>(1)
            {
               #region section[0]
               new SectionDescription(0, string.Empty, this.HostFileDescription.DefaultFileSystem)
               #endregion
            };
         }
         else if (pHostFileDescription.DeviceInfo is PathDeviceInfo)
         {
            // An existing directory is scanned for section entries; a new or empty one gets a
            // single default section.
            if (this.isStorageExists)
            {
               this.sections = this.GetPathSectionDescription(this.HostFileDescription.FileName);
               if (this.sections.Count == 0)
               {
                  this.sections = new List<SectionDescription>(1)
                  {
                     #region section[0]
                     new SectionDescription(0, string.Empty, this.HostFileDescription.DefaultFileSystem)
                     #endregion
                  };
               }
            }
            else
            {
               this.sections = new List<SectionDescription>(1)
               {
                  #region section[0]
                  new SectionDescription(0, string.Empty, this.HostFileDescription.DefaultFileSystem)
                  #endregion
               };
            }
         }
      }
      else
      {
         // A device that cannot be a container has one section covering the whole file from offset
         // 0.
         this.sections = new List<SectionDescription>(1)
         {
            #region section[0]
            new SectionDescription(0, string.Empty, this.HostFileDescription.DefaultFileSystem)
            {
               Offset = 0,
               Size = fileSize,
               UsableSize = fileSize
            }
            #endregion
         };
      }

      if (this.informator.IsNoError)
      {
         this.HostFileDescription.FileSize = fileSize;
         // Only fixed-size devices get a size requirement from their sections; variable-size
         // devices keep the size found so far, and devices of a not-applicable type skip this
         // check.
         if (this.HostFileDescription.DeviceInfo.Type != DeviceType.NotApplicable)
         {
            long reqFileSize = 0;
            if (this.HostFileDescription.DeviceInfo.Type == DeviceType.FixedBlockSize)
            {
               reqFileSize = this.CheckSizes(reqFileSize);
            }
            else if (this.HostFileDescription.DeviceInfo.Type != DeviceType.VariableBlockSize)
            {
               this.informator.Fatal($"New device type {this.HostFileDescription.DeviceInfo.Type} - not implemented!!!");
            }
            // The file size only grows to cover all sections and is never reduced here.
            if (this.informator.IsNoError && this.HostFileDescription.FileSize < reqFileSize)
            {
               this.HostFileDescription.FileSize = reqFileSize;
            }
         }
      }

      if (this.informator.IsNoError)
      {
         // Order matters: storage is created first, then the whole file is loaded, and only then
         // are sections sliced out of the loaded buffer.
         if (!this.isStorageExists)
         {
            this.CreateNewImage();
         }

         this.GetDataFromFile(this.isStorageExists);
         this.FillSections();
      }

      this.IsOpened = this.informator.IsNoError;
   }

   /// <returns>Needed size for file</returns>
   long CheckSizes(long reqFileSize)
   {
      // Normalizes each section's UsableSize and Size into whole-block values and returns the sum
      // of all section sizes; e.g. sections of Size 1000 and 2000 give 3000. Offset is not used.
      BlockDeviceInfo blockDeviceInfo = this.HostFileDescription.DeviceInfo as BlockDeviceInfo;
      bool isContainer = HostFileDescription.DeviceInfo.CanBeContainer;
      long skipInFileSize = 0;
      for (int sectionIdx = 0; sectionIdx < this.sections.Count; sectionIdx++)
      {
         SectionDescription sectionDescription = this.sections[sectionIdx];

         // A section without a usable size takes the forced data size.
         if (sectionDescription.UsableSize == 0)
         {
            sectionDescription.UsableSize = this.HostFileDescription.ForcedDataSize;
         }

         long blockCount = FixedSizeBlocksImage.NeededBlocks(sectionDescription.UsableSize, this.HostFileDescription.DeviceInfo.BlockSize);
         long maxBlockCount = FixedSizeBlocksImage.NeededBlocks(sectionDescription.Size, this.HostFileDescription.DeviceInfo.BlockSize);

         if (blockDeviceInfo.IsNotNull())
         {
            // Device-level counts apply only when the device declares a block count or bad-block
            // count: a container always takes them, other devices only fill counts still at 0.
            if (blockDeviceInfo.BlockCount != 0 || blockDeviceInfo.BadBlockCount != 0)
            {
               if (isContainer || blockCount == 0)
               {
                  blockCount = blockDeviceInfo.BlockCount;
               }
               if (isContainer || maxBlockCount == 0)
               {
                  maxBlockCount = blockDeviceInfo.MaxBlockCount;
               }

               // A usable count equal to the device maximum is brought back to the normal count,
               // and a maximum equal to the normal count is raised to the device maximum.
               if (blockCount == blockDeviceInfo.MaxBlockCount)
               {
                  blockCount = blockDeviceInfo.BlockCount;
               }
               if (maxBlockCount == blockDeviceInfo.BlockCount)
               {
                  maxBlockCount = blockDeviceInfo.MaxBlockCount;
               }

               // E.g. block size 512, BlockCount 800 and MaxBlockCount 1600 on a container give
               // UsableSize 409600 and Size 819200.
               sectionDescription.UsableSize = blockCount * blockDeviceInfo.BlockSize;
               sectionDescription.Size = maxBlockCount * blockDeviceInfo.BlockSize;
            }
         }

         // A section without a maximum is as large as its usable part.
         if (maxBlockCount == 0)
         {
            maxBlockCount = blockCount;
            sectionDescription.Size = maxBlockCount * this.HostFileDescription.DeviceInfo.BlockSize;
         }

         // Usable larger than the maximum throws; a zero or negative count only records an error,
         // and the loop still goes on to the next section.
         if (blockCount <= 0 || maxBlockCount <= 0 || blockCount > maxBlockCount)
         {
            if (blockCount > maxBlockCount)
            {
               throw new Exception($"blockCount ({blockCount}) > maxBlockCount ({maxBlockCount})");
            }
            else
            {
               informator.Set(StatusCode.HostFileError,
                              $"Size of image not setted - ForcedDataSize = '{sectionDescription.UsableSize}', " +
                              $"device block count '{blockCount}', max block count '{maxBlockCount}'");
            }
         }


         // Sections are counted back to back, so the required size is the running sum of every
         // section's Size.
         skipInFileSize += sectionDescription.Size;
         if (reqFileSize < skipInFileSize) reqFileSize = skipInFileSize;
      }

      return reqFileSize;
   }

   void CreateNewImage()
   {
      bool isKnownType = this.HostFileDescription.DeviceInfo.Type == DeviceType.FixedBlockSize ||
                     this.HostFileDescription.DeviceInfo.Type == DeviceType.VariableBlockSize ||
                     this.HostFileDescription.DeviceInfo.Type == DeviceType.NotApplicable;
      // The not-applicable device type is the directory case; the fixed and variable types are
      // image files.
      bool isWinFS = this.HostFileDescription.DeviceInfo.Type == DeviceType.NotApplicable;
      bool isImageFile = this.HostFileDescription.DeviceInfo.Type == DeviceType.FixedBlockSize ||
                     this.HostFileDescription.DeviceInfo.Type == DeviceType.VariableBlockSize;
      if (isKnownType)
      {
         try
         {
            if (isImageFile)
            {
               if (!File.Exists(this.HostFileDescription.FileName))
               {
                  // A new fixed-size image is created at its full computed size, while a
                  // variable-size image starts as an empty file.
                  long fileSize = this.HostFileDescription.DeviceInfo.Type == DeviceType.FixedBlockSize ? this.HostFileDescription.FileSize : 0;

                  FileStream fsFile = new FileStream(this.HostFileDescription.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                  if (fileSize > 0) fsFile.SetLength(fileSize);
                  fsFile.Close();

                  this.informator.Info($"Zero'd new image on \'{this.HostFileDescription.FileName}\'");
               }
            }
            else if (isWinFS)
            {
               if (!Directory.Exists(this.HostFileDescription.FileName))
               {
                  Directory.CreateDirectory(this.HostFileDescription.FileName);
               }
               this.informator.Info($"New directory for \'{this.HostFileDescription.FileName}\'");
            }
            else
            {
               throw new NotImplementedException("HostImage.CreateNewImage");
            }
            if (this.informator.IsNoError)
            {
               // New storage counts as changed, so it gets written on save even if nothing is put
               // into it.
               this.IsChanged = true;
            }
         }
         catch
         {
            // Any failure while creating storage is turned into a HostFileError status instead of
            // an exception.
            this.informator.Set(StatusCode.HostFileError, "Connect: '" + this.HostFileDescription.FileName + "' - error while creation");
         }
      }
   }

   /// <summary>
   /// CheckSizes(0) must be called before this method
   /// </summary>
   void GetDataFromFile(bool withRead)
   {
      try
      {
         // The buffer is created only once; later calls to this method reuse it.
         if (this.Data.IsNull())
         {
            if (this.HostFileDescription.DeviceInfo.Type == DeviceType.FixedBlockSize)
            {
               FixedSizeBlocksImage newData = new FixedSizeBlocksImage(this.HostFileDescription.FileSize);
               newData.SetBlockSize(this.HostFileDescription.DeviceInfo.BlockSize, this.HostFileDescription.DeviceInfo.ToPhysical);
               // One change flag per block; e.g. FileSize 819200 with 512-byte blocks gives 1600
               // flags.
               this.ChangedBlocks = new BoolArray(this.HostFileDescription.FileSize / this.HostFileDescription.DeviceInfo.BlockSize);
               this.Data = newData;
            }
            else if (this.HostFileDescription.DeviceInfo.Type == DeviceType.VariableBlockSize)
            {
               this.Data = new VariableSizeBlocksImage();
            }
         }
         if (this.HostFileDescription.DeviceInfo.Type == DeviceType.FixedBlockSize ||
             this.HostFileDescription.DeviceInfo.Type == DeviceType.VariableBlockSize)
         {
            if (withRead)
            {
               // The whole file is read into the buffer; a short read throws, and the catch below
               // turns that into a HostFileError.
               if (this.Data.Load(this.HostFileDescription.FileName, 0, this.HostFileDescription.FileSize) != this.HostFileDescription.FileSize)
               {
                  throw new IOException("'" + this.HostFileDescription.FileName + "' read error");
               }
            }
            // An image that was not read from disk is marked changed.
            this.IsChanged = !withRead;
         }
      }
      catch (Exception e)
      {
         this.informator.Set(StatusCode.HostFileError, $"FillSections cannot open '{this.HostFileDescription.FileName}': '{e.Message}'");
      }
   }

   #endregion

   #region EnsureSections

   (bool Result, List<FilteredSections> FilteredSections) FilterSections(SectionsFilter[] sectionsFilters)
   {
      // Without filters every section is returned with its own file system. With filters, each
      // filter's matches are appended in turn, so a section matched by two filters appears twice.
      List<FilteredSections> filteredSections = new List<FilteredSections>();

      bool result = true;

      if (sectionsFilters.IsNotNullOrEmpty())
      {
         List<FilteredSections> matchedSections = new List<FilteredSections>();
         for (int i = 0; i < sectionsFilters.Length; i++)
         {
            SectionsFilter sectionsFilter = sectionsFilters[i];
            // A filter asking for no file system keeps NONE; any other choice becomes WinFS on a
            // directory host, since only that kind fits there.
            FileSystem fileSystem = sectionsFilter.FileSystem == FileSystem.NONE
                                          ? FileSystem.NONE
                                          : (this.DeviceInfo.Device == Device.Path ? FileSystem.WinFS : sectionsFilter.FileSystem);
            if (sectionsFilter.IsAll)
            {
               for (int sectionIdx = 0; sectionIdx < this.sections.Count; sectionIdx++)
               {
                  SectionDescription sectionDescription = this.sections[sectionIdx];
                  matchedSections.Add(new FilteredSections(sectionDescription.Index, sectionDescription.Name, fileSystem));
               }
            }
            else
            {
               int fromIdx = sectionsFilter.FromIndex;
               // An index of -1 means the bound is given by name; GetNamedSectionIndex returns -1
               // when the name is not found.
               if (fromIdx == -1) fromIdx = this.GetNamedSectionIndex(sectionsFilter.FromName);
               int toIdx = sectionsFilter.ToIndex;
               if (toIdx == -1) toIdx = this.GetNamedSectionIndex(sectionsFilter.ToName);


               // Reversed bounds are swapped; if either bound is still -1 afterwards the filter
               // matches nothing.
               if (fromIdx > toIdx)
               {
                  int tmpIdx = toIdx; toIdx = fromIdx; fromIdx = tmpIdx;
               }
               if (fromIdx != -1 && toIdx != -1)
               {
                  // Each number in the range is looked up by Index, and numbers without a section
                  // are skipped; e.g. range 2..4 over sections 0, 2, 3 yields 2 and 3.
                  for (int sectionIdx = fromIdx; sectionIdx <= toIdx; sectionIdx++)
                  {
                     for (int i1 = 0; i1 < this.sections.Count; i1++)
                     {
                        if (this.sections[i1].Index == sectionIdx)
                        {
                           SectionDescription sectionDescription = this.sections[i1];
                           matchedSections.Add(new FilteredSections(sectionDescription.Index, sectionDescription.Name, fileSystem));

                           break;
                        }
                     }
                  }
               }
            }
         }
         if (result)
         {
            filteredSections = matchedSections;
         }
      }
      else
      {
         filteredSections = new List<FilteredSections>();
         for (int sectionIdx = 0; sectionIdx < this.sections.Count; sectionIdx++)
         {
            SectionDescription sectionDescription = this.sections[sectionIdx];
            filteredSections.Add(new FilteredSections(sectionDescription.Index, sectionDescription.Name, sectionDescription.FileSystem));
         }
      }

      return (result, filteredSections);
   }
   /// <summary>
   /// Creates every requested section that does not exist yet, appending it to the end of the list,
   /// and forces existing ones to NONE when the request says NONE. When anything was added, gaps
   /// are filled, and block devices get their sizes recomputed and their sections sliced again.
   /// </summary>
   void EnsureSections(List<FilteredSections> filteredSectionIndexes)
   {
      bool isChanged = false;

      for (int i = 0; i < filteredSectionIndexes.Count; i++)
      {
         FilteredSections filteredSectionIndex = filteredSectionIndexes[i];

         int idx = 0;

         for (; idx < this.sections.Count; idx++)
         {
            if (this.sections[idx].Index == filteredSectionIndex.Index)
            {
               if (filteredSectionIndex.FileSystem == FileSystem.NONE)
               {
                  this.sections[idx].FileSystem = FileSystem.NONE;
               }

               break;
            }
         }

         if (idx >= this.sections.Count)
         {
            // A new section gets the host's default file system unless the request is NONE; its
            // layout comes from the schema via FillSectionInfo.
            FileSystem fileSystem = (filteredSectionIndex.FileSystem == FileSystem.NONE ? FileSystem.NONE : this.HostFileDescription.DefaultFileSystem);
            SectionDescription sectionDescription = new SectionDescription(filteredSectionIndex.Index, string.Empty, fileSystem);
            if (SectionHelpers.FillSectionInfo(sectionDescription, this.HostFileDescription.Schema, 0, isCreateImage: true))
            {
               this.sections.Add(sectionDescription);
               isChanged = true;
            }
            else
            {
               throw new Exception("!!!!!! EnsureSections");
            }
         }
      }
      if (isChanged)
      {
         // Gap filling must come before size checks, since CheckSizes sums the sizes of every
         // section in the list.
         this.EnsureContiguousSections();
         if (HostFileDescription.DeviceInfo is BlockDeviceInfo)
         {
            long fileSize = this.CheckSizes(0L);
            if (this.HostFileDescription.FileSize < fileSize)
            {
               this.HostFileDescription.FileSize = fileSize;
            }
            // FillSections only gives data to sections that have none yet, so existing sections
            // keep their current buffers.
            this.FillSections();
         }
      }
   }
   /// <summary>
   /// Same work as the overload above, but driven by filter ranges; "all" filters add nothing, and
   /// new sections are inserted in Index order instead of appended.
   /// </summary>
   void EnsureSections(SectionsFilter[] sectionsFilters)
   {
      if (sectionsFilters.IsNotNullOrEmpty())
      {
         bool isChanged = false;

         for (int i = 0; i < sectionsFilters.Length; i++)
         {
            SectionsFilter sectionsFilter = sectionsFilters[i];
            if (!sectionsFilter.IsAll)
            {

               int fromIdx = sectionsFilter.FromIndex;
               if (fromIdx == -1) fromIdx = this.GetNamedSectionIndex(sectionsFilter.FromName);
               int toIdx = sectionsFilter.ToIndex;
               if (toIdx == -1) toIdx = this.GetNamedSectionIndex(sectionsFilter.ToName);


               if (fromIdx > toIdx)
               {
                  int tmpIdx = toIdx; toIdx = fromIdx; fromIdx = tmpIdx;
               }
               if (fromIdx != -1 && toIdx != -1)
               {
                  for (int idx = fromIdx; idx <= toIdx; idx++)
                  {
                     int idx1 = 0;

                     for (; idx1 < this.sections.Count; idx1++)
                     {
                        if (this.sections[idx1].Index == idx)
                        {
                           if (sectionsFilter.FileSystem == FileSystem.NONE)
                           {
                              this.sections[idx1].FileSystem = FileSystem.NONE;
                           }

                           break;
                        }
                     }

                     if (idx1 >= this.sections.Count)
                     {
                        isChanged = true;
                        FileSystem fileSystem = (sectionsFilter.FileSystem == FileSystem.NONE ? FileSystem.NONE : this.HostFileDescription.DefaultFileSystem);
                        SectionDescription sectionDescription = new SectionDescription(idx, string.Empty, fileSystem);
                        if (SectionHelpers.FillSectionInfo(sectionDescription, this.HostFileDescription.Schema, 0, isCreateImage: true))
                        {
                           idx1 = 0;
                           for (; idx1 < this.sections.Count; idx1++)
                           {
                              // Inserts before the first section with a larger Index, which keeps
                              // the list sorted; a section larger than all others is appended.
                              if (this.sections[idx1].Index > idx)
                              {
                                 this.sections.Insert(idx1, sectionDescription);
                                 break;
                              }
                           }
                           if (idx1 >= this.sections.Count)
                           {
                              this.sections.Add(sectionDescription);
                           }
                        }
                        else
                        {
                           throw new Exception("!!!!!! EnsureSections");
                        }
                     }
                  }
               }
            }
         }
         if (isChanged)
         {
            this.EnsureContiguousSections();
            if (HostFileDescription.DeviceInfo is BlockDeviceInfo)
            {
               long fileSize = this.CheckSizes(0L);
               if (this.HostFileDescription.FileSize < fileSize)
               {
                  this.HostFileDescription.FileSize = fileSize;
               }
               this.FillSections();
            }
         }
      }
   }

   /// <summary>
   /// Must be - sections.Count < Constants.SectionsContainerMaxIndex
   /// </summary>
   void EnsureContiguousSections()
   {
      // Expects list position p to hold Index p, and inserts a NONE section at every gap; e.g.
      // indexes 0 and 3 gain 1 and 2. The loop reads Count on each pass, so inserted sections are
      // walked too.
      int needed = -1;
      for (int idx = 0; idx < this.sections.Count; idx++)
      {
         needed++;
         if (needed != this.sections[idx].Index)
         {
            FileSystem fileSystem = FileSystem.NONE;
            SectionDescription section = new SectionDescription(needed, string.Empty, fileSystem);
            if (SectionHelpers.FillSectionInfo(section, this.HostFileDescription.Schema, 0, isCreateImage: true))
            {
               this.sections.Insert(idx, section);
            }
            else
            {
               throw new Exception("!!!!!! EnsureSections");
            }
         }
      }
   }
   int GetNamedSectionIndex(string name)
   {
      // An empty name stands for the first section in the list; otherwise the first section whose
      // Name matches by IsCSEQ is used, and -1 means no match.
      int result = -1;
      if (name.IsNotNullOrEmpty())
      {
         SectionDescription? section = sections.FirstOrDefault(x => x.Name.IsCSEQ(name));
         if (section.IsNotNull())
         {
            result = section.Index;
         }
      }
      else
      {
         result = this.sections[0].Index;
      }

      return result;
   }
   #endregion

   /// <summary>
   /// Must be - CheckSizes(0);
   /// </summary>
   void FillSections()
   {
      // Reads each distinct Index once, taking the first list entry that carries it; the flag
      // array is sized by the highest Index.
      int maxIndex = this.sections.Count > 0 ? this.sections[0].Index : 0;

      for (int idx = 1; idx < this.sections.Count; idx++)
      {
         maxIndex = Math.Max(maxIndex, this.sections[idx].Index);
      }

      bool[] isSectionRead = new bool[maxIndex + 1];

      for (int idx = 0; idx < this.sections.Count; idx++)
      {
         int sectionIndex = this.sections[idx].Index;
         if (!isSectionRead[sectionIndex])
         {
            this.ReadSection(idx);
            isSectionRead[sectionIndex] = true;
         }
      }
   }

   /// <summary>
   /// Gives one section its Data and returns the byte count obtained; a size mismatch or an
   /// exception sets a HostFileError.
   /// </summary>
   long ReadSection(int idx)
   {
      bool isOnlySectionInRequest = !this.IsMultiSections;
      SectionDescription sectionDescription = this.sections[idx];

      long resSize = sectionDescription.Size;
      string sectionPath = string.Empty;
      // Only raw sections of a directory host are separate files, so only they need their own
      // path.
      bool isNoneFS = this.HostFileDescription.DeviceInfo.Device == Device.Path && sectionDescription.FileSystem == FileSystem.NONE;

      try
      {
         if (isNoneFS)
         {
            sectionPath = this.ModifyPathForWinFS(isOnlySectionInRequest, idx, this.HostFileDescription.FileName);
         }

         if (this.HostFileDescription.DeviceInfo.Type == DeviceType.FixedBlockSize)
         {
            // A fixed-size section that already has data keeps it.
            if (sectionDescription.Data.IsNull())
            {
               // A section lying fully inside the loaded buffer becomes a view over bytes [Offset,
               // Offset + Size), and IsInFileExists makes SaveSection write from that offset.
               if (sectionDescription.Offset + sectionDescription.Size <= this.Data.Length)
               {
                  FixedSizeBlocksImageOverSized fixedSizeBlocksImageOverSized
                        = new FixedSizeBlocksImageOverSized(new SmartArray<byte>(((FixedSizeBlocksImage)this.Data).Bytes,
                                                                                 new MyRange((MyIndex)sectionDescription.Offset,
                                                                                             (MyIndex)(sectionDescription.Offset +
                                                                                                       sectionDescription.Size))),
                                                            sectionDescription.UsableSize);
                  sectionDescription.Data = fixedSizeBlocksImageOverSized;
                  sectionDescription.IsInFileExists = true;
               }
               else
               {
                  // A section past the end of the loaded buffer gets its own zeroed buffer, and
                  // SaveSection then reads it from offset 0.
                  FixedSizeBlocksImage fixedSizeBlocksImage = new FixedSizeBlocksImageOverSized(sectionDescription.UsableSize,
                                                                                                sectionDescription.Size);
                  sectionDescription.Data = fixedSizeBlocksImage;
                  sectionDescription.IsInFileExists = false;
               }

               BlockDeviceInfo blockDeviceInfo = this.HostFileDescription.DeviceInfo as BlockDeviceInfo;
               // Inside a container each section uses plain block addressing; a single-section
               // device applies the device's logical-to-physical mapping.
               if (blockDeviceInfo.CanBeContainer)
               {
                  ((FixedSizeBlocksImage)sectionDescription.Data).SetBlockSize(blockDeviceInfo.BlockSize, null);
               }
               else
               {
                  ((FixedSizeBlocksImage)sectionDescription.Data).SetBlockSize(blockDeviceInfo.BlockSize, blockDeviceInfo.ToPhysical);
               }

               resSize = sectionDescription.Size;
            }
         }
         else if (this.HostFileDescription.DeviceInfo.Type == DeviceType.VariableBlockSize)
         {
            // Every section of a variable-size device shares the one whole-tape image.
            sectionDescription.Data = this.Data as VariableSizeBlocksImage;

            resSize = sectionDescription.Size;
         }
         else if (this.HostFileDescription.DeviceInfo.Device == Device.Path && sectionDescription.FileSystem == FileSystem.NONE)
         {
            PathDeviceInfo pathDeviceInfo = this.HostFileDescription.DeviceInfo as PathDeviceInfo;

            FileInfo fileInfo = new FileInfo(sectionPath);
            // A raw section of an existing directory must have its file present; in a new
            // directory the section is left without data.
            if (isStorageExists && !fileInfo.Exists)
            {
               throw new Exception("HostImage.ReadSection - check implementation!");
            }

            ChangedBlocks = new BoolArray(sectionDescription.Size / this.HostFileDescription.DeviceInfo.BlockSize);

            if (isStorageExists)
            {
               // Sizes are reset to the actual file length before the file is loaded whole.
               long fileSize = fileInfo.Length;
               sectionDescription.Offset = 0;
               sectionDescription.UsableSize = fileSize;
               sectionDescription.Size = fileSize;
               sectionDescription.Data = new FixedSizeBlocksImage(new LongArray<byte>(fileSize));

               ((FixedSizeBlocksImage)sectionDescription.Data).SetBlockSize(pathDeviceInfo.BlockSize, pathDeviceInfo.ToPhysical);
               resSize = sectionDescription.Data.Load(sectionPath, sectionDescription.Offset, sectionDescription.Size);
            }
         }

         // Reading either the usable or the full size counts as success; a directory-backed WinFS
         // section has both sizes 0 and always passes.
         if (resSize == sectionDescription.UsableSize || resSize == sectionDescription.Size)
         {
            this.IsChanged = false;
         }
         else
         {
            this.informator.Set(StatusCode.HostFileError, $"ReadSection cannot read {sectionDescription.Size} bytes from \"{sectionPath}\"");
         }
      }
      catch (Exception e)
      {
         this.informator.Set(StatusCode.HostFileError, $"ReadSection cannot read '{sectionPath}': '{e.Message}'");
      }

      return resSize;
   }

   /// <summary>
   /// Writes one section to fileName, or to the host path when none is given; for directory hosts
   /// the path becomes the section's file or subdirectory.
   /// </summary>
   StatusCode SaveSection(bool isOnlySectionInRequest, int idx, string fileName = null)
   {
      if (fileName.IsNullOrEmpty()) fileName = this.HostFileDescription.FileName;
      SectionDescription sectionDescription = this.sections[idx];
      string path = fileName;
      if (this.DeviceInfo.Device == Device.Path)
      {
         path = this.ModifyPathForWinFS(isOnlySectionInRequest, idx, fileName);
      }
      // an interlaced image writes the blocks of its own volume only: the blocks past them map onto the media's other volume
      long savedLength = sectionDescription.Data is FixedSizeBlocksImage { IsInterlaced: true } ? sectionDescription.UsableSize : sectionDescription.Size;

      try
      {
         if (sectionDescription.FS.IsNull())
         {
            // A view into the shared buffer is read from the section's Offset; a standalone buffer
            // is read from 0. Either way the bytes are written at the section's Offset in the
            // target.
            long dataOffset = sectionDescription.IsInFileExists ? sectionDescription.Offset : 0;
            Utils.WipeDirectory(path);
            sectionDescription.Data.Save(path, sectionDescription.Offset, dataOffset, savedLength);
         }
         else
         {
            // Image-based file systems are saved as raw bytes: a second file system is parsed over
            // the same data, UnPatch runs before writing, and Patch runs afterwards.
            if (sectionDescription.FS is ImageBasedFileSystem)
            {
               try
               {
                  BFileSystem bFileSystem = null;
                  if (sectionDescription.FS.FileSystem != FileSystem.NONE)
                  {
                     bFileSystem = FSUtils.CreateFS(this.informator, path, this.HostFileDescription.DeviceInfo, sectionDescription.FS.FileSystem,
                                                    sectionDescription.Data, this.IsReadonly, null, null, sectionDescription.IsDDMayBePatched);
                     bFileSystem.Parse();
                     bFileSystem.UnPatch();
                  }
                  long dataOffset = sectionDescription.IsInFileExists ? sectionDescription.Offset : 0;
                  Utils.WipeDirectory(path);
                  sectionDescription.Data.Save(path, sectionDescription.Offset, dataOffset, savedLength);
                  if (sectionDescription.FS.FileSystem != FileSystem.NONE)
                  {
                     bFileSystem.Patch();
                     bFileSystem.Destroy();
                  }
               }
               catch (Exception)
               {
                  return this.informator.Set(StatusCode.HostFileError, "Save cannot open \"" + this.HostFileDescription.FileName + "\"");
               }
            }
            else if (sectionDescription.FS is PathBasedFileSystem pathBasedFileSystem)
            {
               // A path-based file system writes its own tree, so any file sitting at that path is
               // removed first.
               if (File.Exists(path))
               {
                  File.Delete(path);
               }
               pathBasedFileSystem.Save(path);
            }
            else
            {
               return this.informator.Set(StatusCode.HostFileError, $"Unimplemented file system type - {sectionDescription.FS.GetType()}");
            }
         }
      }
      catch (Exception)
      {
         return this.informator.Set(StatusCode.HostFileError, "Save cannot open \"" + this.HostFileDescription.FileName + "\"");
      }

      return StatusCode.OK;
   }

   static void SectionConvert(IInformator informator, ILogger logger, TextWriter tw, bool isSectionsInRequest, bool isOnlySectionInRequest,
                              int filteredSectionIndex, List<FilteredSections> filteredFromSectionIndexes, HostImage fromHostImage,
                              List<FilteredSections> filteredToSectionIndexes, HostImage toHostImage)
   {
      // The same filtered position selects the source and the target entry, and each Index is
      // turned into its list position in its own image.
      int fromSectionIdx = fromHostImage.SectionPosition(filteredFromSectionIndexes[filteredSectionIndex].Index);
      FileSystem fromFileSystem = filteredFromSectionIndexes[filteredSectionIndex].FileSystem;
      int toSectionIdx = toHostImage.SectionPosition(filteredToSectionIndexes[filteredSectionIndex].Index);
      FileSystem toFileSystem = filteredToSectionIndexes[filteredSectionIndex].FileSystem;
      string fromImageFilteredSection = fromHostImage.sections[fromSectionIdx].Name.IsNotNullOrEmpty()
                                              ? fromHostImage.sections[fromSectionIdx].Name
                                              : fromHostImage.sections[fromSectionIdx].Index.ToString();
      string toImageFilteredSection = toHostImage.sections[toSectionIdx].Name.IsNotNullOrEmpty()
                                            ? toHostImage.sections[toSectionIdx].Name
                                            : toHostImage.sections[toSectionIdx].Index.ToString();
      // Section tags appear in log names only for images holding several sections.
      string fromImageFilteredSectionString = SectionHelpers.IsMultiSections(fromHostImage.sections) ? "[" + fromImageFilteredSection + "]" : string.Empty;
      string toImageFilteredSectionString = SectionHelpers.IsMultiSections(toHostImage.sections) ? "[" + toImageFilteredSection + "]" : string.Empty;
      string logImageidFrom = "'" + fromHostImage.HostFileDescription.FileName + fromImageFilteredSectionString + "'";
      string logImageidTo = "'" + toHostImage.HostFileDescription.FileName + toImageFilteredSectionString + "'";
      DateTime dateTime = DateTime.Now;

      // Both sides with a file system: files are copied one by one. Both raw: bytes are copied. A
      // mix of the two does nothing.
      if (fromFileSystem != FileSystem.NONE && toFileSystem != FileSystem.NONE)
      {
         informator.Info(logImageidFrom + " mounting...");
         // The source keeps its content; the target gets a freshly rendered empty file system, so
         // the target section starts with no files.
         if (fromHostImage.Mount(fromSectionIdx, fromFileSystem, true, false) == StatusCode.OK)
         {
            informator.Info(logImageidTo + " mounting...");
            if (toHostImage.Mount(toSectionIdx, toFileSystem, false, false) == StatusCode.OK)
            {

               informator.Info("Converting...");
               #region data

               // File ids below MetaFiles.MaxMetaFileCount are skipped and only the ids above are
               // copied; ids for which Get returns null are skipped too.
               for (int fileId = MetaFiles.MaxMetaFileCount; fileId < fromHostImage.sections[fromSectionIdx].FS.FilesCount; fileId++)
               {
                  BFile stdFile = fromHostImage.sections[fromSectionIdx].FS.Get(fileId);
                  if (stdFile.IsNotNull())
                  {
                     toHostImage.sections[toSectionIdx].FS.Put(stdFile);
                  }
               }

               // Rendering after all Put calls builds the target's on-disk structures before the
               // section is saved.
               if (toHostImage.sections[toSectionIdx].FS.Render() != StatusCode.OK)
               {
                  informator.Fatal("File system rendering failed");
               }

               toHostImage.SaveSection(isOnlySectionInRequest, toSectionIdx);

               #endregion

               // A WinFS target is listed from the source side and any other target from the
               // target itself.
               HostImage hostImageForDir = toHostImage.sections[toSectionIdx].FileSystem == FileSystem.WinFS ? fromHostImage : toHostImage;
               int hostImageIdxForDir = toHostImage.sections[toSectionIdx].FileSystem == FileSystem.WinFS ? fromSectionIdx : toSectionIdx;
               DirFromFile(informator, tw, isSectionsInRequest, hostImageForDir, hostImageIdxForDir);
               TimeSpan timeSpan = DateTime.Now - dateTime;
               logger.Log($"        Files from \"{fromHostImage.HostFileDescription.FileName}\" were written to \"{toHostImage.HostFileDescription.FileName}\".");
               logger.Log($"        {timeSpan}");
               return;
            }
         }
      }
      else if (fromFileSystem == FileSystem.NONE && toFileSystem == FileSystem.NONE)
      {
         informator.Info(logImageidFrom + " proceeding...");
         #region data
         // Raw sections of a directory source are left without data at connect time when the
         // storage did not exist, so they are loaded here on demand.
         if (fromHostImage.DeviceInfo.Device == Device.Path && fromHostImage.sections[fromSectionIdx].Data.IsNull())
         {
            fromHostImage.ReadSection(fromSectionIdx);
         }

         if (fromHostImage.sections[fromSectionIdx].Data is VariableSizeBlocksImage tape)
         {
            // a tape is copied record by record
            toHostImage.sections[toSectionIdx].Data = tape;
            toHostImage.SaveSection(isOnlySectionInRequest, toSectionIdx);
            DirFromFile(informator, tw, isSectionsInRequest, toHostImage, toSectionIdx);
            return;
         }

         // Reads the whole source section, from block 0 through its full length.
         LongArray<byte> bytes = ((FixedSizeBlocksImage)fromHostImage.sections[fromSectionIdx].Data).BlkGetLongBytes(0, ((FixedSizeBlocksImage)fromHostImage.sections[fromSectionIdx].Data).Length);
         #endregion

         informator.Info(logImageidTo + " proceeding...");
         informator.Info("Converting proceeding...");
         #region data

         // A directory target simply gets a new buffer holding the bytes; an image target has the
         // bytes written into the physical blocks of its existing buffer.
         if (toHostImage.DeviceInfo.Device == Device.Path)
         {
            toHostImage.sections[toSectionIdx].Data = new FixedSizeBlocksImage(bytes);
         }
         else
         {
            ((FixedSizeBlocksImage)toHostImage.sections[toSectionIdx].Data).BlkPutLongPhysicalBlocks(bytes, 0,
                                                                                                      ((FixedSizeBlocksImage)toHostImage.sections[toSectionIdx].Data).PhysicalBlocksCount);
         }

         toHostImage.SaveSection(isOnlySectionInRequest, toSectionIdx);

         #endregion
         DirFromFile(informator, tw, isSectionsInRequest, toHostImage, toSectionIdx);
      }
   }

   /// <summary>
   /// For a mounted section, the saved storage is reopened read-only with ForcedDataSize cleared,
   /// so its size comes from the file and the listing shows what was actually written. Sections
   /// without a file system are listed straight from the given image.
   /// </summary>
   static void DirFromFile(IInformator informator, TextWriter tw, bool isSectionsInRequest, HostImage forDir, int dirIdx)
   {
      if (forDir.sections[dirIdx].FS.IsNotNull())
      {
         HostFileDescription hostFileDescriptionCloned = forDir.HostFileDescription.CloneHostFileDescription(null);
         hostFileDescriptionCloned.ForcedDataSize = 0;

         HostImage hostImageForDir = new HostImage(informator, hostFileDescriptionCloned, false, true, null);
         int dirPosition = hostImageForDir.SectionPosition(forDir.sections[dirIdx].Index);
         // The reopened image's own position for the same Index is used, since list positions can
         // differ between the two images.
         hostImageForDir.Mount(dirPosition, forDir.sections[dirIdx].FS.FileSystem, true, false);
         hostImageForDir.Dir(tw, isSectionsInRequest, dirPosition);
         hostImageForDir.Destroy();
      }
      else
      {
         forDir.Dir(tw, isSectionsInRequest, dirIdx);
      }
   }

   /// <summary>
   /// Maps a section to its on-disk path inside a directory host: raw sections become a named file
   /// inside the host directory, and WinFS sections become the host directory itself or a named
   /// subdirectory of it.
   /// </summary>
   string ModifyPathForWinFS(bool isOnlySectionInRequest, int idx, string path)
   {
      SectionDescription section = this.sections[idx];
      if (section.FileSystem == FileSystem.NONE)
      {
         // A writable host creates the directory on demand, so the section file has somewhere to
         // go.
         if (!this.IsReadonly && !Directory.Exists(path))
         {
            Directory.CreateDirectory(path);
         }

         #region new path
         string newName = SectionHelpers.GetSectionNameForWinFS(section);
         path = Path.Combine(path, newName);
         #endregion
      }
      else if (section.FileSystem == FileSystem.WinFS)
      {
         // A lone WinFS section is the host directory itself; with several sections each one gets
         // a subdirectory named by GetSectionNameForWinFS.
         path = isOnlySectionInRequest ? path : Path.Combine(path, SectionHelpers.GetSectionNameForWinFS(section));
      }
      else
      {
         throw new NotImplementedException("HostImage.ModifyPathForWinFS: No NONE, no WinFS FS!");
      }

      return path;
   }
   #endregion
}
