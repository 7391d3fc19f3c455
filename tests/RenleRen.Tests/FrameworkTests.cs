using System.Text;
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Common.FS.Images;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Types;
using Ru.RenleRen.Types.MappedArrays.Attributes;
using Ru.RenleRen.Windows.WindowsFS;

namespace RenleRen.Tests;

/// <summary>
/// Rules the framework's jobs rest on: section filters, sections in a folder, meta files, interleave
/// </summary>
public class FrameworkTests
{
    [Theory]
    [InlineData("0..2:ODS1", false, 0, 2, FileSystem.ODS1, false)]
    [InlineData("3", false, 3, 3, FileSystem.NONE, true)]
    [InlineData("all:", true, -1, -1, FileSystem.NONE, false)]
    public void SectionFilterAndItsDefault(string spec, bool isAll, int from, int to, FileSystem fs, bool isDefault)
    {
        // Only the filter and the default flag of the first section are checked.
        var (isCorrect, _, filters, isDefaultFs) = spec.GetSectionFilters();

        Assert.True(isCorrect);
        // "3" names no file system, so it gets NONE and is flagged as the default. "all:" has -1
        // bounds.
        Assert.Equal((isAll, from, to, fs, isDefault), (filters[0].IsAll, filters[0].FromIndex, filters[0].ToIndex, filters[0].FileSystem, isDefaultFs[0]));
    }

    [Fact]
    public void SingleFilterOnFolderIsItsRoot()
    {
        // On a folder, a single filter always becomes section 0 with WinFS, whatever index and
        // file system it named.
        var filters = "5:RT11".GetSectionFilters().filters.ForPathFS();

        Assert.Equal((0, 0, FileSystem.WinFS), (filters[0].FromIndex, filters[0].ToIndex, filters[0].FileSystem));
    }

    [Theory]
    [InlineData(0, "", false)]
    [InlineData(3, "", true)]
    [InlineData(0, "boot", true)]
    public void OneSectionIsMultiWhenNumberedOrNamed(int index, string name, bool isMulti)
    {
        // One section counts as several when its index is not 0 or it has a name.
        var sections = new List<SectionDescription> { new(index, name, FileSystem.WinFS) };
        var filtered = new List<FilteredSections> { new(index, name, FileSystem.WinFS) };

        Assert.Equal(isMulti, sections.IsMultiSectionsForWinFS());
        Assert.Equal(isMulti, filtered.IsMultiSections());
    }

    [Fact]
    public void SectionFileNameAndPrefixInFolder()
    {
        // Section folder name: prefix, three-digit index, then the section name.
        Assert.Equal("$$ection$.007.boot", new SectionDescription(7, "boot", FileSystem.NONE).GetSectionNameForWinFS());

        var a = Path.Combine(Samples.TempDir(), "a");
        Directory.CreateDirectory(a);
        // A file that merely has a numeric extension must be copied as a plain file, not taken as
        // a section.
        File.WriteAllText(Path.Combine(a, "TEST.001"), "not a section");
        File.WriteAllText(Path.Combine(a, "README"), "plain");

        Assert.Equal(0, Samples.Run("-from", "Path", a, "-to", "Path", a + "b").code);
        Assert.Equal("not a section", File.ReadAllText(Path.Combine(a + "b", "TEST.001")));
    }

    [Fact]
    public void MetaFilesKeepTheirTypeSlotAndContent()
    {
        var root = Samples.TempDir();
        var fs = new Ru.RenleRen.Windows.WindowsFS.WinFileSystem(new ConsoleInformator(TextWriter.Null, TextWriter.Null),
            (WinFSInfo)DevicesDescription.DevicesInfo[0].FSInfos[0], root, false);

        // $ORDER.INF is given as UTF-16 with a byte order mark and must still read back as two
        // lines.
        fs.Put("$ORDER.INF", DateTime.Now, false, Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes("B.DAT\nA.TXT")).ToArray());
        fs.Put("$BOOT.BLK", DateTime.Now, false, new byte[] { 1, 2, 3 });
        fs.Put("DATA.BIN", DateTime.Now, false, new byte[] { 9 });
        fs.Save();

