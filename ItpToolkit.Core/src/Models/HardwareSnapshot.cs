/*
 * Groups machine, CPU, memory, GPU and disk records. Each property starts as a new empty object or
 * an empty array, so none is null unless an initializer sets it so.
 */
namespace ItpToolkit.Core.Models;

public sealed class HardwareSnapshot
{
    public MachineInfo Machine { get; init; } = new();
    public CpuInfo Cpu { get; init; } = new();
    public MemoryInfo Memory { get; init; } = new();
    public IReadOnlyList<GpuInfo> Gpus { get; init; } = Array.Empty<GpuInfo>();
    public IReadOnlyList<LogicalDiskInfo> LogicalDisks { get; init; } = Array.Empty<LogicalDiskInfo>();
    public IReadOnlyList<PhysicalDiskInfo> PhysicalDisks { get; init; } = Array.Empty<PhysicalDiskInfo>();
}
