/*
 * Runs the program on an ODS-1 disk sample and on folders built here to check listing, extraction
 * with header text files, packing onto new volumes and the disk-full error. It then checks header
 * parts directly: retrieval pointers with an extension header, header checksums and protection
 * words. Extract and Pack wrap Samples.Run and fail the test on a non-zero exit code, Log reads a
 * job's log beside its image, and Word reads a little-endian 16-bit value from raw bytes.
 * Extracted extracts the sample once, on first use, for the tests that only read that folder.
 */
using System.Text;
using Ru.RenleRen.DEC.OS.PDP11.RSXMPl.RSXMAC;
using Ru.RenleRen.Types;

namespace RenleRen.Tests;

public class ODS1Tests
{
    private const string Sample = "ods1-disk.dsk";

    // the sample extracted once for the tests that read the folder
    private static readonly Lazy<string> Extracted = new(() => Extract(Samples.Copy(Sample)));

    private static string Log(string image, string suffix = ".dir") => File.ReadAllText(image + suffix + ".MyLog.txt");

    private static ushort Word(byte[] b, long offset) => (ushort)(b[offset] | (b[offset + 1] << 8));

    private static string Extract(string image, string device = "Disk")
    {
        // Output goes beside the image as its name plus .out, so extracting a repacked image never
        // overwrites the first folder.
        string output = Path.Combine(Path.GetDirectoryName(image)!, Path.GetFileName(image) + ".out");
        var (code, _, errors) = Samples.Run("-from", device + ":ODS1", image, "-to", "Path", output);
        Assert.True(code == 0, errors);
        return output;
    }

    private static string Pack(string folder, string image, string device, params string[] more)
    {
        // Extra arguments such as -size are appended after the target.
        var (code, _, errors) = Samples.Run(new[] { "-from", "Path", folder, "-to", device, image }.Concat(more).ToArray());
        Assert.True(code == 0, errors);
        return image;
    }

    [Fact]
    public void ListsVolumeDirectoriesFilesAndFreeBlocks()
    {
        string image = Samples.Copy(Sample);
        var (code, _, errors) = Samples.Run("-from", "Disk:ODS1", image, "-dir");
        Assert.True(code == 0, errors);
        string log = Log(image);
        Assert.Contains("Volume VIXEN, owner [1,1]", log);
        Assert.Contains("Directory [0,0]", log);
        Assert.Matches(@"EXELIB\.OLB;1 +24\./25\. +C 13-MAR-1977 09:08 +\[1,1\] +\[RWED,RWED,RWED,R\]", log);
        Assert.Contains("Directory [1,2]", log);
        Assert.Contains("425. free blocks of 10240.", log);
    }

    [Fact]
    public void ExtractsFilesUpToEndOfFileWithTheirHeaders()
    {
        string folder = Extracted.Value;
        byte[] disk = File.ReadAllBytes(Samples.Path(Sample));
        // [1,2]EDTCOM.MSG: blocks 1257..1272, end of file in block 16 at byte 0616 (8078 bytes)
        byte[] data = File.ReadAllBytes(Path.Combine(folder, "[1,2]", "EDTCOM.MSG;1"));
        // Block 16 ends at byte 0616 octal, which is 398, so 15 × 512 + 398 = 8078 bytes; the
        // file's blocks are contiguous, so one span of the disk is compared.
        Assert.Equal(disk.AsSpan(1257 * 512, 8078).ToArray(), data);
        string header = File.ReadAllText(Path.Combine(folder, "[1,2]", "EDTCOM.MSG;1.header"));
        Assert.Contains("Variable Length", header);
        Assert.Contains("Implied carriage control", header);
        // Directories come out too, as files under [0,0].
        Assert.True(File.Exists(Path.Combine(folder, "[0,0]", "001002.DIR;1")));
    }

    [Fact]
    public void PackedVolumeExtractsToTheSameFiles()
    {
        string folder = Extracted.Value;
        string image = Pack(folder, Path.Combine(Samples.TempDir(), "new.dsk"), "RL02:ODS1");
        string again = Extract(image, "RL02");

        foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
        {
            string relative = Path.GetRelativePath(folder, file);
            // The volume info and the .SYS and .DIR files under [0,0] are rebuilt for the new
            // volume, and header texts are skipped as well, so only the other files must match
            // byte for byte.
            bool isRebuilt = relative.EndsWith("$VOLUM.INF") || relative.StartsWith("[0,0]") && (relative.Contains(".SYS;") || relative.Contains(".DIR;"));
            if (!isRebuilt && !relative.EndsWith(".header"))
            {
                Assert.True(File.ReadAllBytes(file).AsSpan().SequenceEqual(File.ReadAllBytes(Path.Combine(again, relative))), relative);
            }
        }
        // The count of top-level folders must match, so no UIC folder is lost or added.
        Assert.Equal(Directory.GetDirectories(folder).Length, Directory.GetDirectories(again).Length);
        // the record attributes come back from the header text
        Assert.Contains("Variable Length", File.ReadAllText(Path.Combine(again, "[1,2]", "EDTCOM.MSG;1.header")));
    }

