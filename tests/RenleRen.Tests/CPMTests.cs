namespace RenleRen.Tests;

/// <summary>
/// CP/M 8" diskettes (device CPM8): listing, extracting and packing
/// </summary>
public class CPMTests
{
    /// <summary>
    /// Names of the files packed in the cpm8.img sample; each must also exist under cpm8-files for
    /// the byte comparisons.
    /// </summary>
    private static readonly string[] SampleFiles = { "HELLO.TXT", "BIG.DAT", "PROG.COM" };

    private static string Listing(string img)
    {
        var (code, _, errors) = Samples.Run("-from", "CPM8", img, "-dir");
        Assert.True(code == 0, errors);
        // The -dir job writes its listing to a log file next to the image, not to the console.
        return File.ReadAllText(img + ".dir.MyLog.txt");
    }

    private static string Extract(string img)
    {
        // The output folder is named after the image, so extracting two images in one temp folder
        // gives two folders.
        var outDir = Path.Combine(Path.GetDirectoryName(img)!, Path.GetFileName(img) + ".out");
        var (code, _, errors) = Samples.Run("-from", "CPM8", img, "-to", "Path", outDir);
        Assert.True(code == 0, errors);
        return outDir;
    }

    private static (int code, string img) Pack(string folder)
    {
        var img = folder + ".img";
        // The exit code is returned, not asserted, so a caller can also check a failing pack.
        var (code, _, _) = Samples.Run("-from", "Path", folder, "-to", "CPM8", img);
        return (code, img);
    }

    /// <summary>
    /// Directory sector (logical 52..67) of an 8" image, read through the CPM8 skew
    /// </summary>
    private static byte[] DirectoryBytes(string img)
    {
        var disk = File.ReadAllBytes(img);
        // 16 sectors of 128 bytes hold 64 directory entries of 32 bytes.
        var dir = new byte[16 * 128];
        for (int i = 0; i < 16; i++)
        {
            // 2002 is the sector count of the image: 256256 / 128.
            long phys = Ru.RenleRen.Common.Devices.DevicesDescription.CPM8ToPhysical(52 + i, 2002);
            Array.Copy(disk, phys * 128, dir, i * 128, 128);
        }
        return dir;
    }

    [Fact]
    public void DirListsFilesSizesAndFreeSpace()
    {
        var text = Listing(Samples.Copy("cpm8.img"));
        Assert.Matches(@"HELLO\s+\.TXT\s+1\b", text);
        Assert.Matches(@"BIG\s+\.DAT\s+157\b", text);
        Assert.Matches(@"PROG\s+\.COM\s+6\b", text);
        // PROG must be listed only once.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(text, "PROG"));
        // 22 clusters of 8 sectors are used, 219 of the 241 data clusters are free
        Assert.Contains(" 3 files, 176 blocks", text);
        Assert.Contains(" 1752 Free blocks", text);
        Assert.DoesNotContain("FS specified", text);
    }

    [Fact]
    public void ExtractGivesOriginalsAndSystemTracks()
    {
        var outDir = Extract(Samples.Copy("cpm8.img"));
        foreach (var name in SampleFiles)
        {
            Assert.Equal(File.ReadAllBytes(Samples.Path(Path.Combine("cpm8-files", name))), File.ReadAllBytes(Path.Combine(outDir, name)));
        }
        // The system area is the boot sector plus 51 more sectors, 52 in all, which are the two
        // unskewed tracks.
        Assert.Equal(128, new FileInfo(Path.Combine(outDir, "@MetaFiles@", "$BOOT.BLK")).Length);
        Assert.Equal(51 * 128, new FileInfo(Path.Combine(outDir, "@MetaFiles@", "$MONI.TOR")).Length);
    }

    [Fact]
    public void PackedFolderReadsBackWithBootAndSystemArea()
    {
        var outDir = Extract(Samples.Copy("cpm8.img"));
        // Distinct patterns, so a boot or system area written shifted or skewed fails the
        // comparison.
        var boot = Enumerable.Range(0, 128).Select(i => (byte)i).ToArray();
        var system = Enumerable.Range(0, 51 * 128).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(Path.Combine(outDir, "@MetaFiles@", "$BOOT.BLK"), boot);
        File.WriteAllBytes(Path.Combine(outDir, "@MetaFiles@", "$MONI.TOR"), system);

        var (code, img) = Pack(outDir);
        Assert.Equal(0, code);
        var disk = File.ReadAllBytes(img);
        // 77 tracks of 26 sectors of 128 bytes: 2002 * 128 = 256256.
        Assert.Equal(256256, disk.Length);
        Assert.Equal(boot, disk[..128]);                        // the first two tracks are not skewed
        Assert.Equal(system, disk[128..(52 * 128)]);
        // the directory is the one cpmtools wrote: same entries, same clusters
        Assert.Equal(DirectoryBytes(Samples.Path("cpm8.img")), DirectoryBytes(img));

        // The packed image must extract to the same files as the folder it was built from.
        var again = Extract(img);
        foreach (var name in SampleFiles)
        {
            Assert.Equal(File.ReadAllBytes(Path.Combine(outDir, name)), File.ReadAllBytes(Path.Combine(again, name)));
        }
    }

