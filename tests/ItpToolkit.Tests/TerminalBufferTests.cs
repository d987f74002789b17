/*
 * Feeds text and escape sequences to TerminalBuffer and checks the screen, cursor, colours,
 * scrollback, scroll region, alternate screen, UTF-8 decoding and resizing.
 */
using System.Text;
using ItpToolkit.Core.Models;

namespace ItpToolkit.Tests;

public class TerminalBufferTests
{
    /// <summary>
    /// Reads one screen row and trims trailing blanks for comparison.
    /// </summary>
    private static string Row(TerminalBuffer t, int y)
    {
        var sb = new StringBuilder();
        for (int x = 0; x < t.Columns; x++) sb.Append(t[x, y].Ch);
        return sb.ToString().TrimEnd();
    }

    private static string Line(TerminalCell[] cells) => new string(cells.Select(c => c.Ch).ToArray()).TrimEnd();

    [Fact]
    public void CursorAddressingPlacesText()
    {
        var t = new TerminalBuffer(20, 5);
        // ESC[3;5H is 1-based, so "cd" lands at (4,2); ESC[2D returns the cursor to column 4, and
        // ESC[A moves it up to row 1, where Z is written.
        t.Feed("ab\x1b[3;5Hcd\x1b[2D\x1b[AZ\r\n");
        Assert.Equal("ab", Row(t, 0));
        Assert.Equal("    Z", Row(t, 1));
        Assert.Equal("    cd", Row(t, 2));
        Assert.Equal((0, 2), (t.CursorX, t.CursorY));
        Assert.Equal(TerminalColor.Default, t[0, 4].Foreground);
    }

    [Fact]
    public void SgrSetsColoursAndResets()
    {
        var t = new TerminalBuffer(20, 5);
        // Bold red is expected as bright red, palette 9. 38;5;196 maps to the cube colour
        // (255,0,0), and 48;5;244 maps to grey 8 + 12 * 10 = 128. ESC[30m sets real black, which
        // is distinct from Default.
        t.Feed("\x1b[1;31mA\x1b[38;5;196;48;5;244mB\x1b[38;2;1;2;3mC\x1b[0mD\x1b[30mE");
        Assert.True(t[0, 0].Bold);
        Assert.Equal(TerminalColor.FromIndex(9), t[0, 0].Foreground);
        Assert.Equal(new TerminalColor(255, 0, 0), t[1, 0].Foreground);
        Assert.Equal(new TerminalColor(128, 128, 128), t[1, 0].Background);
        Assert.Equal(new TerminalColor(1, 2, 3), t[2, 0].Foreground);
        Assert.False(t[3, 0].Bold);
        Assert.Equal(TerminalColor.Default, t[3, 0].Foreground);
        Assert.Equal(TerminalColor.Default, t[3, 0].Background);
        Assert.Equal(new TerminalColor(0, 0, 0), t[4, 0].Foreground);
        Assert.NotEqual(TerminalColor.Default, t[4, 0].Foreground);
    }

    [Fact]
    public void WrapIsDeferredAndScrolledLinesGoToScrollback()
    {
        var t = new TerminalBuffer(4, 2);
        t.Feed("abcd");
        // After the last column the cursor stays put; the wrap happens only with the next
        // character.
        Assert.Equal((3, 0), (t.CursorX, t.CursorY));
        t.Feed("\x1b[31mefgh\r\nij");
        Assert.Equal(1, t.ScrollbackCount);
        Assert.Equal("abcd", Line(t.GetScrollbackLine(0)));
        Assert.Equal("efgh", Row(t, 0));
        Assert.Equal("ij", Row(t, 1));
        // Scrolling by 5 on a 2-row screen adds only 2 lines, with the newest last.
        t.Feed("\x1b[5S");
        Assert.Equal(3, t.ScrollbackCount);
        Assert.Equal("ij", Line(t.GetScrollbackLine(2)));
    }

    [Fact]
    public void ScrollRegionInsertAndDeleteLines()
    {
        var t = new TerminalBuffer(5, 5);
        t.Feed("0\r\n1\r\n2\r\n3\r\n4");
        // With the region set to rows 2 to 4, inserting at row 2 pushes "3" out of the region
        // while "4" stays in place.
        t.Feed("\x1b[2;4r\x1b[2;1H\x1b[L");
        Assert.Equal(new[] { "0", "", "1", "2", "4" }, Enumerable.Range(0, 5).Select(y => Row(t, y)));
        t.Feed("\x1b[3;1H\x1b[2M");
        Assert.Equal(new[] { "0", "", "", "", "4" }, Enumerable.Range(0, 5).Select(y => Row(t, y)));
        // Bare line feeds keep the column and scroll only the region at its bottom; region
        // scrolling adds nothing to scrollback.
        t.Feed("\x1b[4;1Hx\ny\nz");
        Assert.Equal(new[] { "0", "x", " y", "  z", "4" }, Enumerable.Range(0, 5).Select(y => Row(t, y)));
        Assert.Equal(0, t.ScrollbackCount);
        // A huge count must finish within 2 s and only blank the region.
        Assert.True(Task.Run(() => t.Feed("\x1b[99999999T")).Wait(2000));
        Assert.Equal(new[] { "0", "", "", "", "4" }, Enumerable.Range(0, 5).Select(y => Row(t, y)));
    }

    [Fact]
    public void AlternateScreenRestoresMainScreen()
    {
        var t = new TerminalBuffer(10, 3);
        t.Feed("main\x1b[?1049h");
        Assert.Equal("", Row(t, 0));
        t.Feed("alt");
        t.Feed("\x1b[?1049l");
        Assert.Equal("main", Row(t, 0));
        Assert.Equal((4, 0), (t.CursorX, t.CursorY));
    }

    [Fact]
    public void Utf8CharacterSplitAcrossFeedsIsWhole()
    {
        var t = new TerminalBuffer(10, 2);
        byte[] bytes = Encoding.UTF8.GetBytes("ż€");
        // ż takes 2 bytes and € takes 3; the split pieces must still decode as whole characters.
        t.Feed(bytes[..1], 1);
        t.Feed(bytes[1..4], 3);
        t.Feed(bytes[4..], 1);
        Assert.Equal("ż€", Row(t, 0));
    }

    [Fact]
    public void ResizeKeepsTopLeftAndClampsCursor()
    {
        var t = new TerminalBuffer(10, 4);
        t.Feed("abcdef\r\n\r\n\r\nxyz");
        // The cursor at (3,3) is clamped to (2,1); growing again fills the new cells with spaces.
        t.Resize(3, 2);
        Assert.Equal("abc", Row(t, 0));
        Assert.Equal((2, 1), (t.CursorX, t.CursorY));
        t.Resize(6, 3);
        Assert.Equal("abc", Row(t, 0));
        Assert.Equal(' ', t[5, 2].Ch);
    }
}
