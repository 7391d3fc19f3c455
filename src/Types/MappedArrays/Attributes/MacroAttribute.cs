namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Имя макроса MACRO-11, описывающего структуру (только для справки)
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
public class MacroAttribute : Attribute
{
	public string MacroName { get; }

	public MacroAttribute(string macroName) => MacroName = macroName;
}
