using Ru.RenleRen.Common.FS;
using Ru.RenleRen.DEC.OS.PDP11;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// Directory of a BRU backup set on a disk device: the MFD [0,0] or a UFD [g,m], as its UFD record names it.
/// </summary>
public class BRU1Ufd : UserFilesDirectory
{
    public BRU1Ufd(BFileSystem parent)
        : base(parent)
    {
    }

    public BRU1Ufd(BFileSystem parent, UIC uic)
        : base(parent, uic)
    {
    }

    public BRU1Ufd(BFileSystem parent, string directoryName)
        : base(parent, directoryName)
    {
    }
}
