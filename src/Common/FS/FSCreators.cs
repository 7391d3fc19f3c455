using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;

namespace Ru.RenleRen.Common.FS
{
    /// <summary>
    /// Создание файловой системы на основе образа диска
    /// </summary>
    public delegate ImageBasedFileSystem IBFSCreator(IInformator pInformator, bool pIsReadonly, BlocksImage pImageData,
        BoolArray pChangedblocks, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched);

    /// <summary>
    /// Создание файловой системы на основе каталога
    /// </summary>
    public delegate BFileSystem PBFSCreator(IInformator pInformator, string rootDirectory, bool pIsReadonly);
}
