/*
 * Holds disk and tape images as byte buffers split into blocks, behind the BlocksImage contract of
 * byte length, block count, array export and file load and save. FixedSizeBlocksImage keeps one
 * SmartArray plus a word view over it, and addresses bytes as block number times the logical block
 * size plus an offset. A separate physical block size and an optional MakeInterlace delegate are
 * used only when mapping file offsets for Load and Save. Indexing by block or block range builds a
 * child image from that byte slice, with the parent's block sizes copied at that moment, so sizes
 * must be set on the parent before children are taken. FixedSizeBlocksImageOverSized adds a usable
 * length that can be smaller than the allocated buffer.
 */
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types;
using Ru.RenleRen.Helpers;

using static Ru.RenleRen.Helpers.GenericHelpers;
using static Ru.RenleRen.Helpers.StringHelpers;
using System.Text;
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;

namespace Ru.RenleRen.Common.FS.Images
{
    public abstract class BlocksImage
    {
        public abstract long Length { get; }
        public abstract long BlocksCount { get; }

        public abstract byte[] ToArray();
        public abstract LongArray<byte> ToLongArray();

        /// <summary>
        /// A length of 0 is taken by both implementations as everything available.
        /// </summary>
        public abstract long Load(string path, long offset = 0, long length = 0);
        public abstract void Save(string path, long fileOffset, long offset = 0, long length = 0);

        public abstract void SaveAllBytes(string fname);
    }
    /// <summary>
    /// The buffer may be larger than the part in use: UsableLength tracks the bytes in use, while
    /// Length and BlocksCount still report the whole buffer.
    /// </summary>
    public class FixedSizeBlocksImageOverSized : FixedSizeBlocksImage
    {
        long usableLength;
        public FixedSizeBlocksImageOverSized(byte[] buf) : base(buf)
        {
            this.usableLength = buf.Length;
        }
        public FixedSizeBlocksImageOverSized(LongArray<byte> buf) : base(buf)
        {
            this.usableLength = buf.Length;
        }
        public FixedSizeBlocksImageOverSized(SmartArray<byte> buf) : base(buf)
        {
            this.usableLength = buf.Length;
        }
        public FixedSizeBlocksImageOverSized(SmartArray<byte> buf, long pUsableLength) : base(buf)
        {
            this.usableLength = pUsableLength;
        }
        public FixedSizeBlocksImageOverSized(long size) : base(size)
        {
            this.usableLength = size;
        }
        /// <summary>
        /// Allocates the larger of size and maxSize but marks only size bytes usable; for example,
        /// size 1000 and maxSize 4096 give a 4096-byte buffer with UsableLength 1000.
        /// </summary>
        public FixedSizeBlocksImageOverSized(long size, long maxSize) : base(size > maxSize ? size : maxSize)
        {
            this.usableLength = size;
        }

        public void SetUsableLength(long pUsableLength)
        {
            this.usableLength = pUsableLength;
        }
        public long UsableLength => this.usableLength;
        /// <summary>
        /// Rounds up to whole logical blocks: 1000 usable bytes with 512-byte blocks gives (1000 +
        /// 511) / 512 = 2.
        /// </summary>
        public long UsableBlocksCount => (this.usableLength + this.LogicalBlockSize - 1) / this.LogicalBlockSize;
    }

    /// <summary>
    /// The accessors and the Blk* byte methods always use the logical block size; the physical size
    /// matters only to InterlaceOffset, PhysicalBlocksCount and the physical-block methods.
    /// </summary>
    public class FixedSizeBlocksImage : BlocksImage
    {
        #region Fields

        /// <summary>
        /// When null, InterlaceOffset returns offsets unchanged.
        /// </summary>
        protected MakeInterlace interlacer;

