using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace Ru.RenleRen.Types;

/// <summary>
/// Слова (little-endian) поверх массива байтов с адресацией по байтам, как память PDP-11
/// </summary>
[Serializable]
public class WordMappedSmartArray : WordSmartArray
{
	public WordMappedSmartArray(SmartArray<byte> array) : base(array, ByteOrder.LittleByteEndian)
	{
	}
	public new ushort this[long byteOffset]
	{
		get => base[byteOffset / 2];
		set => base[byteOffset / 2] = value;
	}
}
