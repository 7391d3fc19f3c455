namespace Ru.RenleRen.Support.Converters;

public static class OctalConverters
{
	/// <summary>
	/// Восьмеричный текст в слово; неверный текст - исключение
	/// </summary>
	public static ushort Octal(string text) => System.Convert.ToUInt16(text.Trim(), 8);

	/// <summary>
	/// Число в восьмеричный текст, дополненный нулями слева до minDigits
	/// </summary>
	public static string Octal(long value, int minDigits = 6) => System.Convert.ToString(value, 8).PadLeft(minDigits, '0');
}
