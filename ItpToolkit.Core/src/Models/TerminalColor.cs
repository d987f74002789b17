namespace ItpToolkit.Core.Models;

/// <summary>
/// Kolor komórki terminala; wartość domyślna (default) oznacza kolor domyślny terminala,
/// różny od czarnego z palety.
/// </summary>
public readonly record struct TerminalColor
{
    // paleta 16 kolorów xterm: 0-7 zwykłe, 8-15 jasne
    private static readonly TerminalColor[] Palette =
    {
        new(0, 0, 0), new(205, 0, 0), new(0, 205, 0), new(205, 205, 0),
        new(0, 0, 238), new(205, 0, 205), new(0, 205, 205), new(229, 229, 229),
        new(127, 127, 127), new(255, 0, 0), new(0, 255, 0), new(255, 255, 0),
        new(92, 92, 255), new(255, 0, 255), new(0, 255, 255), new(255, 255, 255),
    };

    /// <summary>
    /// False only for the default colour, so default(TerminalColor) is not black.
    /// </summary>
    private readonly bool _isSet;

    public byte R { get; }
    public byte G { get; }
    public byte B { get; }

    public TerminalColor(byte r, byte g, byte b)
    {
        R = r;
        G = g;
        B = b;
        _isSet = true;
    }

    public static TerminalColor Default => default;

    /// <summary>
    /// One of the 16 palette colours; an index outside 0..15 gives the default colour.
    /// </summary>
    public static TerminalColor FromIndex(int index) =>
        index >= 0 && index < Palette.Length ? Palette[index] : Default;

    /// <summary>
    /// 0-15 the palette, 16-231 the 6x6x6 cube, 232-255 the grey ramp; anything else the default.
    /// </summary>
    public static TerminalColor From256(int index)
    {
        if (index < 16) return FromIndex(index);
        if (index < 232)
        {
            int i = index - 16;
            return new TerminalColor(CubeLevel(i / 36), CubeLevel(i / 6 % 6), CubeLevel(i % 6));
        }
        if (index < 256)
        {
            byte grey = (byte)(8 + (index - 232) * 10);
            return new TerminalColor(grey, grey, grey);
        }
        return Default;
    }

    private static byte CubeLevel(int n) => (byte)(n == 0 ? 0 : 55 + n * 40);
}
