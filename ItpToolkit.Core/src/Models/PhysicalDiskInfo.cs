/*
 * Holds one block device's identity, busy percent and health text; the temperature is null when no
 * sensor value was read, and empty strings mean a value was not found.
 */
namespace ItpToolkit.Core.Models;

public sealed class PhysicalDiskInfo
{
    public string DeviceId { get; init; } = string.Empty;
    public string Model { get; init; } = string.Empty;
    public string SerialNumber { get; init; } = string.Empty;
    public double? TemperatureCelsius { get; init; }
    public double LoadPercent { get; init; }
    public string Health { get; init; } = string.Empty;
}
