/*
 * Keeps a BRU set laid out block by block from block 0 of a disk image. ReadSet hands every usable
 * block to the set's parser. WriteSet writes the serialized set from block 0 and zeroes any blocks
 * that an earlier write by this instance used past the new end. Files become BRU1File objects
 * whose headers refer back to their BRU1Ufd.
 */
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Support.SupportLibs;
using Ru.RenleRen.Types;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    /// <summary>
    /// BRU backup set on a disk device: the records of the set from BACKUP on, each from a block boundary, ended by EOF1
    /// </summary>
    public class BRU1FileSystem : BRU1BaseFileSystem
    {
        private readonly BRU1FSInfo fsInfo;
        /// <summary>
        /// Block count of the last WriteSet by this instance; it starts at 0, so the first write
        /// clears nothing past the set.
        /// </summary>
        private long writtenBlocks;

        public BRU1FileSystem(IInformator pInformator, BRU1FSInfo pFSInfo, bool pIsReadonly, BlocksImage pImageData,
            BoolArray pChangedBlocks, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
            : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
        {
            fsInfo = pFSInfo;
            MyImage.SetBlockSize(fsInfo.BlockSize);
            Init();
        }

        private FixedSizeBlocksImage MyImage => (FixedSizeBlocksImage)base.Image;

        /// <summary>
        /// On an over-sized image only the usable length counts, and a partial block at the end is
        /// dropped by the integer division.
        /// </summary>
        private long UsableBlocks => (MyImage is FixedSizeBlocksImageOverSized overSized ? overSized.UsableLength : MyImage.Length) / BLOCKSIZE;

        protected override string MediumName => fsInfo.Parent.IsNotNull() ? fsInfo.Parent.DeviceName : "disk";

        protected override BRU1BackupSet ReadSet(out string error)
        {
            return BRU1BackupSet.FromDiskBlocks(MyImage.BlkGetBlocks(0, UsableBlocks), out error);
        }

        protected override StatusCode WriteSet(BRU1BackupSet set)
        {
            byte[] blocks = set.DiskBlocks();
            // For example, a set of 30 blocks on a medium with 25 usable blocks fails with
            // FileSystemOverflow, and nothing is written.
            long needed = blocks.LongLength / BLOCKSIZE;
            if (needed > UsableBlocks)
            {
                string msg = $"BRU: the backup set needs {needed} blocks, {MediumName} has {UsableBlocks}";
                informator.Error(msg, null);
                return informator.Set(StatusCode.FileSystemOverflow, msg);
            }
            MyImage.BlkPutBytes(0, 0, blocks);
            // For example, after an earlier write of 40 blocks, a new set of 30 blocks leaves
            // blocks 30 to 39 zeroed.
            if (writtenBlocks > needed)
            {
                // what an earlier Render wrote past the end of this set
                MyImage.BlkPutBytes(needed, 0, new byte[(writtenBlocks - needed) * BLOCKSIZE]);
            }
            writtenBlocks = needed;
            return StatusCode.OK;
        }

        protected override BFile NewFile(BRU1SetFile setFile, UserFilesDirectory ufd)
        {
            BRU1FileHeaderWithRef header = new BRU1FileHeaderWithRef(new SmartArray<byte>(setFile.Header));
            // The cast holds because NewUfd always creates a BRU1Ufd, and the root MFD comes from
            // NewUfd too.
            header.Refs.Add((BRU1Ufd)ufd);
            return new BRU1File(this)
            {
                Header = header,
                FileId = setFile.FileNumber,
                FileSeqId = setFile.FileSeq,
                FileThrdId = 0,
                BlkCount = (uint)setFile.Blocks,
            };
        }

        protected override UserFilesDirectory NewUfd(string directoryName) => new BRU1Ufd(this, directoryName);
    }
}
