namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Порядок байтов поля
/// </summary>
public enum ByteOrder
{
	/// <summary> младший байт первым (PDP-11) </summary>
	LittleByteEndian,
	/// <summary> 32 бита: старшее слово первым, байты слова - младший первым </summary>
	BigWordEndian,
	/// <summary> старший байт первым </summary>
	BigByteEndian,
	/// <summary> младший байт первым, поле может начинаться с нечётного адреса </summary>
	LittleByteEndianNoWordAlignment,
}
