namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Единица длины в описании: .BLKB (и .BLKC) - байт, .BLKW - слово
/// </summary>
public enum FieldType
{
	Byte,
	Word,
}
