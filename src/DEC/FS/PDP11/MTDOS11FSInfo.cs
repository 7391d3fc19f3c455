using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// Информация о файловой системе DOS-11 на магнитной ленте (записи SIMH .tap).
/// </summary>
public class MTDOS11FSInfo : IBFSInfo
{
    #region Свойства

    /// <inheritdoc/>
    public override FileSystem FileSystem => FileSystem.DOS11;

    // Указывает на родительское устройство с типом Device
    private readonly Device parentDevice;
    private RecordDeviceInfo? parent;
    public RecordDeviceInfo? Parent
    {
        get
        {
            if (GenericHelpers.IsNull<RecordDeviceInfo>(this.parent))
            {
                this.parentInit();
            }

            return parent;
        }
    }

    /// <summary>
    /// Cоздатель.
    /// </summary>
    private readonly IBFSCreator fsCreator;

    /// <summary>
    /// Cоздатель.
    /// </summary>
    public override IBFSCreator FSCreator => fsCreator;

    #endregion

    #region Создатели

    /// <summary>
    /// Конструктор.
    /// </summary>
    /// <param name="parentDevice">Родительское устройство.</param>
    public MTDOS11FSInfo(Device parentDevice)
    {
        this.parentDevice = parentDevice;

        // инициализация родительского устройства
        this.parent = null;
        this.parentInit();

        // Создатель ФС
        this.fsCreator = this.Creator;
    }

    /// <summary>
    /// Создает файловую систему.
    /// </summary>
    public MTDOS11FileSystem Creator(IInformator pInformator, bool isReadonly, BlocksImage data, BoolArray changedBlocksFlags, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
        => new(pInformator, this, isReadonly, data, changedBlocksFlags, badBlocks, pIsDDMayBePatched);

    #endregion

    #region private

    /// <summary>
    /// Инициализация parent.
    /// </summary>
    private void parentInit()
    {
        if (GenericHelpers.IsNotNull<DeviceInfo[]>(DevicesDescription.DevicesInfo))
        {
            parent = (RecordDeviceInfo)DeviceInfoHelper.Search<Device>(DevicesDescription.DevicesInfo, parentDevice);
        }
    }

    #endregion
}
