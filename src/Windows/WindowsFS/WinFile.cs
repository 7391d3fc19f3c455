/*
 * A file stored as a host file whose full name joins its first directory's path with name,
 * extension and version; its data is the Data stream.
 */
using Ru.RenleRen.Common.FS;

using System.IO;
using Stream = Ru.RenleRen.Common.FS.Stream;

namespace Ru.RenleRen.Windows.WindowsFS;

public class WinFile : BFile
{
    public override string FullName => Path.Combine(Directories.Count > 0 ? Directories[0].DirectoryName : string.Empty, Name + Extension + Version);

    public BFileStream DataStream
    {
        get => Streams.GetStream(Stream.Data)!;
        // Assigning adds a stream rather than replacing one.
        set => Streams.AddStream(value);
    }
    public WinFile(BFileSystem parent) : base(parent) { }
}
