namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Символ, которым дополняется строка при записи
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class FillCharAttribute : Attribute
{
	public char Filler { get; }

	public FillCharAttribute(char filler) => Filler = filler;
}
