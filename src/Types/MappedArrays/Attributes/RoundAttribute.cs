namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Длина поля округляется вверх до кратной RoundByBytes
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class RoundAttribute : Attribute
{
	public int RoundByBytes { get; }

	public RoundAttribute(int roundByBytes) => RoundByBytes = roundByBytes;
}
