namespace ItpToolkit.Core.Models;

public sealed class CpuInfo
{
    public string Name { get; init; } = string.Empty;
    public int PhysicalCores { get; init; }
    public int LogicalProcessors { get; init; }
    /// <summary>
    /// Zero when the machine does not report a maximum clock.
    /// </summary>
    public int MaxClockMhz { get; init; }
    public double? TemperatureCelsius { get; init; }
    public double LoadPercent { get; init; }
}
