using Ru.RenleRen.Support.Std;

namespace Ru.RenleRen.Support.Interfaces;

/// <summary>
/// Сборщик состояния и сообщений. Fatal не возвращает управление
/// </summary>
public interface IInformator
{
	StatusCode ErrorCode { get; }
	bool IsNoError { get; }
	StatusCode Set(StatusCode code, string? msg = null);
	void Info(string msg);
	void Warning(string msg, string? arg = null);
	void Error(string msg, string? arg = null);
	void Fatal(string msg);
}

public interface ILogger
{
	void Log(string msg);
}
