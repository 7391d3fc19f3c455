using Ru.RenleRen.Common.FS;
using Ru.RenleRen.DEC.OS.PDP11;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// Directory of a BRU backup set on tape: the MFD [0,0] or a UFD [g,m], as its UFD record names it.
/// </summary>
public class MTBRU1Ufd : UserFilesDirectory
{
    public MTBRU1Ufd(BFileSystem parent)
        : base(parent)
    {
    }

    public MTBRU1Ufd(BFileSystem parent, UIC uic)
        : base(parent, uic)
    {
    }

    public MTBRU1Ufd(BFileSystem parent, string directoryName)
        : base(parent, directoryName)
    {
    }
}
