using Ru.RenleRen.DEC.Common.PDP11;
using Ru.RenleRen.Support.Converters;
using Ru.RenleRen.Types;
using Ru.RenleRen.DEC.OS.PDP11.DOS11;
using Ru.RenleRen.Helpers;

namespace RenleRen.Tests;

public class ConvertersTests
{
    [Theory]
    [InlineData("SWA", 31321)]
    [InlineData("V3A", 36521)]
    [InlineData("P.$", 26747)]
    [InlineData("A", 1600)]
    public void Radix50BothWays(string text, int word)
    {
        // "A" encodes as 1 * 40 * 40 = 1600.
        Assert.Equal((ushort)word, Converters.Rad50Encode(text));
        // Decoding always gives three characters, so a short name comes back padded with spaces.
        Assert.Equal(text.PadRight(3), Converters.Radix50(new SmartArray<ushort>(new[] { (ushort)word })));
    }

    [Fact]
    public void Radix50WordOrderAndCharset()
    {
        var words = new SmartArray<ushort>(new ushort[] { 31321, 36521 });
        // InvertRadix50 decodes the words in reverse order.
        Assert.Equal(("SWAV3A", "V3ASWA"), (Converters.Radix50(words), Converters.InvertRadix50(words)));
        Assert.True(Converters.IsRadix50("swap.$9"));
        Assert.False(Converters.IsRadix50("A-B"));
    }

    [Fact]
    public void OctalBothWays()
    {
        Assert.Equal(257, OctalConverters.Octal("000401"));
        Assert.Equal("000401", OctalConverters.Octal(257));
        Assert.Equal("17", OctalConverters.Octal(15, 1));
        // 8 is not an octal digit.
        Assert.ThrowsAny<Exception>(() => OctalConverters.Octal("8"));
    }

    [Fact]
    public void Dos11TimeTakesBothWords()
    {
        var ticks = DOS11Time.Encode(new WTime { Hour = 10, Minute = 20, Second = 30 });
        // The high word of the tick count comes first.
        var time = new DOS11Time(new SmartArray<ushort>(new[] { (ushort)(ticks >> 16), (ushort)ticks }), 0).Time;
        Assert.Equal((10u, 20u, 30u), (time.Hour, time.Minute, time.Second));
    }
}
