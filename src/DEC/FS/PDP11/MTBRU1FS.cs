/*
 * Supporting types for the MTBRU1 file system over a block image. A helper maps reverse-direction
 * block numbers to forward ones. The info class finds its parent record-device description in a
 * global device table and supplies a factory that builds MTBRU1FileSystem with itself as info. The
 * file class wraps an ODS-1 header, exposing its attributes with fallbacks for zero or
 * out-of-range values, plus typed access to four streams.
 */
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Support.SupportLibs;
using System;
using System.Collections.Generic;

namespace Ru.RenleRen.DEC.FS.PDP11
{
    public static class DOS11Helpers
    {
        /// <summary>
        /// Converts only when reverse I/O is on and the number exceeds 0x8000, so 0x8000 itself
        /// stays. It becomes its 16-bit complement, e.g. 0xFFFE gives 0x10000 - 0xFFFE = 2. Returns
        /// whether a conversion happened.
        /// </summary>
        public static bool ConvertReverseBlockNum(this ref ushort blockNum, bool hasReverseIO)
        {
            bool isReverse = (hasReverseIO) && (blockNum > 0x8000);
            if (isReverse)
                blockNum = checked((ushort)(0x10000 - blockNum));
            return isReverse;
        }
    }
    public class MTBRU1FSInfo : IBFSInfo
    {
        public override FileSystem FileSystem => FileSystem.BRU1;

        public Device Device { get; set; }
        public Ru.RenleRen.Common.Devices.RecordDeviceInfo Parent
        {
            get
            {
                // The constructor's lookup leaves parent null when the device table is absent, so
                // each read retries until the lookup succeeds.
                if (parent.IsNull())
                    parentInit();
                return parent;
            }
        }
        public uint replacable_bad_blocks;

        public const uint MaxBlockNum = uint.MaxValue;
        public const string RootDirectoryName = "[0,0]";

        private readonly Device parentDevice;
        private RecordDeviceInfo parent;
        private readonly IBFSCreator fsCreator;

        public MTBRU1FSInfo(Device parentDevice)
        {
            this.parentDevice = parentDevice;
            parent = null;
            parentInit();
            // Bound once here so every FSCreator read returns the same delegate.
            fsCreator = Creator;
        }

        public override IBFSCreator FSCreator => fsCreator;

        public MTBRU1FileSystem Creator(IInformator pInformator, bool isReadonly, BlocksImage data, BoolArray changedBlocksFlags, BadBlockInfo[] badBlocks, bool pIsDDMayBePatched)
            => new MTBRU1FileSystem(pInformator, this, isReadonly, data, changedBlocksFlags, badBlocks, pIsDDMayBePatched);

        private void parentInit()
        {
            // Without a device table this does nothing. The cast throws if the found entry is not
            // a RecordDeviceInfo.
            if (DevicesDescription.DevicesInfo.IsNotNull())
            {

                var info = (DeviceInfo)DeviceInfoHelper.Search(DevicesDescription.DevicesInfo, parentDevice);
                parent = (RecordDeviceInfo)info;
            }
        }
    }

    public class MTBRU1FileHeaderWithRef : ODS1FileHeader
    {
        public List<MTBRU1Ufd> Refs = new List<MTBRU1Ufd>();
        public MTBRU1FileHeaderWithRef(IArray<byte> data, int baseOffset = 0) : base(data, baseOffset)
        {
        }
    }

    public class MTBRU1File : BFile
    {
        public bool IsDirectory;
        public MTBRU1FileHeaderWithRef Header;

        public ushort FileId;
        public ushort FileSeqId;
        public ushort FileThrdId;
        public ushort status;
        public uint BlkNum = 0;
        public uint BlkCount = 0;

        public MTBRU1File(BFileSystem parent) : base(parent)
        {
            // Every file gets the fixed version suffix ";1".
            Version = ";1";
        }

        public string FileOwner => Header.H_FOWN.UserIdentificationCode;
        public string FileProtection => Header.H_FPRO.Protection;
        public byte[] FileAttributes => Header.H_UFAT;
        /// <summary>
        /// Format codes above 6 read as R_UND; record attributes above 0x0F likewise read as
        /// FD_UND.
        /// </summary>
        public RecordTypes FileRecordType => (byte)Header.H_DUFAT.Format > 6 ? RecordTypes.R_UND : Header.H_DUFAT.Format;
        public RecordAttributes FileRecordAttributes => (byte)Header.H_DUFAT.F_RATT > 0x0F ? RecordAttributes.FD_UND : Header.H_DUFAT.F_RATT;
        public ushort RecordSize => Header.H_DUFAT.F_RSIZ;
        /// <summary>
        /// A zero highest-block field falls back to the header length. A zero end-of-file block
        /// falls back to length + 1, which is checked, so overflow throws.
        /// </summary>
        public uint HighestBlockNo => Header.H_DUFAT.F_HIBK == 0 ? Header.Length : Header.H_DUFAT.F_HIBK;
        public uint EOFBlockNo => Header.H_DUFAT.F_EFBK == 0 ? checked(Header.Length + 1) : Header.H_DUFAT.F_EFBK;
        public ushort FirstFreeByte => Header.H_DUFAT.F_FFBY;
        public long EffectiveLength => Header.EffectiveLength;
        public ushort RevisionNo => Header.I_RVNO;
        public ODS1DateTime RevisionDate => Header.I_RVDTTI;
        public ODS1DateTime ExpirationDate => Header.I_EXDT;

        /// <summary>
        /// Getters cast whatever stream is stored under the matching key. Setters just add the
        /// given stream, so the property's key does not decide where it is stored.
        /// </summary>
        public BFixedBlocksSizeStream DataStream
        { get => (BFixedBlocksSizeStream)Streams.GetStream(Stream.Data); set => Streams.AddStream(value); }
        public BFixedBlocksSizeStream HeaderStream
        { get => (BFixedBlocksSizeStream)Streams.GetStream(Stream.Header); set => Streams.AddStream(value); }
        public BFixedBlocksSizeStream ImageStream
        { get => (BFixedBlocksSizeStream)Streams.GetStream(Stream.Image); set => Streams.AddStream(value); }
        public BFixedBlocksSizeStream BinaryStream
        { get => (BFixedBlocksSizeStream)Streams.GetStream(Stream.Binary); set => Streams.AddStream(value); }
    }
}
