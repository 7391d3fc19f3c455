namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// База структур, чьи свойства читаются и пишутся прямо в массив байтов (MapperHelpers.GetValue / SetValue).
/// MapperHelpers находит поля _Data, _BaseOffset, _Parent и метод UpdateParent по имени.
/// </summary>
[Serializable]
public class BaseMappedClass
{
	/// <summary> данные, на которые наложена структура </summary>
	protected MappedToByteArray _Data;
	/// <summary> смещение структуры в данных </summary>
	protected long _BaseOffset;
	/// <summary> структура, из которой получена эта - для поиска ?МАКРО во внешних структурах </summary>
	protected BaseMappedClass? _Parent;

	public BaseMappedClass()
	{
	}

	public BaseMappedClass(MappedToByteArray data, long baseOffset = 0)
	{
		_Data = data;
		_BaseOffset = baseOffset;
	}

	/// <summary>
	/// Вызывается после установки _Parent у вновь полученной структуры: вложенные структуры
	/// создаются при каждом чтении свойства уже с новым _Parent, так что обновлять нечего
	/// </summary>
	private static void UpdateParent(BaseMappedClass obj)
	{
	}
}
