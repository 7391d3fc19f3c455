using Ru.RenleRen.Common.FS;
using Ru.RenleRen.DEC.OS.PDP11;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// Каталог файлов пользователя ODS-1 (Files-11): MFD [0,0] или UFD [g,m].
/// </summary>
public class ODS1Ufd : UserFilesDirectory
{
    public ODS1Ufd(BFileSystem parent)
        : base(parent)
    {
    }

    public ODS1Ufd(BFileSystem parent, UIC uic)
        : base(parent, uic)
    {
    }

    public ODS1Ufd(BFileSystem parent, string directoryName)
        : base(parent, directoryName)
    {
    }

    /// <summary>
    /// Файл каталога (gggmmm.DIR) в MFD; у MFD это 000000.DIR.
    /// </summary>
    public ODS1File DirectoryFile;
}
