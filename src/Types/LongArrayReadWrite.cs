using System.IO;

namespace Ru.RenleRen.Types;

/// <summary>
/// Чтение и запись LongArray в файл; при чередовании логическое смещение переводится в физическое функцией interlaceOffset
/// </summary>
public static class LongArrayReadWrite
{
	/// <summary>
	/// Читает length байтов файла с позиции offset в buf (с начала buf)
	/// </summary>
	public static long Read(string path, LongArray<byte> buf, long offset, long length, bool isInterlaced, Func<long, long>? interlaceOffset)
	{
		using var br = new BinaryReader(File.OpenRead(path));
		if (!isInterlaced)
			br.BaseStream.Seek(offset, SeekOrigin.Begin);
		return isInterlaced ? ReadInterlaced(br, buf, 0, offset, length, interlaceOffset!) : Read(br, buf, 0, length, false, null);
	}

	/// <summary>
	/// Читает length байтов с текущей позиции потока в buf с позиции offset
	/// </summary>
	public static long Read(BinaryReader br, LongArray<byte> buf, long offset, long length, bool isInterlaced, Func<long, long>? interlaceOffset)
	{
		if (isInterlaced)
			return ReadInterlaced(br, buf, offset, br.BaseStream.Position, length, interlaceOffset!);
		long done = 0;
		foreach (var (arr, off, len) in buf.GetBase(offset, offset + length))
		{
			var n = br.BaseStream.ReadAtLeast(arr.AsSpan(off, len), len, false);
			done += n;
			if (n < len) break;
		}
		return done;
	}

	private static long ReadInterlaced(BinaryReader br, LongArray<byte> buf, long offset, long fileOffset, long length, Func<long, long> interlaceOffset)
	{
		var all = new byte[br.BaseStream.Length];
		br.BaseStream.Seek(0, SeekOrigin.Begin);
		br.BaseStream.ReadExactly(all);
		long done = 0;
		for (long i = 0; i < length; i++)
		{
			var pos = fileOffset + interlaceOffset(i);
			if (pos >= all.LongLength) continue;
			buf[offset + i] = all[pos];
			done++;
		}
		return done;
	}

	/// <summary>
	/// Пишет length байтов buf с позиции offset в файл с позиции fileOffset
	/// </summary>
	public static void Write(string path, long fileOffset, LongArray<byte> buf, long offset, long length, bool isInterlaced, Func<long, long>? interlaceOffset)
	{
		using var fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
		if (isInterlaced)
		{
			for (long i = 0, j; i < length; i = j)
			{
				// непрерывный физический участок
				var pos = interlaceOffset!(offset + i);
				for (j = i + 1; j < length && interlaceOffset(offset + j) == pos + (j - i); j++) ;
				var chunk = new byte[j - i];
				for (long k = i; k < j; k++) chunk[k - i] = buf[offset + k];
				fs.Seek(fileOffset + pos, SeekOrigin.Begin);
				fs.Write(chunk, 0, chunk.Length);
			}
			return;
		}
		fs.Seek(fileOffset, SeekOrigin.Begin);
		foreach (var (arr, off, len) in buf.GetBase(offset, offset + length))
			fs.Write(arr, off, len);
	}
}
