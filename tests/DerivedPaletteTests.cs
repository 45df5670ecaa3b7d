/*
 * Checks each DerivedPalette entry's Alpha against the alpha byte its name encodes.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using CalmeLio.Services;
using Xunit;

namespace CalmeLio.Tests;

public class DerivedPaletteTests
{
    [Fact]
    public void EachEntryAlphaIsTheAlphaByteItsNameCarries()
    {
        foreach (var entry in DerivedPalette.Entries)
        {
            var hex = Regex.Match(entry.Name, "^Theme([0-9A-F]+)(Brush|Color)$").Groups[1].Value;
            // Eight digits lead with alpha: ThemeCC102030Brush gives 204/255 = 0.8; other lengths
            // mean opaque 1.
            var expected = hex.Length == 8 ? int.Parse(hex[..2], NumberStyles.HexNumber) / 255d : 1d;
            Assert.True(Math.Abs(expected - entry.Alpha) < 1e-9, entry.Name);
        }
    }
}
