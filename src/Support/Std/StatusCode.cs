/*
 * Codes for Set; only OK, which is zero, makes IsNoError true.
 */
namespace Ru.RenleRen.Support.Std;

public enum StatusCode
{
	OK = 0,
	HostFileError,
	HostDirectoryError,
	FileSystemFormatError,
	FileSystemOverflow,
	FileSystemDuplicate,
	FileSystemNotSupportedFeature,
	Fatal,
}
