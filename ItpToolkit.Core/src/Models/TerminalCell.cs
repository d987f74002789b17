namespace ItpToolkit.Core.Models;

/// <summary>
/// One character cell of the terminal screen with its attributes.
/// </summary>
public struct TerminalCell
{
    public char Ch { get; set; }
    public TerminalColor Foreground { get; set; }
    public TerminalColor Background { get; set; }
    public bool Bold { get; set; }
    public bool Inverse { get; set; }
}
