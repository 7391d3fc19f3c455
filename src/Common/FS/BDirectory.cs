/*
 * Models a directory node in a file-system tree: a name, its child directories and its files, tied
 * to the owning BFileSystem. Subclasses can override the name properties. SearchOrAddDirectory
 * finds a child by SimpleDirectoryName or creates one of this directory's own runtime type, so a
 * tree grown from a subclass keeps that subclass throughout.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Helpers;

    using System;
    using System.Collections.Generic;

    public class BDirectory
    {
        public BFileSystem Parent { get; private set; }

        /// <summary>
        /// The special-directory checks look only at the first entry of DirectoryParts. In this
        /// base class that entry is the whole DirectoryName, compared with IsCSEQ.
        /// </summary>
        public bool IsMetaDirectory => DirectoryParts[0].IsCSEQ(MetaFiles.MetaFilesDirectoryName);
        public bool IsLostAndFoundDirectory => DirectoryParts[0].IsCSEQ(MetaFiles.LostAndFoundDirectoryName);
        public bool IsSpecialDirectory => IsMetaDirectory || IsLostAndFoundDirectory;

        public List<BDirectory> Directories = new List<BDirectory>();
        public BList<BFile> Files = new BList<BFile>();

        public BDirectory(BFileSystem parent)
        {
            this.Parent = parent;
            this.DirectoryName = String.Empty;
        }

        public BDirectory(BFileSystem parent, string directoryName)
        {
            this.Parent = parent;
            this.DirectoryName = directoryName;
        }

        public virtual string SimpleDirectoryName => this.DirectoryName;

        public virtual string DirectoryName { get; set; }

        public virtual string[] DirectoryParts { get => new string[] { this.DirectoryName }; }

        public BDirectory SearchOrAddDirectory(BFileSystem parent, string directoryName)
        {
            BDirectory dir = null;

            int childIndex;

            for(childIndex = 0; childIndex < this.Directories.Count; childIndex++)
            {
                if(this.Directories[childIndex].SimpleDirectoryName.IsCSEQ(directoryName))
                {
                    dir = this.Directories[childIndex];
                    break;
                }
            }

            // childIndex equals Count only when the loop ended without a break, meaning no child
            // matched; otherwise the first matching child wins.
            if(childIndex >= this.Directories.Count)
            {
                // Creates the same runtime type as this directory, so every subclass must keep a
                // constructor taking (BFileSystem, string).
                dir = (BDirectory)Activator.CreateInstance(this.GetType(), parent, directoryName);

                this.Directories.Add(dir);
            }

            return dir;
        }
    }
}