        readonly SmartArray<byte> data;
        readonly WordMappedSmartArray wdata;
        long logicalBlockSize;
        long physicalBlockSize;
        /// <summary>
        /// Set only for child images made by the range indexer; null for images built by the public
        /// constructors.
        /// </summary>
        readonly FixedSizeBlocksImage Parent;

        readonly bool isParent;

        /// <summary>
        /// In a top-level image this spans bytes 0 to the buffer length; in a child it is the block
        /// range the child was cut from.
        /// </summary>
        readonly MyRange myRange;
        readonly MyRange offRange;

        #endregion

        #region (overloaded) Constructor(s) [TEST]
        /// <summary>
        /// Each public constructor starts with 512-byte logical and physical blocks and no
        /// interlacer.
        /// </summary>
        public FixedSizeBlocksImage(byte[] buf)
        {
            this.data = new SmartArray<byte>(buf);
            this.logicalBlockSize = 512;
            this.physicalBlockSize = 512;
            this.isParent = true;
            this.myRange = new MyRange(0, buf.Length);
            this.wdata = new WordMappedSmartArray(data);
        }
        public FixedSizeBlocksImage(LongArray<byte> buf)
        {
            this.data = new SmartArray<byte>(buf);
            this.logicalBlockSize = 512;
            this.physicalBlockSize = 512;
            this.isParent = true;
            this.myRange = new MyRange(0, buf.Length);
            this.wdata = new WordMappedSmartArray(data);
        }
        public FixedSizeBlocksImage(SmartArray<byte> buf)
        {
            this.data = buf;
            this.logicalBlockSize = 512;
            this.physicalBlockSize = 512;
            this.isParent = true;
            this.myRange = new MyRange(0, buf.Length);
            this.wdata = new WordMappedSmartArray(data);
        }
        public FixedSizeBlocksImage(long size)
        {
            this.data = new SmartArray<byte>(size);
            this.logicalBlockSize = 512;
            this.physicalBlockSize = 512;
            this.isParent = true;
            this.myRange = new MyRange(0, size);
            this.wdata = new WordMappedSmartArray(data);
        }
        #endregion

        #region member method(s) [TEST DEPENDENCY]
        /// <summary>
        /// Set the physical block size (the actual size of the corresponding filesystem on the media
        /// </summary>
        /// <param name="physicalBlockSize">the physical block size</param>
        public void SetBlockSize(long physicalBlockSize, MakeInterlace interlacer)
        {
            // Has no effect on a child, which keeps the sizes copied from its parent; a null
            // interlacer turns interlacing off.
            if (this.isParent)
            {
                this.physicalBlockSize = physicalBlockSize;
                this.interlacer = interlacer;
            }
        }
        /// <summary>
        /// Set the logical block size
        /// </summary>
        /// <param name="logicalBlockSize">the logical block size</param>
        public void SetBlockSize(long logicalBlockSize)
        {
            // Existing children keep the logical size they copied when they were cut, so set this
            // before taking block views.
            if (this.isParent)
            {
                this.logicalBlockSize = logicalBlockSize;
            }
        }
        #endregion

        #region Properties
        public bool IsInterlaced => this.interlacer.IsNotNull();
        /// <summary>
        /// Splits the offset into a physical block and an in-block offset, remaps the block and
        /// joins them again; with 256-byte physical blocks, offset 600 is block 2 offset 88, and if
        /// the interlacer maps 2 to 5 the result is 5 * 256 + 88 = 1368.
        /// </summary>
        public long InterlaceOffset(long offset)
        {
            var rOffset = offset;
            if (this.interlacer.IsNotNull())
            {
                long blk = offset / this.physicalBlockSize;
                offset %= this.physicalBlockSize;
                blk = this.interlacer(blk, this.PhysicalBlocksCount);
                rOffset = blk * this.physicalBlockSize + offset;
            }
            return rOffset;
        }