    [Fact]
    public void FolderThatDoesNotFitIsDiskFull()
    {
        var folder = Path.Combine(Samples.TempDir(), "big");
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "A.DAT"), new byte[200 * 1024]);
        File.WriteAllBytes(Path.Combine(folder, "B.DAT"), new byte[42 * 1024]);  // 242 KB > 241 KB
        var (code, output, errors) = Samples.Run("-from", "Path", folder, "-to", "CPM8", folder + ".img");
        // A folder that does not fit must fail with exit code 1, not leave a truncated image.
        Assert.Equal(1, code);
        Assert.Contains("Disk full", output + errors);
    }

    [Theory]
    // length, records of each extent; clusters follow one another from cluster 2
    [InlineData(0, new[] { 0 })]
    [InlineData(16384, new[] { 128 })]
    [InlineData(40000, new[] { 128, 128, 57 })]
    public void ExtentsOfSixteenKilobytes(int length, int[] records)
    {
        var folder = Path.Combine(Samples.TempDir(), "ext");
        Directory.CreateDirectory(folder);
        // Because 251 is prime, the pattern does not repeat on 128-byte record or 1 KB cluster
        // boundaries, so a misplaced record shows.
        File.WriteAllBytes(Path.Combine(folder, "F.DAT"), Enumerable.Range(0, length).Select(i => (byte)(i % 251)).ToArray());
        var (code, img) = Pack(folder);
        Assert.Equal(0, code);

        var dir = DirectoryBytes(img);
        int cluster = 2;
        for (int ext = 0; ext < records.Length; ext++)
        {
            // Entry layout checked here: byte 0 user, 1..11 name and type padded with spaces, 12
            // extent number, 15 record count, 16..31 one-byte cluster numbers.
            var e = dir.AsSpan(ext * 32, 32);
            Assert.Equal(0, e[0]);
            Assert.Equal("F       DAT", System.Text.Encoding.ASCII.GetString(e[1..12]));
            Assert.Equal(ext, e[12]);
            Assert.Equal(records[ext], e[15]);
            for (int i = 0; i < 16; i++)
            {
                // A cluster slot is used when its first byte lies inside the file; a 0-byte file
                // still gets one extent with no clusters.
                bool used = (ext * 16 + i) * 1024 < length;
                Assert.Equal(used ? cluster++ : 0, e[16 + i]);
            }
        }
        // All entries after the file's extents must be 0xE5, the empty-entry fill.
        Assert.All(dir[(records.Length * 32)..], b => Assert.Equal(0xE5, b));

        var text = Listing(img);
        // The listing counts 128-byte blocks, 8 per cluster: 40000 bytes take 40 clusters, so 320
        // used and 1928 - 320 = 1608 free.
        int used8 = (cluster - 2) * 8;
        Assert.Contains($" 1 files, {used8} blocks", text);
        Assert.Contains($" {241 * 8 - used8} Free blocks", text);
        // CP/M keeps whole records of 128 bytes: the last one comes back padded with zeros
        var back = File.ReadAllBytes(Path.Combine(Extract(img), "F.DAT"));
        // For example, 40000 bytes make 313 records, so 40064 bytes come back.
        Assert.Equal(records.Sum() * 128, back.Length);
        Assert.Equal(Enumerable.Range(0, length).Select(i => (byte)(i % 251)).ToArray(), back[..length]);
    }

    [Theory]
    [InlineData("longfilename.text", "LONGFILE.TEX")]
    [InlineData("a b,c.t=t", "A_B_C.T_T")]
    public void HostNamesBecomeCPMNames(string host, string cpm)
    {
        var folder = Path.Combine(Samples.TempDir(), "names");
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, host), new byte[128]);
        var (code, img) = Pack(folder);
        Assert.Equal(0, code);
        Assert.True(File.Exists(Path.Combine(Extract(img), cpm)));
    }
}
