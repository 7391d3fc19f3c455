/*
 * Checks the command-line parser on its own with three options and two argument kinds, then the
 * program's handling of help, stray and missing arguments. GetFirst parses the line and sets the
 * first option, GetNext moves to the following one until EOF, and GetArg reads an argument of the
 * current option.
 */
using Ru.RenleRen.Attributes.CommonAttributes;
using Ru.RenleRen.Support.CLI;

namespace RenleRen.Tests;

public class OptionsTests
{
    /// <summary>
    /// Names has no CommandName; once defined, it takes plain arguments that come before any
    /// option.
    /// </summary>
    public enum Opt { [CommandName("from")] From, [CommandName("fix")] Fix, [CommandName("dir")] Dir, Names }
    public enum Arg { [ArgumentName("device")] Device, [ArgumentName("file")] File }

    private static Options<Opt, Arg> Define()
    {
        var o = new Options<Opt, Arg>(true);
        o.DefineOption(Opt.From, new[] { Arg.Device, Arg.File }, null, "", "source", "", "", "", "");
        o.DefineOption(Opt.Fix, null, null, "", "fix", "", "", "", "");
        o.DefineOption(Opt.Dir, null, null, "", "list", "", "", "", "");
        return o;
    }

    [Fact]
    public void GoodLineGivesOptionsAndAbsolutePathArguments()
    {
        var o = Define();
        // -from takes two arguments, RX01 and the file; -dir takes none.
        Assert.Equal(OptionsStatus.OK, o.GetFirst(new[] { "-from", "RX01", "/data/a.dsk", "-dir" }));
        Assert.Equal(Opt.From, o.CurrentOption);
        o.GetArg(Arg.File, out string file);
        Assert.Equal("/data/a.dsk", file);
        Assert.Equal(OptionsStatus.OK, o.GetNext());
        Assert.Equal(Opt.Dir, o.CurrentOption);
        Assert.Equal(OptionsStatus.EOF, o.GetNext());
    }

    [Theory]
    [InlineData(OptionsStatus.TooFewArguments, "-from", "RX01")]
    [InlineData(OptionsStatus.IllegalOption, "-frob")]
    [InlineData(OptionsStatus.IllegalOption, "-f")]          // prefix of "from" and "fix": fails, does not throw
    [InlineData(OptionsStatus.IllegalArgument, "stray")]
    public void BadLineIsAParseError(OptionsStatus expected, params string[] args)
    {
        // Each bad line must return its status and leave error text; a bare word fails because
        // Names is not defined here.
        var o = Define();
        Assert.Equal(expected, o.GetFirst(args));
        Assert.NotEmpty(o.CurrErrorText);
    }

    [Fact]
    public void PlainArgumentsEndAtTheNextOption()
    {
        var o = Define();
        o.DefineOption(Opt.Names, new[] { Arg.File }, null, "", "names", "", "", "", "");
        // The leading a.dsk becomes a Names option, and the parser then goes on to -from.
        Assert.Equal(OptionsStatus.OK, o.GetFirst(new[] { "a.dsk", "-from", "RX01", "b.dsk" }));
        Assert.Equal(Opt.Names, o.CurrentOption);
        Assert.Equal(OptionsStatus.OK, o.GetNext());
        Assert.Equal(Opt.From, o.CurrentOption);
        o.GetArg(Arg.File, out string file);
        Assert.Equal("b.dsk", file);
        Assert.Equal(OptionsStatus.EOF, o.GetNext());

        // Run through the program, a leading bare word ends the run with exit code 1 and a message
        // naming it.
        var (code, _, errors) = Samples.Run("stray", "-from", "RX01", "a.dsk");
        Assert.Equal(1, code);
        Assert.Contains("Argument \"stray\" with no option", errors);
    }

    [Fact]
    public void ProgramPrintsHelpAndRejectsMissingArgument()
    {
        var (code, output, _) = Samples.Run("-help");
        Assert.Equal(0, code);
        Assert.Contains("-from", output);
        Assert.Contains("Command line options:", output);

        (code, _, var errors) = Samples.Run("-from", "RX01");
        Assert.Equal(1, code);
        Assert.Contains("Less than 2 arguments for option \"from\"", errors);
    }
}