        public override long Length => this.data.Length;
        /// <summary>
        /// Rounds up, so a trailing partial block counts: 1300 bytes in 512-byte blocks gives 3.
        /// </summary>
        public override long BlocksCount => (this.Length + this.LogicalBlockSize - 1) / this.LogicalBlockSize;
        public long PhysicalBlocksCount => (this.Length + this.PhysicalBlockSize - 1) / this.PhysicalBlockSize;

        public long LogicalBlockSize => this.logicalBlockSize;
        public long PhysicalBlockSize => this.physicalBlockSize;

        public long NeededBlocks(long byteCount) => (byteCount + this.LogicalBlockSize - 1) / this.LogicalBlockSize;
        /// <summary>
        /// Counts blocks that each hold two bytes fewer than LogicalBlockSize: with 512-byte
        /// blocks, 1020 bytes need (1020 + 509) / 510 = 2 blocks and 1021 need 3.
        /// </summary>
        public long NeededLinkedBlocks(long byteCount) => (byteCount + this.LogicalBlockSize - 2 - 1) / (this.LogicalBlockSize - 2);

        #endregion

        #region Accessors

        /// <summary>
        /// Accessor to fixed in size blocks (data)
        /// </summary>
        public FixedSizeBlocksImage this[long blkN]
        {
            // The getter returns a new child image for block blkN; the setter copies the given
            // image's bytes over that block.
            get => this[new MyRange(blkN, blkN + 1)];
            set => this[new MyRange(blkN, blkN + 1)] = value;
        }

        /// <summary>
        /// Accessor to fixed in size data content by address (block number, offset in block)
        /// </summary>
        public byte this[long blkN, long offset]
        {
            // The interlacer is not applied here, so blkN is a block of the in-memory buffer.
            get => this.Bytes[this.GetOffset(blkN, offset)];
            set => this.Bytes[this.GetOffset(blkN, offset)] = value;
        }

        /// <summary>
        /// Get the block ranges
        /// </summary>
        /// <param name="blks">the block ranges</param>
        /// <returns>the block ranges</returns>
        public FixedSizeBlocksImage this[MyRange blks]
        {
            // The getter cuts a child from the byte slice of blocks Start up to End; the setter
            // copies value.Bytes into the same byte range.
            get => new FixedSizeBlocksImage(this, blks);
            set => this.Bytes[this.GetSmartArrayRange(blks)] = value.Bytes;
        }
        #endregion

        #region Methods : Blocks interaction

        /// <summary>
        /// Offsets are not checked against the block size, so an offset past it runs into the
        /// following blocks.
        /// </summary>
        public byte[] BlkGetBytes(long startBlock, long byteCount) => data.ToArray(startBlock * this.LogicalBlockSize, byteCount);
        public LongArray<byte> BlkGetLongBytes(long startBlock, long byteCount) => data.ToLongArray(startBlock * this.LogicalBlockSize, byteCount);

        public byte[] BlkGetBytes(long startBlock, long offset, long byteCount) => data.ToArray(startBlock * this.LogicalBlockSize + offset, byteCount);
        public LongArray<byte> BlkGetLongBytes(long startBlock, long offset, long byteCount) => data.ToLongArray(startBlock * this.LogicalBlockSize + offset, byteCount);

        public void BlkPutBytes(long startBlock, long offset, byte[] pData) => data.Put(startBlock * this.LogicalBlockSize + offset, pData);
        public void BlkPutBytes(long startBlock, long offset, LongArray<byte> pData) => data.Put(startBlock * this.LogicalBlockSize + offset, pData);
        public void BlkPutBytes(long startBlock, long offset, IArray<byte> pData) => data.Put(startBlock * this.LogicalBlockSize + offset, pData);