        // A meta file is fetched by the negative of its type number.
        var order = (MetaFile)fs.Get(-(int)MetaFileTypes.OrderInfo);
        Assert.Equal(new[] { "B.DAT", "A.TXT" }, order.TextStream.Data.ToStrings());
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(root, "@MetaFiles@", "$BOOT.BLK")));
        Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(Path.Combine(root, "DATA.BIN")));
    }

    [Theory]
    [InlineData("CPM8")]
    [InlineData("RX01")]
    [InlineData("RX02")]
    [InlineData("RX50")]
    public void InterleaveIsPermutationOfDevice(string name)
    {
        var device = (BlockDeviceInfo)DevicesDescription.DevicesInfo.Search(name);

        // Every logical block must map to a distinct physical one. The sorted results then equal
        // 0..BlockCount-1.
        var physical = Enumerable.Range(0, device.BlockCount).Select(b => device.ToPhysical(b, device.BlockCount)).Order();

        Assert.Equal(Enumerable.Range(0, device.BlockCount).Select(b => (long)b), physical);
    }

    [Fact]
    public async Task SectionsThatDoNotFitTheFileFail()
    {
        // The 10-second timeout turns a hang into a test failure.
        var laid = Task.Run(() => SectionSchemas.Path.GetSections(1024, false, FileSystem.NONE));
        Assert.Same(laid, await Task.WhenAny(laid, Task.Delay(10000)));
        Assert.False((await laid).isCorrect);
        // Section 2 would start past the end of a 1024-byte file.
        var pastTheEnd = new List<SectionDescription> { new(2, string.Empty, FileSystem.NONE) };
        Assert.False(SectionSchemas.DU.CloneSections(pastTheEnd, 1024, false, FileSystem.NONE).isCorrect);
    }

    [Fact]
    public void BlockOfAnImageReadsAndWritesThatBlock()
    {
        var image = new FixedSizeBlocksImage(new byte[1024]);
        // image[1] is a view starting at block 1, so word 3 of block 1 is word 3 of its block 0.
        image.BlkPutWordByWordOffset(1, 3, 0x1234);
        Assert.Equal(0x1234, image[1].BlkGetWordByWordOffset(0, 3));

        // Assigning through the indexer replaces block 1 only; block 0 stays zero.
        image[1] = new FixedSizeBlocksImage(Enumerable.Repeat((byte)7, 512).ToArray());
        Assert.Equal(Enumerable.Repeat((byte)7, 512), image.BlkGetBytes(1, 512));
        Assert.Equal(new byte[512], image.BlkGetBytes(0, 512));
    }

    [Fact]
    public void TapeLoadsFromAnOffsetToItsEnd()
    {
        var path = Samples.Path("dos11-magtape.tap");
        var whole = new VariableSizeBlocksImage();
        whole.Load(path);
        var rest = new VariableSizeBlocksImage();

        // Offset 22 is where the second record starts, so exactly one record is dropped. The
        // return value is still the full file length.
        Assert.Equal(new FileInfo(path).Length, rest.Load(path, 22));
        Assert.Equal(whole.BlocksCount - 1, rest.BlocksCount);
    }

    [Fact]
    public void EnumRemoveClearsTheCallersFlag()
    {
        var flags = F_UCHA.UC_CON | F_UCHA.UC_DLK;
        // Remove changes the caller's variable, not a copy.
        flags.Remove(F_UCHA.UC_CON);
        Assert.Equal(F_UCHA.UC_DLK, flags);
    }

    public class Settings
    {
        [LSerialize] public string? Name;
        [LSerialize("Disk")] public string? Device;
        public IList<int>? Numbers;
        public object? Tag;
    }

    [Fact]
    public void SetValueTakesNullAndValuesOfAssignableTypes()
    {
        var settings = new Settings { Name = "A" };
        settings.SetValue(typeof(Settings).GetField("Name")!, null);
        settings.SetValue(typeof(Settings).GetField("Numbers")!, new List<int> { 1 });
        settings.SetValue(typeof(Settings).GetField("Tag")!, "T");
        Assert.Equal((null, "T"), (settings.Name, settings.Tag));
        Assert.Equal(new[] { 1 }, settings.Numbers);
    }

    [Fact]
    public void LightSerializationRestoresMappedNamesEqualsSignsAndNulls()
    {
        // A value containing '=' must survive the round trip.
        var back = new Settings { Name = "A=B", Device = "RX01" }.Serialize().Deserialize<Settings>()!;
        Assert.Equal(("A=B", "RX01"), (back.Name, back.Device));
        // Null fields are not written, and a mapped field uses its mapped name.
        Assert.Equal(new[] { "Disk='RX01'" }, new Settings { Device = "RX01" }.Serialize());
    }

    [Theory]
    [InlineData("AB\tC", "AB      C")]
    [InlineData("ABC", "ABC")]
    [InlineData("ABCDEFGH\t", "ABCDEFGH        ")]
    public void ReplaceTabsPadsToTheNextTabStopOnly(string text, string expected)
    {
        Assert.Equal(expected, text.ReplaceTabs());
    }

    [Fact]
    public void ArrayViewsKeepTheirRangeAndByteOrder()
    {
        var bytes = new SmartArray<byte>(new byte[] { 1, 2, 3, 4, 5 });
        // MyIndex(1, true) counts from the end, so this range drops the first and last bytes.
        Assert.Equal(new byte[] { 2, 3, 4 }, bytes[new MyRange(1, new MyIndex(1, true))].ToArray());

        // The big-endian view writes through to the bytes: word 1 puts 0x0A at byte 2 and 0x0B at
        // byte 3.
        var bigEndian = new WordSmartArray(bytes, ByteOrder.LittleByteEndian)[new MyRange(0, 4), ByteOrder.BigByteEndian];
        bigEndian[1] = 0x0A0B;
        Assert.Equal((0x0102, 0x0A, 0x0B), (bigEndian[0], bytes[2], bytes[3]));

        var mapped = new MappedToByteArray(bytes, ByteOrder.BigByteEndian);
        Assert.Equal(0x0A0B, mapped[new MyRange(2, 4)].Words[0]);
    }

    [Fact]
    public void InterlacedStreamReadFillsTheBufferFromItsOffset()
    {
        var path = Path.Combine(Samples.TempDir(), "data.bin");
        File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4 });
        var buf = new LongArray<byte>(8);
        using (var br = new BinaryReader(File.OpenRead(path)))
        {
            // This reads 4 bytes into the buffer at offset 4, so the first half stays zero.
            Assert.Equal(4, LongArrayReadWrite.Read(br, buf, 4, 4, true, i => i));
        }
        Assert.Equal(new byte[] { 0, 0, 0, 0, 1, 2, 3, 4 }, Enumerable.Range(0, 8).Select(i => buf[i]).ToArray());
    }
}
