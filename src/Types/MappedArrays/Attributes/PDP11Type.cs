namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Вид данных поля PDP-11
/// </summary>
public enum PDP11Type
{
	/// <summary> двоичные данные, размер и вид - из описания </summary>
	Ordinal,
	/// <summary> то же, что Ordinal: всё берётся из описания MACRO-11 </summary>
	ByDescription = Ordinal,
	/// <summary> текст в RADIX-50, 3 символа на слово </summary>
	Radix50,
}
