using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.Windows.WindowsFS;

public class WinDirectory : BDirectory
{
    private string directoryName = null!;

    /// <summary>
    /// Directory - path to folder
    /// </summary>

    public override string DirectoryName
    {
        get => directoryName;
        // A trailing backslash is trimmed, so "A\B\" is stored as "A\B".
        set => directoryName = value.TrimEnd('\\');
    }

    /// <summary>
    /// Last level of directory name
    /// </summary>
    public override string SimpleDirectoryName => DirectoryParts[^1];

    /// <summary>
    /// Return all level for directory name
    /// </summary>
    public override string[] DirectoryParts => directoryName.IsNotNullOrEmpty() ? directoryName.Split('\\', '/') : new[] { string.Empty };

    public WinDirectory(BFileSystem parent) : base(parent) { }

    public WinDirectory(BFileSystem parent, string directoryName) : base(parent, directoryName)
    {
        this.directoryName = directoryName.TrimEnd('\\');
    }
}
