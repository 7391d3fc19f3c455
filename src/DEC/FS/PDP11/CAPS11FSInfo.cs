/*
 * Describes the CAPS-11 cassette file system and supplies a creator delegate that builds a
 * CAPS11FileSystem over a block image, passing this info object as its description.
 */
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    /// <summary>
    /// Описание файловой системы CAPS-11 на кассете (TU60)
    /// </summary>
    public class CAPS11FSInfo : IBFSInfo
    {
        private readonly IBFSCreator fsCreator;

        public override FileSystem FileSystem => FileSystem.CAPS11;

        public override IBFSCreator FSCreator => fsCreator;

        public CAPS11FSInfo(Device parentDevice)
        {
            // FSCreator returns this bound method, so each call builds a new CAPS11FileSystem
            // linked to this same info object.
            fsCreator = Creator;
        }

        public CAPS11FileSystem Creator(IInformator pInformator, bool isReadonly, BlocksImage data, BoolArray changedBlocksFlags, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
            => new CAPS11FileSystem(pInformator, this, isReadonly, data, changedBlocksFlags, badBlocks, pIsDDMayBePatched);
    }
}
