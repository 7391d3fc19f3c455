using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using System.IO;
using System.Linq;

namespace Ru.RenleRen.Windows.WindowsFS;

/// <summary>
/// One side of a conversion: the device, the image file (or host folder), its schema and default file system
/// </summary>
public class HostFileDescription
{
    public DeviceInfo DeviceInfo { get; private set; }

    /// <summary>
    /// Image file, or host folder for Path
    /// </summary>
    public string FileName { get; private set; }

    public SectionSchemas Schema { get; private set; }

    /// <summary>
    /// File system of every section that no filter names
    /// </summary>
    public FileSystem DefaultFileSystem { get; private set; }

    /// <summary>
    /// Size on the host: the file's length, or the sum of the files under a folder
    /// </summary>
    public long FileSize { get; set; }

    /// <summary>
    /// Image size forced by the user (0 - not forced)
    /// </summary>
    public long ForcedDataSize { get; set; }

    public HostFileDescription(DeviceInfo deviceInfo, string fileName, SectionSchemas schema, FileSystem defaultFileSystem)
    {
        DeviceInfo = deviceInfo;
        FileName = fileName;
        Schema = schema;
        DefaultFileSystem = defaultFileSystem;
        FileSize = File.Exists(fileName) ? new FileInfo(fileName).Length
            : Directory.Exists(fileName) ? new DirectoryInfo(fileName).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length)
            : 0;
    }

    /// <param name="newFileName">null - the same file</param>
    public HostFileDescription CloneHostFileDescription(string? newFileName)
    {
        HostFileDescription clone = (HostFileDescription)MemberwiseClone();
        if (newFileName is not null)
        {
            clone.FileName = newFileName;
        }
        return clone;
    }

    public void Clear()
    {
        FileName = string.Empty;
        FileSize = 0;
        ForcedDataSize = 0;
    }
}
