/*
 * Describes a CP/M file system bound to one device. The constructor stores the device, looks up
 * its block-device descriptor in the global device table, and sets the Creator method as the
 * factory that builds CPMFileSystem instances around this description.
 */
using System.Runtime.Versioning;

using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.Exceptions;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;

using Ru.RenleRen.Helpers;

using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;

namespace Ru.RenleRen.DigitalResearch.FS
{
 public class CPMFSInfo : IBFSInfo
 {
  public ushort ClusterLengthInBlocks, BootBlockFrom, BootBlockSize, SystemAreaFrom, SystemAreaSize, DirectoryClusterStart, DirectoryClusterEnd, DirectoryEntryLength;

  public override FileSystem FileSystem { get { return FileSystem.CPM; } }

  readonly Device parentDevice;
  BlockDeviceInfo parent;
  /// <summary>
  /// If the constructor's lookup found nothing, each read repeats it, so the result can still be
  /// null.
  /// </summary>
  public BlockDeviceInfo Parent { get { if (GenericHelpers.IsNull(parent)) { parentInit(); } return parent; } }

  readonly IBFSCreator fsCreator;
  public override IBFSCreator FSCreator { get { return fsCreator; } }

  public CPMFSInfo(Device parentDevice)
  {
   this.parentDevice = parentDevice;
   parent = null;
   parentInit();
   fsCreator = Creator;
  }

  public CPMFileSystem Creator(IInformator? pInformator, bool isReadonly, BlocksImage data, BoolArray changedBlocksFlags, BadBlockInfo[]? badBlocks, bool pIsDDMayBePatched)
  {
   return new CPMFileSystem(pInformator, this, isReadonly, data, changedBlocksFlags, badBlocks, pIsDDMayBePatched);
  }

  void parentInit()
  {
   // With no device table loaded, the search is skipped and parent stays null.
   if (GenericHelpers.IsNotNull(DevicesDescription.DevicesInfo))
   {
    DeviceInfo? t;
    IDeviceType[] di = DevicesDescription.DevicesInfo;
    t = (DeviceInfo?)DeviceInfoHelper.Search(di, parentDevice);
    parent = (BlockDeviceInfo?)t;
   }
  }
 }
}
