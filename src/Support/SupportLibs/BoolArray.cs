/*
 * Long-indexed flags over a BitArray; a count beyond int range fails in the constructor's checked
 * cast with OverflowException.
 */
namespace Ru.RenleRen.Support.SupportLibs;

/// <summary>
/// Набор флагов (например, изменённых блоков)
/// </summary>
[Serializable]
public class BoolArray
{
	private readonly System.Collections.BitArray bits;

	public BoolArray(long count) => bits = new System.Collections.BitArray(checked((int)count));

	public long Length => bits.Length;
	public bool Get(long idx) => bits[(int)idx];
	public void Set(long idx, bool value = true) => bits[(int)idx] = value;
}
