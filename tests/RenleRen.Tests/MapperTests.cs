/*
 * Checks that on-disk structures from RT-11, ODS-1 and DOS-11 sample images read the same through
 * both mapping styles, the types built straight on a byte array and the _S types built on
 * MappedToByteArray, and that the mapper writes defaults and checksums. Blocks slices whole
 * 512-byte blocks from a sample file, so each structure is read from its own block. Small classes
 * declared here drive the checksum update, a length found through nested fields, and a three-byte
 * field.
 */
using Ru.RenleRen.DEC.OS.PDP11.DOS11;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;
using Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;
using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays.Attributes;

namespace RenleRen.Tests;

public class MapperTests
{
    // блоки образа диска из samples (блоки по 512 байт в логическом порядке)
    private static SmartArray<byte> Blocks(string sample, int first, int count)
    {
        byte[] image = File.ReadAllBytes(Samples.Path(sample));
        // The range end is exclusive: first 6 and count 2 give bytes 3072 up to 4096.
        return new SmartArray<byte>(image[(first * 512)..((first + count) * 512)]);
    }

    private static SmartArray<byte> Rt11Blocks(int first, int count) => Blocks("rt11-disk-494.dsk", first, count);

    [Fact]
    public void HomeBlockMapsBothWays()
    {
        var data = Rt11Blocks(1, 1);
        var read = new HomeBlock(data);
        var mapped = new HomeBlock_S(new MappedToByteArray(data));
        // Both readers must agree field by field on the same block; names keep trailing padding,
        // so they are trimmed before the compare.
        Assert.Equal((1, 6, "V3A", "RT11A", "DECRT11A"), (read.ClusterSize, read.DirectoryFirstBlockNumber, read.SystemVersion, read.VolumeID!.Trim(), read.SystemID!.Trim()));
        Assert.Equal((1, 6, "V3A", "RT11A", "DECRT11A"), (mapped.ClusterSize, mapped.DirectoryFirstBlockNumber, mapped.SystemVersion, mapped.VolumeID!.Trim(), mapped.SystemID!.Trim()));
        // The plain type gives an array and the mapped one a list, hence Length against Count.
        Assert.Equal(65, read.BadBlockReplacementTable.Length);
        Assert.Equal(65, mapped.BadBlockReplacementTable!.Count);
    }

    [Fact]
    public void NewHomeBlockGetsDefaultsAndValidCheckSum()
    {
        var bytes = new SmartArray<byte>(512);
        // Initialize fills a zeroed block and sets its checksum; reading it back with the plain
        // type checks that both styles share one layout, and V05, unlike the sample's V3A, shows
        // the values come from Initialize.
        new HomeBlock_S(new MappedToByteArray(bytes)).Initialize();
        var read = new HomeBlock(bytes);
        Assert.Equal((1, 6, "V05", "RT11A", "DECRT11A"), (read.ClusterSize, read.DirectoryFirstBlockNumber, read.SystemVersion, read.VolumeID!.Trim(), read.SystemID!.Trim()));
        Assert.True(read.IsCheckSumValid);
    }

    [Fact]
    public void DirectorySegmentMapsEntries()
    {
        // The home block above names 6 as the first directory block, so these two blocks hold the
        // start of the directory.
        var data = Rt11Blocks(6, 2);
        // The header reports one segment in total, and index 1 reaches it, so segments are counted
        // from 1.
        var segment = new DirectorySegments(data)[1];
        Assert.Equal((1, 0, 1, 0, 8), (segment.DirectoryHeader.TotalNumberOfSegments, segment.DirectoryHeader.NextSegment, segment.DirectoryHeader.HighestExtent, segment.DirectoryHeader.ExtraBytesPerEntry, segment.DirectoryHeader.StartDataBlock));
        Assert.Equal((F_ESTAT.E_PERM, "SWAP", "SYS", 24), (segment.DirectoryEntries[0].Status, segment.DirectoryEntries[0].Name, segment.DirectoryEntries[0].Extension, (int)segment.DirectoryEntries[0].FileSize));
        Assert.Equal("DXMNSJ.SYS", segment.DirectoryEntries[1].Name + "." + segment.DirectoryEntries[1].Extension);

        // The mapped entries keep padding in Name and Extension, so they are trimmed before
        // joining, unlike the plain type.
        var mapped = new DirectorySegments_S(new MappedToByteArray(data))[1];
        var entry = mapped.DirectoryEntries[1];
        Assert.Equal((8, F_ESTAT.E_PERM, "DXMNSJ.SYS", 63), (mapped.DirectoryHeader.StartDataBlock, entry.Status, entry.Name.Trim() + "." + entry.Extension.Trim(), (int)entry.FileSize));
        // Date is compared as its raw 16-bit word, not as a decoded date.
        Assert.Equal(3430, (int)(ushort)entry.Date);
    }

