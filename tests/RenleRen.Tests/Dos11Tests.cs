using System.IO;
using System.Linq;

namespace RenleRen.Tests;

/// <summary>
/// DOS-11 and XXDP disks: listing, extraction and packing through the program's start
/// </summary>
public class Dos11Tests
{
    private static string DirLog(string device, string sample)
    {
        var image = Samples.Copy(sample);
        Assert.Equal(0, Samples.Run("-from", device, image, "-dir").code);
        // The listing is read from the log file that the -dir job writes beside the image.
        return File.ReadAllText(image + ".dir.MyLog.txt");
    }

    private static string Extract(string device, string image)
    {
        var folder = Path.Combine(Samples.TempDir(), "out");
        Assert.Equal(0, Samples.Run("-from", device, image, "-to", "Path", folder).code);
        return folder;
    }

    /// <summary>
    /// Words are little-endian; blocks are 512 bytes.
    /// </summary>
    private static ushort Word(byte[] image, long blk, int word) => (ushort)(image[blk * 512 + word * 2] | image[blk * 512 + word * 2 + 1] << 8);

    /// <summary>
    /// The data of a file read straight from a logical-order image: linked blocks lose their link word
    /// </summary>
    private static byte[] FileData(byte[] image, long start, int length, bool isContiguous)
    {
        if (isContiguous)
            return image[(int)(start * 512)..(int)((start + length) * 512)];
        var data = new List<byte>();
        // Word 0 of a linked block is the next block's number, and 0 ends the chain. Only the
        // other 510 bytes are data. The loop also stops after length blocks.
        for (long blk = start; blk != 0 && length-- > 0; blk = Word(image, blk, 0))
            data.AddRange(image[(int)(blk * 512 + 2)..(int)(blk * 512 + 512)]);
        return data.ToArray();
    }

    [Theory]
    [InlineData("RX01:XXDP", "xxdp-rx01.img", "    1  CKBQB0.BIN    03-MAY-1976          3    000050", "FREE BLOCKS: 16")]
    [InlineData("RL01:XXDP", "xxdp-rl01.dsk", "    1  MMDP  .SAV    03-MAR-1983         17C   000310", "FREE BLOCKS: 0")]
    [InlineData("RK035:DOS11", "xxdp-rk05.dsk", "DIRECTORY DK: [1,1]", "FREE BLKS: 3715")]
    public void DirListsTheFilesAndTheFreeBlocks(string device, string sample, string entry, string free)
    {
        var log = DirLog(device, sample);
        Assert.Contains(entry, log);
        Assert.Contains(free, log);
    }

    [Theory]
    [InlineData("RK035:XXDP", "xxdp-rk05.dsk", "[1,1]/HDDKB0.SYS", 74, 2, false)]
    [InlineData("RL01:XXDP", "xxdp-rl01.dsk", "MMDP.SAV", 200, 17, true)]
    public void ExtractWritesTheBytesOfEachFile(string device, string sample, string file, int start, int length, bool isContiguous)
    {
        var image = Samples.Copy(sample);
        var folder = Extract(device, image);
        // The samples are in logical block order, so the expected bytes can be cut from the image
        // directly.
        Assert.Equal(FileData(File.ReadAllBytes(image), start, length, isContiguous), File.ReadAllBytes(Path.Combine(folder, file)));
    }

    [Theory]
    [InlineData("RX01:XXDP", "xxdp-rx01.img", "RX01:XXDP")]
    [InlineData("RX01:XXDP", "xxdp-rx01.img", "TU58:DOS11")]
    [InlineData("RK035:XXDP", "xxdp-rk05.dsk", "RK035:DOS11")]
    public void PackBuildsAVolumeThatExtractsToTheSameFiles(string device, string sample, string target)
    {
        var folder = Extract(device, Samples.Copy(sample));
        var image = Path.Combine(Samples.TempDir(), "new.img");
        Assert.Equal(0, Samples.Run("-from", "Path", folder, "-to", target, image).code);
        var again = Extract(target, image);
        // Only files in UIC folders such as [1,1] or at the root are compared; other folders, such
        // as @MetaFiles@, are skipped.
        string[] Files(string root) => Directory.GetFiles(root, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(root, f)).Where(f => f.StartsWith('[') || !f.Contains('/')).OrderBy(f => f).ToArray();
        Assert.Equal(Files(folder), Files(again));
        Assert.All(Files(folder), f => Assert.Equal(File.ReadAllBytes(Path.Combine(folder, f)), File.ReadAllBytes(Path.Combine(again, f))));
    }