    [Fact]
    public void FolderTooLargeForTheDeviceFails()
    {
        string folder = Samples.TempDir();
        Directory.CreateDirectory(Path.Combine(folder, "[1,1]"));
        File.WriteAllBytes(Path.Combine(folder, "[1,1]", "BIG.DAT"), new byte[600 * 512]);
        // 600 blocks of data are expected not to fit on an RX01 volume, so the job must exit with
        // 1 and report Disk full.
        var (code, output, errors) = Samples.Run("-from", "Path", folder, "-to", "RX01:ODS1", Path.Combine(Samples.TempDir(), "small.img"));
        Assert.Equal(1, code);
        Assert.Contains("Disk full", output + errors);
    }

    [Fact]
    public void NewVolumeKeepsVersionsRecordAttributesBitmapAndCheckSums()
    {
        string folder = Samples.TempDir();
        Directory.CreateDirectory(Path.Combine(folder, "[200,1]"));
        // Two versions of one name must both be kept; DATA.BIN has no version and is listed as ;1.
        File.WriteAllText(Path.Combine(folder, "[200,1]", "HELLO.TXT;1"), "HELLO\nWORLD\n");
        File.WriteAllText(Path.Combine(folder, "[200,1]", "HELLO.TXT;3"), "HELLO\r\n");
        File.WriteAllBytes(Path.Combine(folder, "[200,1]", "DATA.BIN"), new byte[] { 0, 1, 2, 3 });
        // 103 pointers of 256 blocks: one more than a header holds, so an extension header follows
        File.WriteAllBytes(Path.Combine(folder, "[200,1]", "BIG.DAT"), new byte[103 * 256 * 512]);
        // -size takes bytes: 30000 blocks of 512.
        string image = Pack(folder, Path.Combine(Samples.TempDir(), "new.dsk"), "Disk:ODS1", "-size", (30000 * 512).ToString());

        var (code, _, errors) = Samples.Run("-from", "Disk:ODS1", image, "-dir");
        Assert.True(code == 0, errors);
        string log = Log(image);
        Assert.Contains("HELLO.TXT;1", log);
        Assert.Contains("HELLO.TXT;3", log);
        Assert.Contains("DATA.BIN;1", log);

        string again = Extract(image);
        string dir = Path.Combine(again, "[200,1]");
        // Text whose lines end in LF alone gets StreamLF with implied carriage control, text with
        // CR LF gets Stream, and binary data gets 512-byte fixed records.
        Assert.Matches(@"Record Type +: 000005 StreamLF\s+Record Attributes +: 000002 \(Implied carriage control\)", File.ReadAllText(Path.Combine(dir, "HELLO.TXT;1.header")));
        Assert.Matches(@"Record Type +: 000004 Stream\s", File.ReadAllText(Path.Combine(dir, "HELLO.TXT;3.header")));
        Assert.Matches(@"Record Type +: 000001 Fixed Length\s+Record Attributes +: 000000 \s+Record Size +: 512\.", File.ReadAllText(Path.Combine(dir, "DATA.BIN;1.header")));
        Assert.Contains("Next header", File.ReadAllText(Path.Combine(dir, "BIG.DAT;1.header")));
        // After the extension header, the whole length must still come back.
        Assert.Equal(103 * 256 * 512, new FileInfo(Path.Combine(dir, "BIG.DAT;1")).Length);

        byte[] disk = File.ReadAllBytes(image);
        var home = new ODS1HomeBlock(new SmartArray<byte>(disk[512..1024]));
        Assert.True(home.IsValid);
        long firstHeader = home.IndexFileLBN * 512;
        int headers = 0;
        // Headers are walked block by block from the index file's LBN until one whose word at
        // offset 2, the file number as Header below writes it, is zero.
        for (long h = firstHeader; Word(disk, h + 2) != 0; h += 512, headers++)
        {
            ushort sum = 0;
            // The sum is a ushort, so it wraps modulo 65536 like the stored word; the 255 words
            // before the last one are added.
            for (long w = h; w < h + 510; w += 2) sum += Word(disk, w);
            Assert.Equal(sum, Word(disk, h + 510));
        }
        Assert.True(headers >= 5 + 1 + 4 + 1);
        // free blocks of the storage bitmap = volume - index file - bitmap file - directories - data
        long used = (2 + home.H_IBSZ + 16) + (1 + 8) + 1 + 1 + 1 + 1 + 1 + 103 * 256;
        // The free count in the listing must equal the volume minus the blocks counted above.
        Assert.Contains($"{30000 - used}. free blocks of 30000.", log);
    }

