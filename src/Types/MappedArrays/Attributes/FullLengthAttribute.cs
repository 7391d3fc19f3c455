namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Полная длина структуры в байтах (вместо суммы длин полей)
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class FullLengthAttribute : Attribute
{
	public long SizeInBytes { get; }

	public FullLengthAttribute(long sizeInBytes) => SizeInBytes = sizeInBytes;
}
