using System.Collections.Generic;
using System.IO;
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Support.SupportLibs;
using Stream = Ru.RenleRen.Common.FS.Stream;

namespace Ru.RenleRen.DEC.FS.PDP11;

// Файловые системы, которые ещё не написаны: DevicesDescription их регистрирует, а их разбор, листинг и
// построение - дело отдельных задач. Пока такой задачи нет, обращение к ним сообщает через информатор, что
// файловая система не написана. Каждый класс ниже можно удалить отдельно, когда приходит настоящий.

/// <summary>
/// Файловая система, которая ещё не написана
/// </summary>
public abstract class PendingFileSystem : ImageBasedFileSystem
{
    protected PendingFileSystem(IInformator pInformator, BlocksImage pImageData, BoolArray pChangedBlocks, bool pIsReadonly, BadBlockInfo[] badBlocks)
        : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
    {
    }

    protected StatusCode NotWritten() => informator.Set(StatusCode.FileSystemNotSupportedFeature, $"{FileSystem.GetName()} file system is not written yet");

    public override Stream Streams => Stream.Data;
    public override void Init() { }
    public override void Destroy() { }
    public override StatusCode Parse() => NotWritten();
    public override StatusCode Zero() => NotWritten();
    public override BFile Get(int fileIdx) => null;
    public override StatusCode Put(string hostFileName, DateTime hostFileDate, bool isReadonly, byte[] data) => NotWritten();
    public override StatusCode Put(BFile file) => NotWritten();
    public override void SortFiles() { }
    public override StatusCode Render() => NotWritten();
    public override StatusCode Patch() => StatusCode.OK;
    public override StatusCode UnPatch() => StatusCode.OK;
    public override bool IsWideListingNeeded => false;
    public override void DiagDir(TextWriter stream) => NotWritten();
    public override void Dir(TextWriter stream) => NotWritten();
    public override string ToHostFileName(BFile file, string streamName) => file.FileName + streamName;
    public override string FromHostFileName(string hostFileName, out string fileName, out string fileExtension)
    {
        fileName = Path.GetFileNameWithoutExtension(hostFileName);
        fileExtension = Path.GetExtension(hostFileName);
        return hostFileName;
    }
    public override string[] FileOrder() => [];
}

#region BRU-1 (диск)

public class BRU1Ufd : BDirectory
{
    public BRU1Ufd(BFileSystem parent, string directoryName) : base(parent, directoryName) { }
}

public class BRU1FileSystem : PendingFileSystem
{
    public override FileSystem FileSystem => FileSystem.BRU1;

    public BRU1FileSystem(IInformator pInformator, BRU1FSInfo pFSInfo, bool pIsReadonly, BlocksImage pImageData, BoolArray pChangedBlocks, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
        : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
    {
    }
}

#endregion

#region BRU-1 (магнитная лента)

public class MTBRU1Ufd : BDirectory
{
    public MTBRU1Ufd(BFileSystem parent, string directoryName) : base(parent, directoryName) { }
}

public class MTBRU1FileSystem : PendingFileSystem
{
    public override FileSystem FileSystem => FileSystem.BRU1;

    public MTBRU1FileSystem(IInformator pInformator, MTBRU1FSInfo pFSInfo, bool pIsReadonly, BlocksImage pImageData, BoolArray pChangedBlocks, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
        : base(pInformator, pImageData, pChangedBlocks, pIsReadonly, badBlocks)
    {
    }
}

#endregion
