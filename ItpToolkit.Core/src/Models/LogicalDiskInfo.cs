namespace ItpToolkit.Core.Models;

/// <summary>
/// One mounted volume; FreeBytes is the space available to the caller.
/// </summary>
public sealed class LogicalDiskInfo
{
    public string Name { get; init; } = string.Empty;
    public string Label { get; init; } = string.Empty;
    public ulong TotalBytes { get; init; }
    public ulong FreeBytes { get; init; }
    public double UsedPercent { get; init; }
}
