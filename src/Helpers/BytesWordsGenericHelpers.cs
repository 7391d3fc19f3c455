using Ru.RenleRen.Support.Interfaces;

namespace Ru.RenleRen.Helpers;

/// <summary>
/// Чтение и запись слов и двойных слов в массиве байтов в разных порядках байтов
/// </summary>
public static class BytesWordsGenericHelpers
{
    // слово: младший байт первым (PDP-11)
    public static ushort GetLEWord(this IArray<byte> data, long offset) => (ushort)(data[offset] | (data[offset + 1] << 8));

    // слово: старший байт первым
    public static ushort GetBEWord(this IArray<byte> data, long offset) => (ushort)((data[offset] << 8) | data[offset + 1]);

    public static void PutLEWord(this IArray<byte> data, long offset, ushort value)
    {
        data[offset] = (byte)value;
        data[offset + 1] = (byte)(value >> 8);
    }

    public static void PutBEWord(this IArray<byte> data, long offset, ushort value)
    {
        data[offset] = (byte)(value >> 8);
        data[offset + 1] = (byte)value;
    }

    // двойное слово, младший байт первым, с границы слова (нечётное смещение округляется вверх, как .EVEN)
    public static uint GetLBEDWord(this IArray<byte> data, long offset) => GetLBEDWordNoWordRound(data, (offset + 1) & ~1L);

    // двойное слово, младший байт первым, с любого смещения
    public static uint GetLBEDWordNoWordRound(this IArray<byte> data, long offset) => GetLEWord(data, offset) | ((uint)GetLEWord(data, offset + 2) << 16);

    // двойное слово, старший байт первым
    public static uint GetBBEDWord(this IArray<byte> data, long offset) => (uint)GetBBEWord(data, offset, 4);

    // двойное слово PDP-11: старшее слово первым, в слове младший байт первым
    public static uint GetBWEDWord(this IArray<byte> data, long offset) => (uint)GetBWEWord(data, offset, 4);

    /// <summary>
    /// Значение из length (до 8) байтов: слова старшим вперёд, в слове младший байт первым; нечётный последний байт - младший
    /// </summary>
    public static ulong GetBWEWord(this IArray<byte> data, long offset, long length)
    {
        ulong result = 0;
        long i = 0;
        for (; i + 1 < length; i += 2) result = (result << 16) | GetLEWord(data, offset + i);
        if (i < length) result = (result << 8) | data[offset + i];
        return result;
    }

    /// <summary>
    /// Значение из length (до 8) байтов, старший байт первым
    /// </summary>
    public static ulong GetBBEWord(this IArray<byte> data, long offset, long length)
    {
        ulong result = 0;
        for (long i = 0; i < length; i++) result = (result << 8) | data[offset + i];
        return result;
    }
}
