/*
 * Command-line front end that reads options into a CommandLine, checks the numbers, then either
 * lists the directory of the source or converts the source into the target through HostImage.
 * Describe turns each side into a HostFileDescription plus section filters, picking default file
 * systems and schemas from the device. A ConsoleInformator is shared by all steps: each step
 * reports through it and returns early, and the exit code is 0 only when it ends with no errors.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Ru.RenleRen.Attributes.CommonAttributes;
using Ru.RenleRen.Common.Devices;
using Ru.RenleRen.Common.Exceptions;
using Ru.RenleRen.Common.FS;
using Ru.RenleRen.Support.CLI;
using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Std;
using Ru.RenleRen.Windows.WindowsFS;

namespace Ru.RenleRen;

/// <summary>
/// Options of the command line
/// </summary>
public enum CliOption
{
    [CommandName("from")] From,
    [CommandName("to")] To,
    [CommandName("dir")] Dir,
    [CommandName("size")] Size,
    [CommandName("bad")] Bad,
    [CommandName("help")] Help,
}

/// <summary>
/// Arguments of the options
/// </summary>
public enum CliArg
{
    [ArgumentName("device[:fs]")] Device,
    [ArgumentName("file")] File,
    [ArgumentName("schema")] Schema,
    [ArgumentName("sections")] Sections,
    [ArgumentName("bytes")] Bytes,
    [ArgumentName("blocks")] Blocks,
}

/// <summary>
/// One side of a conversion: -from or -to
/// </summary>
public record SideArgs(string Device, string FileSystem, string File, string Schema, string Sections);

/// <summary>
/// The parsed command line
/// </summary>
public class CommandLine
{
    public SideArgs? From;
    public SideArgs? To;
    public bool IsDir;
    public long Size;
    public List<long> BadBlocks = new();
}

public static class Program
{
    public const string ProgramName = "RenleRen";

    /// <summary>
    /// Runs once when the module loads, before Main, so code-page encodings beyond those built into
    /// .NET can be requested later.
    /// </summary>
    [ModuleInitializer]
    internal static void RegisterEncodings() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    /// <summary>
    /// Run takes the writers as parameters, so output and errors can be sent somewhere other than
    /// the console.
    /// </summary>
    public static int Main(string[] args) => Run(args, Console.Out, Console.Error);

    public static int Run(string[] args, TextWriter output, TextWriter errors)
    {
        var options = DefineOptions();
        // With no arguments the help is printed and the exit code is 0, not an error.
        if (args.Length == 0)
        {
            PrintHelp(options, output);
            return 0;
        }
        var cl = new CommandLine();
        for (var status = options.GetFirst(args); status != OptionsStatus.EOF; status = options.GetNext())
        {
            // Any status other than OK or EOF stops parsing at once, printing the parser's own
            // message and giving exit code 1.
            if (status != OptionsStatus.OK)
            {
                errors.WriteLine(options.CurrErrorText);
                return 1;
            }
            switch (options.CurrentOption)
            {
                case CliOption.Help:
                    PrintHelp(options, output);
                    return 0;
                // A repeated -from or -to replaces the earlier one.
                case CliOption.From:
                    cl.From = GetSide(options);
                    break;
                case CliOption.To:
                    cl.To = GetSide(options);
                    break;
                case CliOption.Dir:
                    cl.IsDir = true;
                    break;
                case CliOption.Size:
                    options.GetArg(CliArg.Bytes, out string size);
                    // Text that does not parse, and zero or negative values, are rejected; "-size
                    // 0" gives exit code 1.
                    if (!long.TryParse(size, out cl.Size) || cl.Size <= 0)
                    {
                        errors.WriteLine($"Size \"{size}\" is not a positive number of bytes");
                        return 1;
                    }
                    break;
                case CliOption.Bad:
                    options.GetArg(CliArg.Blocks, out string blocks);
                    // Comma-separated list: "12,40" adds 12 and 40, while "12,,40" fails on the
                    // empty entry; duplicates are kept.
                    foreach (var b in blocks.Split(','))
                    {
                        if (!long.TryParse(b, out var blk) || blk < 0)
                        {
                            errors.WriteLine($"Bad block \"{b}\" is not a block number");
                            return 1;
                        }
                        cl.BadBlocks.Add(blk);
                    }
                    break;
            }
        }
        // Only -from is required here; -to is checked later because -dir does not need it.
        if (cl.From is null)
        {
            errors.WriteLine("Option \"from\" is not given");
            return 1;
        }
        var informator = new ConsoleInformator(output, errors);
        try
        {
            // The command is rebuilt for the output, quoting arguments that contain a space: -from
            // RX01 "my disk.dsk".
            Execute(cl, string.Join(" ", args.Select(a => a.Contains(' ') ? $"\"{a}\"" : a)), informator, new ConsoleLogger(output));
        }
        catch (FatalException)
        {
            return 1;
        }
        // Errors reported without a FatalException still give exit code 1.
        return informator.IsNoError && informator.ErrorCount == 0 ? 0 : 1;
    }

    private static Options<CliOption, CliArg> DefineOptions()
    {
        var options = new Options<CliOption, CliArg>(true);
        var side = new[] { CliArg.Device, CliArg.File };
        var sections = new[] { CliArg.Schema, CliArg.Sections };
        options.DefineOption(CliOption.From, side, sections, "", "Source: device (with its file system after ':'), image file or host folder, then the schema and the sections of a container",
            "-from RX01:RT11 disk.dsk", "an RT-11 diskette", "Disk big.img du 0..2:ODS1", "sections 0 to 2 of a container, as ODS-1 volumes");
        options.DefineOption(CliOption.To, side, sections, "", "Target, as for -from",
            "-to Path out", "files into the host folder 'out'", "Disk new.img du 4..7:", "raw sections 4 to 7 of a new container");
        options.DefineOption(CliOption.Dir, null, null, "", "List the directory of -from into its log file",
            "", "", "", "");
        options.DefineOption(CliOption.Size, new[] { CliArg.Bytes }, null, "", "Size in bytes of the image made by -to",
            "-size 1048576", "a 1 MB image", "", "");
        options.DefineOption(CliOption.Bad, new[] { CliArg.Blocks }, null, "", "Bad blocks of the -from image",
            "-bad 12,40", "blocks 12 and 40 are bad", "", "");
        options.DefineOption(CliOption.Help, null, null, "", "Print this help",
            "", "", "", "");
        return options;
    }

    private static SideArgs GetSide(Options<CliOption, CliArg> options)
    {
        options.GetArg(CliArg.Device, out string device);
        options.GetArg(CliArg.File, out string file);
        options.GetArg(CliArg.Schema, out string schema);
        options.GetArg(CliArg.Sections, out string sections);
        var colon = device.IndexOf(':');
        return colon < 0
            ? new SideArgs(device, string.Empty, file, schema, sections)
            : new SideArgs(device[..colon], device[(colon + 1)..], file, schema, sections);
    }

    private static void PrintHelp(Options<CliOption, CliArg> options, TextWriter output)
    {
        options.Help(output, 100, ProgramName);
    }

    /// <summary>
    /// Runs the parsed command line: -dir lists -from, otherwise -from is converted to -to
    /// </summary>
    private static void Execute(CommandLine cl, string command, ConsoleInformator informator, ConsoleLogger logger)
    {
        // A null description means Describe has already reported the error.
        var (from, fromFilters) = Describe(cl.From!, "-from", informator, true, false);
        if (from is null)
        {
            return;
        }
        var badBlocks = cl.BadBlocks.Select(b => new BadBlockInfo { BlockN = (int)b }).ToArray();
        // With -dir, the options -to and -size are not used.
        if (cl.IsDir)
        {
            var image = new HostImage(informator, from, false, true, badBlocks);
            if (informator.IsNoError)
            {
                image.Dir(fromFilters, command, from.FileName, ".dir");
            }
            return;
        }
        if (cl.To is null)
        {
            informator.Error("Option \"to\" is not given (or -dir to list -from)");
            return;
        }
        // When the source is raw, a target that names no file system becomes raw too, even if its
        // device has only one.
        var (to, toFilters) = Describe(cl.To, "-to", informator, false, IsRaw(from, fromFilters));
        if (to is null)
        {
            return;
        }
        // If the target turned out raw, the source is described again as raw, so an unnamed source
        // file system falls back to NONE; a named one, or one named in a filter, keeps the source
        // non-raw.
        if (IsRaw(to, toFilters) && !IsRaw(from, fromFilters))
        {
            (from, fromFilters) = Describe(cl.From!, "-from", informator, true, true);
        }
        // Without -size this is 0.
        to.ForcedDataSize = cl.Size;
        HostImage.ConvertImage(informator, logger, command, string.Empty, from, badBlocks, fromFilters, to, toFilters);
    }

    /// <summary>
    /// Builds one side: the device by its name, its file system (named after ':', or the device's only one, or none - raw),
    /// its schema (given, or the device's only one) and the section filters (a filter without ':fs' takes the side's file system);
    /// when the other side is raw, a side that names no file system is raw too
    /// </summary>
    private static (HostFileDescription? Description, SectionsFilter[]? Filters) Describe(SideArgs side, string option, ConsoleInformator informator, bool mustExist, bool otherIsRaw)
    {
        if (DevicesDescription.DevicesInfo.Search(side.Device) is not DeviceInfo device)
        {
            informator.Error($"{option}: unknown device \"{side.Device}\"; devices: {DevicesDescription.DevicesInfo.GetListOfDevice()}");
            return default;
        }
        var fileSystems = device.FSInfos.Select(f => f.FileSystem).ToArray();
        // The device's only file system is the default, unless the other side is raw; a device
        // with two file systems gives NONE.
        var fs = fileSystems.Length == 1 && !otherIsRaw ? fileSystems[0] : FileSystem.NONE;
        void NotCarried(string name) =>
            informator.Error($"{option}: device {device.DeviceName} does not carry file system \"{name}\"; its file systems: " +
                             (fileSystems.Length > 0 ? string.Join(",", fileSystems.Select(f => f.GetName())) : "none"));
        // A named file system must parse and be carried by the device; it then replaces the
        // default through the out parameter.
        if (side.FileSystem.Length > 0 && (!TryEnum(side.FileSystem, out fs) || !fileSystems.Contains(fs)))
        {
            NotCarried(side.FileSystem);
            return default;
        }
        // Schema defaults the same way: the device's only schema, otherwise None.
        var schema = device.SectionSchemas.Length == 1 ? device.SectionSchemas[0] : SectionSchemas.None;
        if (side.Schema.Length > 0 && (!TryEnum(side.Schema, out schema) || !device.SectionSchemas.Contains(schema)))
        {
            informator.Error($"{option}: device {device.DeviceName} does not use schema \"{side.Schema}\"; its schemas: " +
                             (device.SectionSchemas.Length > 0 ? string.Join(",", device.SectionSchemas.Select(x => x.GetName())) : "none"));
            return default;
        }
        // For host folders the trailing separator is trimmed ("out/" becomes "out"); the existence
        // check accepts a file or a directory.
        var file = device.Device == Device.Path ? Path.TrimEndingDirectorySeparator(side.File) : side.File;
        if (mustExist && !File.Exists(file) && !Directory.Exists(file))
        {
            informator.Error($"{option}: \"{file}\" does not exist");
            return default;
        }
        SectionsFilter[]? filters = null;
        if (side.Sections.Length > 0)
        {
            (bool isCorrect, string message, SectionsFilter[] parsed, bool[] isDefault) = (false, string.Empty, [], []);
            try
            {
                (isCorrect, message, parsed, isDefault) = side.Sections.GetSectionFilters();
            }
            catch (ArgumentException)
            {
                message = $"Section file system is ambiguous in '{side.Sections}'";
            }
            if (!isCorrect)
            {
                informator.Error($"{option}: {message}");
                return default;
            }
            for (var i = 0; i < parsed.Length; i++)
            {
                // Filters written without ":fs" take the side's file system, which may be NONE.
                if (isDefault[i])
                {
                    parsed[i].FileSystem = fs;
                }
            }
            filters = device.Device == Device.Path ? parsed.ForPathFS() : parsed;
            // Filters naming a file system the device does not carry are rejected; NONE filters
            // pass.
            if (filters.FirstOrDefault(f => f.FileSystem != FileSystem.NONE && !fileSystems.Contains(f.FileSystem)) is SectionsFilter alien)
            {
                NotCarried(alien.FileSystem.GetName());
                return default;
            }
        }
        return (new HostFileDescription(device, file, schema, fs), filters);
    }

    /// <summary>
    /// A null filter array counts as empty, so it meets the condition; a null side compares unequal
    /// to NONE and is never raw.
    /// </summary>
    private static bool IsRaw(HostFileDescription? side, SectionsFilter[]? filters) =>
        side?.DefaultFileSystem == FileSystem.NONE && (filters ?? []).All(f => f.FileSystem == FileSystem.NONE);

    /// <summary>
    /// Both a false result and an ArgumentException from the parse give false, with the default
    /// value.
    /// </summary>
    private static bool TryEnum<T>(string name, out T value) where T : Enum
    {
        try
        {
            return name.ToEnumValue(out value);
        }
        catch (ArgumentException)
        {
            value = default!;
            return false;
        }
    }
}
