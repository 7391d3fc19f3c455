using Ru.RenleRen.Types;

namespace Ru.RenleRen.Support.Interfaces;

/// <summary>
/// Массив с индексом long, который можно резать на части по MyRange
/// </summary>
public interface IArray<T>
{
	T this[long idx] { get; set; }
	IArray<T> this[MyRange range] { get; set; }
	long Length { get; }
	T[] ToArray();
	T[] ToArray(long offset, long count);
	LongArray<T> ToLongArray();
	LongArray<T> ToLongArray(long offset, long count);
	LongArray<T> GetBaseArray();
	(T[] arr, int offset, int length)[] GetBase();
}
