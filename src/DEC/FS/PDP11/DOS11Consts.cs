using Ru.RenleRen.Common.FS;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// A 512-byte block holds 256 words, and 65536 blocks is every value a ushort block number can
/// take.
/// </summary>
public static class DOS11Consts
{
    // Размер блока
    public const ushort DOS11_BLOCKSIZE = 512;

    // Макс. количество блоков
    public const int DOS11_MAX_BLOCKCOUNT = 65536;

    // Количество слов на одну карту
    public const ushort DOS11_BITMAP_WORDS_PER_MAP = 60;

    // Количество слов в одной записи UFD
    public const ushort DOS11_UFD_ENTRY_WORDCOUNT = 9;

    // Max число номера блока на один сегмент списка блоков
    public const ushort DOS11_MAX_BLOCKS_PER_LIST = 1024;

    // Порядок следования, в котором должны идти метафайлы в директории .MetaFiles
    public static readonly string[] DOS11FileOrder = { MetaFiles.Get(MetaFileTypes.VolumeInfo).RegExpressionName, MetaFiles.Get(MetaFileTypes.BootBlock).RegExpressionName };
}
