/*
 * Describes a BRU1 file system: it reports its kind, finds the block device description of the
 * device it sits on, and hands out a factory that builds BRU1FileSystem objects bound to this info
 * object. The parent description is searched for in the global device table in the constructor,
 * and searched for again on the first Parent read if that first search left it null.
 */
using System;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types;
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.Support.SupportLibs;

namespace Ru.RenleRen.DEC.FS.PDP11
{
	public class BRU1FSInfo : IBFSInfo
	{
		/// <summary>
		/// Maximum block number
		/// </summary>
		public const uint MaxBlockNum = 4294967295;

		/// <summary>
		/// Root directory of file system
		/// </summary>
		public const String RootDirectoryName = "[0,0]";

		/// <summary>
		/// Count of re-placable bad blocks
		/// </summary>
		public uint replacable_bad_blocks = 0;

		private readonly Device parentDevice;

		private BlockDeviceInfo parent;

		private readonly IBFSCreator fsCreator;

		public override FileSystem FileSystem
		{
			get { return FileSystem.BRU1; }
		}

		public Device Device { get; set; }

		public BlockDeviceInfo Parent
		{
			get
			{
				// Retries the search because the constructor leaves parent null when
				// DevicesDescription.DevicesInfo was null at that time.
				if (parent.IsNull()) parentInit();
				return parent;
			}
		}

		public override IBFSCreator FSCreator
		{
			get { return fsCreator; }
		}

		public BRU1FSInfo(Device parentDevice)
		{
			this.parentDevice = parentDevice;
			parent = null;
			parentInit();
			// Assigning the method group makes the IBFSCreator delegate call Creator, so each file
			// system it builds receives this object.
			fsCreator = Creator;
		}

		public BRU1FileSystem Creator(IInformator pInformator, Boolean isReadonly, BlocksImage data,
			                      BoolArray changedBlocksFlags, BadBlockInfo[] badBlocks, Boolean pIsDDMayBePatched)
		{
			return new BRU1FileSystem(pInformator, this, isReadonly, data, changedBlocksFlags, badBlocks, pIsDDMayBePatched);
		}

		private void parentInit()
		{
			// When the table is null, parent stays null. A found entry that is not a
			// BlockDeviceInfo makes the cast throw.
			if (DevicesDescription.DevicesInfo.IsNotNull())
				parent =
					(BlockDeviceInfo)(DeviceInfo)DeviceInfoHelper.Search(DevicesDescription.DevicesInfo, parentDevice);
		}
	}
}
