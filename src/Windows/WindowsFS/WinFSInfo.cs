/*
 * Describes the Windows host-folder file system kind for a device. The device's PathDeviceInfo is
 * looked up in DevicesDescription.DevicesInfo: the constructor tries once, and Parent retries on
 * each read while the result is still null. FSCreator wraps Creator, so each file system it builds
 * is bound to this info object.
 */
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;

namespace Ru.RenleRen.Windows.WindowsFS;

public class WinFSInfo : PBFSInfo
{
    public static int BlockSize => 512;

    public override FileSystem FileSystem => FileSystem.WinFS;

    private readonly Device parentDevice;

    private PathDeviceInfo? parent;

    public PathDeviceInfo Parent
    {
        get
        {
            if (parent.IsNull())
            {
                parentInit();
            }
            return parent!;
        }
    }

    protected PBFSCreator  fsCreator;
    public override PBFSCreator FSCreator => fsCreator;


    public WinFSInfo(Device parentDevice)
    {
        this.parentDevice = parentDevice;
        parent = null;
        parentInit();
        fsCreator = new PBFSCreator(Creator);
    }

    public WinFileSystem Creator(IInformator pInformator, string rootPath, bool isReadonly) => new WinFileSystem(pInformator, this, rootPath, isReadonly);

    private void parentInit()
    {
        if (DevicesDescription.DevicesInfo.IsNotNull())
        {
            // The lookup runs only when DevicesInfo is loaded; until then parent stays null, and
            // Parent can return null despite its non-nullable type.
            parent = (PathDeviceInfo?)DeviceInfoHelper.Search(DevicesDescription.DevicesInfo, parentDevice);
        }
    }
}
