using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;

namespace Ru.RenleRen.DEC.FS.PDP11;

/// <summary>
/// Информация о файловой системе DOS-11.
/// </summary>
public class DOS11FSInfo : IBFSInfo
{
    #region Свойства

    /// <inheritdoc/>
    public override FileSystem FileSystem => FileSystem.DOS11;

    // Предварительно выделенных блоков
    public ushort PreallocatedBlocks;

    // Чередование
    public ushort Interleave;

    // Номер блока загрузчика
    public ushort BootBlockN;

    // Первый блок монитора
    public ushort MonitorFirstBlock;

    // Первый блок UFD
    public ushort UFDFirstBlockN;

    // Количество блоков UFD
    public ushort UFDBlocksCount;

    // Первый блок битовой карты
    public ushort BitmapFirstBlockN;

    // Количество блоков битовой карты
    public ushort BitmapsBlocksCount;

    public ushort MFD1;

    public int MFD2;

    // Указывает на родительское устройство с типом Device
    private readonly Device parentDevice;
    private BlockDeviceInfo? parent;
    /// <summary>
    /// The lookup runs again on read, because at construction DevicesInfo may not have been filled
    /// yet.
    /// </summary>
    public BlockDeviceInfo? Parent
    {
        get
        {
            if (GenericHelpers.IsNull<BlockDeviceInfo>(this.parent))
            {
                this.parentInit();
            }

            return parent;
        }
    }

    /// <summary>
    /// Cоздатель.
    /// </summary>
    protected IBFSCreator fsCreator;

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
    public DOS11FSInfo(Device parentDevice)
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
    /// <param name="pInformator">Информатор.</param>
    /// <param name="isReadonly">Файловая система должна быть только для чтения.</param>
    /// <returns>Файловая система.</returns>
    public DOS11FileSystem Creator(IInformator pInformator, bool isReadonly, BlocksImage data, BoolArray changedBlocksFlags, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
        => new(pInformator, this, isReadonly, data, changedBlocksFlags, badBlocks, pIsDDMayBePatched);

    #endregion

    #region private

    /// <summary>
    /// Инициализация parent.
    /// </summary>
    private void parentInit()
    {
        // If DevicesInfo is null, parent stays null and Parent returns null.
        if (GenericHelpers.IsNotNull<DeviceInfo[]>(DevicesDescription.DevicesInfo))
        {
            var deviceData = DevicesDescription.DevicesInfo;
            // If the record found is not a BlockDeviceInfo, the hard cast throws
            // InvalidCastException. A null result passes through as null.
            var deviceInfo = (DeviceInfo)DeviceInfoHelper.Search<Device>(deviceData, parentDevice);
            parent = (BlockDeviceInfo)deviceInfo;
        }
    }

    #endregion
}