        /// <summary>
        /// Little-endian: the byte at offset is the low half, so bytes 0x34 0x12 read as 0x1234.
        /// </summary>
        public ushort BlkGetWordByByteOffset(long blk, long offset) => (ushort)(this.Bytes[this.GetOffset(blk, offset + 1)] << 8 | this.Bytes[this.GetOffset(blk, offset)]);
        public void BlkPutWordByByteOffset(long blk, long offset, ushort value)
        {
            this.Bytes[this.GetOffset(blk, offset)] = (byte)(value & 0xFF);
            this.Bytes[this.GetOffset(blk, offset + 1)] = (byte)(value >> 8);
        }
        public ushort BlkGetWordByWordOffset(long blk, long offset) => this.BlkGetWordByByteOffset(blk, offset * 2);
        public void BlkPutWordByWordOffset(long blk, long offset, ushort value)
        {
            this.BlkPutWordByByteOffset(blk, offset * 2, value);
        }

        /// <summary>
        /// Reads two little-endian words with the first in the high half: bytes 01 02 03 04 give
        /// words 0x0201 and 0x0403 and the result 0x02010403.
        /// </summary>
        public uint BlkGetBDWord(long blk, long offset) => (uint)(this.Bytes[this.GetOffset(blk, offset + 1)] << 24 | this.Bytes[this.GetOffset(blk, offset)] << 16 | this.Bytes[this.GetOffset(blk, offset + 3)] << 8 | this.Bytes[this.GetOffset(blk, offset + 2)]);


        public void SetBlk(byte val, long startBlock, long blockCount = 1)
        {
            data.Set(startBlock * this.logicalBlockSize, blockCount * this.logicalBlockSize, val);
        }
        public byte[] BlkGetBlocks(long startBlock, long blockCount = 1) => this.BlkGetBlocks(startBlock, 0, blockCount);
        public LongArray<byte> BlkGetLongBlocks(long startBlock, long blockCount = 1) => this.BlkGetLongBlocks(startBlock, 0, blockCount);

        /// <summary>
        /// Returns bytes from offset within startBlock to the end of the last block: startBlock 2,
        /// offset 10 and one 512-byte block give 502 bytes from byte 1034.
        /// </summary>
        public byte[] BlkGetBlocks(long startBlock, long offset, long blockCount)
        {
            return blockCount <= 0 ? EmptyArray<byte>.Value : data.ToArray(startBlock * this.LogicalBlockSize + offset, blockCount * this.LogicalBlockSize - offset);
        }

        public LongArray<byte> BlkGetLongBlocks(long startBlock, long offset, long blockCount)
        {
            return blockCount <= 0 ? new LongArray<byte>(0) : data.ToLongArray(startBlock * this.LogicalBlockSize + offset, blockCount * this.LogicalBlockSize - offset);
        }

        /// <summary>
        /// These use PhysicalBlockSize without interlacing.
        /// </summary>
        public byte[] BlkGetPhysicalBlocks(long startBlock, long blockCount = 1) => data.ToArray(startBlock * this.PhysicalBlockSize, blockCount * this.PhysicalBlockSize);
        public LongArray<byte> BlkGetLongPhysicalBlocks(long startBlock, long blockCount = 1) => data.ToLongArray(startBlock * this.PhysicalBlockSize, blockCount * this.PhysicalBlockSize);

        public void BlkPutPhysicalBlocks(byte[] source, long startBlock, long len = 0) => data.Put(startBlock * this.PhysicalBlockSize, source);
        public void BlkPutLongPhysicalBlocks(LongArray<byte> source, long startBlock, long len = 0) => data.Put(startBlock * this.PhysicalBlockSize, source);

        public SmartArray<byte> Bytes => this.data;
        public WordMappedSmartArray Words => this.wdata;

