/*
 * Runs whole jobs through Samples.Run: folder copies and listings, raw images split into sections
 * and rebuilt, raw copies between device layouts, and the one-line messages for user errors.
 * MakeTree builds a three-file folder of 3009 bytes in a temporary folder, Tree lists a folder's
 * files as sorted relative paths so two trees compare directly, and Log reads a job's log as
 * UTF-16.
 */
using System.Text;

namespace RenleRen.Tests;

/// <summary>
/// The jobs of the converter's framework, run through the program's start
/// </summary>
public class ProgramTests
{
    private static string Log(string path) => File.ReadAllText(path, Encoding.Unicode);

    private static string MakeTree()
    {
        var a = Path.Combine(Samples.TempDir(), "a");
        Directory.CreateDirectory(Path.Combine(a, "sub", "deep"));
        File.WriteAllText(Path.Combine(a, "one.txt"), "hello");
        // 3000 bytes of i × 7 cut to a byte; with 5 bytes in one.txt and 4 in three.txt the tree
        // holds 3009 bytes in 3 files.
        File.WriteAllBytes(Path.Combine(a, "sub", "two.bin"), Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray());
        File.WriteAllText(Path.Combine(a, "sub", "deep", "three.txt"), "deep");
        return a;
    }

    private static string[] Tree(string dir) =>
        Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(dir, f)).Order().ToArray();

    [Fact]
    public void FolderToFolderKeepsTreeAndBytes()
    {
        var a = MakeTree();
        var b = a + "b";

        // The log of a folder copy is written beside the source folder, under its name plus
        // .MyLog.txt.
        Assert.Equal(0, Samples.Run("-from", "Path", a, "-to", "Path", b).code);

        Assert.Equal(Tree(a), Tree(b));
        foreach (var f in Tree(a))
            Assert.Equal(File.ReadAllBytes(Path.Combine(a, f)), File.ReadAllBytes(Path.Combine(b, f)));
        var log = Log(a + ".MyLog.txt");
        Assert.Contains("two.bin", log);
        Assert.Contains("three.txt", log);
    }

    [Fact]
    public void DirOfFolderGoesToItsLog()
    {
        var a = MakeTree();

        Assert.Equal(0, Samples.Run("-from", "Path", a, "-dir").code);

        var log = Log(a + ".dir.MyLog.txt");
        // The log records the command and the nested folder path in this platform's separator.
        Assert.Contains("-dir", log);
        Assert.Contains(Path.Combine("sub", "deep"), log);
        Assert.Contains("Grand Total of 3009 bytes in 3 files", log);
    }

    [Fact]
    public void DirOfFolderListsFilesHeldOnlyInAnExtraStream()
    {
        var a = MakeTree();
        // These files hold only an extra stream; they are listed as X.SAV and Y.TSK, and the byte
        // total stays 3009 while the file count grows to 5.
        File.WriteAllText(Path.Combine(a, "X.SAV.prefix"), "prefix");
        File.WriteAllText(Path.Combine(a, "sub", "Y.TSK;1.header"), "header");

        Assert.Equal(0, Samples.Run("-from", "Path", a, "-dir").code);

        var log = Log(a + ".dir.MyLog.txt");
        Assert.Contains("X.SAV", log);
        Assert.Contains("Y.TSK", log);
        Assert.Contains("Grand Total of 3009 bytes in 5 files", log);
    }

    [Fact]
    public void RawSectionsGoToFolderAndBack()
    {
        var dir = Samples.TempDir();
        var img = Path.Combine(dir, "big.img");
        // 32 MiB plus 4096 bytes of random data from a fixed seed, so every run sees the same
        // bytes; du splits it into two sections.
        var data = new byte[32 * 1024 * 1024 + 4096];
        new Random(11).NextBytes(data);
        File.WriteAllBytes(img, data);
        var secs = Path.Combine(dir, "secs");
        var back = Path.Combine(dir, "back.img");

        Assert.Equal(0, Samples.Run("-from", "Disk", img, "du", "-to", "Path", secs).code);
        // The sections come out as two numbered files.
        Assert.Equal(new[] { "$$ection$.000", "$$ection$.001" }, Tree(secs));
        Assert.Equal(0, Samples.Run("-from", "Path", secs, "-to", "Disk", back, "du").code);
        Assert.Equal(data, File.ReadAllBytes(back));
        Assert.Equal(0, Samples.Run("-from", "Disk", back, "du", "-dir").code);

        var log = Log(back + ".dir.MyLog.txt");
        // Section 1 starts at byte 33554432, 32 × 1024 × 1024, and holds the last 4096 bytes.
        Assert.Contains($"Section '1'{Environment.NewLine}  33554432:4096:4096", log);
    }

    [Fact]
    public void RawCopyBetweenDevicesWritesLogicalOrder()
    {
        var img = Samples.Copy("rt11-rx01.img");
        var dsk = Path.Combine(Path.GetDirectoryName(img)!, "out.dsk");

        Assert.Equal(0, Samples.Run("-from", "RX01", img, "-to", "Disk", dsk).code);

        var bytes = File.ReadAllBytes(dsk);
        // Octal 760 is 496: the RT-11 system ID sits 496 bytes into the second 512-byte block, so
        // finding DECRT11A at byte 1008 shows the RX01 sectors were written in logical order.
        Assert.Equal("DECRT11A", Encoding.ASCII.GetString(bytes, 512 + Convert.ToInt32("760", 8), 8));
    }

    [Theory]
    [InlineData("CPM8")]
    [InlineData("R8X01")]
    public void RawCopyOfADisketteToDiskAndBackIsByteEqual(string device)
    {
        // CPM8 uses a sample image; R8X01 gets 256256 random bytes from seed 5.
        var img = device == "CPM8" ? Samples.Copy("cpm8.img") : Path.Combine(Samples.TempDir(), "r8x01.img");
        if (device == "R8X01")
        {
            var random = new byte[256256];
            new Random(5).NextBytes(random);
            File.WriteAllBytes(img, random);
        }
        var dsk = img + ".dsk";
        var back = img + ".back";

        Assert.Equal(0, Samples.Run("-from", device, img, "-to", "Disk", dsk).code);
        // The disk copy must hold some non-zero bytes, so an all-zero output cannot pass.
        Assert.Contains(File.ReadAllBytes(dsk), b => b != 0);
        Assert.Equal(0, Samples.Run("-from", "Disk", dsk, "-to", device, back).code);
        // Back in the diskette layout, the image must equal the original byte for byte.
        Assert.Equal(File.ReadAllBytes(img), File.ReadAllBytes(back));
    }

    [Theory]
    [InlineData("RX99", "rt11-rx01.img", "unknown device \"RX99\"; devices: Path,Disk")]
    [InlineData("RX01:CPM", "rt11-rx01.img", "device RX01 does not carry file system \"CPM\"")]
    [InlineData("RX01", "missing.img", "missing.img\" does not exist")]
    public void UserErrorsGiveOneMessage(string device, string file, string message)
    {
        var img = Samples.Copy("rt11-rx01.img");
        var path = Path.Combine(Path.GetDirectoryName(img)!, file);

        // Each case is an unknown device, a file system the device does not carry, or a missing
        // image.
        var (code, _, errors) = Samples.Run("-from", device, path, "-to", "Path", path + ".out");

        Assert.Equal(1, code);
        Assert.Contains(message, errors);
        // Exactly one non-empty line of errors is allowed.
        Assert.Single(errors.Split('\n', StringSplitOptions.RemoveEmptyEntries));
    }

    [Fact]
    public void SectionFilterWithAFileSystemTheDeviceDoesNotCarryGivesOneMessage()
    {
        var img = Samples.Copy("rt11-rx01.img");

        // A section range with a file system the device does not carry must fail with the same
        // one-line message as a device with that file system.
        var (code, _, errors) = Samples.Run("-from", "DU", img, "du", "0..1:ODS1", "-dir");

        Assert.Equal(1, code);
        Assert.Contains("device DU does not carry file system \"ODS1\"", errors);
        Assert.Single(errors.Split('\n', StringSplitOptions.RemoveEmptyEntries));
    }
}
