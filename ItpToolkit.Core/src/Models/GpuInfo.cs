/*
 * Holds one graphics device's name and load percent, and its temperature, which is null when no
 * reading was available.
 */
namespace ItpToolkit.Core.Models;

public sealed class GpuInfo
{
    public string Name { get; init; } = string.Empty;
    public double LoadPercent { get; init; }
    public double? TemperatureCelsius { get; init; }
}
