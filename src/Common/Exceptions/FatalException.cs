namespace Ru.RenleRen.Common.Exceptions;

/// <summary>
/// Фатальная ошибка: IInformator.Fatal не возвращает управление вызывающему
/// </summary>
public class FatalException : Exception
{
	public FatalException(string message) : base(message)
	{
	}
}
