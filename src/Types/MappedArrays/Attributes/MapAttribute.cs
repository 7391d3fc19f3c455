namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Вариант длины: если значение равно If, длина равна Then
/// </summary>
[Serializable]
public class MapChoice
{
	public long If;
	public long Then;
}

/// <summary>
/// Описание поля строкой MACRO-11: "МЕТКА: .BLKW n", "МЕТКА: .BLKB n.", "МЕТКА:", ".BLKC ?МАКРО" и т.п.
/// Числа восьмеричные, если не кончаются точкой.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class MapAttribute : Attribute
{
	/// <summary> длина поля в байтах (для .BLKC - число элементов); 0 - только метка или длина по '?' </summary>
	public long Length { get; }
	/// <summary> текст после '?' - имя, по которому длина берётся при разборе; "" - нет </summary>
	public string MapName { get; } = string.Empty;
	/// <summary> метка перед ':' </summary>
	public string MacName { get; } = string.Empty;
	public PDP11Type DataType { get; }
	public ByteOrder DataOrder { get; }
	public FieldType Field { get; } = FieldType.Byte;
	/// <summary> варианты "?МАКРО:=если:то...:иначе" </summary>
	public MapChoice[] Choices { get; } = Array.Empty<MapChoice>();
	public long Else { get; }

	public MapAttribute(string description, PDP11Type type = PDP11Type.ByDescription, ByteOrder byteOrder = ByteOrder.LittleByteEndian)
	{
		DataType = type;
		DataOrder = byteOrder;
		string text = description.Trim();
		int blk = text.IndexOf(".BLK", StringComparison.OrdinalIgnoreCase);
		string label = (blk < 0 ? text : text[..blk]).Trim();
		if (label.EndsWith(':')) MacName = label[..^1].Trim();
		if (blk < 0) return;
		char kind = char.ToUpperInvariant(text[blk + 4]);
		if (kind == 'W') Field = FieldType.Word;
		string arg = text[(blk + 5)..].Trim();
		if (arg.StartsWith('?'))
		{
			arg = arg[1..];
			int choice = arg.IndexOf(":=", StringComparison.Ordinal);
			if (choice < 0)
			{
				MapName = arg;
				return;
			}
			MapName = arg[..choice];
			string[] values = arg[(choice + 2)..].Split(':');
			Choices = new MapChoice[values.Length / 2];
			for (int i = 0; i < Choices.Length; i++)
			{
				Choices[i] = new MapChoice { If = ParseNumber(values[2 * i]), Then = ParseNumber(values[2 * i + 1]) };
			}
			Else = ParseNumber(values[^1]);
		}
		else if (arg.Length > 0)
		{
			Length = ParseNumber(arg) * (kind == 'W' ? 2 : 1);
		}
	}

	/// <summary>
	/// Число MACRO-11: восьмеричное, десятичное если кончается точкой
	/// </summary>
	internal static long ParseNumber(string text)
	{
		text = text.Trim();
		return text.EndsWith('.') ? long.Parse(text[..^1]) : Convert.ToInt64(text, 8);
	}
}
