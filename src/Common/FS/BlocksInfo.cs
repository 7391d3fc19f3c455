/*
 * Records which owner name each file system block belongs to, then renders the map as text lines.
 * Neighbouring blocks with the same owner are merged into ranges, and bad device blocks are listed
 * after them.
 */
namespace Ru.RenleRen.Common.FS
{
    using Ru.RenleRen.Common.Devices;
    using Ru.RenleRen.Helpers;

    using System.Collections.Generic;

    /// <summary>
    /// Карта принадлежности блоков файловой системы (для $VOLUM.INF)
    /// </summary>
    public class BlocksInfo
    {
        private readonly string[] owners;

        private readonly int devBlocksPerFSBlock;

        private readonly BlockDeviceInfo deviceInfo;

        public BlocksInfo(long blocksCount, int devBlocksPerFSBlock, BlockDeviceInfo deviceInfo)
        {
            this.owners = new string[blocksCount];
            // Values below 1 become 1, so the division in Render never divides by zero.
            this.devBlocksPerFSBlock = devBlocksPerFSBlock < 1 ? 1 : devBlocksPerFSBlock;
            this.deviceInfo = deviceInfo;
        }

        public void Set(long blk, string owner)
        {
            // Block numbers outside the map are ignored.
            if(blk >= 0 && blk < this.owners.Length)
            {
                this.owners[blk] = owner;
            }
        }

        /// <summary>
        /// Дописывает в lines диапазоны блоков с их владельцами, свободные и сбойные блоки
        /// </summary>
        public void Render(List<string> lines, BadBlockInfo[] badBlocks)
        {
            lines.Add($"# Blocks of {this.deviceInfo?.DeviceName} ({this.owners.Length} blocks, {this.devBlocksPerFSBlock} device block(s) a block)");

            long start = 0;
            // The loop runs up to owners.Length inclusive so that the last run is written. Owners
            // A, A, null, B give "0..1: A", "2: free", "3: B", and an empty map gives only the
            // heading.
            for(long blk = 1; blk <= this.owners.Length; blk++)
            {
                if(blk == this.owners.Length || !StringHelpers.IsCSEQ(this.owners[blk], this.owners[start]))
                {
                    string owner = this.owners[start] ?? "free";
                    lines.Add(start == blk - 1 ? $"{start}: {owner}" : $"{start}..{blk - 1}: {owner}");
                    start = blk;
                }
            }

            if(badBlocks.IsNotNullOrEmpty())
            {
                foreach(BadBlockInfo bad in badBlocks)
                {
                    // Device block numbers become file system blocks by integer division: device
                    // block 7 at 2 device blocks per block shows as block 3.
                    lines.Add($"{bad.BlockN / this.devBlocksPerFSBlock}: bad block (device block {bad.BlockN})");
                }
            }
        }
    }
}
