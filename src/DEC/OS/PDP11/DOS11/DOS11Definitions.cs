/*
 * Block sizes for DOS-11 volumes (512 bytes, or 128 for small blocks) and a limit of 65535 blocks.
 */
namespace Ru.RenleRen.DEC.OS.PDP11.DOS11
{
    public sealed class DOS11Definitions
    {
        public const ushort DOS11BlockSize = 512;
        public const ushort DOS11SmallBlockSize = 128;
        public const long DOS11MaxBlockCount = ushort.MaxValue;
    }
}
