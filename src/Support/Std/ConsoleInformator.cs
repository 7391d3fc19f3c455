/*
 * Writes program messages to two text writers: Info messages and messages passed to Set with OK go
 * to output, while warnings, errors and messages for other codes go to errors. ErrorCode keeps the
 * last code given to Set until a later Set replaces it; Error and Fatal only count and print, and
 * never change ErrorCode. Fatal prints its line, then throws FatalException, so it never returns.
 */
using System.IO;
using Ru.RenleRen.Common.Exceptions;
using Ru.RenleRen.Support.Interfaces;

namespace Ru.RenleRen.Support.Std;

/// <summary>
/// Информатор программы: сообщения в консоль, код состояния сохраняется до Set(StatusCode.OK)
/// </summary>
public class ConsoleInformator : IInformator
{
	private readonly TextWriter output;
	private readonly TextWriter errors;

	public ConsoleInformator(TextWriter output, TextWriter errors)
	{
		this.output = output;
		this.errors = errors;
	}

	public StatusCode ErrorCode { get; private set; } = StatusCode.OK;
	public bool IsNoError => ErrorCode == StatusCode.OK;
	// Сообщений об ошибках за запуск (Error и Fatal)
	public int ErrorCount { get; private set; }

	/// <summary>
	/// Example: Set(HostFileError, "x") writes "Error (HostFileError): x" to errors, while Set(OK)
	/// with no message clears the code silently.
	/// </summary>
	public StatusCode Set(StatusCode code, string? msg = null)
	{
		ErrorCode = code;
		if (msg is not null)
			(code == StatusCode.OK ? output : errors).WriteLine(code == StatusCode.OK ? msg : $"Error ({code}): {msg}");
		return code;
	}
	public void Info(string msg) => output.WriteLine(msg);
	public void Warning(string msg, string? arg = null) => errors.WriteLine(arg is null ? $"Warning: {msg}" : $"Warning: {msg} ({arg})");
	public void Error(string msg, string? arg = null)
	{
		ErrorCount++;
		errors.WriteLine(arg is null ? $"Error: {msg}" : $"Error: {msg} ({arg})");
	}
	public void Fatal(string msg)
	{
		ErrorCount++;
		errors.WriteLine($"Fatal: {msg}");
		throw new FatalException(msg);
	}
}

/// <summary>
/// Журнал программы: строки в консоль
/// </summary>
public class ConsoleLogger : ILogger
{
	private readonly TextWriter output;

	public ConsoleLogger(TextWriter output) => this.output = output;

	public void Log(string msg) => output.WriteLine(msg);
}
