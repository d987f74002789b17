namespace ItpToolkit.Core.Abstractions;

/// <summary>
/// One chunk of terminal output data.
/// </summary>
public sealed class TerminalDataEventArgs : EventArgs
{
    /// <summary>
    /// Bufor odczytu — tylko pierwsze <see cref="Count"/> bajtów to wartość tego wywołania.
    /// </summary>
    public byte[] Data { get; init; } = Array.Empty<byte>();
    /// <summary>
    /// Number of valid bytes in Data; the rest of the buffer is to be ignored.
    /// </summary>
    public int Count { get; init; }
}
