/*
 * Holds total and used memory in bytes and the used share as a percent.
 */
namespace ItpToolkit.Core.Models;

public sealed class MemoryInfo
{
    public ulong TotalBytes { get; init; }
    public ulong UsedBytes { get; init; }
    public double LoadPercent { get; init; }
}
