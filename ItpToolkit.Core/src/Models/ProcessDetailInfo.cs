/*
 * Init-only row of per-process figures. ParentId, Level and HasChildren place the row in a
 * parent–child hierarchy, and the two Subtree fields sit beside the process's own working-set and
 * CPU values. Numbers default to 0 and strings to empty.
 */
namespace ItpToolkit.Core.Models;

public sealed class ProcessDetailInfo
{
    public int Id { get; init; }
    public int ParentId { get; init; }
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string Company { get; init; } = string.Empty;
    public string CommandLine { get; init; } = string.Empty;
    public string Path { get; init; } = string.Empty;
    public ulong WorkingSetBytes { get; init; }
    public ulong SubtreeWorkingSetBytes { get; init; }
    public long ThreadCount { get; init; }
    public long HandleCount { get; init; }
    public double CpuPercent { get; init; }
    public double SubtreeCpuPercent { get; init; }
    public double DiskBytesPerSecond { get; init; }
    public double GpuPercent { get; init; }
    public int Level { get; init; }
    public bool HasChildren { get; init; }
}
