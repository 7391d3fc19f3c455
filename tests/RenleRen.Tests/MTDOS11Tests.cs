/*
 * Runs the program on a DOS-11 magtape sample to list, extract, repack and raw-copy it, and builds
 * small tapes in memory to check the records the file system writes and reads back. RenderTape
 * writes files through a fresh file system, Records rewinds an image and turns each record into a
 * byte array, or null for a tape mark, and NewFS binds a TM11 file system to an image. The record
 * tests use them in that order: render, inspect the records, then parse the same image again.
 */
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.DEC.FS.PDP11;
using Ru.RenleRen.DEC.OS.PDP11.DOS11;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Types;

namespace RenleRen.Tests;

/// <summary>
/// DOS-11 magtape: the jobs through the program's start and the record rules of the tape
/// </summary>
public class MTDOS11Tests
{
    private const string Sample = "dos11-magtape.tap";

    [Fact]
    public void DirListsTheFilesInTapeOrder()
    {
        var tape = Samples.Copy(Sample);
        var (code, _, errors) = Samples.Run("-from", "Tape:DOS11", tape, "-dir");
        Assert.True(code == 0, errors);
        // The -dir job writes its listing beside the tape, under the tape's name plus
        // .dir.MyLog.txt; the MTBOOT line is searched for, not taken at a fixed index, so header
        // lines of any count above it still pass.
        var lines = File.ReadAllLines(tape + ".dir.MyLog.txt");
        var first = Array.FindIndex(lines, l => l.StartsWith("MTBOOT"));
        Assert.True(first >= 0, string.Join("\n", lines));
        Assert.Equal(new[] { "MTBOOT.SYS", "1", "23-FEB-1985", "[0,1]", "<233>" }, lines[first].Split(' ', StringSplitOptions.RemoveEmptyEntries));
        Assert.StartsWith("INIT", lines[first + 1]);
        Assert.Contains(lines, l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries).SequenceEqual(new[] { "TOTL", "FILES:", "404" }));
    }

    [Fact]
    public void TapeExtractsToUicFoldersAndPacksBackToTheSameBytes()
    {
        var tape = Samples.Copy(Sample);
        var dir = Path.Combine(Path.GetDirectoryName(tape)!, "out");
        var (code, _, errors) = Samples.Run("-from", "Tape:DOS11", tape, "-to", "Path", dir);
        Assert.True(code == 0, errors);
        // Files under @MetaFiles@ are left out of the count, so the 404 matches the TOTL FILES
        // line that the listing test expects.
        Assert.Equal(404, Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Count(f => !f.Contains("@MetaFiles@")));
        var image = File.ReadAllBytes(tape);
        // The 512 bytes from offset 26 of the image file must equal the extracted MTBOOT.SYS
        // exactly, so extraction hands out the data bytes unchanged.
        Assert.Equal(image[26..538], File.ReadAllBytes(Path.Combine(dir, "[0,1]", "MTBOOT.SYS")));
        Assert.Equal(297, Directory.GetFiles(Path.Combine(dir, "[1,2]")).Length);

        var packed = Path.Combine(Path.GetDirectoryName(tape)!, "new.tap");
        (code, _, errors) = Samples.Run("-from", "Path", dir, "-to", "TM11:DOS11", packed);
        Assert.True(code == 0, errors);
        // Packing with TM11:DOS11 must rebuild the tape byte for byte from the extracted folder,
        // so names, UIC folders and the record layout all survive the round trip.
        Assert.Equal(image, File.ReadAllBytes(packed));
    }

    [Fact]
    public void RawCopyOfATapeKeepsItsBytes()
    {
        var tape = Samples.Copy(Sample);
        var copy = Path.Combine(Path.GetDirectoryName(tape)!, "copy.tap");
        var (code, _, errors) = Samples.Run("-from", "Tape", tape, "-to", "Tape", copy);
        Assert.True(code == 0, errors);
        Assert.Equal(File.ReadAllBytes(tape), File.ReadAllBytes(copy));
    }

    // Пишет файлы на пустую ленту
    private static VariableSizeBlocksImage RenderTape(params (string name, int length)[] files)
    {
        var image = new VariableSizeBlocksImage();
        var fs = NewFS(image);
        foreach (var (name, length) in files)
        {
            // Content is 0, 1, 2 and so on, cut to a byte, so it wraps after 255; every file
            // carries 23-FEB-1985, the date the header test expects.
            Assert.Equal(StatusCode.OK, fs.Put(name, new DateTime(1985, 2, 23), false, Enumerable.Range(0, length).Select(i => (byte)i).ToArray()));
        }
        Assert.Equal(StatusCode.OK, fs.Render());
        return image;
    }

    // Записи ленты (null - метка ленты)
    private static List<byte[]?> Records(VariableSizeBlocksImage image)
    {
        var records = new List<byte[]?>();
        // Rewind and then one Read load the first record; the loop stops at IsError, and a tape
        // mark goes in as null because it has no bytes.
        for (image.Rewind(), image.Read(); !image.IsError; image.Read())
        {
            records.Add(image.IsEndOfFile ? null : image.CurrentBlock.ToArray());
        }
        return records;
    }

    private static MTDOS11FileSystem NewFS(VariableSizeBlocksImage image)
        => new MTDOS11FSInfo(Device.TM11).Creator(new ConsoleInformator(TextWriter.Null, TextWriter.Null), false, image, null, null, false);

    [Fact]
    public void RecordsAreHeaderDataAndTapeMarkPerFileAndTwoMarksAtTheEnd()
    {
        var records = Records(RenderTape(("ABCDEFGHI.TXT", 600), ("EMPTY.DAT", 0)));
        // 600 bytes fill two 512-byte data records, 512 + 88, after the 14-byte header, then one
        // mark; the empty file is only a header and a mark; two more marks end the tape.
        Assert.Equal(new int?[] { 14, 512, 512, null, 14, null, null, null }, records.Select(r => r?.Length).ToArray());
        var header = new MTFileHeader(new SmartArray<byte>(records[0]!));
        // The nine-letter name is split into six and three letters with IsExtendedName set; the
        // owner [1,1] is not passed to Put, so it comes from the file system itself.
        Assert.Equal(("ABCDEF", "GHI", "ABCDEFGHI", true, "TXT", "[1,1]", 0x9B, "23-FEB-1985"),
                     (header.FileNamePart1, header.FileNamePart2, header.FileName, header.IsExtendedName, header.FileExt, header.Owner.UserIdentificationCode, (int)header.ProtectionCode, header.CreationDate.Date.DisplayDate));
        // Only the first 88 bytes of the second data record hold data, 600 - 512; the other 424
        // must be zero.
        Assert.Equal(new byte[512 - 88], records[2]![88..]);
        var empty = new MTFileHeader(new SmartArray<byte>(records[4]!));
        Assert.Equal(("EMPTY", false), (empty.FileName, empty.IsExtendedName));
    }

    [Fact]
    public void ParseReadsNamesAndLengthsBackAndStopsAtTheDoubleMark()
    {
        var image = RenderTape(("ABCDEFGHI.TXT", 600), ("EMPTY.DAT", 0));
        // A zero-filled 14-byte record written after the double mark must not be read as a third
        // file.
        image.Write(new SmartArray<byte>(new byte[14]));
        var fs = NewFS(image);
        Assert.Equal(StatusCode.OK, fs.Parse());
        Assert.Equal(2, fs.FilesCount);
        var (big, empty) = ((DOS11File)fs.Get(0), (DOS11File)fs.Get(1));
        // The 600-byte file comes back as 1024 bytes, two whole records, and its owner becomes its
        // directory.
        Assert.Equal(("ABCDEFGHI.TXT", 1024L, "[1,1]"), (big.FileName, big.DataStream.Data.Length, big.Directories[0].DirectoryName));
        Assert.Equal(("EMPTY.DAT", 0L), (empty.FileName, empty.DataStream.Data.Length));
    }

    [Fact]
    public void BadNamesAndHeadersAreRefused()
    {
        var image = new VariableSizeBlocksImage();
        image.Write(new SmartArray<byte>(new byte[512]));
        var fs = NewFS(image);
        // A first record of 512 zeros is not a header, so Parse reports a format error, the same
        // code Put gives for a name with an underscore.
        Assert.Equal(StatusCode.FileSystemFormatError, fs.Parse());
        Assert.Equal(StatusCode.FileSystemFormatError, fs.Put("A_B.TXT", DateTime.Now, false, new byte[1]));
    }
}
