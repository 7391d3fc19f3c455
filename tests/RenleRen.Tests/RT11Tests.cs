/*
 * Checks the RT-11 volume handling from outside, by running the program's entry point with
 * command-line arguments, much like a user would. Each test either reads a copied sample image or
 * first packs a host folder into a new image, then checks the directory listing log, the extracted
 * files, or raw directory bytes parsed with DirectoryHeader and DirectoryEntry. Samples supplies
 * the temporary folders, the sample copies and the in-process runs.
 */
using Ru.RenleRen.DEC.OS.PDP11.RT11.SYSTEM;
using Ru.RenleRen.Types;

namespace RenleRen.Tests;

public class RT11Tests
{
    /// <summary>
    /// Runs a directory listing of the image and returns the log that the run writes beside the
    /// image, under the image name plus ".dir.MyLog.txt"; a non-zero exit fails the test and shows
    /// the error text.
    /// </summary>
    private static string[] Listing(string device, string image)
    {
        var (code, _, errors) = Samples.Run("-from", device, image, "-dir");
        Assert.True(code == 0, errors);
        return File.ReadAllLines(image + ".dir.MyLog.txt");
    }

    // каталог из папки на новом томе: файлы с заданными датами записи
    private static string Pack(string device, Dictionary<string, (string text, DateTime date)> files, params string[] more)
    {
        var dir = Samples.TempDir();
        foreach (var (name, (text, date)) in files)
        {
            File.WriteAllText(Path.Combine(dir, name), text);
            // The write time is set after the text is written, because writing the file would
            // otherwise reset it; the tests below expect this time to appear as the file's date.
            File.SetLastWriteTime(Path.Combine(dir, name), date);
        }
        // The image goes into a second temporary folder, so it is not inside the folder being
        // packed.
        var image = Path.Combine(Samples.TempDir(), "new.dsk");
        // Extra options such as "-size" are spread onto the end of the argument list.
        var (code, _, errors) = Samples.Run(["-from", "Path", dir, "-to", device, image, .. more]);
        Assert.True(code == 0, errors);
        return image;
    }

    [Theory]
    [InlineData("Disk:RT11", "rt11-disk-494.dsk", "SWAP  .SYS    24  11-MAR-1978", "IV2TAB.MAC     3  09-DEC-1983", " 16 files, 408 blocks", " 78 Free blocks")]
    [InlineData("RX01:RT11", "rt11-rx01.img", "FLPXBT.SYS     2  28-MAR-1980", "INDEX .DOC     4  19-FEB-1981", " 24 files, 212 blocks", " 274 Free blocks")]
    [InlineData("RX02:RT11", "rt11-rx02.img", "BSOT0D.EAE    12  04-APR-1983", "NULLPU.XYZ     1  31-DEC-1987", " 121 files, 686 blocks", " 246 Free blocks")]
    public void DirListsEveryFileThenFreeBlocks(string device, string sample, string first, string last, string total, string free)
    {
        // Leading '#' lines and blank lines are skipped, so lines[0] is the first file line.
        var lines = Listing(device, Samples.Copy(sample)).SkipWhile(l => l.StartsWith('#') || l.Length == 0).ToList();
        // The file line just before the totals line is the last file, and the line just after it
        // is the free-block count; if the totals line is missing, at is -1 and the indexing
        // throws.
        var at = lines.IndexOf(total);
        Assert.Equal((first, last, free), (lines[0], lines[at - 1], lines[at + 1]));
    }

    [Fact]
    public void ExtractWritesEveryFileWholeBlocksAndMetaFiles()
    {
        var outDir = Path.Combine(Samples.TempDir(), "out");
        var (code, _, errors) = Samples.Run("-from", "RX02:RT11", Samples.Copy("rt11-rx02.img"), "-to", "Path", outDir);
        Assert.True(code == 0, errors);
        // GetFiles does not look into subfolders, so the @MetaFiles@ folder is not among the 121
        // files.
        Assert.Equal(121, Directory.GetFiles(outDir).Length);
        // Extracted sizes are whole blocks: 12 listed blocks give 12 * 512 = 6144 bytes.
        Assert.Equal((12 * 512, 512), (new FileInfo(Path.Combine(outDir, "BSOT0D.EAE")).Length, new FileInfo(Path.Combine(outDir, "NULLPU.XYZ")).Length));
        Assert.Contains(".TITLE", File.ReadAllText(Path.Combine(outDir, "BSCLI.MAC")));
        Assert.Equal((512, 2048), (new FileInfo(Path.Combine(outDir, "@MetaFiles@", "$BOOT.BLK")).Length, new FileInfo(Path.Combine(outDir, "@MetaFiles@", "$MONI.TOR")).Length));
    }

