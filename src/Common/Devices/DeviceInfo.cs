using System;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Types;

using static Ru.RenleRen.Helpers.AttributeHelpers;
using static Ru.RenleRen.Helpers.GenericHelpers;
using static Ru.RenleRen.Helpers.StringHelpers;

namespace Ru.RenleRen.Common.Devices
{
    /// <summary>
    /// Transforms a logical block number into a physical one
    /// </summary>
    public delegate long MakeInterlace(long blkNum, long maxBlkNum);

    /// <summary>
    /// The base device information block
    /// </summary>
    public abstract class DeviceInfo : IDeviceType
    {
        /// <summary>
        /// The device
        /// </summary>
        public Device Device { get; set; }
        /// <summary>
        /// Can this device act as a container
        /// </summary>
        public bool CanBeContainer => this.SectionSchemas.Length != 0;

        /// <summary>
        /// reverse IO is supported for FLEX Stream IO binary files
        /// </summary>
        public bool HasReverseIO { get; set; }

        /// <summary>
        /// Device type
        /// </summary>
        public abstract DeviceType Type { get; }

        public string DeviceName => this.Device.GetDeviceName();
        public string Mnemonic => this.Device.GetDeviceMnemonic();


        /// <summary>
        /// Block size
        /// </summary>
        public abstract ushort BlockSize { get; }

        /// <summary>
        /// A method to transform a logical block address into a physical block address
        /// </summary>
        /// <remarks>If it is null, the file storage is sequential(uses a TAPe)</remarks>
        public MakeInterlace ToPhysical;

        /// <summary>
        /// Reads the base field, so a derived class that hides ToPhysical with new does not change
        /// this result.
        /// </summary>
        public bool IsInterlaced => ToPhysical.IsNotNull();
        public FSInfo[] FSInfos { get; set; }
        /// <summary>
        /// Starts as an empty array so CanBeContainer is false, not a null dereference, until
        /// schemas are assigned.
        /// </summary>
        public SectionSchemas[] SectionSchemas { get; set; } = Array.Empty<SectionSchemas>();
    }
    public class BlockDeviceInfo : DeviceInfo
    {
        public int BadBlockCount;
        public int BlockCount;
        public int MaxBlockCount;

        ushort pBlockSize;
        public BlockDeviceInfo(ushort blockSize)
        {
            pBlockSize = blockSize;
        }

        public override DeviceType Type => DeviceType.FixedBlockSize;
        public override ushort BlockSize => this.pBlockSize;
    }
    public class RecordDeviceInfo : DeviceInfo
    {
        public override DeviceType Type => DeviceType.VariableBlockSize;
        /// <summary>
        /// A block size of 0 marks devices whose records vary in length.
        /// </summary>
        public override ushort BlockSize => 0;
    }
    public class PathDeviceInfo : DeviceInfo
    {
        public override DeviceType Type => DeviceType.NotApplicable;
        public override ushort BlockSize => 512;
        /// <summary>
        /// This hides the base field only when the object is used through a PathDeviceInfo
        /// reference; through DeviceInfo the field is read.
        /// </summary>
        public new MakeInterlace ToPhysical => null;
    }

    public class DiskAddr
    {
        public int Track;
        public int Sector;
        public int Cylinder;
        public int BlockNo;
    }
    public static class DeviceInfoHelper
    {
        /// <summary>
        /// Returns the first entry whose DeviceName matches by IsCIEQ, skipping null entries and
        /// null names; null when nothing matches.
        /// </summary>
        public static IDeviceType Search(this IDeviceType[] DevicesInfo, string name)
        {
            for (int i = 0; i < DevicesInfo.Length; i++)
            {
                if (DevicesInfo[i].IsNotNull()
                    && DevicesInfo[i].DeviceName.IsNotNull()
                    && DevicesInfo[i].DeviceName.IsCIEQ(name)
                    )
                {
                    return DevicesInfo[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the first entry whose Device equals val, or null when none does.
        /// </summary>
        public static IDeviceType Search<T>(this IDeviceType[] DevicesInfo, T val) where T : Enum
        {
            for (int i = 0; i < DevicesInfo.Length; i++)
            {
                if (DevicesInfo[i].Device.Equals(val))
                {
                    return DevicesInfo[i];
                }
            }
            return null;
        }
        /// <summary>
        /// The array must hold at least one entry because element 0 is read before the loop. Names
        /// are joined with a bare comma, for example "A,B".
        /// </summary>
        public static string GetListOfDevice(this IDeviceType[] DevicesInfo)
        { 
            string result = DevicesInfo[0].DeviceName;
            for (int i = 1; i < DevicesInfo.Length; i++)
            {
                result = result + "," + DevicesInfo[i].DeviceName;
            }
            return result;
        }

    }
}
