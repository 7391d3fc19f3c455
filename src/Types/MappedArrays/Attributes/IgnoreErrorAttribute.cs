namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Ошибка разбора поля не прерывает разбор: вместо этого поле (bool) с именем Name ставится в true
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class IgnoreErrorAttribute : Attribute
{
	public string Name { get; }

	public IgnoreErrorAttribute(string name) => Name = name;
}
