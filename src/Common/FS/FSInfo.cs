/*
 * Describes how a device's file system is created: IBFSInfo carries a block size, a block count
 * and a creator for image-based file systems, and PBFSInfo carries a creator for path-based ones.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Support.Interfaces;

    public abstract class FSInfo
    {
        public abstract FileSystem FileSystem { get; }
    }

    public abstract class IBFSInfo : FSInfo
    {
        public long BlockSize;

        public long BlockCount;

        public abstract IBFSCreator FSCreator { get; }
    }

    public abstract class PBFSInfo : FSInfo
    {
        public abstract PBFSCreator FSCreator { get; }
    }
}
