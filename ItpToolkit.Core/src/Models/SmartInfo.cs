namespace ItpToolkit.Core.Models;

/// <summary>
/// SMART state of one disk; Attributes is null when the disk reports no attribute table.
/// </summary>
public sealed class SmartInfo
{
    public string Model { get; init; } = string.Empty;
    public string SerialNumber { get; init; } = string.Empty;
    public string Firmware { get; init; } = string.Empty;
    public SmartHealth Health { get; init; }
    public int TemperatureCelsius { get; init; }
    public long PowerOnHours { get; init; }
    public int? PercentageUsed { get; init; }
    public IReadOnlyList<SmartAttributeInfo>? Attributes { get; init; }
}
