namespace Ru.RenleRen.Types.MappedArrays.Attributes;

/// <summary>
/// Установка счётчика адреса MACRO-11: ".=n", ".=.+n", ".=.-n.", ".=??МАКРО" (значение МАКРО - в словах), ".=?МАКРО" (в байтах)
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class SetAttribute : Attribute
{
	/// <summary> относительно текущего адреса (".=.±n") </summary>
	public bool IsOffset { get; }
	public long Adjust { get; }
	/// <summary> адрес берётся из значения поля MacName </summary>
	public bool IsIndirectOffset { get; }
	public string MacName { get; } = string.Empty;
	/// <summary> значение MacName - в словах </summary>
	public bool IsWordOffset { get; }

	public SetAttribute(string description)
	{
		string text = description.Replace(" ", string.Empty);
		text = text[(text.IndexOf('=') + 1)..];
		long sign = 1;
		if (text.StartsWith('.') && (text.Length > 1) && ((text[1] == '+') || (text[1] == '-')))
		{
			IsOffset = true;
			sign = text[1] == '-' ? -1 : 1;
			text = text[2..];
		}
		if (text.StartsWith('?'))
		{
			IsIndirectOffset = true;
			IsWordOffset = text.StartsWith("??");
			MacName = text.TrimStart('?');
		}
		else
		{
			Adjust = sign * MapAttribute.ParseNumber(text);
		}
	}
}