    [Theory]
    [InlineData("RX01:RT11")]
    [InlineData("Disk:RT11", "-size", "1048576")]
    public void PackedVolumeListsAndExtractsTheSameFiles(string device, params string[] more)
    {
        var source = Path.Combine(Samples.TempDir(), "src");
        Assert.Equal(0, Samples.Run("-from", "RX01:RT11", Samples.Copy("rt11-rx01.img"), "-to", "Path", source).code);
        // FOO.SAV comes with ".prefix" and ".dirext" files beside it; the loop below expects all
        // three back byte for byte.
        File.WriteAllBytes(Path.Combine(source, "FOO.SAV.prefix"), [1, 2, 3]);
        File.WriteAllBytes(Path.Combine(source, "FOO.SAV"), new byte[700]);
        File.WriteAllBytes(Path.Combine(source, "FOO.SAV.dirext"), [9, 8, 7, 6]);
        var image = Path.Combine(Samples.TempDir(), "new.img");
        var (code, _, errors) = Samples.Run(["-from", "Path", source, "-to", device, image, .. more]);
        Assert.True(code == 0, errors);
        // 700 bytes alone round up to 2 blocks of 512, but the listing must show 3.
        Assert.Contains("FOO   .SAV     3  ", Listing(device, image).Single(l => l.StartsWith("FOO")));

        var back = Path.Combine(Samples.TempDir(), "back");
        Assert.Equal(0, Samples.Run("-from", device, image, "-to", "Path", back).code);
        foreach (var file in Directory.GetFiles(source).Select(Path.GetFileName))
        {
            var expected = File.ReadAllBytes(Path.Combine(source, file!));
            // Only the first expected.Length bytes are compared, because extraction pads each file
            // to whole blocks.
            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(back, file!))[..expected.Length]);
        }
        Assert.Equal(File.ReadAllBytes(Path.Combine(source, "@MetaFiles@", "$MONI.TOR")), File.ReadAllBytes(Path.Combine(back, "@MetaFiles@", "$MONI.TOR")));
        Assert.Contains("VolumeID=DSD#060016-A", File.ReadAllLines(Path.Combine(back, "@MetaFiles@", "$VOLUM.INF")));
    }

    [Fact]
    public void TwoVolumesOfOneImageArePackedApartAndBothExtract()
    {
        var when = new DateTime(1985, 6, 1);
        var image = Pack("OSA0:RT11", new() { ["ZERO.TXT"] = ("volume 0", when) });
        var one = Samples.TempDir();
        File.WriteAllText(Path.Combine(one, "ONE.TXT"), "volume 1");
        // The second run writes into the existing image under another volume name, so each volume
        // must keep its own files.
        Assert.Equal(0, Samples.Run("-from", "Path", one, "-to", "OSA1:RT11", image).code);
        foreach (var (device, name, text) in new[] { ("OSA0:RT11", "ZERO.TXT", "volume 0"), ("OSA1:RT11", "ONE.TXT", "volume 1") })
        {
            var outDir = Path.Combine(Samples.TempDir(), "out");
            Assert.Equal(0, Samples.Run("-from", device, image, "-to", "Path", outDir).code);
            // TrimEnd removes the zero bytes that pad the text up to the end of its block.
            Assert.Equal(text, File.ReadAllText(Path.Combine(outDir, name)).TrimEnd('\0'));
        }
    }

    [Fact]
    public void FilesThatDoNotFitReportAFullVolumeAndExitWith1()
    {
        var source = Path.Combine(Samples.TempDir(), "src");
        Assert.Equal(0, Samples.Run("-from", "RX02:RT11", Samples.Copy("rt11-rx02.img"), "-to", "Path", source).code);
        // 256256 bytes is 500.5 blocks, fewer than the 686 blocks of files in the RX02 sample.
        var (code, _, errors) = Samples.Run("-from", "Path", source, "-to", "RX01:RT11", Path.Combine(Samples.TempDir(), "full.img"), "-size", "256256");
        Assert.Equal(1, code);
        Assert.Contains("Disk full", errors);
    }

    [Fact]
    public void ManyFilesFillLinkedSegmentsThenOneEmptyArea()
    {
        // Makes 150 one-line files, F001.TXT to F150.TXT, each needing one block.
        var files = Enumerable.Range(1, 150).ToDictionary(i => $"F{i:000}.TXT", i => ($"file {i}", new DateTime(1990, 1, 1)));
        // 262144 bytes is 512 blocks.
        var image = Pack("Disk:RT11", files, "-size", "262144");
        var bytes = new SmartArray<byte>(File.ReadAllBytes(image));
        // 31 сегмента по умолчанию для Disk, по 69 элементов (72 без 3 запасных) в сегменте
        var headers = Enumerable.Range(0, 3).Select(s => new DirectoryHeader(bytes, (6 + 2 * s) * 512)).ToArray();
        // Segments are chained 1→2→3, and 0 ends the chain; each segment's data starts 69 blocks
        // after the previous one, since all 69 of its files take one block each.
        Assert.Equal([(31, 2, 3, 68), (31, 3, 3, 68 + 69), (31, 0, 3, 68 + 138)],
            headers.Select(h => ((int)h.TotalNumberOfSegments, (int)h.NextSegment, (int)h.HighestExtent, (int)h.StartDataBlock)));
        // 150 = 69 + 69 + 12, so in the third segment (block 10), past its 10-byte header, entry
        // 12 of 14 bytes is the empty area and entry 13 ends the segment; 512 - 206 - 12 = 294
        // free blocks.
        var empty = new DirectoryEntry(bytes, (6 + 4) * 512 + 10 + 12 * 14);
        var eos = new DirectoryEntry(bytes, (6 + 4) * 512 + 10 + 13 * 14);
        Assert.Equal((F_ESTAT.E_EMPTY, 512 - 68 - 150, F_ESTAT.E_EOS), (empty.Status, (int)empty.FileSize, eos.Status));
        Assert.Contains($" {512 - 68 - 150} Free blocks", Listing("Disk:RT11", image));
    }

    [Theory]
    [InlineData(2010, 3, 5, 0x4ca6, "05-MAR-2010")]
    [InlineData(1985, 12, 31, 0x33ed, "31-DEC-1985")]
    [InlineData(1970, 6, 1, 0x0420, "01-JAN-1972")]
    public void DatesKeepTheEraBitsAndClampTo1972(int year, int month, int day, int word, string shown)
    {
        var image = Pack("Disk:RT11", new() { ["A.TXT"] = ("a", new DateTime(year, month, day)) }, "-size", "51200");
        var entry = new DirectoryEntry(new SmartArray<byte>(File.ReadAllBytes(image)), 6 * 512 + 10);
        // The word is read as unsigned; for example 0x33ED has month 12 in bits 13-10, day 31 in
        // bits 9-5 and 13 (1972 + 13 = 1985) in bits 4-0, and for 2010 the difference 38 is split
        // into era 1 in the top two bits and 6 in the low bits.
        Assert.Equal(word, (int)(ushort)entry.Date);
        Assert.Contains($"A     .TXT     1  {shown}", Listing("Disk:RT11", image));
    }

    [Fact]
    public void HostNamesAreCutTo6Dot3AndOutsideRadix50BecomePercent()
    {
        var date = new DateTime(1990, 1, 1);
        var image = Pack("Disk:RT11", new() { ["longname.text"] = ("a", date), ["a_b-c.x"] = ("b", date) }, "-size", "51200");
        // Only file lines carry the 1990 date; the first 10 characters are the 6-character name,
        // the dot and the 3-character type.
        var names = Listing("Disk:RT11", image).Where(l => l.Contains("  01-JAN-1990")).Select(l => l[..10]).Order();
        Assert.Equal(["A%B%C .X  ", "LONGNA.TEX"], names);
    }
}
