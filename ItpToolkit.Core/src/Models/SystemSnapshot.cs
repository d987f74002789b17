namespace ItpToolkit.Core.Models;

/// <summary>
/// Full point-in-time state of the machine; lists default to empty arrays instead of null.
/// </summary>
public sealed class SystemSnapshot
{
    public MachineInfo Machine { get; init; } = new();
    public SecurityInfo Security { get; init; } = new();
    public CpuInfo Cpu { get; init; } = new();
    public MemoryInfo Memory { get; init; } = new();
    public IReadOnlyList<GpuInfo> Gpus { get; init; } = Array.Empty<GpuInfo>();
    public IReadOnlyList<LogicalDiskInfo> LogicalDisks { get; init; } = Array.Empty<LogicalDiskInfo>();
    public IReadOnlyList<PhysicalDiskInfo> PhysicalDisks { get; init; } = Array.Empty<PhysicalDiskInfo>();
    public NetworkSnapshot Network { get; init; } = new();
    public IReadOnlyList<ProcessDetailInfo> Processes { get; init; } = Array.Empty<ProcessDetailInfo>();
    public IReadOnlyList<ServiceInfo> Services { get; init; } = Array.Empty<ServiceInfo>();
    /// <summary>
    /// Dodatkowe, ciężej zbierane szczegóły sprzętowe (smbios, SPD pamięci,
    /// NVMe/SSD, monitory, audio, sieć). Null, gdy nie udało się ich zebrać
    /// (np. odmowa uprawnień lub host nie jest Windowsem).
    /// </summary>
    public HardwareDetail HardwareDetail { get; init; }
    /// <summary>
    /// Not initialised, so it stays null unless the collector sets it.
    /// </summary>
    public ExternalIpInfo ExternalIp { get; init; }
    /// <summary>
    /// Local time with offset, taken when the object is built unless the collector sets it.
    /// </summary>
    public DateTimeOffset CollectedAt { get; init; } = DateTimeOffset.Now;
}
