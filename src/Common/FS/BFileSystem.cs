/*
 * Abstract base for the file systems the program handles. It declares the parse, render, patch,
 * listing and host-name conversion operations that concrete file systems implement, and holds the
 * informator and read-only flag given at construction. CheckDoubles is a shared helper that
 * numbers files whose name repeats within one directory.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Common.FS.Images;
    using Ru.RenleRen.Helpers;
    using Ru.RenleRen.Support.Interfaces;
    using Ru.RenleRen.Support.Std;
    using Ru.RenleRen.Support.SupportLibs;
    using Ru.RenleRen.Types;

    using System;
    using System.IO;

    public abstract class BFileSystem
    {
        /// <summary>
        /// MaxMetaFileCount is negative (1 - 6 = -5 for the current six-entry table), so 0 - (-5) +
        /// 1 gives a 6-slot array, one slot per MetaFilesDescriptions entry.
        /// </summary>
        protected MetaFile[] MyMetaFiles = new MetaFile[0 - MetaFiles.MaxMetaFileCount + 1];

        protected IInformator informator;

        public bool IsReadonly;

        public abstract FileSystem FileSystem { get; }

        public abstract Stream Streams { get; }

        public abstract void Init();

        public abstract void Destroy();

        public abstract StatusCode Parse();

        public abstract StatusCode Zero();

        public abstract BFile Get(int fileIdx);

        public abstract StatusCode Put(string hostFileName, DateTime hostFileDate, bool isReadonly, byte[] data);

        public abstract StatusCode Put(BFile file);

        public abstract void SortFiles();

        public abstract StatusCode Render();

        public abstract StatusCode Patch();

        public abstract StatusCode UnPatch();

        public abstract bool IsWideListingNeeded { get; }

        public abstract void DiagDir(TextWriter stream);

        public abstract void Dir(TextWriter stream);

        public abstract string ToHostFileName(BFile file, string streamName);

        public abstract string FromHostFileName(string hostFileName, out string fileName, out string fileExtension);

        public abstract string[] FileOrder();

        protected BFileSystem(IInformator pInformator, bool pIsReadonly) { this.informator = pInformator; this.IsReadonly = pIsReadonly; }

        public virtual int FilesCount => 0;

        public static int CheckDoubles(BDirectory ufd, BFile file)
        {
            // Counts every file in ufd with the same FileName (IsCSEQ), including the file itself
            // if it is already in the list. A nonzero count is raised by one, so two existing
            // namesakes give 3, while no namesake leaves 0.
            file.DoubleCount = 0;

            for(int iuf = 0; iuf < ufd.Files.Count; iuf++)
            {
                if(ufd.Files[iuf].FileName.IsCSEQ(file.FileName))
                {
                    file.DoubleCount++;
                }
            }

            if(file.DoubleCount > 0)
            {
                file.DoubleCount++;
            }

            return file.DoubleCount;
        }
    }
}
