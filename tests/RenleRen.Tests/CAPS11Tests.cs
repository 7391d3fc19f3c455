using Ru.RenleRen.DEC.FS.PDP11;
using Ru.RenleRen.DEC.OS.PDP11;
using Ru.RenleRen.DEC.OS.PDP11.CAPS11;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Types;

namespace RenleRen.Tests;

public class CAPS11Tests
{
    // SimH tape records of a cassette image: (length, data), length 0 = file gap (tape mark)
    private static List<byte[]?> Records(string cassette)
    {
        var bytes = File.ReadAllBytes(cassette);
        var records = new List<byte[]?>();
        for (int pos = 0; pos < bytes.Length;)
        {
            int len = BitConverter.ToInt32(bytes, pos);
            if (len == 0)
            {
                records.Add(null);
                pos += 4;
                continue;
            }
            records.Add(bytes[(pos + 4)..(pos + 4 + len)]);
            Assert.Equal(len, BitConverter.ToInt32(bytes, pos + 4 + len));
            pos += 8 + len;
        }
        return records;
    }

    // a host folder of files of different sizes: empty, shorter than a record, many records, binary
    private static (string folder, Dictionary<string, byte[]> files) HostFolder()
    {
        var folder = Samples.TempDir();
        var files = new Dictionary<string, byte[]>
        {
            ["EMPTY.TXT"] = [],
            ["HELLO.MAC"] = "\t.TITLE\tHELLO\r\n\t.END\r\n"u8.ToArray(),
            ["LONG.TXT"] = Enumerable.Range(0, 3000).Select(i => (byte)('A' + i % 26)).ToArray(),
            ["PROG.BIN"] = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray(),
        };
        foreach (var (name, data) in files)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, data);
            File.SetLastWriteTime(path, new DateTime(1978, 3, 14));
            File.SetCreationTime(path, new DateTime(1978, 3, 14));
        }
        return (folder, files);
    }

    private static string WriteCassette(string folder, string? cassette = null)
    {
        cassette ??= Path.Combine(Samples.TempDir(), "new.cas");
        var (code, _, errors) = Samples.Run("-from", "Path", folder, "-to", "TU60", cassette);
        Assert.True(code == 0, errors);
        return cassette;
    }

    [Fact]
    public void FolderIsWrittenAsHeaderDataRecordsAndGapsEndedBySentinel()
    {
        var (folder, files) = HostFolder();
        var records = Records(WriteCassette(folder));

        int i = 0;
        var names = new List<string>();
        while (records[i] is { } header && header[0] != 0)
        {
            Assert.Equal(32, header.Length);
            var name = System.Text.Encoding.ASCII.GetString(header, 0, 6).TrimEnd() + "." + System.Text.Encoding.ASCII.GetString(header, 6, 3).TrimEnd();
            names.Add(name);
            int count = 0;
            for (i++; records[i] is { } data; i++, count++)
                Assert.Equal(128, data.Length);
            Assert.Equal((files[name].Length + 127) / 128, count);
            i++;
        }
        Assert.Equal(files.Keys.Order(), names.Order());
        Assert.Equal(new byte[32], records[i]);
        Assert.Null(records[i + 1]);
        Assert.Equal(i + 2, records.Count);
        // a file in a subfolder is an error: the other files are written, the run exits with 1
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        File.WriteAllText(Path.Combine(folder, "sub", "S.TXT"), "s");
        Assert.Equal(1, Samples.Run("-from", "Path", folder, "-to", "TU60", Path.Combine(Samples.TempDir(), "sub.cas")).code);
    }

    [Fact]
    public void ListingShowsFilesInTapeOrderWithTypeLengthAndDate()
    {
        var (folder, _) = HostFolder();
        var cassette = WriteCassette(folder, WriteCassette(Samples.TempDir()));   // written over an existing cassette
        var (code, _, errors) = Samples.Run("-from", "TU60", cassette, "-dir");
        Assert.True(code == 0, errors);

        var listing = File.ReadAllLines(cassette + ".dir.MyLog.txt");
        var order = Records(cassette).Where(r => r is { Length: 32 } && r[0] != 0)
                                     .Select(r => System.Text.Encoding.ASCII.GetString(r!, 0, 6).TrimEnd()).ToList();
        var lines = order.Select(n => listing.Single(l => l.StartsWith(n + " ") || l.StartsWith(n + "."))).ToList();
        Assert.Equal(lines.OrderBy(l => Array.IndexOf(listing, l)), lines);
        Assert.Contains(listing, l => l.StartsWith("LONG  .TXT") && l.Contains("Ascii") && l.Contains(" 24 ") && l.Contains("3072") && l.Contains("14-MAR-1978"));
        Assert.Contains(listing, l => l.StartsWith("PROG  .BIN") && l.Contains("Paper Tape") && l.Contains("384"));
        Assert.Contains(listing, l => l.StartsWith("EMPTY .TXT") && l.Contains("     0 "));
        Assert.Contains(listing, l => l.Contains(" 4 files, 28 records"));
    }

    [Fact]
    public void ExtractedFilesEqualTheOriginalsUpToRecordPadding()
    {
        var (folder, files) = HostFolder();
        var cassette = WriteCassette(folder);
        var output = Path.Combine(Samples.TempDir(), "out");
        var (code, _, errors) = Samples.Run("-from", "TU60", cassette, "-to", "Path", output);
        Assert.True(code == 0, errors);

        foreach (var (name, data) in files)
        {
            var padded = data.Concat(new byte[(128 - data.Length % 128) % 128]).ToArray();
            Assert.Equal(padded, File.ReadAllBytes(Path.Combine(output, name)));
        }
    }

    private static byte[] Record(byte[] data) =>
        data.Length == 0 ? new byte[4] : [.. BitConverter.GetBytes(data.Length), .. data, .. BitConverter.GetBytes(data.Length)];

    private static byte[] Header(string nameAndExtension) => [.. System.Text.Encoding.ASCII.GetBytes(nameAndExtension), 1, 0, 128, .. new byte[20]];

    [Fact]
    public void ReadingSkipsTheInitialFileGapAndStopsAtTheEndOfAnUnterminatedTape()
    {
        var cassette = Path.Combine(Samples.TempDir(), "gaps.cas");
        File.WriteAllBytes(cassette, [.. Record([]), .. Record(Header("FIRST TXT")), .. Record(new byte[128]), .. Record([]),
                                      .. Record(Header("SECONDTXT")), .. Record([])]);
        var (code, _, errors) = Samples.Run("-from", "TU60", cassette, "-dir");
        Assert.True(code == 0, errors);

        var listing = File.ReadAllLines(cassette + ".dir.MyLog.txt");
        Assert.Contains(listing, l => l.StartsWith("FIRST .TXT") && l.Contains("    1     128"));
        Assert.Contains(listing, l => l.StartsWith("SECOND.TXT") && l.Contains("    0       0"));
        Assert.Contains(listing, l => l.Contains(" 2 files, 1 records"));
    }

    [Fact]
    public void ARecordShorterThanAHeaderIsAFormatError()
    {
        var cassette = Path.Combine(Samples.TempDir(), "bad.cas");
        File.WriteAllBytes(cassette, Record(new byte[10]));
        var (code, _, errors) = Samples.Run("-from", "TU60", cassette, "-dir");
        Assert.NotEqual(0, code);
        Assert.Contains("not a 32-byte file header", errors);
    }

    [Fact]
    public void HeaderFieldsAreWrittenAsTheFormatLaysThemOut()
    {
        var header = new CAPS11FileHeader
        {
            FileName = "HELLO", FileExt = "MA", FileType = CAPS11FileTypes.Ascii, RecordLength = 128,
            FileCreationDate = new CAPS11Date(new WDate { Year = 1975, Month = 6, Day = 14 })
        };
        var bytes = CAPS11FileSystem.RenderHeader(header);
        // name 6 + extension 3 (ASCII, blank filled), type, record length high byte first, sequence, continuation, DDMMYY, 12 unused
        Assert.Equal("HELLO MA \u0001\0\u0080\0\0140775" + new string('\0', 12), new string(bytes.Select(b => (char)b).ToArray()));

        var read = new CAPS11FileHeader(new SmartArray<byte>(bytes));
        Assert.Equal(("HELLO ", "MA ", CAPS11FileTypes.Ascii, 128, "14-JUL-1975", false), (read.FileName, read.FileExt, read.FileType, (int)read.RecordLength, read.FileCreationDate.ToString(), read.IsSentinelFile));
        Assert.Equal(new byte[6], CAPS11FileSystem.RenderHeader(new CAPS11FileHeader { FileName = "X", FileExt = "", FileCreationDate = new CAPS11Date() })[14..20]);
    }
}
