namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Поле есть, только если значение поля Field больше value
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class OnlyIfGTAttribute : Attribute
{
	public string Field { get; }
	private readonly long value;

	public OnlyIfGTAttribute(string field, long value)
	{
		Field = field;
		this.value = value;
	}

	public bool CompareTo(long actual) => actual > value;
}
