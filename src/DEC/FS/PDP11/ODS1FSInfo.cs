/*
 * Describes an ODS1 file system for one device. It finds that device's block-device description in
 * the global DevicesDescription registry and supplies a factory that builds an ODS1FileSystem tied
 * to this description. The lookup runs in the constructor and runs again when Parent is read while
 * the result is still null, which covers a registry that was not yet loaded at construction.
 */
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Helpers;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    public class ODS1FSInfo : IBFSInfo
    {
        public const uint MaxBlockNum = 4294967295u; //= 0xFFFFFFFF
        public const string RootDirectoryName = "[0,0]";

        public uint replacable_bad_blocks; // кол-во поддерживаемых контроллером диска сбойных блоков для перезаписи. По факту = 0
        private readonly Device parentDevice;
        /// <summary>
        /// Stays null until the registry lookup in parentInit succeeds.
        /// </summary>
        private BlockDeviceInfo parent;
        private readonly IBFSCreator fsCreator;

        public override FileSystem FileSystem => FileSystem.ODS1;

        public Device Device { get; set; }

        /// <summary>
        /// Each read while parent is null repeats the lookup, so the result can still be null when
        /// the registry is absent.
        /// </summary>
        public BlockDeviceInfo Parent
        {
            get
            {
                if (parent.IsNull())
                {
                    parentInit();
                }
                return parent;
            }
        }

        public override IBFSCreator FSCreator => fsCreator;

        public ODS1FSInfo(Device parentDevice)
        {
            this.parentDevice = parentDevice;
            parent = null;
            parentInit();
            // The method group Creator is converted to the IBFSCreator delegate.
            fsCreator = Creator;
        }

        /// <summary>
        /// Passes this description to the new file system together with the caller's image, change
        /// flags and bad-block list.
        /// </summary>
        public ODS1FileSystem Creator(Support.Interfaces.IInformator pInformator, bool isReadonly, BlocksImage data, Support.SupportLibs.BoolArray changedBlocksFlags, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
        {
            return new(pInformator, this, isReadonly, data, changedBlocksFlags, badBlocks, pIsDDMayBePatched);
        }

        /// <summary>
        /// Does nothing when the registry is null, so parent keeps its earlier value.
        /// </summary>
        private void parentInit()
        {
            if (DevicesDescription.DevicesInfo.IsNotNull())
            {
                DeviceInfo device = (DeviceInfo)DevicesDescription.DevicesInfo.Search(parentDevice);
                parent = (BlockDeviceInfo)device;
            }
        }
    }
}