    [Fact]
    public void PackReportsAFullVolume()
    {
        var folder = Extract("RK035:XXDP", Samples.Copy("xxdp-rk05.dsk"));
        // The RK05 sample's files do not fit on an RX01.
        var (code, _, errors) = Samples.Run("-from", "Path", folder, "-to", "RX01:XXDP", Path.Combine(Samples.TempDir(), "full.img"));
        Assert.Equal(1, code);
        Assert.Contains("Volume is full", errors);
        // RK024: the device table puts MFD2 and the bitmap past the end of the image
        (code, _, errors) = Samples.Run("-from", "Path", folder, "-to", "RK024:DOS11", Path.Combine(Samples.TempDir(), "rk.dsk"));
        Assert.Equal((1, true), (code, errors.Contains("Volume is full: no room for the MFD")));
    }

    [Theory]
    [InlineData("TU58:DOS11", "A     .DAT      3 ", "B     .SAV      2C", "FREE BLKS: 456")]
    [InlineData("RL01:XXDP", "          3    000310", "          2C   000313", "FREE BLOCKS: 9995")]
    [InlineData("RK07:XXDP", "          3    000235", "          2C   000240", "FREE BLOCKS: 53606")]
    public void PackAllocatesLinkedAndContiguousFilesInTheBitmap(string target, string linked, string contiguous, string free)
    {
        var folder = Samples.TempDir();
        // Linked blocks carry 510 data bytes, so 1021 bytes need 3 blocks. The 1024 contiguous
        // bytes of B.SAV take 2 whole blocks, listed as "2C".
        File.WriteAllBytes(Path.Combine(folder, "A.DAT"), new byte[1021]);
        File.WriteAllBytes(Path.Combine(folder, "B.SAV"), new byte[1024]);
        Directory.CreateDirectory(Path.Combine(folder, "@MetaFiles@"));
        // The meta file marks B.SAV contiguous, and $ORDER.INF places it after A.DAT. Its start is
        // then three blocks on, for example 000310 + 3 = 000313 octal.
        File.WriteAllText(Path.Combine(folder, "@MetaFiles@", "$META.INF"), "File[0]=[1,1]B.SAV,contiguous\n");
        File.WriteAllText(Path.Combine(folder, "@MetaFiles@", "$ORDER.INF"), "A.DAT\nB.SAV\n");
        var image = Path.Combine(Samples.TempDir(), "new.dsk");
        Assert.Equal(0, Samples.Run("-from", "Path", folder, "-to", target, image).code);
        Assert.Equal(0, Samples.Run("-from", target, image, "-dir").code);
        var log = File.ReadAllText(image + ".dir.MyLog.txt");
        Assert.Contains(linked, log);
        Assert.Contains(contiguous, log);
        Assert.Contains(free, log);
    }

    [Fact]
    public void DecTapeFollowsReverseLinks()
    {
        var folder = Samples.TempDir();
        // 1020 bytes fill exactly two linked blocks of 510, so there is one link to turn around.
        var data = Enumerable.Range(0, 1020).Select(i => (byte)i).ToArray();
        File.WriteAllBytes(Path.Combine(folder, "R.DAT"), data);
        var image = Path.Combine(Samples.TempDir(), "tu56.dsk");
        Assert.Equal(0, Samples.Run("-from", "Path", folder, "-to", "TU56:DOS11", image).code);
        var bytes = File.ReadAllBytes(image);
        // This walks from block 64 to the directory block that holds the file's entry, and from
        // there to the file's first block.
        var ufd = Word(bytes, Word(bytes, 64, 0), 2);
        var first = Word(bytes, ufd, 1 + 5);
        var next = Word(bytes, first, 0);
        // The forward link is replaced by its 16-bit negative, and the file must still extract to
        // the same bytes.
        bytes[first * 512] = (byte)(0x10000 - next);
        bytes[first * 512 + 1] = (byte)((0x10000 - next) >> 8);
        File.WriteAllBytes(image, bytes);
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(Extract("TU56:DOS11", image), "[1,1]", "R.DAT")));
    }
}
