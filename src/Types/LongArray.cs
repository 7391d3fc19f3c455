/*
 * Holds a long-indexed array in chunks of up to 2^28 elements; index idx lives in chunk idx /
 * ChunkSize at position idx % ChunkSize. GetBase splits a range into per-chunk slices for bulk
 * copies.
 */
namespace Ru.RenleRen.Types;

/// <summary>
/// Массив с индексом long, хранится кусками T[]
/// </summary>
[Serializable]
public class LongArray<T>
{
	public const int ChunkSize = 1 << 28;
	private readonly T[][] chunks;

	public LongArray(long size)
	{
		if (size < 0) throw new ArgumentOutOfRangeException(nameof(size));
		Length = size;
		// Rounds up: size ChunkSize + 5 gives two chunks, the last holding 5; size 0 gives none.
		chunks = new T[(size + ChunkSize - 1) / ChunkSize][];
		for (long i = 0; i < chunks.Length; i++)
			chunks[i] = new T[Math.Min(ChunkSize, size - i * ChunkSize)];
	}
	public LongArray(T[] src) : this(src.LongLength)
	{
		for (int i = 0; i < chunks.Length; i++) Array.Copy(src, (long)i * ChunkSize, chunks[i], 0, chunks[i].Length);
	}

	public long Length { get; }

	public T this[long idx]
	{
		get => chunks[idx / ChunkSize][idx % ChunkSize];
		set => chunks[idx / ChunkSize][idx % ChunkSize] = value;
	}

	public (T[] arr, int offset, int length)[] GetBase() => GetBase(0, Length);

	/// <summary>
	/// Куски массива, покрывающие [start, end)
	/// </summary>
	public (T[] arr, int offset, int length)[] GetBase(long start, long end)
	{
		var res = new List<(T[], int, int)>();
		while (start < end)
		{
			var off = (int)(start % ChunkSize);
			var chunk = chunks[start / ChunkSize];
			// A slice stops at its chunk's end: start ChunkSize - 2, end ChunkSize + 3 yields
			// (chunk 0, offset ChunkSize - 2, length 2), then (chunk 1, 0, 3).
			var len = (int)Math.Min(chunk.Length - off, end - start);
			res.Add((chunk, off, len));
			start += len;
		}
		return res.ToArray();
	}
}
