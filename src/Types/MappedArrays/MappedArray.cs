using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Массив элементов (byte, ushort или BaseMappedClass), наложенный на данные
/// </summary>
[Serializable]
public class MappedArray<T> : BaseMappedClass
{
	public MappedArray(MappedToByteArray data) : base(data)
	{
	}

	/// <summary> число элементов </summary>
	public long Count
	{
		get
		{
			long size = (Attribute.GetCustomAttribute(typeof(T), typeof(FullLengthAttribute)) as FullLengthAttribute)?.SizeInBytes ?? typeof(T).GetTypeLength();
			return (_Data.Bytes.Length - _BaseOffset) / size;
		}
	}

	public virtual T this[long idx]
	{
		get => MapperHelpers.GetValue(this, idx)!;
		set => MapperHelpers.SetValue(this, idx, value);
	}
}

/// <summary> массив слов PDP-11 </summary>
[Serializable]
public class TPDP11WordMappedArray : MappedArray<ushort>
{
	public TPDP11WordMappedArray(MappedToByteArray data) : base(data)
	{
	}
}

/// <summary> массив байтов </summary>
[Serializable]
public class ByteMappedArray : MappedArray<byte>
{
	public ByteMappedArray(MappedToByteArray data) : base(data)
	{
	}
}
