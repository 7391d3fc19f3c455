using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// Информация о файловой системе RT-11.
/// </summary>
public class RT11FSInfo : IBFSInfo
{
    /// <inheritdoc/>
    public override FileSystem FileSystem => FileSystem.RT11;

    // Первый блок каталога
    public ushort FirstDirectoryBlockN;

    // Число заменяемых плохих блоков
    public ushort ReplacableBadBlocks;

    // Число сегментов каталога при создании тома
    public ushort DirectorySegmentCount;

    // Указывает на родительское устройство с типом Device
    private readonly Device parentDevice;
    private BlockDeviceInfo? parent;
    public BlockDeviceInfo? Parent
    {
        get
        {
            if (GenericHelpers.IsNull(this.parent))
            {
                this.parentInit();
            }

            return parent;
        }
    }

    private readonly IBFSCreator fsCreator;

    /// <inheritdoc/>
    public override IBFSCreator FSCreator => fsCreator;

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="parentDevice">Родительское устройство.</param>
    public RT11FSInfo(Device parentDevice)
    {
        this.parentDevice = parentDevice;
        this.parent = null;
        this.parentInit();
        this.fsCreator = this.Creator;
    }

    /// <summary>
    /// Создает файловую систему.
    /// </summary>
    public RT11FileSystem Creator(IInformator pInformator, bool isReadonly, BlocksImage data, BoolArray changedBlocksFlags, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
        => new(pInformator, this, isReadonly, data, changedBlocksFlags, badBlocks, pIsDDMayBePatched);

    private void parentInit()
    {
        if (GenericHelpers.IsNotNull(DevicesDescription.DevicesInfo))
        {
            IDeviceType[] di = DevicesDescription.DevicesInfo;
            parent = (BlockDeviceInfo?)(DeviceInfo?)DeviceInfoHelper.Search(di, parentDevice);
        }
    }
}