    [Fact]
    public void RetrievalPointersOfEveryFormatAndExtensionHeadersMapVirtualBlocks()
    {
        // header 7 with two 2/4 pointers (10 blocks at 100, 5 blocks at 0400000), continued in header 8 (1/3: 3 blocks at 0200005)
        byte[] first = Header(7, 0, 2, 4, 8, new ushort[] { 9, 0, 100, 4, 2, 0 });
        // In 1/3 form the word 0x0201 holds high LBN 1 in its low byte and a count field of 2, so
        // 3 blocks, in its high byte; with low word 5 the start is 0x10005.
        byte[] extension = Header(8, 1, 1, 3, 0, new ushort[] { 0x0201, 5 });
        var header = new ODS1FileHeader(new SmartArray<byte>(first));
        header.AddExtensionHeader(new ODS1FileHeader(new SmartArray<byte>(extension)));

        Assert.True(header.IsValid);
        // Three pointers across both headers, 10 + 5 + 3 = 18 blocks.
        Assert.Equal((3, 18u), (header.RPCount, header.Length));
        Assert.Equal(new uint[] { 100, 109, 0x20000, 0x20004, 0x10005, 0x10007 },
            new uint[] { 0, 9, 10, 14, 15, 17 }.Select(header.VBNtoLBN).ToArray());
        // VBN 18 is one past the last block.
        Assert.Throws<ArgumentOutOfRangeException>(() => header.VBNtoLBN(18));

        // Flipping one bit after the checksum was written must make the header invalid.
        first[100] ^= 1;
        Assert.False(new ODS1FileHeader(new SmartArray<byte>(first)).IsValid);
    }

    [Theory]
    [InlineData("[RWED,RWED,RWE,R]", 0xE800)]   // 0164000, the default
    [InlineData("[RWED,RWED,,]", 0xFF00)]
    [InlineData("[RWED,RWED,XYZ,R]", 0xEF00)]   // an unknown token denies all, it does not spill into the next field
    public void ProtectionTextEncodesToTheHeaderWord(string text, int word)
    {
        // Each field is four deny bits, system lowest and world highest, with R = 1, W = 2, E = 4,
        // D = 8: world R leaves E, group RWE leaves 8, so 0xE800, and an empty field denies all,
        // F.
        Assert.Equal(word, (ushort)new Ru.RenleRen.DEC.OS.PDP11.RSXMPl.FileProtection(text));
        // Decoding the word gives the text back, with the unknown token turned into an empty
        // field.
        Assert.Equal(text.Replace("XYZ", ""), new Ru.RenleRen.DEC.OS.PDP11.RSXMPl.FileProtection((ushort)word).Protection);
    }

    private static byte[] Header(ushort fnum, byte segment, byte countSize, byte lbnSize, ushort next, ushort[] pointers)
    {
        byte[] h = new byte[512];
        void Put(int offset, int value) { h[offset] = (byte)value; h[offset + 1] = (byte)(value >> 8); }
        h[0] = 23; h[1] = 46;
        Put(2, fnum); Put(4, 1); Put(6, 0x101);
        h[92] = segment; Put(94, next); Put(96, next == 0 ? 0 : 1);
        // Byte 100 holds the number of pointer words, six and two in the test above, which the 2/4
        // and 1/3 forms turn into two pointers and one.
        h[98] = countSize; h[99] = lbnSize; h[100] = (byte)pointers.Length; h[101] = 204;
        for (int i = 0; i < pointers.Length; i++) Put(102 + 2 * i, pointers[i]);
        // The int sum is cut to 16 bits by Put, so it equals the wrapped sum of the first 255
        // words.
        int sum = 0;
        for (int w = 0; w < 510; w += 2) sum += h[w] | (h[w + 1] << 8);
        Put(510, sum);
        return h;
    }
}