    [Fact]
    public void Ods1HeadersMapIndirectOffsetsBigWordValuesAndRetrievalPointers()
    {
        var home = new ODS1HomeBlock(Blocks("ods1-disk.dsk", 1, 1));
        // The index bitmap starts at block 2 and is 1 block long, so the first file header follows
        // at block 3, read next.
        Assert.Equal((1, 2u, "VIXEN"), ((int)home.H_IBSZ, home.H_IBLB, home.H_VNAM.Trim()));
        var index = new ODS1FileHeader(Blocks("ods1-disk.dsk", 3, 1));
        // Block 6 holds the header of 000000.DIR, three blocks after the index file's own header.
        var mfd = new ODS1FileHeader(Blocks("ods1-disk.dsk", 6, 1));
        Assert.Equal(("INDEXF.SYS;1", true, 4), (index.I_FileName, index.IsValid, index.M_RTRV.Length));
        // The master directory's first retrieval pointer maps 1 block at 9809.
        Assert.Equal(("000000.DIR;1", 2u, 3u, 9809u, 1u), (mfd.I_FileName, mfd.H_DUFAT.F_HIBK, mfd.H_DUFAT.F_EFBK, mfd.M_RTRV[0].StartLBN, mfd.M_RTRV[0].Count));
    }

    [Fact]
    public void Dos11FixedWordArraysTakeTheirDecimalCounts()
    {
        // The bitmap block is read from the number MFD1 stores, so the two structures are checked
        // as a chain.
        var mfd1 = new MFD1(Blocks("xxdp-rk05.dsk", 1, 1));
        var bitmap = new BitMapSegment(Blocks("xxdp-rk05.dsk", mfd1.BitMapStartBlockNumber, 1));
        // The pointer table must have exactly 70 words; entry 4 is 4799, four past the start, and
        // entry 5 is 0.
        Assert.Equal((4795, 70, 4799, 0), ((int)mfd1.BitMapStartBlockNumber, mfd1.BitMapPointers.Length, (int)mfd1.BitMapPointers[4], (int)mfd1.BitMapPointers[5]));
        // The first bitmap segment links to 4796, the next block, and its 60 map words match
        // MapSize; the first word is all ones.
        Assert.Equal((4796, 60, 60, 0xFFFF), ((int)bitmap.LinkNext, (int)bitmap.MapSize, bitmap.BitMaps.Length, (int)bitmap.BitMaps[0]));
    }

    // two checksums, as in the ODS-1 home block: each is the sum of the words before it
    public class TwoSums : BaseMappedClass
    {
        [Map("T.A: .BLKW 1")] public ushort A { get => (ushort)MapperHelpers.GetValue(this)!; set => MapperHelpers.SetValue(this, value); }
        [CheckSumm] public bool IsSum1Valid { get; set; }
        [Map("T.S1: .BLKW 1")] public ushort Sum1 { get => (ushort)MapperHelpers.GetValue(this)!; set => MapperHelpers.SetValue(this, value); }
        [Map("T.B: .BLKW 1")] public ushort B { get => (ushort)MapperHelpers.GetValue(this)!; set => MapperHelpers.SetValue(this, value); }
        [CheckSumm] public bool IsSum2Valid { get; set; }
        [Map("T.S2: .BLKW 1")] public ushort Sum2 { get => (ushort)MapperHelpers.GetValue(this)!; set => MapperHelpers.SetValue(this, value); }

        public TwoSums(MappedToByteArray data) : base(data) { }
    }

    [Fact]
    public void UpdateCheckSummsSumsEachChecksumFromTheStart()
    {
        // With A = 1 and B = 2, Sum1 covers A only, giving 1; Sum2 covers A, Sum1 and B, 1 + 1 + 2
        // = 4, so Sum1 must already be written when Sum2 is taken.
        var sums = new TwoSums(new MappedToByteArray(new SmartArray<byte>(8))) { A = 1, B = 2 };
        sums.UpdateCheckSumms();
        Assert.Equal((1, 4), ((int)sums.Sum1, (int)sums.Sum2));
    }

    public class Inner
    {
        [Map("I.LEN: .BLKB 1")] public byte Len;
        public Inner(IArray<byte> data, long baseOffset = 0) => MapperHelpers.OneWayMapper(this, data, baseOffset);
    }

    public class Middle
    {
        /// <summary>
        /// Inner maps to one byte, so Middle is one byte long as well.
        /// </summary>
        [Map("M.IN: .BLKB ?@<LEN>")] public Inner In;
        public Middle(IArray<byte> data, long baseOffset = 0) => MapperHelpers.OneWayMapper(this, data, baseOffset);
    }

    public class Outer
    {
        [Map("O.MID: .BLKB ?@<LEN>")] public Middle Mid;
        [Map("O.DAT: .BLKB ?O.MID/M.IN/I.LEN")] public byte[] Data;
        public Outer(IArray<byte> data, long baseOffset = 0) => MapperHelpers.OneWayMapper(this, data, baseOffset);
    }

    public class ThreeBytes
    {
        [Map("T.VAL: .BLKB 3")] public uint Value { get; set; }
        public ThreeBytes(IArray<byte> data, long baseOffset = 0) => MapperHelpers.OneWayMapper(this, data, baseOffset);
    }

    [Fact]
    public void OneWayMapperFollowsEveryPartOfALengthNameAndConvertsPropertyValues()
    {
        // Data's length is found by walking Mid, then In, then Len: with bytes 2, 7, 8, 9, Len is
        // 2 and Data takes 7 and 8, leaving 9 unread. The three bytes 1, 2, 3 fill the uint
        // little-endian, 1 + 2 × 256 + 3 × 65536 = 0x030201.
        Assert.Equal(new byte[] { 7, 8 }, new Outer(new SmartArray<byte>(new byte[] { 2, 7, 8, 9 })).Data);
        Assert.Equal(0x030201u, new ThreeBytes(new SmartArray<byte>(new byte[] { 1, 2, 3 })).Value);
    }
}
