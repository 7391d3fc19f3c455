namespace Ru.RenleRen.Types;

/// <summary>
/// Аналог System.Index с индексом long
/// </summary>
[Serializable]
public readonly struct MyIndex
{
	public readonly long Value;
	public readonly bool IsFromEnd;

	public MyIndex(long value, bool fromEnd = false)
	{
		Value = value;
		IsFromEnd = fromEnd;
	}
	public static MyIndex Start => new(0);
	public static MyIndex End => new(0, true);

	public static implicit operator MyIndex(long value) => new(value);

	public long GetOffset(long length) => IsFromEnd ? length - Value : Value;
}

/// <summary>
/// Аналог System.Range с индексами long (конец не включается)
/// </summary>
[Serializable]
public readonly struct MyRange
{
	public readonly MyIndex Start;
	public readonly MyIndex End;

	public MyRange(MyIndex start, MyIndex end)
	{
		Start = start;
		End = end;
	}
}
