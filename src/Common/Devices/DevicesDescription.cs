/*
 * Builds one static table, DevicesInfo, that describes each supported device: its kind (path,
 * record or block device), its block counts, its section schemas, the file-system descriptors
 * listed for it and, for some block devices, a ToPhysical mapping. Each ToPhysical is one of the
 * static methods below. Each method turns a logical block number into a physical one, either by
 * splitting it into a group and a position, permuting the position and shifting the group, or by
 * adding a fixed offset modulo maxBlkNum. The static initializer builds the table once. The
 * mapping methods keep no state, so they can be called in any order. readonly fixes only the array
 * reference; its elements and their properties stay mutable and are shared by every user.
 */
using Ru.RenleRen.Common.FS;

namespace Ru.RenleRen.Common.Devices {
  public static partial class DevicesDescription {
    //https://en.wikipedia.org/wiki/Interleave_(disk_caching)

    public static readonly DeviceInfo[] DevicesInfo = {
        // file system subsystem
        new PathDeviceInfo() {
          // Every FSInfo in the table is constructed with the same Device value as the entry that
          // holds it, so keep the two matched when copying an entry. Path is the only
          // PathDeviceInfo entry, and it lists one descriptor, a WinFSInfo.
          Device = Device.Path,
            SectionSchemas = new[] {
              SectionSchemas.Path
            },
            FSInfos = new FSInfo[] {
              new Windows.WindowsFS.WinFSInfo( Device.Path )
            },
        },
        // block device initialization 
        new BlockDeviceInfo( 512 ) {
          Device = Device.Disk,
            SectionSchemas = new[] {
              SectionSchemas.DU, SectionSchemas.CF10, SectionSchemas.CF11, SectionSchemas.CF12
            },
            BadBlockCount = 0,
            BlockCount = 0,
            MaxBlockCount = 0,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.Disk) {
                // The layout figures chain together: UFD blocks 67–300 (67 + 234 = 301), then
                // bitmap blocks 301–369 (301 + 69 = 370), and PreallocatedBlocks 370 is the first
                // block after the bitmap. In every entry except RS11, the XXDPFSInfo and
                // DOS11FSInfo pair carry identical figures. They are separate objects, so an edit
                // to one does not reach the other.
                UFDFirstBlockN = 67, UFDBlocksCount = 234,
                  BitmapFirstBlockN = 301, BitmapsBlocksCount = 69,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 65535, PreallocatedBlocks = 370, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 3,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.Disk) {
                UFDFirstBlockN = 67, UFDBlocksCount = 234,
                  BitmapFirstBlockN = 301, BitmapsBlocksCount = 69,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 65535, PreallocatedBlocks = 370, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 3,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.Disk) {
                BlockSize = 512, BlockCount = 65535,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount = 31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.Disk) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.Disk) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        // record (tape) devices
        new RecordDeviceInfo() {
          Device = Device.Tape,
            SectionSchemas = new[] {
              SectionSchemas.Tape
            },
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.MTDOS11FSInfo(Device.Tape),
              new DEC.FS.PDP11.MTBRU1FSInfo(Device.Tape),
            },
        },
        new RecordDeviceInfo() {
          Device = Device.TU60,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.CAPS11FSInfo(Device.TU60),
            },
        },
        new RecordDeviceInfo() {
          Device = Device.TM11,
            SectionSchemas = new[] {
              SectionSchemas.Tape
            },
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.MTDOS11FSInfo(Device.TM11),
              new DEC.FS.PDP11.MTBRU1FSInfo(Device.TM11),
            },
        },
        // block-type devices
        new BlockDeviceInfo( 512 ) {
          Device = Device.TU56, HasReverseIO = true,
            BadBlockCount = 0,
            BlockCount = 578,
            MaxBlockCount = 578,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.TU56) {
                // TU56 is the only entry with HasReverseIO set. MFD1 64 and MFD2 65 sit just below
                // UFD blocks 66–67, then comes bitmap block 68, and PreallocatedBlocks 69 follows
                // the bitmap. Interleave 5 appears only here and in RK024 and RK035; all other
                // entries use 1. The device BlockCount 578 equals the XXDP, DOS11 and RT11
                // figures.
                UFDFirstBlockN = 66, UFDBlocksCount = 2,
                  BitmapFirstBlockN = 68, BitmapsBlocksCount = 1,
                  MFD1 = 64, MFD2 = 65, BlockSize = 512, BlockCount = 578, PreallocatedBlocks = 69, Interleave = 5,
                  BootBlockN = 0,
                  MonitorFirstBlock = 24,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.TU56) {
                UFDFirstBlockN = 66, UFDBlocksCount = 2,
                  BitmapFirstBlockN = 68, BitmapsBlocksCount = 1,
                  MFD1 = 64, MFD2 = 65, BlockSize = 512, BlockCount = 578, PreallocatedBlocks = 69, Interleave = 5,
                  BootBlockN = 0,
                  MonitorFirstBlock = 24,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.TU56) {
                BlockSize = 512, BlockCount = 578,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=1,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.TU56) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.TU56) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.TU58,
            BadBlockCount = 0,
            BlockCount = 512,
            MaxBlockCount = 512,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.TU58) {
                // UFD blocks 3–18 (3 + 16 = 19) lead into bitmap blocks 19–22, and
                // MonitorFirstBlock 23 is the block after the bitmap. PreallocatedBlocks 51 lies
                // 28 blocks past that. The 512-block device count matches every descriptor here
                // except BRU1FSInfo, which uses uint.MaxValue.
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 19, BitmapsBlocksCount = 4,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 512, PreallocatedBlocks = 51, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 23,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.TU58) {
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 19, BitmapsBlocksCount = 4,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 512, PreallocatedBlocks = 51, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 23,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.TU58) {
                BlockSize = 512, BlockCount = 512,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=1,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.TU58) {
                BlockSize = 512, BlockCount = 512, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.TU58) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 128 ) {
          Device = Device.CPM8,
            ToPhysical = CPM8ToPhysical,
            BadBlockCount = 0,
            BlockCount = 2002,
            MaxBlockCount = 2002,
            FSInfos = new FSInfo[] {
              new DigitalResearch.FS.CPMFSInfo(Device.CPM8) {
                // BlockSize 128 and BlockCount 2002 equal the entry's constructor argument and
                // BlockCount. Boot block 0 is followed by system area blocks 1–51 (1 + 51 = 52),
                // the same 52 leading blocks that CPM8ToPhysical leaves in order. A cluster of 8
                // blocks of 128 spans 1024, which is 32 times DirectoryEntryLength 32.
                BlockSize = 128,
                  BlockCount = 2002,
                  ClusterLengthInBlocks = 8,
                  BootBlockFrom = 0,
                  BootBlockSize = 1,
                  SystemAreaFrom = 1,
                  SystemAreaSize = 51,
                  DirectoryClusterStart = 0,
                  DirectoryClusterEnd = 1,
                  DirectoryEntryLength = 32,
              },
            },
        },
        new BlockDeviceInfo( 128 ) {
          Device = Device.RX01,
            ToPhysical = RX01RX02ToPhysical,
            BadBlockCount = 0,
            BlockCount = 2002,
            MaxBlockCount = 2002,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RX01) {
                // The descriptors use 512-sized blocks over a device declared with 128 and 2002
                // blocks. 494 × 512 = 252928, which is exactly 26 × 128 short of 2002 × 128 =
                // 256256. UFD blocks 3–6 precede bitmap block 7, MonitorFirstBlock 8 follows it,
                // and PreallocatedBlocks 40 is 32 past that.
                UFDFirstBlockN = 3, UFDBlocksCount = 4,
                  BitmapFirstBlockN = 7, BitmapsBlocksCount = 1,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 494, PreallocatedBlocks = 40, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 8,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RX01) {
                UFDFirstBlockN = 3, UFDBlocksCount = 4,
                  BitmapFirstBlockN = 7, BitmapsBlocksCount = 1,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 494, PreallocatedBlocks = 40, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 8,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RX01) {
                BlockSize = 512, BlockCount = 494,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=1,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RX01) {
                BlockSize = 512, BlockCount = 494, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RX01) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 256 ) {
          Device = Device.RX02,
            ToPhysical = RX01RX02ToPhysical,
            BadBlockCount = 0,
            BlockCount = 2002,
            MaxBlockCount = 2002,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RX02) {
                // The same scaling as RX01 applies here at 256: 988 × 512 = 505856 is 26 × 256
                // short of 2002 × 256 = 512512. The layout (UFD 3–18, bitmap 19–22, monitor from
                // 23, PreallocatedBlocks 55) matches RX50 and HX. This entry shares
                // RX01RX02ToPhysical with RX01.
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 19, BitmapsBlocksCount = 4,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 988, PreallocatedBlocks = 55, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 23,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RX02) {
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 19, BitmapsBlocksCount = 4,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 988, PreallocatedBlocks = 55, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 23,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RX02) {
                BlockSize = 512, BlockCount = 988,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RX02) {
                BlockSize = 512, BlockCount = 988, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RX02) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 128 ) {
          Device = Device.R8X01, 
            ToPhysical = RX08ToPhysical2,
            BadBlockCount = 0,
            BlockCount = 2002,
            MaxBlockCount = 2002,
            FSInfos = new FSInfo[] {
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.FD1,
            ToPhysical = FD1ToPhysical,
            BadBlockCount = 0,
            BlockCount = 1242,
            MaxBlockCount = 1242,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.FD1) {
                // BlockCount is written as 1216 + 26 = 1242, the device BlockCount. The two
                // addends are the two ranges that FD1ToPhysical swaps. RT11FSInfo is the only
                // descriptor listed.
                BlockSize = 512, BlockCount = 1216 + 26,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RX50,
            ToPhysical = RX50ToPhysical,
            BadBlockCount = 0,
            BlockCount = 800,
            MaxBlockCount = 800,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RX50) {
                // The RX50, RX50S, R8X50, OSA and OSAH entries all declare 800 blocks. Here every
                // descriptor except BRU1FSInfo also uses 800, and the layout matches RX02 apart
                // from BlockCount.
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 19, BitmapsBlocksCount = 4,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 800, PreallocatedBlocks = 55, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 23,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RX50) {
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 19, BitmapsBlocksCount = 4,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 800, PreallocatedBlocks = 55, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 23,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RX50) {
                BlockSize = 512, BlockCount = 800,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RX50) {
                BlockSize = 512, BlockCount = 800, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RX50) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RX50S,
            ToPhysical = RX50ToPhysicalS,
            BadBlockCount = 0,
            BlockCount = 800,
            MaxBlockCount = 800,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RX50S) {
                // The descriptor figures are identical to the RX50 entry. Only ToPhysical differs:
                // a fixed offset of 10 instead of the permuting RX50ToPhysical.
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 19, BitmapsBlocksCount = 4,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 800, PreallocatedBlocks = 55, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 23,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RX50S) {
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 19, BitmapsBlocksCount = 4,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 800, PreallocatedBlocks = 55, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 23,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RX50S) {
                BlockSize = 512, BlockCount = 800,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RX50S) {
                BlockSize = 512, BlockCount = 800, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RX50S) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.DSRX50,
            ToPhysical = DSRX50ToPhysical,
            BadBlockCount = 0,
            BlockCount = 1600,
            MaxBlockCount = 1600,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.DSRX50) {
                // 1600 = 2 × 800, and 800 is the point where DSRX50ToPhysical switches from the
                // first half to the second. This entry lists no XXDPFSInfo or DOS11FSInfo.
                BlockSize = 512, BlockCount = 1600,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.DSRX50) {
                BlockSize = 512, BlockCount = 1600, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.DSRX50) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.DRX50S,
            ToPhysical = RX50ToPhysicalS,
            BadBlockCount = 0,
            BlockCount = 1600,
            MaxBlockCount = 1600,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.DRX50S) {
                // Reuses RX50ToPhysicalS from the RX50S entry over 1600 blocks. The offset of 10
                // then wraps at the maxBlkNum the caller passes.
                BlockSize = 512, BlockCount = 1600,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.DRX50S2,
            ToPhysical = RX50ToPhysicalS2,
            BadBlockCount = 0,
            BlockCount = 1600,
            MaxBlockCount = 1600,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.DRX50S2) {
                // Identical to DRX50S apart from ToPhysical, which offsets by 20 instead of 10.
                BlockSize = 512, BlockCount = 1600,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.R8X50,
            ToPhysical = RX50ToPhysical,
            BadBlockCount = 0,
            BlockCount = 800,
            MaxBlockCount = 800,
            FSInfos = new FSInfo[] {
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.OSA0,
            ToPhysical = OSA0ToPhysical,
            BadBlockCount = 0,
            BlockCount = 800,
            MaxBlockCount = 800 * 2,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.OSA0) {
                // BlockCount is 800 with MaxBlockCount 800 * 2. OSA0ToPhysical spreads the 800
                // logical blocks over the even groups of 10 in 0–1599, and OSA1 uses the odd
                // groups.
                BlockSize = 512, BlockCount = 800,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.OSA1,
            ToPhysical = OSA1ToPhysical,
            BadBlockCount = 0,
            BlockCount = 800,
            MaxBlockCount = 800 * 2,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.OSA1) {
                // Mirror of OSA0 using the odd groups of 10; the two entries share every other
                // figure.
                BlockSize = 512, BlockCount = 800,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.OSAH0,
            ToPhysical = OSAHToPhysical,
            BadBlockCount = 0,
            BlockCount = 800,
            MaxBlockCount = 800,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.OSAH0) {
                // MaxBlockCount stays at 800 here because OSAHToPhysical keeps results in 0–799
                // for these 800 blocks, unlike OSA0ToPhysical.
                BlockSize = 512, BlockCount = 800,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.OSAH1,
            ToPhysical = OSAHToPhysical,
            BadBlockCount = 0,
            BlockCount = 800,
            MaxBlockCount = 800,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.OSAH1) {
                // Same ToPhysical and figures as OSAH0. The entries differ only in Device, so both
                // map a given logical block to the same physical number.
                BlockSize = 512, BlockCount = 800,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
            },
        },
        new BlockDeviceInfo( 256 ) {
          Device = Device.Apple,
            ToPhysical = AppleToPhysical,
            BadBlockCount = 0,
            BlockCount = 560,
            MaxBlockCount = 560,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.Apple) {
                // Descriptor BlockCount 280 at 512 covers the device exactly: 280 × 512 = 560 ×
                // 256 = 143360. UFD 3–6, bitmap 7, monitor 8 and PreallocatedBlocks 40 repeat the
                // RX01 layout.
                UFDFirstBlockN = 3, UFDBlocksCount = 4,
                  BitmapFirstBlockN = 7, BitmapsBlocksCount = 1,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 280, PreallocatedBlocks = 40, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 8,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.Apple) {
                UFDFirstBlockN = 3, UFDBlocksCount = 4,
                  BitmapFirstBlockN = 7, BitmapsBlocksCount = 1,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 280, PreallocatedBlocks = 40, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 8,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.Apple) {
                BlockSize = 512, BlockCount = 280,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
            },
        },
        new BlockDeviceInfo( 256 ) {
          Device = Device.Apple0,
            ToPhysical = Apple0ToPhysical,
            BadBlockCount = 0,
            BlockCount = 560,
            MaxBlockCount = 560 * 2,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.Apple0) {
                // Declares 560 blocks of 256 but MaxBlockCount 1120, the range AppleToPhysicalC
                // reaches when two such devices interleave. RT11FSInfo sees the same 280 blocks of
                // 512 as the Apple entry.
                BlockSize = 512, BlockCount = 280,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
            },
        },
        new BlockDeviceInfo( 256 ) {
          Device = Device.Apple1,
            ToPhysical = Apple1ToPhysical,
            BadBlockCount = 0,
            BlockCount = 560,
            MaxBlockCount = 560 * 2,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.Apple1) {
                // Same figures as Apple0. Passing dev 1 through Apple1ToPhysical places its blocks
                // in the odd groups of 16.
                BlockSize = 512, BlockCount = 280,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
            },
        },
        new BlockDeviceInfo( 128 ) {
          Device = Device.RS11,
            BadBlockCount = 0,
            BlockCount = 4096,
            MaxBlockCount = 4096,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RS11) {
                // XXDPFSInfo and DOS11FSInfo use BlockSize 128 and 4096 blocks, the entry's own
                // figures. RT11FSInfo covers the same total as 1024 × 512 = 4096 × 128 = 524288.
                // MFD1 1 and MFD2 3 precede bitmap blocks 4–8 (4 + 5 = 9), and the UFD occupies
                // 9–13. The two descriptors differ only in PreallocatedBlocks: 128 for XXDP and
                // 560 for DOS11.
                UFDFirstBlockN = 9, UFDBlocksCount = 5,
                  BitmapFirstBlockN = 4, BitmapsBlocksCount = 5,
                  MFD1 = 1, MFD2 = 3, BlockSize = 128, BlockCount = 4096, PreallocatedBlocks = 128, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 10,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RS11) {
                UFDFirstBlockN = 9, UFDBlocksCount = 5,
                  BitmapFirstBlockN = 4, BitmapsBlocksCount = 5,
                  MFD1 = 1, MFD2 = 3, BlockSize = 128, BlockCount = 4096, PreallocatedBlocks = 560, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 10,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RS11) {
                BlockSize = 512, BlockCount = 1024,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RS11) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RS11) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 64 ) {
          Device = Device.RS64,
            BadBlockCount = 0,
            BlockCount = 2048,
            MaxBlockCount = 2048,
            FSInfos = new FSInfo[] {
            },
        },
        new BlockDeviceInfo( 128 ) {
          Device = Device.RS03,
            BadBlockCount = 0,
            BlockCount = 4096,
            MaxBlockCount = 4096,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RS03) {
                // UFD 3–6, then bitmap 7–8 (7 + 2 = 9), then MonitorFirstBlock 9, with
                // PreallocatedBlocks 41 lying 32 past it. The descriptors count 989 blocks of 512
                // against a device of 4096 blocks declared with 128.
                UFDFirstBlockN = 3, UFDBlocksCount = 4,
                  BitmapFirstBlockN = 7, BitmapsBlocksCount = 2,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 989, PreallocatedBlocks = 41, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 9,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RS03) {
                UFDFirstBlockN = 3, UFDBlocksCount = 4,
                  BitmapFirstBlockN = 7, BitmapsBlocksCount = 2,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 989, PreallocatedBlocks = 41, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 9,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RS03) {
                BlockSize = 512, BlockCount = 989,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RS03) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RS03) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 256 ) {
          Device = Device.RS04,
            BadBlockCount = 0,
            BlockCount = 4096,
            MaxBlockCount = 4096,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RS04) {
                // Descriptor figures are identical to RS03, although this entry's constructor
                // argument is 256 rather than 128. The descriptors therefore cover the same 989
                // blocks of 512 on both devices.
                UFDFirstBlockN = 3, UFDBlocksCount = 4,
                  BitmapFirstBlockN = 7, BitmapsBlocksCount = 2,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 989, PreallocatedBlocks = 41, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 9,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RS04) {
                UFDFirstBlockN = 3, UFDBlocksCount = 4,
                  BitmapFirstBlockN = 7, BitmapsBlocksCount = 2,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 989, PreallocatedBlocks = 41, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 9,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RS04) {
                BlockSize = 512, BlockCount = 989,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=4,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RS04) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RS04) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 256 ) {
          Device = Device.RK024,
            BadBlockCount = 0,
            BlockCount = 4800,
            MaxBlockCount = 4800 + 72,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RK024) {
                // Unlike most entries, the bitmap sits at the end: blocks 4795–4799 end exactly at
                // BlockCount 4800, with MFD2 4794 just below them. UFD blocks 3–18 follow MFD1.
                // PreallocatedBlocks 69 and MonitorFirstBlock 24 repeat the TU56 values.
                // MaxBlockCount is 4800 + 72 = 4872.
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 4795, BitmapsBlocksCount = 5,
                  MFD1 = 1, MFD2 = 4794, BlockSize = 512, BlockCount = 4800, PreallocatedBlocks = 69, Interleave = 5,
                  BootBlockN = 0,
                  MonitorFirstBlock = 24,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RK024) {
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 4795, BitmapsBlocksCount = 5,
                  MFD1 = 1, MFD2 = 4794, BlockSize = 512, BlockCount = 4800, PreallocatedBlocks = 69, Interleave = 5,
                  BootBlockN = 0,
                  MonitorFirstBlock = 24,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RK024) {
                BlockSize = 512, BlockCount = 4800,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=16,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RK024) {
                BlockSize = 512, BlockCount = 4800, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RK024) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RK035,
            BadBlockCount = 0,
            BlockCount = 4800,
            MaxBlockCount = 4800 + 72,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RK035) {
                // Same descriptor figures as RK024; the entry differs only in its constructor
                // argument, 512 instead of 256.
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 4795, BitmapsBlocksCount = 5,
                  MFD1 = 1, MFD2 = 4794, BlockSize = 512, BlockCount = 4800, PreallocatedBlocks = 69, Interleave = 5,
                  BootBlockN = 0,
                  MonitorFirstBlock = 24,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RK035) {
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 4795, BitmapsBlocksCount = 5,
                  MFD1 = 1, MFD2 = 4794, BlockSize = 512, BlockCount = 4800, PreallocatedBlocks = 69, Interleave = 5,
                  BootBlockN = 0,
                  MonitorFirstBlock = 24,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RK035) {
                BlockSize = 512, BlockCount = 4800,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=16,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RK035) {
                BlockSize = 512, BlockCount = 4800, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RK035) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 256 ) {
          Device = Device.RL01,
            BadBlockCount = 20,
            BlockCount = 20440,
            MaxBlockCount = 20480,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RL01) {
                // MFD2 is -1 here, as in every RL, RK06, RK07, RM023 and RM05 entry. Bitmap blocks
                // 2–23 (2 + 22 = 24) lead into UFD blocks 24–169 (24 + 146 = 170 =
                // MonitorFirstBlock), and PreallocatedBlocks 200 is 30 past the monitor start. The
                // device's 20480 − 20440 = 40 blocks beyond BlockCount are twice BadBlockCount 20.
                UFDFirstBlockN = 24, UFDBlocksCount = 146,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 22,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 10200, PreallocatedBlocks = 200, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 170,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RL01) {
                UFDFirstBlockN = 24, UFDBlocksCount = 146,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 22,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 10200, PreallocatedBlocks = 200, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 170,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RL01) {
                BlockSize = 512, BlockCount = 10225,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=16,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RL01) {
                BlockSize = 512, BlockCount = 10225, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RL01) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 256 ) {
          Device = Device.RL02,
            BadBlockCount = 20,
            BlockCount = 40920,
            MaxBlockCount = 40960,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RL02) {
                // Layout identical to RL01. Only BlockCount changes: 20460 for XXDP and DOS11 and
                // 20465 for RT11 and ODS1, against 40920 usable of 40960 device blocks.
                UFDFirstBlockN = 24, UFDBlocksCount = 146,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 22,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 20460, PreallocatedBlocks = 200, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 170,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RL02) {
                UFDFirstBlockN = 24, UFDBlocksCount = 146,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 22,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 20460, PreallocatedBlocks = 200, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 170,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RL02) {
                BlockSize = 512, BlockCount = 20465,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=16,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RL02) {
                BlockSize = 512, BlockCount = 20465, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RL02) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 256 ) {
          Device = Device.RL02v2,
            BadBlockCount = 20,
            BlockCount = 40920,
            MaxBlockCount = 40960,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RL02v2) {
                // Differs from RL02 only in MonitorFirstBlock 189 and PreallocatedBlocks 202, and
                // lists just the XXDP and DOS11 descriptors.
                UFDFirstBlockN = 24, UFDBlocksCount = 146,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 22,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 20460, PreallocatedBlocks = 202, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 189,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RL02v2) {
                UFDFirstBlockN = 24, UFDBlocksCount = 146,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 22,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 20460, PreallocatedBlocks = 202, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 189,
              },
            },
        },
        new BlockDeviceInfo( 256 ) {
          Device = Device.RL02v3,
            BadBlockCount = 20,
            BlockCount = 40920,
            MaxBlockCount = 40960,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RL02v3) {
                // Keeps RL02's MonitorFirstBlock 170 but sets PreallocatedBlocks 203, again with
                // only the XXDP and DOS11 descriptors.
                UFDFirstBlockN = 24, UFDBlocksCount = 146,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 22,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 20460, PreallocatedBlocks = 203, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 170,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RL02v3) {
                UFDFirstBlockN = 24, UFDBlocksCount = 146,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 22,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 20460, PreallocatedBlocks = 203, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 170,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RK06,
            BadBlockCount = 0,
            BlockCount = 27104,
            MaxBlockCount = 27126,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RK06) {
                // Bitmap blocks 2–30 (2 + 29 = 31) precede UFD blocks 31–126 (31 + 96 = 127 =
                // MonitorFirstBlock), and PreallocatedBlocks 157 is 30 past that. RK06 and RK07
                // are the only entries whose RT11 and ODS1 descriptors reserve 32 replaceable bad
                // blocks. MaxBlockCount exceeds BlockCount by 22.
                UFDFirstBlockN = 31, UFDBlocksCount = 96,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 29,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 27104, PreallocatedBlocks = 157, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 127,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RK06) {
                UFDFirstBlockN = 31, UFDBlocksCount = 96,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 29,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 27104, PreallocatedBlocks = 157, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 127,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RK06) {
                BlockSize = 512, BlockCount = 27104,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 32, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RK06) {
                BlockSize = 512, BlockCount = 27104, replacable_bad_blocks = 32,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RK06) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RK07,
            BadBlockCount = 0,
            BlockCount = 53768,
            MaxBlockCount = 53790,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RK07) {
                // Same layout as RK06 with 53768 blocks; 53790 − 53768 again leaves 22 blocks
                // beyond BlockCount.
                UFDFirstBlockN = 31, UFDBlocksCount = 96,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 29,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 53768, PreallocatedBlocks = 157, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 127,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RK07) {
                UFDFirstBlockN = 31, UFDBlocksCount = 96,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 29,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 53768, PreallocatedBlocks = 157, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 127,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RK07) {
                BlockSize = 512, BlockCount = 53768,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 32, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RK07) {
                BlockSize = 512, BlockCount = 53768, replacable_bad_blocks = 32,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RK07) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RP02,
            BadBlockCount = 0,
            BlockCount = 40000,
            MaxBlockCount = 40600,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RP02) {
                // The XXDP, DOS11 and RT11 descriptors set BlockCount -1 here and in RP03, while
                // ODS1 and BRU1 use uint.MaxValue. UFD blocks 3–172 (3 + 170 = 173) are followed
                // by bitmap blocks 173–174. MonitorFirstBlock is 223 and PreallocatedBlocks is
                // 255.
                UFDFirstBlockN = 3, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 173, BitmapsBlocksCount = 2,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = -1, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 223,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RP02) {
                UFDFirstBlockN = 3, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 173, BitmapsBlocksCount = 2,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = -1, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 223,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RP02) {
                BlockSize = 512, BlockCount = -1,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RP02) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RP02) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RP03,
            BadBlockCount = 0,
            BlockCount = 80000,
            MaxBlockCount = 81200,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RP03) {
                // Descriptor figures equal RP02's; the device doubles to 80000 blocks with
                // MaxBlockCount 81200.
                UFDFirstBlockN = 3, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 173, BitmapsBlocksCount = 2,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = -1, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 223,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RP03) {
                UFDFirstBlockN = 3, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 173, BitmapsBlocksCount = 2,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = -1, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 223,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RP03) {
                BlockSize = 512, BlockCount = -1,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RP03) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RP03) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RP04,
            BadBlockCount = 0,
            BlockCount = 171798,
            MaxBlockCount = 171798,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RP04) {
                // Here the bitmap grows to 50 blocks, 173–222, ending at MonitorFirstBlock 223,
                // and PreallocatedBlocks 255 is 32 past it. The XXDP and DOS11 descriptors stop at
                // 48000 and RT11 at 65535, well under the device's 171798 blocks.
                UFDFirstBlockN = 3, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 173, BitmapsBlocksCount = 50,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 48000, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 223,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RP04) {
                UFDFirstBlockN = 3, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 173, BitmapsBlocksCount = 50,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 48000, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 223,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RP04) {
                BlockSize = 512, BlockCount = 65535,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RP04) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RP04) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RP05,
            BadBlockCount = 0,
            BlockCount = 171798,
            MaxBlockCount = 171798,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RP05) {
                // Same figures as RP04, device size included.
                UFDFirstBlockN = 3, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 173, BitmapsBlocksCount = 50,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 48000, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 223,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RP05) {
                UFDFirstBlockN = 3, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 173, BitmapsBlocksCount = 50,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 48000, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 223,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RP05) {
                BlockSize = 512, BlockCount = 65535,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RP05) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RP05) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RP06,
            BadBlockCount = 0,
            BlockCount = 340670,
            MaxBlockCount = 340670,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RP06) {
                // Same descriptors as RP04 and RP05, on a 340670-block device.
                UFDFirstBlockN = 3, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 173, BitmapsBlocksCount = 50,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 48000, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 223,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RP06) {
                UFDFirstBlockN = 3, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 173, BitmapsBlocksCount = 50,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 48000, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 223,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RP06) {
                BlockSize = 512, BlockCount = 65535,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RP06) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RP06) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RM023,
            BadBlockCount = 0,
            BlockCount = 131680,
            MaxBlockCount = 131680,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RM023) {
                // Bitmap blocks 2–51 (2 + 50 = 52) come before UFD blocks 52–221 (52 + 170 = 222 =
                // MonitorFirstBlock), and PreallocatedBlocks 255 is 33 past the monitor start. The
                // UFD and bitmap sizes equal the RP04 ones, placed in reverse order.
                UFDFirstBlockN = 52, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 50,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 48000, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 222,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RM023) {
                UFDFirstBlockN = 52, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 50,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 48000, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 222,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RM023) {
                BlockSize = 512, BlockCount = 65535,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RM023) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RM023) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RM05,
            BadBlockCount = 0,
            BlockCount = 500384,
            MaxBlockCount = 500384,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.RM05) {
                // Same descriptors as RM023, on a 500384-block device.
                UFDFirstBlockN = 52, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 50,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 48000, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 222,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.RM05) {
                UFDFirstBlockN = 52, UFDBlocksCount = 170,
                  BitmapFirstBlockN = 2, BitmapsBlocksCount = 50,
                  MFD1 = 1, MFD2 = -1, BlockSize = 512, BlockCount = 48000, PreallocatedBlocks = 255, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 222,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.RM05) {
                BlockSize = 512, BlockCount = 65535,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RM05) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RM05) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.DU,
            SectionSchemas = new[] {
              SectionSchemas.DU
            },
            BadBlockCount = 0,
            BlockCount = 0,
            MaxBlockCount = 0,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.DU) {
                // Uses the Disk entry's UFD and bitmap sizes shifted 32 blocks lower: UFD 35–268
                // instead of 67–300, and bitmap 269–337 instead of 301–369. MonitorFirstBlock 3
                // plus PreallocatedBlocks 32 gives 35, the UFD start. BlockCount is 0 in these
                // descriptors, as in the entry, and no ODS1FSInfo is listed.
                UFDFirstBlockN = 35, UFDBlocksCount = 234,
                  BitmapFirstBlockN = 269, BitmapsBlocksCount = 69,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 0, PreallocatedBlocks = 32, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 3,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.DU) {
                UFDFirstBlockN = 35, UFDBlocksCount = 234,
                  BitmapFirstBlockN = 269, BitmapsBlocksCount = 69,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 0, PreallocatedBlocks = 32, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 3,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.DU) {
                BlockSize = 512, BlockCount = 65535,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.DU) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.RD,
            ToPhysical = RDToPhysical,
            BadBlockCount = 0,
            BlockCount = 0,
            MaxBlockCount = 0,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.RD) {
                // RDToPhysical shifts each block up by one modulo maxBlkNum. The device counts are
                // 0, and the RT11 descriptor assumes 65535.
                BlockSize = 512, BlockCount = 65535,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.RD) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.RD) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.HX,
            SectionSchemas = new[] {
              SectionSchemas.DU
            },
            BadBlockCount = 0,
            BlockCount = 0,
            MaxBlockCount = 0,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.XXDPFSInfo(Device.HX) {
                // HX shares SectionSchemas.DU with the DU and Disk entries. Its XXDP and DOS11
                // figures follow the RX02 and RX50 layout, but with 1600 blocks.
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 19, BitmapsBlocksCount = 4,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 1600, PreallocatedBlocks = 55, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 23,
              },
              new DEC.FS.PDP11.DOS11FSInfo(Device.HX) {
                UFDFirstBlockN = 3, UFDBlocksCount = 16,
                  BitmapFirstBlockN = 19, BitmapsBlocksCount = 4,
                  MFD1 = 1, MFD2 = 2, BlockSize = 512, BlockCount = 1600, PreallocatedBlocks = 55, Interleave = 1,
                  BootBlockN = 0,
                  MonitorFirstBlock = 23,
              },
              new DEC.FS.PDP11.RT11FSInfo(Device.HX) {
                BlockSize = 512, BlockCount = 65535,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount =31,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.DWK,
            ToPhysical = DWKToPhysical,
            BadBlockCount = 0,
            BlockCount = 0,
            MaxBlockCount = 0,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.DWK) {
                // DWKToPhysical rotates blocks within groups of 16. As with RD and DU, the device
                // counts are 0.
                BlockSize = 512, BlockCount = 65535,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.DWK) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.DWK) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
        new BlockDeviceInfo( 512 ) {
          Device = Device.MY,
            BadBlockCount = 0,
            BlockCount = 1600,
            MaxBlockCount = 1600,
            FSInfos = new FSInfo[] {
              new DEC.FS.PDP11.RT11FSInfo(Device.MY) {
                // No ToPhysical is set, as with the Disk, TU56, TU58, RS, RK, RL, RP, RM, DU and
                // HX entries. The RT11 descriptor uses 31 directory segments for 1600 blocks,
                // where DSRX50, DRX50S and DRX50S2 use 4.
                BlockSize = 512, BlockCount = 1600,
                  FirstDirectoryBlockN = 6, ReplacableBadBlocks = 0, DirectorySegmentCount=31,
              },
              new DEC.FS.PDP11.ODS1FSInfo(Device.MY) {
                BlockSize = 512, BlockCount = 1600, replacable_bad_blocks = 0,
              },
              new DEC.FS.PDP11.BRU1FSInfo(Device.MY) {
                BlockSize = 512, BlockCount = uint.MaxValue, replacable_bad_blocks = 0,
              },
            },
        },
      };

    /// <summary>
    /// Maps blocks in groups of 26: t = blkNum / 26 picks the group and d = blkNum % 26 the
    /// position, and the group itself never moves. Like every mapping here, it takes (blkNum,
    /// maxBlkNum) and returns a long, the shape that lets the method group be assigned to
    /// ToPhysical in the table. A negative blkNum gives negative t and d, because C# division
    /// truncates toward zero.
    /// </summary>
    public static long CPM8ToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 26,
        d = blkNum % 26;
      // Groups 0 and 1, blocks 0 through 51, keep their order; positions are permuted only from
      // group 2 on.
      if (t >= 2) {
        // d * 6 % 26 sends positions 0–12 to the even offsets 0, 6, 12, 18, 24, 4, 10 and so on.
        // Since 13 × 6 = 78 is a multiple of 26, positions 13–25 hit the same evens, and d / 13
        // adds 1 so they land on odd offsets; all 26 results are distinct. Example: blkNum 66
        // gives t = 2 and d = 14; 84 % 26 = 6, plus 1 gives 7, so the result is 59.
        d = checked(d * 6 % 26 + d / 13);
      }
      // checked turns any overflow into an OverflowException rather than a wrapped value, here and
      // in the other mappings.
      return checked(t * 26 + d);
    }

    /// <summary>
    /// Used by both the RX01 and RX02 entries. Doubles the position within a group of 26, rotates
    /// it by 6 per group, and moves each group up one place, with the last of 77 groups wrapping to
    /// group 0; 77 × 26 = 2002, the BlockCount of both entries. Example: blkNum 0 maps to 26, 13 to
    /// 27, 26 to 58, and 2001 (t = 76, position 25) to (51 + 456) % 26 = 13.
    /// </summary>
    public static long RX01RX02ToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 26,
        d = (blkNum % 26) << 1;
      // Doubling sends positions 0–12 to 0, 2, …, 24. Positions 13–25 give 26–50, and the extra 1
      // makes them 27–51, which are 1, 3, …, 25 modulo 26, so every position in a group gets a
      // distinct result.
      if (d >= 26) {
        d = checked(d + 1);
      }

      // Adding 6 × t rotates the pattern by 6 more for each later group before reducing modulo 26;
      // for t = 1, position 0 lands on 6.
      long
        c = checked(d + 6 * t) % 26;
      t = checked(t + 1);
      // % 77 sends group 76 to group 0, so the 77 groups rotate within 2002 blocks instead of
      // running past them.
      t %= 77;
      return checked(t * 26 + c);
    }

    /// <summary>
    /// Triples the position within a group of 26, with no per-group rotation, and moves each group
    /// up one place modulo 77. Example: blkNum 1 gives d = 3 and the result 29; blkNum 9 gives 27,
    /// plus 1 is 28, so c = 2 and the result is 28.
    /// </summary>
    public static long RX08ToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 26,
        d = checked((blkNum % 26) * 3);
      // Positions from 9 on triple to 27 or more and get 1 added before the % 26 below.
      if (d >= 26) {
        d = checked(d + 1);
      }

      long
        c = d % 26;
      // The group shift and wrap happen in one expression: (t + 1) % 77 times 26, plus c. blkNum
      // 2001 has t = 76, d = 75 + 1 = 76, and lands on 24 in group 0.
      return checked((t + 1) % 77 * 26 + c);
    }

    /// <summary>
    /// Used by the R8X01 entry. Triples the position, then, like RX01RX02ToPhysical, adds 6 per
    /// group and moves groups up one modulo 77. Because 3 and 26 share no factor, r × 3 % 26 gives
    /// each of 0–25 exactly once per group. Example: blkNum 9 gives d = 27, c = 1 and the result
    /// 27; blkNum 27 gives t = 1, d = 3, c = 9 and the result 61.
    /// </summary>
    public static long RX08ToPhysical2(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 26,
        d = checked((blkNum % 26) * 3);

      // Unlike RX08ToPhysical there is no +1 step for d ≥ 26; the reduction modulo 26 alone keeps
      // c in 0–25.
      long c = checked(d + 6 * t) % 26;
      t = checked(t + 1);
      // % 77 sends the last group, t = 76, to group 0, as in RX01RX02ToPhysical.
      t %= 77;
      return checked(t * 26 + c);
    }

    /// <summary>
    /// Used by the FD1 entry, whose 1242 blocks split as 1216 + 26. Logical blocks 0–1215 land on
    /// physical 26–1241, and logical 1216–1241 land on physical 0–25, so the two ranges swap ends.
    /// </summary>
    public static long FD1ToPhysical(long blkNum, long maxBlkNum) {
      long
        r = blkNum;
      // Blocks below 1216 are handled in groups of 16: t = blkNum / 16 runs 0–75, and the position
      // is rotated by 4 × t modulo 16, which keeps it in 0–15 and distinct within each group.
      if (blkNum < 1216) {
        long
          t = blkNum / 16,
          d = checked(blkNum % 16 + 4 * t) % 16;
        // The offset of 26 lifts results above the low physical range. Example: blkNum 17 gives t
        // = 1 and d = (1 + 4) % 16 = 5, so the result is 26 + 16 + 5 = 47; blkNum 0 gives 26.
        r = checked(26 + t * 16 + d);
      }
      else {
        // Blocks from 1216 up are shifted down by 1216 with no permutation, so 1216 maps to 0 and
        // 1241 to 25.
        r = checked(r - 1216);
      }

      return r;
    }

    /// <summary>
    /// Used by the RX50 and R8X50 entries. Works in groups of 10: doubles the position, pushes
    /// positions 5–9 onto odd values, rotates by 2 per group and moves each group up one modulo 80;
    /// 80 × 10 = 800, the BlockCount of both entries. Example: blkNum 0 maps to 10, 5 to 11 and 10
    /// to 22.
    /// </summary>
    public static long RX50ToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 10,
        d = (blkNum % 10) << 1;
      // Positions 0–4 become 0, 2, 4, 6, 8. Positions 5–9 become 10–18 and then 11–19, that is 1,
      // 3, 5, 7, 9 after the % 10 below, so a group's ten positions stay distinct.
      if (d >= 10) {
        d = checked(d + 1);
      }

      // 2 × t shifts the pattern two places per group; with t = 1, position 0 lands on 2.
      long
        c = checked(d + 2 * t) % 10;
      t = checked(t + 1);
      // Group 79 wraps to group 0. That is why blkNum 799 (t = 79, position 9, d = 19, c = (19 +
      // 158) % 10 = 7) ends at physical 7.
      t %= 80;
      return checked(t * 10 + c);
    }

    /// <summary>
    /// Used by the DSRX50 entry with 1600 blocks. t = blkNum / 800 selects the first or second
    /// 800-block half, and each half is mapped the way RX50ToPhysical maps its blocks. The shifted
    /// group index c is then doubled and t added, so the first half fills the even groups of 10 and
    /// the second half the odd ones.
    /// </summary>
    public static long DSRX50ToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 800;
      // From here blkNum is the offset within its half, 0–799 for inputs below 1600.
      blkNum %= 800;
      long
        c = blkNum / 10,
        d = (blkNum % 10) << 1;
      // Same doubling and +1 step as RX50ToPhysical: positions 5–9 land on odd values after % 10.
      if (d >= 10) {
        d = checked(d + 1);
      }

      // e is the position, rotated by 2 per group.
      long
        e = checked(d + 2 * c) % 10;
      c = checked(c + 1);
      // The group moves up one, and group 79 wraps to 0.
      c %= 80;
      // Example: blkNum 0 gives (1 × 2 + 0) × 10 = 20, and blkNum 800 gives (1 × 2 + 1) × 10 = 30.
      // blkNum 1599 (t = 1, offset 799) gives (0 × 2 + 1) × 10 + 7 = 17.
      return checked(((c * 2) + t) * 10 + e);
    }

    /// <summary>
    /// Used by the RX50S and DRX50S entries: a plain offset of 10 blocks, wrapping at maxBlkNum,
    /// with no permutation. With maxBlkNum 800, blkNum 0 maps to 10 and 795 maps to 805 % 800 = 5.
    /// maxBlkNum must be nonzero, since % by zero throws DivideByZeroException; checked covers only
    /// the addition.
    /// </summary>
    public static long RX50ToPhysicalS(long blkNum, long maxBlkNum) {
      return checked(blkNum + 10) % maxBlkNum;
    }
    /// <summary>
    /// Same as RX50ToPhysicalS with an offset of 20, used by DRX50S2. With maxBlkNum 1600, blkNum
    /// 1590 maps to 1610 % 1600 = 10.
    /// </summary>
    public static long RX50ToPhysicalS2(long blkNum, long maxBlkNum) {
      return checked(blkNum + 20) % maxBlkNum;
    }

    /// <summary>
    /// Fixes dev at 0, so OSAToPhysicalC places every block in an even group of 10.
    /// </summary>
    public static long OSA0ToPhysical(long blkNum, long maxBlkNum) {
      return OSAToPhysicalC(0, blkNum, maxBlkNum);
    }

    /// <summary>
    /// Fixes dev at 1, the odd groups of 10. Because dev is fixed per entry, the OSA0 and OSA1
    /// entries map onto disjoint physical groups within the 1600 blocks of their MaxBlockCount.
    /// </summary>
    public static long OSA1ToPhysical(long blkNum, long maxBlkNum) {
      return OSAToPhysicalC(1, blkNum, maxBlkNum);
    }

    /// <summary>
    /// Shared body of OSA0ToPhysical and OSA1ToPhysical. Its position arithmetic matches
    /// RX50ToPhysical. The difference is the last line, where the shifted group index is doubled
    /// and dev added, interleaving two 800-block devices group by group. Results span 0–1599 for
    /// blkNum 0–799 and dev 0 or 1.
    /// </summary>
    public static long OSAToPhysicalC(long dev, long blkNum, long maxBlkNum) {
      long
        t = blkNum / 10,
        d = (blkNum % 10) << 1;
      if (d >= 10) {
        // As in RX50ToPhysical, positions 5–9 become odd values after the % 10.
        d = checked(d + 1);
      }

      long
        c = checked(d + 2 * t) % 10;
      t = checked(t + 1);
      t %= 80;
      // Example: blkNum 0 gives t = 1 and returns 20 for dev 0 or 30 for dev 1. blkNum 799 gives t
      // = 0 after the wrap and returns 7 or 17.
      return checked((t * 2 + dev) * 10 + c);
    }

    /// <summary>
    /// Used by both OSAH0 and OSAH1. Computes the position in one expression, (2t mod 10 + 2d) mod
    /// 10, then adds 1 for positions 5–9. For blkNum 0–799 this gives the same results as
    /// RX50ToPhysical; for example, both map 5 to 11 and 13 to 28.
    /// </summary>
    public static long OSAHToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 10,
        d = blkNum % 10,
        c = checked(t * 2 % 10 + d * 2) % 10;
      // At this point c is even and at most 8, so adding 1 for positions 5–9 gives an odd value no
      // higher than 9 without another % 10. Example: blkNum 5 gives c = 10 % 10 = 0, then 1, and
      // the result is 11.
      if (((blkNum % 10) >= 5)) {
        c = checked(c + 1);
      }

      t = checked(t + 1);
      // Resets the group to 0 only once it passes 79. For inputs below 800 this equals % 80. For
      // blkNum 810 (t + 1 = 82), though, the group becomes 0 here, while RX50ToPhysical's % 80
      // gives 2.
      if ((t > 79)) {
        t = 0;
      }

      return checked(t * 10 + c);
    }

    /// <summary>
    /// Used by the Apple entry: 560 blocks in 35 groups of 16. The position s is tripled and
    /// rotated by 4 × (t % 4) modulo 16; since 3 and 16 share no factor, each group's 16 positions
    /// stay distinct. The group moves up one, and group 34 wraps to 0.
    /// </summary>
    public static long AppleToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 16,
        s = blkNum % 16;
      // Example: blkNum 1 gives 16 + 3 = 19, and blkNum 16 (t = 1, s = 0) gives 32 + 4 = 36.
      // blkNum 559 (t = 34, s = 15) lands in group 0 at (8 + 45) % 16 = 5.
      return checked((t + 1) % 35 * 16 + (4 * (t % 4) + s * 3) % 16);
    }

    /// <summary>
    /// For the Apple0 entry: dev 0 places every block in an even group of 16 through
    /// AppleToPhysicalC.
    /// </summary>
    public static long Apple0ToPhysical(long blkNum, long maxBlkNum) {
      return AppleToPhysicalC(0, blkNum, maxBlkNum);
    }

    /// <summary>
    /// For the Apple1 entry: dev 1 selects the odd groups of 16.
    /// </summary>
    public static long Apple1ToPhysical(long blkNum, long maxBlkNum) {
      return AppleToPhysicalC(1, blkNum, maxBlkNum);
    }

    /// <summary>
    /// Same position arithmetic as AppleToPhysical. The shifted group index is doubled and dev
    /// added, so two 560-block devices interleave group by group in a 1120-block range, matching
    /// MaxBlockCount 560 * 2 in both entries.
    /// </summary>
    public static long AppleToPhysicalC(long dev, long blkNum, long maxBlkNum) {
      long
        t = blkNum / 16,
        s = blkNum % 16;
      // Example: blkNum 0 returns (2 + 0) × 16 = 32 for dev 0 and 48 for dev 1; blkNum 559 returns
      // 5 or 21.
      return checked(((t + 1) % 35 * 2 + dev) * 16 + (4 * (t % 4) + s * 3) % 16);
    }

    /// <summary>
    /// Used by the RD entry: shifts every block up by one and wraps at maxBlkNum, so with maxBlkNum
    /// 100, block 99 maps to 0. maxBlkNum must be nonzero, as % by zero throws
    /// DivideByZeroException.
    /// </summary>
    public static long RDToPhysical(long blkNum, long maxBlkNum) {
      return checked(blkNum + 1) % maxBlkNum;
    }

    /// <summary>
    /// Used by the DWK entry: rotates each block one place within its group of 16 and never leaves
    /// the group. So blkNum 0 maps to 1, 14 to 15, 15 wraps to 0 and 31 to 16. Unlike RDToPhysical,
    /// the wrap happens per group, not at maxBlkNum.
    /// </summary>
    public static long DWKToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 16,
        s = checked(blkNum % 16 + 1) % 16;
      return checked(t * 16 + s);
    }
  }
}