        /// <summary>
        /// Each line starts with the 8-digit octal offset in the block, then eight 6-digit octal
        /// values read through that block's child word view at positions ln * 16 + i.
        /// </summary>
        public string ShowContent()
        {
            StringBuilder sb = new StringBuilder();

            long nBlks = (this.Length + this.LogicalBlockSize - 1) / this.LogicalBlockSize;
            for (long b = 0; b < nBlks; b++)
            {
                sb.AppendLine($"Block {b}");
                sb.AppendLine();
                for (int ln = 0; ln < (this.LogicalBlockSize / 16); ln++)
                {
                    sb.Append(OctalConverters.Octal(ln * 16, 8));
                    sb.Append(": ");
                    for (long i = 0; i < 16; i += 2)
                    {
                        sb.Append(' ');
                        sb.Append(OctalConverters.Octal(this[b].wdata[ln * 16 + i], 6));
                    }
                    sb.AppendLine();
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public override byte[] ToArray()
        {
            return this.data.ToArray();
        }
        public override LongArray<byte> ToLongArray()
        {
            return this.data.ToLongArray();
        }


        /// <summary>
        /// The count from Read is returned unless it equals the requested length, when the full
        /// buffer length is returned: with a 1000-byte buffer and length 200, a complete read
        /// returns 1000 and a short read of 150 returns 150.
        /// </summary>
        public override long Load(string path, long offset = 0, long length = 0)
        {
            if (length == 0)
                length = data.Length;
            var rLen = length;
            if (length > 0)
            {
                rLen = LongArrayReadWrite.Read(path, this.data.GetBaseArray(), offset, length, this.IsInterlaced, this.InterlaceOffset);
            }
            if (rLen == length)
                rLen = data.Length;

            return rLen;
        }
        /// <summary>
        /// A negative length writes nothing; file offsets go through InterlaceOffset when an
        /// interlacer is set.
        /// </summary>
        public override void Save(string path, long fileOffset, long offset = 0, long length = 0)
        {
            if (length == 0)
            {
                length = data.Length;
            }
            if (length > 0)
            {
                LongArrayReadWrite.Write(path, fileOffset, data.GetBaseArray(), offset, length, this.IsInterlaced, this.InterlaceOffset);
            }
        }

        /// <summary>
        /// Writes the whole buffer from file offset 0 with the same interlace mapping as Save.
        /// </summary>
        public override void SaveAllBytes(string fname)
        {
            var larr = data.ToLongArray();
            LongArrayReadWrite.Write(fname, 0, larr, 0, larr.Length, this.IsInterlaced, this.InterlaceOffset);
        }

        /// <summary>
        /// A zero block size returns 0 instead of dividing by zero; 1025 bytes in 512-byte blocks
        /// need 3.
        /// </summary>
        public static long NeededBlocks(long byteCount, long blockSize)
        {
            if (blockSize == 0)
                return 0;
            else
                return (byteCount + blockSize - 1) / blockSize;
        }
        #endregion

        #region Methods : Helpers
        /// <summary>
        /// The block sizes must be copied before the slice is taken, because GetOffset reads
        /// this.logicalBlockSize; the interlacer is not copied, so a child reports IsInterlaced as
        /// false.
        /// </summary>
        FixedSizeBlocksImage(FixedSizeBlocksImage pParent, MyRange pRange)
        {
            this.Parent = pParent;
            this.logicalBlockSize = pParent.logicalBlockSize;
            this.physicalBlockSize = pParent.physicalBlockSize;
            this.data = new SmartArray<byte>(pParent.Bytes[new MyRange(GetOffset(pRange.Start.Value, 0), GetOffset(pRange.End.Value, 0))]);
            this.myRange = pRange;
            this.offRange = new MyRange(0, myRange.End.Value - myRange.Start.Value);
            this.isParent = false;
            this.wdata = new WordMappedSmartArray(data);
        }
        /// <summary>
        /// Blocks 2 to 4 with 512-byte blocks become bytes 1024 to 2048.
        /// </summary>
        MyRange GetSmartArrayRange(MyRange blks) => new MyRange(GetOffset(blks.Start.Value, 0), GetOffset(blks.End.Value, 0));
        long GetOffset(long blk, long offset = 0)
        {
            return blk * this.logicalBlockSize + offset;
        }
        #endregion
    }
}
